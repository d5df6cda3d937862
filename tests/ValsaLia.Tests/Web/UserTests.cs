using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using ValsaLia.Utils.ORM;
using Xunit;

namespace ValsaLia.Tests.Web
{
    // The super administrator manages members, groups, departments, administrators and their role's
    // menus; the online-user and lock lists; the member settings and the registration agreement.
    [Collection("site")]
    public class UserTests
    {
        public UserTests(SiteFixture site)
        {
            site.EnsureInstalled();
        }

        private static string Admin(string path)
        {
            return "/" + SiteFixture.AdminPath + "/" + path;
        }

        private static string Get(HttpClient browser, string path)
        {
            return browser.GetAsync(TestSite.Url(Admin(path))).Result.Content.ReadAsStringAsync().Result;
        }

        private static string Post(HttpClient browser, string path, Dictionary<string, string> form)
        {
            return SiteFixture.Post(browser, Admin(path), form);
        }

        private static HttpClient LogIn(string account, string password)
        {
            var browser = TestSite.Browser();
            Assert.Contains("\"State\":1", Post(browser, "login/", new Dictionary<string, string> { { "account", account }, { "password", password } }));
            return browser;
        }

        // Adds a member (group 1, department 1) and returns its id.
        private static string AddMember(HttpClient admin, string username, string password, string groupId = "1", string departmentId = "1")
        {
            var added = Post(admin, "Member/Add/", new Dictionary<string, string>
            {
                { "guid", username }, { "username", username }, { "password", password }, { "nickName", username },
                { "email", "" }, { "mobile", "" }, { "memberGroupId", groupId }, { "departmentId", departmentId }, { "state", "1" }
            });
            Assert.Contains("\"State\":1", added);
            return Regex.Match(added, "\"Data\":(\\d+)").Groups[1].Value;
        }

        // The member becomes an ordinary administrator of the role (by default role 1, the installer's ordinary role).
        private static void MakeAdministrator(HttpClient admin, string uid, string roleId = "1")
        {
            Assert.Contains("\"State\":1", Post(admin, "Administrator/Add/", new Dictionary<string, string>
            {
                { "uids", uid }, { "isSuperAdmin", "0" }, { "roleIds", roleId }, { "remark", "" }, { "adminSiteIds", "1" }, { "adminMemberGroupIds", "" }
            }));
        }

        private static string AddRole(HttpClient admin, string name)
        {
            var added = Post(admin, "Role/Add/", new Dictionary<string, string> { { "name", name }, { "remark", "" }, { "roleType", "1" } });
            Assert.Contains("\"State\":1", added);
            return Regex.Match(added, "\"Data\":(\\d+)").Groups[1].Value;
        }

        [Fact]
        public void Super_administrator_creates_a_group_a_department_and_a_member_in_them()
        {
            using (var admin = AdminTests.LoggedIn())
            {
                Assert.Contains("会员组", Get(admin, "MemberGroup/Index/"));
                var group = Post(admin, "MemberGroup/Add/", new Dictionary<string, string> { { "guid", "g10" }, { "name", "编辑组" }, { "remark", "" }, { "canReg", "1" }, { "rank", "2" } });
                var groupId = Regex.Match(group, "\"Data\":(\\d+)").Groups[1].Value;
                var department = Post(admin, "Department/Add/", new Dictionary<string, string> { { "guid", "d10" }, { "parentId", "1" }, { "name", "编辑部" }, { "isFinal", "1" }, { "xuhao", "2" } });
                var departmentId = Regex.Match(department, "\"Data\":(\\d+)").Groups[1].Value;
                Assert.Contains("\"sons\":[{\"id\":" + departmentId + ",\"name\":\"编辑部\",\"level\":2", Get(admin, "Department/GetTreeData/"));

                var id = AddMember(admin, "member10", "member123", groupId, departmentId);
                Assert.Contains("\"Id\":" + id + ",\"Username\":\"member10\",\"NickName\":\"member10\",\"Email\":\"\",\"Mobile\":\"\",\"MemberGroupId\":" + groupId + ",\"DepartmentId\":" + departmentId, Get(admin, "Member/ListData/"));
            }
        }

