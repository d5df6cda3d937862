/*
 * Exposes the base controller's generic actions over the pa_web_log table, with views taken from
 * the Tool/ folder.
 */
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class WebLogController : DefaultBaseController
    {
        public WebLogController() : base("pa_web_log", "Tool/") { }
    }
}
