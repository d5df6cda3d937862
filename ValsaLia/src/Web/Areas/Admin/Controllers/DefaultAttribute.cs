using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 后台框架的菜单：开启的后台菜单（按 Xuhao），超级管理员全部，其他管理员只有角色有权限的
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class DefaultAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            CurrentUser currentUser = filterContext.Controller.ViewBag.CurrentUser;
            DataBaseContext dbContext = DbHelper.DbContext();
            IEnumerable<dynamic> menuList = new AdminMenuBLL(dbContext).GetList().Where(c => c.State == 1).OrderBy(c => c.Xuhao);
            if (!currentUser.IsSuperAdmin)
            {
                var menuPermissions = new GetMenuPermissionBLL(MenuPermissionType.AdminRole, currentUser).GetMenuPermissionList().ToList();
                menuList = menuList.Where(menuItem => menuPermissions.Any(c => c.MenuId == (int)menuItem.Id));
            }
            filterContext.Controller.ViewBag.Menu = menuList.ToList();
        }
    }
}
