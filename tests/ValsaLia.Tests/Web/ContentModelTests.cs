using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using Xunit;

namespace ValsaLia.Tests.Web
{
    // Content models from the admin: info tables with their fields and entries, category tables,
    // sub tables, attachment tables and the /Entities settings files.
    [Collection("site")]
    public class ContentModelTests
    {
        public ContentModelTests(SiteFixture site)
        {
            site.EnsureInstalled();
        }

        private static string Get(HttpClient browser, string path)
        {
            return browser.GetAsync(TestSite.Url("/" + SiteFixture.AdminPath + "/" + path)).Result.Content.ReadAsStringAsync().Result;
        }

        private static string Post(HttpClient browser, string path, params string[] pairs)
        {
            var form = new Dictionary<string, string> { { "guid", Guid.NewGuid().ToString("N") } };
            for (int i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return SiteFixture.Post(browser, "/" + SiteFixture.AdminPath + "/" + path, form);
        }

        private static bool TableExists(string table)
        {
            using (var db = TestDb.Context("valsalia_test")) return DbBasicMethod.TableIsExists(db, table);
        }

        // Adds an entry through the content form's JSON post; formData is JSON object text.
        private static string AddEntry(HttpClient browser, string table, string formData)
        {
            var body = "{\"formData\":" + formData + ",\"seoSet\":{\"Title\":\"\",\"Keywords\":\"\",\"Description\":\"\"},\"templateSet\":{\"TemplateDetail\":\"\",\"WapTemplateDetail\":\"\"},\"urlSet\":{\"ZdyPath\":\"\",\"ZdyUrl\":\"\"},\"subColumnIds\":[],\"onlineDate\":\"\",\"expireDate\":\"\",\"tags\":\"\"}";
            var content = new StringContent(body, Encoding.UTF8, "application/json");
            var answer = browser.PostAsync(TestSite.Url("/" + SiteFixture.AdminPath + "/InfoData/InfoAdd/?table=" + table), content).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("\"State\":1", answer);
            return Regex.Match(answer, "\"Data\":(\\d+)").Groups[1].Value;
        }

        // Posts the model form (InfoTable/Add.cshtml) to Add, or to Edit when id is given.
        private static string AddModel(HttpClient browser, string name, string id = "", string guestSubmit = "0", string verificationCode = "0", string submitDefaultState = "0")
        {
            var answer = Post(browser, "InfoTable/" + (id == "" ? "Add/" : "Edit/"), "id", id, "sourceTable", "", "name", name, "remark", name + "模型", "siteId", "1", "xuhao", "1", "urlSymbol", name, "orderby", "id desc", "pagesize", "20",
                "templateDetail", "", "guestSubmit", guestSubmit, "verificationCode", verificationCode, "submitDefaultState", submitDefaultState);
            Assert.Contains("\"State\":1", answer);
            return Regex.Match(answer, "\"Data\":(\\d+)").Groups[1].Value;
        }

        private static string FieldId(HttpClient browser, string table, string field)
        {
            return Regex.Match(Get(browser, "Field/ListData/?table=" + table), "\"Id\":(\\d+),\"TableName\":\"" + table + "\",\"Name\":\"" + field + "\"").Groups[1].Value;
        }

        [Fact]
        public void Content_model_gets_text_number_date_and_select_fields_and_an_entry_is_added_and_listed_then_the_model_is_copied_and_deleted()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("添加模型", Get(browser, "InfoTable/Add/"));
                AddModel(browser, "cm_news");
                Assert.True(TableExists("cm_news") && TableExists("cm_news_seo_set") && TableExists("cm_news_url_set"));
                Assert.Contains("cm_news", Get(browser, "InfoTable/ListData/"));
                Assert.Contains("字段管理", Get(browser, "Field/Index/?table=cm_news"));

                Assert.Contains("\"State\":1", Post(browser, "Field/Add/", "tableName", "cm_news", "name", "author", "remark", "作者", "fieldType", "text", "valueType", "nvarchar", "valueLength", "50", "adminCanAdd", "1", "adminCanEdit", "1", "adminListItem", "1"));
                Assert.Contains("\"State\":1", Post(browser, "Field/Add/", "tableName", "cm_news", "name", "price", "remark", "价格", "fieldType", "text", "valueType", "decimal", "valueLength", "10", "decimalAccuracy", "10,2", "defaultValue", "0", "adminCanAdd", "1", "adminCanEdit", "1", "adminListItem", "1"));
                Assert.Contains("\"State\":1", Post(browser, "Field/Add/", "tableName", "cm_news", "name", "pubday", "remark", "日期", "fieldType", "datepicker", "valueType", "datetime", "valueLength", "19", "adminCanAdd", "1", "adminCanEdit", "1", "adminListItem", "1"));
                Assert.Contains("\"State\":1", Post(browser, "Field/Add/", "tableName", "cm_news", "name", "kind", "remark", "类别", "fieldType", "select", "valueType", "int", "valueLength", "4", "items", "1,甲\n2,乙", "adminCanAdd", "1", "adminCanEdit", "1", "adminListItem", "1", "searchType", "range"));

                AddEntry(browser, "cm_news", "{\"guid\":\"cm1\",\"columnId\":0,\"title\":\"第一条\",\"content\":\"正文\",\"author\":\"张三\",\"price\":\"3.25\",\"pubday\":\"2024-05-01\",\"kind\":\"2\"}");
                var list = Get(browser, "InfoData/PageListData/?table=cm_news");
                Assert.Contains("\"Author\":\"张三\"", list);
                Assert.Contains("\"Price\":3.25", list);
                Assert.Contains("\"Pubday\":\"2024-05-01 00:00:00\"", list);
                Assert.Contains("\"_Kind\":\"乙\"", list);
                Assert.Contains("第一条", Get(browser, "InfoData/PageListData/?table=cm_news&kind=1,2"));

                Assert.Contains("\"State\":1", Post(browser, "InfoTable/Copy/", "sourceTable", "cm_news", "name", "cm_news2", "remark", "复制", "siteId", "1", "urlSymbol", "cm_news2"));
                Assert.True(TableExists("cm_news2"));
                Assert.Contains("\"Name\":\"kind\"", Get(browser, "Field/ListData/?table=cm_news2"));
                Assert.Contains("\"Name\":\"cm_news\"", Get(browser, "InfoTable/Copy/?id=" + Regex.Match(Get(browser, "InfoTable/ListData/"), "\"Id\":(\\d+),\"Name\":\"cm_news\"").Groups[1].Value));

                foreach (var name in new[] { "cm_news2", "cm_news" })
                {
                    var id = Regex.Match(Get(browser, "InfoTable/ListData/"), "\"Id\":(\\d+),\"Name\":\"" + name + "\"").Groups[1].Value;
                    Assert.Contains("\"State\":1", Post(browser, "InfoTable/Delete/", "ids", id));
                    Assert.False(TableExists(name));
                }
            }
        }

