using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ValsaLia.Utils.ORM;
using Xunit;

namespace ValsaLia.Tests.Web
{
    // The administrator manages columns, content, tags, custom routes, templates and files from the
    // admin frame, through the same requests the admin views send.
    [Collection("site")]
    public class ContentTests
    {
        private const string Table = "news8";
        private static readonly object _Lock = new object();
        private static string _TableId;

        public ContentTests(SiteFixture site)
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

        public static string PostJson(HttpClient browser, string path, string json)
        {
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            return browser.PostAsync(TestSite.Url(path), content).Result.Content.ReadAsStringAsync().Result;
        }

        private static string Post(HttpClient browser, string path, Dictionary<string, string> form)
        {
            return SiteFixture.Post(browser, path, form);
        }

        public static string Id(string tips)
        {
            return Regex.Match(tips, "\"Data\":(\\d+)").Groups[1].Value;
        }

        // The content model the articles go into (its own jobs belong to the content-model screens).
        private static string TableId(HttpClient browser)
        {
            lock (_Lock)
            {
                if (_TableId == null)
                {
                    var added = Post(browser, Admin("InfoTable/Add/"), new Dictionary<string, string>
                    {
                        { "guid", Guid.NewGuid().ToString("N") }, { "name", Table }, { "remark", "新闻8" }, { "siteId", "1" }, { "urlSymbol", Table }, { "orderby", "id desc" }, { "pagesize", "2" }
                    });
                    Assert.Contains("\"State\":1", added);
                    _TableId = Id(added);
                }
                return _TableId;
            }
        }

        public static string AddColumn(HttpClient browser, string name, string path, string columnContent = "{}")
        {
            return PostJson(browser, Admin("Column/ColumnAdd/"), "{\"column\":{\"guid\":\"" + Guid.NewGuid().ToString("N") + "\",\"siteId\":1,\"parentId\":0,\"name\":\"" + name + "\",\"path\":\"" + path +
                "\",\"columnType\":1,\"tableId\":" + TableId(browser) + ",\"xuhao\":1,\"show\":1},\"templateSet\":{\"template\":\"\",\"templateDetail\":\"\"},\"seoSet\":{\"title\":\"\",\"keywords\":\"\",\"description\":\"\"},\"columnContent\":" + columnContent + "}");
        }

        private static string AddArticle(HttpClient browser, string columnId, string title, string subColumnIds = "")
        {
            return PostJson(browser, Admin("InfoData/InfoAdd/?table=" + Table), "{\"formData\":{\"guid\":\"" + Guid.NewGuid().ToString("N") + "\",\"columnId\":" + columnId + ",\"title\":\"" + title +
                "\",\"content\":\"正文\",\"thedate\":\"2024-05-06 07:08:09\",\"state\":1},\"seoSet\":{\"Title\":\"\",\"Keywords\":\"\",\"Description\":\"\"},\"templateSet\":{\"TemplateDetail\":\"\"},\"urlSet\":{\"ZdyPath\":\"\",\"ZdyUrl\":\"\"},\"subColumnIds\":[" + subColumnIds + "],\"tags\":\"\"}");
        }

        [Fact]
        public void Column_is_created_edited_given_seo_text_and_deleted_and_a_repeated_path_is_refused()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("栏目管理", Get(browser, Admin("Column/Index/")));
                Assert.Contains("ColumnAdd", Get(browser, Admin("Column/Add/")));
                var added = AddColumn(browser, "公司新闻", "company8");
                Assert.Contains("\"State\":1", added);
                var id = Id(added);
                Assert.Contains("访问路径已经存在", AddColumn(browser, "重复", "company8"));
                // Several lines add one column each; a blank line of a CRLF text adds none.
                AddColumn(browser, "多行甲\\r\\n\\r\\n多行乙", "multi8");
                Assert.Matches("\"Name\":\"多行乙\",[^{}]*\"Path\":\"multi8_2\"", Get(browser, Admin("Column/ListData/")));

