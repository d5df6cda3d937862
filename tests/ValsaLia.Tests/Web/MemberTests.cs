using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using ValsaLia.Utils.ORM;
using Xunit;

namespace ValsaLia.Tests.Web
{
    // A visitor registers in the member centre, logs in and out, keeps the own account (password,
    // e-mail), finds a forgotten password by an e-mail code, and manages the own submissions.
    [Collection("site")]
    public class MemberTests
    {
        private static int _Count;

        public MemberTests(SiteFixture site)
        {
            site.EnsureInstalled();
        }

        private static string Get(HttpClient browser, string path)
        {
            return browser.GetAsync(TestSite.Url(path)).Result.Content.ReadAsStringAsync().Result;
        }

        private static string PostJson(HttpClient browser, string path, string json)
        {
            return browser.PostAsync(TestSite.Url(path), new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        }

        // Registers a new member (logged in afterwards, as MemberReg.config asks) and returns its name.
        private static string Register(HttpClient browser, string email = "")
        {
            var name = "m" + DateTime.Now.ToString("HHmmss") + System.Threading.Interlocked.Increment(ref _Count);
            Assert.Contains("会员注册", Get(browser, "/member/reg/"));
            var answer = SiteFixture.Post(browser, "/member/reg/", new Dictionary<string, string>
            {
                { "guid", Guid.NewGuid().ToString("N") }, { "username", name }, { "password", "member123" }, { "memberGroupId", "1" }, { "email", email }, { "mobile", "" }
            });
            Assert.Contains("\"State\":1", answer);
            return name;
        }

        private static string Login(HttpClient browser, string name, string password)
        {
            return SiteFixture.Post(browser, "/member/login/", new Dictionary<string, string> { { "account", name }, { "password", password } });
        }

        // The e-mail code the site sends to the address (GET a token, POST it with the address, both Base64).
        private static string EmailCode(HttpClient browser, string email)
        {
            var sent = SiteFixture.Post(browser, "/e/EmailCode/Send/", new Dictionary<string, string>
            {
                { "token", ETests.Token(browser, "EmailCode") }, { "email", Convert.ToBase64String(Encoding.UTF8.GetBytes(email)) }
            });
            Assert.Contains("\"State\":1", sent);
            return Outside.MailCode(email);
        }

        [Fact]
        public void Visitor_registers_and_a_taken_user_name_is_refused()
        {
            string name;
            using (var browser = TestSite.Browser())
            {
                name = Register(browser);
                Assert.Contains("欢迎，" + name, Get(browser, "/member/Default/Home/"));
            }
            using (var browser = TestSite.Browser())
            {
                var check = SiteFixture.Post(browser, "/e/CheckRepeate/CheckUserName/", new Dictionary<string, string> { { "_validateValue", name } });
                Assert.Contains("\"State\":0", check);
                var refused = SiteFixture.Post(browser, "/member/reg/", new Dictionary<string, string>
                {
                    { "guid", Guid.NewGuid().ToString("N") }, { "username", name }, { "password", "member123" }, { "memberGroupId", "1" }
                });
                Assert.Contains("此用户名已经被注册", refused);
            }
        }

        [Fact]
        public void Member_logs_in_and_opens_the_member_home_and_a_wrong_password_is_refused()
        {
            string name;
            using (var browser = TestSite.Browser()) name = Register(browser);
            using (var browser = TestSite.Browser())
            {
                Assert.Contains("会员登录", Get(browser, "/member/login/"));
                Assert.Contains("账号或密码输入错误", Login(browser, name, "wrong123"));
                Assert.Contains("\"State\":1", Login(browser, name, "member123"));
                System.Threading.Thread.Sleep(1000); // the login log is written in the background
                Assert.Contains("\"Message\":\"会员" + name + "登录成功\"", Get(browser, "/member/MyLogin/LoginLogList/"));
                Assert.Contains("账户安全", Get(browser, "/member/"));
                Assert.Contains("欢迎，" + name, Get(browser, "/member/Default/Home/"));
            }
        }

        [Fact]
        public void Member_logs_out_and_member_pages_lead_back_to_the_login()
        {
            using (var browser = TestSite.Browser())
            {
                Register(browser);
                Assert.Contains("账户安全", Get(browser, "/member/"));
                Get(browser, "/member/Login/Logout/");
                var page = Get(browser, "/member/Default/Home/");
                Assert.Contains("/Member/login/", page);
                Assert.DoesNotContain("欢迎", page);
            }
        }

        [Fact]
        public void Member_changes_the_own_password_and_logs_in_with_the_new_one()
        {
            string name;
            using (var browser = TestSite.Browser())
            {
                name = Register(browser);
                Assert.Contains("修改密码", Get(browser, "/member/MyLogin/ModifyPassword/"));
                Assert.Contains("旧密码输入错误", SiteFixture.Post(browser, "/member/MyLogin/ModifyPassword/", new Dictionary<string, string> { { "oldPassword", "wrong123" }, { "newPassword", "changed123" } }));
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, "/member/MyLogin/ModifyPassword/", new Dictionary<string, string> { { "oldPassword", "member123" }, { "newPassword", "changed123" } }));
            }
            using (var browser = TestSite.Browser())
            {
                Assert.Contains("\"State\":0", Login(browser, name, "member123"));
                Assert.Contains("\"State\":1", Login(browser, name, "changed123"));
            }
        }