        [Fact]
        public void Roles_are_added_renamed_and_deleted_and_an_ordinary_administrator_opens_only_the_menu_its_role_was_given()
        {
            string deleted;
            using (var admin = AdminTests.LoggedIn())
            {
                Assert.Contains("<title>角色</title>", Get(admin, "Role/Index/"));
                var role = AddRole(admin, "角色10");
                deleted = AddRole(admin, "角色11");
                Assert.Contains("\"State\":1", Post(admin, "Role/Edit/", new Dictionary<string, string> { { "id", role }, { "name", "编辑角色10" }, { "remark", "" }, { "roleType", "1" } }));
                var list = Get(admin, "Role/ListData/");
                Assert.Contains("\"Id\":" + deleted + ",\"Name\":\"角色11\"", list);
                Assert.Contains("\"Id\":" + role + ",\"Name\":\"编辑角色10\"", list);
                foreach (var roleId in new[] { role, deleted })
                {
                    var id = Regex.Match(Get(admin, "RolePermissions/Index/?roleId=" + roleId), "name=\"id\" value=\"(\\d+)\"").Groups[1].Value;
                    // Menu 19 is 会员设置, items 153-156 its actions (AppData/Install.sql).
                    Assert.Contains("\"State\":1", Post(admin, "RolePermissions/Edit/", new Dictionary<string, string> { { "id", id }, { "MenuIds", "19" }, { "MenuItemIds", "153,154,155,156" } }));
                }
                MakeAdministrator(admin, AddMember(admin, "editor10", "editor123"), role);
                Assert.Contains("\"State\":1", Post(admin, "Role/Delete/", new Dictionary<string, string> { { "ids", deleted } }));
                Assert.DoesNotContain("角色11", Get(admin, "Role/ListData/"));
            }
            // The frame and the permission filter read a role's menus from the first two tables; the third keeps its form.
            using (var db = TestDb.Context("valsalia_test"))
            {
                Assert.Empty(db.Query("pa_permission_menu", "id", "roleId=" + deleted));
                Assert.Empty(db.Query("pa_permission_menu_item", "id", "roleId=" + deleted));
                Assert.Empty(db.Query("pa_role_permissions", "id", "roleId=" + deleted));
            }
            using (var editor = LogIn("editor10", "editor123"))
            {
                var frame = Get(editor, "");
                Assert.Contains("会员设置", frame);
                Assert.DoesNotContain("会员组", frame);
                Assert.Contains("<title>会员设置</title>", Get(editor, "MemberSet/Index/"));
                Assert.Contains("/e/HttpException/Forbidden/", Get(editor, "MemberGroup/Index/"));
                Assert.Contains("/e/HttpException/Forbidden/", Get(editor, "Member/Index/"));
            }
        }

        [Fact]
        public void Online_user_list_shows_the_sessions_of_both_administrators()
        {
            using (var admin = AdminTests.LoggedIn())
            {
                MakeAdministrator(admin, AddMember(admin, "online10", "online123"));
                using (LogIn("online10", "online123"))
                {
                    Assert.Contains("在线用户", Get(admin, "LoginingUser/Index/"));
                    var list = Get(admin, "LoginingUser/ListData/");
                    Assert.Contains("\"Username\":\"online10\"", list);
                    Assert.Contains("\"Username\":\"admin\"", list);
                }
            }
        }

