/*
 * Builds the row list for a table request: it checks the request, turns search, order and paging
 * fields from the form data into settings on the context, and then loads rows through ListDAL. For
 * tree-shaped tables it filters by parent and level, skips paging, and nests the rows of expanded
 * nodes under their parents by calling GetChildren recursively. Afterwards it can add attachment
 * lists and option labels to each row. Rows are treated as dictionaries and changed in place, so
 * the caller gets back the same enriched objects.
 */
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Common;
using System;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class ListBLL : IListBLL
    {
        /// <summary>
        /// Holds the ListDAL built from the current field list; GetChildren replaces it, so after
        /// child loading it refers to the DAL of the last child query.
        /// </summary>
        private ListDAL _ListDAL;
        /// <summary>
        /// When false, List skips filling attachment fields and option labels.
        /// </summary>
        public bool SetAdminListRelativeData { get; set; } = true;

        /// <summary>
        /// 获取元数据的JSON格式
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public IEnumerable<object> List(MvcControllerContext context)
        {
            var checkCrudParamsBLL = new CheckCrudParamsBLL(context);

            // A State of 0 stops the request, and the check message becomes the exception text.
            TipsInfo tipsInfo = checkCrudParamsBLL.CheckTableParams();
            if (tipsInfo.State == 0)
            {
                throw new Exception(tipsInfo.Msg);
            }

            var formData = context.Data;

            // If no keyword is sent, the date range value is used as the search value, so either
            // input can drive the filter on the chosen field.
            string keyWord = formData["searchKeyword"];
            if (string.IsNullOrEmpty(keyWord))
            {
                keyWord = formData["searchDateRange[]"];
            }
            if (!string.IsNullOrEmpty(formData["searchField"]) && !string.IsNullOrEmpty(keyWord))
            {
                // The chosen field name becomes a key in the form data with the keyword as its
                // value, e.g. searchField "title" and keyword "abc" add title=abc.
                context.Data.Add(formData["searchField"], keyWord);
                context.Data.Remove("searchField");
                context.Data.Remove("searchKeyword");
                context.Data.Remove("searchDateRange");
            }

            if (!string.IsNullOrEmpty(formData["orderBy"]))
            {
                context.ListOrder = formData["orderBy"];
            }
            
            IEnumerable<FieldModel> fieldList;
            
            if (context.IsMultilevelTable)
            {
                // Parent and level filters are appended to any existing condition with " and ",
                // and the result replaces the context condition for the main query.
                string specifyCondition = context.SqlCondition;
                int parentId = StringHelper.Format<int>(formData["parentId"], "");
                // The parent filter is added only when the parsed value is zero or more; the level
                // filter below is added only when it is above zero.
                if (parentId >= 0)
                {
                    if (!string.IsNullOrEmpty(specifyCondition))
                    {
                        specifyCondition += " and ";
                    }
                    specifyCondition += string.Format("[parentId]={0}", parentId);
                }
                int level = StringHelper.Format<int>(formData["level"], "");
                if (level > 0)
                {
                    if (!string.IsNullOrEmpty(specifyCondition))
                    {
                        specifyCondition += " and ";
                    }
                    specifyCondition += $" [level]={level}";
                }
                context.SqlCondition = specifyCondition;
            }

            // The flag is off only while the field list loads and is switched back on before the
            // row query runs.
            context.DbContext.ExecutedInitDbParamter = false;//这里关闭默认参数
            fieldList = new FieldBLL(context.DbContext).GetList();
            _ListDAL = new ListDAL(fieldList);
            context.DbContext.ExecutedInitDbParamter = true;//打开默认参数
            //获取列表数据
            IEnumerable<object> list;
            var pageInfo = context.PageInfo;
            // Paging is applied only when page info exists and the table is not multilevel;
            // otherwise all matching rows are loaded.
            if (pageInfo != null && !context.IsMultilevelTable)//多级分类数据不支持分页
            {
                int currentPage = 1;
                // Page number and size change the page info only when they parse as integers; a
                // page size of 0 leaves the current size, e.g. "20" sets 20 while "0" keeps the
                // default.
                if (StringHelper.IsInt(formData["currentPage"]))
                {
                    currentPage = int.Parse(formData["currentPage"]);
                    pageInfo.CurrentPage = currentPage;
                }
                int pagesize = pageInfo.PageSize;
                if (StringHelper.IsInt(formData["pagesize"]))
                {
                    pagesize = int.Parse(formData["pagesize"]);
                    if (pagesize != 0)
                    {
                        pageInfo.PageSize = pagesize;
                    }
                }
                list = _ListDAL.PageList(context);
            }
            else
            {
                list = _ListDAL.List(context);
            }
            //设置下级数据
            if (context.IsMultilevelTable)//查询下级数据
            {
                // expandKeys holds the ids of open tree nodes, e.g. "3,7"; only rows whose IsFinal
                // is not 1 and whose Id is in this set get their children loaded.
                string[] arrOpenIds = StringHelper.Unique<int>(formData["expandKeys"], "", true).Split(',');
                foreach (dynamic item in list)
                {
                    var row = (IDictionary<string, object>)item;
                    if ((int)(dynamic)row["IsFinal"] != 1)
                    {
                        int id = (dynamic)row["Id"];
                        row["OpenChildren"] = false;
                        if (arrOpenIds.Contains(id.ToString()))
                        {
                            var children = GetChildren(context, id, arrOpenIds);
                            row["Children"] = children;
                            row["OpenChildren"] = true;
                        }
                    }
                }
            }
            if (SetAdminListRelativeData)
            {
                //查询附件字段数据
                SetAttachmentFieldData(context.DbContext, context.Table, list, _ListDAL.AttachmentFields);
                //查询下拉框取值
                SetOptionsData(context.CurrentUser, context.DbContext, context.Table, list, _ListDAL.OptionsFields);
            }
            return list;
        }

        /// <summary>
        /// 获取下级栏目数据（树形菜单使用）
        /// </summary>
        /// <param name="context"></param>
        /// <param name="parentId"></param>
        /// <param name="arrOpenIds"></param>
        /// <returns></returns>
        private IEnumerable<object> GetChildren(MvcControllerContext context, int parentId, string[] arrOpenIds)
        {
            // The parent id is passed as a parameter, and the condition replaces whatever
            // condition the context held, so later queries through this context use it too.
            context.DbContext.SetDbParamter("parentId", parentId);//设置搜索参数
            context.SqlCondition = "[parentId]=@parentId";
            var fields = new FieldBLL(context.DbContext).GetList();
            _ListDAL = new ListDAL(fields);
            var children = _ListDAL.List(context);
            foreach (dynamic item in children)
            {
                var row = (IDictionary<string, object>)item;
                // Recursion goes down only through nodes that are not final and are listed as
                // expanded, so its depth follows the expanded ids; each level runs its own query.
                if ((int)(dynamic)row["IsFinal"] != 1)
                {
                    int id = (dynamic)row["Id"];
                    row["OpenChildren"] = false;
                    if (arrOpenIds.Contains(id.ToString()))
                    {
                        row["Children"] = GetChildren(context, id, arrOpenIds);
                        row["OpenChildren"] = true;
                    }
                }
            }
            return children;
        }


        /// <summary>
        /// 设置附件字段取值
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="table">表名</param>
        /// <param name="dataList">列表数据</param>
        /// <param name="attachmentFields"></param>
        private void SetAttachmentFieldData(DataBaseContext dbContext, string table, IEnumerable<dynamic> dataList, List<string> attachmentFields)
        {
            // Returns without work when no field is an attachment or when the table has no
            // attachment table.
            if (attachmentFields.Count <= 0)
            {
                return;
            }
            var attachmentTableBLL = new AttachmentTableBLL(dbContext);
            string attachmentTable = attachmentTableBLL.GetNameByParentTable(table);
            if (string.IsNullOrEmpty(attachmentTable))//没创建过附件表就返回
            {
                return;
            }
            AttachmentDataBLL attachmentDataBLL = new AttachmentDataBLL(attachmentTable, dbContext);
            foreach (dynamic item in dataList)
            {
                var data = (IDictionary<string, object>)item;
                foreach (var fieldName in attachmentFields)
                {
                    // Each attachment field is replaced by the files for that field and row Id,
                    // with path renamed to url and sorted by xuhao ascending; this runs one query
                    // per row per field.
                    data[fieldName] = attachmentDataBLL.GetDataList(fieldName, (int)(dynamic)data["Id"], "[name],[path] as [url],[thumbnail]", "xuhao asc");
                }
            }
        }

        /// <summary>
        /// 设置字段非SQL取值
        /// </summary>
        /// <param name="user"></param>
        /// <param name="dbContext"></param>
        /// <param name="table">表名</param>
        /// <param name="dataList"></param>
        /// <param name="optionsFields"></param>
        private void SetOptionsData(CurrentUser user, DataBaseContext dbContext, string table, IEnumerable<dynamic> dataList, IEnumerable<FieldModel> optionsFields)
        {
            if (optionsFields.Count() <= 0)
            {
                return;
            }
            var fieldBLL = new FieldBLL(dbContext);
            foreach (dynamic item in dataList)
            {
                var data = (IDictionary<string, object>)item;
                foreach (var field in optionsFields)
                {
                    // The row key is the field name with its first letter in upper case, e.g.
                    // "status" reads "Status" and writes "_Status".
                    string key = StringHelper.FirstCharUpper(field.Name);
                    var retList = fieldBLL.GetFieldOptions(user, field.Id, (int)(dynamic)data["Id"], true);
                    string[] valueArray = StringHelper.Format<string>(data[key]).Split(',');
                    // The stored value is split on commas and matched against the option values;
                    // the matching labels are joined in option-list order, e.g. "1,3" with options
                    // 1:A, 2:B, 3:C gives "A,C".
                    data["_" + key] = string.Join(",", retList.Where(c => valueArray.Contains((string)((dynamic)c).value.ToString())).Select(c => ((dynamic)c).label));
                }
            }
        }
    }
}
