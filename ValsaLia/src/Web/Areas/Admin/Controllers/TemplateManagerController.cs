/*
 * Serves admin pages for browsing and picking template files, built on a base file-manager
 * controller rooted at "/Templates/". Before every action, a POST whose form siteId differs from
 * the current site gets a Forbidden JSON tip instead of running, and the root path is narrowed to
 * the current site's template directory and handed to the views.
 */
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using ValsaLia.Web.Filter;


namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [CurrentSite]
    public class TemplateManagerController : FileManageBaseController
    {
        public TemplateManagerController()
            : base("/Templates/", "Website")
        {
            // Listings are sorted by item Type, so entries of the same type stay grouped together.
            FuncFilter = delegate(IEnumerable<DirectoryItemInfo> List)
            {
                return List.OrderBy(c => c.Type);
            };
        }

        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            //设置当前站点的模板目录
            GetCurrentSiteTemplateDir(context);

            // RootPath has already been narrowed to the site's template directory when the base
            // handler runs.
            base.OnActionExecuting(context);
        }

        [NonActionAttribute]
        private void GetCurrentSiteTemplateDir(ActionExecutingContext context)
        {
            string method = context.HttpContext.Request.HttpMethod;
            if (method.Equals("POST", StringComparison.OrdinalIgnoreCase))
            {
                var siteId = StringHelper.Format<int>(context.HttpContext.Request.Form["siteId"], "");
                // A mismatch means the page was opened under another site; setting context.Result
                // short-circuits the action, though the root path below is still set.
                if (siteId != (int)ViewBag.CurrentSiteId)
                {
                    TipsInfo tips = new TipsInfo() { State = 0, Msg = "当前页面所在站点已切换，请刷新页面后重新提交!", HttpCode = HttpCodeEnum.Forbidden };
                    context.Result = new JsonResult { ContentType = "application/json", Data = tips };
                }
            }

            var templateDir = ((string)ViewBag.CurrentTemplateDirectory);
            if (!string.IsNullOrEmpty(templateDir))
            {
                // The trailing slash keeps the joined path well formed, e.g. directory "abc" makes
                // the root end in "abc/"; an empty directory leaves the root unchanged.
                templateDir = templateDir + "/";
            }

            RootPath = RootPath + templateDir;
            ViewBag.RootPath = RootPath;
        }

        #region 模板目录
        /// <summary>
        /// 模板文件夹列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public JsonResult TemplatesDirectoryList()
        {
            // Reads the shared "/Templates/" root rather than the site-specific RootPath and keeps
            // only Type 0 entries, each as a text item.
            var q = from c in IOHelper.DirectoryList("/Templates/") where c.Type == 0 select new { text = c.Name };
            return Json(q);
        }
        #endregion

        #region 文件选取
        /// <summary>
        /// 模板选择器
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public ActionResult SelectTemplate()
        {
            return View();
        }

        /// <summary>
        /// 模板文件选取
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public ActionResult select()
        {
            // The path query value reaches the view as CurrentPath, with "" given as the fallback.
            ViewBag.CurrentPath = StringHelper.Format<string>(Request.QueryString["path"], "");
            return View();
        }
        #endregion
    }
}
