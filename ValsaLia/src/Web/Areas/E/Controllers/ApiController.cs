/*
 * Runs the API method chosen before the action executes, passing it the current request, and
 * returns its string result as JSON through NewtonJson.
 */
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class ApiController : Controller
    {
        [ValidateInput(false)]
        [ApiFilter]
        public async Task<JsonResult> Index()
        {
            //获取方法
            MethodInfo methodInfo = (MethodInfo)ViewBag.MethodInfo;
            object[] mParams = new object[] { Request };
            string returnValue = null;

            await Task.Run(() =>
            {
                // The null target means the method must be static; it takes the request as its
                // only argument, and a non-string result makes the cast throw.
                returnValue = (string)methodInfo.Invoke(null, mParams);
            });

            return Json(returnValue);

        }

        private JsonResult Json(string json)
        {
            return NewtonJson.Json(json);
        }
    }
}
