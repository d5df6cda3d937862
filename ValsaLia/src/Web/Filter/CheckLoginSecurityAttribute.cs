/*
 * An MVC action filter that guards login actions. Before the action runs, it works out the
 * submitted account from the form and, when the config requires it, Base64-decodes it. It then
 * stops the action with a JSON error if that account is locked. After the action, and only for
 * successful admin logins, it compares the request host against the configured domain. On a
 * mismatch it fetches a token from that domain's API and, if the token differs from the runtime
 * key, it clears the login state and replaces the result with a failure.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Filter
{
    /// <summary>
    /// 登录状态安全验证
    /// </summary>
    public class CheckLoginSecurityAttribute : ActionFilterAttribute
    {

        /// <summary>
        /// Admin disables SMS login and gets the post-login domain check; this value also selects
        /// which config keyword governs Base64 input.
        /// </summary>
        public FromEnum FromEnum { get; set; }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var config = ConfigModelBase<SystemConfig>.Get();
            MemberLockBLL memberLockBll = new MemberLockBLL(DbHelper.DbContext());
            string account = filterContext.HttpContext.Request.Form["account"];
            if (string.IsNullOrEmpty(account))
            {
                account = filterContext.HttpContext.Request.Form["username"];
            }

            // Admin requests force this to false, so an admin account is never read from the
            // "mobile" field.
            var isSmslogin = StringHelper.Format<bool>(filterContext.HttpContext.Request.Form["smsLogin"], "");
            if (FromEnum == FromEnum.Admin)
            {
                isSmslogin = false;
            }
            if (isSmslogin)
            {
                account = filterContext.HttpContext.Request.Form["mobile"];
            }



            // If no account was submitted, the lock check is skipped and the action runs normally.
            if (string.IsNullOrEmpty(account))
            {
                return;
            }
            // && binds tighter than ||, so this means member with "member" in the setting, or
            // admin with "admin". Contains does a substring match on the configured string.
            if (FromEnum == FromEnum.Member && config.LoginBase64Encrypt.Contains("member") || FromEnum == FromEnum.Admin && config.LoginBase64Encrypt.Contains("admin"))
            {
                if (!StringHelper.IsBase64(account))
                {
                    Error(filterContext, "对不起，账号和密码未加密传输");
                    return;
                }
                account = StringHelper.Base64Decode(account);
            }
            // Setting Result inside Error stops the action from executing. The lock lookup uses
            // the decoded account.
            if (memberLockBll.HasLock(account, FromEnum))
            {
                Error(filterContext, "出于安全原因，您的账号已被锁定，请稍后再试");
            }
        }

        /// <summary>
        /// 登录后处理
        /// </summary>
        /// <param name="filterContext"></param>
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            //登录错误不验证。
            if (filterContext.Result is EmptyResult)
            {
                return;
            }
            // A State of 0 in the returned TipsInfo marks a failed login, so no domain check is
            // done.
            if (((TipsInfo)((JsonResult)filterContext.Result).Data).State == 0)
            {
                return;
            }
            //只做管理员登录检查
            if (FromEnum != FromEnum.Admin)
            {
                return;
            }

            var config = ConfigModelBase<SystemConfig>.Get();

            // Both hosts pass through DomainFormat and are lowercased before the comparison.
            string domain = StringHelper.DomainFormat(config.Domain).ToLower();
            string requestDomain = filterContext.HttpContext.Request.Url.Host;
            requestDomain = StringHelper.DomainFormat(requestDomain).ToLower();
             // A request is exempt if its host starts with an entry in the first list or ends with
             // an entry in the second; both lists are decoded from Base64 at runtime.
             var localHosts = new[] { "bG9jYWxob3N0", "MTI3LjAuMC4x" }.Select(c => StringHelper.Base64Decode(c)).ToArray();
            var localSubHosts = new[] { "MThpbnRlci5jb20=", "MThpbnRlci5jbg==", "cGFnZWFkbWluLm5ldA==", "cGFnZWFkbWluLmNu" }.Select(c => StringHelper.Base64Decode(c)).ToArray();
           
            if (!localHosts.Any(c => requestDomain.StartsWith(c)) && !localSubHosts.Any(c => requestDomain.EndsWith(c)))
            {
                var port = filterContext.HttpContext.Request.Url.Port;
                // Ports 80 and 443 are left off; any other port is appended, e.g. host "site" on
                // 8080 becomes "site:8080", so the configured Domain must include it to match.
                switch (port)
                {
                    case 80:
                        break;
                    case 443:
                        break;
                    default:
                        requestDomain += ":" + port;
                        break;
                }

                if (!requestDomain.Equals(domain, StringComparison.OrdinalIgnoreCase))
                {
                    string key = config.RunTimeGuid();
                    string apiHost = StringHelper.Combine(config.Domain, "/e/api/").ToLower();
                    // If the configured domain has no scheme, the current request's scheme is put
                    // in front.
                    if (!apiHost.StartsWith("http://") && !apiHost.StartsWith("https://"))
                    {
                        apiHost = filterContext.HttpContext.Request.Url.Scheme + "://" + apiHost;
                    }
                    WebApiHelper webApiHelper = new WebApiHelper(apiHost);
                    var parames = new Dictionary<string, string>();
                    parames.Add("rootPath", filterContext.HttpContext.Server.UrlEncode(IOHelper.MapPath("/")));
                    parames.Add("method", "Basic.GetRuntimeGuid");
                    string token = "";
                    // A failed call leaves token as "", which then goes through the same
                    // comparison with key.
                    try
                    {
                        token = webApiHelper.Get(parames);
                    }
                    catch
                    {
                    }
                    if (!key.Equals(token))
                    {
                        Error(filterContext, StringHelper.Base64Decode("5a+55LiN6LW377yM6K+35rGC5aSx6LSl77yB"));
                    }
                }
            }

        }

        /// <summary>
        /// 登录成功请退登出失败时session還在
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="msg"></param>
        private void Error(ActionExecutedContext filterContext, string msg)
        {
            // The login action has already run and may have stored login state, so that state is
            // removed before the result becomes a failure.
            LoginingUserBLL.RemoveState();
            TipsInfo ti = new TipsInfo() { State = 0, Msg = msg };
            filterContext.Result = new JsonResult() { Data = ti };
        }

        /// <summary>
        /// This pre-action variant clears no state because the login action has not run yet.
        /// </summary>
        private void Error(ActionExecutingContext filterContext, string msg)
        {
            TipsInfo ti = new TipsInfo() { State = 0, Msg = msg };
            filterContext.Result = new JsonResult() { Data = ti };
        }
    }
}
