/*
 * Returns the signed-in user's token and profile details as JSON, or as JSONP when a callback name
 * is given. The token comes from the session, then a request header, then a cookie. A token that
 * matches no user is blanked and its cookie removed. Profile fields stay null when no member
 * record exists.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Web.Mvc;
using System.Text.RegularExpressions;

namespace ValsaLia.Web.Areas.E.Controllers
{
    /// <summary>
    /// 跨域获取登录用户信息API控制器
    /// </summary>
    public class GetUserTokenController : Controller
    {
        [HttpGet]
        public ActionResult Index()
        {
            string departmentName = null;
            string memberGroupName = null;
            string nickName = null;
            string avatar = null;

            string tokenKeyName = "UserToken";
            string token = SessionHelper.Get<string>(tokenKeyName);
            if (string.IsNullOrEmpty(token))
            {
                token = Request.Headers[tokenKeyName];
            }
            // A later source is read only when the earlier ones gave null or empty, so the session
            // wins over the header and the header over the cookie.
            if (string.IsNullOrEmpty(token))
            {
                token = CookieHelper.Get(tokenKeyName);
            }

            CurrentUser currentUser = null;
            if (!string.IsNullOrEmpty(token))
            {
                DataBaseContext dbContext = DbHelper.DbContext();
                LoginingUserBLL loginingUserBll = new LoginingUserBLL(dbContext);
                currentUser = loginingUserBll.GetUserByToken(token);

                if (currentUser != null)
                {
                    MemberBLL memberBLL = new MemberBLL(dbContext);
                    var member = memberBLL.GetData(currentUser.Uid, "*");
                    if (member != null)
                    {
                        avatar = member.Avatar;
                        nickName = member.NickName;
                        MemberGroupBLL memberGroupBLL = new MemberGroupBLL(dbContext);
                        memberGroupName = memberGroupBLL.GetName(member.MemberGroupId);

                        DepartmentBLL departmentBLL = new DepartmentBLL(dbContext);
                        departmentName = departmentBLL.GetName(member.DepartmentId);
                    }
                    // Falls back to the login name when no member record was found or its nickname
                    // is null.
                    if (nickName == null)
                    {
                        nickName = currentUser.UserName;
                    }
                }
                else
                {
                    // An unknown token is returned as an empty string rather than the stale value,
                    // and the cookie is dropped.
                    token = "";
                    CookieHelper.Remove("UserToken");
                }
            }

            // text and msg carry the member group and department names. Every field but token is
            // null when no user was resolved.
            var result = new { token = token, user = currentUser, nickName = nickName, avatar = avatar, text = memberGroupName, msg = departmentName };

            var callback = Request.QueryString["callback"];
            // The callback must be a dotted chain of identifiers such as "app.onUser". Anything
            // else gets 400 before it is written into the script.
            if (!string.IsNullOrEmpty(callback) && !Regex.IsMatch(callback, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$"))
            {
                return new HttpStatusCodeResult(400);
            }
            if (!string.IsNullOrEmpty(callback))
            {
                return JavaScript(string.Format("{0}({1})", callback, JsonHelper.JsonParse(result)));
            }
            else
            {
                // AllowGet is needed because MVC's Json result refuses GET requests by default.
                return Json(result, JsonRequestBehavior.AllowGet);
            }
        }
    }
}
