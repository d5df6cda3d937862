/*
 * Writes template settings into pa_column_template_set and clears the base class cache after a
 * write. The int overload upserts the row for one column, while the string overload bulk-updates
 * existing rows for a comma-separated list of column ids.
 */
using System.Collections.Specialized;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class ColumnTemplateSetBLL : ColumnRelativeBaseBLL
    {
        public ColumnTemplateSetBLL(DataBaseContext dbContext)
            : base("pa_column_template_set", dbContext)
        {

        }
        public void Set(NameValueCollection form, int columnId)
        {
            string template = form["template"].Format<string>();
            string templateDetail = form["TemplateDetail"].Format<string>();
            // Looking up an existing row by columnId decides between updating that row and
            // inserting a new one.
            object id=DbDataBasicMethod.GetField(_DbContext,Table, "id", "columnId="+columnId, null);
            DbKeyValueList dv = new DbKeyValueList();
            dv.Add("columnId", columnId);
            dv.Add("template",template,100);
            dv.Add("templateDetail", templateDetail, 100);
            if (id != null)
            {
                DbDataBasicMethod.Update(_DbContext, Table, dv, "id=" + (int)id);
            }
            else
            {
                DbDataBasicMethod.Insert(_DbContext,Table, dv);
            }
            RemoveCache();
        }
        public void Set(NameValueCollection form,string columnIds)
        {
            string template = form["template"].Format<string>();
            string templateDetail = form["templateDetail"].Format<string>();
            DbKeyValueList dv = new DbKeyValueList();
            // A field is included only when its underscore-prefixed flag is true. Rows missing for
            // a column are not created here, and the cache is cleared only if something was
            // written.
            if (form["_Template"].Format<bool>())
            {
                dv.Add("template", template);
            }
            if (form["_TemplateDetail"].Format<bool>())
            {
                dv.Add("templateDetail", templateDetail);
            }
            if (dv.Count > 0)
            {
                DbDataBasicMethod.Update(_DbContext, Table, dv, "columnId in(" + columnIds + ")");
                RemoveCache();
            }
        }
    }
}
