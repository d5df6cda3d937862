/*
 * Reads and saves which menus and menu items one target may use, where the target is an admin role
 * or a member group fixed at construction, and that choice picks the roleId or memberGroupId
 * column for every query, delete and insert. Reads filter both permission tables by that column.
 * Saving walks a menu tree: for each menu node it deletes the target's existing rows for that
 * menu, inserts a menu row if the node is checked, then saves the node's items and recurses into
 * its children. DeleteByTargetId drops all of a target's rows. The static ClearInvalid scans both
 * tables, deletes rows whose menu or item no longer exists, and then calls the cache update.
 */
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;
using System;
using System.Collections.Generic;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 菜单权限
    /// </summary>
    public class PermissionMenuSetBLL
    {
        /// <summary>
        /// Chooses the owner column (roleId or memberGroupId) used by every method except
        /// ClearInvalid; it is set once in the constructor.
        /// </summary>
        private MenuPermissionType _PermissionType;
        /// <summary>
        /// Used by the two reads and by SaveSet; DeleteByTargetId uses the context passed to it
        /// instead.
        /// </summary>
        private DataBaseContext _DbContext;

        public PermissionMenuSetBLL(MenuPermissionType permissionType, DataBaseContext dbContext)
        {
            _PermissionType = permissionType;
            _DbContext = dbContext;
        }

        /// <summary>
        /// 获取所选目标的菜单项权限
        /// </summary>
        /// <param name="targetId"></param>
        /// <returns></returns>
        public IEnumerable<PermissionMenuModel> GetMenuPermission(int targetId)
        {
            // Stays null if _PermissionType matches neither case, so callers then get null rather
            // than an empty sequence.
            IEnumerable<PermissionMenuModel> query = null;
            // Supplies the value for the @targetId placeholder in the query text below, so it is
            // added before Query runs.
            _DbContext.AddDbParamter("targetId", targetId);
            switch (_PermissionType)
            {
                case MenuPermissionType.AdminRole:
                    // Example: an AdminRole instance with targetId 5 returns the menu rows whose
                    // roleId is 5.
                    query = _DbContext.DbSet<PermissionMenuModel>().Query("roleId=@targetId");
                    break;
                case MenuPermissionType.MemberGroup:
                    query = _DbContext.DbSet<PermissionMenuModel>().Query("memberGroupId=@targetId");
                    break;
            }
            return query;
        }
        /// <summary>
        /// 获取所选目标菜单项的菜单项权限
        /// </summary>
        /// <param name="targetId"></param>
        /// <returns></returns>
        public IEnumerable<PermissionMenuItemModel> GetMenuItemPermission(int targetId)
        {
            // As in GetMenuPermission, this returns null when no case matches.
            IEnumerable<PermissionMenuItemModel> query = null;
            _DbContext.AddDbParamter("targetId", targetId);
            switch (_PermissionType)
            {
                case MenuPermissionType.AdminRole:
                    query = _DbContext.DbSet<PermissionMenuItemModel>().Query("roleId=@targetId");
                    break;
                case MenuPermissionType.MemberGroup:
                    query = _DbContext.DbSet<PermissionMenuItemModel>().Query("memberGroupId=@targetId");
                    break;
            }
            return query;
        }

        /// <summary>
        /// Returns a TipsInfo with State 0 and a message when the id is zero or negative or when
        /// saving throws; otherwise it returns the TipsInfo as newly constructed. Example: targetId
        /// -1 gives "无效的对象id" and writes nothing.
        /// </summary>
        public TipsInfo SaveSet(int targetId, IEnumerable<MenuTreeModel> menuItemTreePermission)
        {
            var tips = new TipsInfo();
            if (targetId <= 0)
            {
                tips.Msg = "无效的对象id";
                tips.State = 0;
                return tips;
            }
            try
            {
                // An exception from any level of the recursive save is caught here and only its
                // message is returned.
                SaveMenuPermission(_DbContext, targetId, menuItemTreePermission);
            }
            catch (Exception ex)
            {
                tips.Msg = ex.Message;
                tips.State = 0;
                return tips;
            }
            return tips;
        }
        private void SaveMenuPermission(DataBaseContext dbContext, int targetId, IEnumerable<MenuTreeModel> menuTreePermissionList)
        {
            // Each node deletes before it inserts, so saving the same tree twice still leaves one
            // menu row per checked menu instead of duplicates.
            foreach (var menuPermission in menuTreePermissionList)
            {
                var menuId = menuPermission.Id;
                switch (_PermissionType)
                {
                    case MenuPermissionType.AdminRole:
                        // Item rows are deleted by menuId as well, so this target's items under
                        // this menu that the tree does not list are removed too.
                        dbContext.DbSet<PermissionMenuModel>().Delete("[menuId]=@menuId and roleId=@targetId", new { menuId = menuId, targetId = targetId });
                        dbContext.DbSet<PermissionMenuItemModel>().Delete("menuId=@menuId and roleId=@targetId", new { menuId = menuId, targetId = targetId });
                        break;
                    case MenuPermissionType.MemberGroup:
                        dbContext.DbSet<PermissionMenuModel>().Delete("[menuId]=@menuId and memberGroupId=@targetId", new { menuId = menuId, targetId = targetId });
                        dbContext.DbSet<PermissionMenuItemModel>().Delete("menuId=@menuId and memberGroupId=@targetId", new { menuId = menuId, targetId = targetId });
                        break;
                }
                //插入菜单权限
                if (menuPermission.Checked)
                {
                    var permissionMenu = new PermissionMenuModel()
                    {
                        MenuId = menuId
                    };
                    switch (_PermissionType)
                    {
                        case MenuPermissionType.AdminRole:
                            permissionMenu.RoleId = targetId;
                            break;
                        case MenuPermissionType.MemberGroup:
                            permissionMenu.MemberGroupId = targetId;
                            break;
                    }
                    dbContext.DbSet<PermissionMenuModel>().Insert(permissionMenu);
                }
                //插入菜单项权限
                if (menuPermission.MenuItem != null)
                {
                    // Checked items are then re-added, with a per-item delete before each possible
                    // insert.
                    SaveMenuItemPermission(dbContext, targetId, menuPermission.MenuItem);
                }
                //递归更新子菜单
                if (menuPermission.Children != null)
                {
                    // Recursion depth follows the tree's depth; children are saved after their
                    // parent's rows, for the same target.
                    SaveMenuPermission(dbContext, targetId, menuPermission.Children);
                }
            }
        }
        private void SaveMenuItemPermission(DataBaseContext dbContext, int targetId, IEnumerable<MenuItemModel> menuItemPermissionList)
        {
            foreach (var menuItemPermission in menuItemPermissionList)
            {
                // Every row for this item and target is deleted before the insert, so this save
                // leaves at most one row per item.
                switch (_PermissionType)
                {
                    case MenuPermissionType.AdminRole:
                        dbContext.DbSet<PermissionMenuItemModel>().Delete("[menuItemId]=@Id and roleId=@targetId", new { Id = menuItemPermission.Id, targetId = targetId });
                        break;
                    case MenuPermissionType.MemberGroup:
                        dbContext.DbSet<PermissionMenuItemModel>().Delete("[menuItemId]=@Id and memberGroupId=@targetId", new { Id = menuItemPermission.Id, targetId = targetId });
                        break;
                }
                if (menuItemPermission.Checked)
                {
                    // MenuId comes from the item itself, not from the tree node that holds it.
                    var permissionMenuItem = new PermissionMenuItemModel()
                    {
                        MenuId = menuItemPermission.MenuId,
                        MenuItemId = menuItemPermission.Id
                    };
                    switch (_PermissionType)
                    {
                        case MenuPermissionType.AdminRole:
                            permissionMenuItem.RoleId = targetId;
                            break;
                        case MenuPermissionType.MemberGroup:
                            permissionMenuItem.MemberGroupId = targetId;
                            break;
                    }
                    dbContext.DbSet<PermissionMenuItemModel>().Insert(permissionMenuItem);
                }
            }
        }
        /// <summary>
        /// 删除目标的菜单权限
        /// 目标被删后删除权限
        /// </summary>
        /// <param name="targetId"></param>
        /// <param name="dbContext"></param>
        public void DeleteByTargetId(int targetId, DataBaseContext dbContext)
        {
            // Only zero is ignored; a negative id still runs the deletes.
            if (targetId == 0)
                return;
            // Both deletes below read this one @targetId value.
            dbContext.AddDbParamter("targetId", targetId);
            dbContext.ExecutedInitDbParamter = false;
            switch (_PermissionType)
            {
                case MenuPermissionType.AdminRole:
                    dbContext.DbSet<PermissionMenuModel>().Delete("roleId=@targetId");
                    dbContext.DbSet<PermissionMenuItemModel>().Delete("roleId=@targetId");
                    break;
                case MenuPermissionType.MemberGroup:
                    dbContext.DbSet<PermissionMenuModel>().Delete("memberGroupId=@targetId");
                    dbContext.DbSet<PermissionMenuItemModel>().Delete("memberGroupId=@targetId");
                    break;
            }
        }

        /// <summary>
        /// 清理无效权限缓存
        /// </summary>
        public static void ClearInvalid()
        {
            // A new context that the four menu and menu item BLLs and both table scans share.
            var dbContext = DbHelper.DbContext();
            var adminMenuBLL = new AdminMenuBLL(dbContext);
            var memberMenuBLL = new MemberMenuBLL(dbContext);
            var adminMenuItemBLL = new AdminMenuItemBLL(dbContext);
            var memberMenuItemBLL = new MemberMenuItemBLL(dbContext);
            // Both permission tables are read in full and then checked row by row.
            var menuQuery = dbContext.DbSet<PermissionMenuModel>().Query();
            var menuItemQuery = dbContext.DbSet<PermissionMenuItemModel>().Query();
            foreach (var item in menuQuery)
            {
                var exists = true;
                var menuId = item.MenuId;
                // Menu rows with RoleId above zero are checked against admin menus; every other
                // row, including one with neither id set, is checked against member menus.
                if (item.RoleId > 0)
                {
                    exists = adminMenuBLL.IsExists(menuId);
                }
                else
                {
                    exists = memberMenuBLL.IsExists(menuId);
                }
                if (!exists)
                {
                    dbContext.DbSet<PermissionMenuModel>().Delete(item.Id);
                }
            }
            foreach (var item in menuItemQuery)
            {
                var exists = true;
                var menuId = item.MenuId;
                // Unlike the menu loop, an item row with neither RoleId nor MemberGroupId above
                // zero counts as missing and is deleted.
                if (item.RoleId > 0)
                {
                    exists = adminMenuBLL.IsExists(menuId);
                }
                else if (item.MemberGroupId > 0)
                {
                    exists = memberMenuBLL.IsExists(menuId);
                }
                else
                {
                    exists = false;
                }
                if (!exists)
                {
                    dbContext.DbSet<PermissionMenuItemModel>().Delete(item.Id);
                    // Skips the item check, so a row whose menu is gone is not deleted a second
                    // time.
                    continue;
                }
                var menuItemId = item.MenuItemId;
                // The menu still exists, so the item itself is now checked against the admin or
                // member item store that matches the row's owner.
                if (item.RoleId > 0)
                {
                    exists = adminMenuItemBLL.IsExists(menuItemId);
                }
                else if (item.MemberGroupId > 0)
                {
                    exists = memberMenuItemBLL.IsExists(menuItemId);
                }
                else
                {
                    exists = false;
                }
                if (!exists)
                {
                    dbContext.DbSet<PermissionMenuItemModel>().Delete(item.Id);
                }
            }
            // Runs once, after both scans have finished deleting.
            GetMenuPermissionBLL.UpdateCache();
        }
    }
}
