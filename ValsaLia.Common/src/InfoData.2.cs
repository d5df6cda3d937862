/*
 * Queries content rows from a named info table as dynamic objects: one row by id, or lists limited
 * by paging or by a fixed count. List queries expand the requested column ids through pa_column
 * and build a column filter. They then add an optional caller condition and optional inner joins
 * that restrict rows to given tag ids, special ids or sub-column assignments. Every query method
 * passes SqlParameters to the shared context first and then adds its own parameters before the
 * query helper runs. ArrTagId, ArrSpecialId and IncludeSubColumnData must be set before GetList is
 * called.
 */
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ValsaLia.Common
{
    public class InfoData
    {
        /// <summary>
        /// One context is created per instance, and every query method on this instance uses it.
        /// </summary>
        DataBaseContext _DbContext;
        /// <summary>
        /// A null table name makes each query method return an empty list instead of querying.
        /// </summary>
        string _InfoTable;
        /// <summary>
        /// 动态类型的字段值
        /// {d.GetData(123,"*",new {managerId=1}}
        /// 可以代替dbParamter,但优先级，低于dbParamter和sqlCondition
        /// </summary>
        public dynamic SqlParameters { get; set; }
        /// <summary>
        /// 是否获取子栏目的数据
        /// </summary>
        public bool IncludeSubColumnData { get; set; } = false;
        /// <summary>
        /// Tag ids whose pa_tag_data rows a list must join against; an empty array adds no tag
        /// filter.
        /// </summary>
        public int[] ArrTagId { get; set; } = new int[] { };
        /// <summary>
        /// Special ids whose pa_special_data rows a list must join against; an empty array adds no
        /// special filter.
        /// </summary>
        public int[] ArrSpecialId { get; set; } = new int[] { };
        /// <summary>
        /// The context is created here, so the connection and system configuration must be readable
        /// when an InfoData is constructed.
        /// </summary>
        public InfoData(string infoTable)
        {
            _DbContext = DbHelper.DbContext();
            _InfoTable = infoTable;
        }
        /// <summary>
        /// 获取单条内容数据
        /// </summary>
        /// <param name="id">编号</param>
        /// <param name="showFields">要显示的字段名,多个用","分隔，id会自动添加</param>
        /// <param name="sqlCondition">sql条件语句，如"and title='标题'"</param>
        /// <param name="dbKeyValueList">参数化查询的参数列表</param>
        /// <returns>单条数据</returns>
        public dynamic GetData(int id, string showFields = "*", string sqlCondition = null, DbKeyValueList dbKeyValueList = null)
        {
            // With no table, GetData also returns an empty list rather than null, even though it
            // otherwise returns a single row.
            if (_InfoTable == null)
            {
                return new List<object>();
            }
            _DbContext.SetDbParamter(SqlParameters);
            // The id is always bound as @id, and the base condition is always id=@id.
            _DbContext.AddDbParamter("id", id);
            string _sqlCondition = "id=@id";
            if (!string.IsNullOrEmpty(sqlCondition))
            {
                // dbKeyValueList is bound only when sqlCondition is non-empty; parameters passed
                // with an empty condition are not added.
                if (dbKeyValueList != null)
                {
                    foreach (var item in dbKeyValueList)
                    {
                        _DbContext.AddDbParamter(item.Key, item.Value, item.Size);
                    }
                }
                // The caller's condition is appended after " and ", e.g. sqlCondition "title=@t"
                // gives "id=@id and title=@t".
                _sqlCondition = _sqlCondition + " and " + sqlCondition;
            }

            // QueryFirst receives the table, the field list and the combined condition, and its
            // row is returned as is.
            return QueryToDynamic.QueryFirst(_DbContext, _InfoTable, showFields, _sqlCondition);
        }
        /// <summary>
        /// 获取信息列表
        /// </summary>
        /// <param name="pageInfo">分页信息</param>
        /// <param name="columnId">要查询的栏目编号，编号会自动查询该栏目的子栏目</param>
        /// <param name="showFields">要显示的字段名,多个用","分隔，id会自动添加</param>
        /// <param name="sqlCondition">sql条件语句，如"and title='标题'"</param>
        /// <param name="dbKeyValueList">参数化查询的参数列表</param>
        /// <param name="orderBy">排序sql语句，如"sort ASC"</param>
        public IEnumerable<dynamic> GetList(PageInfo pageInfo, int columnId, string showFields = "*",
            string sqlCondition = null, DbKeyValueList dbKeyValueList = null, string orderBy = null)
        {
            // The single column id becomes a string, so both paged overloads share the
            // comma-separated path.
            return GetList(pageInfo, columnId.ToString(), showFields, sqlCondition, dbKeyValueList, orderBy);
        }
        /// <summary>
        /// 获取信息列表
        /// </summary>
        /// <param name="pageInfo">分页信息</param>
        /// <param name="columnIds">要查询的栏目编号，编号会自动查询该栏目的子栏目</param>
        /// <param name="showFields">要显示的字段名,多个用","分隔，id会自动添加</param>
        /// <param name="sqlCondition">sql条件语句，如"and title='标题'"</param>
        /// <param name="dbKeyValueList">参数化查询的参数列表</param>
        /// <param name="orderBy">排序sql语句，如"sort ASC"</param>
        public IEnumerable<dynamic> GetList(PageInfo pageInfo, string columnIds, string showFields = "*",
            string sqlCondition = null, DbKeyValueList dbKeyValueList = null, string orderBy = null)
        {
            if (_InfoTable == null)
            {
                return new List<object>();
            }
            _DbContext.SetDbParamter(SqlParameters);
            int[] columnAndChildIdsArray;
            // GetColumnCondition may add a columnId parameter to the context. It returns an empty
            // string when no ids resolve or when IncludeSubColumnData leaves column filtering to
            // the join.
            var _sqlCondition = GetColumnCondition(columnIds, out columnAndChildIdsArray);

            if (!string.IsNullOrEmpty(sqlCondition))
            {
                if (dbKeyValueList != null)
                {
                    foreach (var item in dbKeyValueList)
                    {
                        _DbContext.AddDbParamter(item.Key, item.Value, item.Size);
                    }
                }
                // With no column filter, the caller's condition becomes the whole condition, with
                // no leading " and ".
                if (string.IsNullOrEmpty(_sqlCondition)) _sqlCondition = sqlCondition;
                else
                {
                    _sqlCondition = _sqlCondition + " and " + sqlCondition;
                }
            }

            string join = "";
            // The join block runs when any of the three switches is set. The sub-column join is
            // then added whenever column ids resolved, even if IncludeSubColumnData is false and
            // only tags or specials triggered the block.
            if (ArrTagId.Length > 0 || ArrSpecialId.Length > 0 || IncludeSubColumnData)
            {
                // Only this paged overload clears ExecutedInitDbParamter and table-qualifies the
                // field list before joins are built.
                _DbContext.ExecutedInitDbParamter = false;

                showFields = FormatFields(showFields);

                string tagIds = String.Join(",", ArrTagId);
                string specialIds = String.Join(",", ArrSpecialId);
                // columnIds2 lists the resolved column and descendant ids, e.g. the array [3,7,9]
                // gives "3,7,9".
                string columnIds2 = String.Join(",", columnAndChildIdsArray);

                // More than one id uses in(...), exactly one uses =, and an empty array adds no
                // sub-column join. Tags and specials below follow the same three cases.
                if (columnAndChildIdsArray.Length > 1)
                {
                    // The subquery selects distinct detailId values from the table's
                    // _sub_column_set table, so a row assigned to several matching columns joins
                    // only once.
                    join = join + $" inner join  (select  DISTINCT {_InfoTable}_sub_column_set.detailId from {_InfoTable}_sub_column_set where {_InfoTable}_sub_column_set.columnId in({columnIds2})) as [{_InfoTable}_sub_column_set] on {_InfoTable}_sub_column_set.detailId={_InfoTable}.id ";
                }
                else if (columnAndChildIdsArray.Length == 1)
                {
                    join = join + $" inner join  (select  DISTINCT {_InfoTable}_sub_column_set.detailId from {_InfoTable}_sub_column_set where {_InfoTable}_sub_column_set.columnId ={columnIds2}) as [{_InfoTable}_sub_column_set] on {_InfoTable}_sub_column_set.detailId={_InfoTable}.id ";
                }
                if (ArrTagId.Length > 1)
                {
                    // DISTINCT keeps a row carrying several of the listed tags from being repeated
                    // in the result.
                    join = join + $" inner join (select DISTINCT tableDataId from pa_tag_data where tagId in({tagIds})) as pa_tag_data on pa_tag_data.tableDataId={_InfoTable}.[id] ";
                }
                else if (ArrTagId.Length == 1)
                {
                    join = join + $" inner join (select DISTINCT tableDataId from pa_tag_data where tagId={tagIds}) as pa_tag_data on pa_tag_data.tableDataId={_InfoTable}.[id] ";
                }
                if (ArrSpecialId.Length > 1)
                {
                    // Every filter is an inner join, so a row must match each filter present: one
                    // of the listed columns, one of the listed tags and one of the listed
                    // specials.
                    join = join + $" inner join (select DISTINCT tableDataId from pa_special_data where specialId in({specialIds})) as [pa_special_data] on  pa_special_data.tableDataId={_InfoTable}.[id] ";
                }
                else if (ArrSpecialId.Length == 1)
                {
                    join = join + $" inner join (select DISTINCT tableDataId from pa_special_data where specialId={specialIds}) as [pa_special_data] on  pa_special_data.tableDataId={_InfoTable}.[id] ";
                }
            }

            // The join text is passed separately from the condition, along with pageInfo; orderBy
            // may be null here.
            return QueryToDynamic.Query(_DbContext, _InfoTable, showFields, _sqlCondition, orderBy, pageInfo, join);

        }
        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="showNum">显示数量</param>
        /// <param name="columnId">要查询的栏目编号，编号会自动查询该栏目的子栏目</param>
        /// <param name="showFields">要显示的字段名,多个用","分隔，id会自动添加</param>
        /// <param name="sqlCondition">sql条件语句，如"and title='标题'"</param>
        /// <param name="dbKeyParams">参数化查询的参数列表</param>
        /// <param name="orderBy">排序sql语句，如"sort ASC"</param>
        /// <returns>列表数据</returns>
        public IEnumerable<dynamic> GetList(int showNum, int columnId, string showFields = "*",
            string sqlCondition = null, DbKeyValueList dbKeyParams = null, string orderBy = null)
        {
            // Forwards with the column id as a string, as the paged int overload does.
            return GetList(showNum, columnId.ToString(), showFields, sqlCondition, dbKeyParams, orderBy);
        }
        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="showNum">显示数量</param>
        /// <param name="columnIds">要查询的栏目编号，编号会自动查询该栏目的子栏目</param>
        /// <param name="showFields">要显示的字段名,多个用","分隔，id会自动添加</param>
        /// <param name="sqlCondition">sql条件语句，如"and title='标题'"</param>
        /// <param name="dbKeyParams">参数化查询的参数列表</param>
        /// <param name="orderBy">排序sql语句，如"sort ASC"</param>
        /// <returns>列表数据</returns>
        public IEnumerable<dynamic> GetList(int showNum, string columnIds, string showFields = "*", string sqlCondition = null, DbKeyValueList dbKeyParams = null, string orderBy = null)
        {
            if (_InfoTable == null)
            {
                return new List<object>();
            }
            _DbContext.SetDbParamter(SqlParameters);
            int[] columnAndChildIdsArray;
            var _sqlCondition = GetColumnCondition(columnIds, out columnAndChildIdsArray);


            if (!string.IsNullOrEmpty(sqlCondition))
            {
                if (dbKeyParams != null)
                {
                    foreach (var item in dbKeyParams)
                    {
                        _DbContext.AddDbParamter(item.Key, item.Value, item.Size);
                    }
                }
                if (string.IsNullOrEmpty(_sqlCondition)) _sqlCondition = sqlCondition;
                else
                {
                    _sqlCondition = _sqlCondition + " and " + sqlCondition;
                }
            }
            string join = "";
            // The joins are built exactly as in the paged overload, but the field list here is
            // passed without table qualification and ExecutedInitDbParamter is left as it is.
            if (ArrTagId.Length > 0 || ArrSpecialId.Length > 0 || IncludeSubColumnData)
            {

                string tagIds = String.Join(",", ArrTagId);
                string specialIds = String.Join(",", ArrSpecialId);
                string columnIds2 = String.Join(",", columnAndChildIdsArray);

                if (columnAndChildIdsArray.Length > 1)
                {
                    join = join + $" inner join  (select  DISTINCT {_InfoTable}_sub_column_set.detailId from {_InfoTable}_sub_column_set where {_InfoTable}_sub_column_set.columnId in({columnIds2})) as [{_InfoTable}_sub_column_set] on {_InfoTable}_sub_column_set.detailId={_InfoTable}.id ";
                }
                else if (columnAndChildIdsArray.Length == 1)
                {
                    join = join + $" inner join  (select  DISTINCT {_InfoTable}_sub_column_set.detailId from {_InfoTable}_sub_column_set where {_InfoTable}_sub_column_set.columnId ={columnIds2}) as [{_InfoTable}_sub_column_set] on {_InfoTable}_sub_column_set.detailId={_InfoTable}.id ";
                }
                if (ArrTagId.Length > 1)
                {
                    join = join + $" inner join (select DISTINCT tableDataId from pa_tag_data where tagId in({tagIds})) as pa_tag_data on pa_tag_data.tableDataId={_InfoTable}.[id] ";
                }
                else if (ArrTagId.Length == 1)
                {
                    join = join + $" inner join (select DISTINCT tableDataId from pa_tag_data where tagId={tagIds}) as pa_tag_data on pa_tag_data.tableDataId={_InfoTable}.[id] ";
                }
                if (ArrSpecialId.Length > 1)
                {
                    join = join + $" inner join (select DISTINCT tableDataId from pa_special_data where specialId in({specialIds})) as [pa_special_data] on  pa_special_data.tableDataId={_InfoTable}.[id] ";
                }
                else if (ArrSpecialId.Length == 1)
                {
                    join = join + $" inner join (select DISTINCT tableDataId from pa_special_data where specialId={specialIds}) as [pa_special_data] on  pa_special_data.tableDataId={_InfoTable}.[id] ";
                }
            }


            // showNum is passed where the paged overload passes pageInfo.
            return QueryToDynamic.Query(_DbContext, _InfoTable, showFields, _sqlCondition, orderBy, showNum, join);
        }
        /// <summary>
        /// 获取列表条件
        /// </summary>
        private string GetColumnCondition(string columnIds, out int[] columnAndChildIdsArray)
        {
            // The out array starts empty, so callers get an empty array on the early return.
            columnAndChildIdsArray = new int[] { };
            string _sqlCondition = "";
            // The returned string is handled as either a single integer or a comma-separated list
            // of ids.
            string allChildId = CommonDataHelper.GetIdAndChildrenIds(columnIds, "pa_column");
            if (string.IsNullOrEmpty(allChildId))
            {
                return "";
            }
            // A single id is bound as @columnId, e.g. "5" on table news with IncludeSubColumnData
            // false gives " news.columnId=@columnId".
            if (allChildId.IsInt())
            {

                columnAndChildIdsArray = new int[] { int.Parse(allChildId) };
                // When IncludeSubColumnData is true, no column filter is returned, and the ids
                // reach the query only through the sub-column join built by the caller.
                if (!IncludeSubColumnData)
                {
                    _DbContext.AddDbParamter("columnId", columnAndChildIdsArray[0]);
                    _sqlCondition = " " + _InfoTable + ".columnId=@columnId";
                }
            }
            else
            {
                // Several ids are converted with Format<int> for the join. The in(...) filter uses
                // the string as returned, e.g. "5,8,12" gives " news.columnId in(5,8,12)".
                columnAndChildIdsArray = allChildId.Split(',').Select(it => it.Format<int>()).ToArray();

                if (!IncludeSubColumnData)
                {
                    _sqlCondition = " " + _InfoTable + ".columnId in(" + allChildId + ")";
                }
            }

            return _sqlCondition;
        }
        /// <summary>
        /// 格式化列名
        /// </summary>
        private string FormatFields(string showFields)
        {
            // Each comma-separated field is prefixed with the bracketed table name, e.g.
            // "id,title" on table news gives "[news].id,[news].title", and "*" gives "[news].*".
            string[] fields = showFields.Split(',');
            var newFields = new List<string>();
            foreach (var item in fields)
            {
                newFields.Add("[" + _InfoTable + "]." + item);
            }
            showFields = String.Join(",", newFields);
            return showFields;
        }
    }
}
