/*
 * Finds a member's avatar and either reports its URL or serves the image. A positive uid is looked
 * up through MemberBLL, and an empty result falls back to the default avatar. With type 1 the URL
 * is returned as text, with the site domain put in front of local paths. Otherwise remote URLs are
 * opened with WebClient and local paths are mapped to disk, and both are served as image/png.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.IO;
using System.Net;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class GetAvatarController : Controller
    {
        [HttpGet]
        public ActionResult Index()
        {
            int uid = StringHelper.Format<int>(Request.QueryString["uid"]);
            int type = StringHelper.Format<int>(Request.QueryString["type"]);
            string filePath = null;
            // A uid of 0 or below skips the database lookup and goes straight to the default
            // avatar.
            if (uid > 0)
            {
                MemberBLL member = new MemberBLL(DbHelper.DbContext());
                filePath = member.GetAvatar(uid);
            }
            if (string.IsNullOrEmpty(filePath))
            {
                filePath = "/areas/member/css/images/DefaultAvatar.png";
            }
            if (filePath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || filePath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                if (type == 1)
                {
                    return new ContentResult() { Content = filePath };
                }
                else
                {
                    using (MemoryStream imgStream = new MemoryStream())
                    {
                        WebClient wc = new WebClient();
                        Stream readStream = wc.OpenRead(filePath);
                        // FileStreamResult reads the stream while it writes the response. The
                        // content type is image/png whatever the remote image really is.
                        return File(readStream, "image/png");
                    }
                }
            }
            else
            {
                if (type == 1)
                {
                    var siteConfig = ConfigModelBase<SystemConfig>.Get();
                    // Domain and path are joined with nothing in between, so the default path's
                    // leading slash supplies the separator.
                    return new ContentResult() { Content = siteConfig.Domain + filePath };
                }
                return File(IOHelper.MapPath(filePath), "image/png");
            }
        }
    }
}
