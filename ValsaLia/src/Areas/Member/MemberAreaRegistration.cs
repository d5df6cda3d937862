/*
 * Maps the member area's one MVC route, taking the host and URL prefix from system configuration.
 * When a separate member domain is configured, the routes sit at that host's root. Otherwise they
 * sit under "member/" on the main domain. In both cases the route's area data token must also be
 * "Member".
 */
using ValsaLia.Utils;
using ValsaLia.Web;
using System.Web.Mvc;

namespace ValsaLia.Areas.Member
{
    public class MemberAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Member";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            var path = "member/";
            var domain = SystemConfig.Get().MemberDomain;
            if (string.IsNullOrEmpty(domain))
            {
                domain = SystemConfig.Get().Domain;
            }
            else
            {
                path = "";
            }

            context.MapRoute(
                "member_area_defaul_route",
                path + "{controller}/{action}/{id}",
                new { controller = "Default", action = "Index", id = UrlParameter.Optional }
                , new { domain = new DomainConstraint(domain), area = new AreaConstraint("Member") }
                , new[] { "ValsaLia.Web.Areas.Member.Controllers" }
            );
        }
    }
}
