/*
 * Pins the exact T-SQL text that BuildSqlHelper builds from a model class and from plain strings,
 * so any change in spacing, bracket quoting or clause order fails here. SampleModel supplies the
 * mapped columns. Condition and order strings pass through unchanged. Paged queries are checked as
 * OFFSET/FETCH.
 */
using System.ComponentModel.DataAnnotations.Schema;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using Xunit;

namespace ValsaLia.Tests.Utils
{
    // The T-SQL that the ORM sends for DbSet<T> and the dynamic queries.
    public class BuildSqlHelperTests
    {
        /// <summary>
        /// The table name is also passed to each builder call, and the expected SQL brackets the
        /// name that was passed.
        /// </summary>
        [Table("pa_sample")]
        public class SampleModel
        {
            /// <summary>
            /// Id is missing from the expected insert columns and update set list, while select
            /// still lists it.
            /// </summary>
            public int Id { get; set; }
            public string Name { get; set; }
            public byte State { get; set; }
            /// <summary>
            /// Display is expected in none of the generated statements.
            /// </summary>
            [NotMapped]
            public string Display { get; set; }
        }

        /// <summary>
        /// A null or blank condition gives an empty string, and a condition that already starts
        /// with where gets no second one. The added text begins with a space so it can follow the
        /// table name directly.
        /// </summary>
        [Theory]
        [InlineData(null, "")]
        [InlineData("  ", "")]
        [InlineData("id=@id", " where id=@id")]
        [InlineData("where id=@id", " where id=@id")]
        public void FormatCondition_adds_where_only_when_missing(string condition, string expected)
        {
            Assert.Equal(expected, BuildSqlHelper.FormatCondition(condition));
        }

        [Fact]
        public void Select_of_a_model_lists_its_mapped_fields_with_top_condition_and_order()
        {
            Assert.Equal("select top 1 [Id],[Name],[State] from [pa_sample] where id=@id order by id desc",
                BuildSqlHelper.CreateSelectSql<SampleModel>("pa_sample", "id=@id", "id desc", 1));
            // A top of 0 and a null condition and order leave out top, where and order by
            // altogether.
            Assert.Equal("select [Id],[Name],[State] from [pa_sample]", BuildSqlHelper.CreateSelectSql<SampleModel>("pa_sample", null, null, 0));
            Assert.Equal("select count(1) as co from [pa_sample] where state=1", BuildSqlHelper.CreateSelectSql("pa_sample", "count(1) as co", "state=1"));
        }

        [Fact]
        public void Insert_skips_the_identity_id_and_honours_the_field_limit()
        {
            Assert.Equal("insert into [pa_sample]([Name],[State]) values(@Name,@State)", BuildSqlHelper.CreateInsertSql<SampleModel>("pa_sample", null));
            // The field limit "name" matches the Name property regardless of case, and the column
            // keeps the property's spelling.
            Assert.Equal("insert into [pa_sample]([Name]) values(@Name)", BuildSqlHelper.CreateInsertSql<SampleModel>("pa_sample", new[] { "name" }));
        }

        [Fact]
        public void Update_sets_fields_by_parameter_and_returns_the_parameters()
        {
            Assert.Equal("update [pa_sample] set [Name]=@Name,[State]=@State where id=@id", BuildSqlHelper.CreateUpdateSql<SampleModel>("pa_sample", "id=@id"));
            var fields = new DbKeyValueList();
            fields.Add("name", "x");
            DbKeyValueList parameters;
            // With an explicit key/value list, the column and parameter names keep the key's
            // spelling, and the out list holds one parameter per field.
            Assert.Equal("update [pa_sample] set [name]=@name where id=3", BuildSqlHelper.CreateUpdateSql("pa_sample", fields, "id=3", out parameters));
            Assert.Equal(1, parameters.Count);
        }

        [Fact]
        public void Paging_skips_the_earlier_pages_and_needs_an_order()
        {
            // Page 3 at size 10 skips (3 - 1) × 10 = 20 rows, hence offset 20 and fetch next 10.
            var page = new PageInfo { PageSize = 10, CurrentPage = 3 };
            Assert.Equal("select [id] from [pa_sample] where state=1 order by id desc offset 20 rows fetch next 10 rows only",
                BuildSqlHelper.CreateSelectSql("pa_sample", "[id]", "state=1", "id desc", page));
            // With no order, order by (select null) is emitted because T-SQL OFFSET requires an
            // ORDER BY. A default PageInfo gives offset 0 and 15 rows, and the join text follows
            // the table name.
            Assert.Equal("select * from [pa_sample] inner join x on x.id=pa_sample.id order by (select null) offset 0 rows fetch next 15 rows only",
                BuildSqlHelper.CreateSelectSql("pa_sample", "*", null, null, new PageInfo(), "inner join x on x.id=pa_sample.id"));
        }
    }
}
