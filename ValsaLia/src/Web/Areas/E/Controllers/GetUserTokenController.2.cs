/*
 * Returns the current user's token and profile as JSON, or as a JSONP script call when a valid
 * callback is given. The token is read from the session, then the "UserToken" request header, then
 * the cookie, and the first non-empty value is used. A token that resolves to no user is blanked
 * and its cookie removed, so the response carries an empty token and a null user. For a known
 * user, the member record supplies the avatar, nickname, group name and department name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class GetUserTokenController : Controller
    {
        [HttpGet]
        public ActionResult Index()
        {
            string userToken = null, avatar = null, nickName = null, groupName = null, departmentName = null;

            //1.获取userToken
            //（1）先从session里面获取
            const string keyName = "UserToken";
            userToken = SessionHelper.Get<string>(keyName);

            //(2) 判断http请求头中是否有
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = Request.Headers[keyName];
            }

            //(3) 最后才从cookie里面获取
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = CookieHelper.Get(keyName);
            }

            //2.如果有userToken，那么就通过userToken获取UserName、Avatar、NickName以及类型(CurrentUser)、会员组专有名称（memberGroup）、部门专有名称（department）
            CurrentUser user = null;
            if (!string.IsNullOrEmpty(userToken))
            {
                
                DataBaseContext dbContext = DbHelper.DbContext();
                LoginingUserBLL ingUserBLL = new LoginingUserBLL(dbContext);
                user = ingUserBLL.GetUserByToken(userToken);
                // When no user matches the token, the token is cleared to an empty string and the
                // cookie is dropped, so the response reports an empty token.
                if (user == null)
                {
                    userToken = "";

                    CookieHelper.Remove(keyName);

                }
                else
                {
                    //获取会员基础信息
                    var member = new MemberBLL(dbContext).GetData(user.Uid);
                    if (member != null)
                    {
                        avatar = member.Avatar;
                        nickName = member.NickName;
                        groupName = new MemberGroupBLL(dbContext).GetName(member.MemberGroupId);
                        departmentName = new DepartmentBLL(dbContext).GetName(member.DepartmentId);
                    }
                    // nickName is also null when no member record exists, so the user name fills
                    // in for that case as well.
                    if (nickName == null) //如果用昵称为空，则使用用户名
                    {
                        nickName = user.UserName;
                    }
                }
            }

            var json = new
            {
                token = userToken,
                user,
                userName = nickName,
                userAvatar = avatar,
                memberGroup = groupName,
                department = departmentName,

            };
            string callback = Request.QueryString["callback"];
            // The callback must be a dotted chain of JavaScript identifiers, such as
            // "app.onToken"; any other value falls through to plain JSON.
            if (!string.IsNullOrEmpty(callback) && Regex.IsMatch(callback, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$"))
                return JavaScript(string.Format("{0}({1})", callback, JsonHelper.JsonParse(json)));
            // AllowGet is required because this action answers GET requests, and without it MVC
            // refuses to return JSON.
            return Json(json, JsonRequestBehavior.AllowGet);
        }
    }
}
