using System;
using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace ValsaLia.Tests.Web
{
    // The administrator logs in and out, opens the frame and the dashboard, keeps the own account,
    // edits the site settings and manages the sites.
    [Collection("site")]
    public class AdminTests
    {
        private readonly SiteFixture _Site;

        public AdminTests(SiteFixture site)
        {
            _Site = site;
            _Site.EnsureInstalled();
        }

        private static string Admin(string path)
        {
            return "/" + SiteFixture.AdminPath + "/" + path;
        }

        public static HttpClient LoggedIn(string password = SiteFixture.AdminPassword, int seconds = 180)
        {
            var browser = TestSite.Browser();
            browser.Timeout = TimeSpan.FromSeconds(seconds);
            var answer = SiteFixture.Post(browser, Admin("login/"), new Dictionary<string, string> { { "account", SiteFixture.AdminName }, { "password", password } });
            Assert.Contains("\"State\":1", answer);
            return browser;
        }

        private static string Get(HttpClient browser, string path)
        {
            return browser.GetAsync(TestSite.Url(path)).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void Wrong_password_is_refused_and_the_right_one_opens_the_frame_with_its_menu_until_logout()
        {
            using (var browser = TestSite.Browser())
            {
                Assert.Contains("后台登录", Get(browser, Admin("login/")));
                var refused = SiteFixture.Post(browser, Admin("login/"), new Dictionary<string, string> { { "account", SiteFixture.AdminName }, { "password", "wrong123" } });
                Assert.Contains("账号或密码输入错误", refused);
            }
            using (var browser = LoggedIn())
            {
                var frame = Get(browser, Admin(""));
                Assert.Contains("栏目管理", frame);
                Assert.Contains("后台首页", Get(browser, Admin("Default/Home/")));
                var loggedOut = browser.GetAsync(TestSite.Url(Admin("Login/Logout/"))).Result;
                Assert.Contains("后台登录", loggedOut.Content.ReadAsStringAsync().Result);
                Assert.DoesNotContain("栏目管理", Get(browser, Admin("")));
            }
        }

        [Fact]
        public void Frame_links_each_content_model_to_its_list_shows_folders_as_headings_and_reaches_the_plugin_member_and_file_screens()
        {
            using (var browser = LoggedIn())
            {
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, Admin("InfoTable/Add/"), new Dictionary<string, string>
                {
                    { "guid", Guid.NewGuid().ToString("N") }, { "name", "frame8" }, { "remark", "框架8" }, { "siteId", "1" }, { "urlSymbol", "frame8" }, { "orderby", "id desc" }, { "pagesize", "2" }
                }));
                var frame = Get(browser, Admin(""));
                Assert.Contains("<li>我的应用<ul>", frame);
                Assert.DoesNotContain("href=\"/admin///\"", frame);
                foreach (var screen in new[] { "InfoData/Index/?table=frame8", "Member/Index/", "PluginAdmin/Index/", "TemplateManager/Index/", "FileManager/Index/", "PluginUpgrade/Index/" })
                {
                    Assert.Contains("href=\"/admin/" + screen + "\"", frame);
                }
                foreach (System.Text.RegularExpressions.Match link in System.Text.RegularExpressions.Regex.Matches(frame, "href=\"(/admin/[^\"]*)\" target=\"main\""))
                {
                    var answer = browser.GetAsync(TestSite.Url(link.Groups[1].Value)).Result;
                    Assert.True(answer.IsSuccessStatusCode && !answer.RequestMessage.RequestUri.AbsolutePath.Contains("HttpException"), link.Groups[1].Value);
                }
                // Upgrades go by plugin: the menu row's page leads to each installed plugin's.
                Assert.Contains("<h1>应用升级</h1>", Get(browser, Admin("PluginUpgrade/Index/")));
            }
        }

        [Fact]
        public void Administrator_changes_the_own_password_and_logs_in_with_the_new_one()
        {
            using (var browser = LoggedIn())
            {
                Assert.Contains("基本资料", Get(browser, Admin("MyLogin/UserInfo/")));
                var changed = SiteFixture.Post(browser, Admin("MyLogin/ModifyPassword/"), new Dictionary<string, string> { { "oldPassword", SiteFixture.AdminPassword }, { "newPassword", "changed123" } });
                Assert.Contains("\"State\":1", changed);
            }
            using (var browser = LoggedIn("changed123"))
            {
                SiteFixture.Post(browser, Admin("MyLogin/ModifyPassword/"), new Dictionary<string, string> { { "oldPassword", "changed123" }, { "newPassword", SiteFixture.AdminPassword } });
            }
        }

        [Fact]
        public void Site_settings_are_saved_and_a_second_site_is_added_and_chosen()
        {
            using (var browser = LoggedIn())
            {
                var saved = SiteFixture.Post(browser, Admin("SiteSet/Edit/"), new Dictionary<string, string>
                {
                    { "id", "1" }, { "guid", "g1" }, { "name", "测试站点" }, { "remark", "main" }, { "directory", "cn" }, { "TemplateDirectory", "default" }, { "domain", "" }
                });
                Assert.Contains("\"State\":1", saved);
                Assert.Contains("测试站点", Get(browser, Admin("SiteSet/Index/")));

                var added = SiteFixture.Post(browser, "/e/api/index/?method=SiteAdmin.Add", new Dictionary<string, string>
                {
                    { "guid", "g2" }, { "name", "第二站点" }, { "remark", "two" }, { "directory", "en" }, { "TemplateDirectory", "default" }, { "domain", "" }
                });
                Assert.Contains("\"State\":1", added);
                var list = Get(browser, "/e/api/index/?method=SiteAdmin.CanAdminSiteList");
                Assert.Contains("第二站点", list);
                var id = System.Text.RegularExpressions.Regex.Match(list, "\"Id\":(\\d+),\"Name\":\"第二站点").Groups[1].Value;
                var chosen = SiteFixture.Post(browser, "/e/api/index/?method=SiteAdmin.SetCurrentSite", new Dictionary<string, string> { { "id", id } });
                Assert.Contains("\"State\":1", chosen);
                Assert.Contains("第二站点", Get(browser, Admin("SiteSet/Index/")));
                SiteFixture.Post(browser, "/e/api/index/?method=SiteAdmin.SetCurrentSite", new Dictionary<string, string> { { "id", "1" } });
            }
        }
    }
}
