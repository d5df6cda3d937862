using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ValsaLia.Tests.Web
{
    // The public site (template /Templates/default) shows the columns and articles the administrator
    // adds: home, column list with paging, detail page, custom route, mobile view, not-found page,
    // page cache.
    [Collection("site")]
    public class FrontTests
    {
        private const string Table = "front14";
        private static readonly object _Lock = new object();
        private static string[] _Ids;

        public FrontTests(SiteFixture site)
        {
            site.EnsureInstalled();
            lock (_Lock)
            {
                if (_Ids == null) _Ids = AddContent();
            }
        }

        private static string Admin(string path)
        {
            return "/" + SiteFixture.AdminPath + "/" + path;
        }

        private static string PostJson(HttpClient browser, string path, string json)
        {
            return browser.PostAsync(TestSite.Url(path), new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        }

        private static string Id(string tips)
        {
            Assert.Contains("\"State\":1", tips);
            return Regex.Match(tips, "\"Data\":(\\d+)").Groups[1].Value;
        }

        private static string Column(HttpClient browser, string tableId, string name, string path, int type, string template, string cacheId = "0")
        {
            return Id(PostJson(browser, Admin("Column/ColumnAdd/"), "{\"column\":{\"guid\":\"" + Guid.NewGuid().ToString("N") + "\",\"siteId\":1,\"parentId\":0,\"name\":\"" + name + "\",\"path\":\"" + path +
                "\",\"columnType\":" + type + ",\"tableId\":" + tableId + ",\"xuhao\":1,\"show\":1,\"target\":\"_self\",\"httpcacheSolutionId\":" + cacheId + "},\"templateSet\":{\"template\":\"" + template +
                "\",\"templateDetail\":\"detail\"},\"seoSet\":{\"title\":\"\",\"keywords\":\"\",\"description\":\"\"},\"columnContent\":{}}"));
        }

        private static string Article(HttpClient browser, string columnId, string title, string tags, string action = "InfoAdd", string id = "0", string files = "")
        {
            return Id(PostJson(browser, Admin("InfoData/" + action + "/?table=" + Table), "{\"formData\":{\"id\":" + id + ",\"guid\":\"" + Guid.NewGuid().ToString("N") + "\",\"columnId\":" + columnId + ",\"title\":\"" + title +
                "\",\"files\":\"" + files + "\",\"content\":\"" + title + "的正文\",\"thedate\":\"2024-05-06 07:08:09\",\"state\":1},\"seoSet\":{\"Title\":\"\",\"Keywords\":\"\",\"Description\":\"\"},\"templateSet\":{\"TemplateDetail\":\"\"},\"urlSet\":{\"ZdyPath\":\"\",\"ZdyUrl\":\"\"},\"subColumnIds\":[],\"tags\":\"" + tags + "\"}"));
        }

        // Content model, home column (if the site has none), a list column with three articles, and a
        // column with a cache scheme holding one article.
        private static string[] AddContent()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                var tableId = Id(SiteFixture.Post(browser, Admin("InfoTable/Add/"), new Dictionary<string, string>
                {
                    { "guid", Guid.NewGuid().ToString("N") }, { "name", Table }, { "remark", "前台文章" }, { "siteId", "1" }, { "urlSymbol", Table }, { "orderby", "id desc" }, { "pagesize", "2" }
                }));
                if (!browser.GetStringAsync(TestSite.Url(Admin("Column/ListData/"))).Result.Contains("\"ColumnType\":0,"))
                {
                    Column(browser, tableId, "首页", "", 0, "index");
                }
                var column = Column(browser, tableId, "前台新闻", Table, 1, "list");
                // A files field, and one file uploaded for the first article.
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, Admin("Field/Add/"), new Dictionary<string, string>
                {
                    { "guid", Guid.NewGuid().ToString("N") }, { "tableName", Table }, { "name", "files" }, { "remark", "附件" }, { "fieldType", "files" }, { "valueType", "nvarchar" }, { "valueLength", "250" }, { "adminCanAdd", "1" }, { "adminCanEdit", "1" }
                }));
                var bytes = Encoding.UTF8.GetBytes("front file");
                var md5 = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(bytes)).Replace("-", "").ToLower();
                var upload = new MultipartFormDataContent();
                foreach (var pair in new Dictionary<string, string> { { "fileType", "files" }, { "tableName", Table }, { "fieldName", "files" }, { "chunksCount", "1" }, { "chunkIdx", "0" }, { "fileMd5", md5 }, { "chunkMd5", md5 }, { "fileName", "front.txt" } })
                    upload.Add(new StringContent(pair.Value), pair.Key);
                upload.Add(new ByteArrayContent(bytes), "data", "front.txt");
                var file = Regex.Match(browser.PostAsync(TestSite.Url("/e/UploadApi/Index/"), upload).Result.Content.ReadAsStringAsync().Result, "\"Id\":(\\d+)").Groups[1].Value;
                var first = Article(browser, column, "第一篇前台文章", "前台标签", files: file);
                Article(browser, column, "第二篇前台文章", "");
                var third = Article(browser, column, "第三篇前台文章", "");
                var cacheId = Id(SiteFixture.Post(browser, Admin("HttpCacheSolution/Add/"), new Dictionary<string, string>
                {
                    { "guid", Guid.NewGuid().ToString("N") }, { "name", "前台五分钟" }, { "cacheMaxPage", "1" }, { "columnCacheMinutes", "5" }, { "detailCacheMinutes", "5" }, { "varyByDevice", "0" }
                }));
                var cachedColumn = Column(browser, tableId, "缓存栏目", "cached14", 1, "list", cacheId);
                var cached = Article(browser, cachedColumn, "缓存前的标题", "");
                return new[] { first, third, cachedColumn, cached };
            }
        }

        private static HttpResponseMessage Get(string path, string userAgent = null)
        {
            using (var browser = TestSite.Browser())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, TestSite.Url(path));
                if (userAgent != null) request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                var response = browser.SendAsync(request).Result;
                response.Content.LoadIntoBufferAsync().Wait();
                return response;
            }
        }

        private static string Page(string path, string userAgent = null)
        {
            var response = Get(path, userAgent);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void Home_page_lists_the_newest_articles_with_links_to_their_pages()
        {
            var home = Page("/");
            Assert.Contains("/Templates/default/css/site.css", home);
            Assert.Contains("前台新闻", home);
            Assert.Matches("第三篇前台文章[\\s\\S]*第二篇前台文章[\\s\\S]*第一篇前台文章", home);
            Assert.Contains("/" + Table + "/" + _Ids[1] + ".cshtml", home);
        }

        [Fact]
        public void Column_page_lists_its_articles_two_a_page_and_page_2_shows_the_rest()
        {
            var first = Page("/" + Table + "/");
            Assert.Contains("<title>前台新闻-", first);
            Assert.Contains("第三篇前台文章", first);
            Assert.Contains("第二篇前台文章", first);
            Assert.DoesNotContain("第一篇前台文章", first);
            var second = Page("/" + Table + "/2/");
            Assert.Contains("第一篇前台文章", second);
            Assert.DoesNotContain("第三篇前台文章", second);
        }

        [Fact]
        public void Detail_page_shows_title_content_tags_and_attachments_and_its_script_counts_a_click()
        {
            var path = "/" + Table + "/" + _Ids[0] + ".cshtml";
            var page = Page(path);
            Assert.Contains("<h1>第一篇前台文章</h1>", page);
            Assert.Contains("第一篇前台文章的正文", page);
            Assert.Contains("<li>前台标签</li>", page);
            Assert.Contains(">front.txt</a>", page);
            using (var admin = AdminTests.LoggedIn())
            {
                var field = Regex.Match(ETests.Get(admin, "/e/api/index/?method=CustomerField.GetList"), "\"Id\":(\\d+),\"TableName\":\"" + Table + "\",\"Name\":\"files\"").Groups[1].Value;
                Assert.Equal("1", ETests.Get(admin, "/e/AttachmentsData/Count/?_fieldId=" + field + "&parentId=" + _Ids[0]));
            }
            Assert.Contains("/e/InfoData/AddClicks/", page);
            using (var browser = TestSite.Browser())
            {
                Assert.Equal("1", SiteFixture.Post(browser, "/e/InfoData/AddClicks/", new Dictionary<string, string> { { "table", Table }, { "id", _Ids[0] } }));
            }
            Assert.Contains("<span id=\"clicks\">1</span>", Page(path));
        }

        [Fact]
        public void Custom_route_from_the_template_route_file_answers_with_its_view_and_seo_text()
        {
            var page = Page("/about/");
            Assert.Contains("<title>关于我们</title>", page);
            Assert.Contains("网站的介绍页", page);
        }

        [Fact]
        public void Mobile_user_agent_gets_the_mobile_home_view()
        {
            // An iPhone as Mono's browser list (/etc/mono/browscap.ini, 2009) knows it.
            const string iPhone = "Mozilla/4.0 (iPhone; U; CPU like Mac OS X; en)";
            Assert.Contains("手机版", Page("/", iPhone));
            Assert.DoesNotContain("手机版", Page("/"));
        }


        [Fact]
        public void With_a_cache_scheme_the_detail_page_is_served_from_the_cache_until_its_entry_is_cleared()
        {
            var path = "/" + Table + "/" + _Ids[3] + ".cshtml";
            var first = Get(path);
            Assert.Contains("缓存前的标题", first.Content.ReadAsStringAsync().Result);
            Assert.Contains("max-age", first.Headers.CacheControl.ToString());
            using (var browser = AdminTests.LoggedIn())
            {
                Article(browser, _Ids[2], "缓存后的标题", "", "InfoEdit", _Ids[3]);
                Assert.Contains("缓存前的标题", Page(path));
                Assert.Contains("\"State\":1", SiteFixture.Post(browser, Admin("CacheManager/Delete/"), new Dictionary<string, string> { { "name", "1:" + path } }));
            }
            Assert.Contains("缓存后的标题", Page(path));
        }
    }
}
