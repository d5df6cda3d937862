/*
 * Finds and instantiates plugins. After clearing invalid plugin records, it deletes the DLLs in
 * /AppData/Bin, copies the installed plugin files reported by GetPluginsBLL into that folder, and
 * loads every DLL found there. Each concrete class in those assemblies that implements an
 * interface named IPlugin is created through its parameterless constructor. That instance is
 * wrapped in a PluginDescriptor, which performs the license check and controller indexing.
 * Assemblies are loaded only from the copies, not from /AppPlugins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Hosting;
using ValsaLia.Utils;
using ValsaLia.BLL;

namespace ValsaLia.Web.Plugin
{
    internal class PluginLoader
    {
        public IEnumerable<PluginDescriptor> Load()
        {
            var pluginFolder = new DirectoryInfo(HostingEnvironment.MapPath("/AppPlugins"));
            var tempPluginFolder = new DirectoryInfo(HostingEnvironment.MapPath("/AppData/Bin"));
            List<PluginDescriptor> pluginDescriptors = new List<PluginDescriptor>();

            SystemConfig config = SystemConfig.Get();
            var domain = config.Domain.Trim();
            var accessKeyId = config.AccessKeyId.Trim();
            var accessKeySecret = config.AccessKeySecret.Trim();
            // Runs before the copy step, which reads the installed plugin list.
            new PluginAdminBLL().ClearInvalidPlugin();

            CopyInstalledPluginDllFile(pluginFolder, tempPluginFolder);

            List<Assembly> assemblies = new List<Assembly>();
            // The search is recursive, so DLLs in subfolders of /AppData/Bin are loaded too, not
            // only those copied into its root.
            assemblies = tempPluginFolder.GetFiles("*.dll", SearchOption.AllDirectories).Select(x =>
            {
                return Assembly.LoadFrom(x.FullName);
            }).ToList();
            pluginDescriptors.AddRange(GetPluginAssemblies(assemblies));

            return pluginDescriptors;

        }

        private PluginDescriptor GetPluginInstance(Type iPluginType, Assembly assembly)
        {
            if (iPluginType != null)
            {
                // Activator.CreateInstance needs a public parameterless constructor and throws
                // otherwise.
                IPlugin plugin = (IPlugin)Activator.CreateInstance(iPluginType);
                if (plugin != null)
                {
                    return new PluginDescriptor(plugin, assembly, assembly.GetTypes());
                }
            }
            return null;
        }

        private void CopyInstalledPluginDllFile(DirectoryInfo pluginFolder, DirectoryInfo tempPluginFolder)
        {
            // Both folders are created if absent; otherwise CreateDirectory returns the existing
            // directory.
            Directory.CreateDirectory(pluginFolder.FullName);
            var ctmpf = Directory.CreateDirectory(tempPluginFolder.FullName);
            foreach (FileInfo df in tempPluginFolder.GetFiles("*.dll", SearchOption.AllDirectories))
            {
                try
                {
                    // A failed deletion, such as of a file still locked by a loaded assembly, is
                    // swallowed, and the old copy stays in the folder.
                    df.Delete();
                }
                catch (Exception)
                { }
            }
            GetPluginsBLL pluginsBLL = new GetPluginsBLL();
            List<FileInfo> pluginInstalled = pluginsBLL.GetInstalledPluginFileInfos();
            foreach (FileInfo pif in pluginInstalled)
            {
                try
                {
                    // Files are copied by name into the folder root with overwrite, so two
                    // installed files with the same name leave only the last; copy errors are
                    // ignored.
                    File.Copy(pif.FullName, Path.Combine(ctmpf.FullName, pif.Name), true);
                }
                catch (Exception) { }
            }
        }

        private IEnumerable<PluginDescriptor> GetPluginAssemblies(IEnumerable<Assembly> assemblies)
        {
            IList<PluginDescriptor> pluginDescriptors = new List<PluginDescriptor>();
            foreach (Assembly assembly in assemblies)
            {
                // One assembly can yield several descriptors, one for each matching class.
                foreach (Type type in assembly.GetTypes().Where(type => type.GetInterface(typeof(IPlugin).Name) != null && type.IsClass && !type.IsAbstract))
                {
                    var descriptor = GetPluginInstance(type, assembly);
                    if (descriptor != null)
                    {
                        pluginDescriptors.Add(descriptor);
                    }
                }
            }
            return pluginDescriptors;
        }
    }
}
