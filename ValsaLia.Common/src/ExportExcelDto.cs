/*
 * Holds the settings of one Excel export request as plain settable properties, with no logic or
 * defaults.
 */
namespace ValsaLia.Common
{
    public class ExportExcelDto
    {
        public int SourceType { get; set; }
        public int ColumnId { get; set; }
        public int State { get; set; }
        public string OrderBy { get; set; }
        public int ShowNumbers { get; set; }
        public int Page { get; set; }
        /// <summary>
        /// Both arrays stay null unless a caller assigns them.
        /// </summary>
        public string[] ShowFields { get; set; }
        public int[] Ids { get; set; }
    }
}
