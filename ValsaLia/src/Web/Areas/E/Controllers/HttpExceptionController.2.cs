/*
 * Renders the site's error pages. NotFound sets 404 and looks up the current site's template by
 * the request domain and first path segment. When a template is found, it passes that template's
 * directory to the view through ViewBag and route data. Error sets 500. Forbidden and Unauthorized
 * render shared views and leave the status code untouched.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class HttpExceptionController : Controller
    {
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult NotFound()
        {
            string domain = RequestUrlHelper.GetDomain(false);
            SiteBLL siteBLL = new SiteBLL(DbHelper.DbContext());

            int siteId;
            // RawUrl starts with "/", so index 0 is empty and index 1 is the first segment.
            // "/blog/post" gives "blog", and "/" gives "".
            string requestDirectory = Request.RawUrl.Split('/')[1];
            // siteId is only meaningful when a template directory comes back; otherwise it goes
            // unused.
            string templateDirectory = siteBLL.GetTemplateDirectory(domain, requestDirectory, out siteId);
            string viewName = "HttpNotFound";

            Response.StatusCode = (int)System.Net.HttpStatusCode.NotFound;
            // With no matching site, nothing is set in ViewBag or route data, and the HttpNotFound
            // view is rendered without template data.
            if (templateDirectory != null)
            {
                ViewBag.SiteId = siteId;
                ViewBag.ColumnId = 0;
                // ViewBag receives the path with a trailing slash; the route value below gets the
                // same path without it.
                ViewBag.TemplateDirectory = "/Templates/" + templateDirectory + "/";
                RouteData.Values["rootViewDirectory"] = "/Templates/" + templateDirectory;
            }
            return View(viewName);
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Forbidden()
        {
            // Uses a full view path, so the shared view is rendered regardless of the area or
            // template.
            string viewName = "/Views/Shared/HttpForbidden.cshtml";

            return View(viewName);
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Unauthorized()
        {
            string viewName = "/Views/Shared/HttpUnauthorized.cshtml";

            return View(viewName);
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Error()
        {
            Response.StatusCode = (int)System.Net.HttpStatusCode.InternalServerError;
            string viewName = "/Views/Shared/HttpError.cshtml";

            return View(viewName);
        }

    }
}
