/*
 * Admin controller for "pa_member_lock" whose Delete removes lock log entries by username, not by
 * id.
 */
using System;
using System.Web.Mvc;
using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class MemberLockController : DefaultBaseController
    {
        public MemberLockController() : base("pa_member_lock", "User")
        {
        }

        [HttpPost]
        public override JsonResult Delete(FormCollection form)
        {
            // A missing or empty "username" form field throws instead of returning a JSON result.
            var ids = Request.Form["username"];
            if (string.IsNullOrEmpty(ids))
                throw new Exception("username参数未传递");
            // For example, "amy,bob" gives two RemoveLockLog calls. Segments are passed as split,
            // without trimming.
            var realIds = ids.Split(',');
            var bll = new MemberLockBLL(MvcContext.DbContext);
            foreach (var username in realIds)
            {
                bll.RemoveLockLog(username);
            }
            return Json(MvcContext.TipsInfo);
        }
    }
}
