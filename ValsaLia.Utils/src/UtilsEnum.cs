namespace ValsaLia.Utils
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DataBaseType
    {
        Empty = 0,
        MsSql = 1,
        Access = 2,
        Oracle = 3,
        MySql = 4
    }

    /// <summary>
    /// 事务状态
    /// </summary>
    public enum TransactionStateEnum
    {
        NotEnabled = 0,
        Beign = 1,
        Commited = 2,
        RollBack = 3
    }

    /// <summary>
    /// 数据库列类型（SQL Server 类型名）
    /// </summary>
    public enum ColumnDataType
    {
        BigInt,
        Int,
        SmallInt,
        TinyInt,
        Decimal,
        Float,
        NVarChar,
        VarChar,
        NChar,
        Char,
        DateTime,
        Date,
        Time
    }

    /// <summary>
    /// 查询方式
    /// </summary>
    public enum SearchTypeEnum
    {
        /// <summary>模糊查询 like</summary>
        Fuzzyquery,
        /// <summary>精确查询 =</summary>
        PreciseQuery,
        /// <summary>in 查询</summary>
        InQuery,
        /// <summary>范围查询 between</summary>
        RangeQuery
    }

    /// <summary>
    /// 日志类型（同义的名称取同一个值）
    /// </summary>
    public enum WebLogTypeEnum
    {
        Other = 0,
        ElseLog = Other,
        Msg = Other,
        错误日志 = 1,
        错误 = 错误日志,
        Error = 错误日志,
        ERROR = 错误日志,
        ErrorLog = 错误日志,
        Fail = 错误日志,
        系统运行错误日志 = 错误日志,
        系统异常 = 2,
        Exception = 系统异常,
        SystemException = 系统异常,
        Login = 3,
        LoginIn = Login,
        LoginOut = 4,
        后台管理操作日志 = 5,
        Admin = 后台管理操作日志,
        管理后台 = 6,
        BackendVisit = 管理后台,
        OPERATE_LOG = 7,
        Insert = OPERATE_LOG,
        导出 = OPERATE_LOG,
        Application = 8,
        Web = Application,
        系统操作日志 = 9,
        SYSTEM = 系统操作日志,
        Task = 10,
        在线升级日志 = 11,
        L07003 = 在线升级日志
    }

    /// <summary>
    /// TipsInfo.State 的取值
    /// </summary>
    public enum TipsState
    {
        Error = 0,
        Success = 1
    }

    /// <summary>
    /// 会员账号状态（pa_member.state）
    /// </summary>
    public enum UserState
    {
        Enable = 1
    }

    /// <summary>
    /// 常量
    /// </summary>
    public static class AppConst
    {
        /// <summary>
        /// 数据操作结果（TipsInfo.State）
        /// </summary>
        public enum DataState
        {
            Fail = 0,
            Success = 1
        }
    }

    /// <summary>
    /// 栏目类型（pa_column.columnType）
    /// </summary>
    public enum ColumnTypeEnum
    {
        Home = 0,
        Data = 1,
        Link = 2,
        OnePage = 3
    }

    /// <summary>
    /// 连接字符串名（web.config connectionStrings）
    /// </summary>
    public enum DbConnectionEnum
    {
        Default
    }

    /// <summary>
    /// http状态码
    /// </summary>
    public enum HttpCodeEnum
    {
        OK = 200,
        客户端请求未授权 = 401,
        Unauthorized = 客户端请求未授权,
        _401Unauthorized = 客户端请求未授权,
        服务器理解请求但拒绝处理它 = 403,
        Forbidden = 服务器理解请求但拒绝处理它,
        _403Forbidden = 服务器理解请求但拒绝处理它,
        服务器无法根据客户端请求的内容特性完成请求 = 406,
        NotAcceptable = 服务器无法根据客户端请求的内容特性完成请求,
        InternalServerError = 500
    }
}
