/*
 * Keeps a static registry of loaded plugins, keyed by plugin name, and exposes lifecycle calls on
 * them. Initialize fills the registry from PluginLoader, keeping the first descriptor for each
 * name. PluginInitialize and PluginUnload find a plugin through GetIPlugin, which falls back to
 * loading it straight from its /AppPlugins folder when it isn't registered. They then run the
 * call, log any exception, and drop the name from the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Hosting;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.BLL;
namespace ValsaLia.Web
{
    /// <summary>
    /// 插件管理
    /// </summary>
    public class PluginManager
    {
        /// <summary>
        /// Uses the default case-sensitive key comparison, while the lookups below compare names
        /// ignoring case.
        /// </summary>
        static readonly IDictionary<string, PluginDescriptor> _Plugins = new Dictionary<string, PluginDescriptor>();
        /// <summary>
        /// 初始化插件（加载插件）
        /// </summary>
        public static void Initialize()
        {
            var plugins= new PluginLoader().Load();
            foreach (var item in plugins)
            {
                Initialize(item);
            }
        }
        /// <summary>
        /// 初始化插件（加载插件）
        /// </summary>
        static void Initialize(PluginDescriptor pluginDescriptor)
        {
            var pluginName = pluginDescriptor.Plugin.Name;
            // Any later descriptor with an already registered name is ignored.
            if (!_Plugins.ContainsKey(pluginName))
            {
                _Plugins.Add(pluginName, pluginDescriptor);
            }
        }

        private static IPlugin GetIPlugin(string pluginName)
        {
            IPlugin iplugin = null;
            //先从加载的插件查找，后加载未安装的插件
            var plugin = GetPlugins().Where(c => c.Plugin.Name.Equals(pluginName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (plugin != null)
            {
                return plugin.Plugin;
            }

            // Throws if the plugin's folder does not exist, since GetFiles needs it;
            // PluginInitialize and PluginUnload catch and log that exception.
            var sourceDir = new DirectoryInfo(HostingEnvironment.MapPath("/AppPlugins/" + pluginName + "/"));
            var files = sourceDir.GetFiles("*.dll", SearchOption.AllDirectories);

            var tempPluginFolder = new DirectoryInfo(HostingEnvironment.MapPath("/AppData/Bin"));
            var assemblies = new List<Assembly>();
            foreach (var file in files)
            {
                var pluginDllFile = Path.Combine(tempPluginFolder.FullName, file.Name);
                // A DLL with the same file name already in /AppData/Bin is reused rather than
                // copied again.
                if (!File.Exists(pluginDllFile))
                {
                    File.Copy(file.FullName, pluginDllFile);
                }
                assemblies.Add(Assembly.LoadFrom(pluginDllFile));
            }

            foreach (var item in assemblies)
            {
                // Takes the first type from the first assembly, in file order, that has an
                // interface named like IPlugin. If there is none the result is null, which makes
                // the callers skip the call.
                var iPluginType = item.GetTypes().Where(t => t.GetInterface(typeof(IPlugin).Name) != null)
                    .FirstOrDefault();
                if (iPluginType != null)
                {
                    iplugin = (IPlugin)Activator.CreateInstance(iPluginType);
                    return iplugin;
                }
            }
            return iplugin;
        }

        /// <summary>
        /// Initial a plugin
        /// </summary>
        /// <param name="pluginName"></param>
        public static void PluginInitialize(string pluginName)
        {
            try
            {
                GetIPlugin(pluginName)?.Initialize();
            }
            catch (Exception ex)
            {
                LogHelper.SaveLog(WebLogTypeEnum.Exception, ex.Message);
            }
            // Removal uses the exact name as the key and happens whether or not the call
            // succeeded.
            _Plugins.Remove(pluginName);
        }
        /// <summary>
        /// UnloadPlugin
        /// </summary>
        /// <param name="pluginName"></param>
        public static void PluginUnload(string pluginName)
        {
            try
            {
                GetIPlugin(pluginName)?.Unload();
            }
            catch (Exception ex)
            {
                LogHelper.SaveLog(WebLogTypeEnum.Exception, ex.Message);
            }
            _Plugins.Remove(pluginName);
        }

        public static IEnumerable<PluginDescriptor> GetPlugins()
        {
            // Returns a copy, so callers can enumerate it while the registry changes.
            return _Plugins.Select(m => m.Value).ToList();
        }
        public static PluginDescriptor GetPlugin(string name)
        {
            // Comparison ignores case, and the result is null when nothing matches.
            return GetPlugins().SingleOrDefault(plugin => plugin.Plugin.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
