/*
 * Stores and reads per-department permissions for information tables, one row per department and
 * table pair in pa_department_info_permissions. Set reads posted form values, checks the
 * department and table, then updates, inserts or deletes that pair's row. The read methods go
 * through QueryToDynamic.CacheQuery, so every write method clears the table's cache with
 * RemoveCache so that later reads see the change. GetPermission, GetDefaultState and GetData
 * return the first matching row and fall back to zero or null when no row exists.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Specialized;
using System.Linq;
using System.Dynamic;
using System.Collections.Generic;

namespace ValsaLia.BLL
{
    public class DepartmentInfoPermissionsBLL
    {
        /// <summary>
        /// Either passed in by the caller or created in the constructor, and used by every query
        /// and write below.
        /// </summary>
        private DataBaseContext _DbContext;
        private string _Table;

        /// <summary>
        /// With no context given, the class opens its own through DbHelper.DbContext(); passing one
        /// lets these calls share the caller's context.
        /// </summary>
        public DepartmentInfoPermissionsBLL(DataBaseContext dbContext = null)
        {
            _Table = "pa_department_info_permissions";
            if (dbContext != null)
            {
                _DbContext = dbContext;
            }
            else
            {
                _DbContext = DbHelper.DbContext();
            }
        }

        /// <summary>
        /// Saves one department's permissions for one table from posted form fields. A form with
        /// open equal to 0 removes the pair's row; any other value writes the row.
        /// </summary>
        public void Set(NameValueCollection form)
        {
            int departmentId = form["departmentId"].Format<int>("");
            int tableId = form["tableId"].Format<int>("");
            int open = form["open"].Format<int>("");
            int canAdd = form["canAdd"].Format<int>("");
            int canEdit = form["canEdit"].Format<int>("");
            int canDelete = form["canDelete"].Format<int>("");
            int addDefaultState = form["addDefaultState"].Format<int>("");
            int editDefaultState = form["editDefaultState"].Format<int>("");
            int canSetTopProperty = form["canSetTopProperty"].Format<int>("");
            int canSetGoodProperty = form["canSetGoodProperty"].Format<int>("");
            int canSetHotProperty = form["canSetHotProperty"].Format<int>("");
            int canResubmitCheck = form["canResubmitCheck"].Format<int>("");
            int maxNum = form["maxNum"].Format<int>("");
            string columnIds = form["columnIds"].Format<string>("");
            // Each item that passes IsInt is added to the list together with what
            // GetCacheParentIds returns for it from pa_column. Non-numeric items are skipped, so
            // "3,x,5" keeps only 3 and 5, each with its returned ids.
            var columnIdsArray = columnIds.Split(',');
            string newIds = "";
            foreach (var item in columnIdsArray)
            {
                if (item.IsInt())
                {
                    newIds += item + "," + CommonDataHelper.GetCacheParentIds("pa_column", int.Parse(item)) + ",";
                }
            }
            // The combined list ends with a comma before it goes through Unique and is stored.
            columnIds = newIds.Unique<int>("", true);
            // The checks come after the column list is built but before any database call, so a
            // departmentId of 0 or an unknown tableId writes nothing.
            if (departmentId == 0)
            {
                throw new System.Exception("departmentId参数错误!");
            }

            InfoTableBLL tableBLL = new InfoTableBLL();
            if (!tableBLL.IsExists(tableId))
            {
                throw new System.Exception("tableid不是信息表!");
            }
            if (open == 0)
            {
                Delete(departmentId, tableId);
            }
            else //打开权限
            {
                // When no row is found the nullable id is null, and null > 0 is false, so the code
                // inserts a new row instead of updating.
                var id = (int?)DbDataBasicMethod.GetField(_DbContext, _Table, "id", "departmentId=" + departmentId + " and [tableId]=" + tableId);
                DbKeyValueList item = new DbKeyValueList();

                item.Add("open", open);
                item.Add("departmentId", departmentId);
                item.Add("tableId", tableId);

                item.Add("canSetTopProperty", canSetTopProperty);
                item.Add("canSetGoodProperty", canSetGoodProperty);
                item.Add("canSetHotProperty", canSetHotProperty);

                item.Add("canAdd", canAdd);
                item.Add("canEdit", canEdit);
                item.Add("canDelete", canDelete);

                item.Add("maxNum", maxNum);

                item.Add("canResubmitCheck", canResubmitCheck);
                item.Add("addDefaultState", addDefaultState);
                item.Add("editDefaultState", editDefaultState);
                item.Add("columnIds", columnIds);
                if (id > 0)
                {
                    DbDataBasicMethod.Update(_DbContext, _Table, item, "id=" + id);
                }
                else
                {
                    DbDataBasicMethod.Insert(_DbContext, _Table, item, true);
                }
            }
            // Runs on both branches, and also clears the cache after the Delete call, which does
            // not clear it itself.
            DbDataBasicMethod.RemoveCache(_DbContext, _Table);
        }

        /// <summary>
        /// 获取某个部门某个信息表的权限
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="departmentId"></param>
        public dynamic GetPermission(int tableId, int departmentId)
        {
            // Every key starts at 0, so callers can read each property even when no row exists.
            dynamic data = new ExpandoObject();
            IDictionary<string, object> filed = data;
            filed.Add("CanAdmin", 0);//可编辑
            filed.Add("CanSetTopProperty", 0);//可设置置顶状态
            filed.Add("CanSetGoodProperty", 0);//可设置推荐状态
            filed.Add("CanSetHotProperty", 0);//可设置热门状态

            filed.Add("CanAdd", 0);
            filed.Add("CanEdit", 0);
            filed.Add("CanDelete", 0);

            filed.Add("CanResubmitCheck", 0);

            filed.Add("AddDefaultState", 0);
            filed.Add("EditDefaultState", 0);

            filed.Add("MaxNum", 0);

            var query = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.TableId == tableId && c.DepartmentId == departmentId).ToList();

            if (query.Count > 0)
            {
                var permission = query.FirstOrDefault();
                // CanAdmin is 1 only when a row exists; Set keeps a row only while open is
                // non-zero. Only the first matching row is read.
                filed["CanAdmin"] = 1;
                filed["CanSetTopProperty"] = permission.CanSetTopProperty;
                filed["CanSetGoodProperty"] = permission.CanSetGoodProperty;
                filed["CanSetHotProperty"] = permission.CanSetHotProperty;
                filed["CanAdd"] = permission.CanAdd;
                filed["CanEdit"] = permission.CanEdit;
                filed["CanDelete"] = permission.CanDelete;
                filed["CanResubmitCheck"] = permission.CanResubmitCheck;
                filed["AddDefaultState"] = permission.AddDefaultState;
                filed["EditDefaultState"] = permission.EditDefaultState;
                filed["MaxNum"] = permission.MaxNum;
            }
            else
            {
                filed["CanAdmin"] = 0;
            }
            return data;
        }
        /// <summary>
        /// 获取部门可编辑的所有信息表的id
        /// </summary>
        /// <param name="departmentId"></param>
        public string GetCanAdminTableIds(int departmentId)
        {

            // Builds a comma-separated list of the TableId of every row for the department. For
            // example, rows for tables 4 and 7 give "4,7", and no rows give an empty string.
            var query = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.DepartmentId == departmentId);
            string ids = "";
            foreach (var item in query)
            {
                if (ids != "")
                {
                    ids += ",";
                }
                ids += item.TableId;
            }
            return ids;
        }
        /// <summary>
        /// 获取某个部门某个信息表的默认状态
        /// </summary>
        /// <param name="departmentId"></param>
        /// <param name="tableId"></param>
        /// <returns></returns>
        public int GetDefaultState(int departmentId, int tableId, string postType)
        {
            int defaultState = 0;
            var permission = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.DepartmentId == departmentId && c.TableId == tableId).FirstOrDefault();
            if (permission != null)
            {
                // Only the exact string "add" selects AddDefaultState. Any other postType,
                // including null, selects EditDefaultState, and a missing row gives 0.
                if (postType == "add")
                {
                    defaultState = permission.AddDefaultState;
                }
                else
                {
                    defaultState = permission.EditDefaultState;
                }
            }
            return defaultState;
        }

        /// <summary>
        /// 获取某个部门某个信息表的数据(可以获取不到)
        /// </summary>
        /// <param name="departmentId"></param>
        /// <param name="tableId"></param>
        public dynamic GetData(int departmentId, int tableId)
        {
            // Returns the first matching row as a dynamic object, or null when nothing matches, so
            // callers must check for null before reading members.
            return QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.DepartmentId == departmentId && c.TableId == tableId).FirstOrDefault();
        }
        /// <summary>
        /// 删除指定部门的所有数据
        /// </summary>
        /// <param name="departmentId"></param>
        public void DeleteByDepartmentId(int departmentId)
        {
            // Clearing the cache after the delete keeps the cached read methods from returning
            // removed rows.
            DbDataBasicMethod.Delete(_DbContext, _Table, "departmentId=" + departmentId);
            DbDataBasicMethod.RemoveCache(_DbContext, _Table);
        }
        public void DeleteByTableId(int tableId)
        {
            DbDataBasicMethod.Delete(_DbContext, _Table, "[tableId]=" + tableId);
            DbDataBasicMethod.RemoveCache(_DbContext, _Table);
        }

        /// <summary>
        /// 删除指定部门的指定信息表的权限
        /// </summary>
        /// <param name="departmentId"></param>
        /// <param name="tableId"></param>
        public void Delete(int departmentId, int tableId)
        {
            // Does not clear the cache; Set calls RemoveCache after it, and any other caller must
            // do the same.
            DbDataBasicMethod.Delete(_DbContext, _Table, "departmentId = " + departmentId + " and [tableId]=" + tableId);
        }
    }
}
