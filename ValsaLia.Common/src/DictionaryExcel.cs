/*
 * Two plain property bags carry the settings for an Excel import and an Excel export, with no
 * logic of their own.
 */
namespace ValsaLia.Common
{
    /// <summary>
    /// Excel导入
    /// </summary>
    public class ImportExcelDto
    {
        public int ColumnId { get; set; }

        public string ExcelPath { get; set; }

        public int State { get; set; }

        /// <summary>
        /// Nullable, so an import can leave ordering unset, while the export side takes ordering as
        /// a string.
        /// </summary>
        public int? OrderBy { get; set; }
    }

    /// <summary>
    /// Excel导出
    /// </summary>
    public class ExportExcelDto
    {
        public int SourceType { get; set; }
        public int ColumnId { get; set; }

        public int State { get; set; }

        public string OrderBy { get; set; }

        public int ShowNumbers { get; set; }

        public int Page { get; set; }

        /// <summary>
        /// Both arrays start null, since nothing initializes them.
        /// </summary>
        public string[] ShowFields { get; set; }
        public int[] Ids { get; set; }
    }
}
