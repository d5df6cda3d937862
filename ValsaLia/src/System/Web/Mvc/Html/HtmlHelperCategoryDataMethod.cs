/*
 * Razor view helpers that read rows from category tables. The list helper turns its parameter
 * object into a key dictionary, checks the table name with CategoryTableBLL, then chains in-memory
 * LINQ filters over the rows returned by QueryToDynamic.CacheQuery. The detail helper checks the
 * table the same way and fetches one row by id, selecting only the detail columns that FieldHelper
 * reports for that table. Each call gets its context from DbHelper.DbContext().
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// 系统封装的方法
    /// </summary>
    public static class HtmlHelperCategoryDataMethod
    {
        /// <summary>
        /// 单列表查询
        /// </summary>
        /// <param name="objParams">查询参数</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> CategoryDataList(this HtmlHelper htmlHelper, dynamic objParams, Func<dynamic, bool> func = null)
        {
            // Round-tripping objParams through JSON turns an anonymous object such as new { Table
            // = "x", ParentId = 3 } into a dictionary keyed by property name.
            string paramsJson = JsonHelper.JsonParse(objParams);
            var ht = JsonHelper.DeserializeObject<IDictionary<string, object>>(paramsJson);
            string tableName = null;
            if (ht.ContainsKey("Table") && ht["Table"] != null)
            {
                tableName = ht["Table"].ToString();
            }
            // A missing or blank Table yields an empty list rather than null, so views can
            // enumerate the result directly.
            if (!StringHelper.IsStr(tableName))
            {
                return new List<dynamic>();
            }
            var dbContext = ValsaLia.Common.DbHelper.DbContext();
            var categoryTableBLL = new CategoryTableBLL(dbContext);
            // Names that CategoryTableBLL does not report as existing return an empty list before
            // any row query runs.
            if (!categoryTableBLL.IsExists(tableName))
            {
                return new List<dynamic>();
            }

            IEnumerable<dynamic> dataList = QueryToDynamic.CacheQuery(dbContext, tableName, null);
            // The caller's predicate is applied first, ahead of every key-based filter.
            if (func != null)
            {
                dataList = dataList.Where(func);
            }

            if (ht.ContainsKey("OrderBy") && ht["OrderBy"] != null)
            {
                // The OrderBy value itself is ignored. Any non-null value sorts ascending by
                // Xuhao, and the later Where filters keep that order.
                dataList = dataList.OrderBy(c => c.Xuhao);
            }
            // A value that fails the integer check is skipped rather than matching nothing. For
            // example, ParentId "abc" leaves the list unfiltered by parent.
            if (ht.ContainsKey("ParentId") && ht["ParentId"] != null && StringHelper.IsInt(ht["ParentId"].ToString()))
            {
                int parentId = int.Parse(ht["ParentId"].ToString());
                dataList = dataList.Where(c => c.ParentId == parentId);
            }
            if (ht.ContainsKey("Level") && ht["Level"] != null && StringHelper.IsByte(ht["Level"].ToString()))
            {
                int level = byte.Parse(ht["Level"].ToString());
                dataList = dataList.Where(c => c.Level == level);
            }
            if (ht.ContainsKey("IsFinal") && ht["IsFinal"] != null && StringHelper.IsByte(ht["IsFinal"].ToString()))
            {
                int isFinal = byte.Parse(ht["IsFinal"].ToString());
                dataList = dataList.Where(c => c.IsFinal == isFinal);
            }

            // A present but non-byte State, such as "x", applies no state filter and returns every
            // state. Only an absent or null State restricts rows to State == 1.
            if (ht.ContainsKey("State") && ht["State"] != null)
            {
                if (StringHelper.IsByte(ht["State"].ToString()))
                {
                    byte state = byte.Parse(ht["State"].ToString());
                    dataList = dataList.Where(c => c.State == state);
                }
            }
            else
            {
                dataList = dataList.Where(c => c.State == 1);
            }


            // The filters are deferred, so they run when the view enumerates the result.
            return dataList;
        }

        /// <summary>
        /// 单页详情
        /// </summary>
        /// <param name="categoryTable"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static dynamic CategoryData(this HtmlHelper htmlHelper, string categoryTable, int id)
        {
            // A null or empty table name, or an id of zero or less, returns null without touching
            // the database.
            if (string.IsNullOrEmpty(categoryTable) || id <= 0)
            {
                return null;
            }
            var dbContext = ValsaLia.Common.DbHelper.DbContext();
            var categoryTableBLL = new CategoryTableBLL(dbContext);
            if (!categoryTableBLL.IsExists(categoryTable))
            {
                return null;
            }
            // The id is bound as @id, which the "id=@id" condition in QueryFirst refers to.
            dbContext.SetDbParamter("id", id);
            var fieldStr = GetDetailItemFields(categoryTable, dbContext);

            return QueryToDynamic.QueryFirst(dbContext, categoryTable, fieldStr, "id=@id");
        }

        /// <summary>
        /// 获取列表显示字段
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private static string GetListItemFields(string tableName, DataBaseContext dbContext)
        {
            var fields = new FieldBLL(dbContext).GetList();
            return FieldHelper.GetListItemFields(fields, TableTypeEnum.Category, tableName);
        }
        /// <summary>
        /// 获取详情显示字段
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private static string GetDetailItemFields(string tableName, DataBaseContext dbContext)
        {
            // The full field list is filtered by FieldHelper to this category table's detail
            // columns, which CategoryData uses as its select list.
            var fields = new FieldBLL(dbContext).GetList();
            return FieldHelper.GetDetailItemFields(fields, TableTypeEnum.Category, tableName);
        }
    }
}
