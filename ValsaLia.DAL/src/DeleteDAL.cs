/*
 * Marks or removes one row of the table named in the controller context, picking the row by the
 * "id" request value and narrowing the match with the context's extra SQL condition. Recycle only
 * writes the given value into that row's state column. Delete removes the row, then, depending on
 * context flags, removes its descendant rows and sets state to -1 on rows of attachment and sub
 * tables registered for the table. Each public call stores the database context and table in
 * fields that the private helpers read afterward.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace ValsaLia.DAL
{
    public class DeleteDAL
    {
        /// <summary>
        /// Set at the start of each public call; UpdateCustomSubData and DeleteChild read this
        /// field instead of taking a context argument, so they depend on Recycle or Delete having
        /// run first.
        /// </summary>
        DataBaseContext _DbContext;
        string _Table;

        /// <summary>
        /// 回收站
        /// </summary>
        /// <returns></returns>
        public TipsInfo Recycle(MvcControllerContext context, int recycleState)
        {
            var retVal = context.TipsInfo;

            _DbContext = context.DbContext;

            try
            {
                string _SqlCondition = context.SqlCondition;
                _Table = context.Table;
                int id = StringHelper.Format<int>(context.Data["id"], "");
                retVal.Data = id;

                // A non-blank condition is trimmed and given a leading " and " unless it already
                // starts with "and", so "state=1" yields the filter "id =@id  and state=1".
                if (!string.IsNullOrWhiteSpace(_SqlCondition))
                {
                    _SqlCondition = _SqlCondition.Trim();
                    if (!_SqlCondition.StartsWith("and"))
                    {
                        _SqlCondition = " and " + _SqlCondition;
                    }                    
                }

                _DbContext.AddDbParamter("id", id, -1);
                // Only the state column changes and the row stays; recycleState is whatever value
                // the caller passes.
                DbDataBasicMethod.Update(_DbContext, _Table, "state", recycleState, "id =@id " + _SqlCondition);

                context.DetailId = id;

                return retVal;
            }
            catch (Exception ex)
            {
                // A failure becomes an error result carrying the exception text, and the context's
                // transaction is rolled back; no exception leaves this method and DetailId keeps
                // its earlier value.
                retVal.State = (int)TipsState.Error;
                retVal.Msg = ex.Message;
                _DbContext.TransactionRollback();
            }
            return retVal;
        }

        public TipsInfo Delete(MvcControllerContext context)
        {
            var retVal = context.TipsInfo;

            _DbContext = context.DbContext;
            string _SqlCondition = context.SqlCondition;
            _Table = context.Table;

            int id = StringHelper.Format<int>(context.Data["id"], "");
            retVal.Data = id;

            if (!string.IsNullOrWhiteSpace(_SqlCondition))
            {
                _SqlCondition = _SqlCondition.Trim();
                if (!_SqlCondition.StartsWith("and"))
                {
                    _SqlCondition = " and " + _SqlCondition;
                }                
            }
                        
            _DbContext.AddDbParamter("id", id, -1);
            //数据真正删除
            int res = DbDataBasicMethod.Delete(_DbContext, _Table, "id =@id " + _SqlCondition);
            // res counts the removed rows; zero means id plus condition matched nothing, and the
            // error returns before any child, attachment or sub-table cleanup.
            if (res <= 0)
            {
                retVal.State = (int)TipsState.Error;
                retVal.Msg = "删除失败";
                return retVal;
            }
            context.DetailId = id;
            // Descendants are handled only for multilevel tables, and each one gets attachment and
            // sub-table cleanup only when IncludeCustomField is set, while for the deleted row
            // those two steps follow separate flags.
            if (context.IsMultilevelTable)
            {
                DeleteChild(_Table, id, context.IncludeCustomField);
            }

            if (context.IncludeAttachments)
            {
                DeleteAttachmentData(_DbContext, _Table, id);
            }
            if (context.IncludeCustomField)
            {
                UpdateCustomSubData(_Table, id);
            }
           
            return retVal;
        }
        /// <summary>
        /// Reads cached pa_attachment_table rows whose ParentTable matches parentTable ignoring
        /// case, and in each table they name sets state to -1 on rows with this parentId; those
        /// rows are kept.
        /// </summary>
        void DeleteAttachmentData(DataBaseContext dbcontext, string parentTable, int parentId)
        {
            IEnumerable<dynamic> attachmentTables = QueryToDynamic.CacheQuery(dbcontext, "pa_attachment_table", (c) =>
            {
                return ((string)c.ParentTable).Equals(parentTable, StringComparison.OrdinalIgnoreCase);
            });

            DbKeyValueList keyValues = new DbKeyValueList();
            keyValues.Add("state", -1);
            foreach (dynamic tableDynamic in attachmentTables)
            {
                dbcontext.SetDbParamter("parentId", parentId);//删除附件表的数据
                DbDataBasicMethod.Update(dbcontext, tableDynamic.Name, keyValues, "parentId=@parentId");
            }
        }
        /// <summary>
        /// Same pattern over pa_sub_table, but through the _DbContext field rather than a
        /// parameter.
        /// </summary>
        void UpdateCustomSubData(string parentTable, int id)
        {
            IEnumerable<dynamic> subTables = QueryToDynamic.CacheQuery(_DbContext, "pa_sub_table", (c) =>
            {
                return ((string)c.ParentTable).Equals(parentTable, StringComparison.OrdinalIgnoreCase);
            });

            //删除专栏
            DbKeyValueList keyValues = new DbKeyValueList();
            keyValues.Add("state", -1);
            foreach (dynamic tableDynamic in subTables)
            {
                _DbContext.SetDbParamter("parentId", id);
                DbDataBasicMethod.Update(_DbContext, tableDynamic.Name, keyValues, "parentId=@parentId");
            }
        }

        /// <summary>
        /// Works depth-first and bottom-up: for parentId 5 with child 8 that has child 12, the call
        /// for 8 deletes 12 first, then 8 is deleted. Queries use _Table, not table, and a parentId
        /// of 0 stops at once.
        /// </summary>
        void DeleteChild(string table, int parentId, bool delRelativeTable)
        {
            if (parentId == 0)
            {
                return;
            }

            var children = QueryToDynamic.Query(_DbContext, _Table, "id", "parentId = " + parentId).ToList();
            if (children == null)
            {
                return;
            }

            foreach (dynamic child in children)
            {
                int childId = child.Id;
                DeleteChild(table, childId, delRelativeTable);

                if (delRelativeTable)
                {
                    this.DeleteAttachmentData(_DbContext, table, childId);//删除附件                    
                    this.UpdateCustomSubData(table, childId);//删除专栏数据
                }
                //真正删除
                DbDataBasicMethod.Delete(_DbContext, _Table, "id = " + childId);
            }
        }
    }
}
