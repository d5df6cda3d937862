/*
 * Admin controller for online users, bound to the "pa_logining_user" table with base path "User/";
 * Index only passes through to the base list action.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Web.Areas.Admin.Controllers.Base;

using WebBase = ValsaLia.Web.Areas.Admin.Controllers.Base.DefaultBaseController;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 在线用户
    /// </summary>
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
