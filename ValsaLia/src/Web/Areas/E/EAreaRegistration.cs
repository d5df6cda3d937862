/*
 * Maps the E area at the fixed prefix "E/" with no domain or area constraint, so it matches on any
 * host; the controller has no default and must appear in the URL.
 */
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E
{
    public class EAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "E";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "E_default",
                "E/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional },
               new[] { "ValsaLia.Web.Areas.E.Controllers" }
            );
        }
    }
}
