/*
 * Maps rows of the pa_info_subcolumn_set table through the data-annotation Table attribute,
 * pairing a source info table, detail and sub column with a target info table and detail.
 */
using ValsaLia.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValsaLia.Common
{
    /// <summary>
    /// 信息辅表设置
    /// </summary>
    [Table("pa_info_subcolumn_set")]
    public class InfoSubColumnSetModel
    {
        public int Id { get; set; }
        public string InfoTable { get; set; }
        public int InfoTableId { get; set; }
        public int DetailId { get; set; }
        public int SubColumnId { get; set; }
        public string TargetInfoTable { get; set; }
        public int TargetInfoTableId { get; set; }
        public int TargetDetailId { get; set; }
    }
}
