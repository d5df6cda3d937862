/*
 * Lets views run SQL and read or write rows through HtmlHelper extension methods, and look up
 * members, departments and member groups. Each database method gets a context from
 * DbHelper.DbContext(), binds parameters on it with SetDbParamter, and then makes one query or
 * write call on that same context. The parameters must be set before that call. Writes report
 * their outcome in a TipsInfo. Member lookups are cached under a per-user key, while department
 * and group lookups always go to their BLL classes.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// 数据库相关数据方法拓展(所有)
    /// </summary>
    public static class HtmlHelperCommonDataMethod
    {
        /// <summary>
        /// 执行Sql
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="sql"></param>
        /// <param name="sqlParameters">参数</param>
        /// <returns></returns>
        public static object SqlExecute(this HtmlHelper htmlHelper, string sql, object sqlParameters = null)
        {
            // Parameters are bound on this context before Execute runs, so SetDbParamter must come
            // first. The (dynamic) cast makes the runtime pick the SetDbParamter overload from the
            // argument's actual type, such as an anonymous object, instead of the static type
            // object.
            DataBaseContext dbContext = DbHelper.DbContext();
            dbContext.SetDbParamter((dynamic)sqlParameters);
            return dbContext.Execute(sql);
        }

        /// <summary>
        /// 返回SQL查询的第一行数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="sql"></param>
        /// <param name="sqlParameters"></param>
        /// <returns></returns>
        public static dynamic SqlQueryFirst(this HtmlHelper htmlHelper, string sql, object sqlParameters = null)
        {
            // A null or empty sql returns null without getting a context, so callers must handle
            // null rather than an empty row.
            if (string.IsNullOrEmpty(sql)) { return null; }
            DataBaseContext dbContext = DbHelper.DbContext();
            dbContext.SetDbParamter((dynamic)sqlParameters);
            return dbContext.SqlQueryFirst(sql);
        }

        /// <summary>
        /// Sql查询
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="sql"></param>
        /// <param name="sqlParameters">参数</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> SqlQuery(this HtmlHelper htmlHelper, string sql, object sqlParameters = null)
        {
            // As with SqlQueryFirst, a null or empty sql yields null, not an empty sequence;
            // anything that enumerates the result must check for this first.
            if (string.IsNullOrEmpty(sql)) { return null; }
            DataBaseContext dbContext = DbHelper.DbContext();
            dbContext.SetDbParamter((dynamic)sqlParameters);
            return dbContext.SqlQuery(sql);
        }

        /// <summary>
        /// 返回数量
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table"></param>
        /// <param name="sqlCondition">条件：不需要加where</param>
        /// <param name="sqlParameters">参数</param>
        /// <returns></returns>
        public static int GetCount(this HtmlHelper htmlHelper, string table, string sqlCondition, object sqlParameters = null)
        {
            // A missing table name gives 0 without touching the database.
            if (string.IsNullOrEmpty(table)) { return 0; }
            var dbContext = DbHelper.DbContext();
            dbContext.SetDbParamter((dynamic)sqlParameters);
            // The field list "count(*) as co" makes GetField read a single aliased count column.
            // The condition goes in without the WHERE keyword, for example "state=@s" with new { s
            // = 1 }. The result is cast to int.
            return (int)dbContext.GetField(table, "count(*) as co", sqlCondition);
        }

        /// <summary>
        /// 返回字段
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table">表</param>
        /// <param name="field">字段：逗号隔开</param>
        /// <param name="sqlCondition">条件：不需要加where</param>
        /// <param name="sqlParameters">参数</param>
        /// <returns></returns>
        public static dynamic GetField(this HtmlHelper htmlHelper, string table, string field, string sqlCondition, object sqlParameters = null)
        {
            // Both table and field must be non-empty; otherwise null is returned. sqlCondition
            // itself is not checked.
            if (string.IsNullOrEmpty(table) || string.IsNullOrEmpty(field)) { return null; }
            var dbContext = DbHelper.DbContext();
            dbContext.SetDbParamter((dynamic)sqlParameters);
            return dbContext.GetField(table, field, sqlCondition);
        }

        /// <summary>
        /// 根据Id查询一行数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table"></param>
        /// <param name="fields"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static dynamic GetData(this HtmlHelper htmlHelper, string table, string fields, int id)
        {
            // Only negative ids are rejected, so id 0 is still queried. The fields argument is
            // passed on unchecked.
            if (string.IsNullOrEmpty(table) || id < 0) { return null; }
            DataBaseContext dbContext = DbHelper.DbContext();
            // The name "id" binds the @id placeholder in the literal condition "id=@id" used
            // below. Both must change together.
            dbContext.SetDbParamter("id", id);
            return dbContext.QueryFirst(table, fields, "id=@id");
        }

        /// <summary>
        /// 查询一行数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table"></param>
        /// <param name="fields"></param>
        /// <param name="sqlCondition">条件：不需要加where</param>
        /// <param name="sqlParameters">参数</param>
        /// <param name="orderBy">排序:不需要加order by</param>
        /// <returns></returns>
        public static dynamic GetData(this HtmlHelper htmlHelper, string table, string fields, string sqlCondition, object sqlParameters = null, string orderBy = null)
        {
            // Only the table name is checked. Fields, condition and orderBy, which is given
            // without ORDER BY, reach QueryFirst as they are.
            if (string.IsNullOrEmpty(table)) { return null; }
            DataBaseContext dbContext = DbHelper.DbContext();
            dbContext.SetDbParamter((dynamic)sqlParameters);
            return dbContext.QueryFirst(table, fields, sqlCondition, orderBy);
        }

        /// <summary>
        /// 查询数据列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table"></param>
        /// <param name="fields"></param>
        /// <param name="showNumber"></param>
        /// <param name="sqlCondition">条件：不需要加where</param>
        /// <param name="sqlParamters">参数</param>
        /// <param name="orderBy">排序:不需要加order by</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> GetDataList(this HtmlHelper htmlHelper, string table, string fields, int showNumber, string sqlCondition = null, object sqlParamters = null, string orderBy = null)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            dbContext.SetDbParamter((dynamic)sqlParamters);
            // No argument is checked here, so a null table reaches Query. showNumber goes to the
            // int overload of Query, after orderBy.
            var dyArray = dbContext.Query(table, fields, sqlCondition, orderBy, showNumber);
            return dyArray;
        }

        /// <summary>
        /// 查询数据分页列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table"></param>
        /// <param name="fields"></param>
        /// <param name="pageInfo"></param>
        /// <param name="sqlCondition">条件：不需要加where</param>
        /// <param name="sqlParamters">参数</param>
        /// <param name="orderBy">排序:不需要加order by</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> GetDataList(this HtmlHelper htmlHelper, string table, string fields, PageInfo pageInfo, string sqlCondition = null, object sqlParamters = null, string orderBy = null)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            dbContext.SetDbParamter((dynamic)sqlParamters);
            // This differs from the showNumber overload only in passing pageInfo, which selects
            // Query's PageInfo overload.
            var dyArray = dbContext.Query(table, fields, sqlCondition, orderBy, pageInfo);
            return dyArray;
        }

        /// <summary>
        /// 获取缓存查询
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static IEnumerable<dynamic> CacheQuery(this HtmlHelper htmlHelper, string table, Func<dynamic, bool> condition = null)
        {
            var dbContext = DbHelper.DbContext();
            // No parameters are bound here. Filtering is done by the condition delegate over the
            // dynamic rows, and a null delegate is passed on unchanged.
            return dbContext.CacheQuery(table, condition);
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table"></param>
        /// <param name="dbKeyValueList"></param>
        /// <returns></returns>
        public static TipsInfo DataAdd(this HtmlHelper htmlHelper, string table, DbKeyValueList dbKeyValueList)
        {
            TipsInfo tipsInfo = new TipsInfo();
            // An empty list sets State to 0 and an error message without getting a context.
            if (dbKeyValueList.Count > 0)
            {
                var dbContext = DbHelper.DbContext();
                // The id returned by Insert is stored in Data. State and Msg keep whatever
                // defaults TipsInfo gives them.
                var newId = dbContext.Insert(table, dbKeyValueList, true);
                tipsInfo.Data = newId;
            }
            else
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "dbKeyValueList参数为空";
            }
            return tipsInfo;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table"></param>
        /// <param name="dbKeyValueList"></param>
        /// <param name="condition">条件：不需要加where</param>
        /// <param name="dbParams">参数</param>
        /// <returns></returns>
        public static TipsInfo DataUpdate(this HtmlHelper htmlHelper, string table, DbKeyValueList dbKeyValueList, string condition, object dbParams)
        {
            TipsInfo tipsInfo = new TipsInfo();
            if (dbKeyValueList.Count > 0)
            {
                var dbContext = DbHelper.DbContext();
                // Unlike the methods above, dbParams is passed without a dynamic cast, so the
                // SetDbParamter overload is chosen at compile time for object.
                dbContext.SetDbParamter(dbParams);
                // The result of Update is not read, so the returned TipsInfo carries only its
                // defaults when the list is non-empty.
                dbContext.Update(table, dbKeyValueList, condition);
            }
            else
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "dbKeyValueList参数为空";
            }
            return tipsInfo;
        }

    }

    /// <summary>
    /// 用户文章数据方法拓展
    /// </summary>
    public static class HtmlHelperUserDataMethod
    {
        /// <summary>
        /// 获取用户
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        public static dynamic GetUser(this HtmlHelper htmlHelper, int uid)
        {
            // The key embeds the uid; for example, uid 42 gives "pa_member:42".
            var cacheKey = $"pa_member:{uid}";
            // Once the key exists, this method returns the cached value and never reloads it from
            // the database.
            if (CacheHelper.Contains(cacheKey))
            {
                return CacheHelper.Get<dynamic>(cacheKey);
            }
            else
            {
                var memberbll = new MemberBLL(DbHelper.DbContext());
                // "*" asks MemberBLL for all columns. Whatever GetData returns is added to the
                // cache under the key above.
                dynamic data = memberbll.GetData(uid, "*");
                CacheHelper.Add(cacheKey, data);
                return data;
            }
        }

        /// <summary>
        /// 获取部门
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="departmentId"></param>
        /// <returns></returns>
        public static dynamic GetDepartment(this HtmlHelper htmlHelper, int departmentId)
        {
            // Unlike GetUser, there is no caching here, so every call goes through DepartmentBLL
            // with a fresh DbHelper.DbContext() call.
            var bll = new DepartmentBLL(DbHelper.DbContext());
            dynamic data = bll.GetData(departmentId);
            return data;
        }

        /// <summary>
        /// 获取用户组
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="memberGroupId"></param>
        /// <returns></returns>
        public static dynamic GetMemberGroup(this HtmlHelper htmlHelper, int memberGroupId)
        {
            // Like GetDepartment, this method is uncached; each call creates a MemberGroupBLL and
            // queries by memberGroupId.
            var bll = new MemberGroupBLL(DbHelper.DbContext());
            dynamic data = bll.GetData(memberGroupId);
            return data;
        }

    }

}
