/*
 * Sends a file named by the "file" query value, with an optional "name" to save it as, through
 * HttpRequestHelper, using the configured site domain as the referer. A missing path or an
 * absolute http or https URL gets 404. A Download state of 1 gives an empty result, and any other
 * state gives 404.
 */
using ValsaLia.Utils;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class DownloadController : Controller
    {
        // GET: E/Download
        [HttpGet]
        public ActionResult Index()
        {
            string file = Request.QueryString["file"];
            string saveAs = Request.QueryString["name"];
            if (string.IsNullOrEmpty(file))
            {
                return HttpNotFound();
            }
            HttpRequestHelper http = new HttpRequestHelper();
            http.Referer = ConfigModelBase<SystemConfig>.Get().Domain;
            if (file.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) || file.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
            {
                return HttpNotFound();
            }
            else
            {
                ResultState res = http.Download(file, saveAs, 8192);
                if (res.State == 1)
                {
                    return new EmptyResult();
                }
                else
                {
                    return HttpNotFound();
                }
            }
        }
    }
}
