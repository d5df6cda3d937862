using System;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 下拉选项 Label and Value
    /// </summary>
    [Serializable]
    public class OptionsItem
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
        /// disabled
        /// </summary>
        public virtual bool disabled { get; set; }
    }



}
