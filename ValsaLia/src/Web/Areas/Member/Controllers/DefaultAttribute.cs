/*
 * Action filter that builds the member back-office menu. It reads the current user from ViewBag
 * and loads the enabled menus. It then keeps only the menus granted to the user's member group and
 * stores them in ViewBag.Menu.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Member.Controllers
{
    /// <summary>
    /// 处理后台默认页逻辑
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class DefaultAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // ViewBag.CurrentUser must already be set when this filter runs, because
            // GetPermissions reads its MemberGroupId.
            CurrentUser currentUser = filterContext.Controller.ViewBag.CurrentUser;
            DataBaseContext dbContext = DbHelper.DbContext();
            //查询权限下的菜单
            MemberMenuBLL menuBLL = new MemberMenuBLL(dbContext);
            // Only menus with State 1 are kept, sorted by Xuhao ascending.
            IEnumerable<dynamic> menuList = menuBLL.GetList().Where(c => c.State == 1).OrderBy(c => c.Xuhao);
            //加载后台白名单权限
            GetPermissions(filterContext, dbContext, currentUser, menuList);
        }

        private void GetPermissions(ActionExecutingContext filterContext, DataBaseContext dbContext, CurrentUser currentUser, IEnumerable<dynamic> menuList)
        {
            PermissionMenuSetBLL permissionMenuSetBLL = new PermissionMenuSetBLL(MenuPermissionType.Member, dbContext);
            var menuPermissionsList = permissionMenuSetBLL.GetMenuPermission(currentUser.MemberGroupId);
            if (menuPermissionsList.Count() == 0)
            {
                // When the group has no permission rows, only menus with Id 0 are kept, so the
                // menu is empty unless one has that Id.
                menuList = menuList.Where(c => c.Id == 0);
            }
            else
            {
                Func<dynamic, bool> query = (menuItem) =>
                {
                    // A menu stays if any permission row's MenuId equals its Id, both cast to int;
                    // rows for 3 and 7 keep menus 3 and 7.
                    return menuPermissionsList.Where(c => (int)c.MenuId == (int)menuItem.Id).Count() > 0;
                };
                menuList = menuList.Where(query);
            }
            filterContext.Controller.ViewBag.Menu = menuList;
        }
    }
}
