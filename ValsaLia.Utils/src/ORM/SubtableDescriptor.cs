using System;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 子表描述类
    /// </summary>
    public class SubtableDescriptor
    {
        /// <summary>
        /// 子表模型类型
        /// </summary>
        public Type SubtableModelType { get; set; }
        
        /// <summary>
        /// 子表名称
        /// </summary>
        public string SubtableName { get; set; }
        
        /// <summary>
        /// 外键字段名称
        /// </summary>
        public string ForeignKeyField { get; set; }
    }
}
