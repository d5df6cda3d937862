using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using ValsaLia.Utils;
using Xunit;

namespace ValsaLia.Tests.Web
{
    // The super administrator keeps the system settings (saved to /Config and Web.config, with e-mail,
    // SMS and remote-attachment tests through the stand-ins in stubs/OutsideServices), the admin menus,
    // the access keys of the Web API, the page-cache solutions, the tools (web log, quick menu,
    // attachments, caches, database backup and SQL) and the apps pages (maker's APIs: nothing to install).
    [Collection("site")]
    public class SystemTests
    {
        public SystemTests(SiteFixture site)
        {
            site.EnsureInstalled();
        }

        private static string Admin(string path)
        {
            return "/" + SiteFixture.AdminPath + "/" + path;
        }

        private static string Get(HttpClient browser, string path)
        {
            return browser.GetAsync(TestSite.Url(path)).Result.Content.ReadAsStringAsync().Result;
        }

        private static string Post(HttpClient browser, string path, Dictionary<string, string> form = null)
        {
            return SiteFixture.Post(browser, path, form ?? new Dictionary<string, string>());
        }

        // The settings form as the page fills it (every section's current values), with some changed.
        private static Dictionary<string, string> SettingsForm(HttpClient browser, Dictionary<string, string> changes)
        {
            var form = new Dictionary<string, string> { { "needRestart", "0" } };
            var page = Get(browser, Admin("SysSet/Index/"));
            foreach (Match section in Regex.Matches(page, @"\['(\w+)', '[^']*', (\{.*\})\]"))
            {
                var values = JsonHelper.DeserializeObject<Dictionary<string, object>>(section.Groups[2].Value);
                int i = 0;
                foreach (var pair in values)
                {
                    var value = pair.Value == null ? "" : pair.Value.ToString();
                    if (section.Groups[1].Value == "webConfig")
                    {
                        form["webConfig[" + i + "].Key"] = pair.Key;
                        form["webConfig[" + i++ + "].Value"] = value;
                    }
                    else form[section.Groups[1].Value + "." + pair.Key] = value;
                }
            }
            Assert.True(form.Count > 50, page);
            foreach (var change in changes) form[change.Key] = change.Value;
            return form;
        }

        // A Web.config change restarts the application; wait until it answers again.
        private static void WaitForRestart()
        {
            Thread.Sleep(3000);
            using (var browser = TestSite.Browser())
            {
                for (int i = 0; i < 60; i++)
                {
                    try
                    {
                        if (browser.GetAsync(TestSite.Url(Admin("login/"))).Result.StatusCode == HttpStatusCode.OK) return;
                    }
                    catch (AggregateException) { }
                    Thread.Sleep(1000);
                }
            }
        }

