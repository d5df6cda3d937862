using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
namespace ValsaLia.BLL
{
    /// <summary>
    /// Stores per-information-table permission rows for one kind of target (member group,
    /// department or administrator user), chosen at construction, and builds the data for the
    /// screen that edits them.
    /// </summary>
    public class PermissionInformationSetBLL
    {
        

        /// <summary>
        /// Decides which target column (memberGroupId, departmentId or uid) every validation, query
        /// and delete in this class filters on.
        /// </summary>
        private InformationPermissionType _PermissionType;

        /// <summary>
        /// Shared by Save, Delete and GetInformationPermission; GetInformationPermission disposes
        /// it through its using block, so the instance should not be used for further database work
        /// after that call.
        /// </summary>
        private ValsaLia.Utils.ORM.DataBaseContext _DbContext;

        public PermissionInformationSetBLL(InformationPermissionType permissionType,DataBaseContext dbContext)
        {
            this._PermissionType = permissionType;
            this._DbContext =dbContext;
            
        }



        /// <summary>
        /// Expands the selected column ids with their ancestors, validates the target id and info
        /// table, then removes the row (Open == 0), inserts a new one, or updates by Id. Validation
        /// failures return State 0 with a message; otherwise the TipsInfo comes back as
        /// constructed.
        /// </summary>
        public TipsInfo Save(PermissionInformationModel permissionInformationModel)
        {
            TipsInfo state = new TipsInfo();
            // A null list is treated as empty so the Split below cannot throw; an empty string
            // yields one empty entry, which the IsInt check skips.
            if (permissionInformationModel.ColumnIds == null)
                permissionInformationModel.ColumnIds = "";
            string[] columnIds = permissionInformationModel.ColumnIds.Split(',');
            string col = "";
            // Each numeric id is followed by its cached parent ids from "pa_column", so granting a
            // child column also records its ancestors. Non-numeric entries are dropped. For input
            // "5,abc" only 5 and the parents of 5 end up in col.
            foreach (string id in columnIds)
            {
                if (StringHelper.IsInt(id))
                {
                    col += id + "," + CommonDataHelper.GetCacheParentIds("pa_column", int.Parse(id)) + ",";
                }
            }
            // The trailing comma and any repeated ids from shared ancestors go through
            // StringHelper.Unique<int> before the string is written back onto the model.
            permissionInformationModel.ColumnIds = StringHelper.Unique<int>(col, "", true);

            // Only the id belonging to the configured target type is checked, and only the value 0
            // is rejected; negative ids and target types outside these three cases pass.
            switch (_PermissionType)
            {
                case InformationPermissionType.MemberGroup:
                    if (permissionInformationModel.MemberGroupId == 0)
                    {
                        state.State = 0;
                        state.Msg = "memberGroupId参数错误";
                        
                    }
                    break;
                case InformationPermissionType.DepartMent:
                    if (permissionInformationModel.DepartmentId == 0)
                    {
                        state.State = 0;
                        state.Msg = "departmentId参数错误";
                        
                    }
                    break;
                case InformationPermissionType.AdministratorUser:
                    if (permissionInformationModel.Uid == 0)
                    {
                        state.State = 0;
                        state.Msg = "Uid参数错误";
                        
                    }
                    break;
                default:
                    break;
            }
            if (state.State == 0)
            {
                return state;
            }

            // The info table must exist whether the row is being saved or removed.
            InfoTableBLL infoTableBLL = new InfoTableBLL(_DbContext);
            if (!infoTableBLL.IsExists(permissionInformationModel.InfoTableId))
            {
                state.State = 0;
                state.Msg = "InfoTableId参数错误!";
                return state;
            }

            // Open == 0 means access is switched off for this target and table, so matching rows
            // are deleted and nothing is inserted.
            if (permissionInformationModel.Open == 0)
            {
                this.Delete(permissionInformationModel);
               
            }
            else
            {
                // A new row first clears any existing rows for the same target and table, so each
                // pair keeps at most one row after an insert. Rows with a positive Id are updated
                // by key without that cleanup.
                if (permissionInformationModel.Id <= 0)
                {
                    this.Delete(permissionInformationModel);
                    _DbContext.DbSet<PermissionInformationModel>().Insert(permissionInformationModel);
                   
                }
                else
                {
                    _DbContext.DbSet <PermissionInformationModel>().Update(permissionInformationModel);
                   
                }
            }
            return state;
        }