                var edited = PostJson(browser, Admin("Column/ColumnEdit/"), "{\"column\":{\"id\":" + id + ",\"guid\":\"" + Guid.NewGuid().ToString("N") + "\",\"siteId\":1,\"parentId\":0,\"name\":\"公司动态\",\"path\":\"company8\",\"columnType\":1,\"tableId\":" + TableId(browser) +
                    ",\"xuhao\":2,\"show\":1},\"templateSet\":{\"template\":\"list\",\"templateDetail\":\"detail\"},\"seoSet\":{\"title\":\"\",\"keywords\":\"\",\"description\":\"\"},\"columnContent\":{}}");
                Assert.Contains("\"State\":1", edited);
                Assert.Contains("公司动态", Get(browser, Admin("Column/Edit/?id=" + id)));
                Assert.Contains("\"id\":" + id + ",", Get(browser, "/e/Column/GetList/?tableId=" + TableId(browser) + "&uid=1"));

                string contentId = "", page = "";
                foreach (var title in new[] { "栏目标题", "栏目新标题" })
                {
                    Assert.Contains("\"State\":1", PostJson(browser, Admin("Column/ContentSet/"), "{\"columnId\":" + id + ",\"seoSet\":{\"title\":\"" + title + "\"},\"columnContent\":{" + contentId + "\"Guid\":\"" + Guid.NewGuid().ToString("N") + "\"}}"));
                    page = Get(browser, Admin("Column/ContentSet/?id=" + id));
                    contentId = "\"Id\":" + Regex.Match(page, "columnContent: \\{[^}]*\"Id\":(\\d+)").Groups[1].Value + ",";
                }
                Assert.Contains("栏目新标题", page);
                Post(browser, Admin("Field/Add/"), new Dictionary<string, string> { { "guid", Guid.NewGuid().ToString("N") }, { "tableName", "pa_column_content_set" }, { "name", "intro8" }, { "remark", "简介" }, { "fieldType", "text" }, { "valueType", "nvarchar" }, { "valueLength", "50" }, { "adminCanAdd", "1" }, { "adminCanEdit", "1" } });
                Assert.Contains("\"Intro8\"", Get(browser, Admin("Column/ContentSet/?id=" + id)));
                var seo = PostJson(browser, Admin("Column/ContentSet/"), "{\"columnId\":" + id + ",\"seoSet\":{\"title\":\"动态标题\",\"keywords\":\"动态\",\"description\":\"公司的动态\"},\"columnContent\":{" + contentId + "\"Guid\":\"" + Guid.NewGuid().ToString("N") + "\",\"Intro8\":\"栏目简介\"}}");
                Assert.Contains("\"State\":1", seo);
                var contentSet = Get(browser, Admin("Column/ContentSet/?id=" + id));
                Assert.Contains("动态标题", contentSet);
                Assert.Contains("栏目简介", contentSet);
                Assert.Contains("\"State\":1", PostJson(browser, Admin("Column/ContentSet/"), "{\"columnId\":" + id + ",\"seoSet\":{\"title\":\"动态标题\"},\"columnContent\":{" + contentId + "\"Guid\":\"" + Guid.NewGuid().ToString("N") + "\",\"Intro8\":\"新的简介\"}}"));
                Assert.Contains("新的简介", Get(browser, Admin("Column/ContentSet/?id=" + id)));
                Assert.Contains("Guid参数错误", PostJson(browser, Admin("Column/ContentSet/"), "{\"columnId\":" + id + ",\"seoSet\":{},\"columnContent\":{}}"));
                Assert.Contains("无效的Id参数", Get(browser, Admin("Column/ContentSet/?id=999999")));
                Assert.Contains("无效的栏目Id", PostJson(browser, Admin("Column/ContentSet/"), "{\"columnId\":999999,\"seoSet\":{},\"columnContent\":{}}"));

                Assert.Contains("\"State\":1", Post(browser, Admin("Column/SetMultiple/"), new Dictionary<string, string> { { "ids", id }, { "_Target", "true" }, { "target", "_blank" } }));
                Assert.Contains("\"Target\":\"_blank\"", Get(browser, Admin("Column/Edit/?id=" + id)));

