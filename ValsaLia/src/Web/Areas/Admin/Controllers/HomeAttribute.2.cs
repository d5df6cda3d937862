/*
 * Action filter for the admin home page. Before the action runs, it puts three values into
 * ViewBag: the current version from Version.config, the InstallEnabled app setting and the
 * configured admin path.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Configuration;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 首页标记
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class HomeAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            filterContext.Controller.ViewBag.CurrentVersion = XmlHelper.NodeValue("/configuration/version", "/Config/Version.config");
            // The appSettings value is a raw string and is null when the key is absent.
            filterContext.Controller.ViewBag.InstallEnabled = System.Configuration.ConfigurationManager.AppSettings["InstallEnabled"];
            filterContext.Controller.ViewBag.AdminPath = ConfigModelBase<SystemConfig>.Get().AdminPath;
        }
    }
}