        [Fact]
        public void Member_saves_a_nickname_on_the_own_account_page()
        {
            using (var browser = TestSite.Browser())
            {
                var name = Register(browser);
                Assert.Contains("name=\"guid\"", Get(browser, "/member/MyLogin/UserInfo/"));
                var guid = Regex.Match(Get(browser, "/member/MyLogin/GetInfo/"), "\"Guid\":\"([^\"]+)\"").Groups[1].Value;
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, "/member/MyLogin/ModifyInfo/", new Dictionary<string, string> { { "guid", guid }, { "nickName", "昵" + name } }));
                Assert.Contains("\"NickName\":\"昵" + name + "\"", Get(browser, "/member/MyLogin/GetInfo/"));
            }
        }

        [Fact]
        public void Member_binds_an_email_with_the_code_sent_to_it()
        {
            using (var browser = TestSite.Browser())
            {
                var name = Register(browser);
                var email = name + "@example.com";
                Assert.Contains("绑定邮箱", Get(browser, "/member/MyLogin/EmailBind/"));
                var code = EmailCode(browser, email);
                Assert.Matches("^\\d{6}$", code);
                Assert.Contains("邮件验证码输入错误", SiteFixture.Post(browser, "/member/MyLogin/EmailBind/", new Dictionary<string, string> { { "email", email }, { "EmailCode", code == "999999" ? "888888" : "999999" } }));
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, "/member/MyLogin/EmailBind/", new Dictionary<string, string> { { "email", email }, { "EmailCode", code } }));
                Assert.Contains("邮箱：" + email, Get(browser, "/member/Default/Home/"));
            }
        }

        [Fact]
        public void Forgotten_password_is_reset_by_an_email_code_and_the_new_one_logs_in()
        {
            string name, email;
            using (var browser = TestSite.Browser())
            {
                email = "find" + _Count + DateTime.Now.Ticks % 100000 + "@example.com";
                name = Register(browser, email);
            }
            using (var browser = TestSite.Browser())
            {
                Assert.Equal(200, (int)browser.GetAsync(TestSite.Url("/member/FindPassword/Confirm/")).Result.StatusCode);
                Assert.Contains("找回密码", Get(browser, "/member/FindPassword/"));
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, "/member/FindPassword/", new Dictionary<string, string> { { "account", name } }));
                Assert.Contains("验证身份：" + name, Get(browser, "/member/FindPassword/Confirm/"));
                var code = EmailCode(browser, email);
                Assert.Contains("邮箱填写错误", SiteFixture.Post(browser, "/member/FindPassword/Confirm/", new Dictionary<string, string> { { "Email", "other@example.com" }, { "EmailCode", code } }));
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, "/member/FindPassword/Confirm/", new Dictionary<string, string> { { "Email", email }, { "EmailCode", code } }));
                Assert.Contains("设置新密码", Get(browser, "/member/FindPassword/ModifyPassword/"));
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, "/member/FindPassword/ModifyPassword/", new Dictionary<string, string> { { "password", "found123" } }));
                Assert.Contains("密码已重置", Get(browser, "/member/FindPassword/Success/"));
            }
            using (var browser = TestSite.Browser())
            {
                Assert.Contains("\"State\":1", Login(browser, name, "found123"));
            }
        }

        [Fact]
        public void Member_submits_an_entry_sees_it_in_the_own_list_edits_and_recycles_it()
        {
            // The administrator adds a content model and lets the default member group submit to it.
            var table = "post" + DateTime.Now.ToString("HHmmss");
            using (var admin = AdminTests.LoggedIn())
            {
                Assert.Contains("\"State\":1", SiteFixture.Post(admin, "/" + SiteFixture.AdminPath + "/InfoTable/Add/", new Dictionary<string, string>
                {
                    { "guid", Guid.NewGuid().ToString("N") }, { "name", table }, { "remark", "会员投稿" }, { "siteId", "1" }, { "urlSymbol", table }, { "xuhao", "1" }
                }));
                var tableId = Regex.Match(Get(admin, "/" + SiteFixture.AdminPath + "/InfoTable/ListData/"), "\"Id\":(\\d+),\"Name\":\"" + table + "\"").Groups[1].Value;
                Assert.Contains("\"State\":1", SiteFixture.Post(admin, "/" + SiteFixture.AdminPath + "/MemberGroup/SaveInfoPermission/", new Dictionary<string, string>
                {
                    { "MemberGroupId", "1" }, { "InfoTableId", tableId }, { "Open", "1" }, { "CanAdd", "1" }, { "CanEdit", "1" }, { "CanDelete", "1" }, { "AddDefaultState", "0" }, { "EditDefaultState", "0" }
                }));
                // A field the field form opens to members.
                Assert.Contains("name=\"memberCanAdd\"", Get(admin, "/" + SiteFixture.AdminPath + "/Field/Add/?table=" + table));
                Assert.Contains("\"State\":1", SiteFixture.Post(admin, "/" + SiteFixture.AdminPath + "/Field/Add/", new Dictionary<string, string>
                {
                    { "guid", Guid.NewGuid().ToString("N") }, { "tableName", table }, { "name", "phone" }, { "remark", "电话" }, { "fieldType", "text" }, { "valueType", "nvarchar" }, { "valueLength", "50" }, { "memberCanAdd", "1" }
                }));
            }
            using (var browser = TestSite.Browser())
            {
                Register(browser);
                Assert.Contains("?table=" + table, Get(browser, "/member/"));
                var query = "/?table=" + table;
                var emptyModel = Get(browser, "/member/InfoData/Add" + query);
                Assert.Contains("<label>电话 <input name=\"phone\" />", emptyModel);
                var thedate = Regex.Match(emptyModel, "\"Thedate\":\"([^\"]+)\"").Groups[1].Value;
                var added = PostJson(browser, "/member/InfoData/Add" + query, "{\"formData\":{\"guid\":\"" + Guid.NewGuid().ToString("N") + "\",\"title\":\"我的投稿\",\"content\":\"正文\",\"thedate\":\"" + thedate + "\",\"State\":\"1\"},\"seoSet\":{}}");
                Assert.Contains("\"State\":1", added);
                Assert.Contains("我的投稿", Get(browser, "/member/InfoData/Index" + query));
                var list = Get(browser, "/member/InfoData/PageListData" + query);
                var id = Regex.Match(list, "\"Id\":(\\d+)").Groups[1].Value;
                Assert.Contains("\"State\":0", list);
                Assert.Contains("\"countI\":1", Get(browser, "/member/InfoData/GetCount" + query));

                Assert.Contains("我的投稿", Get(browser, "/member/InfoData/Edit" + query + "&id=" + id));
                var edited = PostJson(browser, "/member/InfoData/Edit" + query + "&id=" + id, "{\"formData\":{\"guid\":\"" + Guid.NewGuid().ToString("N") + "\",\"id\":\"" + id + "\",\"title\":\"改过的投稿\",\"content\":\"正文\",\"thedate\":\"" + thedate + "\",\"State\":\"1\"},\"seoSet\":{}}");
                Assert.Contains("\"State\":1", edited);
                Assert.Contains("改过的投稿", Get(browser, "/member/InfoData/PageListData" + query));

                Assert.Contains("\"State\":1", SiteFixture.Post(browser, "/member/InfoData/Recycle" + query, new Dictionary<string, string> { { "id", id } }));
                Assert.Contains("\"State\":-3", Get(browser, "/member/InfoData/PageListData" + query));
            }
        }
    }

    // Rules the member jobs rest on.
    public class MemberRuleTests
    {
        [Fact]
        public void A_null_value_is_written_as_NULL_by_insert()
        {
            // The login token row gets a null role list for members; the ORM sends null values as NULL.
            using (var db = TestDb.Context())
            {
                var table = "t_" + Guid.NewGuid().ToString("N").Substring(0, 8);
                db.RunSqlScript("CREATE TABLE [" + table + "]( [id] [int] IDENTITY(1,1) NOT NULL, [roleIds] [nvarchar](50) NULL, CONSTRAINT [PK_" + table + "] PRIMARY KEY CLUSTERED ([id] ASC))");
                var data = new DbKeyValueList();
                data.Add("roleIds", null);
                var id = db.Insert(table, data, true);
                Assert.True(id > 0);
                Assert.Null(db.GetField(table, "roleIds", "id=" + id));
            }
        }
    }
}
