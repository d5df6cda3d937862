/*
 * Manages rows in the pa_attachment_table registry. Each row names an attachment table and the
 * parent table and field it belongs to, with a State flag where 1 marks it enabled. Most lookups
 * filter the cached registry rows through QueryToDynamic.CacheQuery. Writes here remove the
 * "pa_attachment_table" cache entry afterwards so those lookups see the change. Checks return a
 * TipsInfo that is set to State 0 with a message on refusal and is otherwise left as constructed.
 * Work on the data inside one attachment table goes through AttachmentDataBLL, built from a name
 * found by id or by parent table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;
using ValsaLia.DAL;
namespace ValsaLia.BLL
{
    //附加数据BLL
    public class AttachmentTableBLL
    {
        /// <summary>
        /// Context used for every query and write in this class; nothing here disposes it.
        /// </summary>
        private DataBaseContext _DbContext;
        /// <summary>
        /// Registry table name; the cache key removed after writes is the same text, written as a
        /// literal.
        /// </summary>
        private string _Table;

        public AttachmentTableBLL(DataBaseContext dbContext)
        {
            _Table = "pa_attachment_table";
            _DbContext = dbContext;
        }
        /// <summary>
        /// 创建附加数据表
        /// </summary>
        /// <param name="parentTable"></param>
        public void CreateAttachmentTable(string parentTable, string remark)
        {
            // A parent table that fails StringHelper.IsStr makes the call return at once: no table
            // is created and the cache is kept.
            if (!StringHelper.IsStr(parentTable)) {
                return;
            }
            new TableDAL().CreateAttachmentTable(_DbContext, parentTable, remark);
            // Dropping the cached registry rows lets cache-based lookups such as
            // GetDataByParentTable find the new row.
            DbCacheHelper.Remove("pa_attachment_table");
        }

        /// <summary>
        /// Decides whether a registry row may move from oldState to state; equal values, or a
        /// target other than 0 or 1, return the TipsInfo untouched.
        /// </summary>
        public TipsInfo CheckState(string parentTable,int oldState,int state){
            TipsInfo info = new TipsInfo();
            if (state == oldState)
            {
                return info;
            }
            switch (state)
            {
                case 0://禁用附件表 判断表是否被使用
                    // A move to 0 is refused while the parent table still exists in the database.
                    if (DbBasicMethod.TableIsExists(_DbContext, parentTable))
                    {
                        info.State = 0;
                        info.Msg = "父级表在使用中，不满足弃用条件！";
                        return info;
                    }
                
                    break;
                case 1://启用附件表 判断表是否被删除
                    // A move to 1 needs the parent table to exist and, through
                    // IsExistsByParentTable, no enabled row already pointing at it.
                    if (!DbBasicMethod.TableIsExists(_DbContext, parentTable))
                    {
                        info.State = 0;
                        info.Msg = "当前父级表已被删除，不满足启用条件！";
                        return info;
                    }
                    //判断是否存在启用的附件
                    if (IsExistsByParentTable(parentTable))
                    {
                        info.State = 0;
                        info.Msg = "当前父级表下已经存在使用中的附件表，不满足启用条件！";
                        return info;
                    }
                    break;
            }
            return info;
        }
        //删除附件表
        public TipsInfo RemoveAttachmentTable(string parentTable)
        {
            TipsInfo info = new TipsInfo();
            // The name comes from the enabled cached row for this parent, so an unknown or already
            // disabled parent gives null and the refusal below.
            string name = GetNameByParentTable(parentTable);
            if (!string.IsNullOrEmpty(name))
            {
                _DbContext.SetDbParamter("name", name);
                // The row is only marked disabled; the attachment table itself and its data stay,
                // and the cached rows are cleared so the cached lookups see the new state.
                DbDataBasicMethod.Update(_DbContext, _Table, "state", 0, "name=@name");
                DbCacheHelper.Remove("pa_attachment_table");
            }
            else {
                info.State = 0;
                info.Msg = "未找到对应的附件表,请检测父级表参数是否正确！";
            }
            return info;
        }
        //判断附件表是否已存在
        public bool IsExists(string tableName,bool cache=true)
        {
            // Names that fail StringHelper.IsStr give false without any query.
            if (StringHelper.IsStr(tableName))
            {
                tableName = tableName.ToLower();
                //从缓存中判断
                if (cache)
                {
                    // The cached path compares names ignoring case; the uncached path hands the
                    // lowercased name to DbDataBasicMethod.IsExists.
                    return QueryToDynamic.CacheQuery(_DbContext, _Table, c => ((string)c.Name).Equals(tableName, StringComparison.OrdinalIgnoreCase)).Count() > 0;
                }
                else { 
                    return DbDataBasicMethod.IsExists(_DbContext, _Table, "name", tableName);
                }
            }
            return false;
        }
        //父级表判断附件表是否已存在 只有父级表为启用状态各附件表才有效
        public bool IsExistsByParentTable(string parentTable)
        {
            if (StringHelper.IsStr(parentTable))
            {
                // Reads the database rather than the cache and counts only rows with state=1, so a
                // disabled row does not block enabling another one for the same parent.
                return DbDataBasicMethod.IsExists(_DbContext,_Table, "ParentTable", parentTable, "state=1");
            }
            return false;
        }

        //通过父级表获取数据
        public dynamic GetDataByParentTable(string parentTable)
        {
            // First enabled row whose ParentTable matches ignoring case, or null; for "Orders", a
            // row with ParentTable "orders" and State 1 matches.
            return QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.State == 1 && ((string)c.ParentTable).Equals(parentTable, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();//忽略大小写
        }

        /// <summary>
        /// 获取附件表的信息
        /// </summary>
        /// <param name="name">表名</param>
        /// <returns></returns>
        public dynamic GetData(string name)
        {
            // Matches on name only, so disabled rows are returned as well.
            return QueryToDynamic.CacheQuery(_DbContext, _Table, c => ((string)c.Name).Equals(name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();//忽略大小写
        }
        /// <summary>
        /// 附件表的数据条数
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public object DataCount(int id) {
            // The table name comes from the cached row with this id, then AttachmentDataBLL does
            // the counting.
            AttachmentDataBLL attachmentDataBLL = new AttachmentDataBLL(this.GetName(id),this._DbContext);
            return attachmentDataBLL.Count();
        }

        /// <summary>
        /// 通过附件表获取父级表
        /// </summary>
        /// <param name="attachmentTableName"></param>
        /// <param name="parentTable"></param>
        /// <param name="parentField"></param>
        public void GetParentTableAndField(string attachmentTableName,out string parentTable,out string parentField) {
            if (StringHelper.IsStr(attachmentTableName))
            {
                attachmentTableName = attachmentTableName.ToLower();
            }
            var data = QueryToDynamic.CacheQuery(_DbContext, _Table, c => ((string)c.Name).Equals(attachmentTableName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();//忽略大小写
            // With no row of that name, in any state, both out values come back null.
            if (data!=null)
            {
                parentTable = data.ParentTable;
                parentField = data.ParentField;
            }
            else {
                parentTable = null;
                parentField = null;
            }
        }

        /// <summary>
        /// 通过父级表 判断是否已被使用过
        /// </summary>
        /// <param name="parentTable"></param>
        /// <returns></returns>
        public string GetNameByParentTable(string parentTable)
        {
            // Only null or empty is rejected here, and only an enabled row is returned.
            if (string.IsNullOrEmpty(parentTable))
            {
                return null;
            }
            var data = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.State == 1 && ((string)c.ParentTable).Equals(parentTable, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();//忽略大小写
            if (data!=null)
            {
                return data.Name;
            }
            return null;
        }

        /// <summary>
        /// 获取附件表的表名
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetName(int id)
        {
            var data = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.Id == id).FirstOrDefault();
            if (data!=null)
            {
                return data.Name;
            }
            return null;
        }

        /// <summary>
        /// 删除附件表
        /// </summary>
        /// <param name="id">附件表id</param>
        public TipsInfo DropTable(int id)
        {
            TipsInfo info = new TipsInfo();
            // The physical table is dropped only when AttachmentDataBLL reports no data; the
            // registry row and its cache entry stay as they are.
            string tableName = this.GetName(id);
            
            AttachmentDataBLL attachmentDataBLL = new AttachmentDataBLL(tableName,this._DbContext);
            if (attachmentDataBLL.HasExistsData())
            {
                info.State = 0;
                info.Msg = "表中存在数据，请先清理后再删除！";
                
            }
            else {
                DbBasicMethod.DropTable(this._DbContext, tableName);
            }
            return info;
        }

        /// <summary>
        /// 清理所有的无效文件
        /// </summary>
        public static void ClearAllInvalid(string attachmentTable)
        {
            // This method creates the context and hands it to the background task, which disposes
            // it through the using block. The row list is read on the calling thread first, and
            // the method returns without waiting for the task.
            DataBaseContext dataBaseContext = DbHelper.DbContext();
            var dataList = QueryToDynamic.CacheQuery(dataBaseContext,attachmentTable);
            System.Threading.Tasks.Task.Run(()=> {
                using (dataBaseContext)
                {
                    dataBaseContext.TransactionBegin();
                    string errorMsg = null;
                    //清理对应的数据
                    foreach (var item in dataList)
                    {
                        string tableName = item.Name;
                        try
                        {
                            AttachmentDataBLL attachmentDataBLL = new AttachmentDataBLL(tableName, dataBaseContext);
                            attachmentDataBLL.ClearInvalidData();
                        }
                        catch (Exception ex)
                        {
                            dataBaseContext.TransactionRollback();
                            errorMsg = "清理过期附件表" + tableName + "数据出错：" + ex.Message;
                            break;
                        }
                    }
                    dataBaseContext.TransactionCommit();
                    if (errorMsg != null)
                    {
                        LogHelper.SaveLog(WebLogTypeEnum.SYSTEM, errorMsg);
                    }
                }
            });
            
        }
    }
}
