/*
 * Tests spreadsheet export and import in two layers: ExcelHelper writes dynamic rows to an .xlsx
 * file and reads them back as dictionaries keyed by heading, and InfoDataExcelOperateBLL imports
 * .csv or .xlsx files into a content model table and exports rows that can be imported again. Each
 * test uses its own uniquely named file, and import tests also use their own table, so they don't
 * collide on the shared catalog. NewModel must run before Import so the BLL sees the new table and
 * column.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using Xunit;

namespace ValsaLia.Tests.Bll
{
    // Spreadsheet export and import: ExcelHelper's sheet format and InfoDataExcelOperateBLL's import
    // of .xlsx and .csv files into a content model, files under the bin folder's /upload/_temp/.
    [Collection("bll")]
    public class ExcelImportTests : BllTest
    {
        public ExcelImportTests(BllFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Pairs alternate name and value, so Row("Title", "First", "Clicks", 12) gives an object
        /// with Title "First" and Clicks 12; an odd count throws on pairs[i + 1].
        /// </summary>
        private static dynamic Row(params object[] pairs)
        {
            IDictionary<string, object> row = new ExpandoObject();
            for (var i = 0; i < pairs.Length; i += 2) row[(string)pairs[i]] = pairs[i + 1];
            return row;
        }

        private static string NewFile(string ext)
        {
            // The path is site-relative, so it is mapped with IOHelper.MapPath before anything
            // writes to it directly.
            return "/upload/_temp/" + Unique("sheet") + ext;
        }

        [Fact]
        public void Exported_sheet_reads_back_by_label_with_the_field_name_for_a_missing_label()
        {
            var file = NewFile(".xlsx");
            // There is one label for two fields, so Clicks is headed by its field name; its value
            // 12 reads back as the string "12".
            ExcelHelper.DynamicListToExcel(new[] { Row("Title", "First", "Clicks", 12) }, new[] { "标题" }, new[] { "Title", "Clicks" }, "News", file);
            var rows = ExcelHelper.ExcelToList(file);
            Assert.Equal(new Dictionary<string, object> { { "标题", "First" }, { "Clicks", "12" } }, rows.Single());
        }

        [Fact]
        public void Blank_rows_and_columns_without_a_heading_are_not_read()
        {
            var file = NewFile(".xlsx");
            // The second row has only empty values and is skipped, and the Note column has an
            // empty heading, so each row read keeps just its Title value.
            ExcelHelper.DynamicListToExcel(new[] { Row("Title", "a", "Note", "x"), Row("Title", "", "Note", ""), Row("Title", "b") },
                new[] { "标题", "" }, new[] { "Title", "Note" }, "", file);
            Assert.Equal(new[] { "a", "b" }, ExcelHelper.ExcelToList(file).Select(c => c.Single().Value));
        }

        // A content model as the admin pages make it: table, pa_info_table row, a column of it, caches refreshed.
        private string NewModel(string columnName, out int columnId)
        {
            var table = Unique("info_");
            Assert.True(new TableDAL().Add(Db, table, "News", TableTypeEnum.info));
            var tableId = Insert("pa_info_table", "name", table, "remark", "News", "siteId", 1);
            columnId = Insert("pa_column", "name", columnName, "siteId", 1, "tableId", tableId);
            // Clearing the model, field and table caches makes the BLL reload them, so the new
            // table and column are found by later calls.
            DetailBLL.ClearDetailModel();
            DbCacheHelper.Remove<FieldModel>();
            foreach (var cached in new[] { "pa_field", "pa_info_table", "pa_attachment_table", "pa_column" }) DbCacheHelper.Remove(cached);
            return table;
        }

        private TipsInfo Import(string table, string file)
        {
            var user = new CurrentUser { Uid = 1, UserName = "admin" };
            return new InfoDataExcelOperateBLL(table, Db).DataImport("News", user, new ImportExcelDto { ExcelPath = file, State = 1 });
        }

        [Fact]
        public void Csv_rows_are_added_by_field_remark_with_column_by_name_and_clicks()
        {
            var table = NewModel(Unique("新闻"), out var columnId);
            var columnName = (string)Db.GetField("pa_column", "name", "id=" + columnId);
            var file = NewFile(".csv");
            // The Id value 99 is not stored; the column is matched by its name, and the empty
            // cells in the second row become 0.
            File.WriteAllText(IOHelper.MapPath(file), "Id,标题,所属栏目,浏览量\n99,First," + columnName + ",12\n,Second,,\n");
            Assert.Equal(1, Import(table, file).State);
            var rows = Db.Query(table, "id,title,columnId,clicks,state", null, "id asc").ToList();
            Assert.Equal(new[] { "First", "Second" }, rows.Select(c => (string)c.Title));
            // The ids 1 and 2, rather than 99, show that the Id column of the file is not
            // inserted.
            Assert.Equal(new[] { 1, 2 }, rows.Select(c => (int)c.Id));
            Assert.Equal(new[] { columnId, 0 }, rows.Select(c => (int)c.ColumnId));
            Assert.Equal(new[] { 12, 0 }, rows.Select(c => (int)c.Clicks));
            Assert.All(rows, c => Assert.Equal(1, (int)c.State));
        }

        [Fact]
        public void Exported_rows_import_back_as_new_rows_with_their_column()
        {
            var table = NewModel(Unique("新闻"), out var columnId);
            var id = Insert(table, "title", "Exported", "columnId", columnId);
            var export = new InfoDataExcelOperateBLL(table, Db).Export("News", new CurrentUser { Uid = 1 },
                new ExportExcelDto { SourceType = 0, Ids = new[] { id }, ShowFields = new[] { "id", "columnId", "title" } });
            Assert.Equal(1, export.State);

            // export.Data holds the written file's path, and importing it adds a new row with a
            // larger id that keeps the columnId.
            Assert.Equal(1, Import(table, (string)export.Data).State);
            dynamic imported = Db.QueryFirst(table, "title,columnId", "id>" + id);
            Assert.Equal("Exported", (string)imported.Title);
            Assert.Equal(columnId, (int)imported.ColumnId);
        }
    }
}
