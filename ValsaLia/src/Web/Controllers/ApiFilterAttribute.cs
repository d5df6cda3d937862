/*
 * Authenticates signed API calls before ApiController runs them. OnActionExecuting reads the
 * method name and the AccessKeyId, Timestamp, SignatureNonce and Signature headers, looks up the
 * key's secret and checks that each value is present. CheckSignature then enforces the time window
 * and rejects reused nonces. It resolves exactly one web API method, checks that the key may call
 * it, hands its MethodInfo to the controller through ViewBag and recomputes the signature. Any
 * failure sets a 403 result.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web.Mvc;

namespace ValsaLia.Web.Controllers
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public class ApiFilterAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// These fields are thread-static, so each thread keeps its own values; OnActionExecuting
        /// writes them and CheckSignature reads them on the same thread.
        /// </summary>
        [ThreadStatic] static string _AccessKeyId;
        [ThreadStatic] static string _AccessKeySecret;
        [ThreadStatic] static string _Timestamp;
        [ThreadStatic] static string _SignatureNonce;
        [ThreadStatic] static string _Signature;
        [ThreadStatic] static string _Method;
        [ThreadStatic] static string _Authorizations;
        [ThreadStatic] static bool _IsSystemAccessKey = false;

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // An AllowAnonymous action or controller skips every check, so this filter does not
            // set ViewBag.MethodInfo for it.
            var attributeType = typeof(AllowAnonymousAttribute);
            if (filterContext.ActionDescriptor.IsDefined(attributeType, true) ||
                        filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(attributeType, true))
            {
                return;
            }
            var request = filterContext.RequestContext.HttpContext.Request;
            _Method = request["method"];
            _AccessKeyId = request.Headers["AccessKeyId"];
            _Timestamp = request.Headers["Timestamp"];
            _SignatureNonce = request.Headers["SignatureNonce"];
            _Signature = request.Headers["Signature"];

            SystemConfig _SystemConfig = SystemConfig.Get();
            string systemAccessKeyId = _SystemConfig.AccessKeyId;

            // The configured system key uses the configured secret and later skips the per-method
            // authorization check. Any other key gets its secret, plus a comma-separated list of
            // authorized method names, from AccessKeyBLL.
            if (_AccessKeyId == systemAccessKeyId)
            {
                _IsSystemAccessKey = true;
                _AccessKeySecret = _SystemConfig.AccessKeySecret;
            }
            else
            {
                _IsSystemAccessKey = false;
                AccessKeyBLL _AccessKeyBLL = new AccessKeyBLL();
                _AccessKeySecret = _AccessKeyBLL.GetAccessKeySecret(_AccessKeyId, out _Authorizations);
            }
            
            // The checks run in this order and only the first failure is reported; the
            // missing-secret check comes last, after all the header checks.
            if (string.IsNullOrEmpty(_Method))
            {
                SignatureError(filterContext, "method has not been set");
            }
            else if (string.IsNullOrEmpty(_AccessKeyId))
            {
                SignatureError(filterContext, "AccessKeyId in the request header has not set");
            }
            else if (!StringHelper.IsDateTime(_Timestamp))
            {
                SignatureError(filterContext, "Timestamp in the request header is error, Timestamp must be the GMT time and format is yyyy-MM-dd HH:mm:ss");
            }
            else if (string.IsNullOrEmpty(_SignatureNonce))
            {
                SignatureError(filterContext, "SignatureNonce in the request header is not set");
            }
            else if (string.IsNullOrEmpty(_Signature))
            {
                SignatureError(filterContext, "Signature in the request header is not set");
            }
            else if (string.IsNullOrEmpty(_AccessKeySecret))
            {
                SignatureError(filterContext, "AccessKeyId is error, no matching AccessKeySecret");
            }
            else
            {
                CheckSignature(filterContext);
            } 
        }

        void CheckSignature(ActionExecutingContext filterContext)
        {
            //检查时间戳是否在允许的时间范围以内
            DateTime dtRightNow = DateTime.UtcNow;
            // The age in whole minutes must lie in 0..TimestampInterval. With an interval of 15, a
            // timestamp 10 minutes old passes and one 16 minutes old fails. A timestamp 30 seconds
            // in the future gives -0.5, which truncates to 0 and still passes.
            var timespan = dtRightNow - DateTime.Parse(_Timestamp);
            var interval = SystemConfig.Get().TimestampInterval;
            if ((long)timespan.TotalMinutes > interval || (long)timespan.TotalMinutes < 0)
            {
                SignatureError(filterContext, "The timestamp has exceeded the allowed time range");
                return;
            }
            // The nonce stays cached for the same interval, so reusing it inside that window is
            // rejected. It is recorded before the method lookup, so a request that fails later
            // still uses it up.
            string cacheKey = "WebApiSignatureNonce_"+_SignatureNonce;
            if (CacheHelper.Get(cacheKey) != null)
            {
                SignatureError(filterContext, "SignatureNonce already exists, do not repeat the request");
                return;
            }
            else
            {
                CacheHelper.Add(cacheKey, "", interval);
            }

            //根据method获取请求的webapi类
            ApiAdminBLL _ApiAdminBLL = new ApiAdminBLL();
            // Names are matched case-insensitively, so two registered methods that differ only in
            // case count as a duplicate.
            var methods = _ApiAdminBLL.WebApiMethods.Where(c => c.Name.Equals(_Method, StringComparison.OrdinalIgnoreCase));
            //根据method参数找不到webapi类，返回错误信息
            if (methods.Count() == 0)
            {
                SignatureError(filterContext, "method error, no matching webapi");
                return;
            }
            //如果找到webapi类名重复，返回错误信息

            if (methods.Count() > 1)
            {
                SignatureError(filterContext, "webapi name is repeated");
                return;
            }

            var webApiMethod = methods.FirstOrDefault();
            if (!_IsSystemAccessKey)
            {
                //检查校验该方法是否授权
                var aus = string.IsNullOrEmpty(_Authorizations) ? new string[0] : _Authorizations.Split(',');
                // A null or empty list authorizes no method; each entry is compared
                // case-insensitively with the resolved method name.
                if (!aus.Contains(webApiMethod.Name, StringComparer.OrdinalIgnoreCase))
                {
                    SignatureError(filterContext, "Unauthorized access to this method");
                    return;
                }
            }
            

            // The MethodInfo is stored before the signature check; a bad signature still sets a
            // result, so the action never uses it.
            filterContext.Controller.ViewBag.MethodInfo = webApiMethod.MethodInfo;

            //检查签名
            //取参数
            var type = filterContext.RequestContext.HttpContext.Request.HttpMethod;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // POST requests sign their form fields and other verbs sign their query string, with
            // one value per key.
            if (type.Equals("post", StringComparison.OrdinalIgnoreCase))
            {
                NameValueCollection formCollection = filterContext.RequestContext.HttpContext.Request.Form;
                foreach (string key in formCollection.AllKeys)
                {
                    if (!parameters.ContainsKey(key))
                    {
                        parameters.Add(key, formCollection[key]);
                    }
                }
            }
            else
            {
                NameValueCollection requestCollection = filterContext.RequestContext.HttpContext.Request.QueryString;
                foreach (string key in requestCollection.AllKeys)
                {
                    parameters.Add(key, requestCollection[key]);
                }

            }

            var webApiHelper = new WebApiHelper(_AccessKeyId, _AccessKeySecret);
            // The signature covers the key id, the secret, the parameter string in the second
            // tuple item, the nonce and the timestamp; the client's value must match it exactly,
            // case included.
            var str = webApiHelper.GetQueryString(parameters);

            //生成签名
            var sign = webApiHelper.GetSignature(_AccessKeyId, _AccessKeySecret, str.Item2, _SignatureNonce, _Timestamp);
            //校验签名
            if (!_Signature.Equals(sign))
            {
                SignatureError(filterContext, "Signature is error");
            }


        }

        /// <summary>
        /// Replies 403 Forbidden with the description as the status text; setting Result keeps the
        /// action from running.
        /// </summary>
        void SignatureError(ActionExecutingContext filterContext, string description= "Signature is error")
        {
            HttpStatusCodeResult statusCodeResult = new HttpStatusCodeResult(System.Net.HttpStatusCode.Forbidden, description);
            filterContext.Result = statusCodeResult;
        }
    }
}
