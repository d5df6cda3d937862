/*
 * Finds and instantiates the installed plugins. Load refreshes /AppData/Bin by deleting its DLLs
 * and copying in the installed plugin files, then loads every DLL found there. GetPluginAssemblies
 * turns each concrete IPlugin class in those assemblies into a PluginDescriptor through
 * GetPluginInstance. PluginManager.Initialize consumes the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Web.Hosting;
using ValsaLia.Utils;
using ValsaLia.BLL;
namespace ValsaLia.Web
{
    class PluginLoader
    {
        /// <summary>
        /// 加载插件
        /// </summary>
        public IEnumerable<PluginDescriptor> Load()
        {
            var pluginFolder =
                new DirectoryInfo(HostingEnvironment.MapPath("/AppPlugins"));
            var tempPluginFolder =
                new DirectoryInfo(HostingEnvironment.MapPath("/AppData/Bin"));
            var pluginDescriptors = new List<PluginDescriptor>();

            //获取授权插件，授权配置
            var config = SystemConfig.Get();
            var domain = config.Domain.Trim();
            var accessKeyId = config.AccessKeyId.Trim();
            var accessKeySecret = config.AccessKeySecret.Trim();

            new PluginAdminBLL().ClearInvalidPlugin();

            // Must run before the scan below so that the folder holds the current installed set.
            CopyInstalledPluginDllFile(pluginFolder, tempPluginFolder);

            var assemblies = new List<Assembly>();
            // Subfolders are searched too, and each file is loaded with LoadFrom from its copied
            // path rather than from /AppPlugins.
            assemblies = tempPluginFolder.GetFiles("*.dll", SearchOption.AllDirectories)
                .Select(x => Assembly.LoadFrom(x.FullName))
                .ToList();
            pluginDescriptors.AddRange(this.GetPluginAssemblies(assemblies));
            return pluginDescriptors;
        }

        private PluginDescriptor GetPluginInstance(Type iPluginType, Assembly assembly)
        {
            PluginDescriptor plugin = null;
            if (iPluginType != null)
            {
                // Requires a public parameterless constructor; the instance is wrapped together
                // with its assembly and all of that assembly's types.
                var aPlugin = (IPlugin)Activator.CreateInstance(iPluginType);
                if (aPlugin != null)
                {
                    plugin = new PluginDescriptor(aPlugin, assembly, assembly.GetTypes());
                }
            }
            return plugin;
        }
        /// <summary>
        /// 把已安装的插件复制到bin目录下
        /// </summary>
        /// <param name="pluginFolder"></param>
        /// <param name="tempPluginFolder"></param>
        private void CopyInstalledPluginDllFile(DirectoryInfo pluginFolder, DirectoryInfo tempPluginFolder)
        {
            Directory.CreateDirectory(pluginFolder.FullName);
            var dir = Directory.CreateDirectory(tempPluginFolder.FullName);

            // Deletion failures are ignored, so a locked DLL that also can't be overwritten below
            // stays in the folder and is still loaded by Load.
            foreach (var file in tempPluginFolder.GetFiles("*.dll", SearchOption.AllDirectories))
            {
                try
                {
                    file.Delete();
                }
                catch (Exception)
                {
                    //被其他进程lock
                }
            }

            var bll = new GetPluginsBLL();
            foreach (var pluginFile in bll.GetInstalledPluginFileInfos())
            {
                try
                {
                    // Files are copied flat by name into the folder root with overwrite, so two
                    // installed files with the same name end up as one.
                    File.Copy(pluginFile.FullName, Path.Combine(dir.FullName, pluginFile.Name), true);
                }
                catch (Exception)
                {
                    //被其他进程lock
                }
            }
        }

        /// <summary>
        /// 获取插件程序集
        /// </summary>
        private IEnumerable<PluginDescriptor> GetPluginAssemblies(IEnumerable<Assembly> assemblies)
        {
            IList<PluginDescriptor> plugins = new List<PluginDescriptor>();

            foreach (var assembly in assemblies)
            {
                // An exception anywhere in an assembly, such as GetTypes failing to load types,
                // skips that assembly's remaining types, but descriptors added before the failure
                // are kept.
                try
                {
                    // Matching is by the interface's simple name through GetInterface, and only
                    // non-abstract classes qualify; one assembly may yield several plugins.
                    var iPluginTypes = from type in assembly.GetTypes()
                                       where type.GetInterface(typeof(IPlugin).Name) != null && type.IsClass && type.IsAbstract == false
                                       select type;
                    foreach (var iPluginType in iPluginTypes)
                    {
                        var pluginDescriptor = this.GetPluginInstance(iPluginType, assembly);
                        if (pluginDescriptor != null)
                        {
                            plugins.Add(pluginDescriptor);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return plugins;
        }
    }
}
