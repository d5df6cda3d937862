/*
 * Extension methods on DataBaseContext that run SQL and turn the result rows into entities of type
 * T. The raw SQL methods pass the reader from DbDataBasicMethod.GetReader to DBConvertHelper, and
 * the table-based methods build a select with CreateSelectSql and call them. CacheQuery keeps a
 * whole table in CacheHelper and filters it in memory. The paged Query counts the matching rows,
 * updates the PageInfo, then builds the SQL for that page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 将查询语句结果直接转为具体实体
    /// </summary>
    public static class QueryToModel
    {
        /// <summary>
        /// 查询并返回该条实体
        /// table与fields只能为一条记录
        /// </summary>
        public static T SqlQueryFirst<T>(this DataBaseContext dbContext, string sql) where T : class
        {
            return DBConvertHelper.ConvertToModel<T>(DbDataBasicMethod.GetReader(dbContext, sql));
        }
        /// <summary>
        /// 查询并返回实体列表
        /// </summary>
        public static IEnumerable<T> SqlQuery<T>(this DataBaseContext dbContext, string sql) where T : class
        {
            return DBConvertHelper.ConvertToList<T>(DbDataBasicMethod.GetReader(dbContext, sql));
        }

        /// <summary>
        /// 查询并返回实体
        /// 默认查询全部列(也可通过{fields}设置字段，但是此时必须保证查询出来的实体列字段包含该类的所有表列)
        /// </summary>  
        public static T QueryFirst<T>(this DataBaseContext dbContext, string table, string fields = null, string sqlCondition = null, string sqlOrderBy = null) where T : class
        {

            if (string.IsNullOrEmpty(fields))  fields = "*";

            // The top count of 1 limits the generated select to a single row.
            var sql = DbDataBasicMethod.CreateSelectSql(table, fields,sqlCondition, sqlOrderBy, 1);

            return dbContext.SqlQueryFirst<T>(sql);
        }

        /// <summary>
        /// 查询并返回实体列表
        /// 默认查询全部列(也可通过{fields}设置字段，但是此时必须保证查询出来的实体列字段包含该类的所有表列)
        /// </summary>  
        public static IEnumerable<T> Query<T>(this DataBaseContext dbContext, string table, string fields = null, string sqlCondition = null, string sqlOrderBy = null,int topNum=0) where T : class
        {
            if (string.IsNullOrEmpty(fields)) fields = "*";

            var sql = DbDataBasicMethod.CreateSelectSql(table, fields, sqlCondition, sqlOrderBy, topNum);
            return dbContext.SqlQuery<T>(sql);

        }

        /// <summary>
        /// 缓存编辑表，自动读出整个表数据，自动进行缓存
        /// 并可以为数据设置一个条件
        /// </summary>
        public static IEnumerable<T> CacheQuery<T>(this DataBaseContext dbContext, string table, Func<T, bool> conditionFunc = null) where T : class
        {
            var cacheKey = table + "_model_cache";
            IEnumerable<T> models = CacheHelper.Get<IEnumerable<T>>(cacheKey);

            if (models == null)
            {
                // ToList reads every row at once, so the cached value is a finished list rather
                // than a query tied to an open reader.
                models = dbContext.SqlQuery<T>("select * from [" + table + "]").ToList();
                //缓存时间
                var cacheMinutes = dbContext.CacheMinutes;
                // Caching happens only when CacheMinutes is above zero; otherwise the table is
                // read again on every call.
                if (cacheMinutes > 0d)
                {
                    CacheHelper.Add(cacheKey, models, cacheMinutes);
                }

            }
            // The filter is applied after the cache lookup, so the cache always holds the
            // unfiltered table and each call can pass its own condition.
            if (conditionFunc != null)
            {
                models = models.Where(conditionFunc);
            }

            return models;
        }


        /// <summary>
        /// 查询并返回实体列表
        /// 默认查询全部列(也可通过{fields}设置字段，但是此时必须保证查询出来的实体列字段包含该类的所有表列)
        /// 分页查询
        /// </summary>
        public static IEnumerable<T> Query<T>(this DataBaseContext dbContext, string table, string fields, string sqlCondition, string sqlOrderBy, PageInfo pageInfo) where T : class
        {
            if (string.IsNullOrEmpty(fields)) fields = "*";
            // Parameter initialisation is switched off for the count query and switched back on
            // before the page query runs.
            dbContext.ExecutedInitDbParamter = false;//禁用初始化参数

            // A null count is treated as 0 rows.
            var rows = (int)(DbDataBasicMethod.GetField(dbContext, table, "count(*) as co", sqlCondition) ?? 0);

            var pageSize = pageInfo.PageSize;
            // This rounds up, so 25 rows with a page size of 10 gives 3 pages.
            var pageCount = rows % pageSize == 0 ? (rows / pageSize) : (rows / pageSize + 1);

            pageInfo.RecordCount = rows;
            pageInfo.PageCount = pageCount;

            // A requested page past the end is moved to the last page; with 0 rows the page
            // becomes 0.
            if (pageInfo.CurrentPage > pageCount) pageInfo.CurrentPage = pageCount;

            // The database type is passed in so the paging SQL suits that database.
            var sql = DbDataBasicMethod.CreateSelectSql(dbContext.DbType, table, fields, sqlCondition, sqlOrderBy, pageInfo);

            dbContext.ExecutedInitDbParamter = true;

            return dbContext.SqlQuery<T>(sql);
        }


    }

}
