/*
 * Checks a login request before the action runs, answering with a JSON TipsInfo when it fails.
 * Setting filterContext.Result skips the action. Both checks share one TipsInfo, and the
 * closed-login check must run first.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Web.Mvc;
using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.Member.Controllers.Login
{
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ValidateAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            MemberLoginConfig configData = MemberLoginConfig.Get();
            TipsInfo tipsInfo = new TipsInfo();
            CheckOpen(filterContext, configData, tipsInfo);
            // Passed by ref so the validator's result can replace the shared TipsInfo.
            ValidateVCode(filterContext, configData, ref tipsInfo);
        }
        private void CheckOpen(ActionExecutingContext filterContext, MemberLoginConfig configData, TipsInfo tipsInfo)
        {
            int open = configData.Open;
            // Only 0 counts as closed; any other value lets the request through.
            if (open == 0)
            {
                tipsInfo.Msg = "对不起，用户登录功能已关闭!";
                tipsInfo.State = 0;
                filterContext.Result = new JsonResult() { Data = tipsInfo };
            }
        }
        private void ValidateVCode(ActionExecutingContext filterContext, MemberLoginConfig configData, ref TipsInfo tipsInfo)
        {
            // State 0 means CheckOpen already rejected the request, so its message is kept rather
            // than overwritten.
            if (tipsInfo.State == 0)
            {
                return;
            }
            // A VerificationCode setting of 0 turns the code check off.
            if (configData.VerificationCode == 0)
            {
                return;
            }
            var request = filterContext.HttpContext.Request;
            string formVCode = request.Form["VerificationCode"].Format(""); ;
            VerificationCodeBLL VerificationCodeBLL = new VerificationCodeBLL();
            tipsInfo = VerificationCodeBLL.Validate(formVCode);
            // Any State other than 1 from the validator blocks the login.
            if (tipsInfo.State != 1)
            {
                filterContext.Result = new JsonResult() { Data = tipsInfo };
            }
        }
    }
}
