/*
 * Before the decorated action runs, this action filter puts three values into the controller's
 * ViewBag for the view: the current version from /Config/Version.config, the InstallEnabled app
 * setting and the configured admin path.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Configuration;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class HomeAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            filterContext.Controller.ViewBag.CurrentVersion = XmlHelper.NodeValue("/configuration/version", "/Config/Version.config");
            filterContext.Controller.ViewBag.InstallEnabled = ConfigurationManager.AppSettings["InstallEnabled"];
            filterContext.Controller.ViewBag.AdminPath = ConfigModelBase<SystemConfig>.Get().AdminPath;
        }
    }
}