        [Fact]
        public void A_field_type_is_altered_and_a_field_is_dropped_from_the_table()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                AddModel(browser, "cm_alter");
                Post(browser, "Field/Add/", "tableName", "cm_alter", "name", "code", "remark", "编号", "fieldType", "text", "valueType", "int", "valueLength", "4", "adminCanAdd", "1", "adminCanEdit", "1", "adminListItem", "1");
                Post(browser, "Field/Add/", "tableName", "cm_alter", "name", "memo", "remark", "备注", "fieldType", "text", "valueType", "nvarchar", "valueLength", "50", "adminCanAdd", "1", "adminCanEdit", "1");
                var codeId = FieldId(browser, "cm_alter", "code");
                Assert.Contains("\"Name\":\"code\"", Get(browser, "Field/Edit/?id=" + codeId + "&table=cm_alter"));

                Assert.Contains("\"State\":1", Post(browser, "Field/Edit/", "id", codeId, "tableName", "cm_alter", "name", "code", "remark", "编号", "fieldType", "text", "valueType", "nvarchar", "valueLength", "20", "valueLengthOld", "4", "adminListItem", "1"));
                AddEntry(browser, "cm_alter", "{\"guid\":\"al1\",\"title\":\"t\",\"content\":\"c\",\"code\":\"A-17\"}");
                Assert.Contains("\"Code\":\"A-17\"", Get(browser, "InfoData/PageListData/?table=cm_alter"));

