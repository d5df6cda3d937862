/*
 * Admin controller for custom site routes: each action hands the request model to a new
 * SiteCustomerRouteBLL and returns a view or JSON. The POST actions for add, edit and delete are
 * marked with RefreshSiteCustomerRouteAttribute. After the JSON result has executed, that filter
 * reads the TipsInfo it carries and calls a static refresh when State is 1.
 * RefreshRouteCategoryAttribute works the same way but refreshes CustomRouteCategory instead.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Web.Filter;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Web.Models;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 自定义路由。
    /// </summary>
    [CurrentSite]
    public class CustomRouteController : BaseController
    {
        #region 类构造函数
        public CustomRouteController()
            : base("Website/CustomRoute")
        {
        }
        #endregion

        #region 视图功能
        /// <summary>
        /// 列表页
        /// </summary>
        /// <returns>列表</returns>
        [HttpGet]
        public ActionResult Index()
        {

            return View();
        }
        #endregion
        #region 自定义路由
        /// <summary>
        /// 分页获取数据
        /// </summary>
        /// <param name="siteCustomerRoute">查询条件</param>
        /// <param name="pageInfo">分页信息</param>
        /// <returns></returns>
        [HttpGet]
        public JsonResult PageListData(SiteCustomerRoute siteCustomerRoute, PageInfo pageInfo)
        {
            // siteCustomerRoute serves as the query filter, and the same pageInfo object is passed
            // to both the data query and the JSON result.
            IEnumerable<SiteCustomerRoute> list = new SiteCustomerRouteBLL().PageListData(siteCustomerRoute, pageInfo);
            return Json(list, pageInfo);
        }
        /// <summary>
        /// 添加自定义路由
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Add()
        {
            return View();
        }
        /// <summary>
        /// 提交添加自定义路由
        /// </summary>
        /// <param name="siteCustomerRoute">模型</param>
        /// <returns>提交结果</returns>
        [RefreshSiteCustomerRoute]
        [HttpPost, ValidateInput(false)]
        public JsonResult Add(SiteCustomerRoute siteCustomerRoute)
        {
            // ValidateInput(false) lets fields containing markup bind without request validation
            // rejecting them; the returned TipsInfo is what the refresh filter inspects.
            TipsInfo tipsInfo = new SiteCustomerRouteBLL().Add(siteCustomerRoute);
            return Json(tipsInfo);
        }
        /// <summary>
        /// 删除自定义路由
        /// </summary>
        /// <param name="siteCustomerRoute">模型</param>
        /// <returns>提交结果</returns>
        [RefreshSiteCustomerRoute]
        [HttpPost, ValidateInput(false)]
        public JsonResult Delete(SiteCustomerRoute siteCustomerRoute)
        {
            TipsInfo tipsInfo = new SiteCustomerRouteBLL().Delete(siteCustomerRoute);
            return Json(tipsInfo);
        }

        /// <summary>
        /// 编辑自定义路由
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Edit()
        {
            // Editing reuses the Add view rather than a separate Edit view.
            return View("Add");
        }
        /// <summary>
        /// 提交编辑自定义路由
        /// </summary>
        /// <param name="siteCustomerRoute">模型</param>
        /// <returns>提交结果</returns>
        [RefreshSiteCustomerRoute]
        [HttpPost, ValidateInput(false)]
        public JsonResult Edit(SiteCustomerRoute siteCustomerRoute)
        {
            TipsInfo tipsInfo = new SiteCustomerRouteBLL().Edit(siteCustomerRoute);
            return Json(tipsInfo);
        }
        #endregion


    }
    /// <summary>
    /// 刷新自定义路由栏目
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class RefreshRouteCategoryAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 刷新自定义路由栏目
        /// </summary>
        public override void OnResultExecuted(ResultExecutedContext resultExecutedContext)
        {
            // The filter expects the action to return a JsonResult whose Data is a TipsInfo; any
            // other result makes these casts throw.
            JsonResult tipsInfo = (JsonResult)(resultExecutedContext.Result);
            TipsInfo tips = (TipsInfo)(tipsInfo.Data);
            if (tips.State == 1)
            {
                // Only State 1 triggers the refresh; any other state leaves the route categories
                // as they are.
                CustomRouteCategory.RefreshRouteCategory();
            }
        }
    }

    /// <summary>
    /// 刷新自定义路由
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class RefreshSiteCustomerRouteAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 刷新自定义路由
        /// </summary>
        public override void OnResultExecuted(ResultExecutedContext resultExecutedContext)
        {
            // Same precondition as the category filter: the result must be a JsonResult carrying a
            // TipsInfo, which Add, Edit and Delete above produce.
            JsonResult tipsInfo = (JsonResult)(resultExecutedContext.Result);
            TipsInfo tips = (TipsInfo)(tipsInfo.Data);
            if (tips.State == 1)
            {
                // This runs in OnResultExecuted, after the JSON response has been produced.
                SiteCustomerRoute.RefreshSiteCustomerRoute();
            }
        }
    }
}
