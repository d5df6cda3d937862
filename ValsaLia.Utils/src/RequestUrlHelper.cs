/*
 * Reads the host, port and scheme of the current ASP.NET request URL and builds a base address
 * string from them. Each method goes through HttpContext.Current, so it only works while a request
 * is being handled.
 */
using System;
using System.Web;

namespace ValsaLia.Utils {
    public class RequestUrlHelper {
        public static string GetHost() {
            return HttpContext.Current.Request.Url.Host;
        }

        public static int GetPort() {
            return HttpContext.Current.Request.Url.Port;
        }

        public static bool IsHttps() {
            return HttpContext.Current.Request.Url.ToString().ToLower().Contains("https://");
        }

        public static string GetDomain(bool appendTrailingSlash = true) {
            var domain = "";
            var uri = HttpContext.Current.Request.Url;
            if(uri.ToString().ToLower().Contains("https://")) {
                domain = "https://";
            } else {
                domain = "http://";
            }

            domain += uri.Host;
            var port = uri.Port;
            switch(port) {
                case 80:
                    break;
                case 443:
                    break;
                default:
                    domain += ":" + port.ToString();
                    break;
            }

            if(appendTrailingSlash) {
                domain += "/";
            }

            return domain;
        }
    }
}
