/*
 * Keeps a process-wide registry of loaded plugins keyed by plugin name. Initialize runs the
 * loader, then initializes and records each plugin whose name is not yet stored. Unload calls the
 * cached plugin's Unload, or, when the name isn't cached, copies that plugin folder's DLLs into a
 * bin folder, loads them and unloads each IPlugin type found, then drops the name from the
 * registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Hosting;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Common;
namespace ValsaLia.Web.Plugin
{
    public class PluginManager
    {
        /// <summary>
        /// Keyed by Plugin.Name with the default case-sensitive comparer, whereas GetPlugin and
        /// Unload match names ignoring case.
        /// </summary>
        private static readonly IDictionary<string, PluginDescriptor> _Plugins = new Dictionary<string, PluginDescriptor>();

        public static void Initialize()
        {
            foreach (var pluginDescriptor in new PluginLoader().Load())
            {
                Initialize(pluginDescriptor);
            }
        }

        private static void Initialize(PluginDescriptor pluginDescriptor)
        {
            var pluginName = pluginDescriptor.Plugin.Name;
            // Only the first descriptor with a given name is initialized and stored; later
            // duplicates are neither initialized nor added.
            if (!_Plugins.ContainsKey(pluginName))
            {
                pluginDescriptor.Plugin.Initialize();
                _Plugins.Add(pluginName, pluginDescriptor);
            }
        }

        public static void Unload(string pluginName)
        {
            try
            {
                var plugin = GetPlugins().Where(c => c.Plugin.Name.Equals(pluginName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (plugin != null)
                {
                    plugin.Plugin.Unload();
                }
                else
                {  //如果在缓存中未找到插件(一般发生在站点回收程序池之前)，就重新加载插件
                    DirectoryInfo pluginFolder = new DirectoryInfo(HostingEnvironment.MapPath(string.Format("/AppPlugins/{0}/", pluginName)));
                    FileInfo[] pluginFiles = pluginFolder.GetFiles("*.dll", SearchOption.AllDirectories);
                    DirectoryInfo tempPluginFolder = new DirectoryInfo(HostingEnvironment.MapPath("/AppData/Bin"));

                    List<Assembly> assemblies = new List<Assembly>();

                    foreach (var pif in pluginFiles)
                    {
                        string tempPluginFile = Path.Combine(tempPluginFolder.FullName, pif.Name);
                        // An existing copy is reused rather than overwritten, so the assembly is
                        // loaded from whatever file already sits in the bin folder.
                        if (!File.Exists(tempPluginFile))
                        {
                            File.Copy(pif.FullName, tempPluginFile);
                        }
                        assemblies.Add(Assembly.LoadFrom(tempPluginFile));
                    }
                    //加载完成插件后执行移除操作，动态移除菜单、数据表等
                    foreach (var ass in assemblies)
                    {
                        //获取插件
                        Type iPluginType = ass.GetTypes().Where(t => t.GetInterface(typeof(IPlugin).Name) != null).FirstOrDefault();
                        if (iPluginType != null)
                        {
                            IPlugin plugin1 = (IPlugin)Activator.CreateInstance(iPluginType);
                            plugin1.Unload();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogHelper.SaveLog(WebLogTypeEnum.Application, err.Message);
            }
            // Runs even when unloading threw, because the exception is logged and swallowed;
            // removing an absent name just returns false.
            _Plugins.Remove(pluginName);
        }

        public static IEnumerable<PluginDescriptor> GetPlugins()
        {
            // Returns a new list, so callers iterating it are not affected by later Add or Remove
            // calls.
            return _Plugins.Select(m => m.Value).ToList();
        }

        public static PluginDescriptor GetPlugin(string name)
        {
            // SingleOrDefault throws if two stored names differ only by case.
            return GetPlugins().SingleOrDefault(plugin => plugin.Plugin.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

    }
}
