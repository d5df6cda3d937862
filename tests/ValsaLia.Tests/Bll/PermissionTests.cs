using System.Linq;
using System.Threading;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using Xunit;
using Info = ValsaLia.Common.PermissionInformationModel;
using InfoType = ValsaLia.Common.InformationPermissionType;

namespace ValsaLia.Tests.Bll
{
    // Menu permissions (saved by PermissionMenuSetBLL, read by GetMenuPermissionBLL) and information
    // permissions (saved by PermissionInformationSetBLL, read by GetInformationPermissionBLL), each
    // cache refreshed after saving as the admin pages' filters do.
    [Collection("bll")]
    public class PermissionTests : BllTest
    {
        private static int _NextId = 1000;

        public PermissionTests(BllFixture fixture) : base(fixture)
        {
        }

        private static int NewId()
        {
            return Interlocked.Increment(ref _NextId);
        }

        private void SaveMenu(MenuPermissionType type, int targetId, int menuId, bool check, params int[] itemIds)
        {
            var items = itemIds.Select(c => new MenuItemModel { Id = System.Math.Abs(c), MenuId = menuId, Checked = c > 0 });
            var menu = new MenuTreeModel { Id = menuId, Checked = check, MenuItem = items.ToList() };
            Assert.Equal(1, new PermissionMenuSetBLL(type, Db).SaveSet(targetId, new[] { menu }).State);
            GetMenuPermissionBLL.UpdateCache();
        }

        private static bool MemberMay(int memberGroupId, string controller, string action, string method)
        {
            var user = new CurrentUser { MemberGroupId = memberGroupId };
            return new GetMenuPermissionBLL(MenuPermissionType.MemberGroup, user)
                .HasMenuItemPermissions("ValsaLia.Web.Areas.Member.Controllers", controller, action, method);
        }

        // Installed member menu items: 9 MyLogin/ModifyPassword GET and 11 its POST (menu 6); 5
        // MyLogin/Security GET, MyLogin's default item (menu 4). A negative id saves the item unchecked.
        [Fact]
        public void Member_group_may_run_only_the_menu_items_saved_for_it()
        {
            var group = NewId();
            SaveMenu(MenuPermissionType.MemberGroup, group, 6, true, 9, -11);
            Assert.True(MemberMay(group, "MyLogin", "ModifyPassword", "GET"));
            Assert.False(MemberMay(group, "MyLogin", "ModifyPassword", "POST"));
            Assert.False(MemberMay(NewId(), "MyLogin", "ModifyPassword", "GET"));
        }

        [Fact]
        public void An_action_without_a_menu_item_takes_its_controllers_default_item_or_is_open()
        {
            var group = NewId();
            SaveMenu(MenuPermissionType.MemberGroup, group, 4, true, 5);
            Assert.True(MemberMay(group, "MyLogin", "Unlisted", "GET"));
            Assert.False(MemberMay(NewId(), "MyLogin", "Unlisted", "GET"));
            Assert.True(MemberMay(NewId(), "Unlisted", "Index", "GET"));
        }

        [Fact]
        public void Administrator_gets_the_menus_of_each_of_its_role_ids_matched_whole()
        {
            int role = NewId(), other = role % 100;
            SaveMenu(MenuPermissionType.AdminRole, role, 1, true);
            SaveMenu(MenuPermissionType.AdminRole, other, 2, true);
            var user = new CurrentUser { RoleIds = "3," + role };
            var menus = new GetMenuPermissionBLL(MenuPermissionType.AdminRole, user).GetMenuPermissionList();
            Assert.Equal(new[] { 1 }, menus.Select(c => c.MenuId));
        }

        // AdminMenuItemBLL.HasPermissions: an administrator that is no super admin runs a controller and
        // action only through a menu item saved for one of its roles.
        [Fact]
        public void Administrator_has_only_the_menu_item_permissions_of_its_roles()
        {
            var items = new AdminMenuItemBLL(Db);
            dynamic item = items.GetList().First();
            var role = NewId();
            SaveMenu(MenuPermissionType.AdminRole, role, (int)item.MenuId, true, (int)item.Id);
            string controller = item.Controller, action = item.Action;
            Assert.True(items.HasPermissions(new CurrentUser { IsAdministrator = true, RoleIds = role.ToString() }, controller, action));
            Assert.False(items.HasPermissions(new CurrentUser { IsAdministrator = true, RoleIds = NewId().ToString() }, controller, action));
        }

