/*
 * Route constraint that passes only when the route being tested carries an "area" data token
 * equal, by ordinal comparison, to the area given at construction.
 */
using System.Web;
using System.Web.Routing;

namespace ValsaLia.Web
{
    public class AreaConstraint : IRouteConstraint
    {
        string _CurrentArea;
        public AreaConstraint(string area)
        {
            _CurrentArea = area;
        }

        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            string currentArea = null;
            if (route.DataTokens.ContainsKey("area"))
            {
                currentArea = route.DataTokens["area"].ToString();
            }

            // With no token, currentArea stays null, so only a null area matches.
            return currentArea == _CurrentArea;

        }
    }
}
