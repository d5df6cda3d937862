/*
 * Passes the user's token cookie to a requested redirect target by appending it as a usertoken
 * query parameter. The target must be a local URL, or an absolute http or https URL whose host
 * IsOwnHost accepts. The checks run in a fixed order: a missing redirectUrl, then an invalid
 * target, then a missing token, and each failure answers with a plain text message instead of
 * redirecting.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;
using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class AuthController : Controller
    {
        [HttpGet]
        public ActionResult Index()
        {
            string userToken = Request.Cookies["UserToken"]?.Value;

            string redirectUrl = Request.QueryString["redirectUrl"];
            if (string.IsNullOrEmpty(redirectUrl))
            {
                return Content("redirectUrl参数不能为空!");
            }
            Uri target;
            if (!Url.IsLocalUrl(redirectUrl) && (!Uri.TryCreate(redirectUrl, UriKind.Absolute, out target) || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps) || !IsOwnHost(target.Host)))
            {
                return Content("redirectUrl参数无效!");
            }
            if (string.IsNullOrEmpty(userToken))
            {
                return Content("未登录或登录超时!");
            }
            else
            {
                // A "?" or "=" anywhere in the URL is taken to mean a query string already exists.
                // For example, "/a?b=1" becomes "/a?b=1&usertoken=…" while "/a" becomes
                // "/a?usertoken=…".
                if (redirectUrl.Contains("?") || redirectUrl.Contains("="))
                {
                    redirectUrl = redirectUrl + "&usertoken=" + Server.UrlEncode(userToken);
                }
                else
                {
                    redirectUrl = redirectUrl + "?usertoken=" + Server.UrlEncode(userToken);
                }
                return Redirect(redirectUrl);
            }
        }

        // The token goes back only to a host this application serves: the request's, the system,
        // admin and member domains, and each site's domain.
        private bool IsOwnHost(string host)
        {
            if (string.Equals(host, Request.Url.Host, StringComparison.OrdinalIgnoreCase)) return true;
            SystemConfig config = SystemConfig.Get();
            var domains = new SiteBLL().GetList().Select(s => (string)s.Domain).Concat(new[] { config.Domain, config.AdminDomain, config.MemberDomain });
            // Each domain is normalized by StringHelper.DomainFormat and cut at its first colon,
            // so a configured port does not stop it matching the bare host.
            return domains.Any(d => string.Equals(StringHelper.DomainFormat(d).Split(':')[0], host, StringComparison.OrdinalIgnoreCase));
        }

    }
}
