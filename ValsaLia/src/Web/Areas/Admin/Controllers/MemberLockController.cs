/*
 * Admin actions for member lock records in table "pa_member_lock". Delete is overridden to take
 * usernames instead of row ids.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class MemberLockController : DefaultBaseController
    {
        public MemberLockController()
            : base("pa_member_lock", "User")
        {
        }


        [HttpPost]
        public override JsonResult Delete(FormCollection form)
        {
            string username = Request.Form["username"];
            // A missing or empty username field throws instead of returning a tip.
            if (string.IsNullOrEmpty(username))
            {
                throw new Exception("username参数未传递");
            }
            // For "a,b" RemoveLockLog runs once for "a", then once for "b".
            string[] userNames = username.Split(',');
            MemberLockBLL bll = new MemberLockBLL(MvcContext.DbContext);
            foreach (string userName in userNames)
            {
                bll.RemoveLockLog(userName);
            }
            return Json(MvcContext.TipsInfo);
        }

    }
}
