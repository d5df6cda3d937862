using System;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 检索条件类型
    /// 需要排除自增长ID标名
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class SearchAttribute : Attribute
    {

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="searchTypeEnum">检索类型</param>
        /// <param name="ignoreEmpty">对于字符类型的检索，是否忽略空值</param>
        public SearchAttribute(SearchTypeEnum searchTypeEnum, bool ignoreEmpty = true)
        {
            // SearchType has no default and must always be passed, whatever the property comment
            // says.
            this.SearchType = searchTypeEnum;
            // The constructor always sets IgnoreEmpty, so its initializer only matters when the
            // object is built in some other way.
            this.IgnoreEmpty = ignoreEmpty;
        }

        /// <summary>
        /// 检索的方式，大于，等于，小于，模糊，区间，等等，默认为模糊检索
        /// </summary>
        public SearchTypeEnum SearchType { get; set; }

        /// <summary>
        /// 对于字符类型的检索，是否忽略空值
        /// </summary>
        public bool IgnoreEmpty { get; set; } = true;
    }
}
