/*
 * Admin controller for the pa_httpcache_solution table. A repeated "name" is reported under the
 * label registered in the constructor. After any POST action, HttpCacheSolutionBLL.Init runs
 * again. GetName looks up one row's Name by id from the query string.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.BLL;
namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class HttpCacheSolutionController : DefaultBaseController
    {
        public HttpCacheSolutionController()
            : base("pa_httpcache_solution", "System/Configure")
        {
            CheckRepeatFieldDic.Add("name", "方案名称");
        }

        protected override void OnActionExecuted(System.Web.Mvc.ActionExecutedContext context)
        {
            // Only POST requests trigger Init, so GET actions such as Select and GetName skip it.
            if (context.RequestContext.HttpContext.Request.HttpMethod == "POST")
            {
                HttpCacheSolutionBLL.Init();
            }
            base.OnActionExecuted(context);
        }

        [HttpGet]
        public ActionResult Select()
        {
            return View(); 
        }

        [HttpGet]
        [NotCheckMenuItemPermissions]
        public virtual JsonResult GetName()
        {
            int id = StringHelper.Format<int>(Request.QueryString["id"], "");
            // An id of 0 returns null instead of a JSON result.
            if (id == 0) return null;


            // Data is assigned before Table and DbContext are read from MvcContext.
            MvcContext.Data = Request.QueryString;

            string table = MvcContext.Table;
            var dbContext = MvcContext.DbContext;

            string cwhere = "id=" + id;

            // A null field becomes an empty string, so the JSON always carries a Name string.
            string name = (string)dbContext.GetField(table, "Name", cwhere, null) ?? "";

            return this.Json(new { Name = name});
        }

    }
}
