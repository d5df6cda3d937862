/*
 * Saves the SEO title, keywords and description per column, either for one column or for a
 * comma-separated list of columns at once. Both Set overloads insert a row when the column has
 * none and update it otherwise, then clear the table's cache. The single-column overload trims the
 * values and keeps them in the public properties. The list overload writes only the fields whose
 * matching _set flag is in the form, and deletes the rows when all three are flagged and blank.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
namespace ValsaLia.BLL
{
    public class ColumnSeoSetBLL : ColumnRelativeBaseBLL
    {
        public string Title { get; set; } = "";
        public string Keywords { get; set; } = "";
        public string Description { get; set; } = "";
        public ColumnSeoSetBLL(DataBaseContext dbContext)
           : base("pa_column_seo_set", dbContext)
        {
        }
        public void Set(NameValueCollection form, int columnId)
        {
            Title = StringHelper.Format(form["title"], "").Trim();
            Keywords = StringHelper.Format(form["keywords"], "").Trim();
            Description = StringHelper.Format(form["description"], "").Trim();
            // A null result means the column has no row yet, so the row is inserted rather than
            // updated.
            var id = DbDataBasicMethod.GetField(_DbContext, Table, "id", "columnId=" + columnId);
            DbKeyValueList values = new DbKeyValueList();
            values.Add("columnId", columnId);
            values.Add("title", Title, 150);
            values.Add("keywords", Keywords, 200);
            values.Add("description", Description, 250);
            if (id != null)
            {
                DbDataBasicMethod.Update(_DbContext, Table, values, "id=" + id);
            }
            else
            {
                DbDataBasicMethod.Insert(_DbContext, Table, values);
            }
            RemoveCache();
        }
        public void Set(NameValueCollection form, string columnIds)
        {
            var validIds = new List<int>();
            // Parts that are not integers are dropped, e.g. "3, x,5" keeps 3 and 5 and columnIds
            // is rebuilt as "3,5", so only integers reach the SQL conditions below.
            foreach (var part in (columnIds ?? "").Split(','))
            {
                int parsedId;
                if (int.TryParse(part.Trim(), out parsedId))
                {
                    validIds.Add(parsedId);
                }
            }
            if (validIds.Count == 0)
            {
                return;
            }
            columnIds = string.Join(",", validIds);
            string title = StringHelper.Format(form["title"], "");
            string keywords = StringHelper.Format(form["keywords"], "");
            string description = StringHelper.Format(form["description"], "");
            // When all three fields are flagged and blank, the rows are deleted rather than saved empty.
            if (string.IsNullOrWhiteSpace(title)
                && string.IsNullOrWhiteSpace(keywords)
                && string.IsNullOrWhiteSpace(description)
                && form["title_set"] != null
                && form["keywords_set"] != null
                && form["description_set"] != null)
            {
                //删除即为设置为空
                DbDataBasicMethod.Delete(_DbContext, Table, "columnId in(" + columnIds + ")");
                return;
            }
            var valueItems = new DbKeyValueList();
            // A missing _set flag leaves that column untouched on update; a flag that is present
            // writes its value even when it is blank.
            if (form["title_set"] != null) { valueItems.Add("title", title); }
            if (form["keywords_set"] != null) { valueItems.Add("keywords", keywords); }
            if (form["description_set"] != null) { valueItems.Add("description", description); }
            // With no flags there is nothing to write, so no row is touched.
            if (valueItems.Count == 0)
            {
                return;
            }
            // Inserts need columnId while updates match on it, so updates use valueItems and
            // inserts use a copy with the column added.
            var valueItemsInsert = new DbKeyValueList();
            foreach (var item in valueItems)
            {
                valueItemsInsert.Add(item.Key, item.Value);
            }
            valueItemsInsert.Add("columnId", 0);
            var idArray = columnIds.Split(',');
            for (var i = 0; i < idArray.Length; i++)
            {
                // One lookup per column decides between insert and update, so a mixed list can do
                // both.
                var exists = DbDataBasicMethod.GetField(_DbContext, Table, "id", "columnId=" + idArray[i]);
                if (exists == null)
                {
                    valueItemsInsert.Add("columnId", int.Parse(idArray[i]));
                    DbDataBasicMethod.Insert(_DbContext, Table, valueItemsInsert);
                }
                else
                {
                    DbDataBasicMethod.Update(_DbContext, Table, valueItems, "columnId=" + idArray[i]);
                }
            }
            RemoveCache();
        }
    }
}
