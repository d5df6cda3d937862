/*
 * Base controller for area controllers: before each action it copies the current user from ViewBag
 * into a field, and after each action it exposes an optional view directory through ViewBag. JSON
 * responses go through NewtonJson, and the paging overload wraps rows with page info.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Common;
using System.Data.Common;
using System.Web.Security;
using ValsaLia.Utils.ORM;
using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.Controllers
{
    /// <summary>
    /// 信息表基类
    /// </summary>
    public class AreasBaseController : Controller
    {
        /// <summary>
        /// Filled from ViewBag in OnActionExecuting, so it is null until an action starts.
        /// </summary>
        protected CurrentUser CurrentUser;
        private string _ClassifyViewDirectory = null;

        public AreasBaseController() { }
        public AreasBaseController(string classifyViewDirectory)
        {
            _ClassifyViewDirectory = classifyViewDirectory;
        }
        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            CurrentUser = ViewBag.CurrentUser;
        }
        protected override void OnActionExecuted(ActionExecutedContext context)
        {
            // Skipped when the parameterless constructor was used or an empty directory was
            // passed.
            if (!string.IsNullOrEmpty(_ClassifyViewDirectory))
            {
                ViewBag.ClassifyViewDirectory = _ClassifyViewDirectory;
            }
        }

        /// <summary>
        /// 重写Controller类JSON方法，重写之后JSON的序列化方式为  Newtonsoft.Json
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected new JsonResult Json(object data)
        {
            return NewtonJson.Json(data);
        }
        /// <summary>
        /// 重写Controller类JSON方法，重写之后JSON的序列化方式为  Newtonsoft.Json
        /// </summary>
        /// <param name="data">数据包括list 对象列表  和 pageinfo分页对象信息</param>
        /// <returns></returns>
        protected JsonResult Json(IEnumerable<object> data, PageInfo pageInfo)
        {
            // Sends one object whose page property holds pageInfo and whose rows property holds
            // data.
            return NewtonJson.Json(new
            {
                page = pageInfo,
                rows = data
            });
        }
    }
}
