/*
 * Admin pages for tags in pa_tag, each belonging to an information table through tableId. Index
 * picks the table to list, falling back to the first table in ViewBag.CanAdminTableList. The
 * constructor registers two hooks: GetTableId for the add view, and DeleteRelative, which removes
 * tag data after a delete. CountTagData starts a count in the background and answers at once.
 * ClearInvalid deletes tags with tableId 0 in one transaction. Posted Add and Edit are checked by
 * CheckTagParams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    ///标签管理
    /// </summary>
    [CheckTagParams]
    public class TagController : DefaultBaseController
    {
        public TagController()
            : base("pa_tag", "Website")
        {
            MvcContext.IncludeAttachments = true;
            MvcContext.IncludeCustomField = true;
            // Newest tags are listed first.
            MvcContext.ListOrder = "id desc";
            DeleteExecuted = DeleteRelative;
            AddViewExecuting = GetTableId;
        }

        /// <summary>
        /// 列表页
        /// </summary>
        [CurrentSite]
        [CanAdminTable(PermissionType = InformationPermissionType.Enter)]
        public override ActionResult Index()
        {
            DataBaseContext dbContext = MvcContext.DbContext;
            InfoTableBLL infoTableBll = new InfoTableBLL(dbContext);

            int tableId = StringHelper.Format<int>(Request.QueryString["TableId"], "");

            // A missing or unknown TableId query value falls back to an administrable table.
            if (!infoTableBll.IsExists(tableId))
            {
                //如果URL表单参数没有指定表单Id则表单名称是否需要权限验证
                IEnumerable<dynamic> canAdminTableList = ViewBag.CanAdminTableList;

                if (canAdminTableList.FirstOrDefault() != null)
                {
                   tableId = (int)canAdminTableList.FirstOrDefault()?.Id;
                }
            }

            // With no valid query value and an empty table list, tableId stays at or below 0, so a
            // text message is returned instead of the list.
            if (tableId <= 0)
            {
                return Content("没有匹配的的信息表!");
            }

            ViewBag.TableId = tableId;

            ViewBag.TableName = infoTableBll.GetData(tableId).Remark;

            return base.Index();
        }

        private void GetTableId()
        {
            // Passes the table to the add view. CheckTagParams rejects a posted tableId that does
            // not exist.
            int tableId = StringHelper.Format<int>(Request.QueryString["tableId"], "");

            ViewBag.TableId = tableId;
        }

        private void DeleteRelative()
        {
            //删除标签后删除相关数据
            int tableId = StringHelper.Format<int>(Request.QueryString["tableId"], "");

            // Tag data is located through the tableId on the delete request's query string.
            TagDataBLL tagDataBll = new TagDataBLL(tableId,MvcContext.DbContext);

            int tagId = MvcContext.DetailId;

            tagDataBll.DeleteByTagId(tagId);
        }

        /// <summary>
        /// ajax 计算标签相关的数据条数
        /// </summary>
        [HttpPost]
        public JsonResult CountTagData(int tableId)
        {
            // The action opens its own context rather than using MvcContext.DbContext.
            Action action = () =>
                {
                    DataBaseContext dbContext = DbHelper.DbContext();

                    TagBLL tagBll = new TagBLL(tableId, dbContext);

                    tagBll.CountData();
                };

            // BeginInvoke queues the count on a thread pool thread and nothing waits for it. The
            // reply only means the count was started.
            action.BeginInvoke(null, null);

            return Json(new TipsInfo());
        }

        /// <summary>
        /// 清理系统异常数据
        /// </summary>
        public JsonResult ClearInvalid()
        {
            // Only ids are fetched, for tags whose tableId is 0.
            var lostList = QueryToDynamic.Query(MvcContext.DbContext, MvcContext.Table, "id", "tableId=0");

            DeleteBLL deleteBll = new DeleteBLL();

            DataBaseContext dbContext = MvcContext.DbContext;

            TipsInfo tipInfo = new TipsInfo();

            if (lostList.Count() > 0)
            {
                // The using block disposes the controller's shared context when the cleanup ends.
                using (dbContext)
                {
                    dbContext.TransactionBegin();

                    foreach (var dataObj in lostList)
                    {
                        // Each row is deleted through DeleteBLL by placing its id in
                        // MvcContext.Data.
                        MvcContext.Data["id"] = dataObj.Id.ToString();

                        tipInfo = deleteBll.Delete(MvcContext);

                        if (tipInfo.State == 0)
                        {
                            // The first failed delete undoes all earlier deletes and stops the
                            // loop.
                            dbContext.TransactionRollback();
                            break;
                        }
                    }
                    // With 3 rows where the second fails, the work is rolled back and the commit
                    // is skipped. If all succeed, the commit happens here.
                    if (tipInfo.State != 0)
                    {
                        dbContext.TransactionCommit();
                    }
                }
            }
            return Json(new TipsInfo());
        }

        /// <summary>
        /// 选择标签
        /// </summary>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public ActionResult Select(int tableId)
        {
            // The tableId itself is the view model.
            return View(tableId);
        }
    }
}
