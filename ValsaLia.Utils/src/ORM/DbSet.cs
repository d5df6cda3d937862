/*
 * Runs SQL through Dapper against the one table mapped to entity type T. The constructor reads T's
 * table name and field mappings once. Each method then puts the schema in front of the table name
 * when a schema is set, builds its SQL with BuildSqlHelper or by joining strings, and runs it on
 * the stored connection and transaction with the stored timeout. A method called without param
 * uses a shared DynamicParameters object instead. Most of those methods then call
 * DisposeDbParamter, which drops that object when the init flag is set, so preset parameters reach
 * only one such statement. The connection is not opened or closed here.
 */
using Dapper;
using ValsaLia.Utils.ORM.PropertyDescriptor;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 数据库上下文（与数据库保持连接，请手动关闭连接！）
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DbSet<T> where T : class, new()
    {
        /// <summary>
        /// 数据库连接
        /// </summary>
        IDbConnection _IDbConnection;
        /// <summary>
        /// 数据库事务
        /// </summary>
        IDbTransaction _IDbTransaction;
        /// <summary>
        /// 每次执行sql语句的超时时间（单位：秒）
        /// </summary>
        int? _CommandTimeout;
        /// <summary>
        /// 数据库参数
        /// </summary>
        DynamicParameters _DynamicDbParameters;
        /// <summary>
        /// 是否已初始化参数
        /// </summary>
        bool _ExecutedInitDbParamter;
        /// <summary>
        /// 缓存时间（单位：分钟）
        /// </summary>
        double _CacheMinutes;
        /// <summary>
        /// 数据库架构
        /// </summary>
        string _Schema;
        /// <summary>
        /// 数据库表名
        /// </summary>
        string _TableName;
        /// <summary>
        /// 实体映射关系集合
        /// </summary>
        IEnumerable<ModelFieldMapped> _ModelFieldMappingList;
        /// <summary>
        /// 模型类型
        /// </summary>
        System.Type _ModelType;

        /// <summary>
        /// DbSetTable
        /// </summary>
        /// <param name="dbConnection">数据库连接</param>
        /// <param name="Schema">数据库架构</param>
        /// <param name="dbTransaction">数据库事务</param>
        /// <param name="commandTimeout">每次执行sql语句的超时时间</param>
        /// <param name="dynamicDbParameters">初始化数据库参数</param>
        /// <param name="cacheMinutes">缓存时间</param>
        /// <param name="executedInitDbParamter">初始化解析语句参数（传true时，会为每次参数赋值查询都进行初始化，传false需自行初始化）</param>
        internal DbSet(IDbConnection dbConnection, string Schema,IDbTransaction dbTransaction = null, int? commandTimeout = null, DynamicParameters dynamicDbParameters = null, double cacheMinutes = 0, bool executedInitDbParamter = true)
        {
            // The caller's connection, transaction and parameter object are stored as given, and
            // the instance keeps using them for its lifetime without disposing any of them.
            _IDbConnection = dbConnection;
            _IDbTransaction = dbTransaction;
            _CommandTimeout = commandTimeout;
            _DynamicDbParameters = dynamicDbParameters;
            _ExecutedInitDbParamter = executedInitDbParamter;
            _Schema = Schema;

            // The table name and mappings are resolved from T's attributes once per instance and
            // reused by every call; the TableName and ModelFieldMappingList properties return
            // these stored values.
            _ModelType = typeof(T);
            _TableName = AttributeHelper.GetTableName(_ModelType);
            _ModelFieldMappingList = AttributeHelper.GetModelFieldMappingList(_ModelType);
            _CacheMinutes = cacheMinutes;
        }

        /// <summary>
        /// 实体类型
        /// </summary>
        public System.Type ModelType
        {
            get
            {
                return _ModelType;
            }
        }

        /// <summary>
        /// 数据库表名
        /// </summary>
        public string TableName
        {
            get
            {
                return _TableName;
            }
        }

        /// <summary>
        /// 实体映射关系集合
        /// </summary>
        public IEnumerable<ModelFieldMapped> ModelFieldMappingList
        {
            get
            {
                return _ModelFieldMappingList;
            }
        }

        /// <summary>
        /// 执行查询，返回第一行第一列的值
        /// </summary>
        /// <param name="field">查询的字段，例子：count(*)</param>
        /// <param name="condition">查询条件，例子：editor=@editor</param>
        /// <param name="param">参数，例子：new { editor = editor }</param>
        /// <returns></returns>
        public Ttype ExecuteScalar<Ttype>(string field, string condition = null, object param = null) where Ttype : struct
        {
            // A null or empty field throws before any SQL is built and before the shared
            // parameters are read or cleared.
            if (string.IsNullOrEmpty(field))
            {
                throw new System.Exception("无效的field参数！");
            }

            // A param passed by the caller wins; only without one are the shared parameters used,
            // and these are null after an earlier call has cleared them.
            if (param == null)
            {
                param = _DynamicDbParameters;
            }

            //处理架构
            string tableName = _TableName;
            // With schema dbo and table User this gives dbo.User, and without a schema the bare
            // table name is used; IsExists and the Delete and single-field Update methods use the
            // bracketed form instead.
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = _Schema + "." + tableName;
            }

            string sql = BuildSqlHelper.CreateSelectSql(tableName, field, condition);

            // Returns the first column of the first row converted to Ttype. If the query throws,
            // DisposeDbParamter is not reached and the shared parameters stay set.
            var o = SqlMapper.ExecuteScalar<Ttype>(_IDbConnection, sql, param, _IDbTransaction, commandTimeout: _CommandTimeout);
            DisposeDbParamter();

            return o;
        }

        /// <summary>
        /// 查询是否存在
        /// </summary>
        /// <param name="condition">条件</param>
        /// <param name="param">条件参数</param>
        /// <returns></returns>
        public bool IsExists(string condition = null, object param = null)
        {
            if (param == null)
            {
                param = _DynamicDbParameters;
            }

            //处理架构
            string tableName = "[" + _TableName + "]";
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = "[" + _Schema + "]." + tableName;
            }

            // The T-SQL batch returns 1 as soon as one row matches the condition and 0 otherwise,
            // so no rows are counted or loaded.
            string sql = "if exists(select top 1 * from " + tableName + " " + BuildSqlHelper.FormatCondition(condition) + ") select 1 else select 0";
            var count = SqlMapper.ExecuteScalar<int>(_IDbConnection, sql, param, _IDbTransaction, commandTimeout: _CommandTimeout);
            DisposeDbParamter();

            // Any result other than 1, which here can only be 0, maps to false.
            if (count != 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="condition">查询条件，例子：id=@id</param>
        /// <param name="orderBy">排序条件</param>
        /// <param name="param">参数，例子：new { id = id }</param>
        /// <returns></returns>
        public T QueryFirst(string condition = null, string orderBy = null, object param = null)
        {
            if (param == null)
            {
                param = _DynamicDbParameters;
            }

            //处理架构
            string tableName = _TableName;
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = _Schema + "." + tableName;
            }

            // The trailing 1 limits the generated select to one row, and orderBy decides which row
            // that is when several match.
            string sql = BuildSqlHelper.CreateSelectSql<T>(tableName, condition, orderBy, 1);

            // QueryFirstOrDefault gives null when no row matches, since T is a reference type.
            var o = SqlMapper.QueryFirstOrDefault<T>(_IDbConnection, sql, param, _IDbTransaction, commandTimeout: _CommandTimeout);
            DisposeDbParamter();

            return o;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="id">编号</param>
        /// <returns></returns>
        public T Find(int id)
        {
            //处理架构
            string tableName = _TableName;
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = _Schema + "." + tableName;
            }

            // The condition is fixed to id=@id, so the mapped table needs an id column.
            string sql = BuildSqlHelper.CreateSelectSql<T>(tableName, "id=@id");

            // Find builds its own anonymous parameter object, so it neither reads nor clears the
            // shared parameters.
            object param = new { id = id };
            return SqlMapper.QueryFirstOrDefault<T>(_IDbConnection, sql, param, _IDbTransaction, commandTimeout: _CommandTimeout);
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <param name="orderBy">排序条件</param>
        /// <param name="showNumber">显示条数(sqlserver有效) 零或空为显示全部</param>
        /// <param name="param">sql参数</param>
        /// <returns></returns>
        public IEnumerable<T> Query(string condition = null, string orderBy = null, int? showNumber = null, object param = null)
        {

            if (param == null)
            {
                param = _DynamicDbParameters;
            }

            //处理架构
            string tableName = _TableName;
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = _Schema + "." + tableName;
            }

            var sql = BuildSqlHelper.CreateSelectSql<T>(tableName, condition, orderBy, showNumber);

            // The true argument makes Dapper buffer the rows, so every row is in memory before the
            // method returns.
            var list = SqlMapper.Query<T>(_IDbConnection, sql, param, _IDbTransaction, true, _CommandTimeout);
            DisposeDbParamter();

            return list;
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="pageInfo">分页信息</param>
        /// <param name="condition">查询条件，例子：name like @name</param>
        /// <param name="orderBy">排序条件，例子：id desc</param>
        /// <param name="param">sql参数，例子：new { name = "%aaa%" }</param>
        /// <returns></returns>
        public IEnumerable<T> PagingQuery(PageInfo pageInfo, string condition = null, string orderBy = null, object param = null)
        {

            if (param == null)
            {
                param = _DynamicDbParameters;
            }

            // The column list for the page query comes from T's mapping, while the count query
            // below selects only count(1).
            string fields = BuildSqlHelper.GetSelectFields<T>();

            //处理架构
            string tableName = _TableName;
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = _Schema + "." + tableName;
            }

            // The count and the page query use the same condition and param, so RecordCount
            // reflects the same filter as the returned rows.
            var sql = BuildSqlHelper.CreateSelectSql(tableName, "count(1) as co", condition);

            var iRecordCount = SqlMapper.ExecuteScalar<int>(_IDbConnection, sql, param, _IDbTransaction, commandTimeout: _CommandTimeout);
            int pagesize = pageInfo.PageSize;
            // Rounds up: 25 records with PageSize 10 gives 25 % 10 = 5, so 25 / 10 + 1 = 3 pages,
            // while 20 records gives exactly 2. A PageSize of 0 throws DivideByZeroException here.
            int pagecount = iRecordCount % pagesize == 0 ? iRecordCount / pagesize : iRecordCount / pagesize + 1;
            // pageInfo is changed in place, so the caller reads RecordCount, PageCount and any
            // clamped CurrentPage back from the object it passed in.
            pageInfo.RecordCount = iRecordCount;
            pageInfo.PageCount = pagecount;
            // A page past the end is clamped to the last one, so CurrentPage 5 with 3 pages
            // becomes 3. With 0 records PageCount is 0 and any positive CurrentPage becomes 0;
            // values below 1 are not raised.
            if (pageInfo.CurrentPage > pagecount)
            {
                pageInfo.CurrentPage = pagecount;
            }

            // The page SQL is built after clamping, so it uses the adjusted CurrentPage.
            sql = BuildSqlHelper.CreateSelectSql(tableName, fields, condition, orderBy, pageInfo);

            var list = SqlMapper.Query<T>(_IDbConnection, sql, param, _IDbTransaction, true, _CommandTimeout);
            // Clearing waits until after both queries because the count and the page query share
            // the same parameters.
            DisposeDbParamter();

            return list;
        }

        /// <summary>
        ///  获取数据（利用缓存）
        /// </summary>
        /// <param name="orderBy">排序条件</param>
        /// <returns></returns>
        public IEnumerable<T> CacheQuery(string orderBy = null)
        {

            string tableName = _TableName;
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = _Schema + "." + tableName;
            }

            // The key depends only on the schema-qualified table name and not on orderBy, so every
            // later call gets the ordering of the first load until the entry expires.
            string key = tableName + "_model_cache";
            IEnumerable<T> model = CacheHelper.Get<IEnumerable<T>>(key);
            // An empty result is a non-null sequence and is cached like any other; only a missing
            // entry triggers a reload.
            if (model == null)
            {
                // Runs with no condition, so the whole table is loaded and cached for
                // _CacheMinutes.
                model = Query(orderBy: orderBy);
                // Query above ran with param null, so it used and then cleared the shared
                // parameters just as a direct Query call would.
                CacheHelper.Add(key, model, _CacheMinutes);
            }

            return model;
        }

        /// <summary>
        /// 插入数据(T属性上标记了[Key]并且是自增值，则新增后给该属性赋值自增值)
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public int Insert(T param)
        {
            // Passing null for limitField leaves the choice of columns to CreateInsertSql.
            return Insert(param, null);
        }


        /// <summary>
        /// 插入数据(T属性上标记了[Key]并且是自增值，则新增后给该属性赋值自增值)
        /// </summary>
        /// <param name="param">数据实体</param>
        /// <param name="limitField">允许插入的字段</param>
        /// <returns></returns>
        public int Insert(T param, IEnumerable<string> limitField)
        {
            //处理架构
            string tableName = _TableName;
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = _Schema + "." + tableName;
            }

            string sql = BuildSqlHelper.CreateInsertSql<T>(tableName, limitField);
            // SCOPE_IDENTITY returns the identity value created in the same scope, so the batch's
            // scalar result is the new row's identity converted to int rather than a row count.
            sql += ";select CONVERT(int,SCOPE_IDENTITY())";

            // Dapper binds the insert values from T's properties; the fifth positional argument is
            // the command timeout. Insert neither uses nor clears the shared parameters.
            return SqlMapper.ExecuteScalar<int>(_IDbConnection, sql, param, _IDbTransaction, _CommandTimeout);
        }

        /// <summary>
        /// 按编号删除数据
        /// </summary>
        /// <param name="id">编号</param>
        /// <returns></returns>
        public int Delete(int id)
        {
            //处理架构
            string tableName = "[" + _TableName + "]";
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = "[" + _Schema + "]." + tableName;
            }

            // The schema and table are bracketed separately, as in [schema].[table].
            // This is the same form used by IsExists and the condition-based Delete.
            string sql = "delete from " + tableName + " where [id]=@id";

            // Returns the number of rows deleted, which is 0 when no row has that id.
            return SqlMapper.Execute(_IDbConnection, sql, new { id = id }, _IDbTransaction, _CommandTimeout);
        }

        /// <summary>
        /// 根据条件删除数据
        /// </summary>
        /// <param name="condition">条件，注意语法，要写where关键字</param>
        /// <param name="param">sql参数</param>
        /// <returns></returns>
        public int Delete(string condition, object param = null)
        {
            if (param == null)
            {
                param = _DynamicDbParameters;
            }

            // The result of FormatCondition is appended after the table name, separated by a
            // single space.
            condition = BuildSqlHelper.FormatCondition(condition);

            //处理架构
            string tableName = "[" + _TableName + "]";
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = "[" + _Schema + "]." + tableName;
            }

            string sql = "delete from " + tableName + " " + condition;

            // This Delete does not call DisposeDbParamter, so shared parameters it used stay set
            // for the next call.
            return SqlMapper.Execute(_IDbConnection, sql, param, _IDbTransaction, _CommandTimeout);
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="field">更新的字段名</param>
        /// <param name="fieldValue">更新的字段值</param>
        /// <param name="condition">更新的条件，例子：where id=@Wid</param>
        /// <param name="param">参数</param>
        /// <returns></returns>
        public int Update(string field, object fieldValue, string condition, DynamicParameters param = null)
        {
            if (param == null)
            {
                param = _DynamicDbParameters;
            }

            condition = BuildSqlHelper.FormatCondition(condition);

            //处理架构
            string tableName = "[" + _TableName + "]";
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = "[" + _Schema + "]." + tableName;
            }

            // The column name is bracketed, and the new value is always bound through the @field
            // parameter.
            string sql = "update " + tableName + " set [" + field + "]=@field " + condition;
            // Without any parameters, a new set holding only fieldValue is made. When the set has
            // no entry named field (compared ignoring case), fieldValue is added to that same
            // object, which may be the shared one. When it already has such an entry, that value
            // is written and fieldValue is ignored.
            if (param == null)//无参数转字段参数
            {
                param = new DynamicParameters();
                param.Add("field", fieldValue);

            }
            else if (param.ParameterNames.Where(c => c.Equals("field", System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault() == null)//有参数，但不存在对应的参数（转字段参数）
            {
                param.Add("field", fieldValue);
            }

            // Returns the rows affected. DisposeDbParamter then drops the shared set, including
            // any field entry added to it above.
            int iCount = Dapper.SqlMapper.Execute(_IDbConnection, sql, param, _IDbTransaction, _CommandTimeout);
            DisposeDbParamter();

            return iCount;
        }


        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="fields">要更新的字段集合[key：字段名称，value：字段值]</param>
        /// <param name="condition">更新的条件，例子：where id=@id</param>
        /// <param name="param">参数</param>
        /// <returns></returns>
        public int Update(IDictionary<string, object> fields, string condition, DynamicParameters param = null)
        {
            if (param == null)
            {
                param = _DynamicDbParameters;
            }

            // An empty dictionary returns 0 before any SQL runs, and the shared parameters are
            // left as they were.
            if (fields.Count() == 0)
            {
                return 0;
            }

            DbKeyValueList dicParam = new DbKeyValueList();
            DbKeyValueList updateFields = new DbKeyValueList();
            // Copies the dictionary into a DbKeyValueList, the form that CreateUpdateSql accepts.
            foreach (var item in fields)
            {
                updateFields.Add(item.Key, item.Value);
            }

            //处理架构
            string tableName = _TableName;
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = _Schema + "." + tableName;
            }

            // CreateUpdateSql returns the SQL and fills dicParam with the parameter names and
            // values the SQL expects for the new column values.
            string sql = BuildSqlHelper.CreateUpdateSql(tableName, updateFields, condition, out dicParam);
            // Reached when neither the caller nor the shared state supplied parameters, so the
            // generated values go into a fresh set.
            if (param == null)
            {
                param = new DynamicParameters();
            }
            foreach (var item in dicParam)
            {
                // A generated parameter is added only when the set has no entry with the same
                // name, compared ignoring case, so an existing entry with a matching name keeps
                // its own value.
                if (param.ParameterNames.Where(c => c.Equals(item.Key, System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault() == null)
                {
                    param.Add(item.Key, item.Value);
                }
            }

            // Returns the rows affected; the shared parameters, which may now also hold the added
            // update values, are then cleared when the flag is set.
            int iCount = Dapper.SqlMapper.Execute(_IDbConnection, sql, param, _IDbTransaction, _CommandTimeout);
            DisposeDbParamter();

            return iCount;
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="param">参数，需含有更新条件主键的属性</param>
        /// <returns></returns>
        public int Update(T param)
        {
            //处理架构
            string tableName = _TableName;
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = _Schema + "." + tableName;
            }

            // The key condition is fixed to id=@id, so the entity must expose an id property;
            // Dapper binds it and the other mapped properties from the entity. Rows affected are
            // returned and the shared parameters are not touched.
            string sql = BuildSqlHelper.CreateUpdateSql<T>(tableName, "id=@id");

            return Dapper.SqlMapper.Execute(_IDbConnection, sql, param, _IDbTransaction, _CommandTimeout);
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="param">参数</param>
        /// <param name="limitFields">允许更新的字段，字段写法如：a,b,c</param>  
        /// <returns></returns>
        public int Update(T param, IEnumerable<string> limitFields)
        {
            //处理架构
            string tableName = _TableName;
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = _Schema + "." + tableName;
            }

            // Same id=@id condition, but only the columns named in limitFields are written.
            string sql = BuildSqlHelper.CreateUpdateSql<T>(tableName, limitFields, "id=@id");

            return Dapper.SqlMapper.Execute(_IDbConnection, sql, param, _IDbTransaction, _CommandTimeout);
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="param">参数</param>
        /// <param name="limitFields">允许更新的字段，字段写法如：a,b,c</param>  
        /// <param name="condition">条件，例子：where id=@id</param>
        /// <returns></returns>
        public int Update(T param, IEnumerable<string> limitFields, string condition)
        {
            //处理架构
            string tableName = _TableName;
            if (!string.IsNullOrEmpty(_Schema))
            {
                tableName = _Schema + "." + tableName;
            }

            // Every parameter in the caller's condition must be a property of param, because no
            // other parameter source is passed to Dapper.
            string sql = BuildSqlHelper.CreateUpdateSql<T>(tableName, limitFields, condition);

            return Dapper.SqlMapper.Execute(_IDbConnection, sql, param, _IDbTransaction, _CommandTimeout);
        }


        /// <summary>
        /// 执行语句后置处理
        /// </summary>
        void DisposeDbParamter()
        {
            // With the flag true, shared parameters last for one statement, and later calls
            // without param bind none. With false, the same set is kept and reused by every later
            // call.
            if (_ExecutedInitDbParamter)
            {
                //清理掉参数
                _DynamicDbParameters = null;
            }
        }
    }
}
