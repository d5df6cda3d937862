/*
 * Marks one entity property with how its attachments are mapped: which entity field holds the
 * attachment id, which property receives the attachment list, which attachment columns to query,
 * and whether list and detail queries load the attachments directly. The attribute applies to
 * properties only, at most once each, and derived classes do not inherit it.
 */
using System;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 附件映射属性 Attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class AttachmentMappedAttribute : Attribute
    {
        /// <summary>
        /// 附件映射关系
        /// </summary>
        /// <param name="fieldName">附件Id对应的实体字段名称</param>
        /// <param name="fileListPropertyName">附件列表在该实体中的属性名称</param>
        /// <param name="listSyncLoad">查询列表是否直接加载附件列表信息</param>
        /// <param name="detailSyncLoad">查询详情是否直接加载附件列表信息</param>
        /// <param name="fileListField">附件列表查询列，Name,Domain,Path,Thumbnail,Extension,Size,CreateDate,ObjectId,Status,Sort</param>
        public AttachmentMappedAttribute(string fieldName, string fileListPropertyName = null, bool listSyncLoad = false, bool detailSyncLoad = true, string fileListField = "Name,Domain,Path,Thumbnail")
        {
            // With only fieldName given, detail queries load attachments, list queries do not,
            // FileListPropertyName stays null, and the Name, Domain, Path and Thumbnail columns
            // are queried.
            this.FieldName = fieldName;
            this.FileListPropertyName = fileListPropertyName;
            this.FileListField = fileListField;
            this.ListSyncLoad = listSyncLoad;
            this.DetailSyncLoad = detailSyncLoad;
        }

        /// <summary>
        /// 附件Id对应的实体字段名称
        /// </summary>
        public string FieldName
        {
            get;
            set;
        }

        /// <summary>
        /// 附件列表属性名称
        /// </summary>
        public string FileListPropertyName { get; set; }

        /// <summary>
        /// 查询详情是否直接将附件对象包含在返回对象中
        /// </summary>
        public bool DetailSyncLoad { get; set; }

        /// <summary>
        /// 附件列表查询列，Name,Domain,Path,Thumbnail,Extension,Size,CreateDate,ObjectId,Status,Sort
        /// </summary>
        public string FileListField { get; set; }

        /// <summary>
        /// 查询列表是否直接加载附件列表信息
        /// </summary>
        public bool ListSyncLoad { get; set; }
    }
}
