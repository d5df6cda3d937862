using System;
using System.Collections.Generic;
using System.Linq;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 查询为动态对象（ExpandoObject，字段名首字母大写）
    /// </summary>
    public static class QueryToDynamic
    {
        public static dynamic SqlQueryFirst(this DataBaseContext dbContext, string sql)
        {
            return DBConvertHelper.ConvertToDynamic(DbDataBasicMethod.GetReader(dbContext, sql));
        }

        public static IEnumerable<dynamic> SqlQuery(this DataBaseContext dbContext, string sql)
        {
            return DBConvertHelper.ConvertToList(DbDataBasicMethod.GetReader(dbContext, sql));
        }

        public static dynamic QueryFirst(this DataBaseContext dbContext, string table, string fields, string sqlCondition = null, string sqlOrderBy = null)
        {
            return SqlQueryFirst(dbContext, BuildSqlHelper.CreateSelectSql(table, fields, sqlCondition, sqlOrderBy, 1));
        }

        /// <summary>
        /// 查询；pageNumbers 为取前几条，0 为全部；join 放在 from [表] 之后
        /// </summary>
        public static IEnumerable<dynamic> Query(this DataBaseContext dbContext, string table, string fields, string sqlCondition = null, string sqlOrderBy = null, int pageNumbers = 0, string join = null)
        {
            return SqlQuery(dbContext, BuildSqlHelper.CreateSelectSql(table, fields, sqlCondition, sqlOrderBy, pageNumbers, join));
        }

        /// <summary>
        /// 分页查询：先统计总数（设置 page 的记录数、页数），再取当前页
        /// </summary>
        public static IEnumerable<dynamic> Query(this DataBaseContext dbContext, string table, string fields, string sqlCondition, string sqlOrderBy, PageInfo page, string join = null)
        {
            var executedInit = dbContext.ExecutedInitDbParamter;
            dbContext.ExecutedInitDbParamter = false;
            try
            {
                var countSql = BuildSqlHelper.CreateSelectSql(table, "count(*) as co", sqlCondition, null, (int?)null, join);
                var rows = Convert.ToInt32(DbDataBasicMethod.GetField(dbContext, countSql) ?? 0);
                var pageCount = rows % page.PageSize == 0 ? rows / page.PageSize : rows / page.PageSize + 1;
                page.RecordCount = rows;
                page.PageCount = pageCount;
                if (page.CurrentPage > pageCount) page.CurrentPage = pageCount;
                var sql = BuildSqlHelper.CreateSelectSql(table, fields, sqlCondition, sqlOrderBy, page, join);
                return SqlQuery(dbContext, sql).ToList();
            }
            finally
            {
                dbContext.ExecutedInitDbParamter = executedInit;
                dbContext.ExecutedHandel();
            }
        }

        /// <summary>
        /// 整表缓存（缓存名 {表}_dynamic_cache），在内存中过滤
        /// </summary>
        public static IEnumerable<dynamic> CacheQuery(this DataBaseContext dbContext, string table, Func<dynamic, bool> conditionFunc = null)
        {
            var cacheKey = table + "_dynamic_cache";
            var rows = DbCacheHelper.Get<List<dynamic>>(cacheKey);
            if (rows == null)
            {
                rows = SqlQuery(dbContext, "select * from [" + table + "]").ToList();
                DbCacheHelper.Add(cacheKey, rows, dbContext.CacheMinutes);
            }
            return conditionFunc == null ? rows : rows.Where(conditionFunc);
        }
    }
}
