/*
 * Sends preview requests for a site, a column or an information item on to their public URLs. Site
 * and Column read an integer id from the query string and build the URL from the site's URL
 * prefix. Info leaves URL building to InfoDataUrlBLL.
 */
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.E.Controllers
{
    /// <summary>
    /// 预览相关的控制器
    /// </summary>
    [NotCheckMenuItemPermissions]
    public class PreviewController : BaseController
    {
        /// <summary>
        /// Created once per controller instance and used by Site and Column; Info opens its own
        /// context.
        /// </summary>
        private Utils.ORM.DataBaseContext _DbContext;
        public PreviewController() : base()
        {
            _DbContext = DbHelper.DbContext();
        }
        /// <summary>
        /// 全站预览入口
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Site()
        {            
            int siteId = Request.QueryString["id"].Format<int>();
            string url = WebUrlBuildBLL.GetSiteUrlPrefix(_DbContext, siteId, true);
            // Response.Redirect writes the redirect directly, so the action returns null instead
            // of a result.
            Response.Redirect(url);
            return null;
        }
        /// <summary>
        /// 栏目预览入口
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Column()
        {            
            int columnId = Request.QueryString["id"].Format<int>();
            var column = _DbContext.QueryFirst("pa_column", "*", "id=" + columnId);
            int siteId = column.SiteId;
            string columnDir = column.Path;
            // The path gets a trailing slash so it names a directory under the site prefix: "news"
            // gives prefix + "news/". An empty path leaves the site root.
            if (!string.IsNullOrEmpty(columnDir) && !columnDir.EndsWith("/"))
            {
                columnDir += "/";
            }
            string url = "";
            // Column type 3 goes to its stored ZdyUrl as it is, without the site prefix.
            if (column.ColumnType == 3)
            {
                url = column.ZdyUrl;
            }
            else
            {
                string siteUrl = WebUrlBuildBLL.GetSiteUrlPrefix(_DbContext, siteId, true);
                url = siteUrl + columnDir;
            }
            Response.Redirect(url);
            return null;
        }
        /// <summary>
        /// 信息预览入口
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Info()
        {
            var dataBase = DbHelper.DbContext();
            string url = InfoDataUrlBLL.GetInfoUrl(Request, dataBase);
            // A null URL means the request did not resolve to an item, so plain text is returned
            // instead of a redirect.
            if (url != null)
            {
                return new RedirectResult(url);
            }
            return Content("无效的参数!");
        }
    }
}
