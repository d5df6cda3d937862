/*
 * Runs server-side methods through one JSON endpoint. Index takes a MethodInfo from ViewBag, which
 * must be set before the action runs, calls it with the current request and returns its string
 * result through NewtonJson.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Reflection;
using ValsaLia.BLL;
using ValsaLia.Common;
using System.Threading.Tasks;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class ApiController : Controller
    {
        [ValidateInput(false)]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [ApiFilter()]
        public async Task<JsonResult> Index()
        {

            // The method is invoked with a null target and one argument, so it must be static,
            // take the request as its only parameter and return a string.
            var methodInfo = (MethodInfo)ViewBag.MethodInfo;
            object[] mParams = new object[1];
            mParams[0] = Request;

            string returnValue = null;
            Action action = () =>
            {
                returnValue = (string)methodInfo.Invoke(null, mParams);
            };
            // The reflective call runs on a thread-pool task, and the action awaits it before
            // building the response.
            await Task.Run(action);
            return Json(returnValue);
        }
        /// <summary>
        /// Hands the method's string to NewtonJson so that the response is built there.
        /// </summary>
        private JsonResult Json(string json)
        {
            return NewtonJson.Json(json);
        }

    }
}
