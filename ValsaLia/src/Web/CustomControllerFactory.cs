/*
 * Resolves MVC controller types in one of three ways, checked in order: a "pluginName" route value
 * sends the lookup to the plugins, a "Namespaces" route data token filters a controller list built
 * once, and otherwise the default factory lookup runs. The list is built by the static
 * constructor, once per AppDomain, from assemblies already loaded at that moment, and it is only
 * read afterward. Any of the three ways can return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;

namespace ValsaLia.Web
{
    public class CustomControllerFactory : DefaultControllerFactory
    {
        /// <summary>
        /// Shared by every factory instance; written once in the static constructor and only read
        /// by GetControllerType afterward.
        /// </summary>
        static List<Type> ControllerTypes;
        static CustomControllerFactory()
        {
            InitControllerType();
        }
        protected override Type GetControllerType(RequestContext requestContext, string controllerName)
        {
            Type type = null;
            // The plugin route is checked first, so it wins even when the route also carries a
            // Namespaces token.
            if (requestContext.RouteData.Values.ContainsKey("pluginName"))
            {
                var pluginName = requestContext.RouteData.Values["pluginName"].ToString();
                type = GetPluginControllerType(pluginName, controllerName);
            }
            else if (requestContext.RouteData.DataTokens.ContainsKey("Namespaces"))
            {
                // The cast assumes the token holds a string array. Example: controllerName "home"
                // matches a type named HomeController, ignoring case, but only if that type's
                // namespace equals one array entry exactly; sub-namespaces do not match.
                var nameSpaces = (string[])requestContext.RouteData.DataTokens["Namespaces"];
                type = ControllerTypes.Where(c => c.Name.Equals(controllerName + "Controller", StringComparison.OrdinalIgnoreCase) && nameSpaces.Contains(c.Namespace)).FirstOrDefault();
            }
            else
            {
                type = base.GetControllerType(requestContext, controllerName);
            }
            return type;
        }
        static void InitControllerType()
        {
            ControllerTypes = new List<Type>();
            Func<Type, bool> findClass = (t) =>
            {
                // A type qualifies when it implements an interface whose simple name is
                // IController, its name contains "Controller", and it is a public, non-abstract
                // class.
                return t.GetInterface(typeof(IController).Name) != null && t.Name.Contains("Controller") && t.IsPublic && t.IsClass && !t.IsAbstract;
            };
            // Only assemblies whose code base contains "ValsaLia.Web.dll" and are already loaded
            // when the static constructor runs are searched.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(c => !c.IsDynamic).Where(c => c.CodeBase.IndexOf("ValsaLia.Web.dll", StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
            foreach (var assembly in assemblies)
            {
                Type[] types = null;
                try
                {
                    types = assembly.GetExportedTypes();
                }
                catch
                {
                    // If an assembly's exported types cannot be read, that whole assembly is
                    // skipped.
                    continue;
                }
                types = types.Where(findClass).ToArray();
                if (types.Count() > 0)
                {
                    ControllerTypes.AddRange(types);
                }
            }
        }
        Type GetPluginControllerType(string pluginName, string controllerName)
        {
            // Plugins are asked in the order GetPlugins returns them, and the first non-null type
            // is returned.
            foreach (var item in PluginManager.GetPlugins())
            {
                var type = item.GetControllerType(pluginName, controllerName + "Controller");
                if (type != null) return type;
            }
            return null;
        }
    }
}
