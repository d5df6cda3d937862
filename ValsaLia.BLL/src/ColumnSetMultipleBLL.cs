/*
 * Applies one set of column settings to many pa_column rows at once. Set normalises the
 * comma-separated ids, updates the column table through SetColumn, and then passes the same form
 * and ids to ColumnTemplateSetBLL for the template columns. _TipsInfo is returned as constructed.
 */
using System.Collections.Specialized;
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class ColumnSetMultipleBLL
    {
        private DataBaseContext _DbContext;
        private TipsInfo _TipsInfo;
        public ColumnSetMultipleBLL(DataBaseContext dbContext)
        {
            _DbContext = dbContext;
            _TipsInfo = new TipsInfo();
        }
        public TipsInfo Set(NameValueCollection form)
        {
            string ids = form["ids"].Format<string>();
            ids = ids.Unique<int>();
            // An empty id list after Unique<int> skips both updates, so neither table is touched.
            if (ids != "")
            {
                SetColumn(form, ids);
                ColumnTemplateSetBLL columnTemplateSetBLL = new ColumnTemplateSetBLL(_DbContext);
                columnTemplateSetBLL.Set(form, ids);
            }
            return _TipsInfo;
        }
        private void SetColumn(NameValueCollection form, string ids)
        {
            DbKeyValueList dv = new DbKeyValueList();
            // Each setting is written only when its underscore-prefixed companion field parses as
            // true, so unticked settings keep their stored values; for example _Show=true with
            // show=0 writes show=0 for every id.
            if (form["_ColumnType"].Format<bool>())
            {
                int columnType = form["ColumnType"].Format<int>();
                dv.Add("columnType", columnType);
            }
            if (form["_TableId"].Format<bool>())
            {
                int tableId = form["tableId"].Format<int>();
                dv.Add("tableId", tableId);
            }
            if (form["_HttpcacheSolutionId"].Format<bool>())
            {
                int httpcacheSolutionId = form["HttpcacheSolutionId"].Format<int>();
                dv.Add("httpcacheSolutionId", httpcacheSolutionId);
            }
            if (form["_Target"].Format<bool>())
            {
                string target = form["target"].Format<string>();
                dv.Add("target", target);
            }
            if (form["_Show"].Format<bool>())
            {
                int show = form["show"].Format<int>();
                dv.Add("show", show);
            }
            // With no flag set the list stays empty and no update is issued.
            if (dv.Count > 0)
            {
                DbDataBasicMethod.Update(_DbContext, "pa_column", dv, "id in(" + ids + ")");
            }
        }
    }
}
