/*
 * Resolves a member's avatar. When the uid is missing, not positive or has no stored avatar, it
 * falls back to a default image path. With type=1 it returns the avatar's address as plain text;
 * with any other type it returns the image itself as image/png. Absolute http(s) avatars are
 * fetched remotely, while relative paths are served from the site.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using System.Net;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class GetAvatarController : Controller
    {
        [HttpGet]
        public ActionResult Index()
        {
            // Missing or unparsable query values end up as whatever StringHelper.Format<int>
            // returns for them; only a uid above 0 triggers the database lookup.
            int uid = StringHelper.Format<int>(Request.QueryString["uid"]);
            int type = StringHelper.Format<int>(Request.QueryString["type"]);
            string avatar =  null;
            if (uid > 0)
            {
                MemberBLL memberBLL = new MemberBLL(DbHelper.DbContext());
                avatar = memberBLL.GetAvatar(uid);
            }
            if (string.IsNullOrEmpty(avatar))
            {
                // Example: uid=0 skips the lookup and lands here; with type=1 the response is
                // Domain + "/areas/member/css/images/DefaultAvatar.png".
                avatar = "/areas/member/css/images/DefaultAvatar.png";
            }
            if (avatar.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || avatar.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                if(type == 1)
                    return new ContentResult() { Content = avatar };

                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    // Remote avatars are streamed from their URL into the response and labelled
                    // image/png whatever their real format.
                    WebClient wc = new WebClient();
                    System.IO.Stream stream = wc.OpenRead(avatar);
                    return File(stream, "image/png");
                }
            }
            else
            {
                if (type == 1)
                    return new ContentResult() { Content = SystemConfig.Get().Domain + avatar };

                // A relative avatar is passed to File as a path and served with a fixed image/png
                // content type.
                return File(avatar, "image/png");
            }
           
        }
    }
}
