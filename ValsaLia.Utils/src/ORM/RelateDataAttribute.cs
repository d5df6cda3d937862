using System;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 关联值标注
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class RelateDataAttribute:Attribute
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="valueKey">键值，也就是作为一个Key来标记</param>
        /// <param name="relateKey">关联依赖条件，也就是主表的主键字段
        /// 比如：tablename=TestTable,relateKey=TestTableId
        ///orm最终会生成sql：ORM.GetAllList("TestTableId in (select TestTableId from TestTable where {sqlCondition}) ",param,"TestTableId"); //第三个参数是字段的过滤
        /// </param>
        /// <param name="listSyncLoad">列表时同步加载，非独立查询(union操作)，性能会高些，默认为true</param>
        /// <param name="detailSyncLoad">详情时同步加载，非独立查询(union操作)，性能会高些，默认为true</param>
        /// <param name="sqlCondition">附加查询条件，比如IsDel=0</param>
        /// <param name="orderBy">引用数据的排序，比如“Id asc,Sort desc”</param>
        /// <returns></returns>
        public RelateDataAttribute(string valueKey, string relateKey = "Id",
            bool listSyncLoad=true,bool detailSyncLoad=true,
            string sqlCondition = null ,string orderBy=null)

        {
            // ValueKey has no default and should name the key that marks this relation.
            this.ValueKey = valueKey;
            // Defaults to "Id"; this is the main-table key used in the generated "in (select ...)"
            // filter.
            this.RelateKey = relateKey;
            // Both sync-load flags default to true here, unlike SubdataAttribute, where they
            // default to false.
            this.ListSyncLoad = listSyncLoad;
            this.DetailSyncLoad = detailSyncLoad;
            // SqlCondition and OrderBy are plain SQL fragments kept as given, so they should never
            // carry user input.
            this.SqlCondition = sqlCondition;
            this.OrderBy = orderBy;
        }

        /// <summary>
        /// 标记的键值，也作为关联标记值
        /// </summary>
        public string ValueKey { get; set; }

        /// <summary>
        /// 关联主表依赖条件
        /// </summary>
        public string RelateKey { get; set; }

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
