using System;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 修改，添加限制
    /// 需要排除自增长ID标名
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ModifyAttribute : System.Attribute
    {

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="allowAdd">允许添加时修改的字段</param>
        /// <param name="allowEdit">允许编辑时修改的字段</param>
        public ModifyAttribute(bool allowAdd = true, bool allowEdit = true)
        {
            // Both flags default to true, so adding the attribute with no arguments leaves the
            // property writable on add and on edit.
            this.AllowAdd = allowAdd;
            this.AllowEdit = allowEdit;
        }

        /// <summary>
        /// 允许添加时修改
        /// </summary>
        public bool AllowAdd { get; set; }

        /// <summary>
        /// 允许编辑时修改的字段
        /// </summary>
        public bool AllowEdit { get; set; }
    }
}
