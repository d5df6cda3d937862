/*
 * Caches MVC view results per site and request path, both in a server-side cache and through HTTP
 * response cache headers. Before an action runs, OnActionExecuting builds a key from the siteId
 * route value and the request path. On a hit it replaces the action's result with a copy of the
 * stored ViewResult. After an action runs, OnActionExecuted reads the cache solution id the
 * controller left in ViewBag and asks HttpCacheSolutionBLL for a duration and a device flag. It
 * then stores the ViewResult under the same key and writes cache headers. Both methods must build
 * the key identically, or stored entries are never found.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;

namespace ValsaLia.Web.Filter
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class HttpCacheFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            string siteId = filterContext.RouteData.Values["siteId"]?.ToString();
            string requestUrl = filterContext.HttpContext.Request.Path;
            // The key is the siteId route value, a colon, then the lowercased output of
            // StringHelper.Unique on the path. For site 3 the key starts with "3:"; a missing
            // siteId leaves it starting with ":".
            string cacheKey = siteId + ":" + StringHelper.Unique<string>(requestUrl, "", false).ToLower();
            object viewCache = CacheHelper.Get(cacheKey);
            if (viewCache != null)
            {
                // The hard cast relies on OnActionExecuted storing only ViewResult objects under
                // these keys.
                var cachedResult = (ViewResult)viewCache;
                // The stored ViewResult is shared by every request that hits this key, so each
                // request renders its own copy with the current user set, or the page would show
                // whoever filled the cache.
                var viewCacheResult = new ViewResult
                {
                    ViewName = cachedResult.ViewName,
                    MasterName = cachedResult.MasterName,
                    View = cachedResult.View,
                    ViewData = new ViewDataDictionary(cachedResult.ViewData),
                    TempData = cachedResult.TempData,
                    ViewEngineCollection = cachedResult.ViewEngineCollection
                };
                viewCacheResult.ViewBag.CurrentUser = filterContext.Controller.ViewBag.CurrentUser;
                // ColumnId flows the other way: the value saved with the cached view is copied
                // back to the controller's ViewBag, so code reading it there after the hit still
                // finds it.
                filterContext.Controller.ViewBag.ColumnId = viewCacheResult.ViewBag.ColumnId;
                // Setting Result here makes MVC skip the action method and use this copy instead.
                filterContext.Result = viewCacheResult;


            }
           
        }

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            double duration = 0;
            byte varyByDevice = 0;

            //不启用                
            int httpcacheSolutionId = StringHelper.Format<int>(filterContext.Controller.ViewBag.HttpcacheSolutionId);
            // A zero solution id turns caching off for this request.
            if (httpcacheSolutionId == 0)
            {
                return;
            }
            // Actions that threw are neither stored nor given cache headers.
            if (filterContext.Exception != null)
            {
                return;
            }

            //获取缓存方案
            GetHttpSolution(filterContext, httpcacheSolutionId, ref duration, ref varyByDevice);
            // The BLL decides the duration in seconds; zero or less means this page is not cached
            // at all.
            if (duration <= 0)
            {
                return;
            }
            string siteId = filterContext.RouteData.Values["siteId"]?.ToString();
            string requestUrl = filterContext.HttpContext.Request.Path;
            string cacheKey = siteId + ":" + StringHelper.Unique<string>(requestUrl, "", false).ToLower();


            var result = filterContext.Result;
            if (result is ViewResult)
            {
                // Only ViewResult is stored server-side, but any result type that reaches this
                // point still gets the response headers below.
                CacheHelper.Add(cacheKey, result,duration);
             }
            // Expiry is fixed once here, so the server entry and the HTTP headers share the same
            // duration.
            var exprieDate = DateTime.Now.AddSeconds(duration);
            AddResponseCache(filterContext, exprieDate, varyByDevice);
        }


        #region 获取页面的缓存设置

        private void GetHttpSolution(ActionExecutedContext filterContext, int httpcacheSolutionId, ref double duration, ref byte varyByDevice)
        {
            if (httpcacheSolutionId == 0)
            {
                // A duration of -1 makes the caller stop before anything is cached.
                duration = -1;
                return;
            }

            int channelId = 1;  //默认频道
            bool isInfoDetail = false; //是否是详细页面
            if (filterContext.Controller.ViewBag.InfoId != null)
            {
                isInfoDetail = true;
            }
            if (filterContext.Controller.ViewBag.CurrentPage != null)
            {
                // CurrentPage is unboxed straight to int, so a non-int value throws; when it is
                // absent, channel 1 is used.
                channelId = (int)filterContext.Controller.ViewBag.CurrentPage;
            }

            HttpCacheSolutionBLL.GetHttpSolution(filterContext.HttpContext, isInfoDetail, channelId, httpcacheSolutionId, ref duration, ref varyByDevice);
        }
        #endregion

        #region 往前端输出缓存设置

        /// <summary>
        /// 输出 缓存相应
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="exprieDate"></param>
        private void AddResponseCache(ActionExecutedContext filterContext, DateTime exprieDate, byte varyByDevice)
        {
            //过期时间.格林尼治时间  GMT time
            if (filterContext.HttpContext.Request.HttpMethod.Equals("post", StringComparison.OrdinalIgnoreCase))
            {
                // POST responses never get cache headers, though their ViewResult may already have
                // been stored server-side.
                return;
            }
            HttpCachePolicyBase cache = filterContext.HttpContext.Response.Cache;
            cache.SetCacheability(HttpCacheability.Public); //输出缓存头信息
            cache.VaryByParams["http-no-cache"] = true; //设置缓存变化的QueryString http-no-cache
            cache.VaryByHeaders["host"] = true;//设置缓存变化的header host
            if (varyByDevice == 1)
            {
                // With the flag set to 1, cached copies are also split by the custom "Device" key.
                cache.SetVaryByCustom("Device");
            }
            // The time is measured again, so max-age comes out just under the duration, e.g.
            // slightly below 60 seconds for a 60-second duration.
            var time = exprieDate - DateTime.Now;
            cache.SetExpires(exprieDate);
            cache.SetMaxAge(time); //返回客户端过期时间
            cache.AppendCacheExtension("must-revalidate, proxy-revalidate");

        }

        #endregion 

        /// <summary>
        ///  把返回的视图 赋值给字符串
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="expireDateTime"></param>
        private void AddCustomerServerCache(ActionExecutedContext filterContext, DateTime expireDateTime, byte varyByDevice)
        {
            // Renders a full ViewResult into an HTML string and swaps it for a ContentResult;
            // partial views and views the engines cannot find leave the result untouched.
            using (StringWriter stringWriter = new StringWriter())
            {
                string viewNamePath = "";
                if (filterContext.Result is PartialViewResult)
                {
                    return;
                }
                else if (filterContext.Result is ViewResult)
                {
                    ViewResult currentVR = (ViewResult)filterContext.Result;
                    viewNamePath = currentVR.ViewName.ToLower();
                    // The view is looked up by its lowercased name together with the original
                    // master name.
                    var result = ViewEngines.Engines.FindView(filterContext.Controller.ControllerContext, viewNamePath, currentVR.MasterName);
                    if (result.View != null)
                    {


                        //把 FileView渲染成内容 
                        ViewContext viewContext = new ViewContext(filterContext.Controller.ControllerContext, result.View,
                             filterContext.Controller.ViewData,
                             filterContext.Controller.TempData,
                             stringWriter);
                        result.View.Render(viewContext, stringWriter);
                        string outHtml = stringWriter.GetStringBuilder().ToString();
                        stringWriter.Flush();
                        stringWriter.Close();
                        // The rendered markup is always sent as UTF-8 HTML, whatever content type
                        // the view would have set.
                        filterContext.Result = new ContentResult()
                        {
                            Content = outHtml,
                            ContentType = "text/html; charset=utf-8"

                        };
                    }
                }
            }


        }
    }
}
