/*
 * Handles sub-table (子表) records: listing, editing, adding, deleting and counting rows. Most
 * actions first call Init to copy the table, current user and source from ViewBag into one shared
 * MvcControllerContext. They then set its Data to the query string or posted form and hand the
 * context to SubDataBLL, DetailBLL or AddBLL. The result comes back as JSON, or as a view whose
 * model is the result serialized to JSON. The context is built once per controller instance, with
 * custom fields and attachments enabled and the table type fixed to sub-table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Web.Mvc;
using ValsaLia.Web.Areas.E.Views.SubData.Filter;

namespace ValsaLia.Web.Areas.E.Controllers
{
    /// <summary>
    /// 子表编辑器
    /// (子表数据编辑中用到的是从表的控制器)
    /// </summary>
    [CheckParams]
    public class SubDataController : BaseController
    {
        private MvcControllerContext MvcContext { get; set; }
        public SubDataController()
        {
            this.MvcContext = new MvcControllerContext(null);
            MvcContext.IncludeCustomField = true;
            MvcContext.IncludeAttachments = true;
            MvcContext.TableType = TableTypeEnum.子表;
        }
        /// <summary>
        /// Each action calls this first, so the context carries the ViewBag values of the current
        /// request.
        /// </summary>
        private void Init()
        {
            MvcContext.Table = ViewBag.Table;
            MvcContext.CurrentUser = ViewBag.CurrentUser;
            MvcContext.From = ViewBag.From;
        }
        
        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }
        /// <summary>
        /// 数据列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult PageListData()
        {
            Init();
            // Unlike the other actions, this appends the query string to the existing Data
            // collection instead of replacing it.
            MvcContext.Data.Add(Request.QueryString);
            IEnumerable<object> data = new SubDataBLL(MvcContext).ListData();
            return Json(data, MvcContext.PageInfo);
        }
        /// <summary>
        /// 编辑
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Set()
        {
            Init();
            // FirstData fills this through ref, and its value is handed to the view via
            // ViewBag.DetailId.
            int detailId = 0;
            MvcContext.Data = Request.QueryString;
            var result = new SubDataBLL(MvcContext).FirstData(ref detailId);
            ViewBag.DetailId = detailId;
            // The cast to object selects the View(object model) overload; a bare string would be
            // taken as a view name.
            return View((object)JsonHelper.JsonParse(result));
        }
        /// <summary>
        /// 编辑提交
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult Set(FormCollection form)
        {
            Init();
            MvcContext.Data = form;
            var result = new SubDataBLL(MvcContext).Set();
            return Json(result);
        }
        /// <summary>
        /// 附加表数据添加
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Add()
        {
            Init();
            // Adding starts from an empty model of the current table, which the Add view receives
            // as JSON.
            var emptyModel = new DetailBLL().GetEmptyModel(MvcContext.Table, MvcContext.DbContext);
            string result = JsonHelper.JsonParse(emptyModel);
            return View((object)result);
        }
        /// <summary>
        /// 附加表数据添加提交
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult Add(FormCollection form)
        {
            Init();
            MvcContext.Data = form;
            var result = new AddBLL().Add(MvcContext);
            return Json(result);
        }
        /// <summary>
        /// 编辑子表数据
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Edit()
        {
            Init();
            MvcContext.Data = Request.QueryString;
            var data = new SubDataBLL(MvcContext).Detail();
            // A null detail is answered with a plain-text message instead of a view.
            if (data == null)
            {
                return Content("无效的Id");
            }
            var model = JsonHelper.JsonParse(data);
            // Editing reuses the Add view, filled with the existing record's JSON.
            return View("Add", (object)model);
        }
        /// <summary>
        /// 编辑子表数据提交
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult Edit(FormCollection form)
        {
            Init();
            MvcContext.Data = form;
            var result = new SubDataBLL(MvcContext).Edit();
            return Json(result);
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Delete(
            FormCollection form)
        {
            Init();
            MvcContext.Data = form;
            var result = new SubDataBLL(MvcContext).Delete();
            return Json(result);
        }
        /// <summary>
        /// Count is open to anonymous callers and never calls Init, so it depends on no ViewBag
        /// state.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public int Count(int _fieldId, int parentId)
        {
            // Either id being zero or negative returns 0 without querying; for example, parentId 0
            // with _fieldId 5 gives 0.
            if (parentId <= 0 || _fieldId<=0)
            {
                return 0;
            }
            return new SubTableDataBLL(_fieldId).Count(parentId);
        }
    }
}
