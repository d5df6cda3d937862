namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 数据库参数
    /// </summary>
    public class DbParameterInfo
    {
        /// <summary>
        /// 参数Key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 参数值
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// 参数长度
        /// </summary>
        public int Size { get; set; } = -1;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="size"></param>
        public DbParameterInfo(string key, object value, int size = -1)
        {
            // A size of -1 is the default and means no explicit length was set for this parameter.
            this.Key = key;
            this.Value = value;
            this.Size = size;
        }
    }
}
