using System;

namespace ValsaLia.Common
{
    /// <summary>
    /// 下拉列表选项
    /// </summary>
    [Serializable]
    public class OptionsDescriptor
    {
        /// <summary>
        /// 下拉列表选项值值
        /// </summary>
        public Object value { get; set; }

        /// <summary>
        /// 下拉列表选项框文本
        /// </summary>
        public string label { get; set; }   
    }
}
