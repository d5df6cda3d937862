/*
 * Runs the generic admin endpoints for one table: list, paged list, popup selection, add, edit and
 * delete. The table comes from the subclass constructor, or from the "table" query string when the
 * constructor gets none. Each action loads request values into the shared MvcContext, calls
 * optional hook delegates a subclass may assign, and passes the context to BLL objects created on
 * first use. A hook reports refusal by putting MvcContext.TipsInfo into the error state, which the
 * action checks right after the hook. Add, edit and delete run in a transaction on
 * MvcContext.DbContext that is committed only on success, and every POST clears the program cache
 * for the table after the action.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 后台控制器基类
    /// </summary>
    public class DefaultBaseController : BaseController
    {
        /// <summary>
        /// 一般资料高级功能（搜索、列表、增、删、改、详情）执行时的上下文环境
        /// </summary>
        protected MvcControllerContext MvcContext;

        /// <summary>
        /// 列表高级功能实例
        /// </summary>
        protected IListBLL ListBll;

        /// <summary>
        /// 增加高级功能实例
        /// </summary>
        protected AddBLL AddBll;

        /// <summary>
        /// 编辑高级功能实例
        /// </summary>
        protected EditBLL EditBll;

        /// <summary>
        /// 详情高级功能实例
        /// </summary>
        protected DetailBLL DetailBll;

        /// <summary>
        /// 删除高级功能实例
        /// </summary>
        protected DeleteBLL DeleteBll;

        /// <summary>
        /// 要检查的添加重复项
        /// state=1&"name,title";
        /// state=2&"name,title";
        /// </summary>
        protected Dictionary<string, string> CheckRepeatFieldDic = new Dictionary<string, string>();

        /// <summary>
        /// 验证是否含须是否存在时 要排除的数据
        /// state=1&where=CID!=123
        /// state=2&where=CID!=455
        /// </summary>
        public string CheckExixtsWhere = "";

        /// <summary>
        /// 最后输出到页面编辑窗口时的视图名
        /// </summary>
        protected string EditViewName = "Add";

        /// <summary>
        /// “资料列表”页 执行前
        /// </summary>
        protected Action IndexViewExecuting;

        /// <summary>
        ///  “增加资料” 页 执行前
        /// </summary>
        protected Action AddViewExecuting;

        /// <summary>
        /// “编辑资料” 页 执行前
        /// </summary>
        protected Action EditViewExecuting;

        /// <summary>
        /// “添加表单” 前
        /// </summary>
        protected Action AddExecuting;

        /// <summary>
        /// “编辑表单” 前
        /// </summary>
        protected Action EditExecuting;

        /// <summary>
        /// “添加表单” 后
        /// </summary>
        protected Action AddExecuted;

        /// <summary>
        /// “编辑表单” 后
        /// </summary>
        protected Action EditExecuted;

        /// <summary>
        /// “修改列表（如置顶，推荐，审核）” 前
        /// </summary>
        protected Action UpdateListExecuting;

        /// <summary>
        /// “删除” 执行前
        /// </summary>
        protected Action DeleteExecuting;

        /// <summary>
        /// “删除” 执行后
        /// </summary>
        protected Action DeleteExecuted;

        /// <summary>
        /// "资料列表数据" 执行前
        /// </summary>
        protected Action ListDataExecuting;

        /// <summary>
        /// "资料列表数据" 执行后
        /// </summary>
        protected Func<IEnumerable<dynamic>, IEnumerable<dynamic>> ListDataExecuted;

        /// <summary>
        /// “资料详情数据和【编辑资料】窗口数据”执行前
        /// </summary>
        protected Action DetailDataExecuting;

        /// <summary>
        /// 编辑窗口的数据
        /// </summary>
        protected dynamic EditDetailData;

        /// <summary>
        /// 默认后台控制器基类
        /// </summary>
        /// <param name="table">表名</param>
        /// <param name="directory">区域名</param>
        protected DefaultBaseController(string table, string directory = "") : base(directory)
        {
            MvcContext = new MvcControllerContext(null);

            // An empty or null table argument falls back to the current request's query string, so
            // the controller must be built during a request; if "table" is missing there too,
            // Table is null and Add() renders its view with no model.
            if (!string.IsNullOrEmpty(table))
            {
                MvcContext.Table = table;
            }
            else
            {
                table = HttpContext.Current.Request.QueryString["table"];
                MvcContext.Table = table;
            }

            MvcContext.From = FromEnum.Mvc;
        }

        /// <summary>
        /// 操作（Action）执行前
        /// </summary>
        /// <param name="context">操作（Action）执行前的上下文</param>
        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            //从ViewBag取得当前登录帐户的信息
            CurrentUser = ViewBag.CurrentUser;
            // This depends on ViewBag.CurrentUser being set before this override runs; if it is
            // null, reading Uid fails. The values go into ViewBag and MvcContext before
            // base.OnActionExecuting, so the base class and the action already see them.
            ViewBag.Uid = CurrentUser.Uid;
            ViewBag.Table = MvcContext.Table;
            MvcContext.CurrentUser = CurrentUser;
            base.OnActionExecuting(context);
        }

        /// <summary>
        /// 操作（Action）执行后
        /// </summary>
        /// <param name="context">操作（Action）执行后的上下文</param>
        protected override void OnActionExecuted(ActionExecutedContext context)
        {
            //程序缓存删除
            if (context.RequestContext.HttpContext.Request.HttpMethod == "POST" && !string.IsNullOrEmpty(MvcContext.Table))
            {
                //删除可能和表相关的程序缓存
                DbCacheHelper.Remove(MvcContext.Table);
            }

            base.OnActionExecuted(context);
        }

        /// <summary>
        /// 资料管理-列表页
        /// </summary>
        /// <returns>视图</returns>
        [HttpGet]
        public virtual ActionResult Index()
        {
            // Data is replaced by the request's query collection itself rather than merged, so
            // IndexViewExecuting reads the query values through MvcContext.Data.
            MvcContext.Data = Request.QueryString;
            IndexViewExecuting?.Invoke();
            return View();
        }

        /// <summary>
        /// 获取资料表的数据
        /// </summary>
        /// <returns>资料表的数据</returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public virtual JsonResult ListData()
        {
            // NameValueCollection.Add appends values, so a key that Data already holds ends up
            // with both values joined by commas when read through the indexer.
            MvcContext.Data.Add(Request.QueryString);

            ListDataExecuting?.Invoke();

            // Returning null from an MVC action produces an empty response, so a hook that sets
            // the error state stops the query and sends no body.
            if (MvcContext.TipsInfo.State == (int)TipsState.Error)
            {
                return null;
            }

            // A subclass can assign its own IListBLL before this point; otherwise the default
            // ListBLL is created once and kept for the rest of the request.
            if (ListBll == null)
            {
                ListBll = new ListBLL();
            }

            // Clearing PageInfo is what separates this action from PageListData, which keeps
            // PageInfo and sends it along with the rows.
            MvcContext.PageInfo = null;
            var list = ListBll.List(MvcContext);

            //执行行数据过滤
            if (ListDataExecuted != null)
            {
                // The delegate's return value replaces the rows, so it can drop, reorder or
                // reshape them before they are serialized.
                list = ListDataExecuted(list);
            }

            return Json(list);
        }

        /// <summary>
        /// 获取资料表的数据
        /// </summary>
        /// <returns>资料表的数据</returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public virtual JsonResult PageListData()
        {
            MvcContext.Data.Add(Request.QueryString);

            // pageInfo is read before ListDataExecuting runs, so if the hook assigns a new object
            // to MvcContext.PageInfo, the response still carries the earlier one.
            var pageInfo = MvcContext.PageInfo;
            ListDataExecuting?.Invoke();

            if (MvcContext.TipsInfo.State == (int)TipsState.Error)
            {
                return null;
            }

            if (ListBll == null)
            {
                ListBll = new ListBLL();
            }

            var list = ListBll.List(MvcContext);

            //执行行数据过滤
            if (ListDataExecuted != null)
            {
                list = ListDataExecuted(list);
            }

            return Json(list, pageInfo);
        }

        /// <summary>
        /// 通用选择数据接口
        /// </summary>
        /// <returns>JSON格式的数据集合</returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public virtual JsonResult PopupDataList()
        {
            MvcContext.Data.Add(Request.QueryString);

            // No hook runs in this action, so this check only catches an error state that TipsInfo
            // already had when the action began.
            if (MvcContext.TipsInfo.State == (int)TipsState.Error)
            {
                return null;
            }

            var popupDataListBLL = new PopupDataListBLL(MvcContext.DbContext);
            //默认情况
            string key = "id", value = "name",where = ""; 

            // The channel-type check comes first, so a channel table shows "title" and only rows
            // with state=1 even if its name matches a later branch. Example: pa_member shows
            // "username" filtered by state=1, pa_administrator shows "username" with no filter,
            // the four configuration tables show "remark", and any other table shows "name". The
            // key is "id" in every case.
            if (MvcContext.TableType==TableTypeEnum.Channle)
            {
                value = "title";
                where = "state=1";
            }
            else if (MvcContext.Table == "pa_site" || MvcContext.Table == "pa_info_table" || MvcContext.Table == "pa_category_table" || MvcContext.Table == "pa_sub_table")
            {
                value = "remark";
            }
            else if (MvcContext.Table == "pa_member")
            {
                value = "username";
                where = "state=1";
            }
            else if(MvcContext.Table == "pa_administrator")
            {
                value = "username";
            }
            else
            {
                value = "name";
            }

            // The query values in Data and the table's ListOrder go to the popup query together
            // with the key, display field and filter chosen above.
            var list = popupDataListBLL.PopupDataList(MvcContext.Data, MvcContext.Table, key, value, MvcContext.ListOrder, true, where);
            return Json(list);
        }

        /// <summary>
        /// 增加资料-显示页
        /// </summary>
        /// <returns>视图</returns>
        [HttpGet]
        public virtual ActionResult Add()
        {
            MvcContext.Data.Add(Request.QueryString);

            // AddViewExecuting runs before the empty model is built, so it can change Data or
            // Table but cannot see EditDetailData for this request.
            AddViewExecuting?.Invoke();

            if (DetailBll == null)
            {
                DetailBll = new DetailBLL();
            }

            // The empty model for the table is serialized to a JSON string; the cast to object
            // makes MVC treat that string as the view model, not as a view name.
            if (MvcContext.Table != null)
            {
                EditDetailData = DetailBll.GetEmptyModel(MvcContext.Table, MvcContext.DbContext);
                string jsonData = JsonHelper.JsonParse(EditDetailData);
                return View((object)jsonData);
            }

            return View();
        }

        /// <summary>
        /// 增加资料-提交
        /// </summary>
        /// <param name="form">表单</param>
        /// <returns>JSON</returns>
        [ValidateInput(false)]
        [HttpPost]
        public virtual JsonResult Add(FormCollection form)
        {
            // Each posted key is copied into a new collection that replaces MvcContext.Data
            // entirely. A key posted several times is stored as one comma-joined value.
            var collection = new NameValueCollection();
            foreach (string key in form.AllKeys)
            {
                collection.Add(key, form[key]);
            }

            MvcContext.Data = collection;
            return AddForm(collection);
        }

        /// <summary>
        /// 增加数据
        /// </summary>
        /// <param name="form">表单</param>
        /// <returns>JSON</returns>
        [NonAction]
        protected virtual JsonResult AddForm(NameValueCollection form)
        {
            // result holds the object that is in MvcContext.TipsInfo on entry, so the check after
            // AddExecuting sees state changes the hook makes on that object.
            var result = MvcContext.TipsInfo;
            // Every early return leaves the block without TransactionCommit. The using statement
            // disposes the context on each exit path.
            using (var db = MvcContext.DbContext)
            {
                //开始事务
                db.TransactionBegin();

                AddExecuting?.Invoke();

                if (result.State == (int)TipsState.Error)
                {
                    return Json(result);
                }

                if (AddBll == null)
                {
                    AddBll = new AddBLL();
                }

                var checkExists = new CheckExistsBLL();
                // Adding passes 0 as the record id, while EditForm passes the record's own id. The
                // fields to check come from CheckRepeatFieldDic and the extra filter from
                // CheckExixtsWhere, both set by the subclass.
                result = checkExists.CheckExists(MvcContext, CheckRepeatFieldDic, 0, MvcContext.Data, CheckExixtsWhere);

                if (result.State == (int)TipsState.Success)
                {
                    result = AddBll.Add(MvcContext);
                }
                else
                {
                    return Json(result);
                }

                if (result.State == (int)TipsState.Success)
                {
                    // AddExecuted runs inside the open transaction and before the commit, so
                    // database work it does on the same context is committed with the new record.
                    AddExecuted?.Invoke();
                }
                else
                {
                    return Json(result);
                }

                db.TransactionCommit();
            }

            // The response is read again from MvcContext.TipsInfo, not from the local result, so
            // it reports whatever the add or the AddExecuted hook left there.
            result = MvcContext.TipsInfo;
            return Json(result);
        }

        /// <summary>
        /// 编辑资料-显示
        /// </summary>
        /// <returns>视图</returns>
        [HttpGet]
        public virtual ActionResult Edit()
        {
            MvcContext.Data.Add(Request.QueryString);
            var result = MvcContext.TipsInfo;

            if (DetailBll == null)
            {
                DetailBll = new DetailBLL();
            }

            // If no record matches the current context, an exception is thrown, so a missing or
            // deleted id ends the request with an error instead of a view.
            EditDetailData = DetailBll.Detail(MvcContext);

            if (EditDetailData == null)
            {
                throw new Exception("当前id指向的记录不存在，或已被删除！");
            }

            // The hook runs after the record is loaded and before it is serialized, so it can
            // change EditDetailData or EditViewName. EditViewName defaults to "Add", which makes
            // editing reuse the add view.
            EditViewExecuting?.Invoke();
            string jsonData = JsonHelper.JsonParse(EditDetailData);
            return View(EditViewName, (object)jsonData);
        }

        /// <summary>
        /// 编辑资料-提交
        /// </summary>
        /// <param name="form">表单</param>
        /// <returns>JSON</returns>
        [ValidateInput(false)]
        [HttpPost]
        public virtual JsonResult Edit(FormCollection form)
        {
            var collection = new NameValueCollection();
            foreach (string key in form.AllKeys)
            {
                collection.Add(key, form[key]);
            }

            MvcContext.Data = collection;
            return EditForm(collection);
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="form">表单</param>
        /// <returns>JSON</returns>
        [NonAction]
        protected virtual JsonResult EditForm(NameValueCollection form)
        {
            var result = MvcContext.TipsInfo;
            using (var db = MvcContext.DbContext)
            {
                //开始事务
                db.TransactionBegin();

                EditExecuting?.Invoke();

                if (result.State == (int)TipsState.Error)
                {
                    return Json(result);
                }

                if (EditBll == null)
                {
                    EditBll = new EditBLL();
                }

                // A new NameValueCollection compares keys without regard to case, so a posted "id"
                // field is found under "Id" as well.
                int id = form["Id"].Format<int>("");

                var checkExists = new CheckExistsBLL();
                // Passing the record's own id, unlike the 0 used in AddForm, lets the repeat check
                // treat the record being edited differently from other records.
                result = checkExists.CheckExists(MvcContext, CheckRepeatFieldDic, id, MvcContext.Data, CheckExixtsWhere);

                if (result.State == (int)TipsState.Success)
                {
                    result = EditBll.Edit(MvcContext);
                }
                else
                {
                    return Json(result);
                }

                if (result.State == (int)TipsState.Success)
                {
                    // EditExecuted runs inside the open transaction and before the commit, just as
                    // AddExecuted does for adding.
                    EditExecuted?.Invoke();
                }
                else
                {
                    return Json(result);
                }

                db.TransactionCommit();
            }

            result = MvcContext.TipsInfo;
            return Json(result);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="form">表单</param>
        /// <returns>JSON</returns>
        [HttpPost]
        public virtual JsonResult Delete(FormCollection form)
        {
            MvcContext.Data.Add(form);
            var result = MvcContext.TipsInfo;
            using (var db = MvcContext.DbContext)
            {
                //开始事务
                MvcContext.DbContext.TransactionBegin();

                DeleteExecuting?.Invoke();

                if (result.State == (int)TipsState.Error)
                {
                    return Json(result);
                }

                if (DeleteBll == null)
                {
                    DeleteBll = new DeleteBLL();
                }

                //批量删除
                string ids = form["ids"].Unique<int>("", true);

                if (string.IsNullOrEmpty(ids))
                {
                    // The single "id" field is read only when "ids" yields nothing, so a batch
                    // value takes priority over a single id.
                    ids = form["id"].Unique<int>("", true);
                }

                if (!string.IsNullOrEmpty(ids))
                {
                    // Example: ids "3,7" sets Data["id"] to "3" and deletes it, runs
                    // DeleteExecuted, then does the same for "7". Setting the indexer replaces any
                    // id merged from the form, so each call sees exactly one id.
                    string[] arr = ids.Split(',');

                    for (int i = 0; i < arr.Length; i++)
                    {
                        MvcContext.Data["id"] = arr[i];
                        result = DeleteBll.Delete(MvcContext);

                        // The loop stops at the first failure. DeleteExecuted runs once after each
                        // successful row, not once for the whole batch.
                        if (result.State != (int)TipsState.Success)
                        {
                            break;
                        }

                        DeleteExecuted?.Invoke();
                    }
                }

                // When no ids were posted, result is still the object from entry, so whether the
                // transaction commits depends only on its state.
                if (result.State == (int)TipsState.Success)
                {
                    //表单递交
                    MvcContext.DbContext.TransactionCommit();
                }
            }

            result = MvcContext.TipsInfo;
            return Json(result);
        }

        /// <summary>
        /// 数据转移页面
        /// </summary>
        /// <returns>视图</returns>
        [HttpGet]
        [CheckTable(NoCheck = true)]
        public ActionResult Transfer()
        {
            // Transfer loads no data and calls no hooks; it only renders its view.
            return View();
        }
    }
}
