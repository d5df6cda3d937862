using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using ValsaLia.BLL;
using ValsaLia.Utils.ORM;
using Xunit;

namespace ValsaLia.Tests.Web
{
    // The scheduled tasks that the program starts (test.sh sets autoTaskInterval to 2 seconds) and the
    // example plugin of Data/ExamplePlugin uploaded through the admin, enabled, disabled and uninstalled.
    [Collection("site")]
    public class PluginTaskTests
    {
        public PluginTaskTests(SiteFixture site)
        {
            site.EnsureInstalled();
            // The program (and with it the timer) starts with the first request after the installer's restart.
            Assert.True(Within(60, () => Status("/admin/login/") == 200));
        }

        private static DataBaseContext Db()
        {
            return TestDb.Context("valsalia_test");
        }

        internal static bool Within(int seconds, Func<bool> done)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(500))
            {
                if (done()) return true;
            }
            return false;
        }

        // After a restart: the state is reached and still holds once the host has settled (Mono may
        // report one change of Web.config twice and restart again).
        private static bool Restarted(Func<bool> done)
        {
            if (!Within(60, done)) return false;
            Thread.Sleep(5000);
            return Within(60, done);
        }

        // An info table with the columns the online and expiry tasks set, and one entry in it.
        private static int NewEntry(DataBaseContext db, string table)
        {
            db.RunSqlScript("CREATE TABLE [dbo].[" + table + "]( [id] [int] IDENTITY(1,1) NOT NULL, [title] [nvarchar](50) NULL, [thedate] [datetime] NULL,"
                + " [isOnline] [tinyint] NULL DEFAULT (1), [isExpire] [tinyint] NULL DEFAULT (0), CONSTRAINT [PK_" + table + "] PRIMARY KEY CLUSTERED ([id] ASC)) ON [PRIMARY]\nGO\n");
            var data = new DbKeyValueList();
            data.Add("title", "entry");
            return db.Insert(table, data);
        }

        private static string SecondsAhead(int seconds)
        {
            return DateTime.Now.AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss");
        }

        [Fact]
        public void An_entry_set_to_go_online_a_few_seconds_ahead_comes_online_by_the_timer()
        {
            using (var db = Db())
            {
                var id = NewEntry(db, "t_task_online");
                new InfoOnlineSetBLL("t_task_online", db).Set(SecondsAhead(3), id);
                Assert.Equal(0, Convert.ToInt32(db.GetField("t_task_online", "isOnline", "id=" + id)));
                Assert.True(Within(30, () => Convert.ToInt32(db.GetField("t_task_online", "isOnline", "id=" + id)) == 1));
            }
        }

        [Fact]
        public void An_entry_set_to_expire_a_few_seconds_ahead_expires_by_the_timer()
        {
            using (var db = Db())
            {
                var id = NewEntry(db, "t_task_expire");
                new InfoExpireSetBLL("t_task_expire", db).Set(SecondsAhead(3), id);
                Assert.Equal(0, Convert.ToInt32(db.GetField("t_task_expire", "isExpire", "id=" + id)));
                Assert.True(Within(30, () => Convert.ToInt32(db.GetField("t_task_expire", "isExpire", "id=" + id)) == 1));
            }
        }

        [Fact]
        public void A_login_error_record_older_than_a_day_that_counts_towards_a_lock_is_removed_by_the_timer()
        {
            using (var db = Db())
            {
                var data = new DbKeyValueList();
                data.Add("username", "locked-long-ago");
                data.Add("ip", "127.0.0.1");
                data.Add("thedate", DateTime.Now.AddDays(-2));
                var id = db.Insert("pa_member_login_error_log", data);
                Assert.True(Within(30, () => db.GetField("pa_member_login_error_log", "id", "id=" + id) == null));
            }
        }

        private static string Admin(string path)
        {
            return TestSite.Url("/" + SiteFixture.AdminPath + "/" + path);
        }

        private static int Status(string path)
        {
            using (var browser = TestSite.Browser())
            {
                // A request that reaches the host while it unloads the program gets no answer: poll again soon.
                browser.Timeout = TimeSpan.FromSeconds(10);
                try { return (int)browser.GetAsync(TestSite.Url(path)).Result.StatusCode; }
                catch (AggregateException) { return 0; }
            }
        }

        // The example plugin compiled against the site's ValsaLia.Web.dll and packaged as the upload
        // expects: Description.config, Bin/*.dll and Views/ at the top of the zip.
        private static string ExamplePackage()
        {
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "ExamplePlugin");
            var bin = Path.Combine(Environment.GetEnvironmentVariable("VALSALIA_TEST_SITE_ROOT"), "bin");
            var folder = Path.Combine(Path.GetTempPath(), "Hello-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Bin"));
            var options = new CompilerParameters(new[] { Path.Combine(bin, "ValsaLia.Web.dll"), Path.Combine(bin, "System.Web.Mvc.dll"), "System.Web.dll" },
                Path.Combine(folder, "Bin", "ExamplePlugin.dll"));
            var compiled = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromFile(options, Path.Combine(source, "HelloPlugin.cs"));
            Assert.False(compiled.Errors.HasErrors);
            File.Copy(Path.Combine(source, "Description.config"), Path.Combine(folder, "Description.config"));
            File.Copy(Path.Combine(source, "MenuItem.Config"), Path.Combine(folder, "MenuItem.Config"));
            Directory.CreateDirectory(Path.Combine(folder, "Views", "Hello"));
            File.Copy(Path.Combine(source, "Views", "Hello", "Index.cshtml"), Path.Combine(folder, "Views", "Hello", "Index.cshtml"));
            var zip = folder + ".zip";
            ZipFile.CreateFromDirectory(folder, zip);
            return zip;
        }

        private static void Act(string action)
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, "/admin/PluginAdmin/" + action + "/", new Dictionary<string, string> { { "pluginName", "Hello" } }));
                try { browser.PostAsync(Admin("PluginUpgrade/RestartApplication/"), new StringContent("")).Wait(10000); }
                catch (AggregateException) { } // the restart may cut its own answer short
            }
        }

        [Fact]
        public void The_example_plugin_uploaded_through_the_admin_answers_at_its_path_once_enabled_until_disabled_and_uninstalled()
        {
            var zip = ExamplePackage();
            var bytes = File.ReadAllBytes(zip);
            var md5 = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(bytes)).Replace("-", "");
            using (var browser = AdminTests.LoggedIn())
            {
                var form = new MultipartFormDataContent();
                foreach (var field in new Dictionary<string, string> { { "SavePath", "/AppPlugins/" }, { "fileName", "Hello.zip" }, { "fileMd5", md5 }, { "chunkMd5", md5 }, { "chunksCount", "1" }, { "chunkIdx", "0" } })
                {
                    form.Add(new StringContent(field.Value), field.Key);
                }
                form.Add(new ByteArrayContent(bytes), "data", "Hello.zip");
                Assert.Contains("\"State\":1", browser.PostAsync(Admin("PluginInstall/Upload/"), form).Result.Content.ReadAsStringAsync().Result);
                // Installing a plugin needs the system authorization code (AccessKeyId/AccessKeySecret), which the test site has not got.
                var refused = SiteFixture.Post(browser, "/admin/PluginInstall/Index/", new Dictionary<string, string> { { "Package", "/AppPlugins/Hello.zip" }, { "AppType", "plugin" } });
                Assert.Contains("请到系统设置中设置好授权AccessKeyId/AccessKeySecret信息", refused);
            }
            // So the package goes into /AppPlugins by hand, as an operator copies a plugin folder.
            ZipFile.ExtractToDirectory(zip, Path.Combine(Environment.GetEnvironmentVariable("VALSALIA_TEST_SITE_ROOT"), "AppPlugins", "Hello"));
            Assert.Equal(404, Status("/p/Hello/Hello/Index/"));

            Act("Open");
            Assert.True(Restarted(() => Status("/p/Hello/Hello/Index/") == 200), "enabled");
            using (var browser = TestSite.Browser())
            {
                Assert.Contains("Hello from the example plugin", browser.GetAsync(TestSite.Url("/p/Hello/Hello/Index/")).Result.Content.ReadAsStringAsync().Result);
            }
            using (var browser = AdminTests.LoggedIn())
            {
                // The menu of the plugin's MenuItem.Config, under 我的应用 in the admin frame, leads to that page.
                Assert.Matches("<li>我的应用<ul>\\s*<li><a href=\"/p/Hello/Hello/Index/\" target=\"main\">Hello</a>", browser.GetAsync(Admin("")).Result.Content.ReadAsStringAsync().Result);
            }
            Act("Close");
            Assert.True(Restarted(() => Status("/p/Hello/Hello/Index/") == 404), "disabled");
            Act("Uninstall");
            Assert.True(Restarted(() =>
            {
                // Polling starts as the program unloads, and a request that reaches it then gets no answer:
                // each poll gives up after 15 seconds, not the browser's three minutes that used up the wait.
                try
                {
                    using (var browser = AdminTests.LoggedIn(seconds: 15))
                    {
                        var list = browser.GetAsync(Admin("PluginAdmin/Index/")).Result.Content.ReadAsStringAsync().Result;
                        return list.Contains("已安装的插件") && !list.Contains("<td>Hello</td>");
                    }
                }
                catch (Exception) { return false; } // while the program restarts
            }), "uninstalled");
            Assert.Equal(404, Status("/p/Hello/Hello/Index/"));
        }
    }
}
