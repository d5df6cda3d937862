/*
 * Admin controller for entity table definitions, with no fixed table name and listing newest first
 * by thedate. Each action takes a table name, from the form or the query string, checks that it is
 * non-empty, and delegates to a single EntitiesBLL instance. After any POST, the cached config for
 * the query-string table is dropped.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class EntitiesController : DefaultBaseController
    {
        private EntitiesBLL Bll;


        public EntitiesController()
            : base("", "System/Table/")
        {
            this.Bll = new EntitiesBLL();
            MvcContext.ListOrder = "thedate desc";
            // The generic list actions in the base class query through this EntitiesBLL instead of
            // a fixed table.
            ListBll = Bll;
        }

        protected override void OnActionExecuted(ActionExecutedContext context)
        {
            // The cache is cleared after the action has run, so the next read rebuilds the config
            // from the changed definition.
            if (context.RequestContext.HttpContext.Request.HttpMethod == "POST")
            {
                // The key comes from the query-string "table", for example table=news removes
                // "/Entities/news.config".
                string _tableTo = Request.QueryString["table"];
                //清楚cache
                CacheHelper.Remove("/Entities/" + _tableTo + ".config");
            }

            // The base handler still runs after the cache step.
            base.OnActionExecuted(context);
        }


        #region 检查参数
        /// <summary>
        /// 检查参数
        /// </summary>
        private void CheckTable(string table)
        {
            // This throws whenever StringHelper.IsStr rejects the name, which stops the BLL call.
            if (!StringHelper.IsStr(table))
            {
                throw new Exception
                    ("无效的table参数!");
            }
        }
        #endregion

        #region 设置实体字段信息
        /// <summary>
        /// 设置实体字段信息
        /// </summary>
        [HttpGet]
        public ActionResult Set()
        {
            string table = Request.QueryString["table"];
            CheckTable(table);

            return View();
        }
        #endregion

        #region 增加
        /// <summary>
        /// 提交增加
        /// </summary>
        [HttpPost]
        public override JsonResult Add(FormCollection form)
        {
            // The form is stored in the shared context before adding, so later filters in the
            // request can read the posted data.
            MvcContext.Data = form;

            // On add and edit the table name is the "name" field. Delete and UpdateConfig read
            // "table" instead.
            string table = form["name"];

            CheckTable(table);


            TipsInfo info = Bll.Add(table, form);

            return Json(info, JsonRequestBehavior.AllowGet);
        }
        #endregion


        #region 删除
        /// <summary>
        /// 提交删除
        /// </summary>
        [HttpPost]
        public override JsonResult Delete(FormCollection form)
        {
            string table = form["table"];

            CheckTable(table);

            // Only the table name is sent for deletion, with no other form data.
            TipsInfo info = Bll.Delete(table);

            return Json(info);
        }
        #endregion

        #region 编辑
        /// <summary>
        /// 编辑界面
        /// </summary>
        [HttpGet]
        public override ActionResult Edit()
        {
            string table = Request.QueryString["table"];
            CheckTable(table);

            // The table's details are parsed to JSON for the view.
            var m = JsonHelper.JsonParse(Bll.Detail(table));
            // Editing reuses the Add view. The object cast selects the View(string, object)
            // overload so m becomes the model.
            return View("Add", (object)m);
        }
        /// <summary>
        /// 提交编辑
        /// </summary>
        [HttpPost]
        public override JsonResult Edit(FormCollection form)
        {
            string table = form["name"];
            CheckTable(table);

            TipsInfo info = Bll.Edit(table, form);


            return Json(info);
        }
        #endregion

        #region 字段列表
        /// <summary>
        /// 字段列表
        /// </summary>
        [HttpGet]
        public JsonResult FieldList()
        {
            string table = Request.QueryString["table"];
            CheckTable(table);

            // This returns the field list of one table as JSON.
            var list = Bll.GetFields(table);

            return Json(list);
        }
        #endregion

        #region UpdateConfig
        /// <summary>
        /// 提交UpdateConfig
        /// </summary>
        [HttpPost]
        public JsonResult UpdateConfig(FormCollection form)
        {
            string table = form["table"];
            CheckTable(table);

            // The whole form goes with the table name, so the BLL decides which fields update the
            // config.
            TipsInfo info = Bll.UpdateConfig(table, form);

            return Json(info);
        }
        #endregion

    }
}
