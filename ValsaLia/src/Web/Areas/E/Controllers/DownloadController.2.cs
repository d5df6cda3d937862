/*
 * Serves a file named in the query string. It returns 404 when the name is empty or is an absolute
 * http or https URL. Otherwise HttpRequestHelper does the download, with the configured domain as
 * Referer, and its TipsInfo state picks the result.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class DownloadController : Controller
    {

        [HttpGet]
        public ActionResult Index()
        {
            string file = Request.QueryString["file"];
            string name = Request.QueryString["name"];
            if (string.IsNullOrEmpty(file))
            {
                return HttpNotFound();
            }
            HttpRequestHelper http = new HttpRequestHelper();
            http.Referer = SystemConfig.Get().Domain;
            if (file.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || file.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return HttpNotFound();
            }
            else
            {
                // The optional name query value goes to the helper along with the path.
                TipsInfo tips = http.Download(file, name);
                // Only state 1 counts as success; it returns an empty result and adds no body. Any
                // other state gives 404.
                if (tips.State == 1)
                    return new EmptyResult();
                else
                    return HttpNotFound();
            }
        }
    }
}
