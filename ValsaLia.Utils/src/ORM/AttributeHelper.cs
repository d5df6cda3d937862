using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using ValsaLia.Utils.ORM.PropertyDescriptor;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 读取实体的映射特性（[Table]、[Column]、[NotMapped]、[Search]、[Modify]、[Subdata]、[RelateData]、[AttachmentMapped]）
    /// </summary>
    public static class AttributeHelper
    {
        private static readonly ConcurrentDictionary<Type, IEnumerable<ModelFieldMapped>> _MappingCache = new ConcurrentDictionary<Type, IEnumerable<ModelFieldMapped>>();

        /// <summary>
        /// 表名：[Table("pa_x")]，没有时用类名
        /// </summary>
        public static string GetTableName(Type type)
        {
            var table = type.GetCustomAttribute<TableAttribute>(true);
            return table != null ? table.Name : type.Name;
        }

        /// <summary>
        /// 实体属性映射集合（跳过 [NotMapped]）
        /// </summary>
        public static IEnumerable<ModelFieldMapped> GetModelFieldMappingList(Type type)
        {
            return _MappingCache.GetOrAdd(type, t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead && p.CanWrite && p.GetCustomAttribute<NotMappedAttribute>(true) == null)
                .Select(p => CreateMapped(t, p)).ToList());
        }

        private static ModelFieldMapped CreateMapped(Type type, PropertyInfo p)
        {
            var isIEnumerable = p.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(p.PropertyType);
            var itemType = isIEnumerable && p.PropertyType.IsGenericType ? p.PropertyType.GetGenericArguments()[0] : p.PropertyType;
            var column = p.GetCustomAttribute<ColumnAttribute>(true);
            var mapped = new ModelFieldMapped
            {
                PropertyInfo = p,
                PropertyName = p.Name,
                PropertyType = p.PropertyType,
                FieldName = column?.Name ?? p.Name,
                ValueType = (Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType).Name,
                IsIEnumerable = isIEnumerable
            };
            var modify = p.GetCustomAttribute<ModifyAttribute>(true);
            if (modify != null)
            {
                mapped.AllowAdd = modify.AllowAdd;
                mapped.AllowEdit = modify.AllowEdit;
            }
            var search = p.GetCustomAttribute<SearchAttribute>(true);
            if (search != null)
            {
                mapped.SearchMappedDescriptor = new SearchMappedDescriptor { SearchTypeEnum = search.SearchType, SearchIgnoreEmpty = search.IgnoreEmpty };
            }
            var subdata = p.GetCustomAttribute<SubdataAttribute>(true);
            if (subdata != null)
            {
                mapped.PropertyType = itemType;
                mapped.SubdataMappedDescriptor = new SubdataMappedDescriptor { SubtableName = GetTableName(itemType), ForeignKey = subdata.ForeignKey, SyncDelete = subdata.SyncDelete,
                    SyncAdd = subdata.SyncAdd, SyncEdit = subdata.SyncEdit, DetailSyncLoad = subdata.DetailSyncLoad, ListSyncLoad = subdata.ListSyncLoad, SqlCondition = subdata.SqlCondition, OrderBy = subdata.OrderBy };
            }
            var relate = p.GetCustomAttribute<RelateDataAttribute>(true);
            if (relate != null)
            {
                mapped.RelateDataMappedDescriptor = new RelateDataMappedDescriptor
                {
                    ValueKeyPropertyInfo = type.GetProperty(relate.ValueKey),
                    RelateModelType = itemType,
                    RelateKey = relate.RelateKey,
                    DetailSyncLoad = relate.DetailSyncLoad,
                    ListSyncLoad = relate.ListSyncLoad,
                    SqlCondition = relate.SqlCondition,
                    OrderBy = relate.OrderBy
                };
            }
            var attachment = p.GetCustomAttribute<AttachmentMappedAttribute>(true);
            if (attachment != null)
            {
                mapped.AttachmentMappedDescriptor = new AttachmentMappedDescriptor
                {
                    AttachmentFieldName = attachment.FieldName,
                    FileListPropertyInfo = string.IsNullOrEmpty(attachment.FileListPropertyName) ? null : type.GetProperty(attachment.FileListPropertyName),
                    AttachmentFileListField = attachment.FileListField,
                    DetailSyncLoad = attachment.DetailSyncLoad,
                    ListSyncLoad = attachment.ListSyncLoad
                };
            }
            return mapped;
        }
    }
}
