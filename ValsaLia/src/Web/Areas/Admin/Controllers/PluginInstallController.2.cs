/*
 * Admin controller for installing plugin apps: a GET shows the install page, a POST passes the
 * form and a new database context to AppInstallBLL and returns its TipsInfo as JSON, and Upload
 * defers to the base UploadFile. The action filter below puts the menus the current user may see,
 * ordered by Xuhao, and the admin path into ViewBag.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Linq;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class PluginInstallController : BaseController
    {
        public PluginInstallController()
            : base("App/")
        {

        }
        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }
        [HttpPost]
        public ActionResult Index(FormCollection form)
        {
            TipsInfo tipsInfo = new AppInstallBLL().Install(form, DbHelper.DbContext());
            return Json(tipsInfo);
        }

        [HttpPost]
        public JsonResult Upload(FormCollection form)
        {
          return   UploadFile(form);
        }
    }


    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class DefaultAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // ViewBag.CurrentUser must already be set before this filter runs.
            CurrentUser curUser = filterContext.Controller.ViewBag.CurrentUser;
            AdminMenuBLL adminMenuBLL = new AdminMenuBLL(DbHelper.DbContext());
            // Only menus with State 1 are kept; the later Where calls narrow this sequence further
            // before it is ordered.
            var userMenus = adminMenuBLL.GetList().Where(c => c.State == 1);
            if (!curUser.IsSuperAdmin)
            {
                GetMenuPermissionBLL mp = new GetMenuPermissionBLL(MenuPermissionType.AdminMenu, curUser);
     
                var menuPermissions = mp.GetMenuPermissionList();
                if (menuPermissions.Count() == 0)
                {
                    // With no permissions at all, only menus whose Id is 0 remain.
                    userMenus = userMenus.Where(c => c.Id == 0);
                }
                else
                {
                    // A menu is kept when at least one permission's MenuId equals its Id cast to
                    // int.
                    userMenus = userMenus.Where(menuItem => menuPermissions.Count(c => c.MenuId == (int)menuItem.Id) > 0);//有权限的菜单

                }

            }
            filterContext.Controller.ViewBag.Menu = userMenus.OrderBy(c => c.Xuhao);

            filterContext.Controller.ViewBag.AdminPath = ConfigModelBase<SystemConfig>.Get().AdminPath;
        }
    }

}
