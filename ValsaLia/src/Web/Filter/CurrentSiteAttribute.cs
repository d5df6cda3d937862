/*
 * Picks the site an admin works on before each action, checks it against the admin's permitted
 * sites, and puts its name, id and template directory in ViewBag. The stored default site is tried
 * first. If it is missing, the code falls back to the first permitted site or the first site
 * overall. Non-super admins are then limited to their permitted sites unless AllowAnonymous is
 * set. A changed choice is saved as the new default. Failures go through Error, which sets
 * filterContext.Result so the action does not run.
 */
using ValsaLia.BLL;
using System;
using System.Linq;
using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Filter
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class CurrentSiteAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// 权限验证失败状态输出
        /// </summary>
        /// <param name="filterContext"></param>
        private void Error(AuthorizationContext filterContext, string msg= "对不起，没有可管理的站点!")
        {
            // POST and AJAX callers get a JSON payload with a Forbidden code. Other requests get a
            // page whose script redirects to the forbidden page.
            if (filterContext.HttpContext.Request.HttpMethod.Equals("post", StringComparison.OrdinalIgnoreCase) || CommonHelper.IsAjaxRequest(filterContext.HttpContext.Request))
            {
                TipsInfo tips = new TipsInfo
                {
                    State = (int)TipsState.Error,
                    Msg = msg,
                    HttpCode = HttpCodeEnum.Forbidden
                };
                filterContext.Result = new JsonResult
                {
                    ContentType = "application/json",
                    Data = tips
                };
            }
            else
            {
                var forbiddenUrl = "/e/HttpException/Forbidden/";
                forbiddenUrl = $"{StringHelper.DomainFormat(filterContext.HttpContext.Request.Url.AbsoluteUri, true)}{forbiddenUrl}";
                // location.replace keeps the denied page out of the browser history.
                filterContext.Result = new ContentResult()
                {
                    Content = $"<script>window.location.replace(\"{forbiddenUrl}\")</script>"
                };

            }
        }
        /// <summary>
        /// 是否允许匿名访问，当前站点的
        /// </summary>
        public bool AllowAnonymous { get; set; }
        /// <summary>
        /// This requires ViewBag.CurrentUser to be set by an earlier filter, because its Uid is
        /// read without a null check.
        /// </summary>
        public override void OnAuthorization(AuthorizationContext filterContext)
        {
            #region 权限检验是否具有站点管理权限
            var db = DbHelper.DbContext();
            var currenUser = filterContext.Controller.ViewBag.CurrentUser as CurrentUser;
            var administratorBLL = new AdministratorBLL(db);
            //获取管理员的站点权限
            var siteIds = administratorBLL.GetAdminSiteIds(currenUser);
            SiteBLL bll = new SiteBLL(db);
            var lastSiteId = administratorBLL.GetDefaultSiteId(currenUser.Uid);
            // A stored default that no longer resolves to a site is treated as none (0).
            if (bll.GetData(lastSiteId) == null)
            {
                lastSiteId = 0;
            }
            // This keeps the stored value so the code below can tell whether a new default must be
            // saved.
            var defaultSiteId = lastSiteId;
            //判断当前登录站点是否存在
            if (lastSiteId == 0)
            {
                if (currenUser.IsSuperAdmin)
                {
                    lastSiteId = bll.GetList().FirstOrDefault()?.Id ?? 0;
                }
                else
                {
                    // For example, with no default and siteIds [5,7], the site becomes 5.
                    if (siteIds.Count() > 0)
                    {
                        lastSiteId = siteIds[0];
                    }
                    else
                    {
                        // An admin with no permitted sites still gets the first site here, but is
                        // then rejected below unless AllowAnonymous is set.
                        lastSiteId = bll.GetList().FirstOrDefault()?.Id ?? 0;
                    }
                }
            }
            if (lastSiteId > 0)
            {
                //不是超级管理员并且不允许匿名访问
                if (!currenUser.IsSuperAdmin && !AllowAnonymous)
                {
                    if (siteIds.Count <= 0)
                    {
                        Error(filterContext, "对不起，您没有权限管理此站点!");
                        return;
                    }
                    else
                    {
                        // For example, a default of 3 with siteIds [5,7] becomes 5, and 5 is then
                        // saved as the new default.
                        if (!siteIds.Contains(lastSiteId))
                        {
                            lastSiteId = siteIds[0];
                        }
                    }
                }
                var data = bll.GetData(lastSiteId);
                if (data != null)
                {
                    filterContext.Controller.ViewBag.CurrentSiteName = data.Remark;
                    filterContext.Controller.ViewBag.CurrentSiteId = data.Id;
                    filterContext.Controller.ViewBag.CurrentTemplateDirectory = bll.GetTemplateDirectory(lastSiteId);
                    if (lastSiteId != defaultSiteId)
                    {
                        administratorBLL.SetDefaultSiteId(currenUser, lastSiteId);
                    }
                }
                else if (!AllowAnonymous)
                {
                    // With AllowAnonymous set, an unresolved site lets the request through without
                    // any site values in ViewBag.
                    Error(filterContext, "对不起，当前站点已被删除，请却换到其他站点!");
                    return;
                }
            }
            else
            {
                // Zero means no site could be found at all, and this is denied even when
                // AllowAnonymous is set.
                Error(filterContext, "对不起，没有可管理的站点!");
                return;
            }
            #endregion
        }
    }
}
