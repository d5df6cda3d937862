using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 字段数据源选择器：为开启了数据源的自定义字段（下拉、选择链接框等）提供选项。
    /// The field comes from query["fieldId"]; its data source is DatasourceTable (rows keyed by
    /// [id], labelled by TextField), filtered by ZdyCondition and ordered by Orderby. The work is
    /// done by PopupDataListBLL (lists and pages) and CommonDataHelper (selected ids).
    /// </summary>
    public class SelectData
    {
        private DataBaseContext _DbContext;

        public SelectData()
        {
            _DbContext = DbHelper.DbContext();
        }

        /// <summary>
        /// 读取已选值：query["ids"] (comma separated ids) of the field query["fieldId"] as
        /// {value,label} items; tree sources give the full path as label ("A>B>C").
        /// </summary>
        public IEnumerable<object> LoadList(NameValueCollection query, CurrentUser user)
        {
            var field = GetDatasourceField(query);
            if (field == null || query == null)
            {
                return new List<object>();
            }
            // Only integer ids are kept, so the ids can go straight into the condition.
            string ids = StringHelper.Unique<int>(query["ids"]);
            if (string.IsNullOrEmpty(ids))
            {
                return new List<object>();
            }
            string condition = ids.IndexOf(",") > 0 ? "[id] in (" + ids + ")" : "[id]=" + ids;
            user = user ?? new CurrentUser();
            if (IsTree(field))
            {
                return CommonDataHelper.GetFullPathOptions(user, field.DatasourceTable, field.TextField, condition, field.Orderby);
            }
            return CommonDataHelper.GetOptions(user, field.DatasourceTable, field.TextField, condition, field.Orderby);
        }

        /// <summary>
        /// 读取列表：all rows of the field's data source as {value,label} items (a tree of
        /// {value,label,children} when the source is multi-level), not paged. query["label"]
        /// filters by label; sqlCondition is an extra trusted SQL condition joined with "and".
        /// </summary>
        public IEnumerable<object> ListData(NameValueCollection query, CurrentUser user, string sqlCondition)
        {
            var result = PopupList(query, user, false, sqlCondition);
            if (result == null || result.Data == null)
            {
                return new List<object>();
            }
            return result.Data;
        }

        /// <summary>
        /// 读取分页列表：one page of the data source rows as {value,label} items; page from
        /// query["currentPage"] and query["pagesize"] (else the field's Pagesize). The paging
        /// state is copied into p. Multi-level sources are not paged and come back as a tree.
        /// </summary>
        public IEnumerable<object> PageListData(NameValueCollection query, PageInfo p, CurrentUser user)
        {
            var result = PopupList(query, user, true, null);
            if (result == null)
            {
                return new List<object>();
            }
            if (p != null && result.PageInfo != null)
            {
                p.PageSize = result.PageInfo.PageSize;
                p.CurrentPage = result.PageInfo.CurrentPage;
                p.RecordCount = result.PageInfo.RecordCount;
                p.PageCount = result.PageInfo.PageCount;
            }
            return result.Data ?? new List<object>();
        }

        /// <summary>
        /// 弹窗列表数据：the PopupDataListBLL result (Classify, PageInfo, Data) for the field
        /// data["fieldId"]; null when the field is unknown or its data source is not usable.
        /// </summary>
        public PopupDataSorce PageListData(NameValueCollection data, CurrentUser user)
        {
            return PopupList(data, user, true, null);
        }

        /// <summary>
        /// 获取字段：the pa_field row as a dynamic object, with the data source settings also
        /// under the names the selector pages read (DatasourceShowType = SelectDataType,
        /// DatasourceValueField, DatasourceTextField, DatasourceTextFieldName,
        /// DatasourceMultiLevel, DatasourceOnlySelectFinal). Null when no field has this id.
        /// </summary>
        public dynamic GetField(int fieldId)
        {
            FieldModel field = new FieldBLL(_DbContext).GetData(fieldId);
            if (field == null)
            {
                return null;
            }
            // An ExpandoObject, because the field is read through dynamic from another assembly;
            // strings are never null so the page can call string methods on them.
            IDictionary<string, object> row = new ExpandoObject();
            foreach (var pro in typeof(FieldModel).GetProperties())
            {
                object value = pro.GetValue(field);
                row[pro.Name] = (value == null && pro.PropertyType == typeof(string)) ? "" : value;
            }
            row["DatasourceShowType"] = field.SelectDataType;
            row["DatasourceValueField"] = StringHelper.IsStr(field.ValueField) ? field.ValueField : "id";
            row["DatasourceTextField"] = field.TextField ?? "";
            row["DatasourceTextFieldName"] = field.TextFieldName ?? "";
            row["DatasourceMultiLevel"] = IsTree(field) ? 1 : 0;
            row["DatasourceOnlySelectFinal"] = (int)field.OnlySelectFinal;
            return row;
        }

        /// <summary>
        /// Lists the field's data source through PopupDataListBLL; null when the field is unknown
        /// or its data source is off or has no table or text field.
        /// </summary>
        private PopupDataSorce PopupList(NameValueCollection query, CurrentUser user, bool isPaging, string sqlCondition)
        {
            var field = GetDatasourceField(query);
            if (field == null)
            {
                return null;
            }
            // A copy, because the request's query string is read-only.
            var form = new NameValueCollection(query);
            if (StringHelper.Format<int>(form["pagesize"]) <= 0 && field.Pagesize > 0)
            {
                // Keys ignore case, so this replaces any pagesize/pageSize value.
                form.Remove("pagesize");
                form.Add("pagesize", field.Pagesize.ToString());
            }

            string condition = FormatCondition(field.ZdyCondition, field, user);
            if (StringHelper.IsStr(sqlCondition))
            {
                condition = string.IsNullOrEmpty(condition) ? sqlCondition : "(" + condition + ") and (" + sqlCondition + ")";
            }

            var bll = new PopupDataListBLL(_DbContext);
            bll.IsTreeList = IsTree(field);
            return bll.PopupDataList(form, field.DatasourceTable, "id", field.TextField, field.Orderby, isPaging, condition);
        }

        /// <summary>
        /// The field query["fieldId"] when its data source is switched on (1) and has a table and
        /// a text field; otherwise null.
        /// </summary>
        private FieldModel GetDatasourceField(NameValueCollection query)
        {
            if (query == null)
            {
                return null;
            }
            int fieldId = StringHelper.Format<int>(query["fieldId"]);
            if (fieldId <= 0)
            {
                return null;
            }
            FieldModel field = new FieldBLL(_DbContext).GetData(fieldId);
            if (field == null ||
                field.DatasourceOpen != 1 ||
                !StringHelper.IsStr(field.DatasourceTable) ||
                !StringHelper.IsStr(field.TextField))
            {
                return null;
            }
            return field;
        }

        /// <summary>
        /// Multi-level (tree) data source: the table is marked multi-level, or the field stores
        /// the selection as a tree path (SelectDataType 1, as FieldBLL.GetFieldOptions reads it).
        /// </summary>
        private static bool IsTree(FieldModel field)
        {
            return field.IsMultiLevelTable == 1 || field.SelectDataType == 1;
        }

        /// <summary>
        /// Fills the placeholders of ZdyCondition the way CommonDataHelper.GetTreeOptions does:
        /// {uid}, {username}, {tableName} (the data source table), {fieldName} (the text field).
        /// </summary>
        private static string FormatCondition(string condition, FieldModel field, CurrentUser user)
        {
            if (string.IsNullOrEmpty(condition))
            {
                return condition;
            }
            user = user ?? new CurrentUser();
            return condition.Replace("{uid}", user.Uid.ToString())
                .Replace("{tableName}", field.DatasourceTable)
                .Replace("{fieldName}", field.TextField)
                .Replace("{username}", (user.UserName ?? "").Replace("'", "''"));
        }
    }
}
