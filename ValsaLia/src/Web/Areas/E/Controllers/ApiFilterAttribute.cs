/*
 * Guards API actions before they run. Unless the action or its controller allows anonymous access,
 * it reads a "method" name from the request and finds the caller's secret. It then matches the
 * name against the registered web API methods, checks the caller's access list and, where the
 * method requires it, the request signature. Finally it hands the matched MethodInfo to the
 * controller through ViewBag. Every failure sets a 403 result, which keeps the action from
 * executing.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    /// <summary>
    /// Api接口过滤器
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public class ApiFilterAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 当Api执行之前,验证并调用方法的MethodInfo信息.
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            SystemConfig systemConfig = SystemConfig.Get();
            bool isSelfRequest = false;
            string accessList = null;
            if (filterContext.ActionDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true)
                    || filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true))
            {
                return;
            }

            HttpRequestBase request = filterContext.RequestContext.HttpContext.Request;
            // The lookup order is query string, then form, then header, and the first non-null
            // value wins. So an empty query value is not replaced by a form value and is rejected
            // below.
            string method = request.QueryString["method"];
            if (method == null)
                method = request.Form["method"];
            if (method == null)
                method = request.Headers["method"];
            if (string.IsNullOrEmpty(method))
            {
                Error(filterContext, "the method parameter is undefined");
                return;
            }


            //系统本身请求验证
            string localAccessKeyId = request.Headers["AccessKeyId"];
            string localAccessKeySecret;
            // A key equal to the system's own AccessKeyId uses the configured secret and skips the
            // access-list check. Other keys are resolved through AccessKeyBLL, which also fills
            // accessList.
            if (localAccessKeyId == systemConfig.AccessKeyId)
            {
                isSelfRequest = true;
                localAccessKeySecret = systemConfig.AccessKeySecret;
            }
            else
            {
                DataBaseContext dbContext = DbHelper.DbContext();
                AccessKeyBLL accessKeyBLL = new AccessKeyBLL(dbContext);
                localAccessKeySecret = accessKeyBLL.GetAccessKeySecret(localAccessKeyId, out accessList);
            }

            var method0 = new ApiAdminBLL().WebApiMethods.Where(c => c.Name.Equals(method, StringComparison.OrdinalIgnoreCase));
            // Name matching ignores case; both an unknown name and an ambiguous one are rejected,
            // so exactly one method goes forward.
            if (method0.Count() == 0)
            {
                Error(filterContext, "method " + method + " not defined");
                return;
            }
            else if (method0.Count() > 1)
            {
                Error(filterContext, "method " + method + " repeated definition");
                return;
            }
            else
            {
                var webApi = method0.FirstOrDefault();
                // A null or empty access list imposes no restriction. Otherwise the
                // comma-separated list must name the method, e.g. "GetUser,ListOrders" admits
                // "getuser" but not "DeleteUser".
                if (!isSelfRequest && !string.IsNullOrEmpty(accessList) && !accessList.Split(',').Contains(webApi.Name, StringComparer.OrdinalIgnoreCase))
                {
                    Error(filterContext, filterContext.HttpContext.Request.Url.ToString() + " method " + method + "  is not authorized");
                    return;
                }
                else if (webApi.CheckSignature && StringHelper.DomainFormat(systemConfig.Domain, false).Split(':')[0].Equals("localhost", StringComparison.OrdinalIgnoreCase) == false)
                {
                    TipsInfo tipsInfo = WebApiHelper.CheckSignature(request, localAccessKeySecret, systemConfig.TimestampInterval);
                    if (tipsInfo.State == (int)TipsState.Error)
                    {
                        Error(filterContext, tipsInfo.Msg);
                        return;
                    }
                }

                // The action reads ViewBag.MethodInfo to learn which API method was resolved.
                dynamic viewBag = ((ControllerContext)filterContext).Controller.ViewBag;
                viewBag.MethodInfo = webApi.MethodInfo;
            }
        }

        /// <summary>
        /// Assigning a 403 HttpStatusCodeResult to Result short-circuits the pipeline, so the
        /// action never runs.
        /// </summary>
        void Error(ActionExecutingContext filterContext, string description = "Signature is error")
        {
            var result = new HttpStatusCodeResult(403, description);
            filterContext.Result = result;
        }
    }
}