        /// <summary>
        /// Builds the editor data: visible sites, the chosen site and its info tables, the columns
        /// of the chosen table, and the target's permission row (or a blank one). siteId 0 falls
        /// back to the first visible site, infoTableId 0 falls back to the site's first table, and
        /// the result is null when no site can be found.
        /// </summary>
        public object GetInformationPermission(int siteId, int targetId, int infoTableId)
        {
            SiteBLL siteBLL = new SiteBLL(_DbContext);
            IEnumerable<dynamic> sites= siteBLL.GetList();

            if (this._PermissionType == InformationPermissionType.AdministratorUser)
            {
                //得到管理员对象
                AdministratorBLL administratorBLL = new AdministratorBLL(_DbContext);
                dynamic model = administratorBLL.GetDataByUid(targetId);

                // The administrator's AdminSiteIds limits which sites are listed; null means no
                // sites, which leads to the null return below.
                string AdminSiteIds = model.AdminSiteIds;
                if (AdminSiteIds == null)
                { sites = new List<dynamic>(); }
                else
                {
                    string[] arrayAdminSiteIds = AdminSiteIds.Split(',');
                    // Matches on the string form of each site Id against the raw comma-split
                    // entries. For example, "1,3" keeps sites 1 and 3, but " 3" with a space would
                    // match nothing. The filter is deferred until sites is enumerated.
                    sites = sites.Where(siteItem => arrayAdminSiteIds.Contains((string)siteItem.Id.ToString()));
                }
            }

            if (siteId == 0)
            {
                // With no visible sites, the null Id is passed to StringHelper.Format<int>, and
                // the next check treats 0 as "no site".
                siteId = StringHelper.Format<int>(sites.FirstOrDefault()?.Id);
            }

            if (siteId == 0)
            {
                return null;
            }

            // Ordered by Xuhao, so the fallback table below is the one with the lowest Xuhao for
            // the site.
            List<dynamic> infoTables = new InfoTableBLL(_DbContext).GetList().Where(c => c.SiteId == siteId).OrderBy(c => c.Xuhao).ToList();

            if (infoTableId == 0)
            {
                dynamic infoTable = infoTables.FirstOrDefault();
                if (infoTable != null)
                {
                    // If the site has no tables, infoTableId stays 0, and the queries below run
                    // with 0.
                    infoTableId = StringHelper.Format<int>(infoTable.Id);
                }
            }

            // The target id is checked only after site resolution, so a caller with no visible
            // site gets null instead of this exception.
            if (targetId == 0)
            {
                throw new Exception("无效的对象id参数！");
            }

            IEnumerable<PermissionInformationModel> permissions = null;

            ColumnBLL columnBLL = new ColumnBLL(_DbContext);
            IEnumerable<TreeOptionsItem> columns = columnBLL.GetInfoColumnOptions(infoTableId, null, FromEnum.All);

            // Disposing here ends the instance's shared context as well, not a copy.
            using (DataBaseContext context = this._DbContext)
            {
                PermissionInformationModel permissionInformationModel = null;


                // The parameters are registered on the context before QueryFirst, whose filter
                // strings refer to @targetId and @infoTableId.
                context.AddDbParamter("targetId", targetId);
                context.AddDbParamter("infoTableId", infoTableId);
                switch (_PermissionType)
                {
                    case InformationPermissionType.MemberGroup:
                        permissionInformationModel = context.DbSet<PermissionInformationModel>().QueryFirst("memberGroupId=@targetId and [infoTableId]=@infoTableId");
                        // These rows come from GetInformationPermissionBLL and cover every table
                        // for this target; they feed infoTablePermissions, which lists the tables
                        // the target already has a row for.
                        permissions = GetInformationPermissionBLL.GetInformationPermissionList().Where(c => c.MemberGroupId == targetId);
                        break;
                    case InformationPermissionType.DepartMent:
                        permissionInformationModel = context.DbSet<PermissionInformationModel>().QueryFirst("departmentId=@targetId and [infoTableId]=@infoTableId");
                        permissions = GetInformationPermissionBLL.GetInformationPermissionList().Where(c => c.DepartmentId == targetId);
                        break;
                    case InformationPermissionType.AdministratorUser:
                        permissionInformationModel = context.DbSet<PermissionInformationModel>().QueryFirst("uid=@targetId and [infoTableId]=@infoTableId");
                        permissions = GetInformationPermissionBLL.GetInformationPermissionList().Where(c => c.Uid == targetId);
                        break;
                }

                if (permissionInformationModel == null)
                {
                    // The placeholder keeps its default Id, so a later Save treats it as new and
                    // takes the delete-then-insert path.
                    permissionInformationModel = new PermissionInformationModel();
                    permissionInformationModel.ColumnIds = "";
                    permissionInformationModel.InfoTableId = infoTableId;

                    switch (_PermissionType)
                    {
                        case InformationPermissionType.MemberGroup:
                            permissionInformationModel.MemberGroupId = targetId;
                            break;
                        case InformationPermissionType.DepartMent:
                            permissionInformationModel.DepartmentId = targetId;
                            break;
                        case InformationPermissionType.AdministratorUser:
                            permissionInformationModel.Uid = targetId;
                            break;
                    }
                }

                // Only Id and Remark of each site are exposed to the caller.
                sites = sites.Select(c => new { c.Id, c.Remark });

                var infoTablePermissions = permissions.Select(c => new { c.InfoTableId });
                // The property names here become the keys of the returned object, so renaming a
                // local changes what callers receive.
                var result = new { sites, infoTablePermissions, siteId, permissionInformationModel, infoTables, columns };
                return result;
            }

        }

