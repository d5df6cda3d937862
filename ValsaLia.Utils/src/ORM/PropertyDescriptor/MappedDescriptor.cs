using System;
using System.Reflection;

namespace ValsaLia.Utils.ORM.PropertyDescriptor
{
    /// <summary>
    /// 查询映射（SearchAttribute）
    /// </summary>
    public class SearchMappedDescriptor
    {
        public SearchTypeEnum SearchTypeEnum { get; set; }
        public bool SearchIgnoreEmpty { get; set; }
    }

    /// <summary>
    /// 子表数据映射（SubdataAttribute）
    /// </summary>
    public class SubdataMappedDescriptor
    {
        public string SubtableName { get; set; }
        public string ForeignKey { get; set; }
        public bool SyncDelete { get; set; }
        public bool SyncAdd { get; set; }
        public bool SyncEdit { get; set; }
        public bool DetailSyncLoad { get; set; }
        public bool ListSyncLoad { get; set; }
        public string SqlCondition { get; set; }
        public string OrderBy { get; set; }
    }

    /// <summary>
    /// 关联数据映射（RelateDataAttribute）
    /// </summary>
    public class RelateDataMappedDescriptor
    {
        public PropertyInfo ValueKeyPropertyInfo { get; set; }
        public Type RelateModelType { get; set; }
        public string RelateKey { get; set; }
        public bool DetailSyncLoad { get; set; }
        public bool ListSyncLoad { get; set; }
        public string SqlCondition { get; set; }
        public string OrderBy { get; set; }
    }

    /// <summary>
    /// 附件映射（AttachmentMappedAttribute）
    /// </summary>
    public class AttachmentMappedDescriptor
    {
        public string AttachmentFieldName { get; set; }
        public PropertyInfo FileListPropertyInfo { get; set; }
        public string AttachmentFileListField { get; set; }
        public bool DetailSyncLoad { get; set; }
        public bool ListSyncLoad { get; set; }
    }
}
