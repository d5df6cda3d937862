/*
 * Sets up routing for installation mode, in which every request ends up in the installer's
 * controllers.
 */
using System.Web.Mvc;
using System.Web.Routing;
using ValsaLia.Web.Install;
using ValsaLia.BLL;
using ValsaLia.Common;
namespace ValsaLia.Web
{
    public class InitializationConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.AppendTrailingSlash = true;//添加url结尾的/,浏览器会收到301跳转响应
            // Registered first so that install URLs keep their action segment before the catch-all
            // route below takes them.
            routes.MapRoute(
              "Install",
              "Initialization/Install/{action}",
              new { name = "Install", controller = "Install", action = "Index" } ,
              new string[] { "ValsaLia.Web.Install.Controllers" }
            );
            // The {*path} pattern matches any URL, so every other path goes to Install/Index, and
            // the namespace limits controller lookup to the installer.
            routes.MapRoute(
                    "Default", // Route name
                    "{*path}", // URL with parameters
                    new { name = "Default", controller = "Install", action = "Index" },
                    new string[] { "ValsaLia.Web.Install.Controllers" }
            );
        }
    }
}
