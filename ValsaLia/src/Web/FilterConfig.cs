/*
 * Registers the global MVC filters for the normal site: error handling, exception handling, login
 * and permission checks, and a global action filter.
 */
using System.Web.Mvc;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
            filters.Add(new ExceptionAttribute());
            filters.Add(new UserPermissionFilter());
            filters.Add(new GloabalActionFilterConfig());
        }
    }
}