                Assert.Contains("\"State\":1", Post(browser, Admin("Column/Delete/"), new Dictionary<string, string> { { "id", id } }));
                Assert.DoesNotContain("\"Id\":" + id + ",", Get(browser, Admin("Column/ListData/")));
                using (var db = TestDb.Context("valsalia_test"))
                {
                    Assert.Null(db.GetField("pa_column_seo_set", "id", "columnId=" + id));
                    Assert.Null(db.GetField("pa_column_template_set", "id", "columnId=" + id));
                }
            }
        }

        [Fact]
        public void Column_added_with_the_forms_home_type_lists_as_home_and_serves_the_site_root()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var home = Regex.Match(Get(browser, Admin("Column/Add/")), "<option value=\"(\\d+)\">首页</option>").Groups[1].Value;
                var id = Regex.Match(Get(browser, Admin("Column/ListData/")), "\"Id\":(\\d+),[^{}]*\"ColumnType\":" + home + ",").Groups[1].Value;
                if (id == "")
                {
                    id = Id(PostJson(browser, Admin("Column/ColumnAdd/"), "{\"column\":{\"guid\":\"" + Guid.NewGuid().ToString("N") + "\",\"siteId\":1,\"parentId\":0,\"name\":\"首页\",\"path\":\"\",\"columnType\":" + home +
                        ",\"tableId\":0,\"xuhao\":0,\"show\":1},\"templateSet\":{\"template\":\"index\",\"templateDetail\":\"\"},\"seoSet\":{\"title\":\"\",\"keywords\":\"\",\"description\":\"\"},\"columnContent\":{}}"));
                }
                Assert.Matches("\"Id\":" + id + ",[^{}]*\"_ColumnType\":\"首页\"", Get(browser, Admin("Column/ListData/")));
                PostJson(browser, Admin("Column/ContentSet/"), "{\"columnId\":" + id + ",\"seoSet\":{\"title\":\"首页八\",\"keywords\":\"\",\"description\":\"\"},\"columnContent\":{\"Guid\":\"" + Guid.NewGuid().ToString("N") + "\"}}");
                Assert.Contains("<title>首页八</title>", Get(browser, "/"));
            }
        }

        [Fact]
        public void Column_is_moved_under_another_and_the_order_numbers_are_saved()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var parent = Id(AddColumn(browser, "父栏目", "parent8"));
                var child = Id(AddColumn(browser, "子栏目", "child8"));
                Assert.Contains("转移", Get(browser, Admin("CommonMethod/Transfer/?table=pa_column&ids=" + child)));
                var moved = Post(browser, Admin("CommonMethod/Transfer/?table=pa_column"), new Dictionary<string, string> { { "ids", child }, { "targetId", parent } });
                Assert.Contains("\"State\":1", moved);
                var data = "[{\"Id\":" + parent + ",\"Xuhao\":7}]";
                Assert.Contains("\"State\":1", Post(browser, Admin("CommonMethod/UpdataListXuhao/?table=pa_column"), new Dictionary<string, string> { { "data", data } }));

                var list = Get(browser, Admin("Column/ListData/"));
                Assert.Matches("\"Id\":" + parent + ",[^{]*\"Xuhao\":7", list);
                Assert.Contains("\"Id\":" + child + ",\"SiteId\":1,\"ParentId\":" + parent + ",", Get(browser, Admin("Column/ListData/?parentId=" + parent)));

                // Four levels deep, the path option lists the ancestors from the top down.
                var grand = Id(AddColumn(browser, "孙栏目", "grand8"));
                var great = Id(AddColumn(browser, "曾孙栏目", "great8"));
                Post(browser, Admin("CommonMethod/Transfer/?table=pa_column"), new Dictionary<string, string> { { "ids", grand }, { "targetId", child } });
                Post(browser, Admin("CommonMethod/Transfer/?table=pa_column"), new Dictionary<string, string> { { "ids", great }, { "targetId", grand } });
                Assert.Contains(">父栏目>子栏目>孙栏目>曾孙栏目\"", Get(browser, Admin("Column/GetColumnPathOptions/?value=" + great)));
            }
        }

        [Fact]
        public void Article_is_added_listed_found_edited_counted_recycled_restored_and_deleted()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var column = Id(AddColumn(browser, "文章栏目", "articles8"));
                Assert.Contains("新闻8", Get(browser, Admin("InfoData/Add/?table=" + Table)));
                var added = AddArticle(browser, column, "第一篇文章");
                Assert.Contains("\"State\":1", added);
                var id = Id(added);
                Assert.Contains("Guid参数错误", PostJson(browser, Admin("InfoData/InfoAdd/?table=" + Table), "{\"formData\":{\"title\":\"无guid\",\"thedate\":\"2024-05-06 07:08:09\"}}"));

                Assert.Contains("新闻8 管理", Get(browser, Admin("InfoData/Index/?table=" + Table)));
                Assert.Contains("第一篇文章", Get(browser, Admin("InfoData/PageListData/?table=" + Table + "&page=1")));
                Assert.Contains("第一篇文章", Get(browser, Admin("InfoData/PageListData/?table=" + Table + "&page=1&title=" + Uri.EscapeDataString("一篇"))));
                Assert.DoesNotContain("第一篇文章", Get(browser, Admin("InfoData/PageListData/?table=" + Table + "&page=1&title=" + Uri.EscapeDataString("没有这篇"))));

                var edited = PostJson(browser, Admin("InfoData/InfoEdit/?table=" + Table), "{\"formData\":{\"id\":" + id + ",\"guid\":\"" + Guid.NewGuid().ToString("N") + "\",\"columnId\":" + column +
                    ",\"title\":\"改过的文章\",\"content\":\"新正文\",\"thedate\":\"2024-05-06 07:08:09\",\"state\":0},\"seoSet\":{\"Title\":\"文章SEO\",\"Keywords\":\"\",\"Description\":\"\"},\"templateSet\":{\"TemplateDetail\":\"\"},\"urlSet\":{\"ZdyPath\":\"\",\"ZdyUrl\":\"{" + Table + ":" + id + "}\"},\"subColumnIds\":[],\"tags\":\"标签八\"}");
                Assert.Contains("\"State\":1", edited);
                var form = Get(browser, Admin("InfoData/Edit/?table=" + Table + "&id=" + id));
                Assert.Contains("改过的文章", form);
                Assert.Contains("标签八", form);
                Assert.Contains("\"countI\":1", Get(browser, Admin("InfoData/GetCount/?table=" + Table)));
                // A custom address that refers to the article itself gives no address.
                Assert.Contains("无效的参数", Get(browser, "/e/Preview/Info/?table=" + Table + "&id=" + id));
                // Setting only the custom path keeps that custom address.
                Assert.Contains("\"State\":1", Post(browser, Admin("InfoData/SetMultiple/?table=" + Table), new Dictionary<string, string> { { "ids", id }, { "_url_set_ZdyPath", "1" }, { "zdyPath", "p8" } }));
                Assert.Contains("无效的参数", Get(browser, "/e/Preview/Info/?table=" + Table + "&id=" + id));

                Assert.Contains("\"State\":1", Post(browser, Admin("InfoData/Recycle/?table=" + Table), new Dictionary<string, string> { { "ids", id } }));
                Assert.Contains("改过的文章", Get(browser, Admin("InfoData/PageListData/?table=" + Table + "&state=-3")));
                Assert.Contains("\"State\":1", Post(browser, Admin("CommonMethod/SetField/?table=" + Table), new Dictionary<string, string> { { "ids", id }, { "setField", "state" }, { "setValue", "1" } }));
                Assert.Contains("改过的文章", Get(browser, Admin("InfoData/PageListData/?table=" + Table + "&state=1")));
                Assert.Contains("\"State\":1", Post(browser, Admin("InfoData/SetMultiple/?table=" + Table), new Dictionary<string, string> { { "ids", id }, { "_isGood", "1" }, { "isGood", "1" } }));
                Assert.Contains("\"IsGood\":1", Get(browser, Admin("InfoData/PageListData/?table=" + Table + "&searchField=id&searchKeyword=" + id)));

                Assert.Contains("\"State\":1", Post(browser, Admin("InfoData/Delete/?table=" + Table), new Dictionary<string, string> { { "ids", id } }));
                Assert.DoesNotContain("改过的文章", Get(browser, Admin("InfoData/PageListData/?table=" + Table)));
                Assert.Contains("无效的table参数", Get(browser, Admin("InfoData/PageListData/?table=no_such_table")));
            }
        }

        [Fact]
        public void Content_list_page_2_shows_entries_that_are_not_on_page_1()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var key = Regex.Match(Get(browser, Admin("InfoData/Index/?table=" + Table)), "q.set\\('(\\w+)', page\\)").Groups[1].Value;
                var column = Id(AddColumn(browser, "分页栏目", "paging8"));
                for (int i = 1; i <= 3; i++) AddArticle(browser, column, "分页文章" + i);
                var list = Admin("InfoData/PageListData/?table=" + Table + "&title=" + Uri.EscapeDataString("分页文章") + "&" + key + "=");
                var second = Regex.Match(Get(browser, list + "2"), "分页文章\\d").Value;
                Assert.NotEqual("", second);
                Assert.DoesNotContain(second, Get(browser, list + "1"));
            }
        }

        [Fact]
        public void Article_in_two_columns_stays_in_both_after_an_edit_from_its_page()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var main = Id(AddColumn(browser, "主栏目", "main8"));
                var extra = Id(AddColumn(browser, "副栏目", "extra8"));
                var id = Id(AddArticle(browser, main, "两栏文章", extra));
                var ids = Regex.Match(Get(browser, Admin("InfoData/Edit/?table=" + Table + "&id=" + id)), "subColumnIds = \\[([\\d,]*)\\]").Groups[1].Value;
                Assert.Contains(extra, ids.Split(','));
                Assert.Contains("\"State\":1", PostJson(browser, Admin("InfoData/InfoEdit/?table=" + Table), "{\"formData\":{\"id\":" + id + ",\"guid\":\"" + Guid.NewGuid().ToString("N") + "\",\"columnId\":" + main +
                    ",\"title\":\"两栏文章\",\"content\":\"正文\",\"thedate\":\"2024-05-06 07:08:09\",\"state\":1},\"seoSet\":{\"Title\":\"\",\"Keywords\":\"\",\"Description\":\"\"},\"templateSet\":{\"TemplateDetail\":\"\"},\"urlSet\":{\"ZdyPath\":\"\",\"ZdyUrl\":\"\"},\"subColumnIds\":[" + ids + "],\"tags\":\"\"}"));
                Assert.Matches("subColumnIds = \\[[\\d,]*\\b" + extra + "\\b", Get(browser, Admin("InfoData/Edit/?table=" + Table + "&id=" + id)));
            }
        }

        [Fact]
        public void Three_articles_are_exported_to_an_excel_file_and_imported_back_as_new_rows()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var column = Id(AddColumn(browser, "导出栏目", "export8"));
                var export = new List<KeyValuePair<string, string>> { Pair("SourceType", "0"), Pair("OrderBy", "id asc"), Pair("ShowFields", "id"), Pair("ShowFields", "columnId"), Pair("ShowFields", "title"), Pair("ShowFields", "thedate") };
                for (int i = 1; i <= 3; i++)
                {
                    export.Add(Pair("Ids", Id(AddArticle(browser, column, "导出文章" + i))));
                }
                Assert.Contains("导出", Get(browser, Admin("InfoData/ExportExcel/?table=" + Table)));
                var exported = browser.PostAsync(TestSite.Url(Admin("InfoData/ExportExcel/?table=" + Table)), new FormUrlEncodedContent(export)).Result.Content.ReadAsStringAsync().Result;
                var file = Regex.Match(exported, "\"Data\":\"([^\"]+\\.xlsx)\"").Groups[1].Value;
                Assert.StartsWith("/upload/_temp/新闻8_", file);
                var bytes = browser.GetByteArrayAsync(TestSite.Url(file)).Result;

                Assert.Contains("导入", Get(browser, Admin("InfoData/ImportExcel/?table=" + Table)));
                string md5;
                using (var hash = MD5.Create()) md5 = BitConverter.ToString(hash.ComputeHash(bytes)).Replace("-", "").ToLower();
                var chunk = new MultipartFormDataContent
                {
                    { new StringContent(md5), "fileMd5" }, { new StringContent(md5), "chunkMd5" }, { new StringContent("1"), "chunksCount" }, { new StringContent("0"), "chunkIdx" },
                    { new StringContent("export.xlsx"), "fileName" }, { new ByteArrayContent(bytes), "data", "export.xlsx" }
                };
                var uploaded = browser.PostAsync(TestSite.Url(Admin("InfoData/UploadExcel/?table=" + Table)), chunk).Result.Content.ReadAsStringAsync().Result;
                var src = Regex.Match(uploaded, "\"Src\":\"([^\"]+)\"").Groups[1].Value;
                Assert.EndsWith(".xlsx", src);

                var before = Regex.Matches(Get(browser, Admin("InfoData/PageListData/?table=" + Table + "&title=" + Uri.EscapeDataString("导出文章"))), "\"RecordCount\":(\\d+)")[0].Groups[1].Value;
                var imported = Post(browser, Admin("InfoData/ImportExcel/?table=" + Table), new Dictionary<string, string> { { "ExcelPath", src }, { "ColumnId", "0" }, { "State", "1" } });
                Assert.Contains("\"State\":1", imported);
                var after = Regex.Matches(Get(browser, Admin("InfoData/PageListData/?table=" + Table + "&title=" + Uri.EscapeDataString("导出文章"))), "\"RecordCount\":(\\d+)")[0].Groups[1].Value;
                Assert.Equal(int.Parse(before) + 3, int.Parse(after));
                Assert.Contains("数据文件不存在", Post(browser, Admin("InfoData/ImportExcel/?table=" + Table), new Dictionary<string, string> { { "ExcelPath", "/upload/_temp/none.xlsx" } }));
            }
        }

        private static KeyValuePair<string, string> Pair(string key, string value)
        {
            return new KeyValuePair<string, string>(key, value);
        }

        [Fact]
        public void Tag_is_added_and_listed_and_a_repeated_name_is_refused()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var tableId = TableId(browser);
                Assert.Contains("标签管理", Get(browser, Admin("Tag/Index/?TableId=" + tableId)));
                var tag = new Dictionary<string, string> { { "guid", Guid.NewGuid().ToString("N") }, { "tableId", tableId }, { "name", "热点八" }, { "count", "0" } };
                Assert.Contains("\"State\":1", Post(browser, Admin("Tag/Add/"), tag));
                Assert.Contains("热点八", Get(browser, Admin("Tag/PageListData/?tableId=" + tableId)));
                tag["guid"] = Guid.NewGuid().ToString("N");
                Assert.Contains("标签已经存在，请重新填写！", Post(browser, Admin("Tag/Add/"), tag));
                // A plain form post: browsers send Origin with it, which does not make it AJAX.
                browser.DefaultRequestHeaders.Add("Origin", TestSite.Url("").TrimEnd('/'));
                Assert.Equal("标签已经存在，请重新填写！", Post(browser, Admin("Tag/Add/"), tag));
                Assert.Contains("选择标签", Get(browser, Admin("Tag/Select/?tableId=" + tableId)));
            }
        }

        [Fact]
        public void Custom_route_file_and_route_are_added_and_listed_and_an_empty_rule_is_refused()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("路由分类", Get(browser, Admin("CustomRouteCategory/Index/")));
                var file = new Dictionary<string, string> { { "Name", "page8Route.config" }, { "FullName", "/Templates/default/" }, { "Remark", "单页路由" } };
                Assert.Contains("\"State\":1", Post(browser, Admin("CustomRouteCategory/Add/"), file));
                Assert.Contains("page8Route.config", Get(browser, Admin("CustomRouteCategory/ListData/?path=/Templates/default")));
                file["Name"] = "page8Routes.xml";
                Assert.Contains("文件必须包含Route.config！", Post(browser, Admin("CustomRouteCategory/Add/"), file));

                Assert.Contains("自定义路由", Get(browser, Admin("CustomRoute/Add/")));
                var route = new Dictionary<string, string>
                {
                    { "SiteTemplateDirectory", "/Templates/default" }, { "FileName", "page8Route.config" }, { "UrlConstraint", "^about8/?$" }, { "ViewPath", "/Templates/default/Views/About.cshtml" },
                    { "Title", "关于我们" }, { "Keywords", "" }, { "Description", "" }, { "HttpcacheSolutionId", "0" }, { "Remark", "关于页" }
                };
                Assert.Contains("\"State\":1", Post(browser, Admin("CustomRoute/Add/"), route));
                Assert.Contains("^about8/?$", Get(browser, Admin("CustomRoute/PageListData/?SiteTemplateDirectory=/Templates/default&FileName=page8Route.config")));
                route["UrlConstraint"] = "";
                Assert.Contains("Url规则不能为空！", Post(browser, Admin("CustomRoute/Add/"), route));
            }
        }

        [Fact]
        public void Template_list_shows_templates_default_and_the_file_manager_clears_temporary_files()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var index = Get(browser, Admin("TemplateManager/Index/"));
                Assert.Contains("/Templates/default/", index);
                var siteId = Regex.Match(index, "data.siteId = '(\\d+)'").Groups[1].Value;
                foreach (var step in new[] { "AddFile/?name=t8.txt", "AddDirectory/?name=d8", "Rename/?oldName=t8.txt&newName=t9.txt&type=1", "Delete/?name=t9.txt&type=1", "Delete/?name=d8&type=0" })
                {
                    var form = new Dictionary<string, string> { { "path", "" }, { "siteId", siteId } };
                    foreach (var pair in step.Substring(step.IndexOf('?') + 1).Split('&')) form[pair.Split('=')[0]] = pair.Split('=')[1];
                    Assert.Contains("\"State\":1", Post(browser, Admin("TemplateManager/" + step.Substring(0, step.IndexOf('?'))), form));
                }
                Assert.Contains("{\"text\":\"default\"}", Get(browser, Admin("TemplateManager/TemplatesDirectoryList/")));
                Assert.Contains("/Templates/default/", Get(browser, Admin("TemplateManager/ListData/")));
                Assert.Contains("当前页面所在站点已切换", Post(browser, Admin("TemplateManager/AddFile/"), new Dictionary<string, string> { { "siteId", "999" }, { "name", "x.cshtml" } }));

                Assert.Contains("模板安装", Get(browser, Admin("FileManager/TemplateInstall/")));
                // ClearTemp counts hours: with 1, what under /upload/~temp/ is two hours old goes (Mono dates it by its write time) and a new file stays
                var temp = Path.Combine(Environment.GetEnvironmentVariable("VALSALIA_TEST_SITE_ROOT"), "Upload", "~temp");
                var oldDirectory = Directory.CreateDirectory(Path.Combine(temp, "old8")).FullName;
                var oldFile = Path.Combine(temp, "old8.txt");
                var newFile = Path.Combine(temp, "new8.txt");
                File.WriteAllText(oldFile, "old");
                File.WriteAllText(Path.Combine(oldDirectory, "in.txt"), "old");
                File.WriteAllText(newFile, "new");
                File.SetLastWriteTime(oldFile, DateTime.Now.AddHours(-2));
                Directory.SetLastWriteTime(oldDirectory, DateTime.Now.AddHours(-2));
                Assert.Contains("\"State\":1", Post(browser, Admin("FileManager/ClearTemp/"), new Dictionary<string, string> { { "expire", "1" } }));
                Assert.True(PluginTaskTests.Within(10, () => !File.Exists(oldFile) && !Directory.Exists(oldDirectory)));
                Assert.True(File.Exists(newFile));
                Assert.Contains("\"Name\":\"Templates\"", Get(browser, Admin("FileManager/ListData/")));
                Assert.Contains("请选择要删除的文件或文件夹！", Post(browser, Admin("FileManager/Delete/"), new Dictionary<string, string> { { "name", "" } }));
            }
        }
    }
}
