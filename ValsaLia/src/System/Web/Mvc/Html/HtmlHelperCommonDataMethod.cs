/*
 * Lets Razor views read and write the database through HtmlHelper extension methods. Each method
 * gets a DataBaseContext from DbHelper.DbContext(), attaches parameters to that same context with
 * SetDbParamter, and only then runs one query or write. The parameters must be set first so that
 * the SQL text or condition can refer to them by name. Most read methods check their table or SQL
 * argument first and return null, or 0 for counts, without touching the database. Inserts and
 * updates report back through a TipsInfo.
 */
using System.Collections.Generic;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace System.Web.Mvc.Html
{
    public static class HtmlHelperCommonDataMethod
    {

        /// <summary>
        /// No check on sql here: the text goes straight to Execute, and whatever Execute returns is
        /// passed back as object.
        /// </summary>
        public static object SqlExecute(this HtmlHelper htmlHelper, string sql, dynamic sqlParameters = null)
        {
            DataBaseContext dataBaseContext = DbHelper.DbContext();
            dataBaseContext.SetDbParamter(sqlParameters);
            return dataBaseContext.Execute(sql);
        }

        /// <summary>
        /// A null or empty sql returns null before any context is created.
        /// </summary>
        public static object SqlQueryFirst(this HtmlHelper htmlHelper, string sql, dynamic sqlParameters = null)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return null;
            }
            DataBaseContext dataBaseContext = DbHelper.DbContext();
            dataBaseContext.SetDbParamter(sqlParameters);
            return dataBaseContext.SqlQueryFirst(sql);
        }

        /// <summary>
        /// An empty query gives null rather than an empty sequence, so a view that enumerates the
        /// result must check for null.
        /// </summary>
        public static IEnumerable<dynamic> SqlQuery(this HtmlHelper htmlHelper, string sql, dynamic sqlParameters = null)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return null;
            }

            DataBaseContext dataBaseContext = DbHelper.DbContext();
            dataBaseContext.SetDbParamter(sqlParameters);
            return dataBaseContext.SqlQuery(sql);
        }

        /// <summary>
        /// 取出数量
        /// </summary>
        /// <param name="table">表名称</param>
        /// <param name="sqlCondition">条件</param>
        public static int GetCount(this HtmlHelper htmlHelper, string table, string sqlCondition, dynamic sqlParameters = null)
        {
            // A missing table name counts as zero rows, and no query is run.
            if (string.IsNullOrEmpty(table))
            {
                return 0;
            }
            DataBaseContext dataBaseContext = DbHelper.DbContext();
            dataBaseContext.SetDbParamter(sqlParameters);
            // The field expression "count(*) as co" makes GetField return the single count value.
            // The (int) unboxing needs GetField to return a boxed int; a long or a null throws.
            return (int)dataBaseContext.GetField(table, "count(*) as co", sqlCondition);
        }

        /// <summary>
        /// 取出某个字段
        /// </summary>
        /// <param name="sqlCondition">条件</param>
        public static object GetField(this HtmlHelper htmlHelper, string table, string field, string sqlCondition, dynamic sqlParameters = null)
        {
            // Both a table and a field name are required; if either is missing the result is null.
            if (string.IsNullOrEmpty(table) || string.IsNullOrEmpty(field))
            {
                return null;
            }
            DataBaseContext dataBaseContext = DbHelper.DbContext();
            dataBaseContext.SetDbParamter(sqlParameters);
            return dataBaseContext.GetField(table, field, sqlCondition);
        }

        /// <summary>
        /// 取出一条数据
        /// </summary>
        public static dynamic GetData(this HtmlHelper htmlHelper, string table, string fields, int id)
        {
            // Only negative ids are rejected: -1 returns null, but 0 still queries for id=0.
            if (string.IsNullOrEmpty(table) || id < 0)
            {
                return null;
            }
            DataBaseContext dataBaseContext = DbHelper.DbContext();
            // The id is bound under the name "id", which the fixed condition "id=@id" refers to.
            // This overload takes no caller parameters.
            dataBaseContext.SetDbParamter("id", id);
            return dataBaseContext.QueryFirst(table, fields, "id=@id");
        }


        /// <summary>
        /// 取出一条数据
        /// </summary>
        public static dynamic GetData(this HtmlHelper htmlHelper, string table, string fields, string sqlCondition, dynamic sqlParameters = null, string orderBy = null)
        {
            // Unlike the id overload, the caller supplies both the condition and its parameters;
            // fields and orderBy are passed on unchecked.
            if (string.IsNullOrEmpty(table))
            {
                return null;
            }
            DataBaseContext dataBaseContext = DbHelper.DbContext();
            dataBaseContext.SetDbParamter(sqlParameters);
            return dataBaseContext.QueryFirst(table, fields, sqlCondition, orderBy);
        }

        /// <summary>
        /// 取出数据（限制条数，分页不需要使用此方法）
        /// </summary>
        /// <param name="table">表名称</param>
        /// <param name="fields">查询字段</param>
        /// <param name="showNumber">显示条数</param>
        /// <param name="sqlCondition">条件</param>
        /// <param name="sqlParamters">参数</param>
        /// <param name="orderBy">排序</param>
        public static IEnumerable<dynamic> GetDataList(this HtmlHelper htmlHelper, string table, string fields, int showNumber, string sqlCondition = null, dynamic sqlParamters = null, string orderBy = null)
        {
            // showNumber goes to Query as the row limit. This overload has no argument guards, so
            // table and fields reach Query as given.
            DataBaseContext dataBaseContext = DbHelper.DbContext();
            dataBaseContext.SetDbParamter(sqlParamters);
            return dataBaseContext.Query(table, fields, sqlCondition, orderBy, showNumber);
        }

        /// <summary>
        /// 分页 取出数据 （需传递PageInfo对象）
        /// </summary>
        public static IEnumerable<dynamic> GetDataList(this HtmlHelper htmlHelper, string table, string fields, PageInfo pageInfo, string sqlCondition = null, dynamic sqlParamters = null, string orderBy = null)
        {
            // The same query shape as the limited overload, but pageInfo is passed to Query in
            // place of a row count.
            DataBaseContext dataBaseContext = DbHelper.DbContext();
            dataBaseContext.SetDbParamter(sqlParamters);
            return dataBaseContext.Query(table, fields, sqlCondition, orderBy, pageInfo);
        }


        /// <summary>
        /// 缓存查询数据
        /// </summary>
        public static IEnumerable<dynamic> CacheQuery(this HtmlHelper htmlHelper, string table, Func<dynamic, bool> condition = null)
        {   
            // No SQL parameters are set; rows are selected only by the optional predicate, which
            // takes one dynamic value and is passed with the table to CacheQuery.
            DataBaseContext dataBaseContext = DbHelper.DbContext();
            return dataBaseContext.CacheQuery(table, condition);
        }


        public static TipsInfo DataAdd(this HtmlHelper htmlHelper, string table, DbKeyValueList dbKeyValueList)
        {
            TipsInfo tipsInfo = new TipsInfo();
            // dbKeyValueList must not be null, because Count is read without a check. An empty
            // list skips the insert and sets State to 0 with a message.
            if (dbKeyValueList.Count > 0)
            {
                DataBaseContext dataBaseContext = DbHelper.DbContext();
                var result = dataBaseContext.Insert(table, dbKeyValueList);
                // Insert's return value is passed back in Data; State keeps the default TipsInfo
                // value on this path.
                tipsInfo.Data = result;
            }
            else
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "dbKeyValueList参数为空";
            }
            return tipsInfo;
        }


        public static TipsInfo DataUpdate(this HtmlHelper htmlHelper, string table, DbKeyValueList dbKeyValueList, string condition, object dbParams)
        {
            TipsInfo tipsInfo = new TipsInfo();
            if (dbKeyValueList.Count > 0)
            {
                DataBaseContext dataBaseContext = DbHelper.DbContext();
                // dbParams is attached before Update so that condition can refer to its values by
                // name.
                dataBaseContext.SetDbParamter(dbParams);
                // Update's return value is not kept, so a successful call returns the TipsInfo
                // unchanged from construction.
                dataBaseContext.Update(table, dbKeyValueList, condition);
            }
            else
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "dbKeyValueList参数为空";
            }
            return tipsInfo;
        }
    }

}
