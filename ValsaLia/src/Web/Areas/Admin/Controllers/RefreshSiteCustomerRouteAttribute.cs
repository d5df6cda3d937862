/*
 * Runs after an action's result has executed and reads the TipsInfo carried in its JsonResult. It
 * reloads site routes through SiteCustomerRoute.RefreshSiteCustomerRoute only when State is 1.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method,
    AllowMultiple = false, Inherited = false)]
    public class RefreshSiteCustomerRouteAttribute : ActionFilterAttribute
    {
        public override void OnResultExecuted(ResultExecutedContext resultExecutedContext)
        {
            // Any other result type or data type fails this cast.
            TipsInfo tipsInfo = (TipsInfo)(((JsonResult)resultExecutedContext.Result).Data);
            if (tipsInfo.State == 1) //判断操作是否成功
            {
                SiteCustomerRoute.RefreshSiteCustomerRoute();
            }
        }
    }
}
