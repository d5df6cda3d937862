/*
 * Builds permission-annotated menu trees for one target and answers lookups over the full menu
 * list that QueryToDynamic.CacheQuery returns for _Table. GetMenuItemList loads the target's menu
 * and menu-item permissions once. It then marks each top-level row and recursively queries the
 * database for the children of checked non-final menus, passing the same permission lists down.
 * GetData, IsExists, GetOptions and GetParentIdsAdnSelf read the cached list, and RemoveCache
 * removes the cache held under _Table.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using ValsaLia.Utils.ORM;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    public abstract class MenuBaseBLL
    {
        /// <summary>
        /// Names the menu table used by the cached query, the direct child query and the cache
        /// removal, so derived classes must set it together with _DbContext before any call.
        /// </summary>
        protected string _Table;
        protected DataBaseContext _DbContext;

        #region 公共方法

        /// <summary>
        /// 获取带有权限设置的菜单项结构
        /// </summary>
        /// <param name="parentMenuId"></param>
        /// <param name="targetId"></param>
        /// <param name="permissionType"></param>
        /// <returns></returns>
        public IEnumerable<dynamic> GetMenuItemList(int parentMenuId, int targetId, MenuPermissionType permissionType)
        {
            // A zero targetId is rejected before any permission data is read.
            if (targetId == 0)
            {
                throw new Exception("无效的targetId参数！");
            }
            // Both permission lists are read once here and shared by every level of the recursion
            // below.
            PermissionMenuSetBLL permissionMenuSetBLL = new PermissionMenuSetBLL(permissionType, _DbContext);

            var permmissionMenuList = permissionMenuSetBLL.GetMenuPermission(targetId);
            var permissionMenuItemList = permissionMenuSetBLL.GetMenuItemPermission(targetId);

            // Only direct children of parentMenuId, ordered by Xuhao; these are copies of the rows
            // GetList returns, so the fields set below stay out of the cached rows.
            IEnumerable<dynamic> topMenuList = GetList().Where(c => c.ParentId == parentMenuId).OrderBy(c => c.Xuhao).Select(c => CopyRow((IDictionary<string, object>)c)).ToList();

            //得到菜单选项处理基对象
            MenuItemBaseBLL menuItemBaseBLL;
            // Any permission type other than 后台菜单 falls through to the member handler.
            if (permissionType == MenuPermissionType.后台菜单)
            {
                menuItemBaseBLL = new AdminMenuItemBLL(_DbContext);
            }
            else
            {
                menuItemBaseBLL = new MemberMenuItemBLL(_DbContext);
            }

            foreach (IDictionary<string, dynamic> topMenuItem in topMenuList)
            {
                bool isChecked = false;
                int menuId = topMenuItem["Id"];
                int isFinal = topMenuItem["IsFinal"];
                //加载菜单项处理基对象
                topMenuItem["MenuItem"] = menuItemBaseBLL.LoadPermissionMenuItem(menuId, permissionMenuItemList, topMenuItem);

                // A menu is checked when at least one permission row carries its MenuId, and
                // checked menus start expanded.
                if (permmissionMenuList.Where(c=>c.MenuId==menuId).FirstOrDefault()!=null )
                {
                    topMenuItem["Checked"] = true;
                    topMenuItem["OpenChildren"] = true;//默认全部扩展
                    isChecked = true;
                }
                else
                {
                    topMenuItem["Checked"] = false;
                    topMenuItem["OpenChildren"] = false;
                }

                // Only checked non-final menus load children, so unchecked branches are never
                // queried and get null Children.
                if (isFinal == 0 && isChecked)
                {
                    IEnumerable<dynamic> children = GetChildrenMenuItemList(menuItemBaseBLL, menuId, permmissionMenuList, permissionMenuItemList);
                    topMenuItem["Children"] = children;
                }
                else
                {
                    topMenuItem["Children"] = null;
                }
            }

            return topMenuList;
        }

        /// <summary>
        /// Copies each key and value into a new ExpandoObject; reference-type values are still
        /// shared with the source row.
        /// </summary>
        private static dynamic CopyRow(IDictionary<string, object> row)
        {
            IDictionary<string, object> copy = new ExpandoObject();
            foreach (var kv in row)
            {
                copy[kv.Key] = kv.Value;
            }
            return copy;
        }

        /// <summary>
        /// 获取下级菜单的菜单项设置结构
        /// </summary>
        /// <param name="menuItemBaseBLL"></param>
        /// <param name="parentId"></param>
        /// <param name="permissionMenuList"></param>
        /// <param name="permissionMenuItemList"></param>
        /// <returns></returns>
        private IEnumerable<dynamic> GetChildrenMenuItemList(MenuItemBaseBLL menuItemBaseBLL, int parentId, IEnumerable<PermissionMenuModel> permissionMenuList, IEnumerable<PermissionMenuItemModel> permissionMenuItemList)
        {
            // The @parentId placeholder must match the parameter name set on the shared context,
            // and the parameter has to be set before Query runs.
            string where = "[parentId]=@parentId";//允许使用table中的名字
            _DbContext.SetDbParamter("parentId", parentId);
            //查询列表
            IEnumerable<dynamic> list = QueryToDynamic.Query(_DbContext,_Table, "id,parentId,isFinal,name", where, "xuhao asc");

            foreach (IDictionary<string, dynamic> topMenuItem in list)
            {
                bool isChecked = false;
                int id = topMenuItem["Id"];
                int isFinal = topMenuItem["IsFinal"];
                // Non-final child rows get no MenuItem entry at all, not even null.
                if (isFinal == 1)
                {
                    topMenuItem["MenuItem"] = menuItemBaseBLL.LoadPermissionMenuItem(id, permissionMenuItemList, topMenuItem);
                }

                if (permissionMenuList.Where(c => c.MenuId == id).FirstOrDefault() != null)
                {
                    topMenuItem["Checked"] = true;
                    topMenuItem["OpenChildren"] = true;//默认全部扩展
                    isChecked = true;
                }
                else
                {
                    topMenuItem["Checked"] = false;
                    topMenuItem["OpenChildren"] = false;
                }

                // Recursion continues down chains of checked non-final menus and stops at a final
                // or unchecked menu.
                if (isFinal == 0 && isChecked)
                {
                    IEnumerable<dynamic> children = GetChildrenMenuItemList(menuItemBaseBLL, id, permissionMenuList, permissionMenuItemList);
                    topMenuItem["Children"] = children;
                }
                else
                {
                    topMenuItem["Children"] = null;
                }
            }

            return list;
        }

        /// <summary>
        /// 获取指定菜单信息
        /// </summary>
        public dynamic GetData(int id)
        {
            // Returns null when no cached row has this Id.
            return GetList().Where(c => c.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// 获取全部菜单列表
        /// </summary>
        public IEnumerable<dynamic> GetList()
        {
            return QueryToDynamic.CacheQuery(_DbContext,_Table);
        }

        /// <summary>
        /// Takes comma-separated menu ids and returns them joined with every ancestor id from
        /// CommonDataHelper.GetParentIds, with duplicates removed by StringHelper.Unique, for
        /// example so that two sibling ids yield their shared parents only once.
        /// </summary>
        public string GetParentIdsAdnSelf(string menuIds)
        {
            // Null or empty input returns an empty string without reading the cache.
            if (string.IsNullOrEmpty(menuIds))
            {
                return "";
            }
            var list = GetList();

            string returnMenuIds = "";
            menuIds = StringHelper.Unique<int>(menuIds);
            foreach (string menuId in menuIds.Split(','))
            {
                // int.Parse throws if any part left after Unique is not a number; the leading
                // comma from each append is left for the final Unique to handle.
                returnMenuIds += "," + menuId + "," + CommonDataHelper.GetParentIds(list, int.Parse(menuId));
            }
            return StringHelper.Unique<int>(returnMenuIds);
        }

        /// <summary>
        /// 数据是否存在
        /// </summary>
        public bool IsExists(int id)
        {
            return GetList().Where(c=>c.Id==id).FirstOrDefault() != null;
        }

        /// <summary>
        /// 获取select options集合
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TreeOptionsItem> GetOptions()
        {
            // Rows are sorted by Xuhao before mapping, so TransformTreeOptions receives siblings
            // in that order.
            return GetList().OrderBy(c=>c.Xuhao).Select(c=> new TreeOptionsItem {
                parentValue = c.ParentId,
                value = c.Id,
                label = c.Name
            }).TransformTreeOptions<TreeOptionsItem>();
        }

        /// <summary>
        /// 清除菜单缓存
        /// </summary>
        public void RemoveCache()
        {
           // Call this after menu rows change so the cached lookups in this class stop relying on
           // the list held under _Table.
           DbCacheHelper.Remove(_Table);
        }
        #endregion
    }
}
