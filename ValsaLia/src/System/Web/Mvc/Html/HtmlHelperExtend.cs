/*
 * Extension methods on the MVC HtmlHelper that let Razor views read per-request values and emit
 * markup. Some values come from the request and response: the query string and form collections.
 * Others come from what a controller placed in the ViewBag: template directory, page path, SEO
 * title, keywords and description, and a regex Match of custom view parameters. The Load helpers
 * split a comma-separated list, resolve each entry through FormatTemplateFilePath against the
 * ViewBag template directory, and join the tags into one unencoded string. RawModel writes a model
 * as raw JSON for inline scripts, while ResponseJson writes JSON straight to the response and ends
 * it.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// Html助手扩展
    /// </summary>
    public static class HtmlHelperExtend
    {
        #region Json方式输出Model数据
        /// <summary>
        /// Json方式输出Model数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IHtmlString RawModel(this HtmlHelper htmlHelper, object value)
        {
            // A string is written as given; any other model is serialized to JSON, and null gives "{}".
            var str = value as string ?? (value == null ? null : JsonHelper.JsonParse(value));
            // Hands off to the string overload, so both paths share its empty check and
            // closing-script-tag rewriting.
            return RawModel(htmlHelper, str);
        }

        /// <summary>
        /// Json方式输出Model数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IHtmlString RawModel(this HtmlHelper htmlHelper, string value)
        {
            // An empty string is handled like null, so an assignment such as var m =
            // @Html.RawModel(x); still receives an object literal.
            if (string.IsNullOrEmpty(value))
            {
                value = "{}";
            }
            else
            {
                //防止value包含了</script>标签时输出脚本报错，在解析前处理下
                value = Regex.Replace(value, "</script>", @"<\/script>", RegexOptions.IgnoreCase);
            }
            // Raw skips HTML encoding so the JSON quotes reach the page unchanged; only the
            // closing tag was rewritten, e.g. "a</SCRIPT>b" becomes "a<\/script>b" and the browser
            // does not end the script block there.
            return htmlHelper.Raw(value);
        }
        #endregion

        #region 返回json字符串到客户端
        /// <summary>
        /// 返回json字符串到客户端
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="data">T对象</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static void ResponseJson<T>(this HtmlHelper htmlHelper, T data) where T : class
        {
            var httpContext = htmlHelper.ViewContext.HttpContext;
            var response = httpContext.Response;
            // Clears content already buffered, so the body carries only the JSON and not view
            // markup rendered before this call.
            response.ClearContent();
            response.ContentType = "application/json;charset=utf-8";

            var json = JsonHelper.JsonParse(data);
            response.Write(json);
            // In classic ASP.NET End aborts the current request thread, so nothing after this call
            // in the view runs or adds to the body.
            response.End();
        }
        #endregion

        #region 获取Response,Request属性
        /// <summary>
        /// These four helpers are shortcuts to the current request's objects through the view
        /// context.
        /// </summary>
        public static HttpResponseBase Response(this HtmlHelper htmlHelper)
        {
            return htmlHelper.ViewContext.HttpContext.Response;
        }

        public static HttpRequestBase Request(this HtmlHelper htmlHelper)
        {
            return htmlHelper.ViewContext.HttpContext.Request;
        }

        /// <summary>
        /// 获取QueryString
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static NameValueCollection RequestQuery(this HtmlHelper htmlHelper)
        {
            return htmlHelper.ViewContext.HttpContext.Request.QueryString;
        }

        /// <summary>
        /// 获取Form参数
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static NameValueCollection RequestForm(this HtmlHelper htmlHelper)
        {
            return htmlHelper.ViewContext.HttpContext.Request.Form;
        }
        #endregion

        #region 获取当前模板所在目录
        /// <summary>
        /// 获取当前模板所在目录
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string TemplateDirectory(this HtmlHelper htmlHelper)
        {
            // Read from the dynamic ViewBag; the result is null unless something set
            // TemplateDirectory, and a non-string value fails the run-time conversion to string.
            return htmlHelper.ViewContext.ViewBag.TemplateDirectory;
        }
        #endregion

        #region 获取GUID字符串
        /// <summary>
        /// 获取GUID字符串
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string Guid(this HtmlHelper htmlHelper)
        {
            // The format of the returned string is decided by CommonHelper.NewGuid.
            return CommonHelper.NewGuid();
        }
        #endregion

        #region 获取当前页面路径
        /// <summary>
        /// 获取当前页面路径
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string PagePath(this HtmlHelper htmlHelper)
        {
            // Null when no page path was put in the ViewBag.
            return htmlHelper.ViewContext.ViewBag.PagePath;
        }

        /// <summary>
        /// 获取当前页面路径的节点
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="idx">节点索引</param>
        /// <returns></returns>
        public static string PagePathNode(this HtmlHelper htmlHelper, int idx = default(int))
        {
            //取值
            var pagePath = htmlHelper.PagePath();
            // A missing page path gives null rather than an exception.
            if (pagePath == null)
                return null;

            //去掉空格
            var paths = pagePath.Split('/').Where(s => !string.IsNullOrEmpty(s)).ToArray();
            // Empty segments from leading, trailing or doubled slashes are dropped first, so
            // "/news/list/detail" gives the nodes news, list and detail.
            var pathsLen = paths.Length;

            //限定范围
            if (idx <= 0)
                idx = 0;
            // Negative indexes are clamped to the first node while an index past the end gives
            // null: with three nodes, idx -2 gives "news", idx 1 gives "list" and idx 3 gives
            // null.
            if (idx >= pathsLen)
                return null;

            //返回
            return paths[idx];
        }
        #endregion

        #region 取出自定义模型页面参数
        /// <summary>
        /// 取出自定义模型页面参数
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="name">参数名称</param>
        /// <returns></returns>
        public static string CustomViewParameter(this HtmlHelper htmlHelper, string name)
        {
            Match match = htmlHelper.ViewContext.ViewBag.CustomViewParameter;
            // Returns the text of the named group, which is an empty string when that group did
            // not capture or is not in the pattern.
            return match.Groups[name].Value;
        }
        #endregion

        #region 加载CSS文件
        /// <summary>
        /// 加载CSS文件
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="filePath">相对路径，支持多个路径，用,分隔</param>
        /// <param name="prefix">文件路径前缀</param>
        /// <returns></returns>
        public static MvcHtmlString LoadCss(this HtmlHelper htmlHelper, string filePath, string prefix = null)
        {
            // Null or empty input gives empty markup instead of a tag.
            if (string.IsNullOrEmpty(filePath))
                return MvcHtmlString.Create("");

            var html = new StringBuilder();
            foreach (var link in filePath.Split(','))
            {
                // Splitting "a.css,,b.css" yields an empty middle entry, which is skipped here.
                if (string.IsNullOrEmpty(link))
                    continue;

                var url = FormatTemplateFilePath(htmlHelper, link, prefix);
                // Each entry becomes one link tag; e.g. "site.css" with template directory
                // "/tpl/a" gives href "/tpl/a/site.css".
                html.Append("<link href=\"" + url + "\" type=\"text/css\" rel=\"stylesheet\" />");
            }
            // Wrapping in MvcHtmlString makes Razor write the tags without encoding them.
            return MvcHtmlString.Create(html.ToString());
        }
        #endregion

        #region 加载Script文件
        /// <summary>
        /// 加载Script文件
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="filePath">相对路径，支持多个路径，用,分隔</param>
        /// <param name="prefix">文件路径前缀</param>
        /// <returns></returns>
        public static MvcHtmlString LoadScript(this HtmlHelper htmlHelper, string filePath, string prefix = null)
        {
            if (string.IsNullOrEmpty(filePath))
                return MvcHtmlString.Create("");

            var html = new StringBuilder();
            foreach (var link in filePath.Split(','))
            {
                if (string.IsNullOrEmpty(link))
                    continue;

                // Script paths are resolved exactly like the CSS paths above, so absolute and
                // root-relative entries keep their form.
                var url = FormatTemplateFilePath(htmlHelper, link, prefix);
                html.Append("<script src=\"" + url + "\" type=\"text/javascript\"></script>");
            }
            return MvcHtmlString.Create(html.ToString());
        }
        #endregion

        #region 加载Img文件
        /// <summary>
        /// 加载Img文件
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="imagPath">相对路径，支持多个路径，用,分隔</param>
        /// <param name="dataAttributes">html5自定义属性：data-zoom="7"</param>
        /// <param name="prefix">文件路径前缀</param>
        /// <returns></returns>
        public static MvcHtmlString LoadImg(this HtmlHelper htmlHelper, string imagPath, string dataAttributes = null, string prefix = null)
        {
            if (string.IsNullOrEmpty(imagPath))
                return MvcHtmlString.Create("");

            var html = new StringBuilder();
            foreach (var path in imagPath.Split(','))
            {
                if (string.IsNullOrEmpty(path))
                    continue;

                var url = FormatTemplateFilePath(htmlHelper, path, prefix);
                // dataAttributes is placed verbatim after src, e.g. data-zoom="7" gives <img
                // src="..." data-zoom="7">; with null only a space is added.
                html.Append("<img src=\"" + url + "\" " + dataAttributes + ">");
            }
            return MvcHtmlString.Create(html.ToString());
        }
        #endregion

        #region 输出SEO信息
        /// <summary>
        /// 输出Title信息
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string Title(this HtmlHelper htmlHelper)
        {
            // Title, Keywords and Description read ViewBag entries set elsewhere and return null
            // when unset.
            return htmlHelper.ViewContext.ViewBag.Title;
        }

        /// <summary>
        /// 输出Keywords信息
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string Keywords(this HtmlHelper htmlHelper)
        {
            return htmlHelper.ViewContext.ViewBag.Keywords;
        }

        /// <summary>
        /// 输出Description信息
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string Description(this HtmlHelper htmlHelper)
        {
            return htmlHelper.ViewContext.ViewBag.Description;
        }  
        #endregion

        #region 统一返回模板文件物理路径
        /// <summary>
        /// 统一返回模板文件物理路径
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="filePath">相对路径</param>
        /// <param name="prefix">文件路径前缀</param>
        /// <returns></returns>
        public static string FormatTemplateFilePath(this HtmlHelper htmlHelper, string filePath, string prefix = null)
        {
            // Trimming lets lists like "a.css, b.css" work, since the space after the comma would
            // otherwise stay in the URL.
            filePath = filePath.Trim();
            if (filePath.IndexOf("http://", StringComparison.OrdinalIgnoreCase) == 0 || filePath.IndexOf("https://", StringComparison.OrdinalIgnoreCase) == 0 || filePath.IndexOf("/", StringComparison.OrdinalIgnoreCase) == 0)
            {
                prefix = "";
            }
            else if (string.IsNullOrEmpty(prefix))
            {
                // Without a prefix the template directory is used with a slash added when missing:
                // "/tpl/a" and "js/app.js" give "/tpl/a/js/app.js". A passed prefix is used
                // exactly as given, so "cdn" and "x.js" give "cdnx.js".
                prefix = htmlHelper.TemplateDirectory();
                if (!prefix.EndsWith("/"))
                    prefix += "/";
            }
            return prefix + filePath;
        }
        #endregion

        #region 根据当前会话Id获取HttpTokenId字符串
        /// <summary>
        /// 根据当前会话Id获取HttpTokenId字符串
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="timeOutMinutes">HttpToken最长有效时间(分钟),默认五分钟</param>
        /// <param name="notExistsCreate">不存在则创建</param>
        /// <returns></returns>
        public static string GetHttpToken(this HtmlHelper htmlHelper, int timeOutMinutes = 5, bool notExistsCreate = false)
        {
            // A new HttpTokenHelper is built on each call from the current session id and the
            // given lifetime, and notExistsCreate is passed through to Get.
            var httpTokenHelper = new HttpTokenHelper(StringHelper.SessionId(null), timeOutMinutes);
            return httpTokenHelper.Get(notExistsCreate);
        }

        /// <summary>
        /// 验证Http令牌
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="httpToken">令牌值</param>
        /// <returns></returns>
        public static TipsInfo ValidateHttpToken(this HtmlHelper htmlHelper, string httpToken)
        {
            // Validation always uses a five-minute lifetime, whatever value was given to
            // GetHttpToken.
            var httpTokenHelper = new HttpTokenHelper(StringHelper.SessionId(null), 5);
            return httpTokenHelper.Validate(httpToken);
        } 
        #endregion

        #region 创建独立的富客户端ViewDataDictionary
        /// <summary>
        /// 创建独立的富客户端ViewDataDictionary
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="inheritContextViewData">是否继承上下文模板视图数据</param>
        /// <returns></returns>
        public static ViewDataDictionary ViewDataDictionary(this HtmlHelper htmlHelper, bool inheritContextViewData = true)
        {
            ViewDataDictionary viewData;
            if (inheritContextViewData)
            {
                // When inheriting, the dictionary is built from the current view's ViewData,
                // otherwise it starts empty, so a partial rendered with it sees the page's view
                // data or none.
                viewData = new ViewDataDictionary(htmlHelper.ViewContext.ViewData);
            }
            else
            {
                viewData = new ViewDataDictionary();
            }

            return viewData;
        } 
        #endregion
    }
}