        /// <summary>
        /// Uses the passed context instead of the instance one. A targetId of 0 is ignored.
        /// </summary>
        public void DeleteByTargetId(int targetId,DataBaseContext dbContext)
        {
            if (targetId == 0)
            {
                return;
            }
            dbContext.AddDbParamter("targetId", targetId);
            switch (_PermissionType)
            {
                case InformationPermissionType.MemberGroup:
                    dbContext.DbSet<PermissionInformationModel>().Delete("memberGroupId=@targetId");
                    break;
                case InformationPermissionType.DepartMent:
                    // The department case ignores targetId and removes rows whose department no
                    // longer exists, so it only affects the deleted department if that department
                    // row is already gone.
                    this.DeleteByDepartment(dbContext);
                    break;
                case InformationPermissionType.AdministratorUser:
                    dbContext.DbSet<PermissionInformationModel>().Delete("uid=@targetId");
                    break;
            }
        }

        /// <summary>
        /// Loads every permission row and deletes by primary key each one whose DepartmentId is
        /// positive and unknown to DepartmentBLL. Rows with DepartmentId 0 (group or user rows) are
        /// always kept.
        /// </summary>
        private void DeleteByDepartment(DataBaseContext dbContext)
        {
            DepartmentBLL departmentBLL = new DepartmentBLL(dbContext);
            IEnumerable<PermissionInformationModel> permissions = dbContext.DbSet<PermissionInformationModel>().Query();
            foreach (PermissionInformationModel permission in permissions)
            {
                bool isExists = true;
                if (_PermissionType == InformationPermissionType.DepartMent && permission.DepartmentId > 0)
                {
                    isExists = departmentBLL.IsExists(permission.DepartmentId);
                }
                if (!isExists)
                {
                    dbContext.DbSet<PermissionInformationModel>().Delete(permission.Id);
                }
            }

        }

        /// <summary>
        /// Removes every row for the table regardless of target type; it needs no instance, so it
        /// can run when a table itself is deleted.
        /// </summary>
        public static void DeleteByTableId(int tableId, DataBaseContext dbContext)
        {
            dbContext.DbSet<PermissionInformationModel>().Delete("infoTableId=@tableId", new
            {
                tableId = tableId
            });
        }

        /// <summary>
        /// Removes the rows for the model's target id and InfoTableId through the instance context.
        /// For target types outside the three cases it deletes nothing.
        /// </summary>
        private void Delete(PermissionInformationModel permissionInformationModel)
        {
            int infoTableId = permissionInformationModel.InfoTableId;
            int targerId = 0;
            switch (_PermissionType)
            {
                case InformationPermissionType.MemberGroup:
                    targerId = permissionInformationModel.MemberGroupId;
                    _DbContext.DbSet<PermissionInformationModel>().Delete("memberGroupId=@targetId and [infoTableId]=@tableId", new
                    {
                        targetId = targerId,
                        tableId = infoTableId
                    });
                    break;
                case InformationPermissionType.DepartMent:
                    targerId = permissionInformationModel.DepartmentId;
                    _DbContext.DbSet<PermissionInformationModel>().Delete("departmentId=@targetId and [infoTableId]=@tableId", new
                    {
                        targetId = targerId,
                        tableId = infoTableId
                    });
                    break;
                case InformationPermissionType.AdministratorUser:
                    targerId = permissionInformationModel.Uid;
                    _DbContext.DbSet<PermissionInformationModel>().Delete("uid=@targetId and [infoTableId]=@tableId", new
                    {
                        targetId = targerId,
                        tableId = infoTableId
                    });
                    break;
            }
        }
    }
}
