using System.Collections.Generic;
using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// One filter category of the picker, tied to the record field named by Field; Options is
    /// untyped, so its element shape is set by whoever fills it.
    /// </summary>
    public class PopupDataClassify
    {
        /// <summary>
        /// 字段描述
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 字段
        /// </summary>
        public string Field { get; set; }

        /// <summary>
        /// 是否级联选择
        /// </summary>
        public bool IsCascader { get; set; }
        
        /// <summary>
        /// 是否可任意节点选择
        /// </summary>
        public bool CheckStrictly { get; set; }

        /// <summary>
        /// 分类数据
        /// </summary>
        public IEnumerable<object> Options { get; set; }

    }
    
    /// <summary>
    /// One picker response: a page of records plus filter categories. Classify starts as an empty
    /// list, not null, so callers can add to it directly; PageInfo and Data start null.
    /// </summary>
    public class PopupDataSorceModel
    {
        /// <summary>
        /// 分页信息
        /// </summary>
        public PageInfo PageInfo { get; set; }
        /// <summary>
        /// 分类数据
        /// </summary>
        public List<PopupDataClassify> Classify { get; set; } = new List<PopupDataClassify>();

        /// <summary>
        /// 数据
        /// </summary>
        public IEnumerable<object> Data { get; set; }
    }
}
