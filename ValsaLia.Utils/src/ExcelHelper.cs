using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace ValsaLia.Utils
{
    /// <summary>
    /// Excel 导入导出（NPOI）
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        /// 第一个工作表转为行列表：首行为列名，其余每行为 列名→单元格文字
        /// </summary>
        public static List<Dictionary<string, object>> ExcelToList(string excelPath)
        {
            var list = new List<Dictionary<string, object>>();
            IWorkbook workbook;
            using (var stream = File.OpenRead(IOHelper.MapPath(excelPath)))
            {
                workbook = WorkbookFactory.Create(stream);
            }
            var sheet = workbook.GetSheetAt(0);
            var header = sheet.GetRow(sheet.FirstRowNum);
            if (header == null) return list;
            var formatter = new DataFormatter();
            var names = header.Cells.ToDictionary(c => c.ColumnIndex, c => formatter.FormatCellValue(c).Trim());
            for (var i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
            {
                var row = sheet.GetRow(i);
                if (row == null || row.Cells.All(c => string.IsNullOrWhiteSpace(formatter.FormatCellValue(c)))) continue;
                var data = new Dictionary<string, object>();
                foreach (var name in names.Where(c => c.Value.Length > 0))
                {
                    var cell = row.GetCell(name.Key);
                    data[name.Value] = cell == null ? "" : formatter.FormatCellValue(cell);
                }
                list.Add(data);
            }
            return list;
        }

        /// <summary>
        /// 动态对象列表写成 xlsx：首行为标签（标签不足时用字段名），其余每行按字段名取值
        /// </summary>
        public static void DynamicListToExcel(IEnumerable<dynamic> list, IEnumerable<string> labels, IEnumerable<string> fieldNames, string sheetName, string filePath)
        {
            var fields = fieldNames.ToList();
            var titles = labels.ToList();
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet(string.IsNullOrEmpty(sheetName) ? "Sheet1" : sheetName);
            var header = sheet.CreateRow(0);
            for (var i = 0; i < fields.Count; i++)
            {
                header.CreateCell(i).SetCellValue(i < titles.Count ? titles[i] : fields[i]);
            }
            var rowIndex = 1;
            foreach (IDictionary<string, object> item in list)
            {
                var row = sheet.CreateRow(rowIndex++);
                for (var i = 0; i < fields.Count; i++)
                {
                    object value;
                    item.TryGetValue(fields[i], out value);
                    row.CreateCell(i).SetCellValue(StringHelper.Format<string>(value));
                }
            }
            var path = IOHelper.MapPath(filePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
            {
                workbook.Write(stream);
            }
        }
    }
}
