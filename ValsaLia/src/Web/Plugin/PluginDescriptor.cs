/*
 * Wraps one plugin instance and its assembly, and indexes that assembly's concrete controller
 * types under a lowercase key of plugin name plus type name for GetControllerType. Indexing only
 * happens when CheckValidate accepts the plugin. Localhost and private-network hosts pass at once;
 * other hosts need a stored license equal to an MD5 signature built from the configured domain,
 * the plugin name and the access key. A rejected plugin keeps an empty index, so every controller
 * lookup on it returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;

using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web
{
    public class PluginDescriptor
    {
        private readonly IDictionary<string, Type> _controllerTypes;
        public IPlugin Plugin { get; private set; }
        public Assembly Assembly { get; private set; }
        public IEnumerable<Type> Types { get; private set; }

        public PluginDescriptor(IPlugin plugin, Assembly assembly, IEnumerable<Type> types)
        {
            Plugin = plugin;
            Assembly = assembly;
            string pluginName = plugin.Name;
            _controllerTypes = new Dictionary<string, Type>();
            if (!CheckValidate(pluginName)) { return; }
            foreach (Type type in types)
            {
                AddControllerType(pluginName, type);
            }
        }

        /// <summary>
        /// Lookup ignores case because both sides are lowercased; controllerName must be the full
        /// type name, so plugin Shop with OrderController is found as (Shop, OrderController) under
        /// shop.ordercontroller.
        /// </summary>
        public Type GetControllerType(string pluginName, string controllerName)
        {
            string type = (pluginName + "." + controllerName).ToLower();
            if (_controllerTypes.ContainsKey(type))
            {
                return _controllerTypes[type];
            }
            return null;
        }

        private void AddControllerType(string pluginName, Type type)
        {
            // Interfaces are matched by simple name, so any interface called IController counts;
            // the type name only has to contain Controller somewhere.
            if ((type.GetInterface(typeof(IController).Name) != null) && type.Name.Contains("Controller") && type.IsClass && !type.IsAbstract)
            {
                var controllerName = (pluginName + "." + type.Name).ToLower();
                // Dictionary.Add throws ArgumentException if two qualifying types share a name,
                // and that exception leaves the constructor.
                _controllerTypes.Add(controllerName, type);
            }
        }

        private bool CheckValidate(string pluginName)
        {
            var isValidate = false;
            PluginInfo dr = GetPluginsBLL.GetPluginInfo(pluginName);
            // A plugin with no stored PluginInfo is rejected before any host check.
            if (dr == null)
            {
                return false;
            }
            string License = dr.License;

            SystemConfig config = SystemConfig.Get();
            var accessKeyId = config.AccessKeyId;

            string domain = config.Domain;
            domain = StringHelper.DomainFormat(domain);
            // The domain is split at the colon so a port does not affect the host test; the full
            // formatted domain, port included, still goes into the signature.
            string currentDomain = domain.Split(':')[0];
            if (currentDomain.Equals("localhost", StringComparison.OrdinalIgnoreCase)) //本地开发直接验证
            {
                return true;
            }
            if (StringHelper.IsIp(currentDomain))
            {
                var ipdoamin = currentDomain.Split('.');
                int ipsegment = StringHelper.Format<int>(ipdoamin[0]);
                int ipsegment2 = StringHelper.Format<int>(ipdoamin[1]);
                if (ipsegment == 127 || ipsegment == 10 || ((ipsegment == 172 && ipsegment2 >= 16) && (ipsegment2 <= 31)) || ((ipsegment == 192) && (ipsegment2 == 168)))
                {
                    return true;
                }
            }
            if(string.IsNullOrEmpty(accessKeyId))
            {
                return false;
            }
            // The expected license is the MD5 of the signed string of domain plus plugin name
            // under accessKeyId, compared ignoring case.
            string _License = EncryptHelper.MD5(CommonHelper.GetSignString(domain + pluginName, accessKeyId));
            if (string.IsNullOrEmpty(_License))
            {
                isValidate = false;
            }
            else
            {
                if (_License.Equals(License, StringComparison.OrdinalIgnoreCase))
                {
                    isValidate = true;
                }
            }
            return isValidate;
        }
    }
}
