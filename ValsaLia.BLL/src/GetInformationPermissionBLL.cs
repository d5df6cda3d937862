/*
 * Looks up per-info-table permission records for the current user in a static in-memory list
 * loaded from the database. The static constructor fills the list once, and UpdateCache can
 * replace it later. Each instance holds a permission type and a user. GetPermission picks one
 * record by precedence, while GetPermissionList returns every matching record.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using System.Linq;
namespace ValsaLia.BLL
{
    public class GetInformationPermissionBLL
    {
        /// <summary>
        /// Together with _PermissionType, set once in the constructor; these choose which records
        /// the lookups match.
        /// </summary>
        private CurrentUser _CurrentUser;
        private InformationPermissionType _PermissionType;
        public GetInformationPermissionBLL(InformationPermissionType permissionType, CurrentUser currentUser)
        {
            _PermissionType = permissionType;
            _CurrentUser = currentUser;
        }
        /// <summary>
        /// Runs before the first use of the class, so the cached list is loaded before any lookup
        /// reads it.
        /// </summary>
        static GetInformationPermissionBLL()
        {
            UpdateCache();
        }
        /// <summary>
        /// Shared by all instances; UpdateCache swaps the whole reference rather than editing it.
        /// </summary>
        private static IEnumerable<PermissionInformationModel> InformationPermissionList;
        public static IEnumerable<PermissionInformationModel> GetInformationPermissionList()
        {
            return InformationPermissionList;
        }
        public static void UpdateCache()
        {
            using (DataBaseContext context = DbHelper.DbContext())
            {
                InformationPermissionList = context.DbSet<PermissionInformationModel>().Query();
            }
        }
        /// <summary>
        /// FirstOrDefault gives the first match in list order, or null when none matches.
        /// </summary>
        public static PermissionInformationModel GetDepartmentInfoPermission(int departmentId, int infoTableId)
        {
            return InformationPermissionList.Where(c => c.DepartmentId == departmentId && c.InfoTableId == infoTableId).FirstOrDefault();
        }
        public static PermissionInformationModel GetMemberGroupInfoPermission(int memberGroupId, int infoTableId)
        {
            return InformationPermissionList.Where(c => c.MemberGroupId == memberGroupId && c.InfoTableId == infoTableId).FirstOrDefault();
        }
        public PermissionInformationModel GetPermission(int infoTableId, DataBaseContext dbContext)
        {
            PermissionInformationModel item = null;
            // The DepartmentId > 0 test keeps a user with department 0 from matching records whose
            // DepartmentId is 0.
            PermissionInformationModel departmentModel = InformationPermissionList.Where(
                    c => c.DepartmentId == _CurrentUser.DepartmentId && c.DepartmentId > 0 && c.InfoTableId == infoTableId).FirstOrDefault();
            switch (_PermissionType)
            {
                // User mode prefers the user's own record and falls back to the department record.
                case InformationPermissionType.User:
                    item = InformationPermissionList
                                .Where(c => c.Uid == _CurrentUser.Uid && c.InfoTableId == infoTableId).FirstOrDefault();
                    if (item == null)
                    {
                        item = departmentModel;
                    }
                    break;
                // Department mode returns the department record at once; otherwise it tries the
                // member-group record.
                case InformationPermissionType.Department:
                    if (departmentModel != null)
                    {
                        return departmentModel;
                    }
                    item = InformationPermissionList.Where(c => c.MemberGroupId == _CurrentUser.MemberGroupId && c.InfoTableId == infoTableId).FirstOrDefault();
                    break;
            }
            // With no match, or a type outside both cases, a blank model carrying only InfoTableId
            // is returned, so this method never returns null.
            if (item == null)
            {
                item = new PermissionInformationModel()
                {
                    InfoTableId = infoTableId
                };
            }
            return item;
        }
        public IEnumerable<PermissionInformationModel> GetPermissionList(DataBaseContext dbContext)
        {
            IEnumerable<PermissionInformationModel> list = null;
            // The list stays null when the type matches neither case.
            switch (_PermissionType)
            {
                case InformationPermissionType.User:
                    // For Uid 5 and department 3, this returns records with Uid 5 or DepartmentId
                    // 3. With department 0, only the Uid matches. Where is lazy, so the filter
                    // runs when the result is enumerated.
                    list = InformationPermissionList.Where(c => c.Uid == _CurrentUser.Uid
                                    || (c.DepartmentId == _CurrentUser.DepartmentId && _CurrentUser.DepartmentId > 0));
                    break;
                case InformationPermissionType.Department:
                    list = InformationPermissionList.Where(c => c.MemberGroupId == _CurrentUser.MemberGroupId
                                    || (c.DepartmentId == _CurrentUser.DepartmentId && _CurrentUser.DepartmentId > 0));
                    break;
            }
            return list;
        }
    }
}
