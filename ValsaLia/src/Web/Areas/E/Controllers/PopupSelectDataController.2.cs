/*
 * Returns one page of selectable records as JSON for a popup. OnActionExecuting stores the current
 * user from ViewBag before the action runs, and index passes that user with the query string to
 * SelectData.PageListData.
 */
using System.Collections.Specialized;
using System.Web.Mvc;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.E.Controllers
{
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
            // This copies the query-string pairs into a new collection, so PageListData gets its
            // own collection rather than the request's.
            data.Add(Request.QueryString);
            PopupDataSorce list = _Bll.PageListData(data, _CurrentUser);
            return Json(list);
        }
    }
}
