/*
 * Exposes member-account web API endpoints; each static method takes the raw HttpRequestBase and
 * returns a JSON string or null. The two user endpoints read a UserToken from the cookie, falling
 * back to the header, resolve it through LoginingUserBLL, and serialize either the user or that
 * user's administrator record. The OAuth2 endpoints work as a pair: CreateOAuth2 hands a posted
 * descriptor and its OpenId to MemberOAuth2BLL, and GetOAuth2 or Login query MemberOAuth2BLL with
 * an openId from the query string.
 */
using System.Web;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.WebApi
{
    /// <summary>
    /// 前台webapi示例
    /// </summary>
    public class MemberAccountApi
    {
        /// <summary>
        /// 获取后台管理员
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApiAttribute("Member.Account.GetAdministrator", "get", false, "根据UserToken（UserToken必须保存请求头的cookies或header中）获取Administrator对象,可直接用于前端ajax请求")]
        public static string GetAdministrator(HttpRequestBase requestBase)
        {
            // The cookie wins over the header, which is read only when the cookie is absent or
            // empty. A token that is still missing is passed to GetUserByToken as it is, and only
            // a null user ends the call early.
            string userToken = requestBase.Cookies["UserToken"]?.Value;
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = requestBase.Headers["UserToken"];
            }

            DataBaseContext dbContext = DbHelper.DbContext();
            LoginingUserBLL loginBll = new LoginingUserBLL(dbContext);
            CurrentUser currentUser = loginBll.GetUserByToken(userToken);
            if (currentUser == null)
            {
                return null;
            }
            // The dbContext from the token lookup is reused, so both BLL objects share one
            // context.
            AdministratorBLL bll = new AdministratorBLL(dbContext);
            // The lookup uses the user's Uid rather than the token, and whatever it returns goes
            // to JsonParse unchanged.
            var data = bll.GetDataByUid(currentUser.Uid);
            return JsonHelper.JsonParse(data);
        }

        /// <summary>
        /// 获取当前用户
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApiAttribute("Member.Account.GetCurrentUser", "get", false, "根据UserToken（UserToken必须保存请求头的cookies或header中）获取CurrentUser对象,可直接用于前端ajax请求")]
        public static string GetCurrentUser(HttpRequestBase requestBase)
        {
            string userToken = requestBase.Cookies["UserToken"]?.Value;
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = requestBase.Headers["UserToken"];
            }

            DataBaseContext dbContext = DbHelper.DbContext();
            LoginingUserBLL loginBll = new LoginingUserBLL(dbContext);
            CurrentUser currentUser = loginBll.GetUserByToken(userToken);
            if (currentUser == null)
            {
                return null;
            }
            return JsonHelper.JsonParse(currentUser);
        }


        /// <summary>
        /// post方式创建第三方登录授权的缓存
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApiAttribute("Member.Account.CreateOAuth2", "post", true, "通过post请求创建第三方登录授权的缓存，传递名为OAuth2Descriptor的OAuth2Descriptor类的序列化参数")]
        public static string CreateOAuth2(HttpRequestBase requestBase)
        {
            // info starts as success. Each check below turns it into a failure (State 0 plus a
            // message) and returns at once, so the first failing check decides the reply, and
            // every path replies with a serialized TipsInfo.
            TipsInfo info = new TipsInfo() { State = 1, Msg = "success" };

            string oAuth2Descriptor = requestBase.Form["OAuth2Descriptor"];
            if (string.IsNullOrEmpty(oAuth2Descriptor))
            {
                info.State = 0;
                info.Msg = "OAuth2Descriptor参数不能为空!";
                return JsonHelper.JsonParse(info);
            }

            // A null result here gets its own message, separate from the missing-field case above.
            OAuth2Descriptor data = JsonHelper.DeserializeObject<OAuth2Descriptor>(oAuth2Descriptor);
            if (data == null)
            {
                info.State = 0;
                info.Msg = "序列化OAuth2Descriptor参数为OAuth2Descriptor对象时失败";
                return JsonHelper.JsonParse(info);
            }

            string openId = data.OpenId;
            // Only null is rejected here; an empty OpenId continues on to CreateOAuth2.
            if (openId == null)
            {
                info.State = 0;
                info.Msg = "序列化OAuth2Descriptor参数中的OpenId必须设置";
                return JsonHelper.JsonParse(info);
            }

            // Unlike the BLL objects in the user endpoints, MemberOAuth2BLL is built without a
            // DataBaseContext.
            MemberOAuth2BLL bll = new MemberOAuth2BLL();
            // The openId is passed alongside the whole descriptor; GetOAuth2 and Login query with
            // an openId of the same kind.
            bll.CreateOAuth2(openId, data);
            return JsonHelper.JsonParse(info);
        }

        /// <summary>
        /// get方式获取第三方登录授权的缓存，需传递openId参数
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApiAttribute("Member.Account.GetOAuth2", "get", true, "get请求获取第三方登录授权的缓存，需传递openId参数")]
        public static string GetOAuth2(HttpRequestBase requestBase)
        {
            // A missing or empty openId returns null without creating MemberOAuth2BLL.
            string openId = requestBase.QueryString["openId"];
            if (string.IsNullOrEmpty(openId))
            {
                return null;
            }
            MemberOAuth2BLL bll = new MemberOAuth2BLL();
            return JsonHelper.JsonParse(bll.GetOAuth2(openId));
        }

        /// <summary>
        /// get方式获取第三方登录授权的缓存，需传递openId参数
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApiAttribute("Member.Account.Login", "get", true, "get请求获取第三方登录授权的缓存，需传递openId参数")]
        public static string Login(HttpRequestBase requestBase)
        {
            // This uses the same query key and the same MemberOAuth2BLL.GetOAuth2 call as
            // GetOAuth2, so both routes return the same JSON for a given openId.
            string openId = requestBase.QueryString["openId"];
            if (string.IsNullOrEmpty(openId))
            {
                return null;
            }
            MemberOAuth2BLL bll = new MemberOAuth2BLL();
            return JsonHelper.JsonParse(bll.GetOAuth2(openId));
        }
    }
}