        [Fact]
        public void Wrong_passwords_lock_the_account_until_it_is_unlocked_from_the_lock_list()
        {
            using (var admin = AdminTests.LoggedIn())
            {
                AddMember(admin, "locked10", "locked123");
                using (var browser = TestSite.Browser())
                {
                    // System.config: loginProtect ip, loginLockErrorTimes 5.
                    for (int i = 0; i < 5; i++)
                    {
                        Assert.Contains("账号或密码输入错误", Post(browser, "login/", new Dictionary<string, string> { { "account", "locked10" }, { "password", "wrong123" } }));
                    }
                    Assert.Contains("账号已被锁定", Post(browser, "login/", new Dictionary<string, string> { { "account", "locked10" }, { "password", "locked123" } }));
                }
                Assert.Contains("锁定用户", Get(admin, "MemberLock/Index/"));
                Assert.Contains("\"Username\":\"locked10\"", Get(admin, "MemberLock/ListData/"));
                Assert.Contains("\"State\":1", Post(admin, "MemberLock/Delete/", new Dictionary<string, string> { { "username", "locked10" } }));
                Assert.DoesNotContain("locked10", Get(admin, "MemberLock/ListData/"));
                // Not an administrator: the password is right and the lock is gone.
                Assert.Contains("当前账户不是管理员账户", Post(TestSite.Browser(), "login/", new Dictionary<string, string> { { "account", "locked10" }, { "password", "locked123" } }));
            }
        }

        [Fact]
        public void Member_login_and_registration_settings_and_the_agreement_are_saved_and_read_back()
        {
            using (var admin = AdminTests.LoggedIn())
            {
                var settings = new Dictionary<string, string>
                {
                    { "loginConfig.Open", "1" }, { "loginConfig.LoginType", "username,email" }, { "loginConfig.VerificationCode", "0" },
                    { "loginConfig.EmailTitle", "登录验证码" }, { "loginConfig.EmailContent", "您的登录验证码是：{0}" },
                    { "regConfig.Open", "1" }, { "regConfig.DefaultState", "1" }, { "regConfig.DefaultMemberGroupId", "1" }, { "regConfig.RegSuccessLogin", "1" },
                    { "regConfig.MobileFieldSet", "1" }, { "regConfig.EmailFieldSet", "1" }, { "regConfig.MobileOnlyOne", "1" }, { "regConfig.EmailOnlyOne", "1" },
                    { "regConfig.EmailTitle", "注册验证码" }, { "regConfig.EmailContent", "您的注册验证码是：{0}" },
                    { "findPassConfig.Open", "1" }, { "findPassConfig.FindByEmail", "1" }, { "findPassConfig.FindByMobile", "1" },
                    { "memberCenterConfig.HomeLink", "/member/home10/" }
                };
                Assert.Contains("\"State\":1", Post(admin, "MemberSet/Update/", settings));
                var page = System.Net.WebUtility.HtmlDecode(Get(admin, "MemberSet/Index/"));
                Assert.Contains("\"Open\":1,\"LoginType\":\"username,email\"", page);
                Assert.Contains("\"RegSuccessLogin\":1", page);
                Assert.Contains("\"HomeLink\":\"/member/home10/\"", page);

                var agreement = "请遵守本站的\"使用协议\"。\r\n第二行\r\n第三行";
                Assert.Contains("\"State\":1", Post(admin, "MemberSet/RegAgreement/", new Dictionary<string, string> { { "content", agreement } }));
                Assert.Contains(">" + agreement + "</textarea>", System.Net.WebUtility.HtmlDecode(Get(admin, "MemberSet/RegAgreement/")));
            }
        }

        [Fact]
        public void Backend_user_record_is_added_and_edited()
        {
            using (var admin = AdminTests.LoggedIn())
            {
                var uid = AddMember(admin, "backend10", "backend123");
                Assert.Contains("\"State\":1", Post(admin, "Admin/Add/", new Dictionary<string, string> { { "uids", uid }, { "roleId", "1" }, { "siteIds", "1" }, { "memberGroupIds", "" }, { "defaultSiteId", "1" }, { "remark", "b" } }));
                var id = Regex.Match(Get(admin, "Admin/ListData/"), "\"Id\":(\\d+),\"Uid\":" + uid + ",").Groups[1].Value;
                // The edit refreshes the user's login data inside the edit's own transaction.
                Assert.Contains("\"State\":1", Post(admin, "Admin/Edit/", new Dictionary<string, string> { { "id", id }, { "uid", uid }, { "roleId", "1" }, { "siteIds", "1" }, { "remark", "edited" }, { "guid", "b10" } }));
                Assert.Contains("\"Remark\":\"edited\"", Get(admin, "Admin/ListData/"));
            }
        }
    }
}
