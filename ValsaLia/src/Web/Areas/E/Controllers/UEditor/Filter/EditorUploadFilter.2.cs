/*
 * Runs before each decorated MVC action and stops it with a fixed JSON error object when tableName
 * or fieldName fails StringHelper.IsStr. The error goes back as plain text, or, given an
 * acceptable callback name, wrapped in a script call.
 */
using Newtonsoft.Json;
using ValsaLia.Utils;
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers.UEditor.Filter
{
    public class EditorUploadFilter : ActionFilterAttribute
    {
        /// <summary>
        /// Accepts dotted identifier names such as "cb" or "ns.on$1"; "a;b" or "f()" fail.
        /// </summary>
        private static readonly Regex CallbackPattern = new Regex(@"^[A-Za-z_$][A-Za-z0-9_$\.]*$");

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            CheckParams(filterContext);
        }
        protected void CheckParams(ActionExecutingContext filterContext)
        {
            var data = new
            {
                state = "检测自定义参数tableName，fieldName参数是否正确",
                url = "",
                title = "",
                original = "",
                error = "参数错误"
            };

            HttpRequestBase request = filterContext.RequestContext.HttpContext.Request;
            HttpResponseBase response = filterContext.HttpContext.Response;
            string callbackName = request["callback"];
            string tableName = request["tableName"];
            string fieldName = request["fieldName"];
            string result = JsonConvert.SerializeObject(data);
            if (!(StringHelper.IsStr(tableName) && StringHelper.IsStr(fieldName)))
            {
                // A missing, blank or non-matching callback falls back to plain text instead of
                // emitting script.
                if (String.IsNullOrWhiteSpace(callbackName) || !CallbackPattern.IsMatch(callbackName))
                {
                    
                    filterContext.Result = new ContentResult() { Content = result, ContentType = "text/plain" };
                }
                else
                {
                    filterContext.Result = new JavaScriptResult() { Script = String.Format("{0}({1});", callbackName, result) };
                }
                // Setting Result skips the action; when both parameters pass, Result stays unset
                // and the action runs.
                return;
            }
        }
    }
}
