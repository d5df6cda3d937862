/*
 * Before a login action runs, puts the login settings into ViewBag for the view: whether the
 * "PA-Oauth2" plugin is found, whether login is open, whether mobile login is supported, whether
 * the password is Base64-encoded and whether a verification code is required.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web;
using System;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Member.Controllers.Login
{
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ConfigAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // True whenever the plugin lookup returns any entry.
            filterContext.Controller.ViewBag.Oauth2Open = GetPluginsBLL.GetPluginInfo("PA-Oauth2") != null;
            MemberLoginConfig configData = MemberLoginConfig.Get();
            filterContext.Controller.ViewBag.Open = configData.Open;
            string loginType = configData.LoginType;
            int SupportMobileLogin = 0;
            // This is a substring test, so a LoginType such as "account,mobile" also gives 1.
            if (loginType.IndexOf("mobile") >= 0)
            {
                SupportMobileLogin = 1;
            }
            else if (loginType.IndexOf("mobile") >= 0)
            {
                SupportMobileLogin = 1;
            }
            filterContext.Controller.ViewBag.LoginBase64Encrypt = SystemConfig.Get().LoginBase64Encrypt;  // 登陆表单提交输入密码加密
            // Stored as an int flag (0 or 1), not a bool.
            filterContext.Controller.ViewBag.SupportMobileLogin = SupportMobileLogin;
            filterContext.Controller.ViewBag.VerificationCode = configData.VerificationCode;
        }
    }
}
