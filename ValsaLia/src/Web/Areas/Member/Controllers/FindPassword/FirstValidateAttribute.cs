/*
 * This filter guards find-password form posts. It loads the find-password settings and answers
 * with a JSON tips object if the feature is closed. Otherwise it checks the posted verification
 * code when the settings require one. Setting filterContext.Result stops the action from running,
 * so either failure answers the request directly.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Member.Controllers.FindPassword
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class FirstValidateAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            TipsInfo tipsInfo = new TipsInfo();
            MemberFindPasswordConfig configData = ConfigModelBase<MemberFindPasswordConfig>.Get();

            // Order matters here: ValidateVCode returns early when tipsInfo.State is 0, which is
            // the value CheckOpen writes when the feature is closed.
            CheckOpen(filterContext, configData, tipsInfo);

            ValidateVCode(filterContext, configData, ref tipsInfo);
        }

        /// <summary>
        /// 检测是否开放找回密码
        /// </summary>
        private void CheckOpen(ActionExecutingContext filterContext, MemberFindPasswordConfig configData, TipsInfo tipsInfo)
        {
            if (configData.Open == 0)
            {
                tipsInfo.Msg = "对不起，找回密码功能已关闭，详情请联系管理员！";
                tipsInfo.State = 0;
                filterContext.Result = new JsonResult { Data = tipsInfo };
            }
        }

        /// <summary>
        /// 验证验证码
        /// </summary>
        private void ValidateVCode(ActionExecutingContext filterContext, MemberFindPasswordConfig configData, ref TipsInfo tipsInfo)
        {
            if (tipsInfo.State == 0)
            {
                return;
            }
            if (configData.VerificationCode == 0)
            {
                return;
            }
            string code = StringHelper.Format<string>(filterContext.HttpContext.Request.Form["VerificationCode"], "");
            VerificationCodeBLL BLL = new VerificationCodeBLL();
            tipsInfo = BLL.Validate(code);
            // Any State other than 1 from Validate counts as a failed code, and the BLL's tips
            // object is sent back as JSON in place of the action.
            if (tipsInfo.State != 1)
            {
                filterContext.Result = new JsonResult { Data = tipsInfo };
            }
        }
    }
}
