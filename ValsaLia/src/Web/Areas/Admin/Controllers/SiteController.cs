/*
 * Admin controller for sites. Select serves a view, and GetAdminSiteOptions returns the site
 * options that SiteBLL allows the current user to administer, as JSON.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections;
using System.Collections.Generic;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 网站管理
    /// </summary>
    public class SiteController : BaseController
    {
        public SiteController()
            : base("System/Configure/") { }

        [HttpGet]
        public ActionResult Select()
        {
            return View(); 
        }

        /// <summary>
        /// 获取有权限的后台站点选项
        /// </summary>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public JsonResult GetAdminSiteOptions()
        {
            // SiteBLL gets a new context from DbHelper.DbContext and filters the options by
            // CurrentUser.
            IEnumerable<OptionsItem> options = new SiteBLL(DbHelper.DbContext()).GetCanAdminOptions(CurrentUser);

            return Json(options); 
        }

    }
}
