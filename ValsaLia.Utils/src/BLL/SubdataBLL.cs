using ValsaLia.Utils.ORM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ValsaLia.Utils.BLL
{
    /// <summary>
    /// 子数据维护类（[Subdata] 标记的属性：外键字段指向主表 id）
    /// </summary>
    public class SubdataBLL
    {
        static readonly MethodInfo GetListDataMethod = typeof(SubdataBLL).GetMethod("GetListData", BindingFlags.Static | BindingFlags.NonPublic);
        static readonly MethodInfo SaveListDataMethod = typeof(SubdataBLL).GetMethod("SaveListData", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>
        /// 读取子数据到属性（详情按 DetailSyncLoad，列表按 ListSyncLoad）
        /// </summary>
        public static void SetSubdata<T>(DataBaseContext dbContext, T tModel, int id, bool isDetail = true) where T : class, new()
        {
            if (id <= 0) return;
            var mappedList = dbContext.DbSet<T>().ModelFieldMappingList.Where(c => c.IsSubDataMapped
                && (isDetail ? c.SubdataMappedDescriptor.DetailSyncLoad : c.SubdataMappedDescriptor.ListSyncLoad));
            foreach (var item in mappedList)
            {
                var descriptor = item.SubdataMappedDescriptor;
                var condition = descriptor.ForeignKey + "=" + id;
                if (!string.IsNullOrEmpty(descriptor.SqlCondition)) condition += " and " + descriptor.SqlCondition;
                var list = GetListDataMethod.MakeGenericMethod(item.PropertyType).Invoke(null, new object[] { dbContext, condition, descriptor.OrderBy });
                item.PropertyInfo.SetValue(tModel, list);
            }
        }

        /// <summary>
        /// 保存子数据（add 按 SyncAdd，edit 按 SyncEdit）：外键设为主表 id，id 大于 0 的更新，其余新增
        /// </summary>
        public static TipsInfo AddOrEditSubdata<T>(DataBaseContext dbContext, T tModel, int id, string action) where T : class, new()
        {
            var isAdd = "add".Equals(action, StringComparison.OrdinalIgnoreCase);
            var mappedList = dbContext.DbSet<T>().ModelFieldMappingList.Where(c => c.IsSubDataMapped
                && (isAdd ? c.SubdataMappedDescriptor.SyncAdd : c.SubdataMappedDescriptor.SyncEdit));
            foreach (var item in mappedList)
            {
                var list = item.PropertyInfo.GetValue(tModel) as IEnumerable;
                if (list == null) continue;
                SaveListDataMethod.MakeGenericMethod(item.PropertyType).Invoke(null, new object[] { dbContext, list, item.SubdataMappedDescriptor.ForeignKey, id });
            }
            return new TipsInfo();
        }

        private static List<SubModelType> GetListData<SubModelType>(DataBaseContext dbContext, string condition, string orderBy) where SubModelType : class, new()
        {
            IGetListData<SubModelType> getListData = new GetListDataBLL<SubModelType>(dbContext);
            getListData.QueryCondition = condition;
            getListData.OrderBy = string.IsNullOrEmpty(orderBy) ? "id asc" : orderBy;
            return getListData.GetList(null).ToList();
        }

        private static void SaveListData<SubModelType>(DataBaseContext dbContext, IEnumerable list, string foreignKey, int id) where SubModelType : class, new()
        {
            var type = typeof(SubModelType);
            var foreignKeyProperty = type.GetProperty(foreignKey, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            var idProperty = type.GetProperty("Id", BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            var dbSet = dbContext.DbSet<SubModelType>();
            foreach (SubModelType model in list)
            {
                foreignKeyProperty.SetValue(model, id);
                if (Convert.ToInt32(idProperty.GetValue(model)) > 0) dbSet.Update(model);
                else dbSet.Insert(model);
            }
        }
    }
}
