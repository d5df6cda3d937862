/*
 * Maps the admin area's route under the configured AdminPath prefix on the system domain, and
 * passes that prefix to controllers as the "ap" route default.
 */
using ValsaLia.Utils;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin
{
    public class AdminAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Admin";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            var path = SystemConfig.Get().AdminPath;

            //后台域名
            var domain = "";
            if (string.IsNullOrEmpty(domain))
            {
                //不设置时取系统域名
                domain = SystemConfig.Get().Domain;
                // The slash joins the prefix to the pattern: AdminPath "manage" gives
                // "manage/{controller}/{action}" and ap "manage/", because ap is read after this
                // step.
                path += "/"; //后台目录后加/
            }
            else {
                path = ""; //设置了后台域名，后台目录去除
            }
            context.MapRoute(
                "admin_default",
                path +"{controller}/{action}",
                new { controller = "Default", action = "Index", ap = path }
                , new { domain = new DomainConstraint(domain), area = new AreaConstraint("Admin") }
                , new[] { "ValsaLia.Web.Areas.Admin.Controllers" }
            );
        }
    }
}
