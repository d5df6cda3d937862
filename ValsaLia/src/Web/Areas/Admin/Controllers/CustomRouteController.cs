/*
 * Serves the admin pages and JSON endpoints for a site's custom routes. GET actions render views,
 * and Edit reuses the Add form. PageListData and the POST actions each pass the bound model to a
 * new SiteCustomerRouteBLL and return its result as JSON. The POST actions carry
 * RefreshSiteCustomerRoute, which runs after the response and reloads routes when the returned
 * TipsInfo has State 1.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [Filter.CurrentSite]
    public class CustomRouteController : BaseController
    {
        public CustomRouteController() : base("Website/CustomRoute")
        {

        }

        [HttpGet]
        public ActionResult Index()
        {

            return View();
        }
        [HttpGet]
        public JsonResult PageListData(SiteCustomerRoute siteCustomerRoute, PageInfo pageInfo)
        {
            SiteCustomerRouteBLL siteCustomerRouteBLL = new SiteCustomerRouteBLL();
            IEnumerable<SiteCustomerRoute> m = siteCustomerRouteBLL.PageListData(siteCustomerRoute, pageInfo);

            return Json(m, pageInfo);
        }
        [HttpGet]
        public ActionResult Add()
        {

            return View();
        }
        /// <summary>
        /// ValidateInput(false) keeps ASP.NET request validation from rejecting posted fields that
        /// contain markup. The action must put a TipsInfo in its JsonResult, because
        /// RefreshSiteCustomerRoute casts the result to read State.
        /// </summary>
        [HttpPost, ValidateInput(false), RefreshSiteCustomerRoute]
        public JsonResult Add(SiteCustomerRoute siteCustomerRoute)
        {

            var tipsInfo = new SiteCustomerRouteBLL().Add(siteCustomerRoute);
            return Json(tipsInfo);
        }

        [HttpPost, ValidateInput(false), RefreshSiteCustomerRoute]
        public JsonResult Delete(SiteCustomerRoute siteCustomerRoute)
        {

            var tipsInfo = new SiteCustomerRouteBLL().Delete(siteCustomerRoute);
            return Json(tipsInfo);
        }
        [HttpGet]
        public ActionResult Edit()
        {

            // Returns the Add view so one form serves both creating and editing.
            return View("Add");
        }
        [HttpPost, ValidateInput(false), RefreshSiteCustomerRoute]
        public JsonResult Edit(SiteCustomerRoute siteCustomerRoute)
        {

            var tipsInfo = new SiteCustomerRouteBLL().Edit(siteCustomerRoute);
            return Json(tipsInfo);
        }
    }
}
