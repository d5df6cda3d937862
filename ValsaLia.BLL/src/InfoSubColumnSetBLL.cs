/*
 * Keeps the link rows between info records and columns in a companion table named after the info
 * table with the suffix _sub_column_set. Each row ties one column to one record and marks whether
 * it is the main column. Set rewrites those rows for a record and keeps the record's
 * isSubColumnData flag in step. The other methods delete rows by record or by column, or read a
 * record's rows back.
 */
using System.Collections.Generic;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;
using System;
using System.Linq;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 自定义页内容 副栏目设置 类
    /// </summary>
    public class InfoSubColumnSetBLL : InfoBaseBLL
    {
        private FieldBLL _FieldBLL;
        private InfoTableBLL _InfoTableBll;
        private ColumnBLL _ColumnBLL;
        private string _InfoTable;
        private int _InfoTableId;
        public InfoSubColumnSetBLL(string infoTable, DataBaseContext dbContext)
            : base(dbContext)
        {
            _InfoTable = infoTable;
            _InfoTableBll = new InfoTableBLL(dbContext);
            _ColumnBLL = new ColumnBLL(dbContext);
            _FieldBLL = new FieldBLL(dbContext);
            // The table name is derived from the given name, so "news" gives
            // "news_sub_column_set".
            this.Table = infoTable + "_sub_column_set";
        }
        /// <summary>
        /// 添加副栏目设置
        /// </summary>
        /// <param name="columnId">主栏目id</param>
        /// <param name="columnIdList">栏目id集</param>
        /// <param name="detailId">详细页id</param>
        /// <param name="setMainColumn">是否设置主栏目</param>
        /// <param name="setSubColumn">是否设置副栏目</param>
        public void Set(int columnId,List<int> columnIdList, int detailId, bool setMainColumn = true, bool setSubColumn = true)
        {
            bool isSubUpdate = false;
            if (columnIdList == null) columnIdList = new List<int>();
            // There are three modes: both flags replace all rows of the record, main-only replaces
            // just the main row, and sub-only replaces just the non-main rows; with neither flag
            // nothing happens.
            if (setMainColumn & setSubColumn)
            {
                // The main column is added to the list so it is inserted with isMainColumn 1.
                if (!columnIdList.Contains(columnId))
                {
                    columnIdList.Add(columnId);
                }
                isSubUpdate = true;
                DbDataBasicMethod.Delete(_DbContext, Table, string.Format("detailId={0}", detailId));
            }
            else if (setMainColumn)
            {
                // This and the Add and Remove calls in the other branches change the list the
                // caller passed in.
                columnIdList.Clear();
                columnIdList.Add(columnId);
                DbDataBasicMethod.Delete(_DbContext, Table, string.Format("isMainColumn=1 and detailId={0}", detailId));
            }
            else if (setSubColumn)
            {
                isSubUpdate = true;
                columnIdList.Remove(columnId);
                DbDataBasicMethod.Delete(_DbContext, Table, string.Format("isMainColumn=0 and detailId={0}", detailId));
            }
            else
            {
                return;
            }
            foreach (var item in columnIdList)
            {
                DbKeyValueList dataList = new DbKeyValueList();
                dataList.Add("detailId", detailId);
                dataList.Add("columnId", item);
                // Only the entry equal to columnId is flagged as main.
                if (item == columnId)
                {
                    dataList.Add("isMainColumn", 1);
                }
                else
                {
                    dataList.Add("isMainColumn", 0);
                }
                DbDataBasicMethod.Insert(_DbContext, Table, dataList);
            }
            //主栏目不计入副栏目数据
            if (isSubUpdate)
            {
                // The flag is 1 only when at least one column other than the main one remains, so
                // main 4 with list [4,9] gives 1, and with list [4] gives 0.
                columnIdList.Remove(columnId);
                byte isSubColumnData = 0;
                if (columnIdList.Count > 0)
                    isSubColumnData = 1;
                DbDataBasicMethod.Update(_DbContext, _InfoTable, "isSubColumnData", isSubColumnData,
                    string.Format("id={0}", detailId));
            }
        }
        /// <summary>
        /// 删除副栏目
        /// </summary>
        /// <param name="columnId"></param>
        public void DeleteByColumnId(int columnId)
        {
            DbDataBasicMethod.Delete(_DbContext, Table, string.Format("columnId={0}", columnId));
        }
        /// <summary>
        /// 详细页删除副栏目
        /// </summary>
        /// <param name="detailId"></param>
        public void Delete(int detailId)
        {
            DbDataBasicMethod.Delete(_DbContext, Table, string.Format("detailId={0}", detailId));
        }
        public IEnumerable<dynamic> GetList(int detailId)
        {
            return QueryToDynamic.Query(_DbContext, Table, "*", string.Format("detailId={0}", detailId));
        }
        /// <summary>
        /// 获取详细页的副栏目id
        /// </summary>
        /// <param name="detailId"></param>
        public IEnumerable<int> GetSubColumnIds(int detailId)
        {
            List<int> colIds = new List<int>();
            foreach (dynamic info in GetList(detailId))
            {
                // Reads the ColumnId property of each dynamic row, so that value must convert to
                // int.
                colIds.Add(info.ColumnId);
            }
            return colIds;
        }
    }
}
