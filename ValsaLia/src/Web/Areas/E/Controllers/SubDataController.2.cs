/*
 * Serves the pages and JSON endpoints that list, add, edit, set and delete sub-data records, plus
 * a count of sub-records under a parent. Most actions share one pattern. Init copies the table,
 * current user and source from ViewBag into the controller's MvcControllerContext. The action then
 * fills the context's Data from the query string or the posted form. It hands the context to a
 * business object and returns a view or JSON. Count needs no context and works only from its two
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Areas.E.Views.SubData.Filter;

namespace ValsaLia.Web.Areas.E.Controllers
{
    [CheckParams]
    public class SubDataController : BaseController
    {
        /// <summary>
        /// The constructor sets the custom-field, attachment and table-type options once, and Init
        /// refreshes the per-request values for each action.
        /// </summary>
        private MvcControllerContext MvcContext { get; set; }

        public SubDataController()
        {
            MvcContext = new MvcControllerContext();
            MvcContext.IncludeCustomField = true;
            MvcContext.IncludeAttachments = true;
            MvcContext.TableType = TableTypeEnum.子数据管理;
        }

        /// <summary>
        /// Every action except Index and Count calls this first, so the business objects built
        /// afterwards get this request's table, user and source.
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
        /// json分页数据
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult PageListData()
        {
            this.Init();
            // This adds to the existing Data instead of replacing it as the other actions do, so
            // any entries already there are kept. PageInfo goes back with the JSON rows.
            MvcContext.Data.Add(Request.QueryString);
            SubDataBLL bll = new SubDataBLL(MvcContext);
            IEnumerable<Object> data = bll.ListData();
            return Json(data, MvcContext.PageInfo);
        }

        [HttpGet]
        public ActionResult Set()
        {
            this.Init();
            // FirstData fills this through ref, and the view reads it as ViewBag.DetailId. It
            // stays 0 if FirstData leaves it unchanged.
            Int32 detailId = 0;
            MvcContext.Data = Request.QueryString;
            SubDataBLL bll = new SubDataBLL(MvcContext);
            object detail = bll.FirstData(ref detailId);

            ViewBag.DetailId = detailId;
            object data = JsonHelper.JsonParse(detail);
            return View(data);
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult Set(FormCollection form)
        {
            this.Init();
            // FormCollection derives from NameValueCollection, so the posted fields replace Data
            // as a whole.
            MvcContext.Data = (NameValueCollection)form;
            SubDataBLL bll = new SubDataBLL(MvcContext);
            TipsInfo tips = bll.Set();
            return Json(tips);
        }

        /// <summary>
        /// 添加子数据的面板
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Add()
        {
            this.Init();
            object data = new DetailBLL().GetEmptyModel(MvcContext.Table, MvcContext.DbContext);
            var json = ValsaLia.Utils.JsonHelper.JsonParse(data);
            // The cast to object makes the call use the model overload of View.
            return View((object)json);
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult Add(FormCollection form)
        {
            this.Init();
            MvcContext.Data = (NameValueCollection)form;
            AddBLL bll = new AddBLL();
            TipsInfo tips = bll.Add(MvcContext);
            return Json(tips);
        }

        /// <summary>
        /// 编辑子数据面板
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Edit()
        {
            this.Init();
            MvcContext.Data = Request.QueryString;
            SubDataBLL bll = new SubDataBLL(MvcContext);
            object detail = bll.Detail();
            // An unknown id gets a plain-text message instead of a view.
            if (detail == null)
            {
                return Content("无效的Id");
            }

            // Editing reuses the Add view, filled with the existing record.
            return View("Add", (object)ValsaLia.Utils.JsonHelper.JsonParse(detail));
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult Edit(FormCollection form)
        {
            this.Init();
            MvcContext.Data = (NameValueCollection)form;
            SubDataBLL bll = new SubDataBLL(MvcContext);
            TipsInfo tips = bll.Edit();
            return Json(tips);
        }

        [HttpPost]
        public JsonResult Delete(FormCollection form)
        {
            this.Init();
            MvcContext.Data = (NameValueCollection)form;
            SubDataBLL bll = new SubDataBLL(MvcContext);
            TipsInfo tips = bll.Delete();
            return Json(tips);
        }

        /// <summary>
        /// 获取子数量
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpGet]
        public int Count(Int32 _fieldId, Int32 parentId)
        {
            // This returns 0 without a lookup when either id is zero or negative. For example,
            // Count(5, 0) returns 0.
            if (parentId <= 0 || _fieldId <= 0)
            {
                return 0;
            }
            SubTableDataBLL bll = new SubTableDataBLL(_fieldId);
            return bll.Count(parentId);
        }
    }
}
