/*
 * Action filter that checks a step-one find-password request before the action runs, and answers
 * with a JSON TipsInfo when the request is rejected. It loads the configuration once and passes it
 * and one TipsInfo through two checks: whether the feature is open, then the posted verification
 * code. The first check's outcome reaches the second only through the shared TipsInfo's State.
 */
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.Member.Controllers.FindPassword
{
    /// <summary>
    /// 找回密码Step1验证用户输入的基本信息
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class FirstValidateAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 校验输入的基本信息是否正确
        /// </summary>
        /// <param name="filterContext"></param>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            TipsInfo tipsInfo = new TipsInfo();

            MemberFindPasswordConfig configData = ConfigModelBase<MemberFindPasswordConfig>.Get();

            // CheckOpen must run first, because ValidateVCode reads the State that CheckOpen may
            // have set to 0.
            CheckOpen(filterContext, configData, tipsInfo);

            ValidateVCode(filterContext, configData, ref tipsInfo);
        }

        /// <summary>
        /// 判断找回密码功能是否开放
        /// </summary>
        /// <param name="filterContext">过滤器上下文</param>
        /// <param name="configData">配置</param>
        /// <param name="tipsInfo">提示信息实体</param>
        private void CheckOpen(ActionExecutingContext filterContext, MemberFindPasswordConfig configData, TipsInfo tipsInfo)
        {
            // An Open value of 0 means the feature is turned off; any other value lets the request
            // continue.
            if (configData.Open == 0)
            {
                tipsInfo.Msg = "对不起，找回密码功能已关闭，详情请联系管理员！";
                tipsInfo.State = 0;
                // Setting Result in OnActionExecuting stops MVC from running the action, so the
                // client gets only this JSON.
                filterContext.Result = new JsonResult { Data = tipsInfo };
            }
        }

        /// <summary>
        /// 校验验证码
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="configData">配置</param>
        /// <param name="tipsInfo">提示信息</param>
        private void ValidateVCode(ActionExecutingContext filterContext, MemberFindPasswordConfig configData, ref TipsInfo tipsInfo)
        {
            // A State of 0 means a failure, such as the closed feature, has already been recorded,
            // so the code is not checked.
            if (tipsInfo.State == 0)
            {
                return;
            }

            // When the configuration does not require a code, the request passes without any code
            // check.
            if (configData.VerificationCode == 0)
            {
                return;
            }

            var request = filterContext.HttpContext.Request;

            string vcode = StringHelper.Format<string>(request.Form["VerificationCode"], "");

            VerificationCodeBLL verificationCodeBll = new VerificationCodeBLL();

            // Through ref, tipsInfo is replaced by the business layer's result, and only a State
            // of exactly 1 lets the action run.
            tipsInfo = verificationCodeBll.Validate(vcode);
            if (tipsInfo.State != 1)
            {
                filterContext.Result = new JsonResult { Data = tipsInfo };
            }
        }
    }
}
