/*
 * Stores one content-settings row per column through the generic add, edit and delete pipelines,
 * with custom fields and attachments included each time. Set looks up the column's row, edits it
 * when found and adds it otherwise, then clears the table's cache so cached reads see the change.
 * Deleting by column, and removing rows whose column no longer exists, both go row by row through
 * DeleteData instead of the base class's single delete statement. getEmptyModel returns the
 * table's blank field set as a dynamic object.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class ColumnContentSetBLL : ColumnRelativeBaseBLL
    {
        public ColumnContentSetBLL(DataBaseContext dbContext)
            : base("pa_column_content_set", dbContext)
        {
        }
        public TipsInfo Set(NameValueCollection form, CurrentUser currentUser, int columnId)
        {
            // GetField returns null when the column has no row yet, which becomes 0 and selects
            // the add path below.
            int id = (int?)DbDataBasicMethod.GetField(_DbContext, Table, "id", "ColumnId=" + columnId) ?? 0;
            if (id <= 0)
            {
                // New rows take their column from the form, so the caller's collection is changed
                // here; the edit path does not add it.
                form.Add("columnId", columnId.ToString());
            }
            MvcControllerContext context = new MvcControllerContext(_DbContext)
            {
                CurrentUser = currentUser,
                Data = form,
                Table = Table,
                IncludeCustomField = true,
                IncludeAttachments = true,
                TableType = TableTypeEnum.普通表
            };
            TipsInfo tips;
            if (id > 0)
            {
                EditBLL bll = new EditBLL();
                // DetailId points the edit at the existing row found above.
                context.DetailId = id;
                tips = bll.Edit(context);
                // A settings row without content fields has nothing to edit, which is no refusal.
                if (tips.State == 0 && tips.Msg == EditDAL.NothingToEdit)
                {
                    tips = new TipsInfo();
                }
            }
            else
            {
                AddBLL bll = new AddBLL();
                tips = bll.Add(context);
            }
            // Runs whatever the outcome, including when tips reports a failure.
            RemoveCache();
            return tips;
        }

        public override void Delete(int columnId)
        {
            var items = QueryToDynamic.Query(_DbContext, Table, "id", "columnId=" + columnId);
            foreach (var item in items)
            {
                DeleteData(item.Id);
            }
        }
        public override void ClearInvalidate()
        {
            var ids = getInvalidateIds();
            foreach (var id in ids)
            {
                DeleteData(id);
            }
        }
        private void DeleteData(int id)
        {
            MvcControllerContext context = new MvcControllerContext(_DbContext);
            context.Table = Table;
            context.IncludeCustomField = true;
            context.IncludeAttachments = true;
            NameValueCollection form = new NameValueCollection();
            form["id"] = id.ToString();
            context.Data = form;
            DeleteBLL bll = new DeleteBLL();
            bll.Delete(context);
        }
        public dynamic getEmptyModel()
        {
            DetailBLL bll = new DetailBLL();
            var items = bll.GetEmptyModel(Table, _DbContext);
            System.Dynamic.ExpandoObject model = new System.Dynamic.ExpandoObject();
            foreach (var item in items)
            {
                ((IDictionary<string, object>)model).Add(item.Key, item.Value);
            }
            return model;
        }
    }
}
