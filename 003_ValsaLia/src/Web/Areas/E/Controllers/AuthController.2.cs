/*
 * Passes a logged-in user's token, taken from the UserToken cookie, to another address by adding
 * it to the redirect URL's query string.
 */
using System;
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
            // redirectUrl is checked before the token, so a missing URL is reported even when the
            // caller has no login.
            if (string.IsNullOrEmpty(redirectUrl))
            {
                return Content("redirectUrl参数不能为空!");
            }
            if (string.IsNullOrEmpty(userToken))
            {
                return Content("未登录或登录超时!");
            }
            else
            {
                // A '?' or '=' is taken to mean a query already exists, so the token is added with
                // '&'. For example, 'a.aspx?x=1' becomes 'a.aspx?x=1&usertoken=…', and 'a.aspx'
                // gets '?usertoken=…'.
                if (redirectUrl.Contains("?") || redirectUrl.Contains("="))
                {
                    // URL-encoding stops characters in the token from splitting or ending the
                    // query value.
                    redirectUrl = redirectUrl + "&usertoken=" + Server.UrlEncode(userToken);
                }
                else
                {
                    redirectUrl = redirectUrl + "?usertoken=" + Server.UrlEncode(userToken);
                }
                return Redirect(redirectUrl);
            }
        }

    }
}
