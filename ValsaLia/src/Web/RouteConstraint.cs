/*
 * Provides two route constraints. ColumnConstraint rejects route matches that belong to an area or
 * carry a plugin name, leaving them to other routes. DomainConstraint accepts a request only when
 * its host, with any non-standard port appended, matches the bound domain or one of its mapped
 * subdomains. The matching rule is the mode named in the DomainConstraint app setting.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Web.Routing;
using System.Configuration;
using System.Text.RegularExpressions;
using ValsaLia.Utils;
using System.Web.Configuration;
using ValsaLia.Common;
using ValsaLia.BLL;

namespace ValsaLia.Web
{
    /// <summary>
    /// 限制目录访问
    /// </summary>
    public class ColumnConstraint : IRouteConstraint
    {
        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            // The area may come from the route's data tokens or from the values; either one, or a
            // pluginName value, rejects the match.
            if (route.DataTokens.ContainsKey("area") || values.ContainsKey("pluginName") || values.ContainsKey("area"))
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// 二级域名绑定
    /// </summary>
    public class DomainConstraint : IRouteConstraint
    {
        private string _mainDomain = "";
        /// <summary>
        /// 获取域名区分模式：reverse-contain, contain, equal
        /// </summary>
        private readonly static string _domainConstraintType;
        static DomainConstraint()
        {
            // Read once per app domain because the field is static readonly, so a changed setting
            // takes effect only after a restart.
            _domainConstraintType = ConfigurationManager.AppSettings["DomainConstraint"];
        }
        /// <summary>
        /// 域名约束
        /// </summary>
        /// <param name="domain">域名格式：A.com 或 B.A.com</param>
        public DomainConstraint(string domain)
        {
            _mainDomain = domain;
        }
        /// <summary>
        /// 请求主机名匹配绑定的二级域名
        /// </summary>
        /// <returns>true:匹配 false:不匹配</returns>
        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            // When there is no bound domain or no configured mode, every host is let through.
            if (string.IsNullOrEmpty(_mainDomain))
            {
                return true;
            }
            if (string.IsNullOrEmpty(_domainConstraintType))
            {
                return true;
            }

            HashSet<string> exceptDomains = new HashSet<string>();
            exceptDomains.Add(_mainDomain);
            // The mapping's main domain is compared with the formatted bound domain, ignoring
            // case, and the bound domain itself is always in the set.
            var domainMapping = CommonHelper.GetDomainMappings().Where(it => it.mainDomain.Equals(StringHelper.DomainFormat(_mainDomain), StringComparison.OrdinalIgnoreCase));
            foreach (var item in domainMapping)
            {
                foreach (var one in item.subDomains)
                {
                    exceptDomains.Add(one);
                }
            }

            var currentHost = httpContext.Request.Url.Host;
            var currentPort = httpContext.Request.Url.Port;
            // Ports 80 and 443 are left off, while port 8080 turns a host H into H:8080; the
            // port-excluding modes strip that suffix again.
            switch (currentPort)
            {
                case 80:
                case 443:
                    break;
                default:
                    currentHost += ":" + currentPort;
                    break;
            }

            foreach (var item in exceptDomains)
            {
                var bindDomain = StringHelper.DomainFormat(item);
                var isMatched = IsMatch(currentHost, bindDomain);
                if (isMatched)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// domain是主机名，布置的域名格式？MainDomain.com：A.MainDomain.com（二级域名/当前访问域名）
        /// </summary>
        private bool IsMatch(string domain, string bindDomain)
        {
            bool result = false;
            // In the reverse modes the host must contain the bound domain, so host shop.A.com
            // matches A.com. In the contain modes the bound domain must end with the host, so
            // bound B.A.com matches host A.com but not the other way round. The exclude-port
            // variants compare only the part before the first colon.
            switch (_domainConstraintType)
            {
                case "reverse-contain":
                    result = domain.ToLower().Contains(bindDomain.ToLower());
                    break;
                case "reverse-contain-exclude-port":
                    var tmpHosts = domain.Split(':');
                    var tmpOne = bindDomain.Split(':');
                    result = tmpHosts[0].ToLower().Contains(tmpOne[0].ToLower());
                    break;
                case "contain":
                    result = bindDomain.ToLower().EndsWith(domain.ToLower());
                    break;
                case "contain-exclude-port":
                    var tmpHosts2 = bindDomain.Split(':');
                    var tmpOne2 = domain.Split(':');
                    result = tmpHosts2[0].ToLower().EndsWith(tmpOne2[0].ToLower());
                    break;
                case "equal-exclude-port":
                    var tmpHosts3 = bindDomain.Split(':');
                    var tmpOne3 = domain.Split(':');
                    result = tmpHosts3[0].Equals(tmpOne3[0], StringComparison.OrdinalIgnoreCase);
                    break;
                case "equal":
                    result = bindDomain.Equals(domain, StringComparison.OrdinalIgnoreCase);
                    break;
                // Any unrecognised mode value matches every host.
                default:
                    result = true;
                    break;
            }
            return result;
        }
    }
}
