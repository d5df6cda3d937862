/*
 * Serves dynamically published site pages by turning the routed path into a column page, an info
 * detail page or a custom route view. Index stores the path, loads site data and runs path
 * matching. It loads detail or column data only when a match was found. It then picks a custom
 * route when ColumnId is 0, otherwise the detail or column template. SetTempData puts SiteId and
 * the template directory into HttpContext.Items before a not-found result is returned.
 * GetCustomView fills ViewBag from the first custom route that matches.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Web.Common;
using ValsaLia.Web.Filter;
using ValsaLia.Common;

namespace ValsaLia.Web.Controllers
{
    public class DefaultController : BaseController
    {
        /// <summary>
        /// 动态发布页面
        /// </summary>
        /// <returns>相应的页面</returns>
        [HttpCacheFilter(Order = 0)]
        [CompressFilter(Order = 1)]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Index()
        {
            //路由匹配请求页面
            if (RouteData.Values["path"] != null)
            {
                PagePath = (RouteData.Values["path"]).ToString();
                ViewBag.PagePath = PagePath;
            }
            else
            {
                // A missing "path" route value becomes an empty string, which makes GetCustomView
                // return null and so leads to a 404 when ColumnId is 0.
                PagePath = "";
                ViewBag.PagePath = "";
            }
            GetSiteData(SiteId);
            PathMatchHandle();
            // Detail or column data is loaded only when IsMatch is 1, and IsDetailPage chooses
            // which of the two is loaded.
            if (IsMatch == 1)
            {
                if (IsDetailPage == 1)
                {
                    GetinfoDetailData();
                }
                else
                {
                    GetColumnData();
                }
            }
            string viewName;
            //自定义页面路由
            if (ColumnId == 0)
            {
                // A ColumnId of 0 leaves custom routes as the only possible source of a view, and
                // a miss returns 404.
                viewName = GetCustomView();
                if (!String.IsNullOrEmpty(viewName))
                {
                    return View(viewName);
                }

                SetTempData();
                return new HttpNotFoundResult();
            }
            string viewPath;
            if (IsDetailPage == 1)
            {
                // A detail page whose DetailId is 0 gets the same 404 handling as a custom route
                // miss.
                if (DetailId == 0)
                {
                    SetTempData();
                    return new HttpNotFoundResult();
                }
                else
                {
                    viewPath = DetailViewPath;
                    if (string.IsNullOrEmpty(viewPath))
                    {
                        return Content("当前页面还未设置内容页模板!");
                    }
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
            viewName = GetViewName(viewPath);
            return View(viewName);
        }



        /// <summary>
        /// 设置view中所需要用到的数据
        /// </summary>
        private void SetTempData()
        {
            HttpContext.Items["SiteId"] = SiteId;
            HttpContext.Items["TemplateDirectory"] = TempleteDirectory;
        }

        /// <summary>
        /// 获取自定义页面
        /// </summary>
        private string GetCustomView()
        {
            string viewName = null;
            if (String.IsNullOrEmpty(this.PagePath))
            {
                return null;
            }
            // Routes are kept only when their template directory equals this value, ignoring case.
            String templatesDirectory = ViewBag.TemplateDirectory;
            //放在该分支下,不同路由展示不同的视图文件
            IEnumerable<SiteCustomerRoute> routes = SiteCustomerRoute.GetCustomerRouteCollection()
               .Where(c => c.SiteTemplateDirectory.Equals(templatesDirectory, System.StringComparison.OrdinalIgnoreCase));

            // The first route whose UrlConstraint matches wins, because the loop breaks, so the
            // order of the collection decides overlaps.
            foreach (SiteCustomerRoute c in routes)
            {
                string customRegPattern = c.UrlConstraint;
                if (Regex.IsMatch(this.PagePath, customRegPattern, RegexOptions.IgnoreCase))
                {
                    ViewBag.HttpcacheSolutionId = c.HttpcacheSolutionId;
                    viewName = GetViewName(c.ViewPath);
                    ViewBag.Title = c.Title;
                    ViewBag.Keywords = c.Keywords;
                    ViewBag.Description = c.Description;
                    ViewBag.InfoTable = c.InfoTable;
                    ViewBag.ColumnId = c.ColumnId;
                    // The pattern is matched again so the view can read its capture groups from
                    // CustomViewParameter.
                    Regex re = new Regex(customRegPattern, RegexOptions.IgnoreCase);
                    ViewBag.CustomViewParameter = re.Match(this.PagePath);
                    break;
                }
            }
            // This is null when no route matched, and Index then returns 404.
            return viewName;
        }

    }
}
