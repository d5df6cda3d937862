/*
 * Puts member-center settings into the ViewBag before the action runs: whether logged-in users
 * must fill in their information, and the home link.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Filter
{
    /// <summary>
    /// 会员中心配置填充模型
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class MemberCenterConfigAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 填充会员中心配置信息
        /// </summary>        
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            MemberCenterConfig config = ConfigModelBase<MemberCenterConfig>.Get();
            string homeLink = config.HomeLink;
            // A null or empty HomeLink falls back to the Domain from SystemConfig.
            if (string.IsNullOrEmpty(homeLink))
            {
                homeLink = ConfigModelBase<SystemConfig>.Get().Domain;
            }
            filterContext.Controller.ViewBag.LoginedMustFillInformation = config.LoginedMustFillInformation;
            filterContext.Controller.ViewBag.HomeLink = homeLink;
        }
    }
}
