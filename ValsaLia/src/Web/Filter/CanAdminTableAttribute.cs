/*
 * Builds the list of information tables the current user may manage and stores it in
 * ViewBag.CanAdminTableList before the action runs. It reads CurrentUser and CurrentSiteId from
 * the ViewBag, so earlier code must set them. It takes all tables from InfoTableBLL, ordered by
 * Xuhao, and narrows them by site and by the permissions that GetInformationPermissionBLL returns.
 */
using System;
using System.Web.Mvc;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;
using System.Linq;
using System.Collections.Generic;
using ValsaLia.BLL;
using ValsaLia.Utils;

namespace ValsaLia.Web.Filter
{
    /// <summary>
    /// 验证是否有管理指定表的权限
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class CanAdminTableAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 管理员权限类型
        /// </summary>
        public InformationPermissionType PermissionType { set; get; }

        /// <summary>
        /// 获取用户可以管理的表
        /// </summary>        
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // This stays an empty list when the Class branch finds no positive site id, so the
            // view then gets no tables.
            IEnumerable<object> data = new List<object>();
            //当前用户
            CurrentUser user = filterContext.Controller.ViewBag.CurrentUser;
            GetInformationPermissionBLL bll;
            IEnumerable<PermissionInformationModel> permissionList = null;
            DataBaseContext db = DbHelper.DbContext();
            IEnumerable<dynamic> tableList = new InfoTableBLL(db).GetList().OrderBy(c => c.Xuhao); // 全部表
           
            // Class permissions are limited to one site, and super admins see every table of that
            // site. Any other type checks Table permissions across all sites, with no super-admin
            // bypass.
            if (this.PermissionType == InformationPermissionType.Class)
            {
                int siteId = StringHelper.Format<int>(filterContext.Controller.ViewBag.CurrentSiteId);
                if (siteId > 0)
                {
                    tableList= tableList.Where(c => c.SiteId==siteId);
                    if (user.IsSuperAdmin)
                    {
                        data = tableList;
                    }
                    else
                    {
                        bll = new GetInformationPermissionBLL(InformationPermissionType.Class, user);
                        permissionList = bll.GetPermissionList(db);
                        // A table is kept when some permission row has its Id as InfoTableId, and
                        // the Xuhao order is kept.
                        data = tableList.Where(item => permissionList.Any(c => c.InfoTableId == item.Id));

                    }
                }
            }
            else
            {
                bll = new GetInformationPermissionBLL(InformationPermissionType.Table, user);
                permissionList = bll.GetPermissionList(db);
                data = tableList.Where(item => permissionList.Any(c => c.InfoTableId == item.Id));

            }
                       
            // ToList runs the deferred queries here, so the view gets a finished list.
            filterContext.Controller.ViewBag.CanAdminTableList = data.ToList();
        }



    }
}
