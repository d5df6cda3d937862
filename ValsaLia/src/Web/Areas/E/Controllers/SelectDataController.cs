/*
 * Serves a data picker for one configured field. The ajax GET actions return JSON lists from the
 * SelectData business layer, each filtered by the query string and the current user, while Select
 * picks and configures the picker view. OnActionExecuting copies the user from ViewBag before each
 * action runs.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;
using Newtonsoft.Json;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class SelectDataController : BaseController
    {
        /// <summary>
        /// Set per request in OnActionExecuting from ViewBag.CurrentUser, then passed to each
        /// business-layer call below.
        /// </summary>
        ValsaLia.Utils.CurrentUser _CurrentUser;

        SelectData _Bll;
        public SelectDataController()
        { 
            _Bll = new BLL.SelectData();
        }

        /// <summary>
        /// Runs before each action, so the current user is set before any list is loaded.
        /// </summary>
        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            this._CurrentUser = this.ViewBag.CurrentUser;
        }
        /// <summary>
        /// 获取单一属性的值
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Filter.AjaxOnly]
        public JsonResult LoadData()
        {
            IEnumerable<object> li = _Bll.LoadList(this.Request.QueryString, _CurrentUser);
            return Json(li);
        }
        /// <summary>
        /// 读取列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Filter.AjaxOnly]
        public JsonResult ListData()
        {
            IEnumerable<object> li = _Bll.ListData(this.Request.QueryString, _CurrentUser, "");
            return Json(li);
        }
        /// <summary>
        /// 读取分页列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Filter.AjaxOnly]
        public virtual JsonResult PageListData()
        {
            // A fresh PageInfo goes to the business layer and then to Json together with the list.
            PageInfo p = new PageInfo();
            IEnumerable<object> li = _Bll.PageListData(this.Request.QueryString, p, _CurrentUser);
            return Json(li, p);
        }
        /// <summary>
        /// 选择数据
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [CurrentSite]
        public ActionResult Select()
        {
            // Any id of zero or less gets a plain text message back before any field lookup.
            int fieldId = StringHelper.Format<int>(this.Request.QueryString["fieldId"], "");
            if (fieldId <= 0)
            {
                return this.Content("无效的参数！");
            }
            var field = _Bll.GetField(fieldId);
            this.ViewBag.FieldId = fieldId;
            string datasourceShowType=field.DatasourceShowType.ToString();
            string view = "";
            // Show type 1 picks List and 2 picks PageList. Any other value leaves view empty, so
            // View("") falls back to the view named after the action, Select.
            switch (datasourceShowType)
            {
                case "1":
                    view = "List";
                    break;
                case "2":
                    view = "PageList";
                    break;
                default:
                    break;
            }
            // Only the first letter is upper-cased; for example, "name" becomes "Name".
            this.ViewBag.ValueField =StringHelper.FirstCharUpper(field.DatasourceValueField);
            this.ViewBag.TextField = StringHelper.FirstCharUpper(field.DatasourceTextField);
            this.ViewBag.FieldName = StringHelper.FirstCharUpper(field.Name);

            this.ViewBag.FieldType = field.FieldType;
            this.ViewBag.TextfieldName = field.DatasourceTextFieldName;

            // These flags are the strings "true" or "false", not booleans. Each is "true" only
            // when its setting equals exactly 1.
            this.ViewBag.IsTree = (field.DatasourceMultiLevel == 1) ? "true" : "false";
            this.ViewBag.OnlySelectFinal = (field.DatasourceOnlySelectFinal == 1) ? "true" : "false";
            // ToLower makes the table-name match case-insensitive, so "PA_Column" also sets
            // IsColumn.
            this.ViewBag.IsColumn = (field.DatasourceTable.ToLower() == "pa_column") ? "true" : "false";
            
            return View(view);
        }
    }
}
