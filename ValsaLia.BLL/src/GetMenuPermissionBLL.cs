/*
 * Works out which permission menus and menu items the current user may use, by filtering two
 * static lists that the static constructor loads once from the database and only UpdateCache
 * reloads. Admins are matched through their comma-separated role ids, and members through their
 * member group id. HasMenuItemPermissions loads a fresh menu item list on each call and finds the
 * entry for the request. It then checks that entry against the filtered cached permissions.
 */
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
	public class GetMenuPermissionBLL
	{
		private MenuPermissionType _PermissionType;

		private CurrentUser _CurrentUser;

		/// <summary>
		/// Shared by all instances, it holds whatever the last UpdateCache call loaded.
		/// </summary>
		private static IEnumerable<PermissionMenuModel> _PermissionMenuList;

		private static IEnumerable<PermissionMenuItemModel> _PermissionMenuItemList;

		static GetMenuPermissionBLL()
		{
			UpdateCache();
		}

		public GetMenuPermissionBLL(MenuPermissionType permissionType, CurrentUser currentUser)
		{
			_PermissionType = permissionType;
			_CurrentUser = currentUser;
		}

		/// <summary>
		/// Call this after permission rows change, because until then every instance filters the
		/// old lists.
		/// </summary>
		public static void UpdateCache()
		{
			using (DataBaseContext c = DbHelper.DbContext())
			{
				_PermissionMenuList = c.DbSet<PermissionMenuModel>().Query(null, null);
				_PermissionMenuItemList = c.DbSet<PermissionMenuItemModel>().Query(null, null);
			}
		}

		public IEnumerable<PermissionMenuModel> GetMenuPermissionList()
		{
			IEnumerable<PermissionMenuModel> list = null;
			switch (_PermissionType)
			{
			case MenuPermissionType.OnlyAdmin:
				// RoleIds "1,3" splits into "1" and "3", so a row with RoleId 3 passes; a space
				// after a comma would stop that entry from matching.
				list = _PermissionMenuList.Where((PermissionMenuModel c) => _CurrentUser.RoleIds.Split(',').Contains(c.RoleId.ToString()));
				break;
			case MenuPermissionType.OnlyMember:
				list = _PermissionMenuList.Where((PermissionMenuModel c) => c.MemberGroupId == _CurrentUser.MemberGroupId);
				break;
			}
			return list;
		}

		public IEnumerable<PermissionMenuItemModel> GetMenuItemPermissionList()
		{
			IEnumerable<PermissionMenuItemModel> list = null;
			switch (_PermissionType)
			{
			case MenuPermissionType.OnlyAdmin:
				list = _PermissionMenuItemList.Where((PermissionMenuItemModel c) => _CurrentUser.RoleIds.Split(',').Contains(c.RoleId.ToString()));
				break;
			case MenuPermissionType.OnlyMember:
				list = _PermissionMenuItemList.Where((PermissionMenuItemModel c) => c.MemberGroupId == _CurrentUser.MemberGroupId);
				break;
			}
			return list;
		}

		public bool HasMenuItemPermissions(string nameSpace, string controllerName, string actionName, string requestType)
		{
			int menuItemId = 0;
			IEnumerable<dynamic> list = null;
			using (DataBaseContext db = DbHelper.DbContext())
			{
			switch (_PermissionType)
			{
			case MenuPermissionType.OnlyAdmin:
				list = new AdminMenuItemBLL(db).GetList();
				break;
			case MenuPermissionType.OnlyMember:
			{
				MemberMenuItemBLL memberMenuItemBLL = new MemberMenuItemBLL(db);
				list = memberMenuItemBLL.GetList();
				break;
			}
			}
			// Matches namespace, controller, action and request method exactly, ignoring case.
			var menuItem = (from c in list
				where nameSpace.Equals(c.Namespace, System.StringComparison.OrdinalIgnoreCase) && controllerName.Equals(c.Controller, System.StringComparison.OrdinalIgnoreCase) && actionName.Equals(c.Action, System.StringComparison.OrdinalIgnoreCase) && requestType.Equals(c.Method, System.StringComparison.OrdinalIgnoreCase)
				select c).FirstOrDefault();
			if (menuItem == null)
			{
				// Falls back to the controller's default item when no exact action match exists.
				menuItem = (from c in list
					where c.IsDefault == 1 && nameSpace.Equals(c.Namespace, System.StringComparison.OrdinalIgnoreCase) && controllerName.Equals(c.Controller, System.StringComparison.OrdinalIgnoreCase)
					select c).FirstOrDefault();
				if (menuItem == null)
				{
					// A request with neither an exact item nor a controller default is allowed.
					return true;
				}
				menuItemId = menuItem.Id;
			}
			else
			{
				menuItemId = menuItem.Id;
			}
			// Otherwise access depends on whether the user's filtered item permissions include the
			// found item id.
			if (GetMenuItemPermissionList().Any((PermissionMenuItemModel c) => c.MenuItemId.Equals(menuItemId)))
			{
				return true;
			}
			return false;
			}
		}
	}
}
