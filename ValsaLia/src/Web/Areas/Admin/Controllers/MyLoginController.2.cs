/*
 * Inherits its actions from MyLoginBaseController and sets the rootViewDirectory route value to
 * the member area before each action runs.
 */
using ValsaLia.Utils;
using ValsaLia.Web.Areas.Controllers;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [AdminPermission]
    public class MyLoginController : MyLoginBaseController
    {
        public MyLoginController()
        {

        }

        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            RouteData.Values["rootViewDirectory"] = "Areas/Member"; //将母版页指向会员中心，不使用超级管理员的
            // Runs after the assignment, so the new route value is already set when base handling
            // starts.
            base.OnActionExecuting(context);
        }
    }
}
