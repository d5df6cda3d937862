/*
 * Adds extension methods on DataBaseContext for running multi-batch SQL scripts and for schema
 * work on tables and columns: listing, checking, creating, altering, renaming, copying and
 * dropping. Most methods prefix the table name with the context's Schema, as 'schema.table', when
 * one is set, and then delegate to DbInstance, which builds the actual statements. RunSqlScript
 * and CopyTable instead write SQL Server-style text themselves and send it through
 * DbDataBasicMethod.Execute. RunSqlScript either joins a transaction the caller already began or
 * opens and ends its own. GetTableFields keeps field lists in CacheHelper under 'TableFields_'
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ValsaLia.Utils.ORM
{
    /*
     * 基本操作方法拓展
     */
    public static class DbBasicMethod
    {
        /// <summary>
        /// Does nothing for a null or empty script. When TransactionState already equals Beign, the
        /// batches run inside the caller's transaction and nothing is committed or rolled back
        /// here. Otherwise one transaction opened here covers every batch; it is committed after
        /// the last batch and rolled back on the first failure.
        /// </summary>
        public static void RunSqlScript(this DataBaseContext dbContext, string sqlScript)
        {
            var isBeginTran = false;
            if (dbContext.TransactionState == TransactionStateEnum.Beign)
            {
                isBeginTran = true;
            }
            if (!string.IsNullOrEmpty(sqlScript))
            {
                if(!isBeginTran)
                {
                    dbContext.TransactionBegin();
                }
                string s = null;
                try
                {
                    // The pattern is multiline, so GO splits only where it starts a line as a whole
                    // word, with at most one whitespace character before and after it. For example,
                    // "A\nGO\nB" gives the batches "A" and "B", while "SELECT 1 GO" stays whole.
                    foreach (var v in System.Text.RegularExpressions.Regex.Split(sqlScript.Trim(), "^\\s?GO\\b\\s?", System.Text.RegularExpressions.RegexOptions.Multiline))
                    {
                        s = v.Trim();
                        if (s.StartsWith("/*"))
                        {
                            s = System.Text.RegularExpressions.Regex.Replace(s, @"/\*.*?Script\s+Date.*?\*/(\r\n|\n)", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Trim();
                        }
                        // Empty pieces are skipped, such as the one produced by two GO lines in a
                        // row or by a script that starts with GO.
                        if (!string.IsNullOrEmpty(s))
                        {
                            DbDataBasicMethod.Execute(dbContext, s);
                        }
                    }

                    if (!isBeginTran)
                    {
                        dbContext.TransactionCommit();
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // Only the transaction opened here is rolled back. The SqlException comes back
                    // out as a plain Exception with the same message, so callers cannot read its
                    // SQL error number. Other exception types are rethrown as they are.
                    if (!isBeginTran)
                    {
                        dbContext.TransactionRollback();
                    }
                    throw new Exception(ex.Message);
                }
                catch (Exception)
                {
                    if (!isBeginTran)
                    {
                        dbContext.TransactionRollback();
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns a new array without null or empty entries, in the original order.
        /// </summary>
        private static string[] filter(string[] ss)
        {
            List<string> li = new List<string>();
            foreach (string s in ss)
                if (!string.IsNullOrEmpty(s))
                    li.Add(s);
            return li.ToArray();
        }

        /// <summary>
        /// Cuts strSource at each occurrence of strSplit and keeps empty pieces, so ('a,,b', ',')
        /// gives ['a', '', 'b']. With no occurrence the result is the whole string in a one-element
        /// array. IndexOf(string, int) compares using the current culture. The overload below
        /// continues with the remainder after the first cut.
        /// </summary>
        private static string[] StringSplit(string strSource, string strSplit)
        {
            string[] strReturn = new string[1];
            int i = strSource.IndexOf(strSplit, 0);
            if (i < 0)
            {
                strReturn[0] = strSource;
                return strReturn;
            }
            else
            {
                strReturn[0] = strSource.Substring(0, i);
                return StringSplit(strSource.Substring(i + strSplit.Length), strSplit, strReturn);
            }
        }

        /// <summary>
        /// Appends the next piece to a copy one element longer than attachArray and then recurses
        /// on the rest. For example, 'b,c' with ['a'] gives ['a', 'b'] and then ['a', 'b', 'c'].
        /// Each step copies the whole array, so n pieces copy on the order of n² elements.
        /// </summary>
        private static string[] StringSplit(string strSource, string strSplit, string[] attachArray)
        {
            string[] strReturn = new string[attachArray.Length + 1];
            attachArray.CopyTo(strReturn, 0);
            int i = strSource.IndexOf(strSplit, 0);
            if (i < 0)
            {
                strReturn[attachArray.Length] = strSource;
                return strReturn;
            }
            else
            {
                strReturn[attachArray.Length] = strSource.Substring(0, i);
                return StringSplit(strSource.Substring(i + strSplit.Length), strSplit, strReturn);
            }
        }

        /// <summary>
        /// This is the only delegating method here that adds no Schema prefix.
        /// </summary>
        public static List<string> GetAllTables(this DataBaseContext dbContext)
        {
            return dbContext.DbInstance.GetTables();
        }

        /// <summary>
        /// With Schema 'sales' and table 'Orders', the name passed on is 'sales.Orders', with no
        /// brackets or escaping added. The methods below use the same prefix rule before delegating
        /// to DbInstance.
        /// </summary>
        public static DataTable GetSchemaTable(this DataBaseContext dbContext, string table)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                table = schema + "." + table;
            }

            return dbContext.DbInstance.GetSchemaTable(table);
        }

        public static bool TableIsExists(this DataBaseContext dbContext, string table)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                table = schema + "." + table;
            }

            return dbContext.DbInstance.TableIsExists(table);
        }

        public static bool ColumnIsExists(this DataBaseContext dbContext, string table, string field)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                table = schema + "." + table;
            }

            return dbContext.DbInstance.ColumnIsExists(table, field);
        }

        public static void CreateTable(this DataBaseContext dbContext, string tableName, IEnumerable<TableColumnInfo> tableColumnInfoList)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }

            dbContext.DbInstance.CreateTable(tableName, tableColumnInfoList);
        }

        public static void CreateColumn(this DataBaseContext dbContext, string tableName, TableColumnInfo tableColumnInfo)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }

            dbContext.DbInstance.CreateColumn(tableName, tableColumnInfo);
        }

        public static void DropTable(this DataBaseContext dbContext, string table)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                table = schema + "." + table;
            }
            dbContext.DbInstance.DropTable(table);
        }

        public static void DropColumn(this DataBaseContext dbContext, string tableName, string fieldName)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }

            dbContext.DbInstance.DropColumn(tableName, fieldName);
        }

        /// <summary>
        /// Both names get the prefix, so the new name is also given within the same schema.
        /// </summary>
        public static void RenameTable(this DataBaseContext dbContext, string name, string targetName)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                name = schema + "." + name;
                targetName = schema + "." + targetName;
            }

            dbContext.DbInstance.RenameTable(name, targetName);
        }

        public static void RenameColumn(this DataBaseContext dbContext, string tableName, string name, string targetName)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }

            dbContext.DbInstance.RenameColumn(tableName, name, targetName);
        }

        public static void AlterColumn(this DataBaseContext dbContext, string tableName, TableColumnInfo tableColumnInfo)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }

            dbContext.DbInstance.AlterColumn(tableName, tableColumnInfo);
        }

        public static void AlterColumnDefaultValue(this DataBaseContext dbContext, string tableName, TableColumnInfo tableColumnInfo)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }

            dbContext.DbInstance.AlterColumnDefaultValue(tableName, tableColumnInfo);
        }

        public static void RemoveColumnDefaultValue(this DataBaseContext dbContext, string tableName, string fieldName)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                tableName = schema + "." + tableName;
            }

            dbContext.DbInstance.RemoveColumnDefaultValue(tableName, fieldName);
        }

        /// <summary>
        /// Doubles every ']' so the name can sit inside square brackets: 'a]b' becomes 'a]]b' and
        /// is written [a]]b]. Null becomes an empty name.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return (name ?? string.Empty).Replace("]", "]]");
        }

        /// <summary>
        /// Creates targetTable with SELECT INTO from sourceTable, so the target must not exist yet.
        /// It then adds a primary key on a column named id, which the source must therefore have.
        /// Without a Schema the source name is left unqualified and the target goes into [dbo];
        /// with a Schema, both names use it. Each remaining column of a listed numeric type then
        /// gets default 0, and each datetime column gets an empty default, through
        /// AlterColumnDefaultValue.
        /// </summary>
        public static void CopyTable(this DataBaseContext dbContext, string sourceTable, string targetTable, bool copyData = false)
        {
            var schema = dbContext.Schema;
            var sourcePrefix = "";
            var targetPrefix = "[dbo].";
            if (!string.IsNullOrEmpty(schema))
            {
                sourcePrefix = "[" + EscapeIdentifier(schema) + "].";
                targetPrefix = sourcePrefix;
            }
            string sql = "select * into " + targetPrefix + "[" + EscapeIdentifier(targetTable) + "]  from " + sourcePrefix + "[" + EscapeIdentifier(sourceTable) + "]"; ;
            //仅仅复制表结构，不复制数据
            if(!copyData)
                sql += " where 1=2";
            DbDataBasicMethod.Execute(dbContext,sql);
            //设置主键
            sql = "ALTER TABLE " + targetPrefix + "[" + EscapeIdentifier(targetTable) + "] ADD CONSTRAINT [PK_" + EscapeIdentifier(targetTable) + "_id] PRIMARY KEY(id)";
            // The constraint name is built from the target, so target 'Orders_bak' gives
            // [PK_Orders_bak_id] and each copied table gets its own constraint name.
            DbDataBasicMethod.Execute(dbContext, sql);
            var dbInstance = dbContext.DbInstance;
            // Passes the bare targetTable because GetSchemaTable adds the Schema prefix itself;
            // the same holds for AlterColumnDefaultValue below.
            var dbSchemaTable = dbContext.GetSchemaTable(targetTable);
            for (var i = 0; i < dbSchemaTable.Columns.Count; i++)
            {
                var column = dbSchemaTable.Columns[i];
                var field = column.ColumnName;
                if (field.Equals("id", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
       
                var dataType = dbContext.DbType;
                // The CLR type of the DataTable column becomes a lower-case label: System.Int32
                // gives 'int32', while System.String gives 'string', which matches no case and
                // leaves that column without a default.
                var columnType = column.DataType.ToString().Replace("System.", "").ToLower();
                TableColumnInfo tableColumnInfo = null;
                switch (columnType)
                {
                    case "decimal":
                        tableColumnInfo = new TableColumnInfo(field, ColumnDataType.Decimal, 0);
                        tableColumnInfo.DefaultValue = 0;
                        break;
                    case "int64":
                    case "long":
                        tableColumnInfo = new TableColumnInfo(field, ColumnDataType.BigInt, 0);
                        tableColumnInfo.DefaultValue = 0;
                        break;
                    case "int32":
                    case "int":
                        tableColumnInfo = new TableColumnInfo(field, ColumnDataType.Int, 0);
                        tableColumnInfo.DefaultValue = 0;
                        break;
                    case "short":
                    case "int16":
                        tableColumnInfo = new TableColumnInfo(field, ColumnDataType.SmallInt, 0);
                        tableColumnInfo.DefaultValue = 0;
                        break;
                    case "tinyint":
                    case "sbyte":
                    case "byte":
                        tableColumnInfo = new TableColumnInfo(field, ColumnDataType.TinyInt, 0);
                        tableColumnInfo.DefaultValue = 0;
                        break;
                    case "float":
                    case "single":
                    case "double":
                        tableColumnInfo = new TableColumnInfo(field, ColumnDataType.Float, 0);
                        tableColumnInfo.DefaultValue = 0;
                        break;
                    case "datetime":
                        tableColumnInfo = new TableColumnInfo(field, ColumnDataType.DateTime, 0);
                        tableColumnInfo.DefaultValue = "";
                        break;
                }
                if (tableColumnInfo != null)
                {
                    AlterColumnDefaultValue(dbContext, targetTable, tableColumnInfo);
                }
            }
        }

        /// <summary>
        /// Returns the column names of the schema-qualified table, taken from the DataTable that
        /// DbInstance.GetSchemaTable returns. A column named 'id', in any letter case, is left out
        /// unless includeId is true. The list is added to CacheHelper with a lifetime argument of
        /// 600 under 'TableFields_' plus the qualified name, such as 'TableFields_sales.Orders'.
        /// </summary>
        public static IEnumerable<string> GetTableFields(this DataBaseContext dbContext, string table, bool includeId = false)
        {
            var schema = dbContext.Schema;
            if (!string.IsNullOrEmpty(schema))
            {
                table = schema + "." + table;
            }

            var cacheKey = "TableFields_" + table;
            if (CacheHelper.Contains("cacheKey"))
            {
                return CacheHelper.Get<IEnumerable<string>>(cacheKey);
            }
            var list = new List<string>();
            var dbSchemaTable = dbContext.DbInstance.GetSchemaTable(table);
            for (var i = 0; i < dbSchemaTable.Columns.Count; i++)
            {
                var column = dbSchemaTable.Columns[i];
                var field = column.ColumnName;
                if (!includeId && field.Equals("id", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                list.Add(field);
            }
            CacheHelper.Add(cacheKey, list, 600);
            return list;
        }

        /// <summary>
        /// Builds its key from the name as given, without adding the Schema. It therefore refers to
        /// the key GetTableFields writes only when no Schema is set or when the caller passes the
        /// already qualified name.
        /// </summary>
        public static void RemoveTableFieldsCache(string table)
        {
            var cacheKey = "TableFields_" + table;
            if (CacheHelper.Contains("cacheKey"))
            {
                CacheHelper.Remove(cacheKey);
            }
        }
    }
}
