/*
 * Deletes and reads permission rows keyed by department in one table, sharing a database context;
 * the delete clears that table's cache, and both readers return an empty string when no row
 * matches.
 */
using System.Linq;
using ValsaLia.DAL;
using ValsaLia.Utils.ORM;
using System.Data.SqlClient;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 部门权限表业务逻辑类
    /// </summary>
    public class DepartmentPermissionsBLL
    {
        private string _Table;
        private DataBaseContext _DbContext;

        public DepartmentPermissionsBLL()
        {
            _Table = "pa_department_permissions";
            _DbContext = DbHelper.DbContext();
        }

        /// <summary>
        /// 根据DepartmentId删除
        /// </summary>
        public void DeleteByMemberGroupId(int departmentId)
        {
            // Binds the parameter on the shared context first, so the delete's where clause can
            // use it; every row with that id is removed.
            _DbContext.SetDbParamter("@departmentId", departmentId);
            DbDataBasicMethod.Delete(_DbContext, _Table, "departmentId=@departmentId");
            // Clears this table's cache, only after the delete.
            DbDataBasicMethod.RemoveCache(_DbContext, _Table);
        }

        /// <summary>
        /// 获取菜单权限
        /// </summary>
        public string GetMenuIds(int departmentId)
        {
            // Only the first matching row is used.
            var m = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.DepartmentId == departmentId).FirstOrDefault();
            if (m == null)
            {
                return "";
            }
            return m.MenuIds;
        }

        /// <summary>
        /// 获取按钮权限
        /// </summary>
        public string GetMenuItemIds(int departmentId)
        {
            // Same lookup as GetMenuIds, returning the button ids instead.
            var m = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.DepartmentId == departmentId).FirstOrDefault();
            if (m == null)
            {
                return "";
            }
            return m.MenuItemIds;
        }


    }
}
