/*
 * Manages tags in pa_tag, each scoped to an information table. The CheckTagParams filter runs on
 * POSTs to Add and Edit. It rejects a tableId that does not exist and a name already used in that
 * table, except when an edit keeps the tag's stored name. A rejection replaces the action result
 * with an error. TagController chooses the table to list, passes tableId to the add view and
 * removes a deleted tag's data links. It also starts tag counting in the background and deletes
 * tags whose tableId is 0 inside one transaction.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{    
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
    public class CheckTagParamsAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // RouteData.Values ignores case in its keys, but the comparison with "Add" and "Edit"
            // below is case-sensitive.
            string currentAction = filterContext.RouteData.Values["Action"].ToString();
            if (filterContext.HttpContext.Request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase))
            {
                if (currentAction == "Add" || currentAction == "Edit")
                {
                    CheckParams(filterContext);
                }
            }
        }

        private void CheckParams(ActionExecutingContext filterContext)
        {
            int tableId = StringHelper.Format<int>(filterContext.HttpContext.Request.Form["tableId"]);
            int detailId = StringHelper.Format<int>(filterContext.HttpContext.Request.Form["Id"]);
            string name = filterContext.HttpContext.Request.Form["name"];
            InfoTableBLL infoTableBll = new InfoTableBLL(DbHelper.DbContext());
            DataBaseContext db = DbHelper.DbContext();
            if (!infoTableBll.IsExists(tableId))
            {
                Error(filterContext, "无效的tableId参数");
                return;
            }
            // On edit, if the stored name for this id equals the submitted name, the check stops
            // there. Example: saving tag 5 still named "news" passes, where the existence check
            // would otherwise find tag 5 itself.
            if (detailId > 0)
            {
                db.SetDbParamter("id", detailId);
                if ((string)DbDataBasicMethod.GetField(db, "pa_tag", "name", "id=@id") == name)
                {
                    return;
                }
            }
            // Uniqueness is checked only within the submitted tableId, so two tables may each have
            // a tag with the same name.
            db.SetDbParamter("tableId", tableId);
            if (DbDataBasicMethod.IsExists(db, "pa_tag", "name", name, "tableId=@tableId"))
            {
                Error(filterContext, "标签已经存在，请重新填写！");
                return;
            }
        }

        /// <summary>
        /// Setting filterContext.Result stops the action from running. Ajax requests get a JSON
        /// TipsInfo with State 0, and other requests get the message as text/html.
        /// </summary>
        private void Error(ActionExecutingContext filterContext, string modelText = "对不起，提交失败！")
        {
            if (CommonHelper.IsAjaxRequest(filterContext.HttpContext.Request))
            {
                TipsInfo tipsInfo = new TipsInfo();
                tipsInfo.State = 0;
                tipsInfo.Msg = modelText;
                filterContext.Result = new JsonResult
                {
                    ContentType = "application/json",
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = tipsInfo
                };
                return;
            }
            filterContext.Result = new ContentResult
            {
                ContentType = "text/html",
                Content = modelText
            };
        }
    }

    [CheckTagParams]
    public class TagController : DefaultBaseController
    {
        public TagController()
            : base("pa_tag", "Website")
        {
            MvcContext.IncludeAttachments = true;
            MvcContext.IncludeCustomField = true;
            MvcContext.ListOrder = "id desc";
            DeleteExecuted = DeleteRelative;
            // Runs before the add view is rendered, so the view gets the table id from the query
            // string.
            AddViewExecuting = GetTableId;
        }

        [Filter.CurrentSite]
        [Filter.CanAdminTable(PermissionType = InformationPermissionType.List)]
        public override ActionResult Index()
        {
            InfoTableBLL baseInfoTableBll = new InfoTableBLL(MvcContext.DbContext);
            int tableId = StringHelper.Format<int>(base.Request.QueryString["TableId"]);
            // An unknown or absent TableId falls back to the first entry of
            // ViewBag.CanAdminTableList, if the list has one.
            if (!baseInfoTableBll.IsExists(tableId))
            {
                IEnumerable<dynamic> list = ViewBag.CanAdminTableList;
                if (list.FirstOrDefault() != null)
                {
                    tableId = (int)list.FirstOrDefault()?.Id;
                }
            }
            // Reached when there is no valid table and the fallback list is empty.
            if (tableId <= 0)
            {
                return Content("没有匹配的的信息表!");
            }
            ViewBag.TableId = tableId;

            ViewBag.TableName = baseInfoTableBll.GetData(tableId).Remark;
            return base.Index();

        }

        private void GetTableId()
        {
            int tableId = StringHelper.Format<int>(Request.QueryString["tableId"]);
            ViewBag.TableId = tableId;
        }

        private void DeleteRelative()
        {
            // The table id comes from the query string, so a delete request must carry tableId for
            // the tag's data links to be found.
            TagDataBLL tagDataBll = new TagDataBLL(StringHelper.Format<int>(Request.QueryString["tableId"]), MvcContext.DbContext);
            int tagId = MvcContext.DetailId;
            tagDataBll.DeleteByTagId(tagId);
        }

        [HttpPost]
        public JsonResult CountTagData(int tableId)
        {
            //请求之后马上统计
            Action action = new Action(
                () =>
                {
                    DataBaseContext db = DbHelper.DbContext();
                    var bll = new TagBLL(tableId, db);
                    bll.CountData();
                }
                );
            // BeginInvoke runs the count on a thread-pool thread with its own database context.
            // The response returns at once with a default TipsInfo and does not wait for the
            // count.
            action.BeginInvoke(null, null);
            return Json(new TipsInfo());
        }

        public JsonResult ClearInvalid()
        {
            // Selects the ids of tags that belong to no table (tableId=0).
            var query = QueryToDynamic.Query(MvcContext.DbContext, MvcContext.Table, "id", "tableId=0");
            DeleteBLL deleteBll = new DeleteBLL();
            DataBaseContext db = MvcContext.DbContext;
            TipsInfo tipsInfo = new TipsInfo();
            if (query.Count() > 0)
            {
                // The using block disposes the shared context after the loop.
                using (db)
                {
                    db.TransactionBegin();
                    foreach (var item in query)
                    {
                        MvcContext.Data["id"] = item.Id.ToString();
                        tipsInfo = deleteBll.Delete(MvcContext);
                        // The first failed delete rolls back and ends the loop, so none of the
                        // deletes are kept.
                        if (tipsInfo.State == 0)
                        {
                            db.TransactionRollback();
                            break;
                        }
                    }
                    // Commits only when the last delete did not fail.
                    if (tipsInfo.State != 0)
                    {
                        db.TransactionCommit();
                    }
                }
            }
            // The reply is a new TipsInfo, whatever the delete results were.
            return Json(new TipsInfo());
        }

        /// <summary>
        /// 标签选择
        /// </summary>
        [HttpGet]
        [Utils.NotCheckMenuItemPermissionsAttribute]
        public ActionResult Select(int tableId)
        {
            // The table id is passed as the view model.
            return View(tableId);
        }
    }
}
