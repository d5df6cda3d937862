/*
 * Runs list and detail queries against one content table. Every query method first checks that a
 * table name was given, then applies the shared SqlParameters to the instance's single database
 * context. GetColumnCondition turns a column id string into a WHERE fragment plus the array of
 * matched ids. The two GetList variants then optionally build inner joins that restrict rows by
 * sub-column membership, tag ids and special ids, and pass everything to QueryToDynamic, one paged
 * by PageInfo and one capped by a row count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Common
{
    /// <summary>
    /// 数据查询操作
    /// </summary>
    public class InfoData
    {
        /// <summary>
        /// 标签动态sql中的参数
        /// </summary>
        public dynamic SqlParameters { get; set; }

        /// <summary>
        /// Created once in the constructor and reused by every query method on this instance, so
        /// parameters added by one call are added to the same context object the next call uses.
        /// </summary>
        private DataBaseContext _DbContext;

        /// <summary>
        /// Spliced directly into conditions, join text and field prefixes; when it is null every
        /// query method returns an empty list without querying.
        /// </summary>
        private string _InfoTable;

        /// <summary>
        /// 是否按副栏目设置查询数据，而不按数据的栏目ID字段筛选
        /// </summary>
        public bool IncludeSubColumnData { get; set; }
        /// <summary>
        /// 按标签筛选
        /// </summary>
        public int[] ArrTagId { get; set; } = new int[0];
        /// <summary>
        /// 按专题筛选
        /// </summary>
        public int[] ArrSpecialId { get; set; } = new int[0];

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="infoTable"></param>
        public InfoData(string infoTable)
        {
            // Each InfoData gets its own context from DbHelper; the table name is only stored,
            // with no check against the database.
            _DbContext = DbHelper.DbContext();
            _InfoTable = infoTable;
        }

        /// <summary>
        /// 获取详情
        /// </summary>
        /// <param name="id"></param>
        /// <param name="showFields"></param>
        /// <param name="sqlCondition"></param>
        /// <param name="dbKeyValueList"></param>
        /// <returns></returns>
        public dynamic GetData(int id, string showFields = "*", string sqlCondition = null, DbKeyValueList dbKeyValueList = null)
        {
            // Even though GetData normally yields a single row, a null table gives an empty list
            // here rather than null.
            if (_InfoTable == null)
            {
                return new List<dynamic>();
            }
            // SqlParameters are applied before the id and custom parameters are added, so the
            // later additions go onto the same context after them.
            _DbContext.SetDbParamter(SqlParameters);
            _DbContext.AddDbParamter("id", id);
            // The id filter is always present, so sqlCondition can only narrow the result, never
            // widen it past this one row.
            string condition = "id=@id";
            //开启查询条件
            if (!string.IsNullOrEmpty(sqlCondition))
            {
                // Extra parameters are added only when sqlCondition is non-empty; a parameter list
                // passed without a condition is ignored.
                if (dbKeyValueList != null)
                {
                    foreach (var item in dbKeyValueList)
                    {
                        _DbContext.AddDbParamter(item.Key, item.Value, item.Size);
                    }
                }

                // For example sqlCondition "state=1" gives "id=@id and state=1".
                condition = condition + " and " + sqlCondition;
            }

            return QueryToDynamic.QueryFirst(_DbContext, _InfoTable, showFields, condition);
        }
       
        /// <summary>
        /// 根据栏目ID查询列表分页
        /// </summary>
        /// <param name="pageInfo">分页信息（必填，如果调用的地方是非插件的CMS根目录文件对象，可以传递：AppCMS.GetCurrentCmsPage()，如果是在插件里调用，请传递插件所属的页面对象）</param>
        /// <param name="columnId">栏目ID</param>
        /// <param name="showFields">要返回的字段名用逗号分隔，如果要返回所有请传递*号</param>
        /// <param name="sqlCondition">查询的SQL筛选条件,用于过滤查询数据</param>
        /// <param name="dbKeyValueList">附属于过滤查询@开头的值</param>
        /// <param name="orderBy">排序方式,order by{0}{1}</param>
        /// <returns></returns>
        public IEnumerable<dynamic> GetList(PageInfo pageInfo, int columnId, string showFields = "*", string sqlCondition = null, DbKeyValueList dbKeyValueList=null, string orderBy=null)
        {
            // Converts the single id to text and delegates, so one column id and a comma list go
            // through the same path.
            return GetList(pageInfo, columnId.ToString(), showFields, sqlCondition, dbKeyValueList, orderBy);
        }

        /// <summary>
        /// 根据栏目ID查询列表分页
        /// </summary>
        /// <param name="pageInfo">分页信息（必填，如果调用的地方是非插件的CMS根目录文件对象，可以传递：AppCMS.GetCurrentCmsPage()，如果是在插件里调用，请传递插件所属的页面对象）</param>
        /// <param name="columnIds">栏目ID，也可以用逗号分割同时获取多个栏目的数据</param>
        /// <param name="showFields">要返回的字段名用逗号分隔，如果要返回所有请传递*号</param>
        /// <param name="sqlCondition">查询的SQL筛选条件,用于过滤查询数据</param>
        /// <param name="dbKeyValueList">附属于过滤查询@开头的值</param>
        /// <param name="orderBy">排序方式,order by{0}{1}</param>
        /// <returns></returns>
        public IEnumerable<dynamic> GetList(PageInfo pageInfo,string columnIds, string showFields = "*", string sqlCondition = null, DbKeyValueList dbKeyValueList = null, string orderBy = null)
        {
            if (_InfoTable == null)
            {
                return new List<dynamic>();
            }
            _DbContext.SetDbParamter(SqlParameters);

            // Besides the WHERE fragment, this yields the column ids plus their child ids, used
            // below for the sub-column join.
            string condition = GetColumnCondition(columnIds, out int[] columnAndChildIdsArray);
            //开启查询条件
            if (!string.IsNullOrEmpty(sqlCondition))
            {
                if (dbKeyValueList != null)
                {
                    foreach (var item in dbKeyValueList)
                    {
                        _DbContext.AddDbParamter(item.Key, item.Value, item.Size);
                    }
                }
                // The column fragment is empty when no ids were found or when IncludeSubColumnData
                // is set, so sqlCondition then stands alone without a leading "and".
                if (string.IsNullOrEmpty(condition))
                {
                    condition = sqlCondition;
                }
                else
                {
                    condition = condition + " and " + sqlCondition;
                }
            }
            string joinSql = "";
            //按标签查询
            if (ArrTagId.Length > 0 || ArrSpecialId.Length>0 || IncludeSubColumnData)
            {
                // The paged overload clears this flag on the context before building joins; the
                // count-limited overload does not touch it.
                _DbContext.ExecutedInitDbParamter = false;
                // Needed because the joined subqueries also expose columns; for table pa_info,
                // "id,title" becomes "[pa_info].id,[pa_info].title".
                showFields = FormatFields(showFields);
                string tagIdStr = String.Join(",", ArrTagId);
                string specialStr = String.Join(",", ArrSpecialId);
                string columStr = String.Join(",", columnAndChildIdsArray);
                // Within this block the sub-column join is added whenever column ids exist, even
                // if only tags or specials triggered the block.
                if (columnAndChildIdsArray.Length > 1)
                {
                   // DISTINCT ensures a detail listed under several of these columns joins once,
                   // so rows are not duplicated.
                   joinSql += " inner join  (select  DISTINCT " + _InfoTable + "_sub_column_set.detailId from "+ _InfoTable + "_sub_column_set where " + _InfoTable + "_sub_column_set.columnId in("+ columStr + ")) as ["+ _InfoTable + "_sub_column_set] on "+ _InfoTable + "_sub_column_set.detailId="+_InfoTable+".id ";
                }
                else if (columnAndChildIdsArray.Length == 1)
                {
                    // A single id uses equality instead of in(...); the resulting row set is the
                    // same as a one-item list.
                    joinSql += " inner join  (select  DISTINCT " + _InfoTable + "_sub_column_set.detailId from " + _InfoTable + "_sub_column_set where " + _InfoTable + "_sub_column_set.columnId =" + columStr + ") as [" + _InfoTable + "_sub_column_set] on " + _InfoTable + "_sub_column_set.detailId=" + _InfoTable + ".id ";
                }
                if (ArrTagId.Length > 1)
                {
                    // Keeps rows carrying any of the listed tags, not all of them; DISTINCT stops
                    // a row with two matching tags from appearing twice.
                    joinSql += " inner join (select DISTINCT tableDataId from pa_tag_data where tagId in("+ tagIdStr + ")) as pa_tag_data on pa_tag_data.tableDataId="+ _InfoTable + ".[id] ";
                }
                else if(ArrTagId.Length == 1)
                {
					joinSql += " inner join (select DISTINCT tableDataId from pa_tag_data where tagId=" + tagIdStr + ") as pa_tag_data on pa_tag_data.tableDataId=" + _InfoTable + ".[id] ";
				}
                // Special filtering mirrors the tag join: any listed special id qualifies a row.
                if (ArrSpecialId.Length > 1)
                {
                    joinSql += " inner join (select DISTINCT tableDataId from pa_special_data where specialId in("+ specialStr + ")) as [pa_special_data] on "+ " pa_special_data.tableDataId="+ _InfoTable + ".[id] ";
                }
                else if (ArrSpecialId.Length == 1)
                {
					joinSql += " inner join (select DISTINCT tableDataId from pa_special_data where specialId=" + specialStr + ") as [pa_special_data] on  pa_special_data.tableDataId=" + _InfoTable + ".[id] ";
				}
			}
            // Joins are appended after the main table, and the paging in pageInfo applies to the
            // joined result.
            return QueryToDynamic.Query(_DbContext, _InfoTable, showFields, condition, orderBy, pageInfo,joinSql);

        }

        /// <summary>
        /// 根据栏目ID查询列表条数
        /// </summary>
        /// <param name="showNum">要显示的条数</param>
        /// <param name="columnId">栏目ID</param>
        /// <param name="showFields">要返回的字段名用逗号分隔，如果要返回所有请传递*号</param>
        /// <param name="sqlCondition">查询的SQL筛选条件,用于过滤查询数据</param>
        /// <param name="dbKeyParams">附属于过滤查询@开头的值</param>
        /// <param name="orderBy">排序方式,order by{0}{1}</param>
        /// <returns></returns>
        public IEnumerable<dynamic> GetList(int showNum, int columnId, string showFields = "*", string sqlCondition = null, DbKeyValueList dbKeyParams = null, string orderBy = null)
        {
            // Same delegation as the paged int overload, converting the id to text.
            return GetList(showNum, columnId.ToString(), showFields, sqlCondition, dbKeyParams, orderBy);
        }

        /// <summary>
        /// 根据栏目ID查询列表条数
        /// </summary>
        /// <param name="showNum">要显示的条数</param>
        /// <param name="columnIds">栏目ID，也可以用逗号分割同时获取多个栏目的数据</param>
        /// <param name="showFields">要返回的字段名用逗号分隔，如果要返回所有请传递*号</param>
        /// <param name="sqlCondition">查询的SQL筛选条件,用于过滤查询数据</param>
        /// <param name="dbKeyParams">附属于过滤查询@开头的值</param>
        /// <param name="orderBy">排序方式,order by{0}{1}</param>
        /// <returns></returns>
        public IEnumerable<dynamic> GetList(int showNum, string columnIds, string showFields = "*", string sqlCondition = null, DbKeyValueList dbKeyParams = null, string orderBy = null)
        {
            // Same null-table guard as the other queries.
            if (_InfoTable == null)
            {
                return new List<dynamic>();
            }
            _DbContext.SetDbParamter(SqlParameters);

            string condition = GetColumnCondition(columnIds, out  int[] columnAndChildIdsArray);
            //开启查询条件
            if (!string.IsNullOrEmpty(sqlCondition))
            {
                if (dbKeyParams != null)
                {
                    foreach (var item in dbKeyParams)
                    {
                        _DbContext.AddDbParamter(item.Key, item.Value, item.Size);
                    }
                }

                if (string.IsNullOrEmpty(condition))
                {
                    condition = sqlCondition;
                }
                else
                {
                    condition = condition + " and " + sqlCondition;
                }
            }
            string joinSql = "";
            //按标签查询
            if (ArrTagId.Length > 0 || ArrSpecialId.Length > 0 || IncludeSubColumnData)
            {
                // Unlike the paged version, showFields is not prefixed here, so bare names such as
                // id reach the query unqualified alongside the joins.
                string tagIdStr = String.Join(",", ArrTagId);
                string specialStr = String.Join(",", ArrSpecialId);
                string columStr = String.Join(",", columnAndChildIdsArray);
                if (columnAndChildIdsArray.Length > 1)
                {
					joinSql += " inner join  (select  DISTINCT " + _InfoTable + "_sub_column_set.detailId from " + _InfoTable + "_sub_column_set where " + _InfoTable + "_sub_column_set.columnId in(" + columStr + ")) as [" + _InfoTable + "_sub_column_set] on " + _InfoTable + "_sub_column_set.detailId=" + _InfoTable + ".id ";
				}
				else if (columnAndChildIdsArray.Length == 1)
				{
					joinSql += " inner join  (select  DISTINCT " + _InfoTable + "_sub_column_set.detailId from " + _InfoTable + "_sub_column_set where " + _InfoTable + "_sub_column_set.columnId =" + columStr + ") as [" + _InfoTable + "_sub_column_set] on " + _InfoTable + "_sub_column_set.detailId=" + _InfoTable + ".id ";
				}

				if (ArrTagId.Length > 1)
                {
                    joinSql += " inner join (select DISTINCT tableDataId from pa_tag_data where tagId in(" + tagIdStr + ")) as pa_tag_data on pa_tag_data.tableDataId=" + _InfoTable + ".[id] ";
                }
                else if (ArrTagId.Length == 1)
                {
					joinSql += " inner join (select DISTINCT tableDataId from pa_tag_data where tagId=" + tagIdStr + ") as pa_tag_data on pa_tag_data.tableDataId=" + _InfoTable + ".[id] ";
				}
                if (ArrSpecialId.Length > 1)
                {
                    joinSql += " inner join (select DISTINCT tableDataId from pa_special_data where specialId in(" + specialStr + ")) as [pa_special_data] on " + " pa_special_data.tableDataId=" + _InfoTable + ".[id] ";
                }
                else if (ArrSpecialId.Length == 1)
                {
					joinSql += " inner join (select DISTINCT tableDataId from pa_special_data where specialId=" + specialStr + ") as [pa_special_data] on  pa_special_data.tableDataId=" + _InfoTable + ".[id] ";
				}
			}
            // showNum limits the row count instead of a PageInfo page.
            return QueryToDynamic.Query(_DbContext, _InfoTable, showFields, condition, orderBy, showNum, joinSql);
        }

        /// <summary>
        /// 根据栏目ID获取SQL筛选条件
        /// </summary>
        /// <param name="columnIds"></param>
        /// <param name="columnAndChildIdsArray"></param>
        /// <returns></returns>
        private string GetColumnCondition(string columnIds,out int[] columnAndChildIdsArray)
        {
            // Initialised first so callers can read Length even after the early return.
            columnAndChildIdsArray =new int[0];
            string condition = "";
            // The result is treated below as either one integer or a comma-separated id list.
            string columnAndChildIds = CommonDataHelper.GetIdAndChildrenIds(columnIds, "pa_column");
            if (string.IsNullOrEmpty(columnAndChildIds))
            {
                // No ids means no column filter and an empty array, which also skips the
                // sub-column join.
                return "";
            }
            if (StringHelper.IsInt(columnAndChildIds))
            {
                // For example "5" gives the array [5] and, unless IncludeSubColumnData is set, "
                // pa_info.columnId=@columnId" with a bound parameter.
                columnAndChildIdsArray = new int[1] { int.Parse(columnAndChildIds) };
                // With IncludeSubColumnData set the condition stays empty; filtering by column
                // then comes only from the sub-column join.
                if (!IncludeSubColumnData)
                {
					_DbContext.AddDbParamter("columnId", columnAndChildIdsArray[0]);
					//条件
					condition = " " + _InfoTable + ".columnId=@columnId";
				}
				
            }
            else
            {
                // For "3,7,9" this yields [3,7,9]; the in(...) condition below reuses the original
                // string rather than the parsed array.
                columnAndChildIdsArray = columnAndChildIds.Split(',').Select(it => StringHelper.Format<int>(it)).ToArray();
                if (!IncludeSubColumnData)
                {
					//条件
					condition = " " + _InfoTable + ".columnId in(" + columnAndChildIds + ")";
				}
            }
            // Empty when IncludeSubColumnData is set, even though the id array is filled.
            return condition;
        }

        /// <summary>
        /// 查询语句两张表都有id，字段名前加上数据表名
        /// </summary>
        /// <param name="showFields"></param>
        /// <returns></returns>
        private string FormatFields(string showFields)
        {
           // Splits on commas without trimming, so "id, title" becomes "[t].id,[t]. title" with
           // the space kept.
           string[] fields= showFields.Split(',');
            List<string> arrlist = new List<string>();
            foreach (var item in fields)
            {
                // "*" becomes "[table].*", limiting the wildcard to the main table's columns.
                arrlist.Add("[" + _InfoTable + "]." + item + "");
            }
            return string.Join(",", arrlist);
        }
    }
}
