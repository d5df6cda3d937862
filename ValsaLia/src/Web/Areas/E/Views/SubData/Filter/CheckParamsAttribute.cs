/*
 * Validates the field that a sub-table request refers to before an MVC action runs, and puts the
 * field's data into the ViewBag for the view. OnActionExecuting reads the parameters, loads the
 * field and its sub-table name, and checks that the field's type suits the requested action. Any
 * failed check goes through Error, which sets a result so that the action does not run. A request
 * that passes ends with the caller's access level stored in ViewBag.From.
 */
using System;
using System.Collections.Specialized;
using System.Web.Mvc;
using System.Web.WebPages;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.E.Views.SubData.Filter
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class CheckParamsAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Anonymous actions or controllers skip every check, so none of these ViewBag values
            // are set for them.
            if (filterContext.ActionDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true) ||
                filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true))
            {
                return;
            }

            NameValueCollection requestNameValueCollection;
            // POST requests read the form body and all other methods read the query string, so a
            // parameter sent by the other route is ignored.
            if (filterContext.HttpContext.Request.HttpMethod == "POST")
            {
                requestNameValueCollection = filterContext.HttpContext.Request.Form;
            }
            else
            {
                requestNameValueCollection = filterContext.HttpContext.Request.QueryString;
            }
            // A missing or unparsable value gives an int that fails the positive check below.
            int fieldId = StringHelper.Format<int>(requestNameValueCollection["fieldId"], "");
            if (fieldId <= 0)
            {
                Error(filterContext, "fieldId参数不存在！");
            }

            var db = DbHelper.DbContext();
            var fieldBll = new FieldBLL(db);
            var fieldData = fieldBll.GetData(fieldId);//主字段关联的信息
            var parentId = StringHelper.Format<int>(requestNameValueCollection["parentId"], "");
            var parentGuid = StringHelper.Format<string>(requestNameValueCollection["parentGuid"], "");
            // These two values reach the ViewBag before the field is validated, so they are set
            // even when a later check fails.
            filterContext.Controller.ViewBag.ParentId = parentId;
            filterContext.Controller.ViewBag.parentGuid = parentGuid;
            if (fieldData == null)
            {
                Error(filterContext, "fieldId参数不正确！");
                return;
            }

            if (fieldData.FieldType != "subtable")
            {
                Error(filterContext, "fieldType类型不匹配！");
                return;
            }

            var subTableBll = new SubTableBLL(db);
            string subTableName = subTableBll.GetName(fieldData.TableName, fieldData.Name);//附属表相关信息
            if (subTableName == null)
            {
                Error(filterContext, "未找对对应的附属表");
                return;
            }

            string parentTable = fieldData.TableName;
            filterContext.Controller.ViewBag.FieldData = fieldData;
            string subTableType = fieldData.SubTableType;
            var action = filterContext.ActionDescriptor.ActionName;
            // The inner test means only a "single" field reached by an action other than "set"
            // gets an error. A "multiple" field reached by "set" passes through.
            if ((subTableType == "single" && !action.Equals("set", StringComparison.OrdinalIgnoreCase)) ||
                subTableType == "multiple" && action.Equals("set", StringComparison.OrdinalIgnoreCase))
            {
                if (!filterContext.ActionDescriptor.ActionName.Equals("set", StringComparison.OrdinalIgnoreCase))
                {
                    Error(filterContext, "字段类型和控制器名称不搭配！");
                    return;
                }
            }

            filterContext.Controller.ViewBag.Field = fieldData.Name;
            // CurrentUser has to be in the ViewBag already, because its members are read without a
            // null check.
            CurrentUser currentUser = filterContext.Controller.ViewBag.CurrentUser;
            filterContext.Controller.ViewBag.FieldId = fieldId;
            filterContext.Controller.ViewBag.Table = subTableName;
            filterContext.Controller.ViewBag.ParentTable = parentTable;
            FromEnum from = FromEnum.None;
            // Any non-empty RoleIds counts as Super, the same as a super admin. Otherwise a
            // positive Uid gives User, and everything else stays None.
            if (currentUser.IsSuperAdmin || !string.IsNullOrEmpty(currentUser.RoleIds))
            {
                from = FromEnum.Super;
            }
            else if (currentUser.Uid > 0)
            {
                from = FromEnum.User;
            }
            filterContext.Controller.ViewBag.From = from;

        }
        /// <summary>
        /// Setting filterContext.Result stops the action from running, with the response shaped to
        /// suit the request. Ajax callers get JSON with error 0 and the message in msg. Other
        /// callers get the message as text/html.
        /// </summary>
        void Error(ActionExecutingContext filterContext, string content = "您没有权限")
        {
            if (CommonHelper.IsAjaxRequest(filterContext.HttpContext.Request))
            {
                filterContext.Result = new JsonResult()
                {
                    ContentType = "application/json",
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = new { error = 0, msg = content }
                };
            }
            else
            {
                filterContext.Result = new ContentResult()
                {
                    ContentType = "text/html",
                    Content = content
                };
            }
        }
    }
}
