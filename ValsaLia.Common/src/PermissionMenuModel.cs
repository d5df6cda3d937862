/*
 * Maps pa_permission_menu rows, tying a menu id to a role id and a member group id.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ValsaLia.Common
{
    [Table("pa_permission_menu")]
    public class PermissionMenuModel
    {
        public int Id { get; set; }
        public int MenuId { get; set; }
        public int RoleId { get; set; }
        public int MemberGroupId { get; set; }
    }
}
