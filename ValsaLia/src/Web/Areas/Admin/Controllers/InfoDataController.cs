/*
 * Serves admin screens for data-type info tables. It lists records with a WHERE clause built from
 * query-string filters. It saves records together with their SEO, template, URL, online, expiry,
 * tag and sub-column settings, and it handles recycling, batch settings, and Excel export and
 * import with chunked upload. The constructor attaches handlers to the base controller's hooks:
 * list filtering runs before list data loads, related settings load before the add and edit views,
 * and related cleanup runs after delete. The shared MvcContext carries the table, database
 * context, submitted data and current record id between the base controller and these handlers.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Filter;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [CheckTable(TableType = TableTypeEnum.Data)]
    [NotCheckMenuItemPermissions]
    [CurrentSite]
    [CheckInfoAdminPermissions]
    public class InfoDataController : DefaultBaseController
    {
        public InfoDataController() : base("", "Website")
        {
            // These flags make the base controller treat the table as a data table and load custom
            // fields and attachments with each record.
            MvcContext.TableType = TableTypeEnum.Data;
            MvcContext.IncludeCustomField = true;
            MvcContext.IncludeAttachments = true;

            // The list and delete hooks are assigned with =, replacing any handler already set,
            // while the add and edit view hooks use += and keep existing handlers.
            ListDataExecuting = OnListDataExecuting;
            EditViewExecuting += GetRelative;
            AddViewExecuting += GetRelative;
            DeleteExecuted = DeleteRelative;
        }

        private void OnListDataExecuting()
        {
            // Seeding with "1=1" lets every filter append " and ..." the same way; the seed is
            // stripped once all filters are applied.
            string listCondition = "1=1";

            string state = StringHelper.Format<string>(base.Request.QueryString["state"], "");
            string searchField = StringHelper.Format<string>(base.Request.QueryString["searchField"], "");

            string searchKeyword = "";
            int searchKeywordId = 0;
            // The keyword is read as a user name only when searchField is "username" and as an
            // integer only when it is "id"; any other field leaves both at their empty defaults.
            if (searchField == "username")
            {
                searchKeyword = StringHelper.Format<string>(base.Request.QueryString["searchKeyword"], "");
            }
            if (searchField == "id")
            {
                searchKeywordId = StringHelper.Format<int>(base.Request.QueryString["searchKeyword"], "");
            }

            // The state filter applies only to an integer value, e.g. state=-2 adds
            // "[state]=@state" with -2 bound as a parameter.
            if (StringHelper.IsInt(state))
            {
                MvcContext.DbContext.AddDbParamter("@state", int.Parse(state));
                listCondition += " and [state]=@state";
            }

            // The keyword must pass IsUserName and is wrapped for substring matching, e.g. "ann"
            // becomes "%ann%".
            if (StringHelper.IsUserName(searchKeyword))
            {
                MvcContext.DbContext.AddDbParamter("@username", $"%{searchKeyword}%");
                listCondition += " and username like @username";
            }
            // Only a positive id adds a filter, so a non-numeric or zero keyword leaves the list
            // unfiltered by id.
            if (searchKeywordId > 0)
            {
                MvcContext.DbContext.AddDbParamter("@id", searchKeywordId);
                listCondition += " and id=@id";
            }

            //自定义过滤器
            string whereStr = ViewBag.FilterListWhere;
            // The custom filter's parameters are registered before its clause is appended. The
            // clause is added as-is, with no separator.
            if (!string.IsNullOrEmpty(whereStr))
            {
                DbKeyValueList parameters = ViewBag.FilterListParam;
                foreach (var p in parameters) MvcContext.DbContext.AddDbParamter(p.Key, p.Value);
                listCondition += whereStr;
            }
            else
                whereStr = "";

            // searchAttr is a comma-separated list of flags, and each known token appends one
            // fixed clause. For example, "isHot,notOnline" adds " and isHot> 0 and isOnline=0".
            // Unknown or empty tokens are ignored. Only "subColumnData" is matched
            // case-insensitively.
            string attr = StringHelper.Format<string>(Request.QueryString["searchAttr"], "");
            string[] arrAttr = attr.Split(',');
            foreach (var a in arrAttr)
            {
                if (a == "isGood" || a == "isHot" || a == "isTop")
                    listCondition += " and " + a + "> 0";
                else if (a == "noColumn")
                    listCondition += " and columnId=0";
                else if (a.Equals("subColumnData", StringComparison.OrdinalIgnoreCase))
                    listCondition += " and isSubColumnData=1";
                else if (a == "notOnline")
                    listCondition += " and isOnline=0";
                else if (a == "isExpire")
                    listCondition += " and isExpire=1";
                else if (a == "hasThumbnail")
                    listCondition += " and hasThumbnail=1";
                else if (a == "publishFromAdmin")
                    listCondition += " and publishFrom=0";
                else if (a == "publishFromMember")
                    listCondition += " and publishFrom=1";
                else if (a == "publishFromGuest")
                    listCondition += " and publishFrom=10";
            }
            // With no filters the condition becomes empty; otherwise the seed is removed, e.g.
            // "1=1 and [state]=@state" becomes " [state]=@state".
            if (listCondition == "1=1")
                listCondition = "";
            else
                listCondition = listCondition.Replace("1=1 and", "");

            MvcContext.SqlCondition = listCondition;

            //加载表设置
            var table = new InfoTableBLL(MvcContext.DbContext).GetData(ViewBag.Table);
            MvcContext.ListOrder = table.Orderby;
            MvcContext.PageInfo.PageSize = table.Pagesize;
        }

        /// <summary>
        /// 获取统计数量
        /// </summary>
        [NotCheckMenuItemPermissions]
        [HttpGet]
        public JsonResult GetCount()
        {
            // Returns whatever was placed in ViewBag.CountData before the action runs.
            object countData = ViewBag.CountData;
            return Json(countData);
        }

        #region 添加信息
        /// <summary>
        /// 添加信息
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult InfoAdd(Dictionary<string, object> formData, Dictionary<string, object> seoSet, Dictionary<string, object> templateSet, Dictionary<string, object> urlSet, List<int> subColumnIds, string onlineDate, string expireDate, string tags)
        {
            // State and IP are adjusted before saving. The callback is added with += to
            // AddExecuted, so it runs after AddForm saves and writes related settings against the
            // new record's id.
            MvcContext.Data = IEnumerableHelper.FormatNameValueCollection(formData);
            SetDefaultStateAndIp();

            AddExecuted += () =>
            {
                SetRelative(seoSet, urlSet, templateSet, subColumnIds, onlineDate, expireDate, tags);
            };

            return AddForm(MvcContext.Data);
        }

        /// <summary>
        /// Overridden to return null without saving; InfoAdd and InfoEdit carry the save path that
        /// also writes related settings.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public override JsonResult Add(FormCollection form)
        {
            return null;
        }

        [ValidateInput(false)]
        [HttpPost]
        public override JsonResult Edit(FormCollection form)
        {
            return null;
        }
        #endregion

        #region 编辑信息
        /// <summary>
        /// 编辑信息
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult InfoEdit(Dictionary<string, object> formData, Dictionary<string, object> seoSet, Dictionary<string, object> templateSet, Dictionary<string, object> urlSet, List<int> subColumnIds, string onlineDate, string expireDate, string tags)
        {

            // Mirrors InfoAdd, but the related settings are written after EditForm saves the
            // existing record.
            MvcContext.Data = IEnumerableHelper.FormatNameValueCollection(formData);
            SetDefaultStateAndIp();

            EditExecuted += () =>
            {
                SetRelative(seoSet, urlSet, templateSet, subColumnIds, onlineDate, expireDate, tags);
            };

            return EditForm(MvcContext.Data);
        }

        /// <summary>
        /// 设置默认状态及ip
        /// </summary>
        private void SetDefaultStateAndIp()
        {
            // The client IP is always recorded, even for super admins, who then keep the submitted
            // State unchanged.
            MvcContext.Data.Add("_ip", StringHelper.GetClientIP());
            if (CurrentUser.IsSuperAdmin) return;

            // For other users, a State below -3 is forced to -2, and any State of 1 or more
            // becomes ViewBag.DefaultState. States from -3 to 0 pass through. For example, "-7"
            // becomes "-2", and "5" with a DefaultState of 0 becomes "0".
            int Admin_State = StringHelper.Format<int>(MvcContext.Data["State"], "");
            if (Admin_State < -3)
            {
                Admin_State = -2;
                MvcContext.Data["State"] = "-2";

            }
            int defaultState = ViewBag.DefaultState;
            if (Admin_State >= 1)
            {
                MvcContext.Data["State"] = defaultState.ToString();
            }
        }

        /// <summary>
        /// 设置相关
        /// </summary>
        private void SetRelative(Dictionary<string, object> seoSet, Dictionary<string, object> urlSet, Dictionary<string, object> templateSet, List<int> subColumnIdList, string onlineDate, string expireDate, string tags)
        {
            // Runs inside the save callback, so MvcContext.DetailId refers to the record just
            // saved. Each BLL writes one kind of setting keyed by that id.
            string table = MvcContext.Table;
            int id = MvcContext.DetailId;
            var db = MvcContext.DbContext;

            new InfoSeoSetBLL(table, db).Set(seoSet, id);
            new InfoTemplateSetBLL(table, db).Set(templateSet, id);
            new InfoDataUrlBLL(table, db).Set(urlSet, id);
            new InfoOnlineSetBLL(table, db).Set(onlineDate, id);
            new InfoExpireSetBLL(table, db).Set(expireDate, id);
            new TagBLL(table, db).Add(tags, id);

            // Sub-columns are stored relative to the record's main columnId taken from the
            // submitted data.
            int columnId = StringHelper.Format<int>(MvcContext.Data["columnId"], "");
            new InfoSubColumnSetBLL(table, db).Set(columnId, subColumnIdList, id, true, true);
        }
        #endregion

        #region 删除相关操作

        /// <summary>
        /// 删除信息关联删除
        /// </summary>
        private void DeleteRelative()
        {
            // Runs after the base delete and passes the deleted record's id to
            // InfoDataBLL.DeleteCallBack for related cleanup.
            string table = MvcContext.Table;
            var db = MvcContext.DbContext;
            int detailId = MvcContext.DetailId;
            var infoBLL = new InfoDataBLL(table, db);
            infoBLL.DeleteCallBack(detailId);
        }

        #endregion

        /// <summary>
        /// 加载关联数据
        /// </summary>
        public void GetRelative()
        {
            string table = MvcContext.Table;
            DataBaseContext db = MvcContext.DbContext;

            // A positive id loads the record's saved settings into ViewBag, serialized as JSON for
            // the view. Otherwise empty models and empty strings are used, and
            // ViewBag.SubColumnIds is not set.
            int id = StringHelper.Format<int>(Request.QueryString["id"], "");
            if (id > 0)
            {
                ViewBag.SeoSet = JsonHelper.JsonParse(new InfoSeoSetBLL(table, db).GetModel(id));
                ViewBag.TemplateSet = JsonHelper.JsonParse(new InfoTemplateSetBLL(table, db).GetModel(id));
                ViewBag.UrlSet = JsonHelper.JsonParse(new InfoDataUrlBLL(table, db).GetModel(id));
                ViewBag.SubColumnIds = JsonHelper.JsonParse<IEnumerable<int>>(new InfoSubColumnSetBLL(table, db).GetSubColumnIds(id));

                ViewBag.OnlineDate = new InfoOnlineSetBLL(table, db).Get(id);
                ViewBag.ExpireDate = new InfoExpireSetBLL(table, db).Get(id);
                TagBLL tag = new TagBLL(table, db);
                ViewBag.Tags = tag.GetTags(id, ",");
            }
            else
            {
                ViewBag.SeoSet = JsonHelper.JsonParse(new InfoSeoSetBLL(table, db).getEmptyModel());
                ViewBag.TemplateSet = JsonHelper.JsonParse(new InfoTemplateSetBLL(table, db).getEmptyModel());
                ViewBag.UrlSet = JsonHelper.JsonParse(new InfoDataUrlBLL(table, db).getEmptyModel());
                ViewBag.OnlineDate = "";
                ViewBag.ExpireDate = "";
                ViewBag.Tags = "";
            }
        }

        /// <summary>
        /// 批量设置
        /// </summary>
        [HttpGet]
        public ActionResult SetMultiple()
        {
            return View();
        }

        [HttpPost]
        public JsonResult SetMultiple(FormCollection form)
        {
            // The BLL shares the context's DbContext, so Set runs inside the transaction. The
            // using block disposes that context after the commit.
            MvcContext.Data = form;
            TipsInfo tipsInfo = new TipsInfo();
            var bll = new InfoDataMutipleSetBLL(MvcContext.Table, MvcContext.DbContext);
            using (var db = MvcContext.DbContext)
            {
                db.TransactionBegin();
                tipsInfo = bll.Set(MvcContext);
                db.TransactionCommit();
            }

            return Json(tipsInfo);
        }

        [HttpPost]
        public virtual JsonResult Recycle(FormCollection form)
        {
            MvcContext.Data = form;
            var tipsInfo = MvcContext.TipsInfo;

            // The delete BLL is created only if the base controller has not already supplied one.
            if (DeleteBll == null) DeleteBll = new DeleteBLL();

            // Ids come from "ids", falling back to a single "id". With neither,
            // MvcContext.TipsInfo is returned unchanged.
            string recycleIds = StringHelper.Unique<int>(form["ids"], "");
            if (recycleIds == "")
                recycleIds = StringHelper.Unique<int>(form["id"], "");
            if (!string.IsNullOrEmpty(recycleIds))
            {
                using (this.MvcContext.DbContext)
                {
                    this.MvcContext.DbContext.TransactionBegin();
                    // Each id is written into MvcContext.Data["id"] before recycling it with -3.
                    // The loop stops at the first result whose State is 0, so the returned tips
                    // come from that failure or from the last id.
                    string[] ids = recycleIds.Split(',');
                    for (int i = 0; i < ids.Length; i++)
                    {
                        MvcContext.Data["id"] = ids[i];
                        tipsInfo = DeleteBll.Recycle(MvcContext, -3);
                        if (tipsInfo.State == 0) break;
                    }
                    this.MvcContext.DbContext.TransactionCommit();

                }
            }
            return Json(tipsInfo);
        }

        /// <summary>
        /// 导出数据
        /// </summary>
        [HttpGet]
        public ActionResult ExportExcel()
        {
            return View();
        }

        /// <summary>
        /// 导出数据
        /// </summary>
        [HttpPost]
        public JsonResult ExportExcel(ExportExcelDto exportExcelDto)
        {
            // Table alias, remark and current user come from ViewBag and are passed along with the
            // export options.
            string tableAlias = ViewBag.Table;
            string tableRemark = ViewBag.TableRemark;
            dynamic currentUser = this.ViewBag.CurrentUser;

            var bll = new InfoDataExcelOperateBLL(tableAlias, MvcContext.DbContext);
            object result = bll.Export(tableRemark, currentUser, exportExcelDto);
            return Json(result);
        }

        /// <summary>
        /// 上传导入Excel数据
        /// </summary>
        [HttpPost]
        public JsonResult UploadExcel(FormCollection form)
        {
            // The chunk is saved under /upload/_temp/, and a fresh GUID is used as the limit name
            // for each request. The chunk metadata comes from the form fields.
            var bll = new UploadBLL();
            bll.IsCustomUpload = true;
            TipsInfo tips = new TipsInfo();

            UploadDescriptor ud = new UploadDescriptor();
            ud.CurrentUser = this.CurrentUser;
            ud.SaveFilePath = "/upload/_temp/";
            IOHelper.CreateDirectory(ud.SaveFilePath);
            ud.LimitName = StringHelper.NewGuid("N");
            ud.DelateRepeat = true;

            ud.FileMd5 = StringHelper.Format<string>(form["fileMd5"], "");
            ud.ChunkMd5 = StringHelper.Format<string>(form["chunkMd5"], "");
            ud.ChunksCount = StringHelper.Format<int>(form["chunksCount"], "");
            ud.ChunkIndex = StringHelper.Format<int>(form["chunkIdx"], "");
            ud.IsMerge = StringHelper.Format<bool>(form["isMerge"], "");
            ud.Name = StringHelper.Format<string>(form["fileName"], "");
            Stream stream = null;
            HttpPostedFileBase files = null;

            // A non-merge request must declare chunksCount > 0 and carry a "data" file, or an
            // error result is returned. A merge request skips both checks and passes a null stream
            // to SplitUpload.
            if (!ud.IsMerge)
            {
                if (ud.ChunksCount > 0)
                {
                    files = base.Request.Files["data"];

                    if (files != null)
                    {
                        stream = files.InputStream;
                    }
                    else
                    {
                        tips.State = 0;
                        tips.Msg = "对不起，data属性不能为空!";
                        return Json(bll.Result(ud, tips));
                    }
                }
                else
                {
                    tips.State = 0;
                    tips.Msg = "对不起，请采用分片上传!";
                    return Json(bll.Result(ud, tips));
                }
            }
            tips = bll.SplitUpload(ud, stream);
            return Json(bll.Result(ud, tips));
        }

        /// <summary>
        /// 导入数据
        /// </summary>
        [HttpGet]
        public ActionResult ImportExcel()
        {
            return View();
        }

        /// <summary>
        /// 导入数据
        /// </summary>
        [HttpPost]
        public JsonResult ImportExcel(ImportExcelDto importExcelDto)
        {
            // Mirrors the export action, passing the table alias, remark and current user to the
            // import along with the uploaded-data options.
            string tableAlias = ViewBag.Table;
            string tableRemark = ViewBag.TableRemark;
            dynamic currentUser = this.ViewBag.CurrentUser;

            var bll = new InfoDataExcelOperateBLL(tableAlias, MvcContext.DbContext);
            object result = bll.DataImport(tableRemark, currentUser, importExcelDto);
            return Json(result);
        }
    }

}
