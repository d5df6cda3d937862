/*
 * Implements a generic admin CRUD controller for a single database table. The table name comes
 * from the constructor, or else from the "table" query-string value. Each action loads request
 * values into the shared MvcContext.Data and calls an optional hook delegate that subclasses may
 * assign. It then passes MvcContext to a BLL object, created on first use, and returns the result
 * as a view or JSON. Hooks stop an action by setting MvcContext.TipsInfo.State to 0. Add, Edit and
 * Delete run inside a transaction on MvcContext.DbContext, and the table's cache entry is removed
 * after every POST.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class DefaultBaseController : BaseController
    {
        /// MVC上下文

        protected MvcControllerContext MvcContext;

        /// 业务逻辑层

        protected IListBLL ListBll;

        /// 业务逻辑层

        protected AddBLL AddBll;

        /// 业务逻辑层

        protected EditBLL EditBll;

        /// 业务逻辑层

        protected DetailBLL DetailBll;

        /// 业务逻辑层

        protected DeleteBLL DeleteBll;

        /// <summary>
        /// Passed as the last argument to CheckExistsBLL.CheckExists, together with
        /// CheckRepeatFieldDic, by both AddForm and EditForm.
        /// </summary>
        public string CheckExixtsWhere = "";


        /// 返回 Index 视图前执行的操作

        protected Action IndexViewExecuting;

        /// 返回 Add 视图前执行的操作

        protected Action AddViewExecuting;

        /// 返回 Edit 视图前执行的操作

        protected Action EditViewExecuting;

        /// 执行 Add 操作前执行的操作

        protected Action AddExecuting;

        /// 执行 Edit 操作前执行的操作

        protected Action EditExecuting;

        /// 执行 Add 操作后执行的操作

        protected Action AddExecuted;

        /// 执行 Edit 操作后执行的操作

        protected Action EditExecuted;


        /// 执行 Update 操作时执行的操作

        protected Action UpdateListExecuting;


        /// 执行 Delete 操作前执行的操作

        protected Action DeleteExecuting;


        /// 执行 Delete 操作后执行的操作

        protected Action DeleteExecuted;


        /// 执行 ListData 操作前执行的操作

        protected Action ListDataExecuting;


        /// 执行 ListData 操作后执行的操作

        protected Func<IEnumerable<object>, IEnumerable<object>> ListDataExecuted;


        /// 执行 DetailData 操作前执行的操作

        protected Action DetailDataExecuting;

        /// <summary>
        /// Edit GET renders this view, so by default editing reuses the "Add" view unless a
        /// subclass or EditViewExecuting changes the name.
        /// </summary>
        protected string EditViewName = "Add";

        /// <summary>
        /// Holds the empty model in Add GET or the loaded record in Edit GET before it is
        /// serialized to JSON for the view; in Edit it is already set when EditViewExecuting runs.
        /// </summary>
        protected dynamic EditDetailData;

        /// 验证重复判断

        protected Dictionary<string, string> CheckRepeatFieldDic = new Dictionary<string, string>();

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="table">数据表</param>
        /// <param name="directory">视图目录地址</param>
        protected DefaultBaseController(string table, string directory = "")
            : base(directory)
        {
            MvcContext = new MvcControllerContext(null);
            if (!string.IsNullOrEmpty(table))
            {
                MvcContext.Table = table;
            }
            else
            {
                // Falls back to the request's query string, so HttpContext.Current must exist
                // while the controller is built; if "table" is absent, Table stays null.
                table = System.Web.HttpContext.Current.Request.QueryString["table"];
                MvcContext.Table = table;
            }

            MvcContext.From = FromEnum.ManageList;
        }


        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            #region public

            // Copies the user into the view and into MvcContext before base handling, so every BLL
            // call made with MvcContext sees the same user.
            CurrentUser = ViewBag.CurrentUser;
            ViewBag.Uid = CurrentUser.Uid;
            ViewBag.Table = MvcContext.Table;
            MvcContext.CurrentUser = CurrentUser;
            #endregion
            base.OnActionExecuting(context);
        }

        protected override void OnActionExecuted(ActionExecutedContext context)
        {
            // Runs for every POST action, including ones that returned an error, so later reads of
            // this table do not come from a stale cache entry.
            if (context.RequestContext.HttpContext.Request.HttpMethod == "POST")
            {
                if (!string.IsNullOrEmpty(MvcContext.Table))
                {
                    DbCacheHelper.Remove(MvcContext.Table);
                }
            }
            base.OnActionExecuted(context);
        }


        #region Controller中固定方法，请勿删除

        #region Index

        /// 显示首页

        [HttpGet]
        public virtual ActionResult Index()
        {
            // Index replaces Data with the query string, whereas the other GET actions merge the
            // query string into the existing collection.
            MvcContext.Data = Request.QueryString;
            IndexViewExecuting?.Invoke();
            return View();
        }

        #endregion Index

        #region ListData

        /// 列表数据

        [HttpGet]
        [NotCheckMenuItemPermissions]
        public virtual JsonResult ListData()
        {
            MvcContext.Data.Add(Request.QueryString);
            ListDataExecuting?.Invoke();
            // A ListDataExecuting hook that sets State to 0 makes the action return null instead
            // of JSON.
            if (MvcContext.TipsInfo.State == 0)
            {
                return null;
            }
            if (ListBll == null)
            {
                ListBll = new ListBLL();
            }
            // Clears paging before the call, so ListData asks ListBll.List for the list without
            // page information, unlike PageListData.
            MvcContext.PageInfo = null;
            IEnumerable<dynamic> list = ListBll.List(MvcContext);
            if (ListDataExecuted != null)
            {
                list = ListDataExecuted(list);
            }
            return Json(list);
        }

        #endregion ListData

        #region PageListData

        /// 分页列表数据

        [HttpGet]
        [NotCheckMenuItemPermissions]
        public virtual JsonResult PageListData()
        {
            MvcContext.Data.Add(Request.QueryString);
            // Takes the PageInfo reference before the hook and the list call, and sends it back
            // with the list in the JSON reply.
            var page = MvcContext.PageInfo;
            ListDataExecuting?.Invoke();
            if (MvcContext.TipsInfo.State == 0)
            {
                return null;
            }
            if (ListBll == null)
            {
                ListBll = new ListBLL();
            }
            IEnumerable<dynamic> list = ListBll.List(MvcContext);
            if (ListDataExecuted != null)
            {
                list = ListDataExecuted(list);
            }
            return Json(list, page);
        }

        #endregion

        #region PopupDataList

        /// 弹出选择数据

        [HttpGet]
        [NotCheckMenuItemPermissions]
        public virtual JsonResult PopupDataList()
        {
            MvcContext.Data.Add(Request.QueryString);
            if (MvcContext.TipsInfo.State == 0)
            {
                return null;
            }
            PopupDataListBLL bll = new PopupDataListBLL(MvcContext.DbContext);
            string selectStr = "id";
            string name = "name";
            string where = "";
            // Picks the display column and filter by table, e.g. content tables use "title" with
            // "state=1", pa_member uses "username" with "state=1", and unlisted tables use "name"
            // with no filter.
            if (MvcContext.TableType == TableTypeEnum.ContentTable)
            {
                name = "title";
                where = "state=1";
            }
            else if (MvcContext.Table == "pa_site" || MvcContext.Table == "pa_info_table" ||
                MvcContext.Table == "pa_category_table" || MvcContext.Table == "pa_sub_table")
            {
                name = "remark";
            }
            else if (MvcContext.Table == "pa_member")
            {
                name = "username";
                where = "state=1";
            }
            else if (MvcContext.Table == "pa_administrator")
            {
                name = "username";
            }
            else
            {
                name = "name";
            }
            PopupDataSorce model = bll.PopupDataList(MvcContext.Data, MvcContext.Table,
                selectStr, name, MvcContext.ListOrder, true, where);
            return Json(model);
        }

        #endregion PopupDataList

        #region Add

        /// 显示添加页面

        [HttpGet]
        public virtual ActionResult Add()
        {
            MvcContext.Data.Add(Request.QueryString);
            AddViewExecuting?.Invoke();

            if (DetailBll == null)
            {
                DetailBll = new DetailBLL();
            }
            // When Table is null (no constructor value and no query value), the view gets no
            // model.
            if (MvcContext.Table != null)
            {
                EditDetailData = DetailBll.GetEmptyModel(MvcContext.Table, MvcContext.DbContext);
                string model = JsonHelper.JsonParse(EditDetailData);
                return View((object)model);
            }
            return View();
        }

        /// 发布添加

        [HttpPost]
        [ValidateInput(false)]
        public virtual JsonResult Add(FormCollection form)
        {
            // Copies the posted form into a new collection that replaces Data, so query-string
            // values are not merged for POST add or edit.
            NameValueCollection nvc = new NameValueCollection();
            foreach (string key in form.AllKeys)
            {
                nvc.Add(key, form[key]);
            }
            MvcContext.Data = nvc;
            return AddForm(nvc);
        }

        /// 添加
        [NonAction]
        protected virtual JsonResult AddForm(NameValueCollection form)
        {
            var tipsInfo = MvcContext.TipsInfo;
            // Every early return below leaves the using block without calling TransactionCommit,
            // and the context is disposed either way.
            using (DataBaseContext dbContext = MvcContext.DbContext)
            {
                dbContext.TransactionBegin();
                AddExecuting?.Invoke();
                if (tipsInfo.State == 0)
                {
                    return Json(tipsInfo);
                }
                if (AddBll == null)
                {
                    AddBll = new AddBLL();
                }

                CheckExistsBLL bll = new CheckExistsBLL();
                // Add passes 0 where EditForm passes the record id; a State other than 1 returns
                // the check's message without inserting.
                tipsInfo = bll.CheckExists(MvcContext, CheckRepeatFieldDic, 0, MvcContext.Data, CheckExixtsWhere);

                if (tipsInfo.State == 1)
                {
                    tipsInfo = AddBll.Add(MvcContext);
                }
                else
                {
                    return Json(tipsInfo);
                }
                if (tipsInfo.State == 1)
                {
                    // AddExecuted runs inside the open transaction, so any database work it does
                    // is committed together with the insert.
                    AddExecuted?.Invoke();
                }
                else
                {
                    return Json(tipsInfo);
                }
                dbContext.TransactionCommit();
            }
            // Replies with MvcContext.TipsInfo, not with the local result from AddBll.
            tipsInfo = MvcContext.TipsInfo;
            return Json(tipsInfo);
        }

        #endregion Add

        #region Edit

        /// 显示修改页面

        [HttpGet]
        public virtual ActionResult Edit()
        {
            MvcContext.Data.Add(Request.QueryString);

            if (DetailBll == null)
            {
                DetailBll = new DetailBLL();
            }
            EditDetailData = DetailBll.Detail(MvcContext);
            if (EditDetailData == null)
            {
                // Edit GET throws when no record matches the request's id, instead of rendering an
                // empty form.
                throw new Exception("当前id指向的记录不存在，或已被删除！");
            }
            // Runs after the record is loaded, so the hook can change EditDetailData or
            // EditViewName before serialization.
            EditViewExecuting?.Invoke();
            string model = JsonHelper.JsonParse(EditDetailData);
            return View(EditViewName, (object)model);
        }

        /// 发布修改

        [HttpPost]
        [ValidateInput(false)]
        public virtual JsonResult Edit(FormCollection form)
        {
            NameValueCollection nvc = new NameValueCollection();
            foreach (string key in form.AllKeys)
            {
                nvc.Add(key, form[key]);
            }
            MvcContext.Data = nvc;
            return EditForm(nvc);
        }

        /// 修改
        [NonAction]
        protected virtual JsonResult EditForm(NameValueCollection form)
        {
            var tipsInfo = MvcContext.TipsInfo;
            using (DataBaseContext dbContext = MvcContext.DbContext)
            {
                dbContext.TransactionBegin();
                EditExecuting?.Invoke();
                if (tipsInfo.State == 0)
                {
                    return Json(tipsInfo);
                }
                if (EditBll == null)
                {
                    EditBll = new EditBLL();
                }

                // Reads the id from the "Id" form field (capital I), and the parsed value goes to
                // the duplicate check.
                int id = StringHelper.Format<int>(form["Id"], "");
                CheckExistsBLL bll = new CheckExistsBLL();
                tipsInfo = bll.CheckExists(MvcContext, CheckRepeatFieldDic, id, MvcContext.Data, CheckExixtsWhere);
                if (tipsInfo.State == 1)
                {
                    tipsInfo = EditBll.Edit(MvcContext);
                }
                else
                {
                    return Json(tipsInfo);
                }
                if (tipsInfo.State == 1)
                {
                    EditExecuted?.Invoke();
                }
                else
                {
                    return Json(tipsInfo);
                }
                // Commit is reached only when the hook, the duplicate check, EditBll.Edit and
                // EditExecuted all leave State at 1.
                dbContext.TransactionCommit();
            }
            tipsInfo = MvcContext.TipsInfo;
            return Json(tipsInfo);
        }

        #endregion Edit

        #region Delete

        /// 发布删除

        [HttpPost]
        public virtual JsonResult Delete(FormCollection form)
        {
            // Delete merges the form into the existing Data instead of replacing it as Add and
            // Edit do.
            MvcContext.Data.Add(form);
            var tipsInfo = MvcContext.TipsInfo;
            using (MvcContext.DbContext)
            {
                MvcContext.DbContext.TransactionBegin();
                DeleteExecuting?.Invoke();
                if (tipsInfo.State == 0)
                {
                    return Json(tipsInfo);
                }

                if (tipsInfo.State == 0)
                {
                    return Json(tipsInfo);
                }
                if (DeleteBll == null)
                {
                    DeleteBll = new DeleteBLL();
                }
                // Takes the id list from "ids", falling back to "id"; the result is split on
                // commas below.
                string ids = StringHelper.Unique<int>(form["ids"], "", true);
                if (string.IsNullOrEmpty(ids))
                {
                    ids = StringHelper.Unique<int>(form["id"], "", true);
                }
                if (!string.IsNullOrEmpty(ids))
                {
                    string[] idsArr = ids.Split(',');
                    for (int i = 0; i < idsArr.Length; i++)
                    {
                        // Deletes one id at a time through Data["id"], e.g. ids "3,5" sets "3",
                        // deletes it, runs DeleteExecuted, then does the same for "5".
                        MvcContext.Data["id"] = idsArr[i];
                        tipsInfo = DeleteBll.Delete(MvcContext);
                        // Stops at the first failed delete; DeleteExecuted runs only after each
                        // successful one, while Data["id"] still holds that id.
                        if (tipsInfo.State != 1)
                        {
                            break;
                        }
                        DeleteExecuted?.Invoke();
                    }
                }
                // Commits only when the last result is 1; with no ids, the commit depends on the
                // State left after DeleteExecuting.
                if (tipsInfo.State == 1)
                {
                    MvcContext.DbContext.TransactionCommit();
                }
            }
            tipsInfo = MvcContext.TipsInfo;
            return Json(tipsInfo);
        }

        #region Transfer

        /// 显示转移页面

        [CheckTable(NoCheck = true)]
        [HttpGet]
        public ActionResult Transfer()
        {
            // Returns the view without a model and marks the action so CheckTable skips its check.
            return View();
        }

        #endregion Transfer

        #endregion Delete

        #endregion Controller中固定方法，请勿删除
    }
}
