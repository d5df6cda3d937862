/*
 * Manages the rows of the pa_sub_table metadata table, which link each sub table name to a parent
 * table and parent field, and runs operations on the sub tables those rows name. Lookups go
 * through QueryToDynamic.CacheQuery with case-insensitive matching and return the first match or
 * null. Delete pairs an id lookup with dropping the table through TableDAL and removing its row,
 * in one transaction on the constructor's context. The two Update methods write on a context the
 * caller supplies and leave the transaction to the caller. ClearAllInvalid runs in the background
 * on its own context and logs the first error it meets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.DAL;
using ValsaLia.Common;
using System.Threading.Tasks;
using System.Collections.Specialized;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 附属表信息管理
    /// </summary>
    public class SubTableBLL
    {
        /// <summary>
        /// Context used by every instance lookup; Delete also opens a transaction on it and
        /// disposes it through using, so an instance should not be reused after Delete.
        /// </summary>
        private DataBaseContext _DbContext;
        /// <summary>
        /// Metadata table that every query and write in this class targets, set to pa_sub_table by
        /// the constructor.
        /// </summary>
        private string _Table;

        public SubTableBLL(DataBaseContext dbContext)
        {
            _Table = "pa_sub_table";
            _DbContext = dbContext;
        }

        /// <summary>
        /// 指定的附属表是否存在
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        public bool IsExists(string tableName,bool cache=true)
        {
            // Input that StringHelper.IsStr rejects returns false without any query.
            if (StringHelper.IsStr(tableName))
            {
                if (cache)
                {
                    // True when at least one row's Name matches ignoring case, so "Photos" matches
                    // a row named "photos".
                    return  QueryToDynamic.CacheQuery(_DbContext,_Table, c => c.Name.Equals(tableName,StringComparison.OrdinalIgnoreCase)).Count()>0;
                }
                else
                {
                    // With cache set to false, the name column is checked through
                    // DbDataBasicMethod.IsExists instead of CacheQuery.
                    return DbDataBasicMethod.IsExists(_DbContext, _Table, "name", tableName);
                }
            }
            return false;
        }

        /// <summary>
        /// 获得附属表信息(根据实体表和字段对应查找)
        /// </summary>
        /// <param name="parentTable">实体表</param>
        /// <param name="parentField">实体表字段</param>
        /// <returns></returns>
        public dynamic GetData(string parentTable, string parentField)
        {
            // A null or empty table or field returns null before any query runs.
            if (string.IsNullOrEmpty(parentTable) || string.IsNullOrEmpty(parentField))
            {
                return null;
            }
            // Only rows with State == 1 match here, so a row with state 0 gives null even when its
            // parent table and field match. GetName(parentTable, parentField) has no such filter.
            return QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.State == 1 && c.ParentTable.Equals(parentTable, StringComparison.OrdinalIgnoreCase) && c.ParentField.Equals(parentField, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// 获得附属表信息(根据附属表名称)
        /// </summary>
        /// <param name="name">附属表名称</param>
        /// <returns></returns>
        public dynamic GetData(string name)
        {
            if (StringHelper.IsStr(name))
            {
                // The comparison below ignores case, so lowercasing leaves the result unchanged.
                name = name.ToLower();
            }
            return QueryToDynamic.CacheQuery(_DbContext,_Table, c => c.Name.Equals(name,StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// 获得附属表对应的实体表和字段
        /// </summary>
        /// <param name="subTableName"></param>
        /// <param name="parentTable"></param>
        /// <param name="parentField"></param>
        public void GetParentTableAndField(string subTableName,out string parentTable,out string parentField)
        {
            // When no row matches, both out values are set to null, so callers must check
            // parentTable before using it.
            var item = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.Name.Equals(subTableName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (item != null)
            {
                parentTable = item.ParentTable;
                parentField = item.ParentField;
                return;
            }
            parentTable = null;
            parentField = null;
        }

        /// <summary>
        /// 获得附属表名称(根据实体表和对应字段)
        /// </summary>
        /// <param name="parentTable">实体表</param>
        /// <param name="parentField">关联字段名</param>
        /// <returns></returns>
        public string GetName(string parentTable, string parentField)
        {
            if (string.IsNullOrEmpty(parentTable) || string.IsNullOrEmpty(parentField))
            {
                return null;
            }
            // Matches regardless of State, so it also returns names of rows with state 0.
            dynamic item = QueryToDynamic.CacheQuery(_DbContext,_Table, c => c.ParentTable.Equals(parentTable, StringComparison.OrdinalIgnoreCase) && c.ParentField.Equals(parentField, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (item != null)
            {
                return item.Name;
            }
            return null;
        }

        /// <summary>
        /// 获得附属表名称(根据id)
        /// </summary>
        /// <param name="id">附属表id</param>
        /// <returns></returns>
        public string GetName(int id)
        {
            // An unknown id yields null, which Delete reads as an invalid id.
            dynamic item = QueryToDynamic.CacheQuery(_DbContext,_Table, c => c.Id == id).FirstOrDefault();
            if (item == null)
            {
                return null;
            }
            return item.Name;
        }

        /// <summary>
        /// 删除附属表
        /// </summary>
        /// <param name="id">附属表的id</param>
        /// <returns></returns>
        public TipsInfo Delete(int id)
        {
            TipsInfo tipsInfo = new TipsInfo();
            // The name must be resolved first. An unknown id returns State 0 with the invalid-id
            // message and touches no table.
            string subTableName = GetName(id);
            if (string.IsNullOrEmpty(subTableName))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "无效的id";
                return tipsInfo;
            }
            TableDAL dal = new TableDAL();
            // The using block disposes the shared _DbContext when the method returns.
            using (_DbContext)
            {
                _DbContext.TransactionBegin();
                tipsInfo = dal.Delete(_DbContext, subTableName, TableTypeEnum.SubTable);
                // The metadata row is removed only when TableDAL reports State 1. Otherwise
                // TableDAL's TipsInfo is returned unchanged, and the commit below still runs.
                if (tipsInfo.State == 1)
                {
                    DbDataBasicMethod.Delete(_DbContext, _Table, id);
                }
                _DbContext.TransactionCommit();
                return tipsInfo;
            }
        }

       /// <summary>
       /// 更新附属表,必须调用事务操作
       /// </summary>
       /// <param name="dbContext"></param>
       /// <param name="remark"></param>
       /// <param name="maxNum"></param>
       /// <param name="parentTable"></param>
       /// <param name="parentField"></param>
       /// <param name="subTableType"></param>
        public void UpdateSubTableInfo(DataBaseContext dbContext, string remark, int maxNum, string parentTable, string parentField, string subTableType)
        {
            // The row is located by its cached name, looked up from the parent table and field.
            string subTableName = GetName(parentTable, parentField);
            DbKeyValueList keyValueList = new DbKeyValueList();
            keyValueList.Add("subTableType", subTableType);
            keyValueList.Add("remark", remark);
            keyValueList.Add("maxNum", maxNum);
            dbContext.SetDbParamter("subTableName", subTableName);
            // Sets subTableType, remark and maxNum on the row whose name equals the bound
            // parameter. The caller's dbContext carries the transaction.
            DbDataBasicMethod.Update(dbContext, _Table, keyValueList, "[name]=@subTableName");
        }

        /// <summary>
        /// 设置附属表数据状态为有效,及写入对应的父ID(必须调用事务操作)
        /// </summary>
        /// <param name="context"></param>
        /// <param name="parentId"></param>
        /// <param name="parentGuid"></param>
        public void UpdateSubTableDataState(MvcControllerContext context,int parentId,string parentGuid)
        {
            string parentTable = context.Table;
            DataBaseContext dbContext = context.DbContext;

            // Includes every sub table bound to context.Table, whatever its State.
            var subTableList = QueryToDynamic.CacheQuery(dbContext,_Table, c => c.ParentTable.Equals(parentTable, StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var subTable in subTableList)
            {
                string subTableName = subTable.Name;
                string parentField = subTable.ParentField;//子表绑定父表的字段

                string subTableType = subTable.SubTableType;
                //设置附属表数据有效
                DbKeyValueList keyValue = new DbKeyValueList();
                keyValue.Add("state",1);
                keyValue.Add("parentId", parentId);
                // The anonymous object's property name must match the @parengGuid placeholder in
                // the where clause below.
                dbContext.SetDbParamter(new { parengGuid = parentGuid });
                // In each sub table, rows still in state 0 whose parentGuid equals the given guid
                // are set to state 1 and given parentId. Rows already in state 1 are not touched.
                int affectedRows = DbDataBasicMethod.Update(dbContext, subTableName, keyValue, "[state]=0 and parentGuid=@parengGuid");
            }

        }

        /// <summary>
        /// 异步清理所有过期附属表里的无效数据
        /// </summary>
        public static void ClearAllInvalid(string subTable)
        {
            // Returns at once and the work runs on the thread pool, so callers get no result.
            // Failures show up only in the log written at the end.
            Task.Run(() =>
            {
                TableDAL tableDAL = null;
                // Builds its own controller context and database context. context.Table is
                // switched to each sub table in turn inside the loop.
                MvcControllerContext context = new MvcControllerContext(null);
                context.TableType = TableTypeEnum.SubTable;
                context.IncludeCustomField = true;
                context.IncludeAttachments = true;
                //传入一个空集合,防止某些方法最终执行出错(例如:客服端调用后台附属表清理，附属表需要做文件清理操作，此时需要访问http请求的的集合，如果不传入，直接获取会出错)
                context.Data = new NameValueCollection();
                DataBaseContext dbContext = context.DbContext;
                // Rows come from the table named by the argument, and each must provide Id, a byte
                // State and Name.
                List<dynamic> tableList = QueryToDynamic.CacheQuery(dbContext, subTable).ToList();
                string errMsg = null;
                TipsInfo tipsInfo = context.TipsInfo;

                using (dbContext)
                {
                    // One transaction covers the whole loop. The commit after it runs even when
                    // the loop stops early through break.
                    dbContext.TransactionBegin();
                    foreach (var item in tableList)
                    {
                        int id = item.Id;
                        byte state = item.State;
                        string name = item.Name;
                        //表不存在的情况，将记录删除
                        if (state == 0)
                        {
                            // A TableDAL is created only when the first row with state 0 turns up,
                            // then reused for later ones.
                            if (tableDAL == null)
                            {
                                tableDAL = new TableDAL();
                            }
                            try
                            {
                                // A row with state 0 has its table dropped and then its metadata
                                // row deleted. The continue skips data clearing for it, and a
                                // failed drop stops the whole loop.
                                tipsInfo = tableDAL.Delete(dbContext, name, TableTypeEnum.SubTable);
                                if (tipsInfo.State == 1)
                                {
                                    DbDataBasicMethod.Delete(dbContext, subTable, id);
                                }
                                else
                                {
                                    errMsg = tipsInfo.Msg;
                                    break;
                                }
                                continue;
                            }
                            catch (Exception ex)
                            {
                                errMsg = $"清理废弃附属表({name})出错,错误：{ex.Message}";
                                break;
                            }
                        }
                        try
                        {
                            // A row with any other state keeps its table, and SubTableDataBLL
                            // clears that table's invalid rows using the shared context with Table
                            // set to this name.
                            SubTableDataBLL subTableDataBLL = new SubTableDataBLL(name, dbContext);
                            context.Table = name;
                            tipsInfo = subTableDataBLL.ClearInvalidData(context);
                            // A State of 0 from clearing stops the loop, so the remaining tables
                            // are left unprocessed.
                            if (tipsInfo.State == 0)
                            {
                                errMsg = tipsInfo.Msg;
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            errMsg = $"清理过期附属表数据出错：{ex.Message}";
                            break;
                        }
                    }
                    dbContext.TransactionCommit();
                }
                // Each failure breaks the loop, so at most one error message is logged per run.
                if (errMsg != null)
                {
                    LogHelper.SaveLog(WebLogTypeEnum.ERROR, errMsg);
                }
            });
        }
    }
}
