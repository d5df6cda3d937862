/*
 * Administers data model tables. Each action reads a table name from the form or query string,
 * passes it through CheckTable, then delegates to one shared EntitiesBLL that is also set as the
 * base controller's ListBll, with lists ordered newest first by thedate. After every POST action,
 * the cached /Entities/{table}.config entry is removed. This makes later reads rebuild the
 * configuration after Add, Delete, Edit or UpdateConfig has changed it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 数据模型管理
    /// </summary>
    public class EntitiesTableController : DefaultBaseController
    {
        /// <summary>
        /// Built once per controller instance on the context's DbContext and shared by every action
        /// and by the base list logic.
        /// </summary>
        EntitiesBLL Bll;

        public EntitiesTableController()
            : base("", "System/Table/")
        {
            Bll = new EntitiesBLL(MvcContext.DbContext);
            MvcContext.ListOrder = "thedate desc";
            this.ListBll = Bll;
        }
        
        /// <summary>
        /// The cache key comes from the query string "table", not from the form. A POST whose URL
        /// lacks it removes "/Entities/.config" instead of the edited table's entry.
        /// </summary>
        protected override void OnActionExecuted(ActionExecutedContext context)
        {
            if (context.RequestContext.HttpContext.Request.HttpMethod == "POST")
            {
                string table = Request.QueryString["table"];
                CacheHelper.Remove("/Entities/" + table + ".config");
            }
            base.OnActionExecuted(context);
        }

        /// <summary>
        /// Throws for any value that StringHelper.IsStr rejects, so no BLL call is reached with
        /// that table name.
        /// </summary>
        private void CheckTable(string table)
        {
            if (!StringHelper.IsStr(table))
            {
                throw new Exception("无效的table参数!");
            }
        }

        /// <summary>
        /// 对数据表字段进行设置
        /// </summary>
        [HttpGet]
        public ActionResult Set()
        {
            string table = Request.QueryString["table"];
            CheckTable(table);
            return View();
        }

        #region 增删改查
        /// <summary>
        /// 添加数据表
        /// </summary>
        [HttpPost]
        public override JsonResult Add(FormCollection form)
        {
            // The posted form is stored on the shared context before validation, so other code
            // reading MvcContext.Data sees it even if CheckTable throws.
            MvcContext.Data = form;
            string table = form["name"];
            CheckTable(table);
            TipsInfo tipsInfo = Bll.Add(table, form);
            return Json(tipsInfo, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 删除数据表
        /// </summary>
        [HttpPost]
        public override JsonResult Delete(FormCollection form)
        {
            string table = form["table"];
            CheckTable(table);
            TipsInfo tipsInfo = Bll.Delete(table);
            return Json(tipsInfo);
        }

        /// <summary>
        /// 编辑数据表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public override ActionResult Edit()
        {
            string table = Request.QueryString["table"];
            CheckTable(table);
            // Detail returns the table description as JSON text. It is parsed into an object and
            // rendered with the Add view, so one page serves both creating and editing.
            object entity = JsonHelper.JsonParse(Bll.Detail(table));
            return View("Add", entity);
        }

        /// <summary>
        /// 编辑数据表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public override JsonResult Edit(FormCollection form)
        {
            // Like Add, the table name here comes from the "name" field, while Delete and
            // UpdateConfig read "table".
            string table = form["name"];
            CheckTable(table);
            TipsInfo tipsInfo = Bll.Edit(table, form);
            return Json(tipsInfo);
        }

        /// <summary>
        /// 获取字段列表
        /// </summary>
        [HttpGet]
        public JsonResult FieldList()
        {
            string table = Request.QueryString["table"];
            CheckTable(table);
            IEnumerable<object> result = Bll.GetFields(table);
            return Json(result);
        }

        /// <summary>
        /// 更新字段配置
        /// </summary>
        [HttpPost]
        public JsonResult UpdateConfig(FormCollection form)
        {
            string table = form["table"];
            CheckTable(table);
            TipsInfo tipsInfo = Bll.UpdateConfig(table, form);
            return Json(tipsInfo);
        }
        #endregion
    }
}
