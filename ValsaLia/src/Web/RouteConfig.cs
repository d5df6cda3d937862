/*
 * Builds the MVC route table at startup from the system configuration and, once the site table
 * exists, from the stored site records. Fixed routes for plugins, installation, the E area, admin,
 * member and attribute routes are registered before one catch-all route per site. Routing tries
 * routes in registration order and the first match wins, so this order decides which handler gets
 * a URL that several patterns fit.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using ValsaLia.Utils.ORM;
using ValsaLia.Utils;
using ValsaLia.BLL;
using System.IO;
using System.Web;
using ValsaLia.Common;

namespace ValsaLia.Web
{
    //路由
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.AppendTrailingSlash = true;

            var systemConfig = ConfigModelBase<SystemConfig>.Get();
            var projectPath = systemConfig.Domain;

            //插件默认路由
            routes.MapRoute(
              name: "Plugin",
              url: "p/{pluginName}/{controller}/{action}",
              defaults: new { pluginName = "Plugin", controller = "Default", action = "Index" }
            );
            //安装访问路由
            routes.MapRoute(
                   name: "Install",
                   url: "Initialization/Install/{action}",
                   defaults: new { partName = "Install", controller = "Install", action = "Index", culture = "Install" },
                   namespaces: new string[] { "ValsaLia.Web.Install.Controllers" }
               );

            //访问 /e/Content/Index/ 等路由
            var instance = ConfigModelBase<SystemConfig>.Get();
            routes.MapRoute(
                name: "ERoute",
                url: "e/{controller}/{action}/{id}",
                defaults: new { partName = "ERoute", controller = "Index", action = UrlParameter.Optional, id = UrlParameter.Optional, culture = "E", rootViewDirectory = "Areas/E" },
                namespaces: new string[] { "ValsaLia.Web.Areas.E.Controllers" }
            );

            // Without its own AdminDomain the admin area shares the main Domain under a path
            // prefix, e.g. AdminPath "admin" gives "admin/{controller}/{action}"; with a dedicated
            // domain the prefix is dropped and admin routes sit at that host's root.
            string adminPath = instance.AdminPath;
            string adminDomain = ConfigModelBase<SystemConfig>.Get().AdminDomain;
            if (string.IsNullOrEmpty(adminDomain))
            {
                adminDomain = instance.Domain;
                adminPath += "/";
            }
            else
            {
                adminPath = "";
            }

            //ValsaLia internal route baseless plugin | ValsaLia主项路由，与插件无关
            routes.MapRoute(
                name: "AdminRoute",
                url: adminPath + "{controller}/{action}",
                defaults: new { partName = "AdminRoute", controller = "Default", action = "Index", culture = "Admin", rootViewDirectory = "Areas/Admin" },
                constraints: new { host = new DomainConstraint(adminDomain) },
                namespaces: new string[] { "ValsaLia.Web.Areas.Admin.Controllers" }
            );

            // Same rule as admin: on the main Domain member URLs start with "member/", on a
            // dedicated MemberDomain they start at the root.
            string memberPath = "member/";
            string memberDomain = instance.MemberDomain;
            if (string.IsNullOrEmpty(memberDomain))
            {
                memberDomain = instance.Domain;
            }
            else
            {
                memberPath = ""; 
            }
            routes.MapRoute(
              name: "MemberRoute",
              url: memberPath + "{controller}/{action}/{id}",
              defaults: new { partName = "MemberRoute", controller = "Default", action = "Index", id = UrlParameter.Optional, culture = "Member", rootViewDirectory = "Areas/Member" },
              constraints: new { host = new DomainConstraint(memberDomain) },
              namespaces: new string[] { "ValsaLia.Web.Areas.Member.Controllers" }
            );

            // Attribute routes are inserted here, ahead of the site catch-all routes, so they are
            // tried before any "{*path}" pattern can claim the URL.
            routes.MapMvcAttributeRoutes();

            //判断数据库是否连接正确
            var webSiteState = WebSiteState.GetWebSiteState();
            // Site routes are only added once the pa_site table is found; before that (e.g. during
            // installation) only the fixed routes above exist.
            if (webSiteState.HasTable)
            {
                SiteBLL siteBLL = new SiteBLL(DbHelper.DbContext());
                var sites = siteBLL.GetList();

                //先注册域名为空的站点
                foreach (var it in sites.Where(it => string.IsNullOrEmpty(it.Domain)))
                {
                    SetRouteConfig(routes, it);
                }
                //再注册有域名的站点
                foreach (var it in sites.Where(it => !string.IsNullOrEmpty(it.Domain)))
                {
                    SetRouteConfig(routes, it);
                }
            }
        }
        /// <summary>
        /// Maps one site record to a catch-all route; values in defaults (siteId, urlPrefix,
        /// directory, template folder) travel in RouteData to ValsaLia.Web.Controllers.
        /// </summary>
        private static void SetRouteConfig(RouteCollection routes, dynamic siteItem)
        {
            int id = siteItem.Id;
            string domain = siteItem.Domain ?? "";
            string directory = siteItem.Directory.ToString();

            string routeUrl = "";
            string urlPath = "";
            // A site without a domain lives under a folder of the main Domain: directory "en"
            // gives url "en/{*path}" and urlPrefix "/en/". A site with its own domain gets
            // "{*path}" and urlPrefix "/".
            if (string.IsNullOrWhiteSpace(domain))
            {
                domain = ConfigModelBase<SystemConfig>.Get().Domain;
                routeUrl = directory + "/{*path}";
                urlPath = "/" + directory + "/";
            }
            else
            {
                //如果是域名的话，默认为根路由
                urlPath = "/";
                routeUrl = "{*path}";
            }

            string templateDirectory = "/Templates/" + siteItem.TemplateDirectory;

            // Route names include the site id and must be unique in the RouteCollection, so two
            // records with the same Id cannot both be registered.
            routes.MapRoute(
                name: "SiteRoute" + id,
                url: routeUrl,
                defaults: new { partName = "SiteRoute" + id, urlPrefix = urlPath, domain = domain, siteId = id, directory = directory, controller = "Default", action = "Index", siteTemplateDirectory = templateDirectory },
                constraints: new { host = new DomainConstraint(domain), column = new ColumnConstraint() },
                namespaces: new string[] { "ValsaLia.Web.Controllers" }
            );
        }


        private static void RegisterArea(RouteCollection routes)
        {
        }
    }
}
