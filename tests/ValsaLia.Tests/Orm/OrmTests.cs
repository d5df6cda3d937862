/*
 * These tests open a new DataBaseContext from TestDb for each test, each in a using block, and
 * create a randomly named table with a GO-separated script. They then exercise inserts, queries,
 * paging, column changes, transactions and a failing script. Rows come back as dynamic objects
 * whose members are the column names with an upper-case first letter, and whose value types follow
 * the column types.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using Xunit;

namespace ValsaLia.Tests.Orm
{
    // The ORM (DataBaseContext, DbSet, DbBasicMethod, DbDataBasicMethod, QueryToDynamic, QueryToModel)
    // through System.Data.SqlClient against the SQL Server replacement.
    public class OrmTests
    {
        /// <summary>
        /// The Table attribute maps Item to orm_item for DbSet&lt;Item&gt;; the properties match
        /// the column names.
        /// </summary>
        [Table("orm_item")]
        public class Item
        {
            public int Id { get; set; }
            public string Title { get; set; }
            public byte IsGood { get; set; }
            public int Clicks { get; set; }
        }

        private static string NewTable(DataBaseContext db)
        {
            // Eight hex characters of a new Guid give every call its own table in the shared
            // catalog.
            var table = "t_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The script is split on GO lines; it creates the table and inserts the row "first"
            // with isGood 1, so that row gets id 1.
            db.RunSqlScript("CREATE TABLE [dbo].[" + table + "]( [id] [int] IDENTITY(1,1) NOT NULL, [title] [nvarchar](150) NULL, [isGood] [tinyint] NULL default 0, [clicks] [int] NULL default 0, [thedate] [datetime] NULL DEFAULT (getdate()),"
                + " CONSTRAINT [PK_" + table + "] PRIMARY KEY CLUSTERED ([id] ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF) ON [PRIMARY]) ON [PRIMARY]\nGO\n"
                + "insert into [" + table + "]([title],[isGood]) values(N'first',1)\nGO\n");
            return table;
        }

        [Fact]
        public void Go_script_creates_a_table_and_insert_returns_typed_rows_and_identity()
        {
            using (var db = TestDb.Context())
            {
                var table = NewTable(db);
                Assert.True(db.TableIsExists(table));
                var data = new DbKeyValueList();
                data.Add("title", "second");
                data.Add("clicks", 7);
                int id = db.Insert(table, data);
                // The identity is 2 because NewTable already inserted row 1.
                Assert.Equal(2, id);
                dynamic row = db.QueryFirst(table, "*", "id=" + id);
                Assert.Equal("second", (string)row.Title);
                // A tinyint comes back as byte and an int as int; thedate was filled by its
                // getdate() default.
                Assert.IsType<byte>(row.IsGood);
                Assert.IsType<int>(row.Clicks);
                Assert.IsType<DateTime>(row.Thedate);
                // The stored title is "first", so this lookup with "FIRST" matches regardless of
                // case.
                Assert.True(db.IsExists(table, "title", "FIRST"));
            }
        }

        [Fact]
        public void Columns_and_defaults_are_added_altered_and_dropped()
        {
            using (var db = TestDb.Context())
            {
                var table = NewTable(db);
                // The new nvarchar(50) column has the default "none", which row 1 then reads.
                db.CreateColumn(table, new TableColumnInfo("remark", ColumnDataType.NVarChar, 50, "none"));
                Assert.True(db.ColumnIsExists(table, "remark"));
                Assert.Equal("none", (string)db.QueryFirst(table, "remark", "id=1").Remark);

                db.AlterColumn(table, new TableColumnInfo("remark", ColumnDataType.Int, 0, 5));
                var data = new DbKeyValueList();
                data.Add("title", "x");
                db.Insert(table, data);
                // Id 2 is the row just inserted, which takes the new int default 5.
                Assert.Equal(5, (int)db.GetField(table, "remark", "id=2"));

                db.RemoveColumnDefaultValue(table, "remark");
                db.Insert(table, data);
                // With the default removed, the third row gets null.
                Assert.Null(db.GetField(table, "remark", "id=3"));

                db.DropColumn(table, "remark");
                Assert.False(db.ColumnIsExists(table, "remark"));
            }
        }

        [Fact]
        public void Dbset_pages_updates_and_deletes_rows()
        {
            using (var db = TestDb.Context())
            {
                var table = NewTable(db);
                // i runs from 2 to 25, adding 24 rows; with row 1 that makes ids 1 to 25.
                for (var i = 2; i <= 25; i++)
                {
                    var data = new DbKeyValueList();
                    data.Add("title", "t" + i);
                    db.Insert(table, data);
                }
                // With 25 rows at 10 per page there are 3 pages, and page 3 holds ids 21 to 25.
                var page = new PageInfo { PageSize = 10, CurrentPage = 3 };
                // Query fills RecordCount and PageCount on the PageInfo it is given.
                var rows = db.Query(table, "[id],[title]", "id>0", "id asc", page).ToList();
                Assert.Equal(25, page.RecordCount);
                Assert.Equal(3, page.PageCount);
                Assert.Equal(new[] { 21, 22, 23, 24, 25 }, rows.Select(c => (int)c.Id));

                Assert.Equal(1, db.Update(table, "title", "changed", "id=4"));
                Assert.Equal("changed", (string)db.GetField(table, "title", "id=4"));
                // Delete returns the number of rows removed: 2.
                Assert.Equal(2, db.Delete(table, "id in(5,6)"));
                // 25 - 2 = 23; a null condition counts every row.
                Assert.Equal(23, (int)db.GetField(table, "count(*) as co", null));
            }
        }

        [Fact]
        public void Model_dbset_inserts_finds_and_updates_by_its_table_attribute()
        {
            using (var db = TestDb.Context())
            {
                // orm_item has a fixed name, so it is dropped first and every run starts with an
                // empty table.
                db.RunSqlScript("if exists(select 1 from sysobjects where id = object_id('[orm_item]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) drop table [orm_item]");
                db.RunSqlScript("CREATE TABLE [orm_item]( [id] [int] IDENTITY(1,1) NOT NULL, [title] [nvarchar](50) NULL, [isGood] [tinyint] NULL, [clicks] [int] NULL, CONSTRAINT [PK_orm_item] PRIMARY KEY CLUSTERED ([id] ASC))");
                var set = db.DbSet<Item>();
                // Insert returns the new identity, which Find then uses.
                int id = set.Insert(new Item { Title = "a", IsGood = 1, Clicks = 3 });
                var item = db.DbSet<Item>().Find(id);
                Assert.Equal("a", item.Title);
                item.Clicks = 4;
                db.DbSet<Item>().Update(item);
                // The @id parameter is bound from the anonymous object's id.
                Assert.Equal(4, db.DbSet<Item>().QueryFirst("id=@id", null, new { id }).Clicks);
                Assert.True(db.DbSet<Item>().IsExists("isGood=1"));
            }
        }

        [Fact]
        public void Transaction_commits_or_rolls_back_together()
        {
            string table;
            using (var db = TestDb.Context())
            {
                table = NewTable(db);
                // The commit in this context must be visible to the contexts opened after it.
                db.TransactionBegin();
                db.Update(table, "title", "committed", "id=1");
                db.TransactionCommit();
            }
            using (var db = TestDb.Context())
            {
                db.TransactionBegin();
                db.Update(table, "title", "rolled back", "id=1");
                var data = new DbKeyValueList();
                data.Add("title", "gone");
                db.Insert(table, data);
                // The rollback undoes both the update and the insert, so id 1 keeps "committed"
                // and the count stays 1.
                db.TransactionRollback();
            }
            using (var db = TestDb.Context())
            {
                Assert.Equal("committed", (string)db.GetField(table, "title", "id=1"));
                Assert.Equal(1, Convert.ToInt32(db.GetField(table, "count(*) as co", null)));
            }
        }

        [Fact]
        public void A_failing_script_batch_rolls_back_the_whole_script()
        {
            using (var db = TestDb.Context())
            {
                var table = NewTable(db);
                // Assert.Throws requires exactly Exception; the message names the missing table
                // from the second batch.
                var error = Assert.Throws<Exception>(() => db.RunSqlScript("update [" + table + "] set [title]=N'x'\nGO\nselect * from [no_such_table]\nGO\n"));
                Assert.Contains("no_such_table", error.Message);
                // The first batch's update is undone, so row 1 still reads "first".
                Assert.Equal("first", (string)db.GetField(table, "title", "id=1"));
            }
        }
    }
}
