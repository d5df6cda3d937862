/*
 * Wraps a single SqlConnection, created per instance and reused, and runs parameterized SQL on it
 * through Dapper, plus schema-maintenance commands built on SQL Server system tables and
 * sp_rename. Every query method passes DbTransaction and the optional timeout, so once
 * TransactionBegin has run, later calls join that transaction until TransactionCommit or
 * TransactionRollback, both of which also close the connection. The schema helpers build on each
 * other: existence checks go through GetField, and column drops and alterations first clear the
 * column's default constraint via RemoveColumnDefaultValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// SqlServer 数据库实例
    /// 数据库连接会在查询执行完成后自动关闭
    /// 若想手动控制关闭数据库连接，可直接使用 Conn
    /// </summary>
    internal class DbSqlServer : IDbInstance
    {
        private readonly string _Connstr;
        /// <summary>
        /// Set by TransactionBegin and cleared by commit or rollback; it keeps a second begin from
        /// starting a nested transaction and keeps commit or rollback from running without one.
        /// </summary>
        private bool _IsTransaction = false;
        private readonly SqlConnection _Conn;
        private SqlTransaction _SqlTransaction;
        /// <summary>
        /// Passed as the Dapper command timeout in seconds; null leaves the provider default in
        /// place.
        /// </summary>
        private readonly int? _TimeOut;

        /// <summary>
        /// 数据库实例
        /// </summary>
        /// <param name="providerName"></param>
        /// <param name="connectionString"></param>
        /// <param name="timeOut">执行超时秒数 默认30秒</param>
        public DbSqlServer(string providerName, string connectionString, int? timeOut = null)
        {
            this._Connstr = connectionString;
            // The connection is built once here and not opened; the methods below open it as
            // needed.
            this._Conn = new SqlConnection(_Connstr);
            this._TimeOut = timeOut;
        }

        #region 链接数据库

        /// <summary>
        /// Rebuilt on every access by pulling each key's value out of the connection string,
        /// case-insensitively, up to the next semicolon; for "Data Source=srv01;Initial
        /// Catalog=Shop" DbServer is "srv01" and DbName is "Shop", and an absent key gives an empty
        /// string.
        /// </summary>
        public DataBaseInfo CurrentDataBaseInfo =>
            new DataBaseInfo
            {
                DbServer = Regex.Match(_Connstr, @"Data Source=([^;]+)", RegexOptions.IgnoreCase).Groups[1].Value,
                DbName = Regex.Match(_Connstr, @"Initial Catalog=([^;]+)", RegexOptions.IgnoreCase).Groups[1].Value,
                DbUser = Regex.Match(_Connstr, @"User ID=([^;]+)", RegexOptions.IgnoreCase).Groups[1].Value,
                DbPassword = Regex.Match(_Connstr, @"Password=([^;]+)", RegexOptions.IgnoreCase).Groups[1].Value
            };

        /// <summary>
        /// 返回当前的事务
        /// </summary>
        public IDbTransaction DbTransaction => _SqlTransaction;

        /// <summary>
        /// The same connection every method uses, so opening or closing it directly changes the
        /// state the transaction and query methods see.
        /// </summary>
        public DbConnection Conn => _Conn;

        /// <inheritdoc />
        public IDbTransaction TransactionBegin()
        {
            if (!_IsTransaction)
            {
                // BeginTransaction needs an open connection, so a closed one is opened here and
                // stays open until commit, rollback or Dispose.
                if (_Conn.State == ConnectionState.Closed)
                    _Conn.Open();

                _SqlTransaction = _Conn.BeginTransaction();
                _IsTransaction = true;
                return _SqlTransaction;
            }

            // A repeated begin returns the transaction already open instead of nesting, so callers
            // sharing the instance share one transaction.
            return _SqlTransaction;
        }

        /// <inheritdoc />
        public void TransactionCommit()
        {
            if (_IsTransaction)
            {
                _SqlTransaction.Commit();
                _IsTransaction = false;
            }
            // The connection is closed even when no transaction was open.
            Dispose();
        }

        /// <inheritdoc />
        public void TransactionRollback()
        {
            if (_IsTransaction)
            {
                _SqlTransaction.Rollback();
                _IsTransaction = false;
            }
            Dispose();
        }

        /// <summary>
        /// Closes the connection without disposing it, so the instance can still reopen it and be
        /// reused.
        /// </summary>
        public void Dispose()
        {
            if (_Conn != null && _Conn.State != ConnectionState.Closed)
            {
                _Conn.Close();
            }
        }
        #endregion

        /// <inheritdoc />
        public int Execute(string sql, DynamicParameters dynamicParameters)
        {
            // Dapper opens a closed connection for the call; passing DbTransaction enlists the
            // command in the transaction begun by TransactionBegin, if any.
            return _Conn.Execute(sql, dynamicParameters, DbTransaction, _TimeOut);
        }

        /// <inheritdoc />
        public IDataReader GetReader(string sql, DynamicParameters dynamicParameters)
        {
            return _Conn.ExecuteReader(sql, dynamicParameters, DbTransaction, _TimeOut);
        }

        /// <inheritdoc />
        public DataTable GetDataTable(string sql, DynamicParameters dynamicParameters)
        {
            var table = new DataTable();
            var dr = GetReader(sql, dynamicParameters);
            //获取记录后
            table.Load(dr);
            return table;
        }

        /// <inheritdoc />
        public object GetField(string sql, DynamicParameters dynamicParameters)
        {
            // ExecuteScalar yields DBNull when the first column of the first row is SQL NULL; it
            // is folded into null so callers such as TableIsExists test a single value.
            var result = _Conn.ExecuteScalar(sql, dynamicParameters, DbTransaction, _TimeOut);
            if (result == DBNull.Value)
                result = null;

            return result;
        }

        #region datatable
        /// <inheritdoc />
        public DataTable GetSchemaTable(string table)
        {
            var strsql = $"select top 1 *  from [{table}]";

            var cmd = _Conn.CreateCommand();
            // SqlCommand requires the pending transaction on its connection to be assigned before
            // it runs, which CreateCommand does not do by itself.
            cmd.Transaction = _SqlTransaction;
            cmd.CommandText = strsql;

            var da = new SqlDataAdapter(cmd);
            var result = new DataTable();
            // FillSchema with SchemaType.Source reads only column metadata such as names, types
            // and keys into the table; no rows are loaded.
            da.FillSchema(result, SchemaType.Source);
            return result;
        }

        /// <inheritdoc />
        public List<string> GetTables()
        {
            try
            {
                var tableNameList = new List<string>();
                // XType 'U' restricts sysobjects to user tables.
                string strSql = @"SELECT Name FROM SysObjects Where XType = 'U'";

                var dr = GetReader(strSql, null);
                while (dr.Read())
                {
                    tableNameList.Add(dr["Name"].ToString());
                }
                dr.Close();
                return tableNameList;
            }
            catch (Exception ex)
            {
                // On failure the connection is closed and a new exception carrying only the
                // original message text is thrown.
                Dispose();
                throw new Exception("error：" + ex.Message);
            }
        }

        /// <inheritdoc />
        public bool TableIsExists(string table)
        {
            var strsql = "select id from sysobjects where id = object_id(@table) and OBJECTPROPERTY(id, N'IsUserTable') = 1";
            // The name is bracketed before object_id resolves it, e.g. Orders becomes "[Orders]";
            // when no user table matches, GetField returns null.
            if (GetField(strsql, new DynamicDbParameters(new { table = $"[{table}]" })) == null)
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public bool ColumnIsExists(string table, string columeName)
        {
            var strsql = "select id from syscolumns where id = object_id(@table) and name = @columeName";
            // Unlike TableIsExists, the table name goes to object_id as given, without brackets.
            if (GetField(strsql, new DynamicDbParameters(new { table, columeName })) == null)
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public void CreateTable(string name, IEnumerable<TableColumnInfo> tableColumnInfoList)
        {
            var strSql = new StringBuilder();
            // Each created table gets an auto-incrementing int primary key named id ahead of the
            // supplied columns, each of which is appended after a comma in its transformed form.
            strSql.Append(
                "create table [dbo].[" + name + "]([id] [int] primary key IDENTITY(1,1) NOT NULL");
            var transform = new TableColumnInfoTransform();
            foreach (var tableColumnInfo in tableColumnInfoList)
            {
                strSql.Append("," + transform.Transform(tableColumnInfo));
            }
            strSql.Append(")");
            Execute(strSql.ToString(), null);
        }

        /// <inheritdoc />
        public void CreateColumn(string tableName, TableColumnInfo tableColumnInfo)
        {
            var transform = new TableColumnInfoTransform();
            var strsql = $"alter table [{tableName}] add {transform.Transform(tableColumnInfo)}";
            Execute(strsql, null);
        }

        /// <inheritdoc />
        public void DropTable(string name)
        {
            var strsql = $"drop table [{name}]";
            Execute(strsql, null);
        }

        /// <inheritdoc />
        public void DropColumn(string tableName, string name)
        {
            // SQL Server will not drop a column that still has a default constraint, so the
            // constraint is removed first.
            RemoveColumnDefaultValue(tableName, name);
            var strsql = $"alter table [{tableName}] drop column [{name}]";
            Execute(strsql, null);
        }

        /// <inheritdoc />
        public void RenameTable(string name, string targetName)
        {
            // Equals here is an ordinal, case-sensitive comparison, so only an exact match skips
            // the rename.
            if (name.Equals(targetName))
            {
                return;
            }

            var strsql = "exec sp_rename @name,@targetName";
            Execute(strsql, new DynamicDbParameters(new { name, targetName }));
        }

        /// <inheritdoc />
        public void RenameColumn(string tableName, string name, string targetName)
        {
            if (name.Equals(targetName))
            {
                return;
            }

            var strsql = "EXEC sp_rename @objName,@targetName,'COLUMN'";
            // sp_rename takes the column as table.column, e.g. "[Orders].Title" for table Orders
            // and column Title.
            Execute(strsql, new DynamicDbParameters(new { objName = $"[{tableName}].{name}", targetName }));
        }

        /// <inheritdoc />
        public void AlterColumn(string tableName, TableColumnInfo tableColumnInfo)
        {
            var transform = new TableColumnInfoTransform();
            // An alter column statement cannot carry a default, so the default is dropped before,
            // left out of the column definition, and re-added afterwards by
            // AlterColumnDefaultValue.
            transform.IncludeDefaultTransform = false;
            RemoveColumnDefaultValue(tableName, tableColumnInfo.Name);
            var strsql = $"alter table [{tableName}] alter column {transform.Transform(tableColumnInfo)}";
            Execute(strsql, null);
            AlterColumnDefaultValue(tableName, tableColumnInfo);
        }

        /// <inheritdoc />
        public void AlterColumnDefaultValue(string tableName, TableColumnInfo tableColumnInfo)
        {
            var transform = new TableColumnInfoTransform();
            var defaultStr = transform.FormatDefault(tableColumnInfo);
            // An empty default string means the column has no default to add.
            if (string.IsNullOrEmpty(defaultStr))
                return;

            // The constraint name follows DF_table_column, e.g. DF_Orders_Status, which also
            // matches the 'DF%' filter RemoveColumnDefaultValue searches for.
            var strSql = $"alter table [{tableName}] add CONSTRAINT[DF_{tableName}_{tableColumnInfo.Name}] {defaultStr} FOR [{tableColumnInfo.Name}]";
            Execute(strSql, null);
        }

        /// <inheritdoc />
        public void RemoveColumnDefaultValue(string table, string field)
        {
            // syscolumns.cdefault holds the id of the column's default constraint, so joining it
            // to sysobjects gives that constraint's name; only names starting with DF are matched,
            // and null means there is nothing to drop.
            var objDefResult = GetField("select b.name from syscolumns a, sysobjects b where a.id = object_id(@table) and b.id = a.cdefault  and a.name = @field  and b.name like  'DF%'", new DynamicDbParameters(new { table, field }));
            if (objDefResult != null)
            {
                var strSql = $"alter  table  [{table}] drop  constraint [{objDefResult}]";
                Execute(strSql, null);
            }
        }


        #endregion datatable
    }
}
