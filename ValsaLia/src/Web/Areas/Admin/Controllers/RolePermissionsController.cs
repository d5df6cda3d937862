/*
 * Role permission editing for pa_role_permissions, scoped to one role taken from the query string.
 * OnGetDataing validates roleId and limits loads and saves to that role. SetMenuIds rewrites the
 * posted menu ids before the edit. SetMenuPermission then turns the saved selection into a
 * menu/menu-item tree, stores it through PermissionMenuSetBLL for the role, and refreshes the
 * GetMenuPermissionBLL cache.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Linq;
using ValsaLia.Common;
using System.Web;
using System.Web.Mvc;
namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 各角色权限管理
    /// </summary>
    public class RolePermissionsController : SetDataBaseController
    {
        public RolePermissionsController()
            : base("pa_role_permissions", "User/Role/")
        {
            IndexViewExecuting = OnGetDataing;
            EditExecuting = SetMenuIds;
            EditExecuted = SetMenuPermission;
        }

        /// <summary>
        /// 后台框架与权限过滤器按角色读取 pa_permission_menu / pa_permission_menu_item（GetMenuPermissionBLL），所选菜单与菜单项同样存入
        /// </summary>
        private void SetMenuPermission()
        {
            // The role is read back from the saved row by its id instead of trusting the form.
            int roleId = StringHelper.Format<int>(DbContext.GetField(MvcContext.Table, "roleId", "id=" + StringHelper.Format<int>(MvcContext.Data["id"], "")), "");
            // Wrapping in commas makes Contains match whole ids: with ",3,12," menu 3 is checked,
            // while menu 1 is not, because ",1," does not occur.
            string menuIds = "," + MvcContext.Data["MenuIds"] + ",", menuItemIds = "," + MvcContext.Data["MenuItemIds"] + ",";
            var items = new AdminMenuItemBLL(DbContext).GetList().ToList();
            // Every admin menu and its items go into the tree with a Checked flag, so unselected
            // entries are stored as unchecked rather than omitted.
            var tree = new AdminMenuBLL(DbContext).GetList().Select(m => new MenuTreeModel
            {
                Id = (int)m.Id,
                Checked = menuIds.Contains("," + m.Id + ","),
                MenuItem = items.Where(i => i.MenuId == m.Id).Select(i => new MenuItemModel { Id = (int)i.Id, MenuId = (int)i.MenuId, Checked = menuItemIds.Contains("," + i.Id + ",") }).ToList()
            }).ToList();
            new PermissionMenuSetBLL(MenuPermissionType.AdminRole, DbContext).SaveSet(roleId, tree);
            // The cache is refreshed after saving so permission checks see the new set.
            GetMenuPermissionBLL.UpdateCache();
        }

        private void SetMenuIds()
        {
            var Data = MvcContext.Data;
            string MenuIds = Data["MenuIds"];
            // The posted menu id string is replaced by whatever GetParentIdsAdnSelf returns for it
            // before the edit hook continues.
            MenuIds = new AdminMenuBLL().GetParentIdsAdnSelf(MenuIds);
            Data["MenuIds"] = MenuIds;
        }

        private void OnGetDataing()
        {
            int RoleId = StringHelper.Format<int>(Request.QueryString["roleId"], "");
            if (RoleId == 0)
            {
                throw new Exception("无效的roleId参数！");
            }
            if(!new RoleBLL().IsExists(RoleId))
            {
                throw new Exception("roleId参数值错误！");
            }
            // The filter and the extra key both pin reads and writes to the validated role id.
            this.GetDataWhere = "roleId=" + RoleId;
            AddDbKeyValueList.Add("roleId", RoleId, -1);
        }
    }
}
