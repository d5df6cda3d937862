/*
 * Imports a CSV file into the current info table, one new record per data row. The first CSV
 * record is taken as the header row, and each later record becomes a dictionary keyed by those
 * headers. Rows can be reversed, then each is turned into form-style values. Header names are
 * matched to reserved names (clicks, custom link, user name, owning column) or to the table's
 * fields by field name or remark. Each row is saved through AddBLL with one shared controller
 * context, then linked to its column and custom URL. The loop stops at the first failed save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Collections.Specialized;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.IO;
using CsvHelper.Configuration;
using System.Globalization;
using CsvHelper;

namespace ValsaLia.BLL
{
    /// <summary>
    ///     内容模型数据，excel处理
    /// </summary>
    public partial class InfoDataExcelOperateBLL
    {
        /// <summary>
        /// 导入Csv
        /// </summary>
        private TipsInfo CsvImport(string tableRemark, CurrentUser user, ImportExcelDto importExcelDto)
        {
            var tipsInfo = new TipsInfo();
            tipsInfo.State = 1;

            string excelName = importExcelDto.ExcelPath;


            List<Dictionary<string, string>> Rows = new List<Dictionary<string, string>>();

            System.Globalization.CultureInfo cultureInfo = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.CurrentCulture.Clone();
            cultureInfo.DateTimeFormat.ShortDatePattern = @"yyyy-MM-dd";
            cultureInfo.DateTimeFormat.LongTimePattern = @"HH:mm:ss";

            // Headers are not handled by CsvHelper; the first record is read by hand below. The
            // null callbacks stop short rows, missing fields and bad quoting from throwing, so a
            // row with too few cells reads its missing cells as null.
            CsvHelper.Configuration.CsvConfiguration config = new CsvHelper.Configuration.CsvConfiguration( CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = false,
                AllowComments = false,
                HeaderValidated = null,
                MissingFieldFound = null,
                BadDataFound = null
            };

            var result = IOHelper.ReadFile(excelName, "UTF-8");

            // StreamReader skips a UTF-8 byte order mark, so the first header name does not carry
            // it and can still match a field name.
            using (StreamReader streamReader = new StreamReader(excelName,new UTF8Encoding(true)))
            {
                using (CsvReader csvReader = new CsvReader(streamReader, config))
                {
                    var rowIndex = 0;
                    List<string> Headers = null;
                    //读取第一行
                    if (csvReader.Read())
                    {
                        //第一行是表头
                        var rowIndex_ = csvReader.Context.Row;
                        var rawRow = csvReader.Context.RawRecord;
                        var row = csvReader.Context.Record;
                        if (rowIndex == 0)
                        {
                            // If the file has no records at all, Headers stays null, the loop
                            // below is skipped and the "no data" result is returned.
                            Headers = csvReader.Context.Record.ToList();
                        }
                        rowIndex++;
                    }

                    while (Headers != null && csvReader.Read())
                    {
                        Dictionary<string, string> keyValues = new Dictionary<string, string>();
                        for (int i = 0; i < Headers.Count; i++)
                        {
                            var col = csvReader.GetField(i);//每一列的值
                            // Each header becomes a dictionary key, so with two columns of the
                            // same header the later column's value wins. A null from a short row
                            // is stored as an empty string.
                            keyValues[Headers[i]] = col ?? string.Empty;
                        }

                        Rows.Add(keyValues);
                    }
                }

            }

            if (Rows == null || !Rows.Any())
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "csv文件无数据!";
                return tipsInfo;

            }

            // With OrderBy set to 1 the last CSV row is saved first.
            if (importExcelDto.OrderBy == 1)
            {
                Rows.Reverse();
            }

            AddBLL addDataBll = new AddBLL();

            // This one context is reused for every row; only Data is replaced per row, so the
            // table, user and flags set here apply to all inserts.
            MvcControllerContext mvcControllerContext = new MvcControllerContext(null);
            mvcControllerContext.CurrentUser = user;
            mvcControllerContext.TipsInfo = tipsInfo;
            mvcControllerContext.Table = _InfoTable;
            mvcControllerContext.DbContext = _DbContext;
            mvcControllerContext.TableType = TableTypeEnum.InfoData;
            mvcControllerContext.IncludeCustomField = true;
            mvcControllerContext.IncludeAttachments = true;


            FieldBLL fieldBLL = new FieldBLL(_DbContext);
            var fieldList = fieldBLL.GetFieldList(_InfoTable, "all", user).ToList();

            ColumnBLL columnBLL = new ColumnBLL(this._DbContext);
            var columnList = columnBLL.GetList();

            foreach (var row in Rows)
            {

                Dictionary<string, object> UrlValues = new Dictionary<string, object>();

                NameValueCollection nameValueCollection = new NameValueCollection();
                // This starts as the column chosen in the import dialog. A "所属栏目" cell can
                // override it only when no column was chosen (ColumnId <= 0).
                int columnId = importExcelDto.ColumnId;
                nameValueCollection["columnId"] = columnId.ToString();

                int clicks = 0;

                foreach (var key in row.Keys)
                {
                    // Any id column is ignored; every row is inserted as a new record with id
                    // forced to 0 below.
                    if (key.Equals("id", StringComparison.OrdinalIgnoreCase))
                    {
                    }
                    else if (key == "浏览量"
                        || key == "点击量"
                        || key.Equals("clicks", StringComparison.OrdinalIgnoreCase)
                        )
                    {
                        //浏览量 或 点击量
                        clicks = StringHelper.Format<int>(row[key]);
                        continue;
                    }
                    else if (key == "自定义链接"
                       || key.Equals("_url", StringComparison.OrdinalIgnoreCase)
                       || key.Equals("ZdyUrl", StringComparison.OrdinalIgnoreCase)
                       )
                    {
                        // Removing the key first lets several link headers appear in one file
                        // without Add throwing; the last one read wins.
                        UrlValues.Remove("ZdyUrl");
                        UrlValues.Add("ZdyUrl", row[key]);
                        continue;

                    }
                    else if (key == "用户名")
                    {
                        var username = StringHelper.Format<string>(row[key]);
                        if (!string.IsNullOrEmpty(username))
                        {
                            nameValueCollection["username"] = username;
                        }
                        continue;
                    }
                    else if (key == "所属栏目" && importExcelDto.ColumnId <= 0)
                    {
                        //所属栏目
                        var columnName = StringHelper.Format<string>(row[key]);
                        columnName = columnName.Trim();

                        if (!string.IsNullOrEmpty(columnName))
                        {

                            // Column names must match exactly after trimming. An unknown name
                            // keeps the default columnId, which may be 0 or less.
                            var column = columnList.FirstOrDefault(it => it.Name == columnName);
                            if (column != null)
                            {
                                columnId = column.Id;
                                nameValueCollection["columnId"] = columnId.ToString();
                            }

                        }
                        continue;

                    }
                    else
                    {

                        // A header can be either the field's internal name or its remark. Either
                        // way the value is stored under field.Name. Headers that match no field
                        // are dropped.
                        var field = fieldList.FirstOrDefault(it => it.Remark == key || it.Name == key);
                        if (field != null)
                        {
                            var fieldFormat = field.Name == key ? key : field.Name;

                            if (field.FieldType == "images"
                                ||
                                field.FieldType == "files"
                                )
                            {
                                // The cell is split on commas. Only non-empty pieces that contain
                                // a dot become attachments, numbered in order. For example
                                // "a.jpg,,b.png" gives a.jpg with index 0 and b.png with index 1.
                                // The value is not put into the form data.
                                var imageUrl = StringHelper.Format<string>(row[key]).Split(',');
                                int xuhao = 0;
                                foreach (var urlItem in imageUrl)
                                {
                                    if (!string.IsNullOrEmpty(urlItem))
                                    {
                                        if (urlItem.Contains("."))
                                        {
                                            var imageUrl0 = urlItem.Trim();
                                            this._attachmentDataBLL.Add(Path.GetFileName(imageUrl0), imageUrl0, "", fieldFormat, 0, xuhao, user);
                                            xuhao++;
                                        }
                                    }

                                }
                                continue;

                            }
                            else if (field.FieldType != "subtable")
                            {
                                // Subtable fields are skipped; every other field type is passed as
                                // its raw string and left to AddBLL to convert.
                                nameValueCollection[fieldFormat] = StringHelper.Format<string>(row[key]);
                            }

                        }


                    }
                }


                // These are set after the header loop, so they replace any same-named values taken
                // from CSV columns.
                nameValueCollection["id"] = "0";
                nameValueCollection["guid"] = ValsaLia.Utils.StringHelper.NewGuid("N");
                nameValueCollection["clicks"] = clicks.ToString();
                nameValueCollection["state"] = importExcelDto.State.ToString();


                mvcControllerContext.Data = nameValueCollection;

                // If a save fails, the loop stops and the failing result is returned. Rows saved
                // before it stay in the table.
                tipsInfo = addDataBll.Add(mvcControllerContext);
                if (tipsInfo.State == 0)
                {
                    break;
                }

                // On success, Data holds the new record's id, which is used to link the column and
                // custom URL.
                int infoDataId = tipsInfo.Data;

                InfoSubColumnSetBLL infoSubColumnSetBLL = new InfoSubColumnSetBLL(this._InfoTable, this._DbContext);
                // Uses columnId, which may have been changed by this row's "所属栏目" cell.
                infoSubColumnSetBLL.Set(columnId, null, infoDataId);

                if (UrlValues.Any())
                {
                    InfoDataUrlBLL InfoDataUrlBLL = new InfoDataUrlBLL(this._InfoTable, this._DbContext);
                    InfoDataUrlBLL.Set(UrlValues, infoDataId);
                }

            }

            // After a full run this is the result of the last row's save, not a summary of all
            // rows.
            return tipsInfo;


        }



    }
}
