/*
 * Runs SQL against an Access database over OLE DB, holding one connection and one current command
 * per instance. Init must run first to build the connection. Each query method calls CreateCommand
 * before its work and EndCommand after it: outside a transaction the first opens the connection
 * and makes a new command, and the second closes the connection and clears parameters. After
 * TransactionBegin, later calls share one command and transaction until commit or rollback, and
 * both of those end in Dispose. Any failure disposes the instance and rethrows with the SQL text
 * in the message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using System.Text;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    ///  微软access数据库操作类
    /// </summary>
    internal class DbAccess
    {

        /// <summary>
        /// Holds the full connection string set by Init. Dispose sets it to null, and after that
        /// CurrentDataBaseInfo has no text to parse.
        /// </summary>
        private string _Connstr;

        /// <summary>
        /// Is true from TransactionBegin until Dispose. While it is set, CreateCommand reuses the
        /// transaction's command and EndCommand leaves the connection open.
        /// </summary>
        private bool _IsTransaction = false;

        private OleDbConnection _Conn = null;
        /// <summary>
        /// Current command. Inside a transaction it is reused across calls; otherwise each call
        /// replaces it.
        /// </summary>
        private OleDbCommand _Command = null;

        /// <summary>
        /// 此方法只有调用新建DbHelper时才会被执行
        /// </summary>
        public void Init(string providerName, string connectionString)
        {
            // Lets a relative path resolve against the application folder. For example, "Data
            // Source={BaseDirectory}db.mdb" gets the app's base directory put in front of db.mdb.
            // The match is case-sensitive.
            connectionString = connectionString.Replace("{BaseDirectory}", System.AppDomain.CurrentDomain.BaseDirectory);
            // The provider is prepended, so the result reads "Provider=<providerName>;" followed
            // by the configured string.
            _Connstr = "Provider=" + providerName + ";" + connectionString;
            _Conn = new OleDbConnection(_Connstr);
        }

        /// <summary>
        /// 获取当前数据库信息（配置信息）
        /// </summary>
        public DataBaseInfo CurrentDataBaseInfo
        {
            get
            {
                DataBaseInfo dbInfo = new DataBaseInfo();

                // Only the Data Source value is parsed, case-insensitively, up to the next
                // semicolon. The name, user and password fields stay empty.
                dbInfo.DbServer = System.Text.RegularExpressions.Regex.Match(this._Connstr, @"Data Source=([^;]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups[1].Value;
                dbInfo.DbName = "";
                dbInfo.DbUser = "";
                dbInfo.DbPassword = "";
                return dbInfo;
            }
        }

        /// <summary>
        /// 数据库连接
        /// </summary>
        public DbConnection Conn
        {
            get { return _Conn; }
        }



        /// <summary>
        /// 执行事务开始
        /// </summary>
        public void TransactionBegin()
        {
            //如果连接未打开，则开启它
            if (_Conn.State == ConnectionState.Closed)
            {
                // Opened here so BeginTransaction has a live connection; a connection that is
                // already open is reused.
                _Conn.Open();
            }
            OleDbTransaction tran = _Conn.BeginTransaction();
            // One command is bound to the transaction. Later calls keep using it, because
            // CreateCommand does nothing while _IsTransaction is true.
            _Command = new OleDbCommand();
            _Command.Connection = _Conn;
            _Command.Transaction = tran;
            _IsTransaction = true;
        }
        /// <summary>
        /// 提交事务
        /// </summary>
        public void TransactionCommit()
        {
            // With no active transaction, nothing is committed, but Dispose still closes the
            // connection and resets the instance.
            if (_IsTransaction)
            {
                this._Command.Transaction.Commit();
            }
            Dispose();
        }
        /// <summary>
        /// 回滚事务
        /// </summary>
        public void TransactionRollback()
        {
            if (_IsTransaction)
            {
                this._Command.Transaction.Rollback();
            }
            Dispose();
        }

        /// <summary>
        /// 如果不是事务，则执行此步骤(注意，避免多次调用->在构造中调用此方法->只是_command为null,_conn打开)
        /// </summary>
        private void CreateCommand()
        {
            // Inside a transaction the shared command and its open connection are kept as they
            // are.
            if (!_IsTransaction)
            {
                if (_Conn.State == ConnectionState.Closed)
                {
                    _Conn.Open();
                }
                _Command = new OleDbCommand();
                _Command.Connection = _Conn;
            }
        }

        /// <summary>
        /// 关闭命令（关闭连接，清除参数）
        /// </summary>
        private void EndCommand(bool isDataReader = false)
        {
            // The connection stays open for a transaction, which still needs it, and for a reader,
            // which closes it itself when the reader is closed.
            if (this._IsTransaction | isDataReader)//如果是事务，或返回OleDbDataReader对象(值为true只有返回OleDbDataReader对象时)
            {

            }
            else
            {
                if (_Command.Connection.State == ConnectionState.Open)
                {
                    _Command.Connection.Close();
                }
            }
            // Parameters are cleared in every case, so a reused transaction command does not carry
            // one call's parameters into the next.
            _Command.Parameters.Clear();
        }

        /// <summary>
        /// Called after commit, after rollback and on every failure. It tears down the command, any
        /// transaction still attached to it and the connection, then leaves transaction mode.
        /// </summary>
        public void Dispose()
        {
            //执行dispose这个方法，则不是事务(不能确定cmd是否为null->)
            if (_Command != null)
            {
                // A transaction still on the command is rolled back, so a failure inside a
                // transaction undoes its earlier statements.
                if (_Command.Transaction != null)
                {
                    _Command.Transaction.Rollback();
                }
                _Command.Dispose();
            }
            if (_Conn != null)
            {
                if (_Conn.State == ConnectionState.Open)
                {
                    _Conn.Close();
                }
            }
            _IsTransaction = false;
            this._Connstr = null;
        }

        public int Execute(string sql, DbKeyValueList param)
        {
            try
            {
                CreateCommand();
                // Parameters are bound only when an '@' appears after the first character and a
                // list is given. For example, "select * from t where id=@id" with a list binds its
                // values, while the same SQL with a null list runs unbound.
                if (sql.IndexOf("@") > 0 && param != null)
                {
                    //去除sql里不包含的参数（编辑数据中已经不存在的字段，需要去除）
                    IDataParameter[] paraArray = DBConvertHelper.ConvertParameter(param, sql,DataBaseType.Access);
                    _Command.Parameters.AddRange(paraArray);
                }
                _Command.CommandText = sql;
                int ret = _Command.ExecuteNonQuery();
                EndCommand();
                return ret;
            }
            catch (Exception ex)
            {
                Dispose();
                // The new exception keeps only the original message, with the SQL put in front;
                // the original exception type is not kept.
                throw new Exception("sql:" + sql + ",error：" + ex.Message);
            }

        }



        /// <summary>
        /// Returns an open reader that the caller has to close. Outside a transaction, closing it
        /// also closes the connection.
        /// </summary>
        public IDataReader GetReader(string sql, DbKeyValueList param)
        {
            try
            {
                CreateCommand();
                _Command.CommandText = sql;
                if (sql.IndexOf("@") > 0 && param != null)
                {
                    IDataParameter[] paraArray = DBConvertHelper.ConvertParameter(param, sql,DataBaseType.Access);
                    _Command.Parameters.AddRange(paraArray);
                }
                //执行sql并获取OleDbDataReader
                CommandBehavior cmdBehavior = CommandBehavior.CloseConnection;
                //如果是事务，则不自动关闭连接
                if (_IsTransaction)
                {
                    cmdBehavior = CommandBehavior.Default;
                }
                IDataReader idr = _Command.ExecuteReader(cmdBehavior);
                //如果是事务，则此时命令关闭时，关闭的是OleDbDataReader对象，而不是连接
                EndCommand(true); //true，则关闭命令时，不关闭连接
                return idr;
            }
            catch (Exception ex)
            {
                Dispose();
                throw new Exception("sql:" + sql + ",error：" + ex.Message);
            }

        }

        public DataTable GetDataTable(string sql, DbKeyValueList param)
        {
            try
            {
                CreateCommand();
                _Command.CommandText = sql;
                if (sql.IndexOf("@") > 0 && param != null)
                {
                    IDataParameter[] paraArray = DBConvertHelper.ConvertParameter(param, sql, DataBaseType.Access);
                    _Command.Parameters.AddRange(paraArray);
                }
                OleDbDataAdapter adapter = new OleDbDataAdapter(_Command);
                DataSet ds = new DataSet();

                // The connection is already open, so Fill leaves it open and EndCommand closes it
                // afterwards.
                adapter.Fill(ds);

                EndCommand();
                // Only the first table of the DataSet is returned.
                return ds.Tables[0];
            }
            catch (Exception ex)
            {
                Dispose();
                throw new Exception("sql:" + sql + ",error：" + ex.Message);
            }

        }

        public object GetField(string sql,DbKeyValueList param)
        {
            try
            {
                CreateCommand();
                _Command.CommandText = sql;
                if (sql.IndexOf("@") > 0 && param != null)
                {
                    IDataParameter[] paraArray = DBConvertHelper.ConvertParameter(param, sql, DataBaseType.Access);
                    _Command.Parameters.AddRange(paraArray);
                }
                // ExecuteScalar reads the first column of the first row. It gives null when no row
                // comes back and DBNull.Value when the value is NULL; after the check below, both
                // reach the caller as null.
                object o = _Command.ExecuteScalar();
                //如果没有返回值，则返回null代替DBNull.Value
                if (o == DBNull.Value)
                    o = null;

                EndCommand();
                return o;
            }
            catch (Exception ex)
            {
                Dispose();
                throw new Exception("sql:" + sql + ",error：" + ex.Message);
            }

        }



        /// <summary>
        /// 获取表结构
        /// </summary>
        public DataTable GetSchemaTable(string table)
        {
            try
            {
                CreateCommand();
                // FillSchema loads column metadata only and no rows. The table name is put
                // straight into the SQL inside brackets.
                _Command.CommandText = "select * from [" + table + "] where id=0";
                OleDbDataAdapter adapter = new OleDbDataAdapter(_Command);
                DataTable dt = new DataTable();
                adapter.FillSchema(dt, SchemaType.Source);


                EndCommand();
                return dt;
            }
            catch (Exception ex)
            {
                Dispose();
                throw new Exception("error：" + ex.Message);
            }
        }


        public List<string> GetTables()
        {
            try
            {
                var result = new List<string>();
                CreateCommand();
                // contains just table definitions
                var schemaTable = _Command.Connection.GetSchema("Tables");

                foreach (DataRow row in schemaTable.Rows)
                {
                    // In the OLE DB Tables schema, column 2 is the table name and column 3 the
                    // type. Only rows of type TABLE are kept, so views and system tables are left
                    // out.
                    if (row[3].ToString() == "TABLE")
                        result.Add(row[2].ToString());
                }

                EndCommand();
                return result;
            }
            catch (Exception ex)
            {
                Dispose();
                throw new Exception("error：" + ex.Message);
            }
        }
        public bool TableIsExists(string table)
        {
            // Reads the full table list on every call and compares names without regard to case.
            var tables = this.GetTables();

            foreach (var item in tables)
            {
                if (table.Equals(item, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 检查列是否存在
        /// </summary>
        public bool ColumnIsExists(string table, string columeName)
        {
            // A missing table makes GetSchemaTable throw rather than this method returning false.
            var schemaTable = GetSchemaTable(table);
            for (int j = 0; j < schemaTable.Columns.Count; j++)
            {
                DataColumn dc = schemaTable.Columns[j];
                string fieldname = dc.ColumnName;
                if (fieldname.Equals(columeName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 创建一个表
        /// </summary>
        public void CreateTable(string name, IEnumerable<TableColumnInfo> dataColumnInfoList)
        {
            var sb = new StringBuilder();
            // Every table starts with an auto-incrementing id primary key. The given columns
            // follow in their given order, each as text produced by TableColumnInfoTransform.
            sb.Append("create table [" + name + "]([id] AUTOINCREMENT(1,1) primary key NOT NULL");
            var dataCI = new TableColumnInfoTransform();
            // DateTime defaults use Access's now() function.
            dataCI.DateTimeDefault = "now()";
            foreach (var item in dataColumnInfoList)
            {
                sb.Append(dataCI.Transform(item));
            }
            sb.Append(")");
            this.Execute(sb.ToString(), null);
        }

        public void CreateColumn(string tableName, TableColumnInfo dataColumnInfo)
        {
            var dataCI = new TableColumnInfoTransform();
            dataCI.DateTimeDefault = "now()";
            var sql = "alter table [" + tableName + "] add " + dataCI.Transform(dataColumnInfo);
            this.Execute(sql, null);
        }


        // Drop

        /// <summary>
        /// 如果指定的表和列不存在将导致ErrorCode异常
        /// </summary>
        public void DropTable(string name)
        {
            var sql = "drop table [" + name + "]";
            this.Execute(sql, null);
        }

        public void DropColumn(string tableName, string name)
        {
            //删除列前需要先删除该列的默认值约束
            this.RemoveColumnDefaultValue(tableName, name);


            var sql = " alter table [" + tableName + "] drop column [" + name + "]";
            this.Execute(sql, null);
        }

        public void RenameTable(string name, string targetName)
        {
            throw new Exception("未实现");
        }
        public void RenameColumn(string tableName, string name, string targetName)
        {
            throw new Exception("未实现");
        }

        public void AlterColumn(string tableName, TableColumnInfo dataColumnInfo)
        {
            var dataCI = new TableColumnInfoTransform();
            dataCI.DateTimeDefault = "now()";
            var sql = "alter table [" + tableName + "] alter column " + dataCI.Transform(dataColumnInfo);
            // When the new definition text contains " default ", the old constraint named after
            // the column is dropped first.
            if (sql.IndexOf(" default ") > 0)
            {
                this.RemoveColumnDefaultValue(tableName, dataColumnInfo.Name);
            }
            this.Execute(sql, null);
        }

        public void AlterColumnDefaultValue(string tableName, TableColumnInfo tableColumnInfo)
        {
            throw new Exception("未实现");
        }

        public void RemoveColumnDefaultValue(string table, string field)
        {
            // The constraint name is taken to be the field name itself.
            var sql = $"alter table [{table}] drop constraint " + field;
            try
            {
                CreateCommand();
                _Command.CommandText = sql;
                _Command.ExecuteNonQuery();
                EndCommand();
            }
            catch
            {
                // Errors are swallowed, for example when no such constraint exists, and the
                // instance is not disposed. EndCommand runs only when a command exists to clear.
                if (_Command != null)
                {
                    EndCommand();
                }
            }
        }
    }
}
