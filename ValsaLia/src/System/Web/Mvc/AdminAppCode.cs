/*
 * Supplies MVC helpers: a JSON result that writes string data as it is and serializes other data
 * through JsonHelper, HTML helper extensions that turn a URL into a cached QR-code PNG data URI,
 * and URL helper extensions that build links. Both QR methods look in CacheHelper first, build a
 * bitmap only on a miss, and then store the encoded string so later calls with the same key skip
 * the image work. The ActionUrl overloads that take names all pack them into route values and pass
 * them to the routeValues overload, which uses the route named in the current request's route data
 * when one is present.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using Newtonsoft.Json;
using System.Web.Routing;
using System.Drawing.Imaging;
using System.IO;
using ValsaLia.Utils;

namespace System.Web.Mvc
{
    /// <summary>
    /// 替代MVC自带的JsonResult,解决原来的JsonResult序列化不能序列化DateTime类型的问题
    /// </summary>
    public class NewtonJson : JsonResult
    {
        /// <summary>
        /// Content type falls back to application/json only when ContentType is null or empty, the
        /// encoding is changed only when one is set, and a null Data writes an empty body.
        /// </summary>
        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if ((context.HttpContext == null) || (context.HttpContext.Response == null))
            {
                return;
            }
            context.HttpContext.Response.ContentType = !String.IsNullOrEmpty(ContentType)
                ? ContentType
                : "application/json";

            if (ContentEncoding != null)
            {
                context.HttpContext.Response.ContentEncoding = ContentEncoding;
            }
            if (Data != null)
            {
                // An exact string check means a string is treated as ready-made JSON and written
                // without serializing, so it is not wrapped in quotes a second time.
                if (Data.GetType() == typeof(String))
                {
                    context.HttpContext.Response.Write(Data);
                }
                else
                {
                    context.HttpContext.Response.Write(JsonHelper.JsonParse(Data));
                }
            }
        }
        /// <summary>
        /// Allows GET and sets an explicit utf-8 content type, so the application/json fallback in
        /// ExecuteResult does not apply to results built here.
        /// </summary>
        public static JsonResult Json(object data)
        {
            NewtonJson json = new NewtonJson()
            {
                Data = data,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                ContentType = "application/json;charset=utf-8"
            };
            return json;
        }
    }
    /// <summary>
    /// MVC控件
    /// </summary>
    public static class HtmlHelperQRCodeMethod
    {
        /// <summary>
        /// 根据URL生成二维码
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetQRCode(this HtmlHelper htmlHelper, string url, int pixel = 5, string color = "#000000", string backColor = "#ffffff")
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            string key = "QRCode:" + url.ToLower();
            if (CacheHelper.Contains(key))
            {
                return CacheHelper.Get(key).ToString();
            }

            String s_base64 = "";
            var bitmap = QRCoderHelper.GetPTQRCode(url, pixel, color, backColor);

            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);

                s_base64 = Convert.ToBase64String(stream.ToArray());
                // The data URI prefix lets the returned string go straight into an img src
                // attribute.
                s_base64 = "data:image/png;base64," + s_base64;

            }

            // Stored after encoding so the next call with the same key returns from the cache
            // check above.
            CacheHelper.Add(key, s_base64, 0);

            return s_base64;
        }

        public static string GetQRCode(this HtmlHelper htmlHelper, string url, string logpath, int pixel = 5, string color = "#000000", string backColor = "#ffffff")
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // A separate prefix keeps logo and plain codes for the same URL apart; the logo path
            // and styling are not part of the key.
            string key = "LogoQRCode:" + url.ToLower();
            if (CacheHelper.Contains(key))
            {
                return CacheHelper.Get(key).ToString();
            }

            String s_base64 = "";
            var bitmap = QRCoderHelper.GetLogoQRCode(url, logpath, pixel, color, backColor);

            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);

                s_base64 = Convert.ToBase64String(stream.ToArray());
                s_base64 = "data:image/png;base64," + s_base64;

            }

            CacheHelper.Add(key, s_base64, 0);

            return s_base64;
        }
    }
    /// <summary>
    /// 助手类
    /// </summary>
    public static class UrlHelperExtend
    {
        /// <summary>
        /// 获取当前Action的Url
        /// </summary>
        /// <param name="urlHelper"></param>
        /// <param name="routeValues"></param>
        /// <returns></returns>
        public static string ActionUrl(this UrlHelper urlHelper, object routeValues)
        {
            System.Web.Routing.RouteValueDictionary routeValueDictionary =
                urlHelper.RequestContext.RouteData.Values;
            // routeName stays null unless route data holds a "routeName" value, and an empty value
            // is handled the same as a missing one.
            string routeName = null;
            if(routeValueDictionary.ContainsKey("routeName"))
            {
                routeName = urlHelper.RequestContext.RouteData.Values["routeName"].ToString();
            }
            if (string.IsNullOrEmpty(routeName))
            {
                return urlHelper.RouteUrl(routeValues);
            }
            else
            {
                return urlHelper.RouteUrl(routeName, routeValues);
            }
        }

        /// <summary>
        /// 获取当前Action的Url
        /// </summary>
        /// <param name="urlHelper"></param>
        /// <returns></returns>
        public static string ActionUrl(this UrlHelper urlHelper)
        {
            // Delegates straight to Action(), so the routeName lookup is not used here.
            return urlHelper.Action();
        }

        /// <summary>
        /// 获取当前Action的Url
        /// </summary>
        /// <param name="urlHelper"></param>
        /// <param name="actionName"></param>
        /// <returns></returns>
        public static string ActionUrl(this UrlHelper urlHelper, string actionName)
        {
            // Goes through the routeValues overload, so a named route in the current request is
            // kept.
            return ActionUrl(urlHelper, new { action = actionName });
        }


        /// <summary>
        /// 获取当前Action的Url
        /// </summary>
        /// <param name="urlHelper"></param>
        /// <param name="actionName"></param>
        /// <param name="controllerName"></param>
        /// <returns></returns>
        public static string ActionUrl(this UrlHelper urlHelper, string actionName, string controllerName)
        {
            // For example, ("Edit", "User") becomes { action = "Edit", controller = "User" }
            // before the route lookup.
            return ActionUrl(urlHelper, new { action = actionName, controller = controllerName });
        }


        /// <summary>
        /// 获取当前Action的Url
        /// </summary>
        /// <param name="urlHelper"></param>
        /// <param name="actionName"></param>
        /// <param name="controllerName"></param>
        /// <param name="areaName"></param>
        /// <returns></returns>
        public static string ActionUrl(this UrlHelper urlHelper, string actionName, string controllerName, string areaName)
        {
            // Adds the area to the route values; a null areaName is passed along as it is.
            return ActionUrl(urlHelper, new { action = actionName, controller = controllerName, area = areaName });
        }
    }
}
