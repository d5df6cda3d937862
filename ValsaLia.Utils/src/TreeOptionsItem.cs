using System;
using System.Collections.Generic;

namespace ValsaLia.Utils
{
    /// <summary>
    /// Lower-case property names are kept so serialized output uses exactly label, value, disabled,
    /// parentValue and children.
    /// </summary>
    [Serializable]
    public class TreeOptionsItem
    {
        /// <summary>
        /// label
        /// </summary>
        public virtual string label { get; set; }
        /// <summary>
        /// value
        /// </summary>
        public virtual int value { get; set; }
        /// <summary>
        /// 禁用
        /// </summary>
        public virtual bool disabled { get; set; }

        /// <summary>
        /// 父级标志值
        /// </summary>
        public virtual int parentValue { get; set; }
        /// <summary>
        /// 子数据列表
        /// </summary>
        public virtual IEnumerable<TreeOptionsItem> children { get; set; }
    }
}
