/*
 * Prepares an exported record dictionary and routes import requests. FormatModel swaps the
 * "ColumnId" id for the matching column's Name and fills each requested images/files field with
 * its attachment paths. DataImport resolves the import file to a physical path, writes that path
 * back into the dto, and passes the dto to CsvImport or ExcelImport.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using ValsaLia.Utils;
using System.Web;
using CsvHelper;
using CsvHelper.Configuration;

namespace ValsaLia.BLL {
    public partial class InfoDataExcelOperateBLL {

        /// <summary>
        /// 格式化数据值
        /// </summary>
        private void FormatModel(IEnumerable<dynamic> columnList, IEnumerable<dynamic> fieldList, IDictionary<string, dynamic> dic, IEnumerable<string> readColumns) {
            object columnIdObj;
            IEnumerable<dynamic> fieldListT;

            // Ids that are not positive or that match no column become an empty string, so the raw
            // id never stays in the output.
            if (dic.TryGetValue("ColumnId", out columnIdObj)) {
                int columnIdInt = ValsaLia.Utils.StringHelper.Format<int>(columnIdObj, "");
                if (columnIdInt > 0) {
                    var firstItem = columnList.FirstOrDefault(it => it.Id == columnIdInt);
                    if (firstItem != null) {
                        dic["ColumnId"] = firstItem.Name;

                    } else {
                        dic["ColumnId"] = "";
                    }
                } else {
                    dic["ColumnId"] = "";
                }
            }

            fieldListT = fieldList.Where(c => c.FieldType == "images" || c.FieldType == "files");

            if (fieldListT.Count() > 0) {
                // The dictionary needs an "Id" entry that converts to int. That id keys the
                // attachment lookup.
                int iid = dic["Id"];

                foreach (var item in fieldListT) {
                    string field = StringHelper.FirstCharUpper(item.Name);

                    //文件字段
                    if (readColumns.Any(it => it.Equals(field, StringComparison.OrdinalIgnoreCase))) {
                        // Paths come in ascending "xuhao" order and are joined with commas. A
                        // field with no attachments gets an empty string.
                        string link = string.Join(",", _attachmentDataBLL.GetDataList(field, iid, "*", "xuhao asc", null).Select(it => it.Path));
                        dic[field] = link;
                    }
                }
            }
        }


        public TipsInfo DataImport(string tableRemark, CurrentUser user, Common.ImportExcelDto importExcelDto) {

            TipsInfo tips = new TipsInfo();
            // State 1 is the default result. It becomes 0 with a message only when the file is
            // missing.
            tips.State = 1;

            string path = IOHelper.MapPath(importExcelDto.ExcelPath);
            if (!IOHelper.FileIsExists(path)) {
                tips.State = 0;
                tips.Msg = "数据文件不存在!";
                return tips;
            }
            // Both import routines then read the mapped physical path, not the request's relative
            // one.
            importExcelDto.ExcelPath = path;

            // The extension check ignores case, and any file that is not .csv goes to ExcelImport.
            if (path.EndsWith(".csv", StringComparison.OrdinalIgnoreCase)) {
                return CsvImport(tableRemark, user, importExcelDto);

            } else {

                return ExcelImport(tableRemark, user, importExcelDto);
            }
        }

    }
}
