using System;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 子集数据标注
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class SubdataAttribute:Attribute
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="foreignKey">关联子表的外键，比如：EmployeeOrders.EmployeeId，则foreignKey=EmployeeId</param>               
        /// <param name="syncDelete">主表删除时同步删除子表数据</param>
        /// <param name="listSyncLoad">列表时同步加载，非独立查询(union操作)，性能会高些，默认不加载</param>
        /// <param name="detailSyncLoad">详情时同步加载，非独立查询(union操作)，性能会高些，默认不加载</param>
        /// <param name="syncAdd">主表保存时同步添加子表数据</param>
        /// <param name="syncEdit">主表保存时同步修改子表数据</param>
        /// <param name="sqlCondition">附加查询条件</param>
        /// <param name="orderBy">关联数据的排序</param>       
        /// <returns></returns>
        public SubdataAttribute(string foreignKey, bool syncDelete = true,
            bool listSyncLoad=false,bool detailSyncLoad=false,
            bool syncAdd = false, bool syncEdit = false,
            string sqlCondition = null, string orderBy=null)
        {
            // ForeignKey names the column in the child table, not in the main table, e.g.
            // EmployeeId for EmployeeOrders.
            this.ForeignKey = foreignKey;            
            this.SyncAdd = syncAdd;
            // Only SyncDelete defaults to true, so child rows go with the main row unless it is
            // switched off.
            this.SyncDelete = syncDelete;
            this.SyncEdit = syncEdit;

            // Child data loads separately unless these flags are set; both default to false.
            this.ListSyncLoad = listSyncLoad;
            this.DetailSyncLoad = detailSyncLoad;

            this.SqlCondition = sqlCondition;
            this.OrderBy = orderBy;
        }

        /// <summary>
        /// 关联子表的外键，比如：EmployeeOrders.EmployeeId，则foreignKey=EmployeeId
        /// </summary>
        public string ForeignKey { get; set; }       

        /// <summary>
        /// 主表保存时同步添加子表数据
        /// </summary>
        public bool SyncAdd { get; set; }

        /// <summary>
        /// 主表删除时同步删除子表数据
        /// </summary>
        public bool SyncDelete { get; set; }

        /// <summary>
        /// 主表保存时同步修改子表数据
        /// </summary>
        public bool SyncEdit { get; set; }
     
        /// <summary>
        /// 详情时同步加载
        /// </summary>
        public bool DetailSyncLoad { get; set; }

        /// <summary>
        /// 列表时同步加载
        /// </summary>
        public bool ListSyncLoad { get; set; }

        /// <summary>
        /// 附加查询条件
        /// </summary>
        public string SqlCondition { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public string OrderBy { get; set; }
    }
}
