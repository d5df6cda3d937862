/*
 * Action filter for a controller class or action, applied at most once and not inherited; before
 * the action runs it creates a NoticeBLL.
 */
using ValsaLia.BLL;
using System;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Member.Controllers
{
    /// <summary>
    /// 会员中心首页操作
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class HomeAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Runs before the decorated action; the action still proceeds because no Result is set on
        /// filterContext.
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            NoticeBLL nb = new NoticeBLL();
        }
    }
}
