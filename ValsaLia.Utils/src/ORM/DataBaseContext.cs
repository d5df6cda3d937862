/*
 * Holds the connection settings for one database and hands out the objects that run commands
 * against it. A DbSqlServer instance is created on first use from the provider name, the
 * connection string and the CommandTimeout current at that moment. The connection, transaction and
 * database info properties all read through it. The context tracks transaction state so that begin
 * and commit are checked in order. It also collects Dapper parameters, which DbSet<T> receives and
 * ExecutedHandel clears after a command. Dispose rolls back a transaction that is still open and
 * then disposes the instance.
 */
using Dapper;
using System;
using System.Data;
using System.Reflection;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 数据库上下文
    /// </summary>
    public class DataBaseContext : IDisposable
    {
        private IDbInstance _DbInstance;
        private string _Schema;
        private string _ProviderName;
        private string _ConnectionString;
        /// <summary>
        /// The DbType getter fills this from _ProviderName while it still equals
        /// DataBaseType.Empty.
        /// </summary>
        private DataBaseType _DbType;
        private Double _CacheMinutes;
        /// <summary>
        /// Starts as NotEnabled and moves to Beign, Commited or RollBack; Dispose resets it to
        /// NotEnabled.
        /// </summary>
        private TransactionStateEnum _TransactionState;
        /// <summary>
        /// 是否在每次提交后初始化数据库参数，FALSE可以缓存上次执行的参数进行执行操作
        /// </summary>
        public bool ExecutedInitDbParamter { get; set; } = true;
        /// <summary>
        /// 初始化数据库管理器
        /// </summary>
        /// <param name="providerName">数据库类型</param>
        /// <param name="connectionString">数据库连接串</param>
        /// <param name="cacheMinutes">默认缓存分钟数</param>
        public DataBaseContext(string providerName, string connectionString, double cacheMinutes = 0)
        {
            _TransactionState = TransactionStateEnum.NotEnabled;
            _ProviderName = providerName;
            _ConnectionString = connectionString;
            _CacheMinutes = cacheMinutes;
            // A cacheMinutes of zero or less falls back to 30, so the default 0 gives 30 while 15
            // stays 15. The CacheMinutes setter does not repeat this check.
            if (_CacheMinutes <= 0)
            {
                _CacheMinutes = 30;
            }
        }
        #region 事务
        /// <summary>
        /// 开启事务
        /// </summary>
        public IDbTransaction TransactionBegin()
        {
            // Only an open transaction blocks a new one, so TransactionBegin may be called again
            // after a commit or rollback.
            if (_TransactionState == TransactionStateEnum.Beign) throw new Exception("当前事务已开启，请勿重复调用TransactionBegin方法");
            this.DbInstance.TransactionBegin();
            _TransactionState = TransactionStateEnum.Beign;
            return DbInstance.DbTransaction;
        }
        /// <summary>
        /// 提交事务
        /// </summary>
        public void TransactionCommit()
        {
            // Commited is tested first so that a second commit reports that case. NotEnabled and
            // RollBack both report that no transaction was begun.
            if (_TransactionState == TransactionStateEnum.Commited) throw new Exception("当前事务已经提交，请勿重复调用TransactionCommit方法");
            if (_TransactionState != TransactionStateEnum.Beign) throw new Exception("当前事务还未开启，请先调用TransactionBegin方法");
            this.DbInstance.TransactionCommit();
            _TransactionState = TransactionStateEnum.Commited;
        }
        /// <summary>
        /// 回滚事务
        /// </summary>
        public void TransactionRollback()
        {
            // No state check is made here: the instance's rollback runs in any state, and the
            // state then becomes RollBack.
            this.DbInstance.TransactionRollback();
            _TransactionState = TransactionStateEnum.RollBack;
        }
        #endregion
        #region 默认缓存过期时间(分钟)
        /// <summary>
        /// 默认缓存过期时间(分钟)
        /// </summary>
        public double CacheMinutes
        {
            get { return _CacheMinutes; }
            set { _CacheMinutes = value; }
        }
        #endregion
        #region 当前连接的SCHEMA
        /// <summary>
        /// 当前连接的SCHEMA
        /// </summary>
        public string Schema
        {
            get { return _Schema; }
            set { _Schema = value; }
        }
        #endregion

        #region 执行超时时间
        /// <summary>
        /// 执行超时时间
        /// </summary>
        public Nullable<Int32> CommandTimeout { get; set; }

        #endregion
        #region DbSet<T>数据库集合操作
        /// <summary>
        /// DbSet<T>数据库集合操作
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public DbSet<T> DbSet<T>() where T : class, new()
        {
            // Each call builds a new DbSet<T> from the connection, schema, transaction, timeout,
            // parameter list and flags as they stand at this moment.
            return new DbSet<T>(DbConnection, Schema, DbTransaction, CommandTimeout, DbParamterList, CacheMinutes, ExecutedInitDbParamter);
        }
        #endregion
        #region 数据库操作类
        /// <summary>
        /// 数据库操作类
        /// </summary>
        internal IDbInstance DbInstance
        {
            get
            {
                if (_DbInstance == null)
                {
                    // The instance is created only once, and this getter passes no later
                    // CommandTimeout change to it. CommandTimeout must therefore be set before the
                    // first database access.
                    _DbInstance = new DbSqlServer(_ProviderName, _ConnectionString, this.CommandTimeout);
                }
                return _DbInstance;
            }
        }
        #endregion
        #region 获取当前数据库基本信息
        /// <summary>
        /// 获取当前数据库基本信息
        /// </summary>
        public DataBaseInfo DbInfo
        {
            get { return this.DbInstance.CurrentDataBaseInfo; }
        }
        #endregion
        #region 当前数据库事务
        /// <summary>
        /// 当前数据库事务
        /// </summary>
        public IDbTransaction DbTransaction
        {
            get { return DbInstance.DbTransaction; }
        }
        #endregion
        #region 当前数据库连接
        /// <summary>
        /// 当前数据库连接
        /// </summary>
        public IDbConnection DbConnection
        {
            get
            {
                return DbInstance.Conn;
            }
        }
        #endregion
        #region 判断数据库连接是否可用
        /// <summary>
        /// 判断数据库连接是否可用
        /// </summary>
        public bool ConnectionEnabled
        {
            get
            {
                bool enabled = false;
                try
                {
                    // Open and Close both act on the shared connection. The finally block closes
                    // it whether or not Open succeeded.
                    DbConnection.Open(); //打开通道，验证Web.Config中数据库连接字符串是否正确
                    enabled = true;
                }
                catch //连接失败 
                {
                    // Any exception from Open counts as an unusable connection.
                    enabled = false;
                }
                finally
                {
                    DbConnection.Close(); //关闭连接
                }
                return enabled;
            }
        }
        #endregion
        #region 事务状态
        /// <summary>
        /// 事务状态
        /// </summary>
        public TransactionStateEnum TransactionState { get { return _TransactionState; } }
        #endregion
        #region 数据库类型
        /// <summary>
        /// 数据库类型
        /// </summary>
        public DataBaseType DbType
        {
            get
            {
                if (_DbType == DataBaseType.Empty)
                {
                    // Only the first call computes the type; later calls return the stored value.
                    _DbType = GetDataBaseType(_ProviderName);
                }
                return _DbType;
            }
        }
        #endregion

        #region DbParamterList
        /// <summary>
        /// DbParamterList
        /// </summary>
        internal DynamicParameters DbParamterList { get; set; }
        #endregion

        #region 添加SQL参数
        /// <summary>
        /// 添加SQL参数
        /// </summary>
        /// <param name="paramterName"></param>
        /// <param name="value"></param>
        /// <param name="size"></param>
        public void AddDbParamter(string paramterName, object value, int size = -1)
        {
            if (DbParamterList == null) DbParamterList = new DynamicParameters();
            // DBNull is turned into null, which Dapper sends as a database NULL, and the size of
            // -1 is passed on as given.
            DbParamterList.Add(paramterName, value == DBNull.Value ? null : value, null, null, size);
        }
        #endregion
        #region 设置SQL参数
        /// <summary>
        /// 设置SQL参数
        /// </summary>
        /// <param name="paramterName"></param>
        /// <param name="value"></param>
        /// <param name="size"></param>
        public void SetDbParamter(string paramterName, object value, int size = -1)
        {
            // Clearing first leaves exactly this one parameter in the list.
            DbParamterList = null;
            this.AddDbParamter(paramterName, value, size);
        }
        #endregion
        #region 添加SQL参数
        /// <summary>
        /// 添加SQL参数
        /// </summary>
        /// <param name="obj"></param>
        public void AddDbParamter(object obj)
        {
            if (obj == null) return;
            // Every public property of the object's runtime type is read. A null value becomes
            // DBNull here, and AddDbParamter turns it back into null, so it is sent as NULL. For
            // example, new { Id = 1, Name = (string)null } adds Id = 1 and Name = NULL.
            PropertyInfo[] propertys = obj.GetType().GetProperties();
            foreach (PropertyInfo p in propertys)
            {
                object pValue = p.GetValue(obj);
                if (pValue == null) pValue = DBNull.Value;
                this.AddDbParamter(p.Name, pValue);
            }
        }
        #endregion
        #region 设置SQL参数
        /// <summary>
        /// 设置SQL参数
        /// </summary>
        /// <param name="obj"></param>
        public void SetDbParamter(object obj)
        {
            // The list is cleared before the null check, so SetDbParamter(null) leaves no
            // parameters at all.
            DbParamterList = null;
            if (obj == null) return;
            this.AddDbParamter(obj);
        }
        #endregion

        #region 获取数据库类型
        private DataBaseType GetDataBaseType(string providerName)
        {
            DataBaseType dataBaseType = DataBaseType.MsSql;
            // Matching is by substring, ignores case and runs in this order: a provider name
            // containing "Microsoft." is Access, then Oracle, then MySql. Everything else,
            // including "System.Data.SqlClient", counts as MsSql. A null providerName throws
            // NullReferenceException.
            if (providerName.IndexOf("Microsoft.", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                dataBaseType = DataBaseType.Access;
            }
            else if (providerName.IndexOf("System.Data.OracleClient", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                dataBaseType = DataBaseType.Oracle;
            }
            else if (providerName.IndexOf("MySql.Data.MySqlClient", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                dataBaseType = DataBaseType.MySql;
            }
            return dataBaseType;
        }
        #endregion
        #region ExecutedHandel
        /// <summary>
        /// 执行后的处理
        /// </summary>
        internal void ExecutedHandel()
        {
            // When ExecutedInitDbParamter is false, the parameters stay in place and the next
            // command uses them again.
            if (ExecutedInitDbParamter)
            {
                DbParamterList = null;
            }
        }
        #endregion
        #region 释放非托管资源
        /// <summary>
        /// 释放非托管资源
        /// </summary>
        public void Dispose()
        {
            if (_TransactionState == TransactionStateEnum.Beign)
            {
                this.TransactionRollback();
            }
            _TransactionState = TransactionStateEnum.NotEnabled;
            // Reading DbInstance creates a DbSqlServer if none exists yet, so disposing an unused
            // context constructs one first.
            DbInstance.Dispose();
        }
        #endregion
    }
}
