/*
 * Builds an Excel workbook of info-table records for the current user and returns its path. Export
 * first checks the requested sort text with IsOrderByClause. It then maps the requested fields to
 * column entries ordered by their sequence numbers, and loads either the selected ids or one
 * filtered page of rows. Each row is passed to FormatModel along with the column and field lists,
 * and the workbook is written under a temporary upload folder. State 0 means the sort text was
 * refused; State 1 carries the file path in Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections;
using System.Data;
using System.Text.RegularExpressions;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 自定义模型数据操作
    /// </summary>
    public partial class InfoDataExcelOperateBLL
    {
        #region 导出数据
        /// <summary>
        /// 导出数据
        /// </summary>
        /// <param name="tableRemark"></param>
        /// <param name="user"></param>
        /// <param name="exportExcelDto"></param>
        /// <returns></returns>
        public TipsInfo Export(string tableRemark, CurrentUser user, ExportExcelDto exportExcelDto)
        {
            // The sort text is handed to the query as is, so anything that is not a plain column
            // list with optional asc/desc is refused before any field or data lookup.
            if (!IsOrderByClause(exportExcelDto.OrderBy))
            {
                return new TipsInfo() { State = 0 };
            }
            FieldBLL fieldBLL = new FieldBLL(_DbContext);
            IEnumerable<dynamic> fieldList = fieldBLL.GetFieldList(_InfoTable, "all", user).ToList();

            var showFields = exportExcelDto.ShowFields.ToList();
            List<dynamic> list = new List<dynamic>();
            foreach (var field in showFields)
            {
                //系统字段
                if (field.Equals("id", StringComparison.OrdinalIgnoreCase))
                {
                    // Xuhao sets the column order: Id is 0 and ColumnId is 1, and custom fields
                    // are shifted up by 2 so they follow these two. Username is 1001, so it lands
                    // after custom fields numbered below 999.
                    list.Add(new { Name = "Id", Xuhao = 0, Label = "Id", DbRead = 1 });
                    continue;
                }
                else if (field.Equals("columnId", StringComparison.OrdinalIgnoreCase))
                {
                    list.Add(new { Name = "ColumnId", Xuhao = 1, Label = "所属栏目", DbRead = 1 });
                    continue;
                }
                else if (field.Equals("username", StringComparison.OrdinalIgnoreCase))
                {
                    list.Add(new { Name = "Username", Xuhao = 1001, Label = "用户名", DbRead = 1 });
                    continue;
                }
                var fieldModel = fieldList.FirstOrDefault(it => it.Name.ToString().Equals(field, StringComparison.OrdinalIgnoreCase));
                if (fieldModel != null)
                {
                    // For example, a field with Xuhao 5 sorts at 7, and a field with Xuhao 0 sorts
                    // at 2, after Id and ColumnId.
                    int add = fieldModel.Xuhao + 2;
                    //子表不导出
                    if (fieldModel.FieldType == "subtable")
                    {
                        continue;
                    }
                    //图片、文件字段不从数据库读取
                    if (fieldModel.FieldType == "images" || fieldModel.FieldType == "files" || fieldModel.FieldType == "subtable")
                    {
                        // DbRead 0 keeps image and file fields as sheet columns but leaves them
                        // out of the select list built below.
                        list.Add(new { Name = fieldModel.Name, Xuhao = add, Label = fieldModel.Remark, DbRead = 0 });
                    }
                    else
                    {
                        list.Add(new { Name = fieldModel.Name, Xuhao = add, Label = fieldModel.Remark, DbRead = 1 });
                    }
                }
            }
            list = list.OrderBy(it => it.Xuhao).ToList();

            // Each name gets an upper-case first letter so it matches the keys used when reading
            // the returned rows.
            var filedNames = list.Select(it => StringHelper.FirstCharUpper((string)it.Name)).ToList();//获取所有字段名称
            // labels is a deferred query over list, so it is only evaluated when the workbook is
            // written, and by then it also sees any Id entry added just below.
            var labels = list.Select(it => (string)it.Label);//获取标签
            // Id is always selected even when not requested. It is appended at the end of both
            // lists without re-sorting, so headers and names stay paired.
            if (!filedNames.Contains("Id"))
            {
                filedNames.Add("Id");
                list.Add(new { Name = "Id", Xuhao = 0, Label = "Id", DbRead = 1 });
            }
            // For example, entries Id, Title and Pics (DbRead 0) give the column list "Id,Title".
            var query = string.Join(",", list.Where(it => it.DbRead == 1).Select(it => StringHelper.FirstCharUpper((string)it.Name)));
            var columnId = exportExcelDto.ColumnId;

            string where = "";

            ColumnBLL columnBLL = new ColumnBLL(_DbContext);
            var columnList = columnBLL.GetList();
            List<dynamic> li = null;
            var allColumnList = _columnBLL.GetList();
            switch (exportExcelDto.SourceType)
            {
                // Selected rows: ShowNumbers becomes the selection size, and the result is capped
                // at the number of ids.
                case 0:
                    //导出选中
                    exportExcelDto.ShowNumbers = exportExcelDto.Ids.Length;//显示为选择数量（便于加载excel均匀分批）

                    where = "id in(" + string.Join(",", exportExcelDto.Ids) + ")";
                    li = QueryToDynamic.Query(_DbContext, _InfoTable, query, where, exportExcelDto.OrderBy, exportExcelDto.Ids.Count()).ToList();

                    foreach (dynamic item in li)
                    {
                        FormatModel(allColumnList, fieldList, item, showFields);
                    }
                    break;
                // All other source types filter by column subtree and state, and load one page.
                default:
                    where = "1=1";
                    if (columnId > 0)
                    {
                        // For column 3 with children "7,9", the filter becomes columnId in(3,7,9).
                        // With no children, it uses plain equality.
                        var cids = CommonDataHelper.GetChildrenIds(columnList, columnId);
                        if (!string.IsNullOrEmpty(cids))
                        {
                            cids = columnId + "," + cids;
                            where += " and columnId in(" + cids + ")";
                        }
                        else
                        {
                            where += " and columnId=" + columnId;
                        }
                    }
                    var state = exportExcelDto.State;
                    // Only states from -2 to 1 add a filter; any other value exports rows of every
                    // state.
                    if (state >= -2 && state <= 1)
                    {
                        where += " and state=" + state;
                    }

                    PageInfo pageInfo = new PageInfo();
                    pageInfo.CurrentPage = exportExcelDto.Page;
                    pageInfo.PageSize = exportExcelDto.ShowNumbers;
                    li = QueryToDynamic.Query(_DbContext, _InfoTable, query, where, exportExcelDto.OrderBy, pageInfo).ToList();
                    foreach (dynamic item in li)
                    {
                        FormatModel(allColumnList, fieldList, item, showFields);
                    }
                    break;
            }
            string folder = "/upload/_temp/";
            // The folder is ensured on every call before the file is written into it.
            IOHelper.CreateDirectory(folder);
            // The file name is the table remark, a timestamp to the second, and the user id
            // appended with no separator.
            string fileName = tableRemark + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + user.Uid + ".xlsx";
            string filePath = folder + fileName;
            ExcelHelper.DynamicListToExcel(li, labels, filedNames, tableRemark, filePath);
            return new TipsInfo() { State = 1, Data = filePath };
        }

        /// <summary>
        /// Empty or blank sort text is accepted.
        /// </summary>
        private static bool IsOrderByClause(string orderBy)
        {
            if (string.IsNullOrWhiteSpace(orderBy))
            {
                return true;
            }
            // Each comma-separated part must be one identifier, optionally bracketed and
            // optionally qualified once, plus an optional asc or desc. For example, "Title desc,
            // [t].Id" passes, while "len(Title)" fails the pattern.
            foreach (var part in orderBy.Split(','))
            {
                var tokens = part.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // An empty part, as in a trailing comma "Id,", yields zero tokens. Three or more
                // tokens, as in "Id desc x", are also refused.
                if (tokens.Length == 0 || tokens.Length > 2)
                {
                    return false;
                }
                if (!Regex.IsMatch(tokens[0], @"^\[?[A-Za-z_][A-Za-z0-9_]*\]?(\.\[?[A-Za-z_][A-Za-z0-9_]*\]?)?$"))
                {
                    return false;
                }
                if (tokens.Length == 2
                    && !tokens[1].Equals("asc", StringComparison.OrdinalIgnoreCase)
                    && !tokens[1].Equals("desc", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion



    }
}
