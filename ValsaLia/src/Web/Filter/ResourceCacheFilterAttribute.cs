/*
 * Buffers a result's rendered output and then writes the collected text to the response writer
 * that was in place beforehand; OnResultExecuting must run first, because it stores the state that
 * OnResultExecuted reads.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ValsaLia.Web.Filter
{
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Method, Inherited = true)]
    public class ResourceCacheFilterAttribute : ActionFilterAttribute
    {
        private HtmlTextWriter tw;
        private StringWriter sw;
        private StringBuilder sb;
        private System.Web.HttpWriter output;

        public override void OnResultExecuting(ResultExecutingContext filterContext)
        {
            var sb = new StringBuilder();
            var sw = new StringWriter(sb);
            var tw = new HtmlTextWriter(sw);

            // The cast throws InvalidCastException if the current response writer is not an
            // HttpWriter.
            var output = (System.Web.HttpWriter)filterContext.RequestContext.HttpContext.Response.Output;
            // Buffer and original writer go into the per-request Items dictionary, keyed by this
            // attribute instance, instead of fields.
            filterContext.HttpContext.Items[this] = Tuple.Create(sb, output);
            filterContext.RequestContext.HttpContext.Response.Output = tw;
        }

        public override void OnResultExecuted(ResultExecutedContext filterContext)
        {
            // Without a prior OnResultExecuting the lookup yields null, so reading state.Item1
            // throws.
            var state = (Tuple<StringBuilder, System.Web.HttpWriter>)filterContext.HttpContext.Items[this];
            var sb = state.Item1;
            var output = state.Item2;
            string content = sb.ToString();//这就是收集到的html源代码了。当然，可以在输出前，对这段源代码进行进一步操作。 
            output.Write(content);//输出到浏览器。当然可以对源代码进行修改
        }
    }
}
