/*
 * Redirects every action request whose raw URL does not begin with /Initialization/Install,
 * ignoring case, to the installer.
 */
using System;
using System.Web.Mvc;

namespace ValsaLia.Web
{
    public class InitializationFilterConfig : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The redirect target passes this check itself, so the redirect does not loop.
            if (!filterContext.HttpContext.Request.RawUrl.StartsWith("/Initialization/Install", StringComparison.OrdinalIgnoreCase))
            {
                filterContext.Result = new RedirectResult("/Initialization/Install");
            }
        }
    }
}