        private static HttpResponseMessage SignedApiCall(string method, string accessKeyId, string secret, string nonce = null)
        {
            nonce = nonce ?? Guid.NewGuid().ToString("N");
            var timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            var signature = new HmacSha1().SignString(("AccessKeyId" + accessKeyId + "SignatureNonce=" + nonce + "TimeStamp" + timestamp + "method" + method).ToLower(), secret);
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, TestSite.Url("/e/api/index/?method=" + method));
                request.Headers.Add("AccessKeyId", accessKeyId);
                request.Headers.Add("SignatureNonce", nonce);
                request.Headers.Add("Timestamp", timestamp);
                request.Headers.Add("Signature", signature);
                return client.SendAsync(request).Result;
            }
        }

        [Fact]
        public void System_email_sms_editor_file_and_watermark_settings_are_saved_and_read_back()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var form = SettingsForm(browser, new Dictionary<string, string>
                {
                    { "systemConfig.LogExpire", "45" }, { "emailConfig.DisplayName", "站点邮件" }, { "smsConfig.SignName", "测试签名" },
                    { "editorConfig.ImageMaxSize", "2049" }, { "waterMarkConfig.MinWidth", "321" }
                });
                form["fileConfig.CanReadExt"] += ",.csv";
                Assert.Contains("\"State\":1", Post(browser, Admin("SysSet/Index/"), form));
                var page = Get(browser, Admin("SysSet/Index/"));
                foreach (var value in new[] { "\"LogExpire\":45", "站点邮件", "测试签名", "\"ImageMaxSize\":2049", ".pptx,.csv\"", "\"MinWidth\":321" })
                {
                    Assert.Contains(value, page);
                }
            }
        }

        [Fact]
        public void Settings_with_a_licence_key_secret_of_the_wrong_length_or_no_domain_are_refused()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var wrongKey = Post(browser, Admin("SysSet/Index/"), SettingsForm(browser, new Dictionary<string, string> { { "systemConfig.AccessKeyId", "ak123" }, { "systemConfig.AccessKeySecret", "short" } }));
                Assert.Contains("accessKeyId/accessKeySecret填写错误!", wrongKey);
                var noDomain = Post(browser, Admin("SysSet/Index/"), SettingsForm(browser, new Dictionary<string, string> { { "webConfig[0].Value", "" } }));
                Assert.Contains("请填写网站主域名!", noDomain);
                Assert.DoesNotContain("ak123", Get(browser, Admin("SysSet/Index/")));
            }
        }

        [Fact]
        public void Email_test_arrives_at_the_smtp_server_the_email_settings_name()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("邮件测试", Get(browser, Admin("SysSet/EmailTest/")));
                var to = "check-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
                var sent = Post(browser, Admin("SysSet/EmailTest/"), new Dictionary<string, string> { { "email", to }, { "title", "测试邮件" }, { "content", "hello" } });
                Assert.Contains("\"State\":1", sent);
                Assert.Contains("RCPT TO:<" + to + ">", Outside.Received("mail", to));
            }
        }

        [Fact]
        public void Sms_test_arrives_at_the_sms_service_the_settings_name()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("短信测试", Get(browser, Admin("SysSet/SmsTest/")));
                var mobile = "139" + new Random().Next(10000000, 99999999);
                var sent = Post(browser, Admin("SysSet/SmsTest/"), new Dictionary<string, string> { { "mobile", mobile }, { "content", "SMS_0001" }, { "paramString", "{\"code\":\"4321\"}" } });
                Assert.Contains("\"State\":1", sent);
                var sms = Outside.Received("sms", "PhoneNumbers=" + mobile);
                Assert.Contains("TemplateCode=SMS_0001", sms);
                Assert.Contains("TemplateParam={\"code\":\"4321\"}", sms);
            }
        }

        [Fact]
        public void Remote_attachment_settings_are_saved_and_tested_through_the_chosen_storage()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var oss = "{\"Type\":2,\"BucketName\":\"valsalia\",\"AccessKeyId\":\"local\",\"AccessKeySecret\":\"local\",\"EndPoint\":\"http://127.0.0.1:8091\",\"BucketURL\":\"http://127.0.0.1:8091/valsalia\",\"RemoveLocal\":false,\"FtpRootPath\":\"upload\",\"Timeout\":30}";
                try
                {
                    Assert.Contains("\"State\":1", Post(browser, Admin("SysSet/RemoteAttachmentUpdate/"), new Dictionary<string, string> { { "config", oss } }));
                    Assert.Contains("\"BucketURL\":\"http://127.0.0.1:8091/valsalia\"", Get(browser, Admin("SysSet/Index/")));
                    Assert.Contains("\"State\":1", Post(browser, Admin("SysSet/RemoteAttachmentTest/")));
                }
                finally
                {
                    Post(browser, Admin("SysSet/RemoteAttachmentUpdate/"), new Dictionary<string, string> { { "config", oss.Replace("\"Type\":2", "\"Type\":0") } });
                }
            }
        }

        [Fact]
        public void Restart_restarts_the_application_and_is_logged()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var starts = Regex.Matches(Get(browser, Admin("WebLog/PageListData/?pagesize=500")), "触发Application_Start方法").Count;
                // Mono's watcher on Web.config may unload the application before the answer is sent.
                try { Post(browser, Admin("SysSet/Restart/")); } catch (AggregateException) { }
                WaitForRestart();
                var log = Get(browser, Admin("WebLog/PageListData/?pagesize=500"));
                Assert.Contains("触发了Application重启请求", log);
                Assert.True(Regex.Matches(log, "触发Application_Start方法").Count > starts);
            }
        }

        [Fact]
        public void Admin_menu_and_menu_item_are_added_and_the_menu_shows_in_the_frame()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("后台菜单", Get(browser, Admin("AdminMenu/Add/")));
                var group = Post(browser, Admin("AdminMenu/Add/"), new Dictionary<string, string>
                {
                    { "guid", "m1" }, { "parentId", "0" }, { "name", "测试菜单组" }, { "area", "Admin" }, { "isFinal", "0" }, { "state", "1" }, { "xuhao", "9" }
                });
                var groupId = Regex.Match(group, "\"Data\":(\\d+)").Groups[1].Value;
                var menu = Post(browser, Admin("AdminMenu/Add/"), new Dictionary<string, string>
                {
                    { "guid", "m2" }, { "parentId", groupId }, { "name", "测试菜单" }, { "namespace", "ValsaLia.Web.Areas.Admin.Controllers" },
                    { "controller", "WebLog" }, { "action", "Index" }, { "area", "Admin" }, { "isFinal", "1" }, { "state", "1" }, { "xuhao", "1" }
                });
                var menuId = Regex.Match(menu, "\"Data\":(\\d+)").Groups[1].Value;
                Assert.NotEqual("", menuId);
                var item = Post(browser, Admin("AdminMenuItem/Add/"), new Dictionary<string, string>
                {
                    { "guid", "m3" }, { "menuId", menuId }, { "namespace", "ValsaLia.Web.Areas.Admin.Controllers" }, { "controller", "WebLog" },
                    { "action", "Index" }, { "name", "查看日志" }, { "method", "GET" }, { "category", "日志" }, { "isDefault", "1" }
                });
                Assert.Contains("\"State\":1", item);
                Assert.Contains("查看日志", Get(browser, Admin("AdminMenuItem/ListData/?menuId=" + menuId)));
                var frame = Get(browser, Admin(""));
                Assert.Contains("测试菜单组", frame);
                Assert.Contains("测试菜单</a>", frame);
            }
        }

        [Fact]
        public void Access_key_allowed_one_api_method_signs_calls_that_succeed_while_unsigned_ones_are_refused()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var add = Get(browser, Admin("AccessKey/Add/"));
                var keyId = Regex.Match(add, "row.AccessKeyId = '(\\w+)'").Groups[1].Value;
                var secret = Regex.Match(add, "row.AccessKeySecret = '(\\w+)'").Groups[1].Value;
                var created = Post(browser, Admin("AccessKey/Add/"), new Dictionary<string, string>
                {
                    { "guid", "k1" }, { "accessKeyId", keyId }, { "accessKeySecret", secret }, { "authorizations", "Site.GetList" }
                });
                Assert.Contains("\"State\":1", created);
                Assert.Contains(keyId, Get(browser, Admin("WebApiAdmin/AccessKeyList/")));

                // Signatures are checked once the site's domain is not localhost (the code's rule).
                var domain = TestSite.Url("");
                Assert.Contains("\"State\":1", Post(browser, Admin("SysSet/Index/"), SettingsForm(browser, new Dictionary<string, string> { { "webConfig[0].Value", domain } })));
                WaitForRestart();
                try
                {
                    Assert.Contains("\"Domain\":\"" + domain + "\"", Get(browser, Admin("SysSet/Index/")));
                    var nonce = Guid.NewGuid().ToString("N");
                    var signed = SignedApiCall("Site.GetList", keyId, secret, nonce);
                    Assert.Equal(HttpStatusCode.OK, signed.StatusCode);
                    Assert.Contains("\"TemplateDirectory\"", signed.Content.ReadAsStringAsync().Result);
                    Assert.Equal(HttpStatusCode.Forbidden, TestSite.Browser().GetAsync(TestSite.Url("/e/api/index/?method=Site.GetList")).Result.StatusCode);
                    Assert.Equal(HttpStatusCode.Forbidden, SignedApiCall("Site.GetData", keyId, secret).StatusCode);
                    Assert.Equal(HttpStatusCode.Forbidden, SignedApiCall("Site.GetList", keyId, secret + "x").StatusCode);
                }
                finally
                {
                    Post(browser, Admin("SysSet/Index/"), SettingsForm(browser, new Dictionary<string, string> { { "webConfig[0].Value", domain.Replace("127.0.0.1", "localhost") } }));
                    WaitForRestart();
                }
            }
        }

        [Fact]
        public void Web_api_list_shows_the_public_methods_but_not_the_admin_only_ones()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var list = Get(browser, Admin("WebApiAdmin/ApiList/?pagesize=1000"));
                Assert.Contains("\"Name\":\"Site.GetList\"", list);
                Assert.DoesNotContain("\"Name\":\"MemberPermissions.Validate\"", list);
            }
        }

        [Fact]
        public void Page_cache_solution_is_added_and_a_repeated_name_is_refused()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("缓存方案", Get(browser, Admin("HttpCacheSolution/Add/")));
                var form = new Dictionary<string, string> { { "guid", "c1" }, { "name", "首页缓存" }, { "cacheMaxPage", "10" }, { "columnCacheMinutes", "5" }, { "detailCacheMinutes", "5" }, { "varyByDevice", "0" } };
                Assert.Contains("\"State\":1", Post(browser, Admin("HttpCacheSolution/Add/"), form));
                Assert.Contains("首页缓存", Get(browser, Admin("HttpCacheSolution/PageListData/")));
                form["guid"] = "c2";
                Assert.Contains("方案名称", Post(browser, Admin("HttpCacheSolution/Add/"), form));
            }
        }

        [Fact]
        public void Web_log_lists_the_logins()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("操作日志", Get(browser, Admin("WebLog/Index/")));
                string list = null;
                for (int i = 0; i < 20 && (list == null || !list.Contains("登录成功")); i++, Thread.Sleep(200))
                {
                    list = Get(browser, Admin("WebLog/PageListData/"));
                }
                Assert.Contains("管理员admin登录成功", list);
            }
        }

        [Fact]
        public void Quick_menu_entry_is_added_for_the_administrator()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("快捷菜单", Get(browser, Admin("QuickMenu/Add/")));
                var added = Post(browser, Admin("QuickMenu/Add/"), new Dictionary<string, string>
                {
                    { "guid", "q1" }, { "uid", "1" }, { "name", "数据库备份" }, { "icon", "db" }, { "link", "DbManager/Index/" }, { "xuhao", "9" }, { "state", "1" }
                });
                Assert.Contains("\"State\":1", added);
                Assert.Contains("数据库备份", Get(browser, Admin("QuickMenu/ListData/")));
            }
        }

        [Fact]
        public void Attachments_and_caches_are_listed_and_a_cache_is_removed()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("\"rows\":[", Get(browser, Admin("Attachments/PageListData/")));
                Assert.Contains("缓存管理", Get(browser, Admin("CacheManager/Index/")));
                var caches = Get(browser, Admin("CacheManager/PageListData/?pagesize=1000"));
                var name = Regex.Match(caches, "\"Name\":\"(pa_[a-z_]+)\"").Groups[1].Value;
                Assert.NotEqual("", name);
                Assert.Contains("\"State\":1", Post(browser, Admin("CacheManager/Delete/"), new Dictionary<string, string> { { "name", name } }));
                Assert.DoesNotContain("\"Name\":\"" + name + "\"", Get(browser, Admin("CacheManager/PageListData/?pagesize=1000")));
            }
        }

        [Fact]
        public void Database_backup_file_appears_in_the_backup_folder()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("数据库管理", Get(browser, Admin("DbManager/Index/")));
                Assert.Contains("\"State\":1", Post(browser, Admin("DbManager/SqlBackup/")));
                Assert.Matches("\"Name\":\"\\d{14}\\.bak\"", Get(browser, Admin("DbManager/ListData/")));
                Assert.Contains("\"State\":1", Post(browser, Admin("DbManager/ClearSqlLog/")));
            }
        }

        [Fact]
        public void Run_sql_runs_a_select_and_reports_the_error_of_a_wrong_one()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("执行SQL", Get(browser, Admin("DbManager/RunSql/")));
                Assert.Contains("\"State\":1", Post(browser, Admin("DbManager/RunSql/"), new Dictionary<string, string> { { "content", "SELECT COUNT(*) FROM pa_site" } }));
                var wrong = Post(browser, Admin("DbManager/RunSql/"), new Dictionary<string, string> { { "content", "SELECT * FROM no_such_table" } });
                Assert.Contains("\"State\":0", wrong);
                Assert.Contains("no_such_table", wrong);
            }
        }

        [Fact]
        public void App_market_and_upgrade_pages_answer_with_nothing_to_install_or_upgrade()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("应用市场", Get(browser, Admin("AppMarket/Index/")));
                Assert.Contains("\"rows\":[]", Get(browser, Admin("AppMarket/PageListData/?currentPage=1")));
                Assert.Contains("没有可安装的应用", Post(browser, Admin("AppMarket/Install/"), new Dictionary<string, string> { { "id", "1" }, { "name", "Demo" } }));
                Assert.Contains("在线升级", Get(browser, Admin("OnlineUpgrade/Index/")));
                Assert.Contains("\"Data\":[]", Get(browser, Admin("OnlineUpgrade/GetUpgradeList/")));
                Assert.Contains("应用升级", Get(browser, Admin("PluginUpgrade/Index/?pluginName=Demo")));
                Assert.Contains("\"Data\":[]", Get(browser, Admin("PluginUpgrade/GetUpgradeList/?pluginName=Demo")));
            }
        }

        [Fact]
        public void Uploaded_template_package_is_installed_and_a_plugin_needs_the_licence_key()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("安装应用", Get(browser, Admin("PluginInstall/Index/")));
                byte[] package;
                using (var memory = new MemoryStream())
                {
                    using (var zip = new System.IO.Compression.ZipArchive(memory, System.IO.Compression.ZipArchiveMode.Create))
                    using (var writer = new StreamWriter(zip.CreateEntry("Views/readme.txt").Open()))
                    {
                        writer.Write("demo template");
                    }
                    package = memory.ToArray();
                }
                var md5 = EncryptHelper.MD5(package);
                var upload = new MultipartFormDataContent();
                foreach (var field in new Dictionary<string, string> { { "fileName", "demotpl.zip" }, { "SavePath", "/upload/" }, { "deleteRepeat", "true" }, { "fileMd5", md5 }, { "chunkMd5", md5 }, { "chunksCount", "1" }, { "chunkIdx", "0" } })
                {
                    upload.Add(new StringContent(field.Value), field.Key);
                }
                upload.Add(new ByteArrayContent(package), "data", "demotpl.zip");
                var uploaded = browser.PostAsync(TestSite.Url(Admin("PluginInstall/Upload/")), upload).Result.Content.ReadAsStringAsync().Result;
                Assert.Contains("\"Src\":\"/upload/demotpl.zip\"", uploaded);

                var plugin = Post(browser, Admin("PluginInstall/Index/"), new Dictionary<string, string> { { "Package", "/upload/demotpl.zip" }, { "AppType", "plugin" } });
                Assert.Contains("请到系统设置中设置好授权AccessKeyId/AccessKeySecret信息", plugin);
                var template = Post(browser, Admin("PluginInstall/Index/"), new Dictionary<string, string> { { "Package", "/upload/demotpl.zip" }, { "AppType", "template" }, { "OverlayFile", "true" } });
                Assert.Contains("\"State\":1", template);
            }
        }
    }
}
