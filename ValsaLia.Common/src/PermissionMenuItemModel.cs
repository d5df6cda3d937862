/*
 * Maps pa_permission_menu_item rows, tying a menu id and menu item id to a role id and a member
 * group id.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ValsaLia.Common
{
    [Table("pa_permission_menu_item")]
    public class PermissionMenuItemModel
    {
        public int Id { get; set; }
        public int MenuId { get; set; }
        public int MenuItemId { get; set; }
        public int RoleId { get; set; }
        public int MemberGroupId { get; set; }
    }
}