        private int NewInfoTable()
        {
            var id = Insert("pa_info_table", "name", Unique("info_"), "siteId", 1);
            DbCacheHelper.Remove("pa_info_table");
            return id;
        }

        private void SaveInfo(InfoType type, Info model, byte open = 1)
        {
            model.Open = open;
            Assert.Equal(1, new PermissionInformationSetBLL(type, Db).Save(model).State);
            GetInformationPermissionBLL.UpdateCache();
        }

        private Info Permission(InfoType type, CurrentUser user, int table)
        {
            return new GetInformationPermissionBLL(type, user).GetPermission(table, Db);
        }

        [Fact]
        public void Administrators_own_information_permission_wins_over_its_departments()
        {
            int table = NewInfoTable(), uid = NewId(), department = NewId();
            SaveInfo(InfoType.Administrator, new Info { Uid = uid, InfoTableId = table, CanAdd = 1 });
            SaveInfo(InfoType.Department, new Info { DepartmentId = department, InfoTableId = table, CanEdit = 1 });

            var own = Permission(InfoType.Administrator, new CurrentUser { Uid = uid, DepartmentId = department }, table);
            Assert.Equal(new[] { 1, 0 }, new int[] { own.CanAdd, own.CanEdit });
            var colleague = Permission(InfoType.Administrator, new CurrentUser { Uid = NewId(), DepartmentId = department }, table);
            Assert.Equal(new[] { 0, 1 }, new int[] { colleague.CanAdd, colleague.CanEdit });
        }

        [Fact]
        public void Departments_information_permission_wins_over_the_member_groups()
        {
            int table = NewInfoTable(), department = NewId(), group = NewId();
            SaveInfo(InfoType.Department, new Info { DepartmentId = department, InfoTableId = table, CanEdit = 1 });
            SaveInfo(InfoType.MemberGroup, new Info { MemberGroupId = group, InfoTableId = table, CanDelete = 1 });

            var inDepartment = Permission(InfoType.Department, new CurrentUser { DepartmentId = department, MemberGroupId = group }, table);
            Assert.Equal(new[] { 1, 0 }, new int[] { inDepartment.CanEdit, inDepartment.CanDelete });
            var elsewhere = Permission(InfoType.Department, new CurrentUser { DepartmentId = NewId(), MemberGroupId = group }, table);
            Assert.Equal(new[] { 0, 1 }, new int[] { elsewhere.CanEdit, elsewhere.CanDelete });
        }

        [Fact]
        public void Administrator_without_a_department_does_not_take_a_member_groups_permission()
        {
            int table = NewInfoTable(), group = NewId();
            SaveInfo(InfoType.MemberGroup, new Info { MemberGroupId = group, InfoTableId = table, CanAdd = 1 });
            var permission = Permission(InfoType.Administrator, new CurrentUser { Uid = NewId(), MemberGroupId = group }, table);
            Assert.Equal(new[] { 0, 0 }, new int[] { permission.Id, permission.CanAdd });
        }

        [Fact]
        public void Saving_an_information_permission_replaces_the_targets_row_and_closing_it_removes_it()
        {
            int table = NewInfoTable(), department = NewId();
            SaveInfo(InfoType.Department, new Info { DepartmentId = department, InfoTableId = table, CanAdd = 1 });
            SaveInfo(InfoType.Department, new Info { DepartmentId = department, InfoTableId = table, CanEdit = 1 });
            var row = GetInformationPermissionBLL.GetInformationPermissionList().Single(c => c.InfoTableId == table);
            Assert.Equal(new[] { 0, 1 }, new int[] { row.CanAdd, row.CanEdit });

            SaveInfo(InfoType.Department, new Info { DepartmentId = department, InfoTableId = table }, 0);
            Assert.DoesNotContain(GetInformationPermissionBLL.GetInformationPermissionList(), c => c.InfoTableId == table);
        }
    }
}
