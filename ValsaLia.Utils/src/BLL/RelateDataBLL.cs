/*
 * Fills a model's related-data properties by querying other model types through the same
 * DataBaseContext. SetRelateData picks the relate-mapped fields from the DbSet's mapping list and
 * reads the key value or values through ValueKeyPropertyInfo. The related type is known only at
 * run time, so it calls the private generic GetData or GetListData through reflection with
 * MakeGenericMethod. GetData matches one row with a bound "@relateKey" parameter, and GetListData
 * matches many rows with an IN list. Both add the descriptor's SqlCondition with "and" and pass
 * OrderBy through unchanged.
 */
using ValsaLia.Utils.ORM;
using ValsaLia.Utils.ORM.PropertyDescriptor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ValsaLia.Utils.BLL
{
    /// <summary>
    /// 关联数据维护类
    /// </summary>
    public class RelateDataBLL
    {
        /// <summary>
        /// These are resolved once in the static constructor. If GetMethod finds no match they stay
        /// null, and the first Invoke then throws NullReferenceException.
        /// </summary>
        static MethodInfo GetListDataMethod;
        static MethodInfo GetDataMethod;
        static RelateDataBLL()
        {
            // GetMethod needs the exact parameter types in order, so this Type array must change
            // whenever GetData's or GetListData's signature changes. Optional parameters count
            // too, which is why Invoke passes all five arguments.
            GetDataMethod = typeof(RelateDataBLL).GetMethod("GetData", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(DataBaseContext),typeof(string), typeof(int), typeof(string), typeof(string) }, null);
            GetListDataMethod = typeof(RelateDataBLL).GetMethod("GetListData", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(DataBaseContext), typeof(string), typeof(IEnumerable<int>), typeof(string), typeof(string) }, null);
        }
        /// <summary>
        /// 设置关联数据内容
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dbContext"></param>
        /// <param name="tModel"></param>
        /// <param name="isDetail"></param>
        public static void SetRelateData<T>(DataBaseContext dbContext, T tModel, bool isDetail = true) where T : class, new()
        {
            IEnumerable<ModelFieldMapped> relateMappedFieldList = dbContext.DbSet<T>().ModelFieldMappingList.Where(c => c.IsRelateDataMapped);
            // This uses the same flag choice as attachments: DetailSyncLoad for detail views,
            // ListSyncLoad for list views.
            if (isDetail)
            {
                relateMappedFieldList = relateMappedFieldList.Where(c => c.RelateDataMappedDescriptor.DetailSyncLoad);
            }
            else
            {
                relateMappedFieldList = relateMappedFieldList.Where(c => c.RelateDataMappedDescriptor.ListSyncLoad);
            }
            foreach (var item in relateMappedFieldList)
            {
                PropertyInfo valueKeyPropertyInfo = item.RelateDataMappedDescriptor.ValueKeyPropertyInfo;
                Type relateModelType = item.RelateDataMappedDescriptor.RelateModelType;
                string relateKey = item.RelateDataMappedDescriptor.RelateKey;
                string sqlCondition = item.RelateDataMappedDescriptor.SqlCondition;
                string orderBy = item.RelateDataMappedDescriptor.OrderBy;
                // IsIEnumerable sets the shapes. On the list path the key property must hold an
                // IEnumerable<int> and the target receives a sequence of the related type. On the
                // single path the key must box an int and the target receives one model.
                if (item.IsIEnumerable)
                {
                    IEnumerable<int> value = (IEnumerable<int>)valueKeyPropertyInfo.GetValue(tModel, null);
                    // Exceptions thrown inside the invoked method reach the caller wrapped in
                    // TargetInvocationException.
                    object relativeModel = GetListDataMethod.MakeGenericMethod(relateModelType).Invoke(null, new object[] { dbContext, relateKey, value,sqlCondition,orderBy });
                    item.PropertyInfo.SetValue(tModel, relativeModel);
                }
                else
                {
                    int value = (int)valueKeyPropertyInfo.GetValue(tModel, null);
                    object relativeModel = GetDataMethod.MakeGenericMethod(relateModelType).Invoke(null, new object[] { dbContext, relateKey, value, sqlCondition, orderBy });
                    item.PropertyInfo.SetValue(tModel, relativeModel);
                }
            }
        }
        /// <summary>
        /// 获取单条数据
        /// </summary>
        /// <typeparam name="RelativeModelType"></typeparam>
        /// <param name="relateKey"></param>
        /// <param name="value"></param>
        /// <param name="sqlCondition"></param>
        /// <returns></returns>
        private static RelativeModelType GetData<RelativeModelType>(DataBaseContext dbContext, string relateKey, int value, string sqlCondition = null, string orderBy = null) where RelativeModelType : class, new()
        {
            IGetDetailData<RelativeModelType> getData = new GetDetailDataBLL<RelativeModelType>(dbContext);
            // Example: relateKey "DeptId" with sqlCondition "IsDeleted=0" gives "DeptId=
            // @relateKey and IsDeleted=0", and the anonymous object binds value to @relateKey.
            string sqlWhere = relateKey + "= @relateKey";
            if (!string.IsNullOrEmpty(sqlCondition))
            {
                sqlWhere = sqlWhere + " and " + sqlCondition;
            }
            return getData.GetData(sqlWhere, orderBy, new { relateKey = value });
        }

        /// <summary>
        /// 获取列表数据
        /// </summary>
        /// <typeparam name="subModelType"></typeparam>
        /// <param name="relateKey"></param>
        /// <param name="valueList"></param>
        /// <param name="sqlCondition"></param>
        /// <returns></returns>
        private static IEnumerable<subModelType> GetListData<subModelType>(DataBaseContext dbContext, string relateKey, IEnumerable<int> valueList, string sqlCondition = null, string orderBy = null) where subModelType : class, new()
        {
            // An empty key list returns an empty list without running a query, so the invalid text
            // "in ()" is never built.
            if (valueList.Count() <= 0)
            {
                return new List<subModelType>();
            }
            // Example: relateKey "Id" with values 3, 7, 9 gives "Id in (3,7,9)". The ints are joined
            // straight into the text rather than bound as parameters.
            string newSqlCondition = relateKey + " in (" + String.Join(",", valueList) + ")";
            if (!string.IsNullOrEmpty(sqlCondition))
            {
                newSqlCondition = newSqlCondition + " and " + sqlCondition;
            }
            // QueryCondition and OrderBy are set on the query object before GetList is called.
            IGetListData<subModelType> getListData = new GetListDataBLL<subModelType>(dbContext);
            getListData.QueryCondition = newSqlCondition;
            getListData.OrderBy = orderBy;
            return getListData.GetList(null);
        }
    }
}
