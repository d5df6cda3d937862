/*
 * Serves the popup lists behind dropdown, select-link and image-upload fields, driven by the field
 * configuration whose id arrives as form["fieldId"]. Each public read first calls getFieldSet,
 * which loads that field and stores its data source table, text field, order, custom condition and
 * display type in private fields. The list methods then pass that state to PopupDataListBLL or
 * CommonDataHelper. If getFieldSet finds the source unusable, the callers return null or an empty
 * list instead of querying.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Web;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 查询为下拉、选择链接框、单图上传、多图上传类型的字段的弹窗列表
    /// </summary>
    public class SelectData
    {
        /// <summary>
        /// Shared state written by getFieldSet and read by the list methods afterwards, so
        /// getFieldSet must run before them on each request.
        /// </summary>
        private DataBaseContext _DbContext;
        private string _ZdyCondition = "";
        private string _Order = "";
        /// <summary>
        /// Starts true and is only ever set to false, inside getFieldSet.
        /// </summary>
        private bool _CanContinue = true;
        private string _DataSourceTable = "";
        private string _DataSourceField = "";
        private int? _SelectDataType = 0;
        public SelectData()
        {
            _DbContext = DbHelper.DbContext();
        }

        /// <summary>
        /// 列表数据
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public PopupDataSorce PageListData(NameValueCollection form, CurrentUser currentUser, bool isPaging = true, string sqlCondition = "")
        {
            // Loads the field settings; this throws when fieldId matches no field.
            getFieldSet(form, currentUser);
            if (_CanContinue)
            {
                PopupDataListBLL data = new PopupDataListBLL(_DbContext);
                //树状结构
                if (_SelectDataType == 1)
                {
                    // Display type 1 is treated as a tree.
                    data.IsTreeList = true;
                }
                // Joins the field's own condition with the caller's. For example, "a=1" and "b=2"
                // become "(a=1) and (b=2)". If either one is empty, the plain concatenation leaves
                // just the other.
                string condition = StringHelper.IsStr(_ZdyCondition) && StringHelper.IsStr(sqlCondition) ? "(" + _ZdyCondition + ") and (" + sqlCondition + ")" : _ZdyCondition + sqlCondition;
                return data.PopupDataList(form, _DataSourceTable, "id", _DataSourceField, _Order, isPaging, condition);
            }

            return null;
        }

        /// <summary>
        /// 读取列表（不分页）
        /// </summary>
        public IEnumerable<object> ListData(NameValueCollection query, CurrentUser currentUser, string sqlCondition)
        {
            // Copies the query because getFieldSet may rewrite pageSize, which keeps the caller's
            // collection unchanged. Paging is off here, and a null result becomes an empty list.
            return PageListData(new NameValueCollection(query), currentUser, false, sqlCondition)?.Data ?? new List<object>();
        }

        /// <summary>
        /// 读取分页列表，分页信息写入p
        /// </summary>
        public IEnumerable<object> PageListData(NameValueCollection query, PageInfo p, CurrentUser currentUser)
        {
            var result = PageListData(new NameValueCollection(query), currentUser);
            // Copies paging details into p only when the query produced them, so p is otherwise
            // left as passed in.
            if (result?.PageInfo != null)
            {
                p.PageSize = result.PageInfo.PageSize;
                p.CurrentPage = result.PageInfo.CurrentPage;
                p.RecordCount = result.PageInfo.RecordCount;
                p.PageCount = result.PageInfo.PageCount;
            }
            return result?.Data ?? new List<object>();
        }

        /// <summary>
        /// 读取已选值（query["ids"]），树状结构显示完整路径
        /// </summary>
        public IEnumerable<object> LoadList(NameValueCollection query, CurrentUser currentUser)
        {
            getFieldSet(new NameValueCollection(query), currentUser);
            // The cleaned id list goes straight into an "[id] in (...)" clause below.
            string ids = StringHelper.Unique<int>(query["ids"]);
            if (!_CanContinue || string.IsNullOrEmpty(ids))
            {
                return new List<object>();
            }
            if (_SelectDataType == 1)
            {
                // For tree sources each option carries its full path, not just its own text.
                return CommonDataHelper.GetFullPathOptions(currentUser, _DataSourceTable, _DataSourceField, "[id] in (" + ids + ")", _Order);
            }
            return CommonDataHelper.GetOptions(currentUser, _DataSourceTable, _DataSourceField, "[id] in (" + ids + ")", _Order);
        }

        /// <summary>
        /// 选择页读取的字段配置
        /// </summary>
        public dynamic GetField(int fieldId)
        {
            var field = new FieldBLL(_DbContext).GetData(fieldId);
            return new
            {
                field.Name,
                field.FieldType,
                DatasourceShowType = field.SelectDataType,
                DatasourceTable = field.DatasourceTable ?? "",
                DatasourceValueField = StringHelper.IsStr(field.ValueField) ? field.ValueField : "id",
                DatasourceTextField = field.TextField ?? "",
                DatasourceTextFieldName = field.TextFieldName,
                DatasourceMultiLevel = field.IsMultiLevelTable,
                DatasourceOnlySelectFinal = field.OnlySelectFinal
            };
        }

        /// <summary>
        /// 获取字段配置
        /// </summary>
        /// <param name="form"></param>
        /// <param name="currentUser"></param>
        private void getFieldSet(NameValueCollection form, CurrentUser currentUser)
        {
            int fieldId = StringHelper.Format<int>(form["fieldId"]);
            int uid = currentUser.Uid;
            string userName = currentUser.UserName;

            var fieldSet = new FieldBLL(_DbContext).GetData(fieldId);
            if (fieldSet == null)
            {
                throw new Exception("无效的fieldid参数!");
            }

            _SelectDataType = fieldSet.SelectDataType;
            string tableName = fieldSet.TableName;
            string tableDesc = fieldSet.Name;
            string fieldType = fieldSet.FieldType;
            byte isShow = fieldSet.DatasourceOpen;
            _DataSourceTable = fieldSet.DatasourceTable;
            string key = "id";
            _DataSourceField = fieldSet.TextField;
            _Order = fieldSet.Orderby;
            _ZdyCondition = fieldSet.ZdyCondition;

            //每页条数
            int pageSize = StringHelper.Format<int>(form["pagesize"]);
            // When the request gives no positive page size, the field's configured Pagesize is
            // written into the form, replacing any existing pageSize entry.
            if (pageSize <= 0 && StringHelper.IsInt(fieldSet.Pagesize.ToString()))
            {
                form.Remove("pageSize");
                form.Add("pageSize", fieldSet.Pagesize.ToString());
            }
            // Leaves the instance unable to continue when the data source is not open
            // (DatasourceOpen other than 1) or when its table or text field is empty.
            if (isShow != 1 ||
                !StringHelper.IsStr(_DataSourceTable) ||
                !StringHelper.IsStr(key) ||
                !StringHelper.IsStr(_DataSourceField))
            {
                _CanContinue = false;
            }
        }
    }
}
