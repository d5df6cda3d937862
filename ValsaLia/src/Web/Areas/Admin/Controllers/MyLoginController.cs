/*
 * Handles admin-area login by reusing the shared login base controller behind the admin permission
 * attribute, while directing view resolution to the member area's view directory.
 */
namespace ValsaLia.Web.Areas.Admin.Controllers
{
    #region 引用系统命名空间
    using System.Web;
    using System.Web.Mvc;
    #endregion
    /// <summary>
    /// 类名：MyLoginController
    /// 功能：登录
    /// 创建日期：2015-09-06 23:12:39
    /// </summary>
    [Utils.AdminPermission]
    public class MyLoginController : Areas.Controllers.MyLoginBaseController
    {
        public MyLoginController()
            
        {

        }

        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            // This route value is set before the base call, so it is already in the route data
            // while the base action-executing logic runs.
            base.RouteData.Values["rootViewDirectory"] = "Areas/Member";
            base.OnActionExecuting(context);
        }
    }
}
