/*
 * Keeps a static in-memory list of plugins found under /AppPlugins, built by the static
 * constructor and rebuilt whenever Init is called. Each plugin folder's Description.config is read
 * into a PluginInfo. Setting its Name pulls install state from the plugin configuration file, and
 * the version comes from PluginAdminBLL. Lookups by name ignore case, GetInstalledPlugin keeps
 * only entries whose Enabled is 1, and GetInstalledPluginFileInfos turns those names into the DLL
 * files to load.
 */
using ValsaLia.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ValsaLia.Utils;
using System.IO;

namespace ValsaLia.BLL
{
    public class GetPluginsBLL
    {
        static List<PluginInfo> installList;
        static GetPluginsBLL()
        {
            Init();
        }
        /// <summary>
        /// Replaces the shared list with a new one, so callers see the result of a fresh scan. Only
        /// directory entries whose Type is 0 are read, and folders that fail to load are left out.
        /// </summary>
        public static void Init()
        {
            installList = new List<PluginInfo>();
            var obj = new GetPluginsBLL();

            var dirs = IOHelper.DirectoryList("/AppPlugins");
            foreach (var dir in dirs)
            {
                if (dir.Type == 0)
                {
                    var installInfo = obj.ReadPluginInfo(dir.Name);
                    if (installInfo != null)
                    {
                        installList.Add(installInfo);
                    }
                }
            }

        }

        /// <summary>
        /// Returns the shared list itself, so it reflects the latest Init.
        /// </summary>
        public static IEnumerable<PluginInfo> GetList()
        {
           
            return installList;
        }

        public static bool IsExists(string pluginName)
        {
            if (string.IsNullOrEmpty(pluginName))
                return false;

            return GetList().Any(puginfo =>
            {
                return puginfo.Name.Equals(pluginName, StringComparison.OrdinalIgnoreCase);
            });
        }

        public static PluginInfo GetPluginInfo(string pluginName)
        {
            if (string.IsNullOrEmpty(pluginName))
                return null;

            return installList.Where(puginfo =>
            {
                return puginfo.Name.Equals(pluginName, StringComparison.OrdinalIgnoreCase);
            }).FirstOrDefault();
        }
        /// <summary>
        /// Returns null after logging when reading the description fails. Assigning Name also fills
        /// Enabled, InstallDate, DownLoadDate and License through the PluginInfo setter.
        /// </summary>
        PluginInfo ReadPluginInfo(string pluginName)
        {
            var pluginPath = IOHelper.MapPath("/AppPlugins/" + pluginName + "/");

            var exists = IOHelper.DirectoryList(pluginPath).Where(pluginInfo =>
            {
                return pluginInfo.Name.Equals("Description.config", StringComparison.OrdinalIgnoreCase);
            }).Count();
            if (exists < 0)
            {
                LogHelper.SaveLog(WebLogTypeEnum.后台管理操作日志, "插件目录(" + pluginName + ")缺少Description.config文件");
                return null;
            }
            try
            {
                var descXml = XmlHelper.AllNodeValue<PluginInfo>("configuration", pluginPath + "\\Description.config");
                descXml.Name = pluginName;
                descXml.Version = new PluginAdminBLL().GetVersion(pluginName, true);
                return descXml;
            }
            catch (Exception ex)
            {
                LogHelper.SaveLog(WebLogTypeEnum.后台管理操作日志, pluginName + "加载出错:" + ex.Message);
                return null;
            }
        }

        public IEnumerable<string> GetInstalledPlugin()
        {
            List<string> retList = new List<string>();
            
            var installList = GetPluginsBLL.GetList();
            foreach (var installInfo in installList)
            {
                if (installInfo.Enabled == 1)
                {
                    retList.Add(installInfo.Name);
                }
            }
            return retList;
        }

        /// <summary>
        /// Collects DLLs from each enabled plugin's Bin folder, including subfolders. A DLL whose
        /// file name already exists anywhere under the site's /Bin, or was supplied by a plugin
        /// earlier in the list, is skipped. Plugins without a Bin folder contribute nothing.
        /// </summary>
        public IEnumerable<FileInfo> GetInstalledPluginFileInfos()
        {
            List<FileInfo> retFileInfo = new List<FileInfo>();

            var binDir = new DirectoryInfo(IOHelper.MapPath("/Bin"));

            var hasExistsDlls = binDir.GetFiles("*.dll", SearchOption.AllDirectories).Select(c => c.Name).ToList();
            var installPluginStrs = this.GetInstalledPlugin();
            foreach (var installPluginStr in installPluginStrs)
            {
                var _binPath = "/AppPlugins/" + installPluginStr + "/Bin";
                if (IOHelper.DirectoryIsExists(_binPath))
                {
                    var subBinDir = new DirectoryInfo(IOHelper.MapPath(_binPath));
                    var addFileInfos = subBinDir.GetFiles("*.dll", SearchOption.AllDirectories).Where(c => !hasExistsDlls.Contains(c.Name));
                    retFileInfo.AddRange(addFileInfos);                    
                    // Recording the names here makes later plugins skip files this plugin already
                    // supplied.
                    hasExistsDlls.AddRange(addFileInfos.Select(c => c.Name));
                }
            }

            return retFileInfo;
        }
        /// <summary>
        /// Builds a signature string from the plugin name and a fixed second argument via
        /// CommonHelper.GetSignString.
        /// </summary>
        public static string GetLicense(string pluginName)
        {
            return CommonHelper.GetSignString(pluginName, "valsalia cms");
        }
    }
}
