/*
 * Imports the rows of an Excel file as new records of the info table. Each row's cells are mapped
 * by header onto a form: view-count, user-name and column-name headers get special handling, image
 * and file cells become attachment records, and other cells that match a field are copied as form
 * values. Each form goes to AddBLL.Add through one shared controller context. After each
 * successful insert the record is linked to its column, and the loop stops at the first failed
 * insert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.BLL
{
    public partial class InfoDataExcelOperateBLL
    {
        /// <summary>
        /// excel数据导入
        /// </summary>
        /// <param name="tableRemark"></param>
        /// <param name="user"></param>
        /// <param name="importExcelDto"></param>
        /// <returns></returns>
        TipsInfo ExcelImport(string tableRemark, CurrentUser user, ImportExcelDto importExcelDto)
        {
            // State starts at 1 because it is returned as-is only for empty data; otherwise it is
            // replaced by each row's Add result.
            TipsInfo tipsInfo = new TipsInfo() { State = 1 };
            var data = ExcelHelper.ExcelToList(importExcelDto.ExcelPath);
            if (data == null || !data.Any())
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = $"excel文件无数据!";
                return tipsInfo;
            }
            // With OrderBy 1 the rows are reversed, so the last sheet row is inserted first.
            if (importExcelDto.OrderBy == 1)
            {
                data.Reverse();
            }
            AddBLL addBLL = new AddBLL();
            // One context serves every row; only Data changes per row.
            MvcControllerContext mvcControllerContext = new MvcControllerContext();
            mvcControllerContext.CurrentUser = user;
            mvcControllerContext.TipsInfo = tipsInfo;
            mvcControllerContext.Table = _InfoTable;
            mvcControllerContext.DbContext = _DbContext;
            mvcControllerContext.TableType = TableTypeEnum.部件;
            mvcControllerContext.IncludeCustomField = true;
            mvcControllerContext.IncludeAttachments = true;

            FieldBLL fieldBLL = new FieldBLL(_DbContext);
            // Fields are loaded once and materialised with ToList, so the per-cell lookups below
            // run in memory.
            IEnumerable<dynamic> fields = fieldBLL.GetFieldList(_InfoTable, "all", user).ToList();
            ColumnBLL columnBLL = new ColumnBLL(_DbContext);
            IEnumerable<dynamic> columns = columnBLL.GetList();
            foreach (var row in data)
            {
                var form = new System.Collections.Specialized.NameValueCollection();
                // columnId is reset to the DTO value for each row, so a column chosen by an
                // earlier row does not carry over.
                int columnId = importExcelDto.ColumnId;
                int clicks = 0;
                form["columnId"] = columnId.ToString();
                foreach (var key in row.Keys)
                {
                    if (key.Equals("id", StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (key == "浏览量" || key == "点击量" || key == "clicks")
                    {
                        // Any of the three headers sets clicks; if a row has several, the last one
                        // read wins.
                        clicks = StringHelper.Format<int>(row[key], "");
                    }
                    else if (key == "用户名")
                    {
                        string val = StringHelper.Format<string>(row[key], "");
                        if (!string.IsNullOrEmpty(val))
                        {
                            form["username"] = val;
                        }
                    }
                    else if (key == "所属栏目" && importExcelDto.ColumnId <= 0)
                    {
                        string columnName = StringHelper.Format<string>(row[key], "");
                        columnName = columnName.Trim();
                        if (!string.IsNullOrEmpty(columnName))
                        {
                            var column = columns.FirstOrDefault(it => it.Name == columnName);
                            if (column != null)
                            {
                                columnId = column.Id;
                                form["columnId"] = columnId.ToString();
                            }
                        }
                    }
                    else
                    {
                        // A header matches a field by remark or name, and the first match wins;
                        // headers matching nothing are ignored.
                        var field = fields.FirstOrDefault(it => it.Remark == key || it.Name == key);
                        if (field != null)
                        {
                            if (field.FieldType == "images" || field.FieldType == "files")
                            {
                                string val = StringHelper.Format<string>(row[key], "");
                                if (!string.IsNullOrEmpty(val))
                                {
                                    // For example, "a.jpg, ,b.png" splits into three items; the
                                    // blank one has no dot and is skipped, so a.jpg gets index 0
                                    // and b.png index 1.
                                    var vals = val.Split(',');
                                    int i = 0;
                                    foreach (var item in vals)
                                    {
                                        if (!string.IsNullOrEmpty(item) && item.Contains("."))
                                        {
                                            var path = item.Trim();
                                            // This is called while the row is still being read,
                                            // before Add runs for it.
                                            _attachmentDataBLL.Add(Path.GetFileName(path), path, "", field.Name, 0, i, user);
                                            i++;
                                        }
                                    }
                                }
                            }
                            else if (field.FieldType != "subtable")
                            {
                                // The value is stored under the field's name, not the sheet
                                // header; subtable fields are skipped.
                                form[field.Name] = StringHelper.Format<string>(row[key], "");
                            }
                        }
                    }
                }

                // These values are set after the cells are read, so they overwrite any cells of
                // the same name. Every row is saved as a new record with the clicks read from its cells.
                form["id"] = "0";
                form["guid"] = StringHelper.NewGuid("N");
                form["clicks"] = clicks.ToString();
                form["state"] = importExcelDto.State.ToString();

                mvcControllerContext.Data = form;
                // Only the local variable is replaced; the context keeps the TipsInfo object set
                // above.
                tipsInfo = addBLL.Add(mvcControllerContext);
                if (tipsInfo.State == 0)
                {
                    // Rows inserted before the failure stay saved, and the failing result is
                    // returned.
                    break;
                }
                else
                {
                    // On success Data carries the new record's id, which is used to link it to
                    // columnId.
                    int id = tipsInfo.Data;
                    new InfoSubColumnSetBLL(_InfoTable, _DbContext).Set(columnId, null, id, true, true);
                }
            }
            return tipsInfo;
        }
    }
}
