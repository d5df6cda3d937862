/*
 * Deletes and reads a role's rows in the pa_role_permissions table through a given or default
 * database context. Reads use a cached query and return the first matching row's menu id string,
 * or an empty string when no row matches.
 */
using ValsaLia.Utils;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;
using System.Linq;

namespace ValsaLia.BLL
{
    public class RolePermissionsBLL
    {
        private string _Table;
        private DataBaseContext _DbContext;

        public RolePermissionsBLL(DataBaseContext dbContext = null)
        {
            _Table = "pa_role_permissions";
            _DbContext = dbContext ?? DbHelper.DbContext();
        }

        public void DeleteByRoleId(int roleId)
        {
            // The parameter is bound on the shared context before Delete uses it in the condition.
            _DbContext.SetDbParamter("@roleId", roleId);
            DbDataBasicMethod.Delete(_DbContext, _Table, "roleId=@roleId");
        }

        public string GetMenuIds(int roleId)
        {
            // Only the first matching row is read, and any further rows for the role are ignored.
            var data = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.RoleId == roleId).FirstOrDefault();
            if (data == null) return "";
            return data.MenuIds;
        }
        public string GetMenuItemIds(int roleId)
        {
            var data = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.RoleId == roleId).FirstOrDefault();
            if (data == null) return "";
            return data.MenuItemIds;
        }
    }
}
