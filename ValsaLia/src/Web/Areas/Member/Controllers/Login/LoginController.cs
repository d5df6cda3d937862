/*
 * Two MVC action filters for member login read the member login configuration before an action
 * runs. One copies settings such as the open flag, two-step verification, allowed login types,
 * captcha switch, Base64 login encryption and whether the Oauth2 plugin is installed into ViewBag
 * for the view. The other checks first that login is open and then the submitted captcha. If
 * either check fails, it sets a JSON result carrying a TipsInfo, so the action itself does not
 * run.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.Member.Controllers.Login
{
    #region 自定义特性

    /// <summary>
    /// 登录视图所需的配置
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ConfigAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 动作方法执行前
        /// </summary>
        /// <param name="filterContext">动作上下文</param>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            //开启高级功能 需判断Oauth2是否安装
            filterContext.Controller.ViewBag.Oauth2Open = GetPluginsBLL.GetPluginInfo("PA-Oauth2") != null ? true : false;
            //开启用户登录
            MemberLoginConfig configData = ConfigModelBase<MemberLoginConfig>.Get();
            // Open is copied as stored, and the view decides from this number whether to show
            // login.
            filterContext.Controller.ViewBag.Open = configData.Open;
            //登录方式
            string loginTypeStr = configData.LoginType;
            //是否加密登录
            filterContext.Controller.ViewBag.LoginBase64Encrypt = ConfigModelBase<SystemConfig>.Get().LoginBase64Encrypt;
            //开启二步验证
            filterContext.Controller.ViewBag.TwoFA= configData.TwoFA;
            //授权登录方式
            filterContext.Controller.ViewBag.SupportLoginType = loginTypeStr;
            //开启验证码
            filterContext.Controller.ViewBag.VerificationCode = configData.VerificationCode;
        }
    }

    /// <summary>
    /// 动作方法验证
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ValidateAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 动作方法执行前
        /// </summary>
        /// <param name="filterContext">动作上下文</param>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            //获取配置
            MemberLoginConfig configData = ConfigModelBase<MemberLoginConfig>.Get();
            //声明验证实体
            TipsInfo tipsInfo = new TipsInfo();
            //验证是否开启用户登录
            CheckOpen(filterContext, configData, tipsInfo);
            //验证验证码
            ValidateVCode(filterContext, configData, ref tipsInfo);
            
        }

        /// <summary>
        /// 验证用户登录是否开启
        /// </summary>
        private void CheckOpen(ActionExecutingContext filterContext, MemberLoginConfig configData, TipsInfo tipsInfo)
        {
            // An Open value of 0 means login is off; setting filterContext.Result stops the action
            // and returns the message as JSON.
            if (configData.Open == 0)
            {
                tipsInfo.Msg = "对不起，用户登录功能已关闭!";
                tipsInfo.State = 0;
                filterContext.Result = new JsonResult() { Data = tipsInfo };
            }
        }
        /// <summary>
        /// 验证验证码
        /// </summary>
        private void ValidateVCode(ActionExecutingContext filterContext, MemberLoginConfig configData, ref TipsInfo tipsInfo)
        {
            //用户登录已开启，验证验证码是否正确
            if (tipsInfo.State == 0)//前面 用户名验证已失败 此时不需要再验证验证码
            {
                // When CheckOpen has set State to 0, returning here keeps the closed-login result
                // from being overwritten by captcha output.
                return;
            }
            //验证码已关闭
            if (configData.VerificationCode == 0)
            {
                // A VerificationCode value of 0 means the captcha is switched off, so the form
                // field is never read.
                return;
            }
            // The posted captcha is read with an empty-string fallback.
            string vCode = StringHelper.Format<string>(filterContext.HttpContext.Request.Form["VerificationCode"], "");
            VerificationCodeBLL bll = new VerificationCodeBLL();
            // Through ref, the caller's tipsInfo is replaced by the BLL result.
            tipsInfo = bll.Validate(vCode);
            // Only State 1 counts as a pass; any other value returns JSON instead of running the
            // action.
            if (tipsInfo.State != 1)
            {
                filterContext.Result = new JsonResult() { Data = tipsInfo };
            }
        }
    }
    #endregion
}
