/*
 * Manages the site's column tree in the admin area on top of a generic base controller, which gets
 * the column table plus hooks wired in the constructor. Add and edit posts arrive as four
 * dictionaries: column fields, content settings, template settings and SEO settings. The column
 * fields are checked by BeforeExecute and saved by the base add or edit. The other three
 * dictionaries wait in fields until the SetRelative hook stores them under the saved column id.
 * View hooks fill the ViewBag with site filters, expanded tree keys, parent or related settings
 * and type labels. After every POST action the three settings caches are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.BLL;
using System.Collections.Specialized;
using System.Web.Routing;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [CurrentSite]
    public class ColumnController : DefaultBaseController
    {
        /// <summary>
        /// Created at the start of each SetListData call and read by SetColumnType for data-column
        /// labels; it is null until a list has been loaded.
        /// </summary>
        InfoTableBLL _InfoTableBLL;
        /// <summary>
        /// 模板设置
        /// </summary>
        Dictionary<string, object> templateDictionary;
        /// <summary>
        /// seo设置
        /// </summary>
        Dictionary<string, object> seoDictionary;
        /// <summary>
        /// 栏目
        /// </summary>
        Dictionary<string, object> columnDictionary;
        /// <summary>
        /// 栏目内容
        /// </summary>
        Dictionary<string, object> columnContentDictionary;

        public ColumnController()
            : base("pa_column", "Website")
        {
            // Tells the base controller that the table is a tree with attachments and custom
            // fields, listed by xuhao ascending.
            MvcContext.IsMultilevelTable = true;
            MvcContext.IncludeAttachments = true;
            MvcContext.IncludeCustomField = true;
            MvcContext.ListOrder = "xuhao asc";
            // The two view hooks use += so they are added to any handler already attached; the
            // other hooks are assigned and replace whatever was set before.
            AddViewExecuting += GetParentSet;
            ListDataExecuting = GetWhere;
            // SetRelative reads the dictionaries stored by ColumnAdd or ColumnEdit, so after add
            // or edit it only has data when one of those actions filled the fields earlier in the
            // same request.
            AddExecuted = SetRelative;
            EditExecuted = SetRelative;
            DeleteExecuting = DeleteRelative;
            EditViewExecuting += GetRelative;
            ListDataExecuted = SetListData;
            IndexViewExecuting = getExpandKeys;
        }

        #region 展开指定栏目

        /// <summary>
        /// Sets ViewBag.ExpandKeys to the ancestors of the requested column followed by the column
        /// itself, so the index tree opens down to it; for example, column 12 under 5 under 1 gives
        /// keys for 1, 5 and 12.
        /// </summary>
        private void getExpandKeys()
        {
            //展开指定栏目
            Int32 unfoldId = Request.QueryString["unfoldId"].Format<int>();
            // Nothing is set when unfoldId is missing or not positive, and the tree keeps its
            // default state.
            if (unfoldId > 0)
            {
                IEnumerable<object> columnlist = new ColumnBLL(MvcContext.DbContext).GetList();
                string parentIds = CommonDataHelper.GetParentIds(columnlist, unfoldId);
                parentIds = parentIds + "," + unfoldId;
                ViewBag.ExpandKeys = parentIds.Unique<int>();
            }
        }

        #endregion

        #region 内容设置

        /// <summary>
        /// 内容设置
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ViewResult ContentSet()
        {
            int columnid = Request.QueryString["id"].Format<int>();
            var bll = new ColumnBLL(MvcContext.DbContext);
            // An unknown id renders the Error view instead of an empty settings form.
            if (!bll.IsExists(columnid))
            {
                return View("Error", (object)"无效的Id参数");
            }
            ViewBag.ColumnId = columnid;
            // Fills ViewBag.ContentSet, SeoSet and TemplateSet from the stored rows of this
            // column.
            GetRelativeSet(columnid);
            // A column without a content row gets the empty model, so the form still lists the fields.
            ViewBag.ContentSet = ViewBag.ContentSet ?? JsonHelper.JsonParse<object>(new ColumnContentSetBLL(MvcContext.DbContext).getEmptyModel());
            return View();
        }

        /// <summary>
        /// 内容设置
        /// </summary>
        /// <returns></returns>   
        [HttpPost]
        public JsonResult ContentSet(int columnId, Dictionary<string, object> columnContent, Dictionary<string, object> seoSet)
        {
            TipsInfo tipsinfo = new TipsInfo();
            
            var columnbll = new ColumnBLL(MvcContext.DbContext);
            // The column must exist before anything is written; otherwise State 0 and a message
            // are returned with no save.
            if (!columnbll.IsExists(columnId)) {
                tipsinfo.State = 0;
                tipsinfo.Msg = "无效的栏目Id";
                return Json(tipsinfo);
            }
            var db = MvcContext.DbContext;
            // These fields are not read again in this action, because the saves below take the
            // dictionaries directly.
            seoDictionary = seoSet;
            columnContentDictionary = columnContent;

            // SEO settings are saved first and their result is dropped; the JSON reply carries
            // only the result of the content-settings save.
            new ColumnSeoSetBLL(db).Set(seoDictionary.FormatNameValueCollection(), columnId);
            return Json(new ColumnContentSetBLL(db).Set(columnContentDictionary.FormatNameValueCollection(), MvcContext.CurrentUser, columnId));
        }

        #endregion

        #region 增加

        [HttpPost]
        public JsonResult ColumnAdd(Dictionary<string, object> column, Dictionary<string, object> columnContent, Dictionary<string, object> templateSet, Dictionary<string, object> seoSet)
        {
            templateDictionary = templateSet;
            seoDictionary = seoSet;
            columnDictionary = column;
            columnContentDictionary = columnContent;
            // The column dictionary becomes a NameValueCollection, which the base save and the
            // validation read.
            var form = columnDictionary.FormatNameValueCollection();
            MvcContext.Data = form;
            BeforeExecute(form);
            // State 1 means BeforeExecute found no conflict; any other state is returned as is and
            // nothing is saved.
            if (MvcContext.TipsInfo.State == 1)
            {
                int  columnType = form["columnType"].Format<int>();
                string names = form["name"].Format<string>();

                string path = form["path"].Format<string>();
                int startNum = form["xuhao"].Format<int>();
                // Batch add: if the type is not 0 and the name holds line breaks, each non-blank
                // line becomes its own column. For example, names "A\nB\n\nC" with path "news" and
                // xuhao 10 give A as news_1/10, B as news_2/11 and C as news_3/12.
                if (columnType>0 && names.Contains("\n"))
                {
                    var tip = new TipsInfo();
                    var nameArray = names.Split('\n');
                    int z = 1;
                    foreach (var v in nameArray)
                    {
                        // Blank lines are skipped without moving the path suffix or the order
                        // number, so suffixes stay continuous.
                        if (!String.IsNullOrWhiteSpace(v))
                        {

                            // Trim also drops the carriage return that a Windows line break leaves
                            // before the '\n' split point.
                            form["name"] = v?.Trim();
                            form["path"] = path + "_" + z;
                            form["xuhao"] = startNum.ToString();
                            // The result of each AddForm call is discarded, so the batch reply is
                            // the new, untouched TipsInfo from above and not the outcome of any
                            // single save.
                            AddForm(form);
                            z++;
                            startNum++;
                        }
                    }
                    return Json(tip);
                }
                // A single name goes through one AddForm call, and its result is returned.
                return AddForm(form);
            }
            return Json(MvcContext.TipsInfo);
        }

        #endregion

        #region 编辑
        /// <summary>
        /// Follows the same steps as ColumnAdd but makes one EditForm call with no batch splitting.
        /// </summary>
        [HttpPost]
        public JsonResult ColumnEdit(Dictionary<string, object> column, Dictionary<string, object> columnContent, Dictionary<string, object> templateSet, Dictionary<string, object> seoSet)
        {
            templateDictionary = templateSet;
            seoDictionary = seoSet;
            columnDictionary = column;
            columnContentDictionary = columnContent;
            var form = columnDictionary.FormatNameValueCollection();
            MvcContext.Data = form;
            BeforeExecute(form);
            if (MvcContext.TipsInfo.State == 1)
            {
                return EditForm(form);
            }
            return Json(MvcContext.TipsInfo);
        }

        #endregion

        #region 清除相关表无效数据

        [HttpPost]
        public JsonResult clearRelativeInvalidate()
        {
            // The reply is the context's current TipsInfo; this action does not change it.
            var db = MvcContext.DbContext;
            ColumnBLL bll = new ColumnBLL(db);
            bll.ClearRelativeInvalidate();
            return Json(MvcContext.TipsInfo);
        }

        #endregion
        #region 重写执行完成

        /// <summary>
        /// 重写
        /// </summary>
        /// <param name="context"></param>
        protected override void OnActionExecuted(ActionExecutedContext context)
        {
            // Runs after every POST action, including ones rejected by validation, so the
            // template, content and SEO caches never keep values older than a write made through
            // this controller.
            if (context.RequestContext.HttpContext.Request.HttpMethod == "POST")
            {
                var db = MvcContext.DbContext;
                new ColumnTemplateSetBLL(db).RemoveCache();
                new ColumnContentSetBLL(db).RemoveCache();
                new ColumnSeoSetBLL(db).RemoveCache();
            }
            base.OnActionExecuted(context);
        }

        #endregion

        #region 栏目的批量设置
        /// <summary>
        /// 栏目的批量设置
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SetMultiple()
        {
            return View();
        }
        [HttpPost]
        public JsonResult SetMultiple(FormCollection form)
        {
            var db = MvcContext.DbContext;
            var bll = new ColumnSetMultipleBLL(db);
            // The result of the multi-column update is serialized to JSON unchanged.
            var validata = bll.Set(form);
            return Json(validata);
        }
        #endregion

        #region 获取栏目树
        /// <summary>
        /// 获取栏目树
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public ActionResult GetColumnTree()
        {
            var request = Request.QueryString;
            var tableId=request["tableId"].Format<int>();//要关联列表ID
            string froms = request["from"].Format<string>();

            // The "from" value is matched exactly; "guest" and "member" select their types, and
            // any other value, including a missing one, keeps FromEnum.After.
            var fromType = FromEnum.After;
            switch (froms)
            {
                case "guest":
                    fromType = FromEnum.Guest;
                    break;
                case "member":
                    fromType = FromEnum.Member;
                    break;
            }

            var db = MvcContext.DbContext;
            var bll = new ColumnBLL(db);
            // The options depend on the related table id, the current user and where the request
            // comes from.
            var options = bll.GetInfoColumnOptions(tableId,MvcContext.CurrentUser, fromType);
            return Json(options);
        }
        #endregion

        #region 获取栏目类型筛选条件
        /// <summary>
        /// 获取栏目类型筛选条件
        /// </summary>
        void GetWhere()
        {
            // Without a siteId in the query the list is limited to the current site; for example,
            // a current site of 3 gives the condition "siteId=3".
            string siteWhere = "";
            int siteId = Request.QueryString["siteId"].Format<int>();
            if (siteId == 0)
            {
                siteId = ViewBag.CurrentSiteId;
            }
            // The condition is built from an int, so only digits from the query reach the SQL
            // text.
            siteWhere = "siteId="+siteId.ToString();
            MvcContext.SqlCondition = siteWhere;
        }
        #endregion

        #region 前置处理
        void BeforeExecute(NameValueCollection form)
        {
            MvcContext.Data = form;

            string action = RouteData.Values["action"].ToString();
            string columnPath = form["path"];

            // Columns of type "0" skip the path uniqueness check and the home-page check.
            if (form["columnType"] == "0") { return;}
            // A non-empty path must be unique, and the uniqueness check is limited to the same
            // site by CheckExixtsWhere below.
            if (!String.IsNullOrEmpty(columnPath)) { CheckRepeatFieldDic.Add("path", "访问路径"); }
            var siteId = form["siteId"].Format<int>();
            CheckExixtsWhere = "siteId="+siteId;
            
            TipsInfo info = MvcContext.TipsInfo;
            var columnId = form["id"].Format<int>();
            var type = form["columnType"].Format<int>();
            // A site may have only one home column; the form's own id is passed along with the
            // site so HasHomeColumn can tell whether another column already holds that role.
            if (type == (int)ColumnTypeEnum.Home)
            {
                var db = MvcContext.DbContext;
                var columnBLL = new ColumnBLL(db);
                bool hasHomeColumn=columnBLL.HasHomeColumn(siteId, columnId);
                if (hasHomeColumn)
                {
                    // State 0 makes ColumnAdd and ColumnEdit return this message instead of
                    // saving.
                    info.State = 0;
                    info.Msg = "首页栏目已经存在,请重新选择栏目类型！";
                }
            }
        }

        #endregion

        #region 获取上级栏目设置

        /// <summary>
        /// When the add view is opened under a parent, the new column takes over the parent's
        /// table, type, cache solution and template settings, and starts with an empty
        /// content-settings model.
        /// </summary>
        void GetParentSet()
        {
            int parentId = Request.QueryString["parentId"].Format<int>();
            if (parentId > 0)
            {
                var db = MvcContext.DbContext;
                var bll = new ColumnBLL(db);
                var parentModel = bll.GetParentData(parentId);
                if (parentModel != null)
                {
                    ViewBag.TableId = parentModel.TableId;
                    ViewBag.ColumnType = parentModel.ColumnType;
                    ViewBag.ParentId = parentId;
                    ViewBag.HttpcacheSolutionId = parentModel.HttpcacheSolutionId;
                    ViewBag.ContentSet = JsonHelper.JsonParse<object>(new ColumnContentSetBLL(db).getEmptyModel());//获取栏目内容设置表的空模板
                    ViewBag.TemplateSet = JsonHelper.JsonParse<object>(new ColumnTemplateSetBLL(db).Get(parentId, false));
                }
            }

        }
        #endregion

        #region 获取关联的详细数据
        /// <summary>
        /// 获取关联的详细数据
        /// </summary>
        void SetRelative()
        {
            // A positive DetailId is the id that add or edit has just saved; with no id, none of
            // the side settings are written.
            int detailId = MvcContext.DetailId;
            if (detailId > 0)
            {
                var db = MvcContext.DbContext;
                // Template, content and SEO settings are each added or updated for the saved
                // column from the dictionaries stored by the calling action.
                new ColumnTemplateSetBLL(db).Set(templateDictionary.FormatNameValueCollection(), detailId);//添加或编辑关联表
                new ColumnContentSetBLL(db).Set(columnContentDictionary.FormatNameValueCollection(), MvcContext.CurrentUser, detailId);
                new ColumnSeoSetBLL(db).Set(seoDictionary.FormatNameValueCollection(), detailId);
                //清除栏目URL地址缓存
                WebUrlBuildBLL.RemoveColumnUrlDicKey(detailId);
            }
        }
        #endregion

        #region 处理栏目列表数据
        /// <summary>
        /// 处理栏目列表数据
        /// </summary>
        /// <param name="list"></param>
        IEnumerable<object> SetListData(IEnumerable<object> list)
        {
            // Adds a _ColumnType label to every node in place, recursing into Children, and
            // returns the same list object.
            var db = MvcContext.DbContext;
            _InfoTableBLL = new InfoTableBLL(db);
            foreach (dynamic item in list)
            {
                SetColumnType(item);
                // Each item has to be a dynamic object that is also a string-keyed dictionary, as
                // in the rows built by the base list.
                var itemDic = (IDictionary<String, Object>)item;
                if (itemDic.ContainsKey("Children"))
                {
                    var children = item.Children;
                    if (children != null)
                    {
                        SetListData((IEnumerable<Object>)children);
                    }
                }
            }
            return list;
        }
        #endregion

        #region 获取栏目访问路径下拉框选项
        /// <summary>
        /// 获取栏目访问路径下拉框选项
        /// </summary>
        /// <returns></returns>
        [NotCheckMenuItemPermissions]
        [HttpGet]
        public JsonResult GetColumnPathOptions()
        {
            // The value is a comma-separated id list passed through Unique<int>; each piece is
            // then parsed with int.Parse, so only integer text may reach the Split.
            var value =Request.QueryString["value"].Format<string>().Unique<int>();
            if (!String.IsNullOrEmpty(value))
            {
                var ids = value.Split(',').Select(item => { return int.Parse(item); });
                var bll = new ColumnBLL(MvcContext.DbContext);
                return Json(bll.getColumnPathOption(ids,true));
            }
            // An empty value yields an empty JSON array instead of an error.
            return Json(new List<Object>());
        }
        #endregion

        #region 获取栏目弹出表
        /// <summary>
        /// 获取栏目弹出表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public override JsonResult PopupDataList()
        {
            var popData = new PopupDataSorce();
            int siteId = Request.QueryString["siteId"].Format<int>();
            // A missing or non-positive siteId falls back to the current site, the same fallback
            // GetWhere uses.
            if (siteId <= 0)
            {
                siteId = ViewBag.CurrentSiteId;
            }
            // The column-type filter is passed to GetPopupOptions as raw text.
            string columnType = Request.QueryString["columnType"].Format<string>();
            var bll = new ColumnBLL(MvcContext.DbContext);
            popData = bll.GetPopupOptions(siteId,CurrentUser,columnType);
            return Json(popData);
        }

        #endregion

        #region 获取栏目树形下拉菜单选项
        /// <summary>
        /// 获取栏目树形下拉菜单选项
        /// </summary>
        /// <returns></returns>
        [NotCheckMenuItemPermissions]
        [HttpGet]
        public JsonResult GetColumnOptions(int siteId)
        {
            // siteId comes from model binding, not from a fallback to the current site.
            var bll = new ColumnBLL(MvcContext.DbContext);
            return Json(bll.GetColumnOptions(siteId));
        }
        #endregion
        #region 组合字段
        /// <summary>
        /// Adds _ColumnType with Add, so an item must not already have that key; column types
        /// outside the four cases get no label.
        /// </summary>
        void SetColumnType(IDictionary<String, dynamic> item)
        {
            var type = (Int32)item["ColumnType"];
            switch (type)
            {
                case (int)ColumnTypeEnum.Home:
                    item.Add("_ColumnType", "首页");
                    break;
                case (int)ColumnTypeEnum.Data:
                    // Data columns are labelled with the remark of their bound table, or "-" when
                    // that table has no remark.
                    string tableRemark = _InfoTableBLL.GetRemark(item["TableId"]);
                    if (tableRemark == null) { tableRemark = "-"; }
                    item.Add("_ColumnType", tableRemark);
                    break;
                case (int)ColumnTypeEnum.OnePage:
                    item.Add("_ColumnType", "单页面");
                    break;
                case (int)ColumnTypeEnum.Link:
                    item.Add("_ColumnType", "外链");
                    break;
            }
        }
        #endregion
        #region 删除关联子数据
        void DeleteRelative()
        {
            var db = MvcContext.DbContext;
            var bll = new ColumnBLL(db);
            // Delete runs this before it reads the ids, so they are read here the same way.
            string ids = StringHelper.Unique<int>(MvcContext.Data["ids"], "", true);
            if (string.IsNullOrEmpty(ids)) ids = StringHelper.Unique<int>(MvcContext.Data["id"], "", true);
            foreach (var id in ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                bll.DeleteRelative(int.Parse(id));
            }
        }
        #endregion

        #region 获取栏目关联数据
        /// <summary>
        /// Runs before the edit view is shown and loads the column's stored settings when the query
        /// has a positive id.
        /// </summary>
        void GetRelative()
        {
            int columnId =Request.QueryString["id"].Format<int>();
            if (columnId > 0)
            {
                GetRelativeSet(columnId);
            }
        }
        #endregion

        #region 获取关联对象
        /// <summary>
        /// ContentSet and ContentSetId are set only when a content row exists; the GET ContentSet
        /// action then falls back to the empty model. SEO and template settings are always
        /// assigned, even when their row is missing.
        /// </summary>
        void GetRelativeSet(int columnId)
        {
            if (columnId > 0)
            {
                var db = MvcContext.DbContext;
                var contentSetValue = new ColumnContentSetBLL(db).Get(columnId, false);
                if (contentSetValue != null)
                {
                    ViewBag.ContentSetId = contentSetValue.Id;
                    ViewBag.ContentSet = JsonHelper.JsonParse<object>(contentSetValue);
                }
                ViewBag.SeoSet = JsonHelper.JsonParse<object>(new ColumnSeoSetBLL(db).Get(columnId, false));
                ViewBag.TemplateSet = JsonHelper.JsonParse<object>(new ColumnTemplateSetBLL(db).Get(columnId, false));
            }

        }
        #endregion
    }
}
