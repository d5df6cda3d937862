/*
 * This filter guards registration submissions: before the action runs, it reads the registration
 * config, publishes the required-field states to ViewBag, and then runs a fixed chain of checks.
 * The checks go in order: sign-up open, image verification code, email code, then SMS code. One
 * TipsInfo is threaded through the chain, so each check skips when State is 0. A failing check
 * sets filterContext.Result to a JSON TipsInfo, which stops the action from executing.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Member.Controllers.Reg
{

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ValidateAttribute : ActionFilterAttribute
    {
        public ValidateAttribute() : base()
        {
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var configData = MemberRegConfig.Get();
            var tipsInfo = new TipsInfo();
            GetSet(filterContext, configData);
            // A new TipsInfo starts with State 1 (success); only a closed sign-up sets it
            // to 0 here, which makes every later check return early.
            CheckOpen(filterContext, configData, tipsInfo);
            ValidateVCode(filterContext, configData, ref tipsInfo);
            ValidateEmailCode(filterContext, configData, ref tipsInfo);
            ValidateSmsCode(filterContext, configData, ref tipsInfo);
        }



        /// <summary>
        /// This maps a field setting of 2 to state 1 and any other value to 0. For example,
        /// MobileFieldSet 2 gives MobileState 1, while 1 gives 0. The value 2 is the same setting
        /// that enables the email and SMS code checks below.
        /// </summary>
        private void GetSet(ActionExecutingContext filterContext, MemberRegConfig configData)
        {
            // Unlike ConfigAttribute, DefaultState is stored here as the raw config value, without
            // the StringHelper.Format<int> conversion.
            filterContext.Controller.ViewBag.DefaultState = configData.DefaultState;
            byte ms = 0;
            byte es = 0;
            if (configData.MobileFieldSet == 2)
            {
                ms = 1;
            }
            if (configData.EmailFieldSet == 2)
            {
                es = 1;
            }
            filterContext.Controller.ViewBag.EmailState = es;
            filterContext.Controller.ViewBag.MobileState = ms;
        }

        /// <summary>
        /// An Open value of 0 means registration is closed. The client receives the message and
        /// State as JSON instead of the action's own response.
        /// </summary>
        private void CheckOpen(ActionExecutingContext filterContext, MemberRegConfig configData, TipsInfo tipsInfo)
        {
            if (configData.Open == 0)
            {//注册是否开放
                tipsInfo.Msg = "对不起，用户注册功能已关闭!";
                tipsInfo.State = 0;
                // This JsonResult leaves JsonRequestBehavior at its default, which MVC serves only
                // for non-GET requests, unlike the email and verification code results.
                filterContext.Result = new JsonResult { Data = tipsInfo };
            }
        }

        /// <summary>
        /// This check runs only when MobileFieldSet is 2. It pairs the posted "mobile" value with
        /// "SmsCode" and validates them through SmsCodeBLL.
        /// </summary>
        private void ValidateSmsCode(ActionExecutingContext filterContext, MemberRegConfig configData, ref TipsInfo tipsInfo)
        {
            if (tipsInfo.State == 0)
            {
                return;
            }
            if (configData.MobileFieldSet != 2)
            {
                return;
            }
            var req = filterContext.HttpContext.Request;
            var userName = StringHelper.Format<string>(req.Form["mobile"]);
            var smsCode = StringHelper.Format<string>(req.Form["SmsCode"]);
            var smsBLL = new SmsCodeBLL();
            // Through ref, the caller's TipsInfo is replaced with the validator's result, so
            // whatever State SmsCodeBLL returns becomes the outcome of the chain.
            tipsInfo = smsBLL.Validate(userName, smsCode);
            if (tipsInfo.State != 1)
            {
                filterContext.Result = new JsonResult { Data = tipsInfo };
            }
        }

        /// <summary>
        /// This check runs only when EmailFieldSet is 2. It validates the posted "email" value with
        /// "EmailCode" through EmailCodeBLL, and the result replaces the shared TipsInfo before the
        /// SMS check reads it.
        /// </summary>
        private void ValidateEmailCode(ActionExecutingContext filterContext, MemberRegConfig configData, ref TipsInfo tipsInfo)
        {
            if (tipsInfo.State == 0)
            {
                return;
            }
            if (configData.EmailFieldSet != 2)
            {
                return;
            }
            var req = filterContext.RequestContext.HttpContext.Request;
            var userName = StringHelper.Format<string>(req.Form["email"]);
            var emailCode = StringHelper.Format<string>(req.Form["EmailCode"]);
            var emailBLL = new EmailCodeBLL();
            tipsInfo = emailBLL.Validate(userName, emailCode);
            if (tipsInfo.State != 1)
            {
                filterContext.Result = new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet, Data = tipsInfo };
            }
        }

        /// <summary>
        /// Any nonzero VerificationCode setting enables this check, which validates the posted
        /// "VerificationCode" value on its own, without a user name. A State other than 1 produces
        /// the failure JSON.
        /// </summary>
        private void ValidateVCode(ActionExecutingContext filterContext, MemberRegConfig configData, ref TipsInfo tipsInfo)
        {
            if (tipsInfo.State == 0)
            {
                return;
            }
            if (configData.VerificationCode == 0)
            {
                return;
            }
            var req = filterContext.RequestContext.HttpContext.Request;
            var verificationCode = StringHelper.Format<string>(req.Form["VerificationCode"]);

            var vcodeBLL = new VerificationCodeBLL();
            tipsInfo = vcodeBLL.Validate(verificationCode);
            if (tipsInfo.State != 1)
            {
                filterContext.Result = new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet, Data = tipsInfo };
            }
        }
    }

}
