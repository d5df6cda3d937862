/*
 * Action filter that refreshes login-user data for each member id posted in "ids", and only does
 * so when the controller's ViewBag.Table is pa_member, compared case-insensitively.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers.Member
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
    public class UpdateLoginingUserAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            if (filterContext.Controller.ViewBag.Table.Equals("pa_member", StringComparison.OrdinalIgnoreCase))
            {
                string[] ids = filterContext.HttpContext.Request.Form["ids"].Split(',');
                var dal = new LoginingUserBLL();
                // Only integer pieces are used, so "3,,7" updates ids 3 and 7 and skips the empty
                // piece.
                foreach (string id in ids)
                {
                    if(StringHelper.IsInt(id))
                    {
                        dal.UpdateData(int.Parse(id));
                    }
                }
            }
        }
    }
}
