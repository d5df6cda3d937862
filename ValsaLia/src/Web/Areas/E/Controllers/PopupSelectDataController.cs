/*
 * Serves the popup data picker as JSON. A GET to index copies the query-string parameters and
 * passes them, along with the current user, to SelectData.PageListData. The user is read from
 * ViewBag in OnActionExecuting, which runs before index.
 */
using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.BLL;
using System.Collections.Specialized;

namespace ValsaLia.Web.Areas.E.Controllers
{
    /// <summary>
    /// 数据选择器
    /// </summary>
    public class PopupSelectDataController : BaseController
    {
        private CurrentUser _CurrentUser;
        private SelectData _Bll;
        public PopupSelectDataController()
        {
            _Bll = new SelectData();
        }
        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            _CurrentUser = ViewBag.CurrentUser;
        }
        [HttpGet]
        public virtual JsonResult index()
        {
            NameValueCollection data = new NameValueCollection();
            // Copies the query-string pairs into a new collection rather than passing
            // Request.QueryString itself.
            data.Add(Request.QueryString);
            PopupDataSorce result = _Bll.PageListData(data, _CurrentUser);
            return Json(result);
        }
    }
}
