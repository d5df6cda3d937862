/*
 * Stores and reads per-administrator, per-table permission rows in the pa_admin_info_permissions
 * table. Set turns posted form fields into one row keyed by uid and tableId, inserting or updating
 * it, or deleting it when open is 0, and then clears the table's cache. The read methods go
 * through QueryToDynamic.CacheQuery, so they depend on that cache being cleared after writes,
 * which Set, DeleteByUid and DeleteByTableId do. GetAdminPermission and GetCanAdminTableList let
 * super administrators skip the stored rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class AdminInfoPermissionsBLL
    {
        /// <summary>
        /// Used for the queries and writes on _Table, except in GetAdminPermission, which opens its
        /// own context through DbHelper.DbContext().
        /// </summary>
        private DataBaseContext _DbContext;
        private string _Table;
        /// <summary>
        /// When no context is passed, one comes from Common.DbHelper.DbContext(); passing one lets
        /// callers share a context with this class.
        /// </summary>
        public AdminInfoPermissionsBLL(DataBaseContext dbContext = null)
        {
            _Table = "pa_admin_info_permissions";
            if (dbContext != null)
            {
                _DbContext = dbContext;
            }
            else
            {
                _DbContext = Common.DbHelper.DbContext();
            }
        }
        /// <summary>
        /// Each flag is read from the form as an int through StringHelper.Format, and no check here
        /// limits its value, so whatever integers arrive are stored as they are.
        /// </summary>
        public void Set(System.Collections.Specialized.NameValueCollection form)
        {
            var uid = StringHelper.Format<int>(form["uid"], "");
            var tableId = StringHelper.Format<int>(form["tableId"], "");
            var open = StringHelper.Format<int>(form["open"], "");
            var listOnlyMyself = StringHelper.Format<int>(form["listOnlyMyself"], "");
            var listCanPush = StringHelper.Format<int>(form["listCanPush"], "");
            var listCanChangeState = StringHelper.Format<int>(form["listCanChangeState"], "");
            var listCanPset = StringHelper.Format<int>(form["listCanPset"], "");
            var canAdd = StringHelper.Format<int>(form["canAdd"], "");
            var canEdit = StringHelper.Format<int>(form["canEdit"], "");
            var canDelete = StringHelper.Format<int>(form["canDelete"], "");
            var addDefaultState = StringHelper.Format<int>(form["addDefaultState"], "");
            var editDefaultState = StringHelper.Format<int>(form["editDefaultState"], "");
            var columnIds = StringHelper.Format<string>(form["columnIds"], "");
            // Each numeric column id is followed by the parent ids that GetCacheParentIds returns
            // for it from pa_column; pieces that are not ints, such as an empty string left by a
            // trailing comma, are dropped. For input "5,x", only 5 is kept, giving "5," plus its
            // parent ids plus ",".
            var ids = columnIds.Split(',');
            string tableColumnIds = "";
            foreach (var item in ids)
            {
                if (StringHelper.IsInt(item))
                {
                    tableColumnIds += item + "," + ValsaLia.Common.CommonDataHelper.GetCacheParentIds("pa_column", int.Parse(item)) + ",";
                }
            }
            // The accumulated list, trailing commas included, goes through Unique<int>, and the
            // result replaces the posted columnIds before saving.
            columnIds = ValsaLia.Utils.StringHelper.Unique<int>(tableColumnIds);
            // Validation runs after column expansion but before any write, so a bad uid or tableId
            // throws while the database is still untouched.
            if (uid == 0)
            {
                throw new System.Exception("uid参数错误!");
            }
            var adminBLL = new AdminBLL();
            if (!adminBLL.IsExists(uid))
            {
                throw new System.Exception("uid不是管理员!");
            }
            var infoTableBLL = new InfoTableBLL();
            if (!infoTableBLL.IsExists(tableId))
            {
                throw new System.Exception("table_id不是信息表!");
            }
            // An open value of 0 removes the row rather than storing a closed one.
            if (open == 0)
            {
                Delete(uid, tableId);
            }
            else
            {
                // Finds the existing row for this uid and table; a missing row yields null, which
                // becomes 0 and leads to an insert.
                var id = (int)(DbDataBasicMethod.GetField(_DbContext, _Table, "id", "uid=" + uid + " and [tableId]=" + tableId) ?? 0);
                var data = new DbKeyValueList
                {
                    { "open", open },
                    { "uid", uid },
                    { "tableId", tableId },
                    { "listOnlyMyself", listOnlyMyself },
                    { "listCanPush", listCanPush },
                    { "listCanChangeState", listCanChangeState },
                    { "listCanPset", listCanPset },
                    { "canAdd", canAdd },
                    { "canEdit", canEdit },
                    { "canDelete", canDelete },
                    { "addDefaultState", addDefaultState },
                    { "editDefaultState", editDefaultState },
                    { "columnIds", columnIds }
                };
                if (id > 0)
                {
                    DbDataBasicMethod.Update(_DbContext, _Table, data, "id=" + id);
                }
                else
                {
                    DbDataBasicMethod.Insert(_DbContext, _Table, data);
                }
            }
            // Runs after the insert, update or delete so cached reads see the change; Delete
            // itself does not clear the cache.
            DbDataBasicMethod.RemoveCache(_DbContext, _Table);
        }

        /// <summary>
        /// 单表权限
        /// </summary>
        public object GetAdminPermission(int tableId, CurrentUser user)
        {
            // These defaults grant full rights and are returned unchanged for super
            // administrators.
            dynamic data = new ExpandoObject();
            data.CanAdmin = "1";
            data.ListOnlyMyself = "0";
            data.ListCanPush = "1";
            data.ListCanChangeState = "1";
            data.ListCanPset = "1";
            data.CanAdd = "1";
            data.CanEdit = "2";
            data.CanDelete = "2";
            data.AddDefaultState = "1";
            data.EditDefaultState = "1";
            if (user.IsSuperAdmin)
            {
                return data;
            }
            var uid = user.Uid;
            // Reads the cached rows through a fresh context rather than _DbContext.
            var items = QueryToDynamic.CacheQuery(ValsaLia.Common.DbHelper.DbContext(), _Table, c => c.TableId == tableId && c.Uid == uid);
            // With a matching row, its flags, converted to strings, replace the defaults and
            // CanAdmin stays "1"; without one, only CanAdmin drops to "0" and the other defaults
            // remain.
            if (items.Count() > 0)
            {
                var item = items.FirstOrDefault();
                data.ListOnlyMyself = item.ListOnlyMyself.ToString();
                data.ListCanPush = item.ListCanPush.ToString();
                data.ListCanChangeState = item.ListCanChangeState.ToString();
                data.ListCanPset = item.ListCanPset.ToString();
                data.CanAdd = item.CanAdd.ToString();
                data.CanEdit = item.CanEdit.ToString();
                data.CanDelete = item.CanDelete.ToString();
                data.AddDefaultState = item.AddDefaultState.ToString();
                data.EditDefaultState = item.EditDefaultState.ToString();
            }
            else
            {
                data.CanAdmin = "0";
            }
            return data;
        }
        public IEnumerable<object> GetCanAdminTableList(int uid)
        {
            InfoTableBLL bll = new InfoTableBLL();
            AdminBLL bllAdmin = new AdminBLL();
            if (!bllAdmin.IsSuperAdmin(uid))
            {
                // Builds a comma-separated list of table ids from the user's rows, e.g. rows for
                // tables 3 and 7 give "3,7"; with no rows the empty string is passed to GetList.
                string tableIds = "";
                var items = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.Uid == uid);
                foreach (var item in items)
                {
                    if (tableIds != "")
                    {
                        tableIds += ",";
                    }
                    tableIds += item.TableId;
                }
                return bll.GetList(tableIds);
            }
            // Super administrators get the unfiltered GetList().
            return bll.GetList();
        }
        /// <summary>
        /// 默认状态
        /// </summary>
        public int GetDefaultState(int uid, int tableId, string postType)
        {
            // Stays 0 when the user has no row for the table.
            int state = 0;
            var item = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.Uid == uid && c.TableId == tableId).FirstOrDefault();
            if (item != null)
            {
                // Any postType other than "add" reads EditDefaultState.
                if (postType == "add")
                {
                    state = item.AddDefaultState;
                }
                else
                {
                    state = item.EditDefaultState;
                }
            }
            return state;
        }

        /// <summary>
        /// 获取用户权限
        /// </summary>
        public object GetData(int uid, int tableId)
        {
            // Returns null when no row matches uid and tableId.
            return QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.Uid == uid && c.TableId == tableId).FirstOrDefault();
        }

        public void DeleteByUid(int uid)
        {
            // Removes the administrator's rows for every table, then clears the cache.
            DbDataBasicMethod.Delete(_DbContext, _Table, "uid=" + uid);
            DbDataBasicMethod.RemoveCache(_DbContext, _Table);
        }

        public void DeleteByTableId(int tableId)
        {
            // Removes the rows of every administrator for this one table, then clears the cache.
            DbDataBasicMethod.Delete(_DbContext, _Table, "[tableId]=" + tableId);
            DbDataBasicMethod.RemoveCache(_DbContext, _Table);
        }
        /// <summary>
        /// 删除管理员个性化配置
        /// </summary>
        public void Delete(int uid, int tableId)
        {
            // Does not clear the cache; Set calls RemoveCache afterwards, and other callers need
            // to do so themselves.
            DbDataBasicMethod.Delete(_DbContext, _Table, "uid = " + uid + " and [tableId]=" + tableId);
        }
    }
}
