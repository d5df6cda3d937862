/*
 * Exports rows of one info table to an Excel file and imports Excel rows back into that table.
 * Attachment values live in a companion attachment table. The constructor finds that table and
 * builds the attachment and column helpers that both directions use. Export builds an ordered
 * column list from the requested fields and queries either chosen ids or a filtered page. It then
 * rewrites each row through FormatModel and writes a temporary .xlsx file whose path it returns.
 * Import maps each sheet row's headers to field names and inserts the rows one at a time through
 * AddBLL, stopping at the first failure.
 */
using ValsaLia.Utils.ORM;
using ValsaLia.DAL;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 信息表Excel操作
    /// </summary>
    public partial class InfoDataExcelOperateBLL
    {
        #region 私有变量---------------
        /// <summary>
        /// 数据库操作对象
        /// </summary>
        private DataBaseContext _DbContext;
        /// <summary>
        /// 附件操作对象
        /// </summary>
        private AttachmentDataBLL _attachmentDataBLL;
        /// <summary>
        /// 栏目操作对象
        /// </summary>
        private ColumnBLL _columnBLL;
        /// <summary>
        /// 表名
        /// </summary>
        private string _InfoTable;
        /// <summary>
        /// 附件表名
        /// </summary>
        private string _attachmentTable;
        #endregion

        #region 构造函数---------------

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="infoTable"></param>
        /// <param name="dbContext"></param>
        public InfoDataExcelOperateBLL(string infoTable, DataBaseContext dbContext)
        {
            _DbContext = dbContext;
            _InfoTable = infoTable;
            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(dbContext);
            // The attachment table name comes from the info table; the AttachmentDataBLL built on
            // it reads paths in FormatModel and adds them in Import.
            _attachmentTable = attachmentTableBLL.GetNameByParentTable(infoTable);
            _attachmentDataBLL = new AttachmentDataBLL(_attachmentTable, dbContext);
            _columnBLL = new ColumnBLL(dbContext);
        }

        #endregion

        #region 方法------------

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="user">当前操作的用户</param>
        /// <returns></returns>
        public TipsInfo Export(string tableRemark, CurrentUser user, ExportExcelDto exportExcelDto)
        {
            FieldBLL fBLL = new FieldBLL(_DbContext);
            // Field metadata for the table, used both to label export columns and to tell
            // attachment and subtable fields apart.
            IEnumerable<dynamic> allField = fBLL.GetFieldList(_InfoTable, "all", user, 0).ToList();
            List<string> showfields = exportExcelDto.ShowFields.ToList();
            // Each entry has Name, Xuhao (sort key), Label (Excel header) and DbRead, which is 1
            // if the column is selected from the database and 0 if FormatModel fills it from
            // attachments.
            List<dynamic> fieldLabel = new List<dynamic>();
            foreach (string field in showfields)
            {
                // Built-in columns get fixed sort keys: Id 0, ColumnId 1 and Username 1001. Custom
                // fields get their own Xuhao plus 2 so they sort after ColumnId, e.g. Xuhao 5
                // becomes 7.
                if (field.Equals("id", StringComparison.OrdinalIgnoreCase))
                {
                    fieldLabel.Add(new { Name = "Id", Xuhao = 0, Label = "Id", DbRead = 1 });
                    continue;
                }
                if (field.Equals("columnId", StringComparison.OrdinalIgnoreCase))
                {
                    fieldLabel.Add(new { Name = "ColumnId", Xuhao = 1, Label = "所属栏目", DbRead = 1 });
                    continue;
                }
                if (field.Equals("username", StringComparison.OrdinalIgnoreCase))
                {
                    fieldLabel.Add(new { Name = "Username", Xuhao = 1001, Label = "用户名", DbRead = 1 });
                    continue;
                }
                var f = allField.FirstOrDefault(it => it.Name.Equals(field.ToString(), StringComparison.OrdinalIgnoreCase));
                if (f != null)
                {
                    int xuhao = f.Xuhao;
                    xuhao = xuhao + 2;
                    // Subtable fields are left out of the export. Images and files get DbRead 0
                    // because their values come from the attachment table, not a table column.
                    if (f.FieldType != "subtable")
                    {
                        if (f.FieldType == "images" || f.FieldType == "files")
                        {
                            fieldLabel.Add(new { Name = f.Name, Xuhao = xuhao, Label = f.Remark, DbRead = 0 });
                        }
                        else
                        {
                            fieldLabel.Add(new { Name = f.Name, Xuhao = xuhao, Label = f.Remark, DbRead = 1 });
                        }
                    }
                }
            }
            // Headers and value names are both taken from this one sorted list, so header
            // positions line up with value positions.
            fieldLabel = fieldLabel.OrderBy(it => it.Xuhao).ToList();
            // This Select is deferred over the sorted list, so the Id entry appended below also
            // shows up as a header when the list is enumerated, matching the Id appended to
            // fields.
            IEnumerable<string> headerList = fieldLabel.Select(it => (string)it.Label);
            List<string> fields = fieldLabel.Select(it => ValsaLia.Utils.StringHelper.FirstCharUpper((string)it.Name)).ToList();
            // Id is always fetched because FormatModel reads dic["Id"] to look up attachments.
            // When it wasn't requested, it ends up as the last export column.
            if (!fields.Contains("Id"))
            {
                fields.Add("Id");
                fieldLabel.Add(new { Name = "Id", Xuhao = 0, Label = "Id", DbRead = 1 });
            }
           
            // Only DbRead=1 names go into the SELECT list, each with its first letter upper-cased.
            string fieldNames = string.Join(",", fieldLabel.Where(it => it.DbRead == 1).Select(it => ValsaLia.Utils.StringHelper.FirstCharUpper((string)it.Name)));

            int currentColumnId = exportExcelDto.ColumnId;
            string where = "";
            ColumnBLL columnBLL = new ColumnBLL(_DbContext);
            IEnumerable<dynamic> allColumns = columnBLL.GetList();
            List<dynamic> data = null;
            IEnumerable<dynamic> allColumns2 = _columnBLL.GetList();
            switch (exportExcelDto.SourceType)
            {
                // SourceType 0 exports exactly the selected ids, e.g. Ids [3,8] gives "id
                // in(3,8)". ShowNumbers is overwritten with the id count so the log reports it,
                // and the query limit equals that count.
                case 0:
                    exportExcelDto.ShowNumbers = exportExcelDto.Ids.Length;
                    where = "id in(" + string.Join(",", exportExcelDto.Ids) + ")";
                    data = QueryToDynamic.Query(_DbContext, _InfoTable, fieldNames, where, exportExcelDto.OrderBy, exportExcelDto.Ids.Count()).ToList();
                    foreach (var dic in data)
                    {
                        FormatModel(allColumns2, allField, dic, showfields);
                    }
                    break;
                // Any other source type exports one page filtered by column, including its
                // descendants, and by state.
                default:
                    where = "1=1";
                    if (currentColumnId > 0)
                    {
                        // A ColumnId of 0 or less means no column filter. For column 5 with
                        // children 6 and 7 the filter is "columnId in(5,6,7)"; with no children it
                        // is "columnId=5".
                        var ids = CommonDataHelper.GetChildrenIds(allColumns, currentColumnId);
                        if (!string.IsNullOrEmpty(ids))
                        {
                            ids = currentColumnId + "," + ids;
                            where += " and columnId in(" + ids + ")";
                        }
                        else
                        {
                            where += " and columnId=" + currentColumnId;
                        }
                    }
                    int statePara = exportExcelDto.State;
                    // Only states -2 to 1 add a state filter; any other value exports all states.
                    if (statePara >= -2 && statePara <= 1)
                    {
                        where += " and state=" + statePara;
                    }
                    // The page number and size come from the DTO, and ShowNumbers (the page size)
                    // is what the log reports, not the number of rows returned.
                    var pageInfo = new PageInfo();
                    pageInfo.CurrentPage = exportExcelDto.Page;
                    pageInfo.PageSize = exportExcelDto.ShowNumbers;
                    data = QueryToDynamic.Query(_DbContext, _InfoTable, fieldNames, where, exportExcelDto.OrderBy, pageInfo).ToList();
                    foreach (var dic in data)
                    {
                        FormatModel(allColumns2, allField, dic, showfields);
                    }
                    break;
            }
            string root = "/upload/_temp/";
            IOHelper.CreateDirectory(root);
            // The file name combines the remark, a timestamp to the second and the user's uid,
            // under /upload/_temp/. This relative path is what the caller receives in Data.
            string excelPath = root + tableRemark + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + user.Uid.ToString() + ".xlsx";
            ExcelHelper.DynamicListToExcel(data, headerList, fields, tableRemark, excelPath);
            TipsInfo tipsInfo = new TipsInfo();
            tipsInfo.State = 1;
            tipsInfo.Data = excelPath;
            WebLogHelper.Add(WebLogTypeEnum.导出, string.Format("导出{0}数据(导出数量:{1})", tableRemark, exportExcelDto.ShowNumbers), user.UserToken, "", "");
            return tipsInfo;

        }

        /// <summary>
        /// 格式化
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="readColumns">可读的栏目</param>
        void FormatModel(IEnumerable<dynamic> columnList, IEnumerable<dynamic> fieldList, IDictionary<string, dynamic> dic, IEnumerable<string> readColumns)
        {
            // ColumnId is replaced by the column's name. It becomes an empty string when the id is
            // 0 or less or matches no column.
            object columnId = "";
            if (dic.TryGetValue("ColumnId", out columnId))
            {
                int columnIdInt = ValsaLia.Utils.StringHelper.Format<int>(columnId, "");
                if (columnIdInt > 0)
                {
                    var column = columnList.FirstOrDefault(it => it.Id == columnIdInt);
                    if (column != null)
                    {
                        dic["ColumnId"] = column.Name;
                    }
                    else
                    {
                        dic["ColumnId"] = "";
                    }
                }
                else
                {
                    dic["ColumnId"] = "";
                }

            }
            // Every images or files field of the table that was also requested gets the
            // comma-joined paths of its attachments, ordered by xuhao ascending. This needs
            // dic["Id"], which Export always selects.
            var images = fieldList.Where(c => c.FieldType == "images" || c.FieldType == "files");
            if (images.Count() > 0)
            {
                int infoId = dic["Id"];
                foreach (var field in images)
                {
                    string fieldName = StringHelper.FirstCharUpper(field.Name);
                    // Requested names are matched case-insensitively against the field name with
                    // its first letter upper-cased, the same form used as the row key.
                    bool read = readColumns.Any(it => it.Equals(fieldName, StringComparison.OrdinalIgnoreCase));
                    if (read)
                    {
                        string path = string.Join(",", _attachmentDataBLL.GetDataList(fieldName, infoId, "*", "xuhao asc",null).Select(it => it.Path));
                        dic[fieldName] = path;
                    }
                }
            }

        }
        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="user">当前操作的用户</param>
        /// <returns></returns>
        public TipsInfo Import(string tableRemark, CurrentUser user, ImportExcelDto importExcelDto)
        {
            TipsInfo tipsInfo = new TipsInfo();
            tipsInfo.State = 1;
            string excelPath = importExcelDto.ExcelPath;
            // A missing file or an empty sheet returns State 0 with a message before anything is
            // written.
            if (!IOHelper.FileIsExists(excelPath))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "文件不存在!";
                return tipsInfo;
            }
            // Row keys are matched below against the header labels Export writes (用户名, 所属栏目, field
            // Remark) or against raw field names.
            List<Dictionary<string, object>> list = ExcelHelper.ExcelToList(excelPath, null,false);
            if (list == null || !list.Any())
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "excel文件无数据!";
                return tipsInfo;
            }

            AddBLL addBLL = new AddBLL();
            // One context is shared across all rows; only Data is swapped for each row before
            // calling AddBLL.
            var mvcControllerContext = new MvcControllerContext();
            mvcControllerContext.CurrentUser = user;
            mvcControllerContext.TipsInfo = tipsInfo;
            mvcControllerContext.Table = _InfoTable;
            mvcControllerContext.DbContext = _DbContext;
            mvcControllerContext.TableType = TableTypeEnum.Info;
            mvcControllerContext.IncludeCustomField = true;
            mvcControllerContext.IncludeAttachments = true;

            FieldBLL fBLL = new FieldBLL(_DbContext);
            IEnumerable<dynamic> allField = fBLL.GetFieldList(_InfoTable, "all", user, 0).ToList();

            ColumnBLL columnBLL = new ColumnBLL(_DbContext);
            IEnumerable<dynamic> allColumns = columnBLL.GetList();
            foreach (var dic in list)
            {
                NameValueCollection nv = new NameValueCollection();
                // The column starts from the DTO. A row's 所属栏目 value is used only when the DTO
                // ColumnId is 0 or less, matched exactly by name after trimming, and an unknown
                // name keeps the DTO value.
                int columnId = importExcelDto.ColumnId;
                nv["columnId"] = columnId.ToString();
                foreach (string key in dic.Keys)
                {
                    // The sheet's Id column is ignored; every row is inserted as new with id 0 set
                    // below.
                    if (key.Equals("id", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (key == "用户名")
                    {
                        string username = ValsaLia.Utils.StringHelper.Format<string>(dic[key], "");
                        if (!string.IsNullOrEmpty(username))
                        {
                            nv["username"] = username;
                        }
                        continue;
                    }
                    if (key == "所属栏目" && importExcelDto.ColumnId <= 0)
                    {
                        string columnName = ValsaLia.Utils.StringHelper.Format<string>(dic[key], "");
                        columnName = columnName.Trim();
                        if (!string.IsNullOrEmpty(columnName))
                        {
                            var column = allColumns.FirstOrDefault(it => it.Name == columnName);
                            if (column != null)
                            {
                                columnId = column.Id;
                                nv["columnId"] = columnId.ToString();
                            }
                        }
                        continue;
                    }

                    // A header matches a field when it equals either the Remark or the Name
                    // exactly, case-sensitive.
                    var field = allField.FirstOrDefault(it => it.Remark == key || it.Name == key);
                    if (field != null)
                    {

                        if (field.FieldType == "images" || field.FieldType == "files")
                        {
                            // Each comma-separated entry containing a dot becomes an attachment,
                            // with xuhao counting from 0. For example, "a.jpg, b.png" adds a.jpg
                            // with 0 and b.png with 1. These go straight to the attachment table,
                            // not into nv.
                            var paths = ValsaLia.Utils.StringHelper.Format<string>(dic[key], "").Split(',');
                            int xuhao = 0;
                            foreach (var path in paths)
                            {
                                if (!string.IsNullOrEmpty(path) && path.Contains('.'))
                                {
                                    string localPath = path.Trim();
                                    _attachmentDataBLL.Add(System.IO.Path.GetFileName(localPath), localPath, "", field.Name, 0, xuhao, user);
                                    xuhao++;
                                }
                            }
                        }
                        else
                        {
                            // Subtable fields are not imported; every other matched field is
                            // copied as text under the field's name.
                            if (field.FieldType != "subtable")
                            {
                                string content = Utils.StringHelper.Format<string>(dic[key], "");
                                nv[field.Name] = content;
                            }
                        }

                    }

                }
                // Fixed values for every new record: id 0, a fresh GUID, clicks 0 and the state
                // from the DTO.
                nv["id"] = "0";
                nv["guid"] = ValsaLia.Utils.StringHelper.NewGuid("N");
                nv["clicks"] = "0";
                nv["state"] = importExcelDto.State.ToString();
                mvcControllerContext.Data = nv;
                // tipsInfo is replaced by AddBLL's result. On State 0 the loop stops, and rows
                // already inserted are not removed by this method.
                tipsInfo = addBLL.Add(mvcControllerContext);
                if (tipsInfo.State == 0)
                {
                    break;
                }
                else
                {
                    // On success, Data holds the new record id. It is passed with the row's
                    // resolved column to InfoSubColumnSetBLL.Set.
                    int infoId = tipsInfo.Data;
                    InfoSubColumnSetBLL infoSubColumnSetBLL = new InfoSubColumnSetBLL(_InfoTable, _DbContext);
                    infoSubColumnSetBLL.Set(columnId, null, infoId);
                }


            }

            // The log entry is written only when the last insert succeeded, and the count is the
            // number of sheet rows read, not the number inserted.
            if (tipsInfo.State == 1)
            {
                WebLogHelper.Add(WebLogTypeEnum.导出, string.Format("导入{0}数据(导入数量:{1})", tableRemark, list.Count), user.UserToken, "", "");
            }
            return tipsInfo;
        }
        #endregion
    }
}
