using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 数据库基本操作（参数取自 DataBaseContext 的参数列表，执行后按 ExecutedInitDbParamter 清理）
    /// </summary>
    public static class DbDataBasicMethod
    {
        /// <summary>
        /// 执行语句，返回受影响行数
        /// </summary>
        public static int Execute(this DataBaseContext dbContext, string sql)
        {
            try
            {
                return dbContext.DbInstance.Execute(sql, dbContext.DbParamterList);
            }
            finally
            {
                dbContext.ExecutedHandel();
            }
        }

        /// <summary>
        /// 依次执行多条语句，返回受影响行数之和
        /// </summary>
        public static int Execute(this DataBaseContext dbContext, List<string> sqlList)
        {
            var rows = 0;
            foreach (var sql in sqlList.Where(c => !string.IsNullOrWhiteSpace(c)))
            {
                rows += dbContext.DbInstance.Execute(sql, dbContext.DbParamterList);
            }
            dbContext.ExecutedHandel();
            return rows;
        }

        /// <summary>
        /// 返回首行首列，NULL 或无记录时为 null
        /// </summary>
        public static object GetField(this DataBaseContext dbContext, string sql)
        {
            try
            {
                return dbContext.DbInstance.GetField(sql, dbContext.DbParamterList);
            }
            finally
            {
                dbContext.ExecutedHandel();
            }
        }

        /// <summary>
        /// select top 1 字段 from [表] where 条件 order by 排序
        /// </summary>
        public static object GetField(this DataBaseContext dbContext, string table, string field, string condition, string orderBy = null)
        {
            return GetField(dbContext, CreateSelectSql(table, field, condition, orderBy, 1));
        }

        public static IDataReader GetReader(this DataBaseContext dbContext, string sql)
        {
            try
            {
                return dbContext.DbInstance.GetReader(sql, dbContext.DbParamterList);
            }
            finally
            {
                dbContext.ExecutedHandel();
            }
        }

        /// <summary>
        /// 是否存在符合条件的记录
        /// </summary>
        public static bool IsExists(this DataBaseContext dbContext, string table, string condition)
        {
            var sql = "if exists(select top 1 * from [" + table + "]" + BuildSqlHelper.FormatCondition(condition) + ") select 1 else select 0";
            return Convert.ToInt32(GetField(dbContext, sql)) == 1;
        }

        /// <summary>
        /// 是否存在 [字段]=值 的记录（可附加条件）
        /// </summary>
        public static bool IsExists(this DataBaseContext dbContext, string table, string field, object value, string condition = null)
        {
            dbContext.AddDbParamter(field, value);
            var where = "[" + field + "]=@" + field + (string.IsNullOrWhiteSpace(condition) ? "" : " and " + condition);
            return IsExists(dbContext, table, where);
        }

        /// <summary>
        /// 插入一行；returnIdentity 为 true 时返回新行 id，否则返回受影响行数
        /// </summary>
        public static int Insert(this DataBaseContext dbContext, string table, DbKeyValueList data, bool returnIdentity = true)
        {
            var fields = new List<string>();
            foreach (DbParameterInfo item in data)
            {
                fields.Add(item.Key);
                dbContext.AddDbParamter(item.Key, item.Value, item.Size);
            }
            var sql = "insert into [" + table + "](" + string.Join(",", fields.Select(c => "[" + c + "]")) + ") values(" + string.Join(",", fields.Select(c => "@" + c)) + ")";
            if (!returnIdentity) return Execute(dbContext, sql);
            return Convert.ToInt32(GetField(dbContext, sql + ";select CONVERT(int,SCOPE_IDENTITY())") ?? 0);
        }

        /// <summary>
        /// 按条件更新多个字段
        /// </summary>
        public static int Update(this DataBaseContext dbContext, string table, DbKeyValueList data, string condition)
        {
            DbKeyValueList dbParamters;
            var sql = BuildSqlHelper.CreateUpdateSql(table, data, condition, out dbParamters);
            foreach (DbParameterInfo item in dbParamters)
            {
                dbContext.AddDbParamter(item.Key, item.Value, item.Size);
            }
            return Execute(dbContext, sql);
        }

        /// <summary>
        /// 按条件更新一个字段（无条件时更新全部记录）
        /// </summary>
        public static int Update(this DataBaseContext dbContext, string table, string field, object value, string condition = null)
        {
            var data = new DbKeyValueList();
            data.Add(field, value);
            return Update(dbContext, table, data, condition);
        }

        public static int Delete(this DataBaseContext dbContext, string table, string condition)
        {
            return Execute(dbContext, "delete from [" + table + "]" + BuildSqlHelper.FormatCondition(condition));
        }

        public static int Delete(this DataBaseContext dbContext, string table, int id)
        {
            dbContext.AddDbParamter("id", id);
            return Delete(dbContext, table, "[id]=@id");
        }

        /// <summary>
        /// 清除表的查询缓存
        /// </summary>
        public static void RemoveCache(this DataBaseContext dbContext, string table)
        {
            DbCacheHelper.Remove(table);
            CacheHelper.Remove(table + "_model_cache");
        }

        public static string CreateSelectSql(string table, string fields, string condition, string orderBy, int top)
        {
            return BuildSqlHelper.CreateSelectSql(table, fields, condition, orderBy, top);
        }

        public static string CreateSelectSql(DataBaseType dbType, string table, string fields, string condition, string orderBy, PageInfo pageInfo, string join = null)
        {
            return BuildSqlHelper.CreateSelectSql(table, fields, condition, orderBy, pageInfo, join);
        }
    }
}
