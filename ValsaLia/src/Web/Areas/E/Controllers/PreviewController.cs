/*
 * Redirects preview requests for a site, a column or an info item to their public URLs. Site and
 * Column share the database context opened in the constructor, while Info opens its own and leaves
 * URL building to InfoDataUrlBLL.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Utils;
using System.Web.Caching;
using System.Web.WebPages;
using ValsaLia.Utils.ORM;
using System.IO;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.E.Controllers
{
    [NotCheckMenuItemPermissions]
    public class PreviewController : BaseController
    {
        DataBaseContext _DbContext;

        public PreviewController()
        {
            _DbContext = DbHelper.DbContext();
        }

        /// <summary>
        /// 预览站点
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Site()
        {
            int siteId = StringHelper.Format<int>(Request.QueryString["id"]);
            var url = WebUrlBuildBLL.GetSiteUrlPrefix(_DbContext, siteId, true);
            // Response.Redirect writes the redirect directly, so the action returns null instead
            // of a result.
            Response.Redirect(url);
            return null;
        }


        /// <summary>
        /// 预览栏目
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Column()
        {
            int id = StringHelper.Format<int>(Request.QueryString["id"]);
            // The column row is read by id into a dynamic object whose SiteId, Path, ColumnType
            // and ZdyUrl fields are used below.
            var dycColumn = QueryToDynamic.QueryFirst(_DbContext, "pa_column", "*", "id=" + id, null);
            int siteId = dycColumn.SiteId;
            string path = dycColumn.Path;
            // A trailing slash makes prefix plus path point at a folder, so "news" becomes
            // "news/". An empty path stays empty, which gives the site root.
            if (!string.IsNullOrEmpty(path) && !path.EndsWith("/"))
            {
                path += "/";
            }

            string url = "";
            // Single-page columns go to their stored ZdyUrl instead of the site prefix plus path.
            if (dycColumn.ColumnType == (int)ColumnTypeEnum.OnePage)//单网页
            {
                url = dycColumn.ZdyUrl;
            }
            else
            {
                url = WebUrlBuildBLL.GetSiteUrlPrefix(_DbContext, siteId, true) + path;
            }
            Response.Redirect(url);
            return null;
        }


        /// <summary>
        /// 预览信息内容
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Info()
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            string url = InfoDataUrlBLL.GetInfoUrl(Request, dbContext);
            // A null URL means the request could not be resolved, and a plain message is returned
            // instead.
            if (url != null)
            {
                return new RedirectResult(url);
            }
            return Content("无效的参数!");
        }



    }
}
