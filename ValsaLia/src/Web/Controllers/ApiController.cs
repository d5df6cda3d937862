/*
 * Exposes one API endpoint whose GET and POST actions run the static method that
 * ApiFilterAttribute resolved and stored in ViewBag.MethodInfo. The current Request is passed as
 * that method's only argument, and its string result becomes the response body. The filter must
 * run first; when it rejects a request it sets a 403 result and neither action runs. The POST
 * action turns off request validation, so signed form values reach the target method unchecked.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web.Mvc;
using Microsoft.CSharp.RuntimeBinder;

namespace ValsaLia.Web.Controllers
{
    public class ApiController : Controller
    {
        /// <summary>
        /// GET请求
        /// </summary>
        /// <returns></returns>
        [ApiFilter]
        [HttpGet]
        public async Task<string> Index()
        {
            MethodInfo _MethodInfo = ViewBag.MethodInfo;
            object[] mParams = new object[] { Request };
            string returnValue = null;
            Action action = () =>
            {
                // A null target means the resolved method must be static; exceptions it throws
                // arrive wrapped in TargetInvocationException.
                returnValue = (string)_MethodInfo.Invoke(null, mParams);
            };

            await System.Threading.Tasks.Task.Run(action);
            return returnValue;
        }
        /// <summary>
        /// POST请求
        /// </summary>
        /// <returns></returns>
        [ApiFilter]
        [ValidateInput(false)]
        [HttpPost]
        public async Task<string> Index(FormCollection form)
        {
            MethodInfo _MethodInfo = ViewBag.MethodInfo;
            object[] mParams = new object[] { Request };
            string returnValue = null;
            Action action = () =>
            {
                returnValue = (string)_MethodInfo.Invoke(null, mParams);
            };

            await System.Threading.Tasks.Task.Run(action);
            return returnValue;    
        }
        private JsonResult Json(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                json = "";
            }
            var json_return = new JsonResult { Data = json, JsonRequestBehavior = JsonRequestBehavior.AllowGet, ContentType = "application/json;charset=utf-8" };

            return json_return;
        }


    }
}
