/*
 * These tests call TableDAL and FieldDAL directly to create, rename and delete content-model
 * tables and to add, alter and delete fields. Each result is then checked through the schema the
 * database reports and through the pa_field, pa_attachment_table and pa_sub_table rows. Every test
 * creates its own uniquely named table, so the tests never share columns or field rows. Deleting a
 * field goes through FieldBLL, the path that decides whether a column is dropped.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using Xunit;

namespace ValsaLia.Tests.Bll
{
    // The DDL that TableDAL builds for a content model table and FieldDAL for a custom field,
    // read back through the columns the database reports.
    [Collection("bll")]
    public class TableFieldDdlTests : BllTest
    {
        public TableFieldDdlTests(BllFixture fixture) : base(fixture)
        {
        }

        private DataColumn Column(string table, string name)
        {
            // The DataColumn carries what the database reports: AutoIncrement, MaxLength and the
            // CLR DataType.
            return Db.GetSchemaTable(table).Columns[name];
        }

        private string NewInfoTable()
        {
            var table = Unique("info_");
            // Add returns true on success; the table is created as an info content model with the
            // label "News".
            Assert.True(new TableDAL().Add(Db, table, "News", TableTypeEnum.info));
            return table;
        }

        private TipsInfo AddField(string table, string name, string fieldType, string valueType, int length = 0, string defaultValue = "")
        {
            // The form has the same keys an admin field form would post; valueLength is sent as
            // text, the same "10,2" accuracy is sent for every type, and the remark repeats the
            // name.
            var form = new NameValueCollection { { "tableName", table }, { "name", name }, { "fieldType", fieldType }, { "valueType", valueType },
                { "valueLength", length.ToString() }, { "defaultValue", defaultValue }, { "decimalAccuracy", "10,2" }, { "remark", name } };
            return new FieldDAL().Add(Db, form);
        }

        [Fact]
        public void Content_model_table_is_created_with_its_system_columns()
        {
            var table = NewInfoTable();
            Assert.True(Column(table, "id").AutoIncrement);
            // The title column holds up to 150 characters.
            Assert.Equal(150, Column(table, "title").MaxLength);
            Assert.Equal(typeof(short), Column(table, "state").DataType);
            Assert.Equal(typeof(byte), Column(table, "isGood").DataType);
            Assert.Equal(typeof(DateTime), Column(table, "thedate").DataType);
            var id = Insert(table, "title", "t");
            dynamic item = Db.QueryFirst(table, "*", "id=" + id);
            // A row inserted with only a title gets the column defaults: state 1, isGood 0, clicks
            // 0 and isOnline 1. Dynamic members take the column name with its first letter
            // upper-cased.
            Assert.Equal(new[] { 1, 0, 0, 1 }, new int[] { item.State, item.IsGood, item.Clicks, item.IsOnline });
        }

        [Fact]
        public void Content_model_gets_its_side_tables_attachment_table_and_system_field_rows()
        {
            var table = NewInfoTable();
            // Four side tables are named by appending a suffix to the model table's name.
            foreach (var side in new[] { "_seo_set", "_template_set", "_url_set", "_sub_column_set" })
                Assert.True(Db.TableIsExists(table + side), side);
            // The attachment table is found through its active row, the one with parentTable set
            // to this model.
            var attachments = (string)Db.GetField("pa_attachment_table", "name", "parentTable='" + table + "' and state=1");
            Assert.True(Db.TableIsExists(attachments));
            var fields = Db.Query("pa_field", "name,sysField,adminCanAdd", "tableName='" + table + "'", "xuhao asc").ToList();
            // The system fields are read in xuhao order: title, thumbnail, content and thedate.
            Assert.Equal(new[] { "title", "thumbnail", "content", "thedate" }, fields.Select(c => (string)c.Name));
            // Each system field row is marked both sysField and adminCanAdd.
            Assert.All(fields, c => Assert.Equal(new[] { 1, 1 }, new int[] { c.SysField, c.AdminCanAdd }));
        }

        [Fact]
        public void Deleting_a_content_model_drops_its_tables_and_field_rows_and_retires_its_attachment_table()
        {
            var table = NewInfoTable();
            Assert.Equal(1, new TableDAL().Delete(Db, table, TableTypeEnum.info).State);
            Assert.False(Db.TableIsExists(table));
            Assert.False(Db.TableIsExists(table + "_seo_set"));
            Assert.False(Db.IsExists("pa_field", "tableName", table));
            // The attachment row's state is expected to read 0 after the delete.
            Assert.Equal(0, Convert.ToInt32(Db.GetField("pa_attachment_table", "state", "parentTable='" + table + "'")));
        }

        [Fact]
        public void Renaming_a_content_model_moves_its_side_tables_field_rows_and_attachment_table()
        {
            string table = NewInfoTable(), renamed = Unique("info_");
            // ModidyName returns State 1 when the model table, its side tables and its rows have
            // all been renamed.
            Assert.Equal(1, new TableDAL().ModidyName(Db, table, renamed, TableTypeEnum.info).State);
            Assert.True(Db.TableIsExists(renamed) && Db.TableIsExists(renamed + "_url_set"));
            Assert.False(Db.TableIsExists(table));
            // The four system field rows made at creation now carry the new name.
            Assert.Equal(4, Convert.ToInt32(Db.GetField("pa_field", "count(*)", "tableName='" + renamed + "'")));
            Assert.True(Db.IsExists("pa_attachment_table", "parentTable", renamed));
        }

        [Theory]
        [InlineData("int", typeof(int))]
        [InlineData("smallint", typeof(short))]
        [InlineData("byte", typeof(byte))]
        [InlineData("long", typeof(long))]
        [InlineData("decimal", typeof(decimal))]
        [InlineData("float", typeof(double))]
        [InlineData("datetime", typeof(DateTime))]
        [InlineData("nvarchar", typeof(string))]
        public void Custom_field_gets_a_column_of_its_value_type(string valueType, Type type)
        {
            var table = NewInfoTable();
            // Every type gets a length of 20; the theory maps float to double and byte to byte,
            // among others.
            var tips = AddField(table, "extra", "text", valueType, 20);
            // The message is shown when the add fails.
            Assert.True(tips.State == 1, tips.Msg);
            Assert.Equal(type, Column(table, "extra").DataType);
        }

        [Fact]
        public void Custom_number_field_fills_existing_rows_with_its_default()
        {
            var table = NewInfoTable();
            var id = Insert(table, "title", "before");
            // The default is passed as the text "7"; the row inserted before the field was added
            // must read 7.
            AddField(table, "price", "text", "int", 0, "7");
            Assert.Equal(7, Convert.ToInt32(Db.GetField(table, "price", "id=" + id)));
        }

        [Fact]
        public void Images_and_subtable_fields_get_no_column_but_their_own_table()
        {
            var table = NewInfoTable();
            AddField(table, "photos", "images", "nvarchar", 50);
            AddField(table, "lines", "subtable", "nvarchar", 50);
            Assert.False(Db.ColumnIsExists(table, "photos"));
            Assert.False(Db.ColumnIsExists(table, "lines"));
            // There is still exactly one active attachment table for the model, so the images
            // field adds no column and no second table.
            Assert.Equal(1, Convert.ToInt32(Db.GetField("pa_attachment_table", "count(*)", "parentTable='" + table + "' and state=1")));
            // The subtable field gets its own pa_sub_table row, keyed by the parent table and the
            // field, and its table links back through parentId.
            var sub = (string)Db.GetField("pa_sub_table", "name", "parentTable='" + table + "' and parentField='lines' and state=1");
            Assert.True(Db.ColumnIsExists(sub, "parentId"));
        }

        [Fact]
        public void Altering_a_field_changes_its_column_and_its_default()
        {
            var table = NewInfoTable();
            AddField(table, "code", "text", "nvarchar", 10);
            var dal = new FieldDAL();
            // The column widens from 10 to 40; the default passed is empty.
            dal.AlterField(Db, table, "code", "nvarchar", 40, null, "");
            Assert.Equal(40, Column(table, "code").MaxLength);
            // The default is set separately, so a row inserted afterwards reads "none".
            dal.AlterFieldDefault(Db, table, "code", "nvarchar", 40, null, "none");
            var id = Insert(table, "title", "after");
            Assert.Equal("none", (string)Db.GetField(table, "code", "id=" + id));
        }

        [Fact]
        public void Deleting_a_custom_field_drops_its_column_but_a_system_field_keeps_its_own()
        {
            var table = NewInfoTable();
            AddField(table, "extra", "text", "int");
            // A pa_field row for extra is inserted by hand, and its id is what FieldBLL deletes.
            var extraId = Insert("pa_field", "tableName", table, "name", "extra", "fieldType", "text");
            var titleId = Convert.ToInt32(Db.GetField("pa_field", "id", "tableName='" + table + "' and name='title'"));
            new FieldBLL(Db).Delete(Db, extraId);
            // title is a system field, so its delete must leave the column in place.
            new FieldBLL(Db).Delete(Db, titleId);
            Assert.False(Db.ColumnIsExists(table, "extra"));
            Assert.True(Db.ColumnIsExists(table, "title"));
        }
    }
}
