namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 表列信息
    /// </summary>
    public class TableColumnInfo
    {

        /// <summary>
        /// 能否为空
        /// </summary>
        public bool CanNullValue { get; set; } = true;
        /// <summary>
        /// This constructor leaves CanNullValue true, matching the other constructor's default.
        /// </summary>
        public TableColumnInfo() { }

        /// <param name="name">名称</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="length">长度</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="canNullValue">能否为空</param>
        /// <param name="decimalAccuracy">小数精度 长度1,2 1代表总长度，2代表小数长度 例如 1,2 那么总长度就是 1.2 默认小数点功能取消，定义列的时候可以根据需要去定义</param>
        public TableColumnInfo(string name,
            ColumnDataType dataType = ColumnDataType.BigInt, int length = 0, object defaultValue = null, bool canNullValue = true, string decimalAccuracy = null)
        {
            // With only a name given, the column is a nullable BigInt with length 0, no default
            // value and no decimal accuracy.
            Name = name;
            DataType = dataType;
            DefaultValue = defaultValue;
            Length = length;
            DecimalAccuracy = decimalAccuracy;
            this.CanNullValue = canNullValue;
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 数据类型
        /// </summary>
        public ColumnDataType DataType { get; set; }
        /// <summary>
        /// 长度
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// 小数精度 长度1,2 1代表总长度，2代表小数长度 例如 1,2 那么总长度就是 1.2 默认小数点功能取消，定义列的时候可以根据需要去定义
        /// </summary>
        public string DecimalAccuracy { get; set; }
        /// <summary>
        /// 默认值
        /// </summary>
        public object DefaultValue { get; set; }
    }
}
