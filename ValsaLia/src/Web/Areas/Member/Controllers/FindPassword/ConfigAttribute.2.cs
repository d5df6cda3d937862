/*
 * Before the action runs, this filter reads the find-password configuration and copies four of its
 * settings into the controller's ViewBag for the view to use.
 */
using System;
using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.Member.Controllers.FindPassword
{
    /// <summary>
    /// 找回密码配置
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ConfigAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 加载找回密码配置信息
        /// </summary>
        /// <param name="filterContext"></param>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The filter never sets Result, so the action always runs after these values are
            // filled in.
            MemberFindPasswordConfig model = ConfigModelBase<MemberFindPasswordConfig>.Get();

            filterContext.Controller.ViewBag.Open = model.Open;
            filterContext.Controller.ViewBag.FindByEmail = model.FindByEmail;
            filterContext.Controller.ViewBag.FindByMobile = model.FindByMobile;
            filterContext.Controller.ViewBag.VerificationCode = model.VerificationCode;
        }
    }
}
