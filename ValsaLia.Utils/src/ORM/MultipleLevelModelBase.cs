using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 多层级数据模型基类
    /// </summary>
    public abstract class MultipleLevelModelBase<T>
        where T : class, new()
    {
        /// <summary>
        /// id
        /// </summary>
        public virtual int Id { get; set; }

        /// <summary>
        /// 父ID
        /// </summary>
        public virtual int ParentId { get; set; }

        /// <summary>
        /// 拥有的子集
        /// </summary>
        public virtual IEnumerable<T> children { get; set; }

        /// <summary>
        /// 是否有子集
        /// </summary>
        [NotMapped]
        public virtual bool hasChildren { get; set; }
    }
}
