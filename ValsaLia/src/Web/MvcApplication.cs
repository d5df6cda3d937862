/*
 * Sets up the ASP.NET MVC application when it starts, and logs when it starts and when it ends.
 * Startup branches on WebSiteState. A site that is not installed gets only the installation routes
 * and filter. An installed site must first pass the connection and table checks, and only then are
 * plugins, the controller factory, filters, routes, timed tasks and API methods set up. It also
 * varies the output cache by device type and strips version headers from each response.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.WebPages;

using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.Web
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            System.Web.Hosting.HostingEnvironment.RegisterVirtualPathProvider(new CaseInsensitiveVirtualPathProvider());
            // Clearing first leaves CustomRazorViewEngine as the only engine that resolves views.
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new CustomRazorViewEngine());
            // The Mobile mode is inserted at index 0 so it is tried before the default modes. When
            // the browser, or an override of it, is a mobile device, views with the .Mobile suffix
            // are preferred.
            System.Web.WebPages.DisplayModeProvider.Instance.Modes.Insert(0, new System.Web.WebPages.DefaultDisplayMode("Mobile")
            {
                ContextCondition = context =>
                context.GetOverriddenBrowser().IsMobileDevice
            });

            WebSiteState webSiteState = WebSiteState.GetWebSiteState();

            if (!webSiteState.HasInstalled)
            {
                InitializationConfig.RegisterRoutes(RouteTable.Routes);
                GlobalFilters.Filters.Add(new InitializationFilterConfig());
            }
            else
            {
                // An exception here aborts Application_Start, so the site does not come up without
                // a database connection or its tables.
                if (!webSiteState.ConnnectionEnabled)
                {
                    throw new Exception("对不起，数据库连接失败，程序已经终止启动!");
                }
                if (!webSiteState.HasTable)
                {
                    throw new Exception("对不起，数据库中缺失必要的数据表!");
                }
                PluginManager.Initialize();
                ControllerBuilder.Current.SetControllerFactory(new CustomControllerFactory());

                FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
                RouteConfig.RegisterRoutes(RouteTable.Routes);

                AutoTaskTimer.Initialize();
                ApiAdminBLL.InitApiMethod();
                GloabalActionFilterConfig.InitGlobalFilterMethod();

                LogHelper.SaveLog(WebLogTypeEnum.Application, "触发Application_Start方法，进程重新启动", null);
            }
        }

        /// <summary>
        /// For the custom key Device this gives only two values, pc or mobile, so output cached
        /// with VaryByCustom Device keeps one copy per device kind. Any other key falls through to
        /// the base implementation.
        /// </summary>
        public override string GetVaryByCustomString(HttpContext context, string custom)
        {
            if (string.Equals(custom, "Device", StringComparison.OrdinalIgnoreCase))
            {
                //可使用UA来判断是否是移动设备  
                //通过Mobile对象可以用来判断是否为特定的手机，如：  
                //Request.Browser.IsMobileDevice 如果是移动设备则为true  
                //Request.Browser.Browser 返回值为ie,msn等  
                //Request.Browser.Platform 返回值为winnt,unix等  
                //Request.Browser.Type 返回浏览器名如：msn  
                //Request.Browser.Version 浏览器具体版本  

                if (!context.Request.Browser.IsMobileDevice)
                {
                    return "pc";
                }
                else
                {
                    return "mobile";
                }
            }
            return base.GetVaryByCustomString(context, custom);
        }

        /// <summary>
        /// 清除HTTP头返回内容中的Server、ASP.NET-Version、MVC-Version等
        /// 这些参数也可以通过抛出自定义异常来清除。
        /// 这些版本号等参数本身不会造成XSS危害，但是可以用来帮助攻击者判断和猜测网站的环境信息，从而采取更具针对性的攻击方式。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_PreSendRequestHeaders(object sender, EventArgs e)
        {
            // Both checks keep the header removal from running when the sender is not an
            // HttpApplication or has no context.
            HttpApplication app = sender as HttpApplication;
            if (app != null && app.Context != null)
            {
                app.Context.Response.Headers.Remove("Server");
                app.Context.Response.Headers.Remove("X-AspNet-Version");
                app.Context.Response.Headers.Remove("X-AspNetMvc-Version");
            }
        }

        /// <summary>
        /// 应用程序被终止，记录日志
        /// </summary>
        protected void Application_End()
        {
            LogHelper.SaveLog(WebLogTypeEnum.Application, "触发Application_End方法，进程终止", null);
        }


    }
}
