/*
 * Lists pa_logining_user records through the base controller; the Index override only delegates to
 * the base.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Controllers;
using System.Linq;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /*
     * 会员模块
     */
    public class LoginingUserController : DefaultBaseController
    {
        public LoginingUserController()
            : base("pa_logining_user", "User/")
        {
        }

        public override ActionResult Index()
        {
            return base.Index();
        }
    }
}
