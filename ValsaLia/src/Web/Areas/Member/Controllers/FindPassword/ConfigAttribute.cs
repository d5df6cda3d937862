/*
 * Before the action runs, this filter loads the member find-password settings and copies four of
 * them into the controller's ViewBag (Open, FindByEmail, FindByMobile and VerificationCode) so
 * views can read them. It never sets a result, so the action always runs.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Member.Controllers.FindPassword
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ConfigAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            MemberFindPasswordConfig configData = ConfigModelBase<MemberFindPasswordConfig>.Get();

            filterContext.Controller.ViewBag.Open = configData.Open;
            filterContext.Controller.ViewBag.FindByEmail = configData.FindByEmail;
            filterContext.Controller.ViewBag.FindByMobile = configData.FindByMobile;
            filterContext.Controller.ViewBag.VerificationCode = configData.VerificationCode;
        }
    }
}
