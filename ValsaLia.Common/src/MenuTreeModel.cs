/*
 * Recursive tree node: each node carries its checked state, its MenuItemModel entries and child
 * nodes of the same type.
 */
using System.Collections.Generic;

namespace ValsaLia.Common
{
    public class MenuTreeModel
    {
        public int Id { get; set; }
        public bool Checked { get; set; }
        /// <summary>
        /// 页面操作权限
        /// </summary>
        public IEnumerable<MenuItemModel> MenuItem { get; set; }
        public IEnumerable<MenuTreeModel> Children { get; set; }
    }
}
