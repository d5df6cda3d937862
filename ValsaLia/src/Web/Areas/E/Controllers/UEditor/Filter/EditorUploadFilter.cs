/*
 * Before an action runs, checks the request's tableName and fieldName values with IsStr; if either
 * fails, it replaces the action's result with a fixed JSON error, returned as plain text or
 * wrapped in the caller's JSONP callback.
 */
using Newtonsoft.Json;
using System.Web.Mvc;
using System.Web;
using System.Text.RegularExpressions;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.E.Controllers.UEditor.Filter
{
    public class EditorUploadFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {

            CheckParams(filterContext);
        }

        protected void CheckParams(ActionExecutingContext filterContext)
        {
            var result = new { message = "检测自定义参数tableName，fieldName参数是否正确", tableName = "", siteId = "", fieldName = "", State = "参数错误" };
            var request =filterContext.RequestContext.HttpContext.Request;
            var response = filterContext.HttpContext.Response;
            string callback = request["callback"];
            string tablename = request["tableName"];
            string fieldName = request["fieldName"];
            string JsonStr = JsonConvert.SerializeObject(result);
                 // Assigning filterContext.Result skips the action; when both values pass, Result
                 // stays null and the action runs normally.
                 if (! tablename.IsStr()|| ! fieldName.IsStr())
                 {     //callback为空时走字符
                    // The pattern accepts only identifier paths such as "cb.done"; a value like
                    // "alert(1)" fails and gets plain text instead.
                    if (string.IsNullOrWhiteSpace(callback) || !Regex.IsMatch(callback, @"^[A-Za-z_$][\w$.]*$"))
                    {
                        filterContext.Result = new ContentResult() { Content = JsonStr, ContentType = "text/plain" };
                    }
                    else
                    {
                        // With callback "cb" the script becomes "cb({...});".
                        filterContext.Result = new JavaScriptResult() { Script = string.Format("{0}({1});", callback, JsonStr) };
                    }
                }
        }
    }
}
