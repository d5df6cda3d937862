using System.Collections;
using System.Collections.Generic;

namespace ValsaLia.Utils
{
    /// <summary>
    /// One classification group for popup data. Options is untyped so any option shape can be
    /// serialized.
    /// </summary>
    public class PopupDataClassify
    {
        /// <summary>
        /// 分类名
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 字段名
        /// </summary>
        public string Field { get; set; }

        /// <summary>
        /// 分类数据
        /// </summary>
        public IEnumerable<object> Options { get; set; }

        /// <summary>
        /// 级联选择
        /// </summary>
        public bool IsCascader { get; set; }

        /// <summary>
        /// 父子勾选不相关联
        /// </summary>
        public bool CheckStrictly { get; set; }

        /// <summary>
        /// 选中项
        /// </summary>
        public int SelectedValue { get; set; }
    }
    /// <summary>
    /// Popup list payload. Classify starts as an empty list so callers can add groups without a
    /// null check.
    /// </summary>
    public class PopupDataSorce
    {
        /// <summary>
        /// 弹出数据分类
        /// </summary>
        public ICollection<PopupDataClassify> Classify { get; set; } = new List<PopupDataClassify>();

        /// <summary>
        /// 弹出数据
        /// </summary>
        public PageInfo PageInfo { get; set; }

        /// <summary>
        /// 弹出数据
        /// </summary>
        public IEnumerable<object> Data { get; set; }
    }
}
