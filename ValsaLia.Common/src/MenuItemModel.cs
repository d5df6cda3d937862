/*
 * Holds an id, a menu id and a checked flag; it has no table mapping.
 */
namespace ValsaLia.Common
{
    /// <summary>
    /// 菜单操作类
    /// </summary>
    public class MenuItemModel
    {
        public int Id { get; set; }
        public int MenuId { get; set; }
        public bool Checked { get; set; }
    }
}
