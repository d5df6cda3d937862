/*
 * Adds Razor view helpers that read request data and ViewBag values, embed JSON in page scripts,
 * build link, script and img tags, and wrap the HttpToken check against repeated submission.
 * LoadCss, LoadScript and LoadImg each split a comma-separated list and send every entry through
 * FormatTemplateFilePath, which falls back to the ViewBag TemplateDirectory for relative paths.
 * TemplateDirectory, PagePath, Title, Keywords, Description and CustomViewParameter read ViewBag
 * entries that the controller has to set before the view renders. ResponseJson replaces the whole
 * response and ends it, so nothing the view writes after the call is sent.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Collections.Specialized;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using System.Text.RegularExpressions;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// 给HtmlHelper添加扩展方法
    /// </summary>
    public static class HtmlHelperExtend
    {
        /// <summary>
        ///  自动把后台的txt格式化为js的Json,避免前台js的'$'MVCRaw报错,避免内容中的</script>会导致JS脚本校验失败
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IHtmlString RawModel(this HtmlHelper htmlHelper, object value)
        {
            // A string is passed on as given; any other value is serialized to JSON, and null
            // reaches the "{}" fallback in the string overload.
            string jsonString = value as string ?? (value == null ? null : JsonHelper.JsonParse(value));
            // Both overloads end in the string version, so the empty-to-{} rule and the </script>
            // escaping also apply to serialized objects.
            return RawModel(htmlHelper, jsonString);
        }

        /// <summary>
        ///  自动把后台的txt格式化为js的Json,避免前台js的'$'MVCRaw报错,避免内容中的</script>会导致JS脚本校验失败
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IHtmlString RawModel(this HtmlHelper htmlHelper, string value)
        {
            // Null or empty text becomes {}, so script such as var m = @Html.RawModel(x); still
            // parses as an empty object.
            if (string.IsNullOrEmpty(value))
            {
                value = "{}";
            }
            else
            {
                //避免内容中的</script>会导致JS脚本校验失败
                value = Regex.Replace(value, "</script>", "<\\/script>", RegexOptions.IgnoreCase);
            }
            // Raw skips HTML encoding, so the escaping above is the only change: a</SCRIPT>b is
            // emitted as a<\/script>b, which does not close the script block but reads the same
            // inside a JavaScript string.
            return htmlHelper.Raw(value);
        }

        /// <summary>
        /// 响应JSON数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="data"></param>
        public static void ResponseJson<T>(this HtmlHelper htmlHelper, T data)
            where T : class
        {
            var resource = htmlHelper.ViewContext.HttpContext;
            var request = resource.Request;
            var response = resource.Response;
            // ClearContent discards anything the view has already buffered, so the body holds only
            // the JSON.
            response.ClearContent();
            response.ContentType = "application/json;charset=utf-8";
            response.Write(JsonHelper.JsonParse(data));
            // End stops the request at this point, so markup that follows the call in the view
            // never reaches the client.
            response.End();
        }

        /// <summary>
        /// HTTP响应对象 当前请求的上下文 HttpResponse对象
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static HttpResponseBase Response(this HtmlHelper htmlHelper)
        {
            var resource = htmlHelper.ViewContext.HttpContext;
            return resource.Response;
        }

        /// <summary>
        /// HTTP请求对象 当前请求的上下文 HttpRequest对象
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static HttpRequestBase Request(this HtmlHelper htmlHelper)
        {
            var resource = htmlHelper.ViewContext.HttpContext;
            return resource.Request;
        }

        /// <summary>
        /// URL参数集合[使用control.RequestQuery("id")获取参数值] ?xxx=yyy
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static NameValueCollection RequestQuery(this HtmlHelper htmlHelper)
        {
            var resource = htmlHelper.ViewContext.HttpContext;
            // QueryString and Form are the request's own collections, and their indexer returns
            // null for a missing key.
            return resource.Request.QueryString;
        }

        /// <summary>
        /// form表单参数集合[使用control.RequestQuery("id")获取参数值] form表单
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static NameValueCollection RequestForm(this HtmlHelper htmlHelper)
        {
            var resource = htmlHelper.ViewContext.HttpContext;
            return resource.Request.Form;
        }

        /// <summary>
        /// 模板的根目录
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string TemplateDirectory(this HtmlHelper htmlHelper)
        {
            // A dynamic ViewBag lookup returns null when the controller set no TemplateDirectory,
            // and the conversion to string fails at runtime if it holds a non-string value.
            return htmlHelper.ViewContext.ViewBag.TemplateDirectory;
        }

        /// <summary>
        /// 获取自动唯一标识符
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string Guid(this HtmlHelper htmlHelper)
        {
            return CommonHelper.NewGuid();
        }

        /// <summary>
        /// 页面路径 /年月/id
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string PagePath(this HtmlHelper htmlHelper)
        {
            return htmlHelper.ViewContext.ViewBag.PagePath;
        }

        /// <summary>
        /// 页面路径的某个节点值 "/month/id" 返回 "id" 
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="idx">从0开始,1号位置是ID</param>
        /// <returns></returns>
        public static string PagePathNode(this HtmlHelper htmlHelper, int idx = 0)
        {
            var PagePath = htmlHelper.PagePath();
            if (PagePath == null) { return null; }
            // Empty segments are dropped, so leading, trailing or doubled slashes do not shift the
            // indexes: /201805/12 gives [201805, 12].
            var PagePathWords = ((string)PagePath).Split('/').Where(s => !String.IsNullOrEmpty(s)).ToArray();
            var PagePathMaxCount = PagePathWords.Length;
            // A negative index is clamped to the first segment, and an index past the end returns
            // null instead of throwing; with two segments, idx 1 returns 12 and idx 2 returns
            // null.
            if (idx <= 0) { idx = 0; }
            if (idx >= PagePathMaxCount) { return null; }
            return PagePathWords[idx];
        }

        /// <summary>
        /// 获取自定义视图参数值 模板的自定义设置html中标签页和 //[] js中用//[视图参数] @{{ }}中用__[视图参数] 中括号中的key-value值 获取视图参数
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="name">参数名</param>
        /// <returns></returns>
        public static string CustomViewParameter(this HtmlHelper htmlHelper, string name)
        {
            // ViewBag must hold a Regex Match whose named groups are the parameters; a name that
            // the pattern does not define returns an empty string rather than null.
            Match parameterMatch = htmlHelper.ViewContext.ViewBag.CustomViewParameter;
            return parameterMatch.Groups[name].Value;
        }

        /// <summary>
        /// 加载CSS 
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="filePath"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static MvcHtmlString LoadCss(this HtmlHelper htmlHelper, string filePath, string prefix = null)
        {
            // Null or empty input gives empty markup rather than a tag with no href.
            if (String.IsNullOrEmpty(filePath))
            {
                return MvcHtmlString.Create("");
            }
            var sBuilder = new StringBuilder();
            // Empty entries, as from a trailing comma or a doubled one, are skipped, so
            // a.css,,/b.css yields two link tags in list order.
            var srcs = filePath.Split(',');
            foreach (var src in srcs)
            {
                if (!String.IsNullOrEmpty(src))
                {
                    //格式化模板文件的路径
                    var actualHref = htmlHelper.FormatTemplateFilePath(src, prefix);
                    sBuilder.Append("<link href=\"" + actualHref + "\" type=\"text/css\" rel=\"stylesheet\" />");
                }
            }
            return MvcHtmlString.Create(sBuilder.ToString());
        }

        /// <summary>
        /// 加载脚本 
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="filePath"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static MvcHtmlString LoadScript(this HtmlHelper htmlHelper, string filePath, string prefix = null)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                return MvcHtmlString.Create("");
            }
            var sBuilder = new StringBuilder();
            // Splitting and path rules match LoadCss; each non-empty entry becomes its own script
            // tag in the order written, which keeps dependency order under the caller's control.
            var srcs = filePath.Split(',');
            foreach (var src in srcs)
            {
                if (!String.IsNullOrEmpty(src))
                {
                    //格式化模板文件的路径
                    var actualSrc = htmlHelper.FormatTemplateFilePath(src, prefix);
                    sBuilder.Append("<script src=\"" + actualSrc + "\" type=\"text/javascript\"></script>");
                }
            }
            return MvcHtmlString.Create(sBuilder.ToString());
        }

        /// <summary>
        /// 加载图片 
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="imagPath"></param>
        /// <param name="dataAttributes"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static MvcHtmlString LoadImg(this HtmlHelper htmlHelper, string imagPath, string dataAttributes = null, string prefix = null)
        {
            if (String.IsNullOrEmpty(imagPath))
            {
                return MvcHtmlString.Create("");
            }
            var sBuilder = new StringBuilder();
            // Every image in the list gets the same dataAttributes text, appended verbatim after
            // src; null appends nothing and gives <img src="..." >.
            var srcs = imagPath.Split(',');
            foreach (var src in srcs)
            {
                if (!String.IsNullOrEmpty(src))
                {
                    //格式化模板文件的路径
                    var actualSrc = htmlHelper.FormatTemplateFilePath(src, prefix);
                    sBuilder.Append("<img src=\"" + actualSrc + "\" " + dataAttributes + ">");
                }
            }
            return MvcHtmlString.Create(sBuilder.ToString());
        }

        /// <summary>
        /// 获取标题
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string Title(this HtmlHelper htmlHelper)
        {
            // Like the other ViewBag readers, Title, Keywords and Description return null when the
            // controller left the entry unset.
            return htmlHelper.ViewContext.ViewBag.Title;
        }

        /// <summary>
        /// 获取关键字
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string Keywords(this HtmlHelper htmlHelper)
        {
            return htmlHelper.ViewContext.ViewBag.Keywords;
        }

        /// <summary>
        /// 获取描述
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string Description(this HtmlHelper htmlHelper)
        {
            return htmlHelper.ViewContext.ViewBag.Description;
        }

        /// <summary>
        /// 格式化模板文件的路径 filePath 不以http://、https://或/开头时,加上prefix(为空时为模板的根目录);以/开头为从网站根目录开始的路径,以http://或https://开头为绝对URL地址.
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="filePath"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static string FormatTemplateFilePath(this HtmlHelper htmlHelper, string filePath, string prefix = null)
        {
            // Trimming first lets callers put spaces after the commas, as in a.css, b.css.
            filePath = filePath.Trim();
            // An absolute URL or a site-root path is used as given, and any prefix passed in is
            // discarded, so /js/a.js with prefix cdn/ stays /js/a.js.
            if (filePath.IndexOf("http://", StringComparison.OrdinalIgnoreCase) == 0
              || filePath.IndexOf("https://", StringComparison.OrdinalIgnoreCase) == 0
              || filePath.IndexOf("/", StringComparison.OrdinalIgnoreCase) == 0)
            {
                prefix = "";
            }
            else if (String.IsNullOrEmpty(prefix))
            {
                // A slash is added only to the template directory; a prefix from the caller is
                // joined exactly as written, so prefix cdn with a.css gives cdna.css.
                prefix = TemplateDirectory(htmlHelper);
                if (!prefix.EndsWith("/")) { prefix += "/"; }
            }
            // Example: js/a.js with no prefix and TemplateDirectory /tpl gives /tpl/js/a.js.
            return prefix + filePath;
        }

        #region HttpToken防重复提交处理 //[{{helper.GetHttpToken()}}]获取当前的HttpToken,//[{{helper.ValidateHttpToken( this.RequestQuery("HttpToken") )}}]验证客户端提交的HttpToken有效性

        /// <summary>
        /// 获取当前的HttpToken
        /// </summary>
        /// <param name="timeOutMinutes">HttpToken区块增加过期时间5分钟，防止被模拟HTTP提交骗取数据</param>
        /// <param name="notExistsCreate"></param>
        /// <returns></returns>
        public static string GetHttpToken(this HtmlHelper htmlHelper, int timeOutMinutes = 5, bool notExistsCreate = false)
        {
            var sessionId = StringHelper.SessionId();
            // Each call builds a new HttpTokenHelper from the session id and the timeout, and
            // notExistsCreate is passed to Get unchanged.
            var httpTokenHelper = new HttpTokenHelper(sessionId, timeOutMinutes);
            return httpTokenHelper.Get(notExistsCreate);
        }

        /// <summary>
        /// 验证客户端提交的HttpToken有效性
        /// </summary>
        /// <param name="httpToken"></param>
        /// <returns></returns>
        public static TipsInfo ValidateHttpToken(this HtmlHelper htmlHelper, string httpToken)
        {
            var sessionId = StringHelper.SessionId();
            // Validation always builds its helper with a 5-minute timeout, whatever timeOutMinutes
            // was used when the token was fetched.
            var httpTokenHelper = new HttpTokenHelper(sessionId, 5);
            return httpTokenHelper.Validate(httpToken);
        }

        #endregion

        /// <summary>
        /// Partial 需要传递ViewDataDictionary inheritContextViewData = false;
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static ViewDataDictionary ViewDataDictionary(this HtmlHelper htmlHelper, bool inheritContextViewData = true)
        {
            // true copies the current view's entries into a new dictionary, so a partial sees the
            // parent's data but adding entries there leaves the parent unchanged; false gives an
            // empty dictionary.
            var viewDataDictionary = inheritContextViewData ? new ViewDataDictionary(htmlHelper.ViewContext.ViewData) : new ViewDataDictionary();
            return viewDataDictionary;
        }
    }
}
