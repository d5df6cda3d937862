/*
 * Returns the caller's login token as plain text. The session "UserToken" is tried first, then the
 * cookie of the same name. A token for which LoginingUserBLL finds no user becomes "", and an
 * empty or null value is returned unchanged.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Member.Controllers
{
    public class GetUserTokenController : Controller
    {
        [HttpGet]
        public string Index()
        {
            // The wildcard header lets pages from any origin read this response.
            Response.AppendHeader("Access-Control-Allow-Origin", "*");
            string sessionToken = SessionHelper.Get<string>("UserToken");
            if (string.IsNullOrEmpty(sessionToken) == true)
            {
                sessionToken = CookieHelper.Get("UserToken");
            }
            if (string.IsNullOrEmpty(sessionToken) == false)
            {
                var user = new LoginingUserBLL().GetUserByToken(sessionToken);
                if (user == null)
                {
                    sessionToken = "";
                }
            }
            return sessionToken;
        }
    }
}
