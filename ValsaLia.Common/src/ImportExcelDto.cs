/*
 * A plain data object with three settable properties and no logic.
 */
namespace ValsaLia.Common
{
    public class ImportExcelDto
    {
        public int ColumnId { get; set; }
        public string ExcelPath { get; set; }
        public int State { get; set; }
    }
}
