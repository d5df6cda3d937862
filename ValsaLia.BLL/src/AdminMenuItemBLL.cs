using System;
using System.Data;
using System.Linq;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    public class AdminMenuItemBLL : MenuItemBaseBLL
    {
        /// <summary>
        /// 后台菜单项目操作
        /// </summary>
        public AdminMenuItemBLL(DataBaseContext dbContext)
        {
            _Table = "pa_admin_menu_item";
            _DbContext = dbContext;
        }

        /// <summary>
        /// 清理失效节点
        /// </summary>
        public void ClearInvalid()
        {
            AdminMenuBLL ambll = new AdminMenuBLL(_DbContext);
            // The cache is cleared first so that IsExists and GetData below read current menu data
            // rather than cached data.
            ambll.RemoveCache(); //先删除一下缓存

            // Deletes an item when its menu no longer exists or is not a final (leaf) menu.
            foreach (dynamic item in GetList())
            {
                int id = item.Id;
                int menuId = item.MenuId;

                if (!ambll.IsExists(menuId))
                {
                    //如果父节点都不存在，则删除
                    DbDataBasicMethod.Delete(_DbContext, _Table, "id=" + id);
                }
                else
                {
                    var obj = ambll.GetData(menuId);

                    //如果所属菜单不是末级菜单，则删除
                    if (obj.IsFinal == 0)
                    {
                        DbDataBasicMethod.Delete(_DbContext, _Table, "id=" + id);
                    }
                }
            }
        }

        public bool HasPermissions(CurrentUser currentUser, string controllerName, string actionName)
        {
            if (!currentUser.IsAdministrator) return false;
            if (currentUser.IsSuperAdmin) return true;
            // Any other admin passes only when an item that matches the controller and action,
            // case-insensitively, is among the menu items granted to that admin's roles. A null
            // Controller or Action value on an item throws.
            var permittedItemIds = new GetMenuPermissionBLL(MenuPermissionType.Admin, currentUser).GetMenuItemPermissionList().Select(c => c.MenuItemId).ToList();
            if (GetList().Where(c => ((string) c.Controller).Equals(controllerName, StringComparison.OrdinalIgnoreCase)
                                     && ((string) c.Action).Equals(actionName, StringComparison.OrdinalIgnoreCase)
                                     && permittedItemIds.Contains((int) c.Id))
                    .FirstOrDefault() != null) return true;
            return false;
        }
    }
}
