/*
 * Renders the error views. NotFound works out the site and template directory from the request's
 * domain and first URL segment. When a directory is found, it sets ViewBag values and a
 * rootViewDirectory route value before rendering HttpNotFound. The other actions render fixed
 * shared views. Only NotFound and Error set a status code: 404 and the InternalServerError value.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class HttpExceptionController : Controller
    {
        // GET: /E/HttpException/
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult NotFound()
        {
            //先获取站点域名
            string DomainName = RequestUrlHelper.GetDomain(false);
            SiteBLL siteBLL = new SiteBLL(DbHelper.DbContext());
            int siteId = 0;
            // RawUrl begins with '/', so index 1 is the first path segment. For "/news/a.html"
            // that is "news", and for "/" it is an empty string.
            string dir = Request.RawUrl.Split('/')[1];
            // siteId is filled through ref. A null directory leaves ViewBag and the route values
            // unset, so the view is found by the normal lookup.
            string TemplateDirectory = siteBLL.GetTemplateDirectory(DomainName, dir, ref siteId);
            string viewFileName = "HttpNotFound";
            Response.StatusCode = 404;
            if (TemplateDirectory != null)
            {
                ViewBag.SiteId = siteId;
                ViewBag.ColumnId = 0;
                // The ViewBag value ends with a slash but the route value does not. For a
                // directory "blue" these are "/Templates/blue/" and "/Templates/blue".
                ViewBag.TemplateDirectory = "/Templates/" + TemplateDirectory + "/";
                RouteData.Values["rootViewDirectory"] = "/Templates/" + TemplateDirectory;
            }
            return View(viewFileName);
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Forbidden()
        {
            string viewFileName = "/Views/Shared/HttpForbidden.cshtml";
            return View(viewFileName);
        }
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Unauthorized()
        {
            string viewFileName = "/Views/Shared/HttpUnauthorized.cshtml";
            return View(viewFileName);
        }
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Error()
        {
            Response.StatusCode = (int)HttpCodeEnum.InternalServerError;
            string viewFileName = "/Views/Shared/HttpError.cshtml";
            return View(viewFileName);
        }
    }
}
