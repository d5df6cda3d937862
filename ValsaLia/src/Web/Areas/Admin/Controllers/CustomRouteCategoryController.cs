/*
 * Admin pages for custom route categories, scoped to the current site through the CurrentSite
 * attribute. GET actions only render views, and Edit reuses the Add view. Add and Edit posts hand
 * the model to CustomRouteCategoryBLL and return its TipsInfo as JSON, while Delete removes the
 * category's file at FullName directly. The Add, Edit and Delete posts carry refresh filters that
 * run around the change, and ListData lists the entries under a path given in the query string.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Filter;
using System;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 站点地图路由规则
    /// </summary>
    [CurrentSite]
    public class CustomRouteCategoryController : BaseController
    {
        public CustomRouteCategoryController() : base("Website/CustomRoute")
        {
        }
         

        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }

        [HttpGet]
        public ActionResult Add()
        { 
            return View();
        }

        [HttpPost]
        [RefreshRouteCategory]
        public JsonResult Add(CustomRouteCategory customRouteCategory)
        {
            CustomRouteCategoryBLL bll = new CustomRouteCategoryBLL();
            TipsInfo tipsInfo = bll.Add(customRouteCategory);
            return Json(tipsInfo);
        }

        [HttpGet]
        public ActionResult Edit()
        {
            // One form serves both adding and editing.
            return View("Add");
        }

        [HttpPost]
        [RefreshRouteCategory]
        public JsonResult Edit(CustomRouteCategory customRouteCategory)
        {
            CustomRouteCategoryBLL bll = new CustomRouteCategoryBLL();
            TipsInfo tipsInfo = bll.Edit(customRouteCategory);
            return Json(tipsInfo);
        }

        [HttpPost]
        [RefreshRouteCategory, RefreshSiteCustomerRoute]
        public JsonResult Delete(CustomRouteCategory customRouteCategory)
        {
            // Deletion skips the BLL and removes the file named by FullName.
            IOHelper.DelFile(customRouteCategory.FullName);
            // The reply is a fresh TipsInfo, so it carries its default state and no result from
            // the deletion.
            return Json(new TipsInfo());
        }

        /// <summary>
        /// 文件数据接口
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult ListData()
        {
            // A missing path value becomes an empty string through the Format default before it
            // reaches ListData.
            string path = Request.QueryString["path"].Format<string>("");
            CustomRouteCategoryBLL categoryBLL = new CustomRouteCategoryBLL();
            var list = categoryBLL.ListData(path);
            return Json(list);
        }
    }
}
