/*
 * Reads roles from the pa_role table through a cached query and answers lookups over that list:
 * names by id, option items for selectors, existence checks, and which role has RoleType 0. Every
 * lookup calls GetList again and filters the rows in memory. The database context is shared with
 * the permission-menu cleanup.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using System.Linq;

namespace ValsaLia.BLL
{
	public class RoleBLL
	{
		private string _Table;

		private DataBaseContext _DbContext;

		public RoleBLL(DataBaseContext dbContext = null)
		{
			_Table = "pa_role";
			// Without a context argument, a context is taken from DbHelper.
			_DbContext = dbContext ?? DbHelper.DbContext();
		}

		public void DeleteRelative(int roldId)
		{
			PermissionMenuSetBLL permissionMenuSetBLL = new PermissionMenuSetBLL(MenuPermissionType.role, _DbContext);
			// Removes only the role-type permission menu sets whose target is this id; the role
			// row itself is left alone.
			permissionMenuSetBLL.DeleteByTargetId(roldId, _DbContext);
		}

		public IEnumerable<dynamic> GetList()
		{
			return QueryToDynamic.CacheQuery(_DbContext, _Table, null);
		}

		public string GetData(int id)
		{
			return ((object)(from c in GetList()
				where c.Id == id
				select c).FirstOrDefault())?.ToString();
		}

		public string GetRoleName(int id)
		{
			return ((from c in GetList()
				where c.Id == id
				select c).FirstOrDefault())?.Name;
		}

		public IEnumerable<string> GetRoleNameList(string roleIds)
		{
			return (from c in GetSelectedOptions(roleIds)
				select c.label).ToList();
		}

		public IEnumerable<OptionsItem> GetSelectedOptions(string ids)
		{
			List<OptionsItem> list = new List<OptionsItem>();
			// If the normalised id list comes back null or empty, no options are returned.
			ids = StringHelper.Unique<int>(ids, "", true);
			if (string.IsNullOrEmpty(ids))
			{
				return list;
			}
			// Each row's Id is compared as text with the comma-split parts, so "3,5" selects the
			// rows with Id 3 or Id 5.
			foreach (dynamic item in from c in GetList()
				where ids.Split(',').Contains(((object)c.Id).ToString())
				select c)
			{
				list.Add(new OptionsItem
				{
					value = item.Id,
					label = item.Name
				});
			}
			return list;
		}

		public IEnumerable<OptionsItem> GetOptions()
		{
			List<OptionsItem> list = new List<OptionsItem>();
			foreach (dynamic item in GetList())
			{
				list.Add(new OptionsItem
				{
					value = item.Id,
					label = item.Name
				});
			}
			return list;
		}

		/// <summary>
		/// 是否为超级管理员角色（roleType 为 0，普通管理员角色为 1）
		/// </summary>
		public bool IsSuperAdmin(int roleId)
		{
			return GetList().Any(c => c.Id == roleId && c.RoleType == 0);
		}

		/// <summary>
		/// 超级管理员角色的 id，没有时为 0
		/// </summary>
		public int SuperAdminRoleId()
		{
			return GetList().Where(c => c.RoleType == 0).Select(c => (int)c.Id).FirstOrDefault();
		}

		public bool IsExists(int roleId)
		{
			return (from c in GetList()
				where c.Id == roleId
				select c).FirstOrDefault() != null;
		}
	}
}