                Assert.Contains("\"State\":1", Post(browser, "Field/Delete/", "id", FieldId(browser, "cm_alter", "memo")));
                Assert.DoesNotContain("\"Name\":\"memo\"", Get(browser, "Field/ListData/?table=cm_alter"));
                using (var db = TestDb.Context("valsalia_test")) Assert.False(DbBasicMethod.ColumnIsExists(db, "cm_alter", "memo"));
            }
        }

        [Fact]
        public void A_field_name_that_already_exists_is_refused()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                AddModel(browser, "cm_dup");
                var refused = Post(browser, "Field/Add/", "tableName", "cm_dup", "name", "title", "remark", "标题", "fieldType", "text", "valueType", "nvarchar", "valueLength", "50");
                Assert.Contains("字段title已经存在，请重新填写！", refused);
            }
        }

        [Fact]
        public void A_category_table_gets_a_tree_of_two_levels()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("\"State\":1", Post(browser, "CategoryTable/Add/", "name", "cm_cate", "remark", "分类"));
                Assert.True(TableExists("cm_cate"));
                Assert.Contains("分类数据：cm_cate", Get(browser, "CategoryDataAdmin/Index/?table=cm_cate"));
                var top = Post(browser, "CategoryDataAdmin/Add/?table=cm_cate", "name", "电器", "parentId", "0", "isFinal", "0", "state", "1", "xuhao", "1");
                var topId = Regex.Match(top, "\"Data\":(\\d+)").Groups[1].Value;
                Assert.Contains("\"State\":1", Post(browser, "CategoryDataAdmin/Add/?table=cm_cate", "name", "电视", "parentId", topId, "isFinal", "1", "state", "1", "xuhao", "1"));

                var tree = Get(browser, "CategoryDataAdmin/ListData/?table=cm_cate&expandKeys=" + topId);
                Assert.Matches("\"Name\":\"电器\".*\"Children\":\\[\\{[^\\]]*\"Level\":2,\"ParentId\":" + topId + "[^\\]]*\"Name\":\"电视\"", tree);
            }
        }

        [Fact]
        public void A_model_opened_to_guests_on_its_form_asks_for_the_picture_code_and_files_guest_posts_in_its_default_state()
        {
            using (var browser = AdminTests.LoggedIn())
            using (var guest = TestSite.Browser())
            {
                Assert.Contains("name=\"submitDefaultState\"", Get(browser, "InfoTable/Add/"));
                var id = AddModel(browser, "cm_guest", "", "1", "1", "-1");
                var post = new Dictionary<string, string> { { "guid", Guid.NewGuid().ToString("N") }, { "title", "访客留言" }, { "thedate", "2026-01-02 03:04:05" } };
                Assert.Contains("验证码输入错误", SiteFixture.Post(guest, "/e/InfoData/Add/?table=cm_guest", post));
                AddModel(browser, "cm_guest", id, "1", "0", "-1");
                Assert.Contains("\"State\":1", SiteFixture.Post(guest, "/e/InfoData/Add/?table=cm_guest", post));
                Assert.Contains("\"State\":-1", Get(browser, "InfoData/PageListData/?table=cm_guest"));
            }
        }

        [Fact]
        public void A_select_field_fed_from_a_category_table_on_its_form_lists_the_tree()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Assert.Contains("name=\"isMultiLevelTable\"", Get(browser, "Field/Add/?table=cm_pick"));
                AddModel(browser, "cm_pick");
                Post(browser, "CategoryTable/Add/", "name", "cm_kind", "remark", "类别");
                var top = Regex.Match(Post(browser, "CategoryDataAdmin/Add/?table=cm_kind", "name", "家电", "parentId", "0", "isFinal", "0", "state", "1", "xuhao", "1"), "\"Data\":(\\d+)").Groups[1].Value;
                Post(browser, "CategoryDataAdmin/Add/?table=cm_kind", "name", "冰箱", "parentId", top, "isFinal", "1", "state", "1", "xuhao", "1");
                Assert.Contains("\"State\":1", Post(browser, "Field/Add/", "id", "", "valueLengthOld", "", "decimalAccuracyOld", "", "defaultValueOld", "", "tableName", "cm_pick", "name", "kind", "remark", "类别",
                    "fieldType", "select", "valueType", "int", "valueLength", "-1", "decimalAccuracy", "", "defaultValue", "", "items", "", "subTableType", "", "maxNum", "0", "fieldTip", "",
                    "mustItem", "0", "adminCanAdd", "1", "adminCanEdit", "1", "adminListItem", "1", "memberCanAdd", "0", "anonymousCanAdd", "0", "datasourceOpen", "1", "datasourceTable", "cm_kind",
                    "valueField", "id", "textField", "name", "textFieldName", "", "selectDataType", "1", "zdyCondition", "", "orderby", "id asc", "pagesize", "10", "isMultiLevelTable", "1", "onlySelectFinal", "0", "xuhao", "5"));
                browser.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");
                var tree = browser.GetAsync(TestSite.Url("/e/SelectData/ListData/?fieldId=" + FieldId(browser, "cm_pick", "kind"))).Result.Content.ReadAsStringAsync().Result;
                Assert.Contains("\"label\":\"家电\",\"value\":" + top + ",\"disabled\":false,\"parentValue\":0,\"children\":[{\"label\":\"冰箱\"", tree);
            }
        }

        [Fact]
        public void A_sub_table_gets_rows_under_an_entry()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                AddModel(browser, "cm_goods");
                Assert.Contains("\"State\":1", Post(browser, "Field/Add/", "tableName", "cm_goods", "name", "specs", "remark", "规格", "fieldType", "subtable", "subTableType", "list", "maxNum", "10", "valueType", "nvarchar", "valueLength", "50", "adminCanAdd", "1", "adminCanEdit", "1"));
                var sub = Regex.Match(Get(browser, "SubTable/ListData/"), "\"Name\":\"(pa_subtable_\\d+)\",\"ParentTable\":\"cm_goods\"").Groups[1].Value;
                Assert.True(TableExists(sub));
                Post(browser, "Field/Add/", "tableName", sub, "name", "color", "remark", "颜色", "fieldType", "text", "valueType", "nvarchar", "valueLength", "20", "adminCanAdd", "1", "adminCanEdit", "1", "adminListItem", "1");
                var entry = AddEntry(browser, "cm_goods", "{\"guid\":\"g1\",\"title\":\"手机\",\"content\":\"c\"}");

                Assert.Contains("\"Color\":\"\"", Get(browser, "SubTableDataAdmin/Add/?table=" + sub + "&parentId=" + entry));
                Assert.Contains("\"State\":1", Post(browser, "SubTableDataAdmin/Add/?table=" + sub, "parentId", entry, "color", "红"));
                Assert.Contains("\"State\":1", Post(browser, "SubTableDataAdmin/Add/?table=" + sub, "parentId", entry, "color", "蓝"));
                var rows = Get(browser, "SubTableDataAdmin/PageListData/?table=" + sub);
                Assert.Contains("\"ParentId\":" + entry + ",\"ParentGuid\":\"\",\"Uid\":1,\"Username\":\"admin\",\"Color\":\"红\"", rows);
                Assert.Contains("\"Color\":\"蓝\"", rows);
                Assert.Matches("\"Name\":\"" + sub + "\"[^}]*\"Count\":\\{\"hidden\":0,\"normal\":0,\"adopt\":2\\}", Get(browser, "SubTable/ListData/?isadmin=1"));
            }
        }

        [Fact]
        public void An_attachment_table_lists_the_files_uploaded_to_an_entry()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                AddModel(browser, "cm_docs");
                Post(browser, "Field/Add/", "tableName", "cm_docs", "name", "files", "remark", "附件", "fieldType", "files", "valueType", "nvarchar", "valueLength", "250", "adminCanAdd", "1", "adminCanEdit", "1");
                var ids = new List<string>();
                foreach (var name in new[] { "a.txt", "b.txt" })
                {
                    var bytes = Encoding.UTF8.GetBytes("file " + name);
                    var md5 = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(bytes)).Replace("-", "").ToLower();
                    var upload = new MultipartFormDataContent();
                    foreach (var pair in new Dictionary<string, string> { { "fileType", "files" }, { "tableName", "cm_docs" }, { "fieldName", "files" }, { "chunksCount", "1" }, { "chunkIdx", "0" }, { "fileMd5", md5 }, { "chunkMd5", md5 }, { "fileName", name } })
                        upload.Add(new StringContent(pair.Value), pair.Key);
                    upload.Add(new ByteArrayContent(bytes), "data", name);
                    var answer = browser.PostAsync(TestSite.Url("/e/UploadApi/Index/"), upload).Result.Content.ReadAsStringAsync().Result;
                    Assert.Contains("\"State\":1", answer);
                    ids.Add(Regex.Match(answer, "\"Id\":(\\d+)").Groups[1].Value);
                }
                var entry = AddEntry(browser, "cm_docs", "{\"guid\":\"d1\",\"title\":\"文档\",\"content\":\"c\",\"files\":\"" + string.Join(",", ids) + "\"}");

                var table = Regex.Match(Get(browser, "AttachmentTable/ListData/?showCount=1"), "\"Name\":\"(pa_attachments_\\d+)\",[^}]*\"ParentTable\":\"cm_docs\"[^}]*\"AttachCount\":2").Groups[1].Value;
                Assert.NotEmpty(table);
                Assert.Contains("附件：" + table, Get(browser, "AttachmentDataAdmin/Index/?table=" + table));
                var files = Get(browser, "AttachmentDataAdmin/PageListData/?table=" + table + "&state=1");
                Assert.Contains("\"ParentField\":\"files\",\"ParentId\":" + entry + ",\"Name\":\"a.txt\"", files);
                Assert.Contains("\"ParentId\":" + entry + ",\"Name\":\"b.txt\"", files);
            }
        }

        [Fact]
        public void An_entities_settings_file_is_added_given_a_field_and_deleted()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                Post(browser, "CategoryTable/Add/", "name", "cm_area", "remark", "地区");
                Assert.Contains("\"State\":1", Post(browser, "EntitiesTable/Add/?table=cm_area", "name", "cm_area", "remark", "地区表", "deleteProtect", "0", "canExpand", "0"));
                Assert.Contains("\"State\":1", Post(browser, "EntitiesTable/UpdateConfig/?table=cm_area", "table", "cm_area", "name", "xuhao", "remark", "排序号", "valueType", "int", "valueLength", "-1", "canAdd", "1", "canEdit", "1", "searchType", "", "listItem", "1", "orderItem", "1"));
                Assert.Contains("\"name\":\"xuhao\",\"valueType\":\"int\",\"valueLength\":\"-1\",\"remark\":\"排序号\"", Get(browser, "EntitiesTable/FieldList/?table=cm_area"));
                Assert.Contains("\"Name\":\"cm_area\",\"Remark\":\"地区表\"", Get(browser, "Entities/PageListData/?pagesize=100"));
                Assert.Contains("字段设置：cm_area", Get(browser, "Entities/Set/?table=cm_area"));
                Assert.Contains("\"Remark\":\"地区表\"", Get(browser, "Entities/Edit/?table=cm_area"));
                Assert.Contains("\"State\":1", Post(browser, "Entities/Delete/?table=cm_area", "table", "cm_area"));
                Assert.DoesNotContain("\"Name\":\"cm_area\"", Get(browser, "EntitiesTable/PageListData/?pagesize=100"));
            }
        }

        [Fact]
        public void A_second_attachment_table_for_the_same_parent_is_refused()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                AddModel(browser, "cm_att");
                var refused = Post(browser, "AttachmentTable/Add/", "ParentTable", "cm_att", "Remark", "again");
                Assert.Contains("当前父级表已经添加了附件表,请不要重复添加", refused);
            }
        }

        [Fact]
        public void A_sub_table_is_deleted_by_the_posted_id()
        {
            using (var browser = AdminTests.LoggedIn())
            {
                AddModel(browser, "cm_subdel");
                Post(browser, "Field/Add/", "tableName", "cm_subdel", "name", "parts", "remark", "部件", "fieldType", "subtable", "subTableType", "list", "maxNum", "3", "valueType", "nvarchar", "valueLength", "50");
                var match = Regex.Match(Get(browser, "SubTable/ListData/"), "\"Id\":(\\d+),\"Name\":\"(pa_subtable_\\d+)\",\"ParentTable\":\"cm_subdel\"");
                Assert.Contains("\"State\":1", Post(browser, "SubTable/Delete/", "id", match.Groups[1].Value));
                Assert.False(TableExists(match.Groups[2].Value));
            }
        }

        [Fact]
        public void A_blank_date_formats_to_now_not_to_a_value_sql_server_cannot_hold()
        {
            var value = (DateTime)StringHelper.Format("", typeof(DateTime));
            Assert.True(Math.Abs((value - DateTime.Now).TotalMinutes) < 1);
            Assert.Equal(new DateTime(2024, 5, 1), StringHelper.Format("2024-05-01", typeof(DateTime)));
        }
    }
}
