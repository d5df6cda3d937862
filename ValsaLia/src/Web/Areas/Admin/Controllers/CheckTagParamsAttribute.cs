/*
 * Checks posted tag Add and Edit requests before the action runs. OnActionExecuting lets only
 * POSTs to those two actions through to CheckParams. CheckParams reads tableId, Id and name from
 * the form, rejects an unknown table, and then looks in pa_tag for another tag with the same name
 * in that table. On failure, Error sets filterContext.Result, so the action itself is not run.
 */
using System;
using System.Reflection;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.BLL;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// Applied to TagController at class level, so it runs for every action there; the checks below
    /// narrow the work to posted Add and Edit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
    public class CheckTagParamsAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 在方法执行之前检查参数
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            //请求参数
            string actionName = filterContext.RouteData.Values["Action"].ToString();
            
            string requestHttpMethod = filterContext.HttpContext.Request.HttpMethod;

            // Comparison ignores case, so "POST" matches; GET requests for the add and edit forms
            // pass unchecked.
            if (requestHttpMethod.Equals("post", StringComparison.OrdinalIgnoreCase))
            {
                if (actionName == "Add" || actionName == "Edit")
                {
                    CheckParams(filterContext);
                }
            }
        }

        /// <summary>
        /// 验证参数
        /// </summary>
        private void CheckParams(ActionExecutingContext filterContext)
        {
            //标签所属的表
            int tableId = StringHelper.Format<int>(filterContext.HttpContext.Request.Form["tableId"], "");

            // A positive Id is treated below as an edit of an existing tag.
            int tagId = StringHelper.Format<int>(filterContext.HttpContext.Request.Form["Id"], "");

            string tagName = filterContext.HttpContext.Request.Form["name"];

            DataBaseContext dbContext = DbHelper.DbContext();

            InfoTableBLL tagTableBll = new InfoTableBLL(dbContext);

            // The id and tableId parameters are set on this context and serve the @id and @tableId
            // placeholders of the later queries.
            DataBaseContext dbContext_checkName = DbHelper.DbContext();

            if (!tagTableBll.IsExists(tableId))
            {
                Error(filterContext, "无效的tableId参数");
                // Result is already set, so returning here skips the name check and the action.
                return;
            }

            if (tagId > 0)
            {
                //验证标签名称是否重复时去掉自己
                dbContext_checkName.SetDbParamter("id", tagId);
                string tagNameByDb = (string)DbDataBasicMethod.GetField(dbContext_checkName, "pa_tag", "name", "id=@id");

                // The comparison is exact. Editing tag 5 from "News" to "News" passes at once,
                // since the row would match itself; "news" goes on to the duplicate check.
                if (tagNameByDb == tagName)
                {
                    //名称没变化时直接返回通过验证
                    return;
                }
            }

            // Uniqueness is per table, so the same name may exist under another tableId.
            dbContext_checkName.SetDbParamter("tableId", tableId);

            //检查标签名称是否重复
            if (DbDataBasicMethod.IsExists(dbContext_checkName, "pa_tag", "name",
                tagName,"tableId=@tableId"))
            {
                Error(filterContext, "标签已经存在，请重新填写！");
                return;
            }
        }

        /// <summary>
        /// 提交失败，未通过结点验证时的操作
        /// 可动态构造特定消息结果
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="modelText">提示消息</param>
        private void Error(ActionExecutingContext filterContext, string modelText = "对不起，提交失败！")
        {
            if (CommonHelper.IsAjaxRequest(filterContext.HttpContext.Request))
            {
                TipsInfo tips = new TipsInfo()
                {
                    State = 0,
                    Msg = modelText
                };
                // State 0 tells the AJAX caller the submit failed, with the message in Msg.
                filterContext.Result = new JsonResult()
                {
                    ContentType = "application/json",
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = tips
                };
            }
            else
            {
                // Non-AJAX posts get the bare message as the page body.
                filterContext.Result = new ContentResult()
                {
                    ContentType = "text/html",
                    Content = modelText
                };
            }
        }
    }
}
