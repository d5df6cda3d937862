/*
 * Returns the UserToken cookie to an ajax caller from any origin, after checking that a non-empty
 * token still resolves to a user through LoginingUserBLL.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// ajax获取用户的token
    /// </summary>
    public class GetUserTokenController : Controller
    {
        [HttpGet]
        public string Index()
        {
            Response.AppendHeader("Access-Control-Allow-Origin", "*");
            string UserToken = CookieHelper.Get("UserToken");

            //check user token
            if (!string.IsNullOrEmpty(UserToken))
            {
                var userInfo =new LoginingUserBLL().GetUserByToken(UserToken);
                if (userInfo == null)
                {
                    // A token with no matching user is returned as an empty string.
                    UserToken = "";
                }
            }
            return UserToken;
        }
    }
}
