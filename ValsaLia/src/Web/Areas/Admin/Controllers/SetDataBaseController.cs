/*
 * Base admin controller for a table managed as a single record. The constructor binds the table to
 * a shared MvcControllerContext. Index finds or creates that one row and renders its detail, and
 * Edit saves posted fields through EditBLL. Derived controllers adjust the behaviour through the
 * hook delegates, AddDbKeyValueList and GetDataWhere. After every POST, the table's data cache is
 * removed.
 */
using System;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;
using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class SetDataBaseController : BaseController
    {
        /// <summary>
        /// Shared request state (table, source, user, data) that DetailBLL, EditBLL and FieldBLL
        /// read.
        /// </summary>
        protected MvcControllerContext MvcContext;
        /// <summary>
        /// Column values inserted when no row matches GetDataWhere. If it is empty, InitData
        /// throws.
        /// </summary>
        protected DbKeyValueList AddDbKeyValueList;
        /// <summary>
        /// Where clause given to QueryFirst to pick the page's row. The default empty string adds
        /// no filter.
        /// </summary>
        protected string GetDataWhere = "";
        /// <summary>
        /// Index中，InitData(out id);执行之前，执行的事件
        /// </summary>
        protected Action IndexViewExecuting;
        /// <summary>
        /// Runs before saving. Setting MvcContext.TipsInfo.State to 0 here stops the save.
        /// </summary>
        protected Action EditExecuting;
        /// <summary>
        /// Runs only after EditBLL reports State 1.
        /// </summary>
        protected Action EditExecuted;
        protected bool CanContinue = true;
        /// <summary>
        /// Created in Edit if a derived class has not assigned one.
        /// </summary>
        protected EditBLL EditBll;
        protected DataBaseContext DbContext;

        public SetDataBaseController(string table, string classifyDirectory)
            : base(classifyDirectory)
        {
            AddDbKeyValueList = new DbKeyValueList();
            DbContext = DbHelper.DbContext();
            MvcContext = new MvcControllerContext();
            MvcContext.Table = table;
            MvcContext.From = FromEnum.Manage;
        }

        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            // The user is copied from ViewBag into the shared context before any action runs, so
            // ViewBag.CurrentUser must hold a user here.
            CurrentUser = ViewBag.CurrentUser;
            ViewBag.Uid = CurrentUser.Uid;
            MvcContext.CurrentUser = CurrentUser;
            base.OnActionExecuting(context);
        }

        /// <summary>
        /// POST请求时，删除对应表的数据缓存
        /// </summary>
        /// <param name="context"></param>
        protected override void OnActionExecuted(ActionExecutedContext context)
        {
            // Only POSTs clear the cache, keyed by table name, and only after the action has run.
            if (context.RequestContext.HttpContext.Request.HttpMethod == "POST")
            {
                DbCacheHelper.Remove(MvcContext.Table);
            }
            base.OnActionExecuted(context);
        }

        /// <summary>
        ///  独立单页面管理页面
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public virtual ActionResult Index()
        {
            if (IndexViewExecuting != null)
            {
                IndexViewExecuting();
            }
            if (MvcContext.IncludeCustomField)
            {
                // Custom-field pages validate the table before loading the field list for the
                // "edit" page type.
                CheckTable();//检查表是否存在
                LoadField("edit");
            }
            int id;
            InitData(out id);
            ViewBag.DetailId = id;
            // The row id is the only data entry, so DetailBLL loads that row.
            var data = new System.Collections.Specialized.NameValueCollection{{ "id", id.ToString() }};
            MvcContext.Data = data;
            DetailBLL detailBll = new DetailBLL();
            var pageJson = JsonHelper.JsonParse(detailBll.Detail(MvcContext));
            // The cast makes this call use the model overload of View.
            return View((object)pageJson);
        }

        /// <summary>
        /// 初始化单页数据
        /// </summary>
        /// <param name="id"></param>
        private void InitData(out int id)
        {
            id = 0;
            string fields = "id";
            var firstData = DbContext.QueryFirst(MvcContext.Table, fields, GetDataWhere);
            if (firstData != null)
            {
                id = firstData.Id;
            }
            else
            {
                if (AddDbKeyValueList.Count == 0)
                {
                    throw new Exception("请先设置好AddDbKeyValueList集合!");
                }
                // After an insert, the recursive call queries again. The returned id is therefore
                // the one found by GetDataWhere, not the insert's return value.
                id = DbContext.Insert(MvcContext.Table, AddDbKeyValueList, true);
                InitData(out id);
            }
        }

        /// <summary>
        /// 数据保存(编辑)
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult Edit(FormCollection form)
        {
            // The form is stored first so EditExecuting can read and validate it.
            MvcContext.Data = form;
            //提交之前要执行的事件，一般用于验证(提交事件中验证方法尽量写在Action内，做到代码清晰)
            if (EditExecuting != null)
            {
                EditExecuting();
            }
            TipsInfo tips = MvcContext.TipsInfo;
            // A hook that set State to 0 ends the request with its message, and nothing is saved.
            if (tips.State == 0)
            {
                return Json(tips);
            }
            if (EditBll == null)
            {
                EditBll = new EditBLL();
            }
            tips = EditBll.Edit(MvcContext);
            if (tips.State == 1)
            {
                if (EditExecuted != null)
                {
                    EditExecuted();
                }
            }
            return Json(tips);
        }

        private void LoadField(string pageType)
        {
            FieldBLL bll = new FieldBLL();
            ViewBag.FieldData = bll.GetFieldList(MvcContext.Table, pageType, MvcContext.CurrentUser, FromEnum.Manage);
        }

        /// <summary>
        /// 检查表是否存在
        /// </summary>
        [NonAction]
        protected void CheckTable()
        {
            var table = MvcContext.Table;
            var type = MvcContext.TableType;
            var sysTable = "";
            // Custom tables are not looked up and only set ViewBag.Table. Info, Category and Sub
            // tables are checked in their matching system table. Any other type returns with
            // nothing set.
            if (type == TableTypeEnum.Custom)
            {
                ViewBag.Table = table;
                return;
            }
            if (type == TableTypeEnum.Info)
            {
                sysTable = "pa_info_table";
            }
            else if (type == TableTypeEnum.Category)
            {
                sysTable = "pa_category_table";
            }
            else if (type == TableTypeEnum.Sub)
            {
                sysTable = "pa_sub_table";
            }
            else
            {
                return;
            }
            // The table name is bound as parameter @name for the lookup.
            DbContext.SetDbParamter(new { name = table });
            var sysTableInfo = DbContext.QueryFirst(sysTable, "remark,id", "name=@name");
            if (sysTableInfo != null)
            {
                ViewBag.TableRemark = sysTableInfo.Remark;
                ViewBag.Table = table;
            }
            else
            {
                // A table with no entry in its system table stops the page with an exception.
                throw new Exception("表" + table + "不存在!");
            }
        }
    }
}
