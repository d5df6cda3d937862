/*
 * Exposes member account endpoints, each taking the raw request and returning a JSON string or
 * null. The two user lookups read a UserToken, preferring the cookie over the header, and resolve
 * it to a user through LoginingUserBLL. GetAdministrator then reuses the same database context to
 * load administrator data by that user's Uid. The OAuth2 methods pass an openId to
 * MemberOAuth2BLL: one stores a descriptor posted as JSON, and the others read it back by the same
 * key, so a create call must come first for a read to find data.
 */
using System.Security.Cryptography;
using System.Web;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public class MemberAccountApi
    {

        /// <summary>
        /// Returns null when GetUserByToken finds no user for the token, instead of a JSON error
        /// object.
        /// </summary>
        [WebApi("Member.Account.GetAdministrator", "get",false, "根据UserToken（UserToken必须保存请求头的cookies或header中）获取Administrator对象,可直接用于前端ajax请求")]
        public static string GetAdministrator(HttpRequestBase requestBase)
        {
            var queryData = requestBase.QueryString;
            var userTokenWebCookie = requestBase.Cookies["UserToken"];
            // The null-conditional yields null for a missing cookie, and the empty check below
            // treats that like an empty value.
            string userToken = userTokenWebCookie?.Value;
            // The cookie takes precedence, and the UserToken header is read only when the cookie
            // is missing or empty.
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = requestBase.Headers["UserToken"];
            }
            // One context is created here and shared by the token lookup and the administrator
            // lookup below.
            var dbContext = DbHelper.DbContext();
            var loginingUserBLL = new LoginingUserBLL(dbContext);
            var userInfo = loginingUserBLL.GetUserByToken(userToken);
            if (userInfo == null)
            {
                return null;
            }
            // The Uid from the token lookup is the key for the administrator data.
            var data = new AdministratorBLL(dbContext).GetDataByUid(userInfo.Uid);
            return JsonHelper.JsonParse(data);
        }



        /// <summary>
        /// Uses the same token resolution as GetAdministrator but serialises the resolved user
        /// record itself, with no second lookup.
        /// </summary>
        [WebApi("Member.Account.GetCurrentUser", "get",false, "根据UserToken（UserToken必须保存请求头的cookies或header中）获取CurrentUser对象,可直接用于前端ajax请求")]
        public static string GetCurrentUser(HttpRequestBase requestBase)
        {
            var queryData = requestBase.QueryString;
            var userTokenWebCookie = requestBase.Cookies["UserToken"];
            string userToken = userTokenWebCookie?.Value;
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = requestBase.Headers["UserToken"];
            }
            var loginingUserBLL = new LoginingUserBLL(DbHelper.DbContext());
            var userInfo = loginingUserBLL.GetUserByToken(userToken);
            if (userInfo == null)
            {
                return null;
            }
            return JsonHelper.JsonParse(userInfo);
        }




        [WebApi("Member.Account.CreateOAuth2", "post",true, "通过post请求创建第三方登录授权的缓存，传递名为OAuth2Descriptor的OAuth2Descriptor类的序列化参数")]
        public static string CreateOAuth2(HttpRequestBase requestBase)
        {
            // The response starts as success, and each validation failure below sets State to 0
            // and a message before returning early.
            var tsp = new TipsInfo { State =1,Msg="success"};
            var formData = requestBase.Form;
            var jsonStr = formData["OAuth2Descriptor"];
            if (string.IsNullOrEmpty(jsonStr))
            {
                tsp.State = 0;
                tsp.Msg = "OAuth2Descriptor参数不能为空!";
                return JsonHelper.JsonParse(tsp);
            }
            // A null result means the posted JSON produced no object, and the check below reports
            // that as a separate failure.
            var OAuth2Descriptor = JsonHelper.DeserializeObject<OAuth2Descriptor>(jsonStr);
            if (OAuth2Descriptor == null)
            {
                tsp.State = 0;
                tsp.Msg = "序列化OAuth2Descriptor参数为OAuth2Descriptor对象时失败";
                return JsonHelper.JsonParse(tsp);
            }
            // Only a null OpenId is rejected, so an empty string passes and is used as the key.
            if (OAuth2Descriptor.OpenId == null)
            {
                tsp.State = 0;
                tsp.Msg = "序列化OAuth2Descriptor参数中的OpenId必须设置";
                return JsonHelper.JsonParse(tsp);
            } 
            string openId = OAuth2Descriptor.OpenId;
            // The OpenId is the key under which the whole descriptor is stored, and GetOAuth2
            // reads it back with the same value.
            new MemberOAuth2BLL().CreateOAuth2(openId, OAuth2Descriptor);
            return JsonHelper.JsonParse(tsp);
        }

        [WebApi("Member.Account.GetOAuth2", "get",true, "get请求获取第三方登录授权的缓存，需传递openId参数")]
        public static string GetOAuth2(HttpRequestBase requestBase)
        {
            var queryData = requestBase.QueryString;
            string openId = queryData["openId"];
            // A missing or empty openId returns null without consulting MemberOAuth2BLL.
            if (string.IsNullOrEmpty(openId))
            {
                return null;
            }
            var service = new MemberOAuth2BLL();
            var oAuthData = service.GetOAuth2(openId);
            return JsonHelper.JsonParse(oAuthData);
        }

        /// <summary>
        /// The body matches GetOAuth2: it looks up the stored descriptor by openId and returns it
        /// as JSON.
        /// </summary>
        [WebApi("Member.Account.Login", "get", true, "get请求获取第三方登录授权的缓存，需传递openId参数")]
        public static string Login(HttpRequestBase requestBase)
        {
            var queryData = requestBase.QueryString;
            string openId = queryData["openId"];
            if (string.IsNullOrEmpty(openId))
            {
                return null;
            }
            var service = new MemberOAuth2BLL();
            var oAuthData = service.GetOAuth2(openId);
            return JsonHelper.JsonParse(oAuthData);
        }





    }
}
