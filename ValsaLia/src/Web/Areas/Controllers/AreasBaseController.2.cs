/*
 * Base controller for area controllers that shares request state with actions and views and sends
 * JSON through NewtonJson. Before each action it copies the current user from ViewBag into a
 * field, and after each action it passes any configured view directory on to the view through
 * ViewBag. The paged Json overload wraps rows and page info in one object.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Web.UI;
using ValsaLia.Utils.Chinese;

namespace ValsaLia.Web.Areas.Controllers
{
    /// <summary>
    /// 区域基础控制器
    /// </summary>
    public class AreasBaseController : Controller
    {

        /// <summary>
        /// 当前登录用户
        /// </summary>
        protected CurrentUser CurrentUser;
        /// <summary>
        /// Set only by the second constructor, so it stays null with the parameterless one and
        /// nothing is added to ViewBag.
        /// </summary>
        private string _ClassifyViewDirectory;

        public AreasBaseController()
        {

        }
        public AreasBaseController(string classifyViewDirectory)
        {
            _ClassifyViewDirectory = classifyViewDirectory;
        }
        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            // ViewBag returns null for a missing entry, so CurrentUser is null if nothing stored a
            // user earlier in the request.
            CurrentUser = ViewBag.CurrentUser;
        }
        protected override void OnActionExecuted(ActionExecutedContext context)
        {
            if (!string.IsNullOrEmpty(_ClassifyViewDirectory))
            {
                // This runs after the action but before its result renders, so the view can read
                // the value.
                ViewBag.ClassifyViewDirectory = _ClassifyViewDirectory;
            }
        }
        /// <summary>
        /// json数据返回
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected new JsonResult Json(object data)
        {
            // The new modifier hides Controller.Json for calls made through this type, sending
            // them to NewtonJson.
            return NewtonJson.Json(data);
        }
        /// <summary>
        /// json数据返回
        /// </summary>
        /// <param name="data"></param>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        protected JsonResult Json(IEnumerable<object> data,PageInfo pageInfo)
        {
            // Serialises with the shape {"page": pageInfo, "rows": [..]}.
            var obj = new
            {
                page = pageInfo,
                rows= data
            };
           return NewtonJson.Json(obj);
        }
    }
}
