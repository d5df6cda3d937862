using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using ValsaLia.Utils;
using Xunit;

namespace ValsaLia.Tests.Web
{
    // The Web API /e/api/index/?method=Name, called by a client with an access key made in the admin.
    [Collection("site")]
    public class ApiTests
    {
        private static string _KeyId, _KeySecret;

        public ApiTests(SiteFixture site)
        {
            site.EnsureInstalled();
            lock (typeof(ApiTests))
            {
                if (_KeyId != null) return;
                using (var admin = AdminTests.LoggedIn())
                {
                    _KeyId = "ak" + Guid.NewGuid().ToString("N").Substring(0, 16);
                    _KeySecret = Guid.NewGuid().ToString("N");
                    var added = SiteFixture.Post(admin, "/admin/AccessKey/Add/", new Dictionary<string, string> { { "accessKeyId", _KeyId }, { "accessKeySecret", _KeySecret }, { "authorizations", "" } });
                    Assert.Contains("\"State\":1", added);
                }
            }
        }

        private static WebApiHelper Signed()
        {
            return new WebApiHelper(TestSite.Url("/e/api/index/"), _KeyId, _KeySecret) { TimeoutSecond = 60000 };
        }

        private static string Get(string method, params string[] pairs)
        {
            var query = new Dictionary<string, string> { { "method", method } };
            for (int i = 0; i < pairs.Length; i += 2) query[pairs[i]] = pairs[i + 1];
            return Signed().Get(query);
        }

        private static string Post(string method, params string[] pairs)
        {
            var form = new Dictionary<string, string> { { "method", method } };
            for (int i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return Signed().Post(form);
        }

        [Fact]
        public void Each_method_group_answers_a_signed_call_with_data_and_a_call_missing_a_parameter_with_its_message()
        {
            var content = ETests.Content();
            using (var guest = TestSite.Browser())
            {
                var posted = SiteFixture.Post(guest, "/e/InfoData/Add/?table=etest", new Dictionary<string, string> { { "guid", "api1guid" }, { "title", "接口数据" }, { "thedate", "2026-01-02 03:04:05" } });
                var id = Regex.Match(posted, "\"Data\":(\\d+)").Groups[1].Value;

                Assert.Equal("null", Get("App.GetAppInfo", "name", "noapp"));
                Assert.Contains("无效的安装包", Post("App.Install"));
                Assert.StartsWith("pa_attachments_", Get("AttachmentTable.Get", "parentTable", "etest"));
                Assert.Contains("未找到对应的附件表", Post("AttachmentTable.Remove"));
                Assert.StartsWith("[", Get("AttachmentData.GetList", "parentTable", "etest", "parentField", "content", "parentId", id));
                Assert.Contains("未找对对应的附件表", Post("AttachmentData.UpdateState"));
                Assert.Equal("", Get("CategoryData.GetList"));
                Assert.StartsWith("[", Get("Column.GetList"));
                Assert.Equal("", Get("Column.GetData"));
                Assert.Contains("普通会员组", Get("CommonData.GetList", "table", "pa_member_group"));
                Assert.Equal("", Get("CommonData.GetList"));
                Assert.Contains("\"Name\":\"items\"", Get("CustomerField.GetList"));
                Assert.Equal("null", Get("CustomerField.GetData"));
                Assert.Contains("默认部门", Get("Department.GetList"));
                Assert.Equal("", Get("Department.GetName"));
                Assert.Contains("普通会员组", Get("MemberGroup.GetList"));
                Assert.Equal("", Get("MemberGroup.GetName"));
                Assert.Contains("接口数据", Get("InfoData.GetData", "table", "etest", "id", id));
                Assert.Contains("table参数错误", Post("InfoData.Add"));
                Assert.Contains("\"UserName\":\"admin\"", Get("Member.GetUser", "id", "1"));
                Assert.Equal("", Get("Member.GetData"));
                Assert.Equal("", Get("Member.Account.GetCurrentUser"));
                Assert.Contains("UserToken未定义", Get("AdminPermissions.Validate"));
                Assert.Contains("\"HttpCode\":401", Get("MemberPermissions.Validate"));
                Assert.Contains("mobiles不能为空", Post("SendNotice.SendSms"));
                Assert.Contains("\"State\":0", Post("SendNotice.SendMail"));
                Assert.Contains("\"State\":0", Post("SiteAdmin.Delete"));
                Assert.Contains("\"value\":1", Get("SiteAdmin.GetAdminSiteOptions"));
                Assert.Contains("\"Directory\":\"", Get("Site.GetList"));
                Assert.Equal("", Get("Site.GetData"));
                Assert.Contains("\"State\":1", Post("SubData.Add", "Table", content["subTable"], "ParentId", id, "ParentGuid", "api1guid", "guid", "apisub", "spec", "blue"));
                Assert.Contains("参数错误", Post("SubData.Delete"));
                Assert.Contains("\"State\":1", Post("WebLog.Add", "weblogType", "1", "Message", "from the api test"));
                Assert.Contains("\"State\":1", Post("WebLog.Add"));
            }
        }

        [Fact]
        public void Detail_methods_answer_with_the_rows_made_in_the_admin()
        {
            using (var admin = AdminTests.LoggedIn())
            {
                // The column's content settings are added with it, in the add's own transaction.
                var column = ContentTests.Id(ContentTests.AddColumn(admin, "接口栏目", "api9", "{\"guid\":\"" + Guid.NewGuid().ToString("N") + "\"}"));
                var group = ContentTests.Id(SiteFixture.Post(admin, "/admin/MemberGroup/Add/", new Dictionary<string, string> { { "guid", Guid.NewGuid().ToString("N") }, { "name", "接口组" }, { "remark", "" }, { "canReg", "1" }, { "rank", "3" } }));
                var department = ContentTests.Id(SiteFixture.Post(admin, "/admin/Department/Add/", new Dictionary<string, string> { { "guid", Guid.NewGuid().ToString("N") }, { "parentId", "1" }, { "name", "接口部" }, { "isFinal", "1" }, { "xuhao", "3" } }));
                Assert.Contains("\"Name\":\"接口栏目\"", Get("Column.GetDetail", "id", column));
                Assert.Contains("\"ColumnId\":" + column, Get("Column.GetContentDetail", "id", column));
                Assert.Contains("\"Name\":\"接口部\"", Get("Department.GetDetail", "id", department));
                Assert.Contains("\"Name\":\"接口组\"", Get("MemberGroup.GetDetail", "id", group));
                // The installer's admin is a super admin, whom no menu permission limits.
                Assert.Contains("\"State\":1,\"HttpCode\":200", admin.GetStringAsync(TestSite.Url("/e/api/index/?method=AdminPermissions.Validate&nameSpace=ValsaLia.Web.Areas.Admin.Controllers&controllerName=Administrator&actionName=Index&requestType=Get")).Result);
            }
        }

        [Fact]
        public void An_unknown_method_is_refused()
        {
            using (var client = new HttpClient())
            {
                var response = client.GetAsync(TestSite.Url("/e/api/index/?method=No.Such")).Result;
                Assert.Equal(403, (int)response.StatusCode);
                Assert.Equal(403, (int)client.GetAsync(TestSite.Url("/e/api/index/")).Result.StatusCode);
            }
        }
    }
}
