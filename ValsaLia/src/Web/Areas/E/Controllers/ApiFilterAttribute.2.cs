/*
 * Guards API actions before they run. It reads the requested method name, looks up the secret for
 * the caller's access key, checks that the key may call that method, and can also verify a request
 * signature. Any failure goes through Error, which sets a 403 result and so stops the action. On
 * success, the single matching descriptor's MethodInfo is put on the controller's ViewBag for the
 * action to use.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    [System.AttributeUsage(System.AttributeTargets.Method, Inherited = false)]
    public class ApiFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            SystemConfig config = SystemConfig.Get();
            bool isSystemAuthorized = false;
            string custodyMethodNames = null;
            // AllowAnonymous on the action or on its controller skips every check, so
            // ViewBag.MethodInfo is never set for those actions.
            if (filterContext.ActionDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true)
                || filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true))
            {
                return;
            }
            HttpRequestBase request = filterContext.RequestContext.HttpContext.Request;
            // The method name comes from the query string, then the form, then a header. A null
            // value falls through to the next source, but an empty string stops the search and is
            // rejected just below.
            string methodName = request.QueryString["method"];
            if (methodName == null)
            {
                methodName = request.Form["method"];
            }
            if (methodName == null)
            {
                methodName = request.Headers["method"];
            }
            if (string.IsNullOrEmpty(methodName))
            {
                this.Error(filterContext, "the method parameter is undefined");
                return;
            }
            string accessKeyId = request.Headers["AccessKeyId"];            
            string accessKeySecret;
            // A header equal to the configured key makes the caller system-authorized, so it uses
            // the configured secret and skips any per-key method list. Any other value gets its
            // secret and a comma-separated method list from AccessKeyBLL.
            if (accessKeyId == config.AccessKeyId)
            {
                isSystemAuthorized = true;
                accessKeySecret = config.AccessKeySecret;
            }
            else
            {
                AccessKeyBLL keyBLL = new AccessKeyBLL(DbHelper.DbContext());
                accessKeySecret = keyBLL.GetAccessKeySecret(accessKeyId, out custodyMethodNames);
            }
            ApiAdminBLL adminBLL = new ApiAdminBLL();

            // Names match case-insensitively, and exactly one descriptor must match: zero matches
            // and several matches are both rejected.
            var methodInfos = adminBLL.WebApiMethods.Where(c => c.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase));
            if(methodInfos.Count()==0)
            {
                this.Error(filterContext, $"method {methodName} not defined");
                return;
            }
            if (methodInfos.Count() > 1)
            {
                this.Error(filterContext, $"method {methodName} repeated definition");
                return;
            }
            WebApiDescriptor methodInfo = methodInfos.FirstOrDefault();

            //鉴权
            if (!isSystemAuthorized && !string.IsNullOrEmpty(custodyMethodNames))
            {
                // A non-system key with a null or empty list is not limited to any method.
                // Otherwise the resolved name must be in the list, ignoring case, so
                // "getInfo,listInfo" admits "GetInfo". Entries are not trimmed.
                string[] methodNameArray = custodyMethodNames.Split(',');
                if (!methodNameArray.Contains(methodInfo.Name, StringComparer.OrdinalIgnoreCase))
                {
                    Error(filterContext, $"{ filterContext.HttpContext.Request.Url.ToString()} method {methodName}  is not authorized");
                    return;
                }
            }
            
            if (methodInfo.CheckSignature)
            {
                string domain = config.Domain;
                domain = StringHelper.DomainFormat(domain, false);
                // The host is the configured domain up to any port, so "localhost:8080" gives
                // "localhost". With that host, the signature check is skipped.
                string host = domain.Split(':')[0];                      

                //非本机请求，进行签名检测
                if (!host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                {
                    // A State of 0 means the signature was rejected, and its Msg becomes the 403
                    // description.
                    TipsInfo tipsInfo = WebApiHelper.CheckSignature(request, accessKeySecret, config.TimestampInterval);
                    if (tipsInfo.State == 0)
                    {
                        this.Error(filterContext, tipsInfo.Msg);
                        return;
                    }
                }                
            }

            filterContext.Controller.ViewBag.MethodInfo = methodInfo.MethodInfo;
        }

        /// <summary>
        /// Every rejection becomes 403 Forbidden, with the description as the status text.
        /// </summary>
        private void Error(ActionExecutingContext filterContext, string description = "Signature is error")
        {
            HttpStatusCodeResult result = new HttpStatusCodeResult(HttpStatusCode.Forbidden, description);
            filterContext.Result = result;
        }
    }
}
