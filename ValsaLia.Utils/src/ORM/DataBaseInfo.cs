using System;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 数据库类
    /// </summary>
    [Serializable]
    public class DataBaseInfo
    {
        /// <summary>
        /// 数据库服务器
        /// </summary>
        public string DbServer { get; set; }

        /// <summary>
        /// 数据库名称
        /// </summary>
        public string DbName { get; set; }

        /// <summary>
        /// 数据库登录名
        /// </summary>
        public string DbUser { get; set; }

        /// <summary>
        /// 数据库密码
        /// </summary>
        public string DbPassword { get; set; }
    }
}
