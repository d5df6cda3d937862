using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ValsaLia.Tests.Web
{
    // The E area: uploads, editor uploads, verification and message codes, data endpoints, guest
    // posts, counters, preview, tokens, avatars, downloads and error pages.
    [Collection("site")]
    public class ETests
    {
        private static readonly object _Lock = new object();
        private static Dictionary<string, string> _Content;

        public ETests(SiteFixture site)
        {
            site.EnsureInstalled();
        }

        public static string Get(HttpClient browser, string path)
        {
            return browser.GetAsync(TestSite.Url(path)).Result.Content.ReadAsStringAsync().Result;
        }

        private static Dictionary<string, string> Form(params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return form;
        }

        // Set up once through the admin: an info table "etest" open to guest posts, a sub-table field
        // with one field of its own, a select field whose data source is pa_member_group, and a field
        // of unlimited length that guests fill.
        public static Dictionary<string, string> Content()
        {
            lock (_Lock)
            {
                if (_Content != null) return _Content;
                using (var admin = AdminTests.LoggedIn())
                {
                    Assert.Contains("\"State\":1", SiteFixture.Post(admin, "/admin/InfoTable/Add/", Form("guid", "et1", "name", "etest", "remark", "E test", "siteId", "1",
                        "xuhao", "9", "urlSymbol", "etest", "orderby", "id desc", "pagesize", "20", "templateDetail", "Detail", "guestSubmit", "1")));
                    Assert.Contains("\"State\":1", SiteFixture.Post(admin, "/admin/Field/Add/", Form("guid", "ef1", "tableName", "etest", "name", "items", "remark", "Items",
                        "fieldType", "subtable", "valueType", "int", "valueLength", "-1", "subTableType", "multiple", "maxNum", "10", "xuhao", "9")));
                    Assert.Contains("\"State\":1", SiteFixture.Post(admin, "/admin/Field/Add/", Form("guid", "ef2", "tableName", "etest", "name", "grp", "remark", "Group",
                        "fieldType", "select", "valueType", "int", "valueLength", "-1", "datasourceOpen", "1", "datasourceTable", "pa_member_group", "valueField", "id",
                        "textField", "name", "selectDataType", "2", "pagesize", "10", "xuhao", "10")));
                    Assert.Contains("\"State\":1", SiteFixture.Post(admin, "/admin/Field/Add/", Form("guid", "ef4", "tableName", "etest", "name", "memo", "remark", "Memo",
                        "fieldType", "text", "valueType", "nvarchar(max)", "valueLength", "-1", "anonymousCanAdd", "1", "adminCanAdd", "1", "xuhao", "11")));
                    var subTableName = Regex.Matches(Get(admin, "/e/api/index/?method=CommonData.GetList&table=pa_sub_table"), "pa_subtable_\\d+").Cast<Match>().Last().Value;
                    Assert.Contains("\"State\":1", SiteFixture.Post(admin, "/admin/Field/Add/", Form("guid", "ef3", "tableName", subTableName, "name", "spec", "remark", "Spec",
                        "fieldType", "text", "valueType", "nvarchar", "valueLength", "50", "adminCanAdd", "1", "adminCanEdit", "1", "anonymousCanAdd", "1", "xuhao", "1")));
                    var fields = Get(admin, "/e/api/index/?method=CustomerField.GetList");
                    _Content = new Dictionary<string, string>
                    {
                        { "subTable", subTableName },
                        { "itemsField", Regex.Match(fields, "\"Id\":(\\d+),\"TableName\":\"etest\",\"Name\":\"items\"").Groups[1].Value },
                        { "grpField", Regex.Match(fields, "\"Id\":(\\d+),\"TableName\":\"etest\",\"Name\":\"grp\"").Groups[1].Value },
                    };
                    return _Content;
                }
            }
        }

        private static string GuestPost(HttpClient browser, string title)
        {
            return SiteFixture.Post(browser, "/e/InfoData/Add/?table=etest", Form("guid", Guid.NewGuid().ToString("N"), "title", title, "content", "body", "thedate", "2026-01-02 03:04:05", "memo", new string('m', 5000)));
        }

        private static string Md5(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        private static MultipartFormDataContent Chunk(string md5, int index, byte[] data)
        {
            var form = new MultipartFormDataContent();
            foreach (var pair in Form("fileType", "file", "fileMd5", md5, "chunkMd5", data == null ? "" : Md5(data), "chunksCount", "2", "chunkIdx", index.ToString(), "fileName", "hello.txt", "tableName", "etest", "fieldName", "content"))
                form.Add(new StringContent(pair.Value), pair.Key);
            if (data != null) form.Add(new ByteArrayContent(data), "data", "blob");
            else form.Add(new StringContent("true"), "isMerge");
            return form;
        }

        [Fact]
        public void A_file_uploaded_in_two_chunks_is_stored_listed_and_downloaded()
        {
            Content();
            var md5 = Guid.NewGuid().ToString("N");
            using (var guest = TestSite.Browser())
            {
                var refused = guest.PostAsync(TestSite.Url("/e/UploadApi/Index/"), Chunk(md5, 0, Encoding.ASCII.GetBytes("hello "))).Result.Content.ReadAsStringAsync().Result;
                Assert.Contains("禁止游客上传文件", refused);
            }
            using (var admin = AdminTests.LoggedIn())
            {
                Assert.Contains("\"State\":1", admin.PostAsync(TestSite.Url("/e/UploadApi/Index/"), Chunk(md5, 0, Encoding.ASCII.GetBytes("hello "))).Result.Content.ReadAsStringAsync().Result);
                Assert.Contains("\"State\":1", admin.PostAsync(TestSite.Url("/e/UploadApi/Index/"), Chunk(md5, 1, Encoding.ASCII.GetBytes("world!"))).Result.Content.ReadAsStringAsync().Result);
                var merged = admin.PostAsync(TestSite.Url("/e/UploadApi/Index/"), Chunk(md5, 0, null)).Result.Content.ReadAsStringAsync().Result;
                var src = Regex.Match(merged, "\"Src\":\"([^\"]+)\"").Groups[1].Value;
                Assert.EndsWith(".txt", src);
                Assert.Equal("hello world!", Get(admin, src));
                Assert.Contains(src.Substring(src.LastIndexOf('/')), Get(admin, "/e/EditorUploadApi/Index/?action=listfile"));

                var download = admin.GetAsync(TestSite.Url("/e/Download/Index/?file=" + src + "&name=hi.txt")).Result;
                Assert.Equal("hello world!", download.Content.ReadAsStringAsync().Result);
                Assert.Contains("hi.txt", download.Content.Headers.ContentDisposition.ToString());
                Assert.Equal(404, (int)admin.GetAsync(TestSite.Url("/e/Download/Index/?file=/../../../../../../../../../../etc/passwd")).Result.StatusCode);
            }
        }

        [Fact]
        public void The_editor_reads_its_config_uploads_an_image_and_lists_it()
        {
            Content();
            using (var admin = AdminTests.LoggedIn())
            {
                Assert.Contains("\"imageActionName\":\"uploadimage\"", Get(admin, "/e/EditorUploadApi/Index/?action=config"));
                var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
                var form = new MultipartFormDataContent { { new ByteArrayContent(png), "upfile", "dot.png" } };
                var uploaded = admin.PostAsync(TestSite.Url("/e/EditorUploadApi/Index/?action=uploadimage&tableName=etest&fieldName=content"), form).Result.Content.ReadAsStringAsync().Result;
                Assert.Contains("\"state\":\"SUCCESS\"", uploaded);
                var url = Regex.Match(uploaded, "\"url\":\"([^\"]+)\"").Groups[1].Value;
                Assert.Contains(url.Substring(url.LastIndexOf('/')), Get(admin, "/e/EditorUploadApi/Index/?action=listimage"));
            }
        }

        [Fact]
        public void The_verification_image_is_a_jpeg_and_a_wrong_code_fails()
        {
            using (var browser = TestSite.Browser())
            {
                var image = browser.GetAsync(TestSite.Url("/e/VerificationCode/Index/")).Result;
                Assert.Equal("image/jpeg", image.Content.Headers.ContentType.MediaType);
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.Content.ReadAsByteArrayAsync().Result.Take(2).ToArray());
                Assert.Contains("验证码输入错误", SiteFixture.Post(browser, "/e/VerificationCode/Validate/", Form("verificationCode", "zzzz")));
            }
        }

        internal static string Token(HttpClient browser, string controller)
        {
            var token = Regex.Match(Get(browser, "/e/" + controller + "/Send/"), "\"token\":\"([^\"]+)\"").Groups[1].Value;
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(token));
        }

        private static string B64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        [Fact]
        public void An_sms_code_reaches_the_sms_service_and_validates_once()
        {
            using (var browser = TestSite.Browser())
            {
                Assert.Contains("\"State\":0", SiteFixture.Post(browser, "/e/SmsCode/Send/", Form("token", B64("forged"), "mobile", B64("13800138000"))));
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, "/e/SmsCode/Send/", Form("token", Token(browser, "SmsCode"), "mobile", B64("13800138000"))));
                var query = Outside.Received("sms", "13800138000");
                Assert.Contains("PhoneNumbers=13800138000", query);
                var code = Regex.Match(query, "\"code\":\"(\\d+)\"").Groups[1].Value;
                Assert.Contains("输入错误", SiteFixture.Post(browser, "/e/SmsCode/Validate/", Form("mobile", "13800138000", "smsCode", "0")));
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, "/e/SmsCode/Validate/", Form("mobile", "13800138000", "smsCode", code)));
            }
        }

        [Fact]
        public void An_email_code_reaches_the_mail_server_and_validates()
        {
            using (var browser = TestSite.Browser())
            {
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, "/e/EmailCode/Send/", Form("token", Token(browser, "EmailCode"), "email", B64("guest@example.com"))));
                var code = Outside.MailCode("guest@example.com");
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, "/e/EmailCode/Validate/", Form("email", "guest@example.com", "emailCode", code)));
            }
        }

        [Fact]
        public void Data_endpoints_return_the_rows_behind_them()
        {
            var content = Content();
            using (var admin = AdminTests.LoggedIn())
            {
                var parentGuid = Guid.NewGuid().ToString("N");
                var parentId = Regex.Match(SiteFixture.Post(admin, "/e/InfoData/Add/?table=etest", Form("guid", parentGuid, "title", "parent", "thedate", "2026-01-02 03:04:05")), "\"Data\":(\\d+)").Groups[1].Value;
                var sub = "fieldId=" + content["itemsField"] + "&parentId=" + parentId;
                Assert.Contains("name=\"guid\"", Get(admin, "/e/SubData/Add/?" + sub));
                Assert.Contains("\"State\":1", SiteFixture.Post(admin, "/e/SubData/Add/", Form("fieldId", content["itemsField"], "parentId", parentId, "parentGuid", parentGuid, "guid", "s7", "spec", "red")));
                var rows = Get(admin, "/e/SubData/PageListData/?" + sub);
                Assert.Contains("\"RecordCount\":1", rows);
                var rowId = Regex.Match(rows, "\"Id\":(\\d+)").Groups[1].Value;
                Assert.Contains("\"State\":1", SiteFixture.Post(admin, "/e/SubData/Edit/", Form("fieldId", content["itemsField"], "parentId", parentId, "parentGuid", "", "guid", "s8", "Id", rowId, "Spec", "blue")));
                Assert.Contains("\"Spec\":\"blue\"", Get(admin, "/e/SubData/Edit/?" + sub + "&id=" + rowId));
                Assert.Contains("附属信息", Get(admin, "/e/SubData/Index/?" + sub));
                Assert.Equal("1", Get(admin, "/e/SubData/Count/?_fieldId=" + content["itemsField"] + "&parentId=" + parentId));

                var back = admin.GetAsync(TestSite.Url("/e/Auth/Index/?redirectUrl=" + Uri.EscapeDataString(TestSite.Url("/e/HttpException/Forbidden/")))).Result;
                Assert.Contains("usertoken=", back.RequestMessage.RequestUri.Query);
                admin.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");
                var select = "fieldId=" + content["grpField"];
                Assert.Contains("普通会员组", Get(admin, "/e/SelectData/ListData/?" + select));
                Assert.Contains("普通会员组", Get(admin, "/e/SelectData/PageListData/?" + select));
                Assert.Contains("普通会员组", Get(admin, "/e/SelectData/LoadData/?" + select + "&ids=1"));
                Assert.Contains("普通会员组", Get(admin, "/e/PopupSelectData/index/?" + select));
                Assert.Contains("PageListData", Get(admin, "/e/SelectData/Select/?" + select));

                Assert.Contains("用户名已经存在", SiteFixture.Post(admin, "/e/CheckRepeate/CheckUserName/", Form("_validateValue", "admin")));
                Assert.Contains("\"State\":1", SiteFixture.Post(admin, "/e/CheckRepeate/CheckUserName/", Form("_validateValue", "nobody9")));
                Assert.Contains("\"token\":", Get(admin, "/e/GetUserToken/Index/"));
                var avatar = admin.GetAsync(TestSite.Url("/e/GetAvatar/Index/?uid=1")).Result;
                Assert.Equal("image/png", avatar.Content.Headers.ContentType.MediaType);
            }
        }

        [Fact]
        public void A_guest_post_lands_in_the_content_list_counts_clicks_and_previews_at_its_page()
        {
            Content();
            using (var guest = TestSite.Browser())
            {
                Assert.Contains("url中的table参数未定义", SiteFixture.Post(guest, "/e/InfoData/Add/", Form("title", "x")));
                Assert.Contains("未登录或登录超时", Get(guest, "/e/Auth/Index/?redirectUrl=/"));
                var posted = GuestPost(guest, "来自访客的投稿");
                Assert.Contains("\"State\":1", posted);
                var id = Regex.Match(posted, "\"Data\":(\\d+)").Groups[1].Value;
                Assert.Equal("1", SiteFixture.Post(guest, "/e/InfoData/AddClicks/", Form("table", "etest", "id", id)));
                Assert.Equal("2", SiteFixture.Post(guest, "/e/InfoData/AddClicks/", Form("table", "etest", "id", id)));
                Assert.Equal("2", Get(guest, "/e/InfoData/GetClicks/?table=etest&id=" + id));

                var handler = new HttpClientHandler { AllowAutoRedirect = false };
                using (var noRedirect = new HttpClient(handler))
                {
                    var preview = noRedirect.GetAsync(TestSite.Url("/e/Preview/Info/?table=etest&id=" + id)).Result;
                    Assert.EndsWith("/etest/" + id + ".cshtml", preview.Headers.Location.ToString());
                }
            }
            using (var admin = AdminTests.LoggedIn())
            {
                Assert.Contains("来自访客的投稿", Get(admin, "/admin/InfoData/PageListData/?table=etest"));
            }
        }

        [Fact]
        public void An_unknown_path_gets_the_not_found_page()
        {
            using (var browser = TestSite.Browser())
            {
                var response = browser.GetAsync(TestSite.Url("/no/such/page/here/")).Result;
                Assert.Equal(404, (int)response.StatusCode);
                Assert.Contains("页面不存在", response.Content.ReadAsStringAsync().Result);
                Assert.Contains("禁止访问", Get(browser, "/e/HttpException/Forbidden/"));
            }
        }

        [Fact]
        public void A_table_closed_to_guest_posts_refuses_them()
        {
            using (var guest = TestSite.Browser())
            {
                Content();
                using (var admin = AdminTests.LoggedIn())
                {
                    SiteFixture.Post(admin, "/admin/InfoTable/Add/", Form("guid", "et2", "name", "eclosed", "remark", "closed", "siteId", "1", "xuhao", "10", "urlSymbol", "eclosed", "pagesize", "20"));
                }
                Assert.Contains("未开启投稿功能", SiteFixture.Post(guest, "/e/InfoData/Add/?table=eclosed", Form("guid", "g", "title", "x")));
            }
        }
    }
}
