/*
 * Issues and checks short-lived tokens keyed by the session id. Send creates a token and returns
 * it with the key. Derived controllers call CheckToken, which looks the token up under the same
 * key.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class CodeBaseController :  Controller
    {
        [HttpGet]
        public JsonResult Send()
        {
            // The key comes from the session, so the same session must call CheckToken for the
            // lookup to find this token.
            string userKey = StringHelper.SessionId();
            HttpTokenHelper tokenHelper = new HttpTokenHelper(userKey, 5);
            string token = tokenHelper.Get(true);
            var json = new { token = token, userKey = userKey };
            return Json(json);
        }

        [NonAction]
        protected TipsInfo CheckToken(string token)
        {
            string userKey = StringHelper.SessionId();
            HttpTokenHelper tokenHelper = new HttpTokenHelper(userKey, 5);
            var checkResult = tokenHelper.Validate(token);
            // The stored token is removed whether or not validation passed, so each issued token
            // can be checked only once.
            tokenHelper.Remove();
            return checkResult;
        }

        [NonAction]
        protected new JsonResult Json(object data)
        {
            return NewtonJson.Json(data);
        }

    }
}
