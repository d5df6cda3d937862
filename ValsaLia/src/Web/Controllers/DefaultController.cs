/*
 * Serves site pages from one action: it reads the route's "path" value, loads site data, matches
 * the path, loads either a detail item or a column, and then picks a view. The steps share state
 * through inherited properties such as PagePath, ColumnId, DetailId and IsDetailPage, so Index
 * must call them in their written order. When no column is found, a regex custom route may still
 * supply the view; otherwise the request ends in a 404 or a text notice.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Web.Filter;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;

using SiteCustomerRoute = ValsaLia.BLL.SiteCustomerRoute;

namespace ValsaLia.Web.Controllers
{
    public class DefaultController : BaseController
    {
        [HttpCacheFilter(Order = 0)]
        [CompressFilter(Order = 1)]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post | HttpVerbs.Options)]
        public ActionResult Index()
        {
            string viewPath = null;
            // A missing route value becomes an empty path, so later code never reads a null
            // PagePath.
            if (RouteData.Values["path"] != null)
            {
                ViewBag.PagePath = PagePath = RouteData.Values["path"].ToString();
            }
            else
            {
                ViewBag.PagePath = PagePath = "";
            }
            //获取站点信息
            GetSiteData(SiteId);
            //核心路径匹配替换
            PathMatchHandle();
            //路径匹配成功则获取信息数据
            if (IsMatch == 1)
            {
                if (IsDetailPage == 1)
                {
                    //获取信息内容页数据
                    GetinfoDetailData();
                }
                else
                {
                    //取栏目数据
                    GetColumnData();
                }
            }

            /*
             * 解析模板文件路径
             */
            string zoneViewPath = null;
            // ColumnId still zero means no column was resolved, and only then are custom routes
            // tried.
            if (ColumnId == 0)
            {
                //读取自定义路由页面资源
                zoneViewPath = GetCustomView();
                if (!string.IsNullOrEmpty(zoneViewPath))
                {
                    //使用自定义路由页面资源
                    return View(zoneViewPath);
                }
                else
                {
                    //写入请求上下文数据
                    SetTempData();
                    //如果没有找到栏目数据，就交给404错误页处理
                    return new HttpNotFoundResult();
                }
            }
            else if (IsDetailPage == 1)
            {
                //如果是内容页，没获取到内容数据的话，就交给404错误页处理
                if (DetailId == 0)
                {
                    //写入请求上下文数据
                    SetTempData();

                    return new HttpNotFoundResult();
                }
                // Detail pages use the detail template; an empty template path returns a text
                // notice instead of failing on a missing view.
                viewPath = DetailViewPath;
                //如果内容页模板为空
                if (string.IsNullOrEmpty(viewPath))
                {
                    return Content("当前页面还未设置内容页模板!");
                }
            }
            else
            {
                viewPath = ColumnViewPath;
                if (string.IsNullOrEmpty(viewPath))
                {
                    return Content("当前页面还未设置栏目模板！");
                }
            }
            // Both branches reach here only with a non-empty template path, which GetViewName
            // turns into the view name.
            zoneViewPath = GetViewName(viewPath);
            return View(zoneViewPath);
        }

        /// <summary>
        /// 写入请求上下文数据
        /// </summary>
        private void SetTempData()
        {
            // These values are written to HttpContext.Items before each 404 so later code in this
            // same request can still read them.
            HttpContext.Items["SiteId"] = SiteId;
            HttpContext.Items["TemplateDirectory"] = TempleteDirectory;
        }

        private string GetCustomView()
        {
            //根据路由匹配，读取自定义匹配页面模板
            string zoneViewPath = null;
            // An empty path, such as the site root, matches no custom route, so Index then returns
            // a 404.
            if (string.IsNullOrEmpty(PagePath))
            {
                return null;
            }
            // Only routes whose template directory equals this value, ignoring case, are tried; a
            // null value matches none.
            string templatesDirectory = ViewBag.TemplateDirectory;
            //通过自定义路由获取自定义模板资源
            foreach (var customerRoute in SiteCustomerRoute.GetCustomerRouteCollection().Where(c => c.SiteTemplateDirectory.Equals(templatesDirectory, StringComparison.OrdinalIgnoreCase)))
            {
                string constraint = customerRoute.UrlConstraint;
                // Routes are tried in collection order and the first matching pattern wins; the
                // break stops later routes from overwriting the ViewBag values.
                if (Regex.IsMatch(PagePath, constraint, RegexOptions.IgnoreCase))
                {
                    ViewBag.HttpcacheSolutionId = customerRoute.HttpcacheSolutionId;
                    zoneViewPath = GetViewName(customerRoute.ViewPath);
                    ViewBag.Title = customerRoute.Title;
                    ViewBag.Keywords = customerRoute.Keywords;
                    ViewBag.Description = customerRoute.Description;
                    ViewBag.InfoTable = customerRoute.InfoTable;
                    ViewBag.ColumnId = customerRoute.ColumnId;
                    // The pattern runs again to keep the Match object, so the view can read its
                    // capture groups as parameters.
                    Regex reg = new Regex(constraint, RegexOptions.IgnoreCase);
                    ViewBag.CustomViewParameter = reg.Match(PagePath);
                    break;
                }
            }
            // Null here means no route matched.
            return zoneViewPath;
        }
    }
}
