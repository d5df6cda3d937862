using System;
using System.Reflection;
using ValsaLia.Utils.ORM.PropertyDescriptor;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 实体属性与数据库字段的映射
    /// </summary>
    public class ModelFieldMapped
    {
        public PropertyInfo PropertyInfo { get; set; }
        public string PropertyName { get; set; }
        public Type PropertyType { get; set; }
        /// <summary>
        /// 数据库字段名
        /// </summary>
        public string FieldName { get; set; }
        /// <summary>
        /// 值类型名（如 String、Int32、DateTime）
        /// </summary>
        public string ValueType { get; set; }
        public bool IsIEnumerable { get; set; }
        public bool AllowAdd { get; set; } = true;
        public bool AllowEdit { get; set; } = true;
        public bool IsSearchMapped => SearchMappedDescriptor != null;
        public bool IsSubDataMapped => SubdataMappedDescriptor != null;
        public bool IsRelateDataMapped => RelateDataMappedDescriptor != null;
        public bool IsAttachmentMapped => AttachmentMappedDescriptor != null;
        public SearchMappedDescriptor SearchMappedDescriptor { get; set; }
        public SubdataMappedDescriptor SubdataMappedDescriptor { get; set; }
        public RelateDataMappedDescriptor RelateDataMappedDescriptor { get; set; }
        public AttachmentMappedDescriptor AttachmentMappedDescriptor { get; set; }
    }
}
