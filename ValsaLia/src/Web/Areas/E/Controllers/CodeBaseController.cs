/*
 * Issues and checks tokens tied to the current session id. Send creates a token for that session
 * and returns the token and session id as JSON, while CheckToken validates a supplied token for
 * the same session.
 */
using ValsaLia.Utils;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class CodeBaseController : Controller
    {
        [HttpGet]
        public JsonResult Send()
        {
            string SessionId = StringHelper.SessionId();

            HttpTokenHelper httpToken = new HttpTokenHelper(SessionId, 5);
            string token = httpToken.Get(true);
            var result = new { token = token, SessionId = SessionId };

            return Json(result);
        }

        [NonAction]
        protected TipsInfo CheckToken(string token)
        {
            var httpToken = new HttpTokenHelper(StringHelper.SessionId(), 5);
            var info = httpToken.Validate(token);
            // Remove runs after Validate whatever the outcome, and the validation result is still
            // returned to the caller.
            httpToken.Remove();
            return info;
        }

        [NonAction]
        protected JsonResult Json(object data)
        {
            return NewtonJson.Json(data);
        }
    }
}
