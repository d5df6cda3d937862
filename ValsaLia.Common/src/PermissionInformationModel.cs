/*
 * Maps rows of pa_permission_information, each tying an info table id to a department, member
 * group or user id, together with per-action settings, a maximum count, default states and a
 * column id string.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ValsaLia.Common
{
    /// <summary>
    /// 信息资料权限
    /// </summary>
    [Table("pa_permission_information")]
    public class PermissionInformationModel
    {
        public int Id { get; set; }
        /// <summary>
        /// Open and the Can, Only and Enabled fields are bytes, not bools, so they keep whatever
        /// numeric value the row stores.
        /// </summary>
        public byte Open { get; set; }
        public int DepartmentId { get; set; }
        public int MemberGroupId { get; set; }
        public int Uid { get; set; }
        public int InfoTableId { get; set; }
        public byte CanAdd { get; set; }
        public byte CanEdit { get; set; }
        public byte CanDelete { get; set; }
        public byte CanDraft { get; set; }
        /// <summary>
        /// 最多允许投稿数
        /// </summary>
        public int MaxNum { get; set; }
        public int AddDefaultState { get; set; }
        public int EditDefaultState { get; set; }
        /// <summary>
        /// ColumnIds holds its column ids as one string rather than a collection.
        /// </summary>
        public string ColumnIds { get; set; }
        public byte CanSetState { get; set; }
        public byte CanPushData { get; set; }
        public byte CanMultipleSet { get; set; }
        public byte CanAdminRecycleBin { get; set; }
        public byte OnlyAdminMyself { get; set; }
        public byte CanSetSubmitState { get; set; }
        public byte ExportExcelEnabled { get; set; }
        public byte ImportExcelEnabled { get; set; }
    }
}
