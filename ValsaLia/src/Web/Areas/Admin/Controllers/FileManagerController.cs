/*
 * File management rooted at "/" whose listings are ordered by entry Type. It adds template
 * installation through AppInstallBLL on a newly created database context, and cleanup of the
 * temporary directory by age.
 */
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Web.Filter;
using ValsaLia.Common;
using System;
using System.Collections.Generic;
using ValsaLia.Web.Controllers;
using System.Linq;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 文件管理
    /// </summary>
    public class FileManagerController : FileManageBaseController
    {
        public FileManagerController()
            : base("/", "Tool/")
        {
            // Every listing passes through this filter, which orders it by Type so entries of the
            // same type are grouped.
            FuncFilter = List =>
            {
                return List.OrderBy(c => c.Type);
            };
        }


        #region 模板管理

        /// <summary>
        /// 模板安装
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult TemplateInstall()
        {
            return View();
        }

        /// <summary>
        /// 模板安装
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult TemplateInstall(FormCollection form)
        {
            // Gets a fresh context from DbHelper rather than MvcContext.DbContext and passes it to
            // Install with the posted form.
            var dbContext = DbHelper.DbContext();
            var tps = new AppInstallBLL().Install(form, dbContext);
            return Json(tps);
        }
        #endregion

        #region 临时目录文件清理
        /// <summary>
        /// 清空临时目录
        /// </summary>
        /// <param name="expire">文件超时时间，单位小时，小于等于0，则按10小时</param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult ClearTemp(int expire)
        {
            // Passes true along with expire. Success tips are returned unless ClearTemp throws.
            FileManagerBLL.ClearTemp(expire, true);
            var tps = new TipsInfo();
            return Json(tps);
        }

        #endregion
    }

}
