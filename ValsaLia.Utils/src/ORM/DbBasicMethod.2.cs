/*
 * Extension methods on DataBaseContext that run SQL scripts and change or inspect table structure.
 * Most of them join the context's Schema to the table name as "schema.table" and forward the call
 * to dbContext.DbInstance, so Schema "s" and table "Users" become "s.Users". RunSqlScript splits a
 * script into batches and runs them either inside the caller's transaction or inside one it begins
 * itself. CopyTable writes its SELECT INTO and ALTER TABLE statements directly and then sets
 * column defaults. GetTableFields caches column name lists through CacheHelper under keys that
 * RemoveTableFieldsCache clears.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace ValsaLia.Utils.ORM
{
    public static class DbBasicMethod
    {
        #region RunSqlScript
        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="sqlScript"></param>
        public static void RunSqlScript(this DataBaseContext dbContext, string sqlScript)
        {
            Boolean isTran = false;
            // A transaction the caller already began is joined, and this method then neither
            // commits nor rolls it back; that is left to the caller.
            if (dbContext.TransactionState == TransactionStateEnum.Beign)
            {
                isTran = true;
            }
            // A null or empty script returns before any transaction is begun.
            if (string.IsNullOrEmpty(sqlScript)) return;
            // Without an outer transaction, all batches run between this TransactionBegin and the
            // commit below, and any failure rolls that transaction back.
            if (!isTran) dbContext.TransactionBegin();
            string sqlNew = null;
            try
            {
                // The script is split on lines that start with GO as a whole word, with at most one
                // whitespace character on each side. For example "A\nGO\nB" runs as the two batches
                // "A" and "B".
                foreach (string sql in Regex.Split(sqlScript.Trim(), "^\\s?GO\\b\\s?", RegexOptions.Multiline))
                {
                    sqlNew = sql.Trim();
                    if (sqlNew.StartsWith("/*"))
                    {
                        sqlNew = Regex.Replace(sqlNew,
                            @"/\*.*?Script\s+Date.*?\*/(\r\n|\n)", "",
                            RegexOptions.IgnoreCase).Trim();
                    }
                    // Batches that are empty after trimming, such as the text after a final GO,
                    // are skipped.
                    if (string.IsNullOrEmpty(sqlNew)) continue;
                    DbDataBasicMethod.Execute(dbContext, sqlNew);
                }

                if (!isTran) dbContext.TransactionCommit();
            }
            catch (SqlException sqle)
            {
                if (!isTran) dbContext.TransactionRollback();
                // A SqlException is replaced by a plain Exception that carries only its message
                // and no inner exception. Callers therefore cannot catch SqlException here or read
                // its error number.
                throw new Exception(sqle.Message);
            }
            catch (Exception)
            {
                // Any other exception rolls back only a transaction begun here and is rethrown
                // unchanged.
                if (!isTran) dbContext.TransactionRollback();
                throw;
            }
        }
        #endregion
        #region filter,StringSplit

        /// <summary>
        /// Returns the non-empty strings of ss in their original order, dropping null entries as
        /// well.
        /// </summary>
        private static string[] filter(string[] ss)
        {
            var list = new List<string>();
            foreach (var s in ss)
            {
                if (!string.IsNullOrEmpty(s)) list.Add(s);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Splits strSource on each occurrence of the literal strSplit and keeps empty pieces. The
        /// first piece goes into a one-element array, and the overload below appends the rest
        /// recursively. For example, "a,,b" split on "," gives "a", then "", then "b". A trailing
        /// separator, as in "a,", ends with an empty last piece.
        /// </summary>
        private static string[] StringSplit(string strSource, string strSplit)
        {
            string[] strArray = new string[1];
            int mocount = strSource.IndexOf(strSplit, 0);
            if (mocount < 0)
            {
                strArray[0] = strSource;
                return strArray;
            }
            strArray[0] = strSource.Substring(0, mocount);
            return StringSplit(strSource.Substring(mocount + strSplit.Length), strSplit, strArray);
        }

        private static string[] StringSplit(string strSource, string strSplit, string[] attachArray)
        {
            // Each step copies the pieces found so far into a new array one element longer and
            // recurses on the text after the separator. A string with n separators therefore
            // returns n + 1 pieces.
            string[] strArray = new string[attachArray.Length + 1];
            attachArray.CopyTo(strArray, 0);
            int mocount = strSource.IndexOf(strSplit, 0);
            if (mocount < 0)
            {
                strArray[attachArray.Length] = strSource;
                return strArray;
            }
            strArray[attachArray.Length] = strSource.Substring(0, mocount);
            return StringSplit(strSource.Substring(mocount + strSplit.Length), strSplit, strArray);
        }
        #endregion
        #region TableIsExists

        #region GetAllTables
        /// <summary>
        /// 获取数据库所有表
        /// </summary>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public static List<string> GetAllTables(this DataBaseContext dbContext)
        {
            // The list comes straight from DbInstance.GetTables, with no Schema prefixing or
            // filtering.
            return dbContext.DbInstance.GetTables();
        }
        #endregion
        #region GetSchemaTable
        /// <summary>
        /// 实现 GetSchemaTable("[" + tableName + "]").Columns.Contains(field);
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public static DataTable GetSchemaTable(this DataBaseContext dbContext, string table)
        {
            // A null or empty Schema leaves the name unchanged. Otherwise the prefix is joined
            // with a dot and no brackets, as in the other forwarding methods below.
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                table = schema + "." + table;
            }
            return dbContext.DbInstance.GetSchemaTable(table);
        }
        #endregion
        #region TableExists
        /// <summary>
        /// 查询表是否存在
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public static bool TableIsExists(this DataBaseContext dbContext, string table)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                table = schema + "." + table;
            }
            return dbContext.DbInstance.TableIsExists(table);
        }
        #endregion
        #region ColumnExists
        /// <summary>
        /// 检查某个表的字段是否存在
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="table">表名</param>
        /// <param name="field">字段名称</param>
        /// <returns></returns>
        public static bool ColumnIsExists(this DataBaseContext dbContext, string table, string field)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                table = schema + "." + table;
            }
            return dbContext.DbInstance.ColumnIsExists(table, field);
        }
        #endregion

        #endregion
        #region CreateTable

        #region CreateTable
        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="tableName"></param>
        /// <param name="tableColumnInfoList"></param>
        public static void CreateTable(this DataBaseContext dbContext, string tableName, IEnumerable<TableColumnInfo> tableColumnInfoList)
        {
            var dbInstance = dbContext.DbInstance;
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }
            dbInstance.CreateTable(tableName, tableColumnInfoList);
        }
        #endregion
        #region CreateColumn
        /// <summary>
        /// 创建表字段
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="tableName"></param>
        /// <param name="tableColumnInfo"></param>
        public static void CreateColumn(this DataBaseContext dbContext, string tableName, TableColumnInfo tableColumnInfo)
        {
            var dbInstance = dbContext.DbInstance;
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }
            dbInstance.CreateColumn(tableName, tableColumnInfo);
        }
        #endregion

        #endregion
        #region DropTable
        /// <summary>
        /// 删除表
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="table"></param>
        public static void DropTable(this DataBaseContext dbContext, string table)
        {
            var dbInstance = dbContext.DbInstance;
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                table = schema + "." + table;
            }
            dbInstance.DropTable(table);
        }
        #endregion
        #region DropColumn
        /// <summary>
        /// 删除字段
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="tableName">表名</param>
        /// <param name="fieldName">字段名</param>
        public static void DropColumn(this DataBaseContext dbContext, string tableName, string fieldName)
        {
            var dbInstance = dbContext.DbInstance;
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }
            dbInstance.DropColumn(tableName, fieldName);
        }
        #endregion
        #region 修改表名
        /// <summary>
        /// 修改表名
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="name"></param>
        /// <param name="targetName"></param>
        public static void RenameTable(this DataBaseContext dbContext, string name, string targetName)
        {
            var dbInstance = dbContext.DbInstance;
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                // Both names get the same schema, so the rename stays within one schema.
                name = schema + "." + name;
                targetName = schema + "." + targetName;
            }
            dbInstance.RenameTable(name, targetName);
        }
        #endregion
        #region 修改表字段
        /// <summary>
        /// 修改表字段
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="tableName"></param>
        /// <param name="name"></param>
        /// <param name="targetName"></param>
        public static void RenameColumn(this DataBaseContext dbContext, string tableName, string name, string targetName)
        {
            var dbInstance = dbContext.DbInstance;
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }
            dbInstance.RenameColumn(tableName, name, targetName);
        }
        #endregion
        #region 修改表字段类型
        /// <summary>
        /// 修改表字段类型
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="tableName"></param>
        /// <param name="tableColumnInfo"></param>
        public static void AlterColumn(this DataBaseContext dbContext, string tableName, TableColumnInfo tableColumnInfo)
        {
            var dbInstance = dbContext.DbInstance;
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }
            dbInstance.AlterColumn(tableName, tableColumnInfo);
        }
        #endregion
        #region 修改表字段为默认值约束
        /// <summary>
        /// 修改表字段为默认值约束
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="tableName"></param>
        /// <param name="tableColumnInfo"></param>
        public static void AlterColumnDefaultValue(this DataBaseContext dbContext, string tableName, TableColumnInfo tableColumnInfo)
        {
            var dbInstance = dbContext.DbInstance;
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }
            dbInstance.AlterColumnDefaultValue(tableName, tableColumnInfo);
        }
        #endregion
        #region 删除表字段默认约束
        /// <summary>
        /// 删除表字段默认约束
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="fieldName"></param>
        /// <param name="tableName"></param>
        public static void RemoveColumnDefaultValue(this DataBaseContext dbContext, string tableName, string fieldName)
        {
            var dbInstance = dbContext.DbInstance;
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }
            dbInstance.RemoveColumnDefaultValue(tableName, fieldName);
        }
        #endregion
        #region CopyTable
        /// <summary>
        /// 复制或者转移表
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="sourceTable"></param>
        /// <param name="targetTable"></param>
        /// <param name="copyData"></param>
        public static void CopyTable(this DataBaseContext dbContext, string sourceTable, string targetTable, bool copyData = false)
        {
            var schema = dbContext.Schema;
            // Each "]" is doubled so a name cannot close the bracket early. The schema and the
            // table name are bracketed apart.
            var quotedSourceTable = (sourceTable ?? "").Replace("]", "]]");
            var quotedTargetTable = (targetTable ?? "").Replace("]", "]]");
            // With Schema "s" and tables "A" and "B", the statement reads select * into [s].[B]
            // from [s].[A]. With no Schema it reads select * into [dbo].[B] from [A].
            var sourcePrefix = string.IsNullOrEmpty(schema) ? "" : "[" + schema.Replace("]", "]]") + "].";
            var targetPrefix = string.IsNullOrEmpty(schema) ? "[dbo]." : sourcePrefix;
            if (!string.IsNullOrEmpty(schema))
            {
                // These dotted, unbracketed names are kept for the schema read and the
                // default-value calls below.
                sourceTable = schema + "." + sourceTable;
                targetTable = schema + "." + targetTable;
            }
            // SELECT INTO with "where 1=2" copies only the column layout and no rows. Either way,
            // the target is created under dbo when no Schema is set.
            var sql = "select * into " + targetPrefix + "[" + quotedTargetTable + "]  from " + sourcePrefix + "[" + quotedSourceTable + "]";
            if (!copyData) sql += " where 1=2";
            // The statement runs through DbDataBasicMethod.Execute on this context, the same path
            // RunSqlScript uses for each batch.
            DbDataBasicMethod.Execute(dbContext, sql);

            // SELECT INTO copies no keys, so the copy gets a primary key named PK_<target>_id on
            // column id, and the source must have an id column. Nothing here opens a transaction,
            // so if this statement fails, the copied table stays in place unless an outer
            // transaction is rolled back.
            sql = "ALTER TABLE " + targetPrefix + "[" + quotedTargetTable + "] ADD CONSTRAINT [PK_" + quotedTargetTable + "_id] PRIMARY KEY(id)";
            DbDataBasicMethod.Execute(dbContext, sql);
            var qhDbContext = dbContext.DbInstance;
            // The schema read uses targetTable, which already carries the schema prefix, so the
            // instance is called directly.
            var dtTargetTable = qhDbContext.GetSchemaTable(targetTable);
            for (int i = 0; i < dtTargetTable.Columns.Count; i++)
            {
                var dataColumn = dtTargetTable.Columns[i];
                var columnName = dataColumn.ColumnName;
                if (columnName.Equals("id", StringComparison.OrdinalIgnoreCase)) continue;
                var dbType = dbContext.DbType;
                // The column's CLR type name is shortened and lower-cased to pick a case below, so
                // System.Int32 becomes "int32".
                string dataType = dataColumn.DataType.ToString().Replace("System.", "").ToLower();
                TableColumnInfo tableColumn = null;
                // Numeric columns get a default of 0 and datetime columns an empty default.
                // Strings and any type without a case leave tableColumn null and are not altered.
                // The id column was skipped above because it holds the key.
                switch (dataType)
                {
                    case "decimal":
                        tableColumn = new TableColumnInfo(columnName, ColumnDataType.Decimal);
                        tableColumn.DefaultValue = 0;
                        break;
                    case "long":
                    case "int64":
                        tableColumn = new TableColumnInfo(columnName, ColumnDataType.BigInt);
                        tableColumn.DefaultValue = 0;
                        break;
                    case "int":
                    case "int32":
                        tableColumn = new TableColumnInfo(columnName, ColumnDataType.Int);
                        tableColumn.DefaultValue = 0;
                        break;
                    case "int16":
                    case "short":
                        tableColumn = new TableColumnInfo(columnName, ColumnDataType.SmallInt);
                        tableColumn.DefaultValue = 0;
                        break;
                    case "sbyte":
                    case "byte":
                    case "tinyint":
                        tableColumn = new TableColumnInfo(columnName, ColumnDataType.TinyInt);
                        tableColumn.DefaultValue = 0;
                        break;
                    case "float":
                    case "double":
                    case "single":
                        tableColumn = new TableColumnInfo(columnName, ColumnDataType.Float);
                        tableColumn.DefaultValue = 0;
                        break;
                    case "datetime":
                        tableColumn = new TableColumnInfo(columnName, ColumnDataType.DateTime);
                        tableColumn.DefaultValue = "";
                        break;
                    case "string":
                        break;
                }
                if (tableColumn != null)
                {
                    // targetTable already holds the schema prefix, so the instance is called
                    // directly.
                    qhDbContext.AlterColumnDefaultValue(targetTable, tableColumn);
                }
            }
        }
        #endregion

        #region 取得表的所有字段名列表
        /// <summary>
        /// 取得表的所有字段名列表
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="table">表名</param>
        /// <param name="includeId">包括ID字段</param>
        /// <returns>表的所有字段名列表</returns>
        public static IEnumerable<string> GetTableFields(this DataBaseContext dbContext, string table, bool includeId = false)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                table = schema + "." + table;
            }
            // The cache key uses the schema-prefixed name, with "_id" added when includeId is
            // true.
            string cacheKey = "TableFields_" + table + (includeId ? "_id" : "");
            // A cached list is returned as it is. A table changed after the first call still
            // reports its old columns until RemoveTableFieldsCache or the cache's expiry removes
            // the entry.
            if (CacheHelper.Contains(cacheKey)) return CacheHelper.Get<IEnumerable<string>>(cacheKey);
            List<string> fields = new List<string>();
            // The table already holds the schema prefix, so the instance is called directly.
            DataTable schemaTable = dbContext.DbInstance.GetSchemaTable(table);
            for (int i = 0; i < schemaTable.Columns.Count; i++)
            {
                var columnName = schemaTable.Columns[i].ColumnName;
                if (includeId == false)
                {
                    // The id column, matched ignoring case, is left out unless includeId is true.
                    if (columnName.Equals("id", StringComparison.OrdinalIgnoreCase)) continue;
                }
                fields.Add(columnName);
            }
            // The list is stored under cacheKey, with 600 passed as CacheHelper's duration
            // argument.
            CacheHelper.Add(cacheKey, fields, 600);
            return fields;
        }
        #endregion
        #region 清除缓存---RemoveTableFields_允许更新表结构时自动清除清除缓存
        /// <summary>
        /// 清除缓存---允许更新表结构时自动清除清除缓存
        /// </summary>
        /// <param name="table">表名</param>
        public static void RemoveTableFieldsCache(string table)
        {
            // The key is built from table exactly as passed, with no Schema prefix. With Schema
            // "s", the caller must therefore pass "s.Users" to match the keys GetTableFields made.
            // Both the plain entry and the "_id" entry are removed.
            var cacheKey = "TableFields_" + table;
            if (CacheHelper.Contains(cacheKey)) CacheHelper.Remove(cacheKey);
            if (CacheHelper.Contains(cacheKey + "_id")) CacheHelper.Remove(cacheKey + "_id");
        }
        #endregion
    }
}
