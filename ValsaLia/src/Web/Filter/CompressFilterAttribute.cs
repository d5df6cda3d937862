/*
 * Compresses a successful MVC result's response body, but only when the controller set
 * ViewBag.GzipCompression to a value that parses to a nonzero byte and the client sent an
 * Accept-Encoding header. gzip wins over deflate when both are offered; with neither, the body
 * goes out unchanged.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;

namespace ValsaLia.Web.Filter
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class CompressFilterAttribute : ActionFilterAttribute
    {

        public override void OnResultExecuted(ResultExecutedContext filterContext)
        {
            if (filterContext.Exception != null)
            {
                return;
            }
            //是否启用压缩
            byte gzipCompression = 0;
            // A missing ViewBag entry leaves the flag at 0, so compression is opt-in per
            // controller or action.
            if (filterContext.Controller.ViewBag.GzipCompression != null)
            {
                gzipCompression = StringHelper.Format<byte>(filterContext.Controller.ViewBag.GzipCompression.ToString());
            }
            if (gzipCompression == 0)
            {
                return;
            }
            HttpRequestBase request = filterContext.HttpContext.Request;
            string acceptEncoding = request.Headers["Accept-Encoding"];
            if (String.IsNullOrEmpty(acceptEncoding))
            {
                return;
            }
            // Upper-casing makes the checks case-insensitive, so "gzip, deflate" matches GZIP.
            acceptEncoding = acceptEncoding.ToUpperInvariant();
            HttpResponseBase response = filterContext.HttpContext.Response;
            if (acceptEncoding.Contains("GZIP"))
            {
                response.AppendHeader("Content-encoding", "gzip");
                // The new stream wraps the current Filter, so compressed bytes still pass through
                // any filter already installed.
                response.Filter = new GZipStream(response.Filter, CompressionMode.Compress);
            }
            else if (acceptEncoding.Contains("DEFLATE"))
            {
                response.AppendHeader("Content-encoding", "deflate");
                response.Filter = new DeflateStream(response.Filter, CompressionMode.Compress);
            }
        }
    }
}
