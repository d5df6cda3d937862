/*
 * File manager controller rooted at "/" that sorts each listing by entry Type. It adds a
 * template-install page and its POST handler, which passes the form to AppInstallBLL. It also has
 * an action that clears the temporary directory using the posted expire value.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Filter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class FileManagerController : FileManageBaseController
    {

        public FileManagerController()
            : base("/", "Tool/")
        {
            // OrderBy is stable, so entries with the same Type keep their incoming order.
            FuncFilter = List => { return List.OrderBy(c => c.Type); };
        }

        #region 安装模板

        [HttpGet]
        public ActionResult TemplateInstall()
        {
            return View();
        }

        [HttpPost]
        public ActionResult TemplateInstall(FormCollection form)
        {
            // The install uses a context from DbHelper, not MvcContext.
            Utils.ORM.DataBaseContext dbContext = DbHelper.DbContext();
            TipsInfo tips = new AppInstallBLL().Install(form, dbContext);
            return Json(tips);
        }

        #endregion

        #region 清除临时目录
        /// <summary>
        /// 清除临时目录
        /// </summary>
        /// <param name="expire">过期时间</param>
        [HttpPost]
        public JsonResult ClearTemp(int expire)
        {
            // The result of the clearing is not checked; a default TipsInfo is always returned.
            FileManagerBLL.ClearTemp(expire, true);
            TipsInfo tips = new TipsInfo();
            return Json(tips);
        }
        #endregion

    }
}
