/*
 * Shared data access for a menu-item table; subclasses set the table name and database context
 * before any call. GetList and IsExists read a cached full-table query. LoadPermissionMenuItem
 * queries one menu's items directly, marks each item checked when a permission entry references
 * it, and collects its trimmed categories. SetDefaultItem writes one default GET item per menu
 * from form fields, updating the existing default row or inserting one. Delete removes all items
 * of a menu and drops the table's cache entry.
 */
using ValsaLia.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
	public class MenuItemBaseBLL
	{
		protected string _Table;
		protected DataBaseContext _DbContext;

		//加载元素
		public IEnumerable<dynamic> LoadPermissionMenuItem(int menuId, IEnumerable<PermissionMenuItemModel> permissionMenuItemList, IDictionary<string, object> menuItem)
		{
			var typeList = new HashSet<string>();
			_DbContext.SetDbParamter("menuId", menuId);
			IEnumerable<dynamic> list = QueryToDynamic.Query(_DbContext, _Table, "[Id],[MenuId],[Name],[Category],[Remark]", "menuId=@menuId");
			foreach (var item in list)
			{
				var dic = (IDictionary<string, dynamic>)item;

				string Category = dic["Category"];
				// A null or empty category becomes an empty string, so items without a category
				// share the "" entry in the category set.
				if (string.IsNullOrEmpty(Category))
				{
					Category = "";
				}
				Category = Category.Trim();

				dynamic id = dic["Id"];
				// An item is checked when any permission entry's MenuItemId equals its Id, so an
				// empty permission list leaves every item unchecked.
				if (permissionMenuItemList.Where(c => c.MenuItemId == id).FirstOrDefault() != null)
				{
					dic["Checked"] = true;
				}
				else
				{
					dic["Checked"] = false;
				}

				if (!typeList.Contains(Category))
				{
					typeList.Add(Category);
				}
			}
			menuItem["MenuItemCategory"] = typeList;
			return list;
		}

		//获取列表
		public IEnumerable<dynamic> GetList()
		{
			return QueryToDynamic.CacheQuery(_DbContext, _Table);
		}

		public bool IsExists(int id)
		{
			return (GetList().Where(c => c.Id == id).FirstOrDefault() != null);
		}

		//设置默认项
		public void SetDefaultItem(NameValueCollection form, int menuId)
		{
			string nameSpace = form["namespace"];
			string controller = form["controller"];
			string action = form["action"];
			if (string.IsNullOrEmpty(nameSpace) || string.IsNullOrEmpty(controller) || string.IsNullOrEmpty(action))
			{
				return;
			}

			// When no default row exists the lookup gives null, read as 0, which selects the
			// insert branch below.
			int myid = (int?)DbDataBasicMethod.GetField(_DbContext, _Table, "id", "isDefault=1 and menuId=" + menuId, null) ?? 0;
			string name = form["name"];
			DbKeyValueList kv = new DbKeyValueList();
			if (myid > 0)
			{
				kv.Add("menuId", menuId);
				kv.Add("nameSpace", nameSpace?.Trim());
				kv.Add("controller", controller?.Trim());
				kv.Add("action", action?.Trim());
				kv.Add("name", name);
				kv.Add("method", "GET");
				kv.Add("remark", "");
				kv.Add("category", "");
				kv.Add("isDefault", 1);
				DbDataBasicMethod.Update(_DbContext, _Table, kv, "id=" + myid);
			}
			else
			{
				kv.Add("menuId", menuId);
				kv.Add("nameSpace", nameSpace?.Trim());
				kv.Add("controller", controller?.Trim());
				kv.Add("action", action?.Trim());
				kv.Add("name", name);
				kv.Add("method", "GET");
				kv.Add("remark", "");
				kv.Add("category", "");
				kv.Add("isDefault", 1);
				DbDataBasicMethod.Insert(_DbContext, _Table, kv);
			}

		}
		
		//删除菜单
		public void Delete(int menuId)
		{
			_DbContext.SetDbParamter(new { menuId });
			DbDataBasicMethod.Delete(_DbContext, _Table, "menuId=@menuId");
			DbCacheHelper.Remove(_Table);
		}

	}
}
