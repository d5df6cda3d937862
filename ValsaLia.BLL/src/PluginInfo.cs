/*
 * Holds one plugin's descriptive fields and install state. Assigning a non-empty Name immediately
 * looks the plugin up in /Config/Plugin.config and copies its enabled flag, install and download
 * dates and license.
 */
using System;
using System.Xml;
using ValsaLia.Utils;
namespace ValsaLia.BLL
{
    public class PluginInfo
    {
        string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                if (!string.IsNullOrEmpty(_Name))
                {
                    this.SetInstallInfo();
                }
            }
        }
        /// <summary>
        /// Stays at construction time unless a matching configuration entry supplies installDate.
        /// </summary>
        public DateTime InstallDate { get; set; } = DateTime.Now;

        public string Title { get; set; }
       
        public string Author { get; set; }
        
        public string Url { get; set; }
     
        public string Summary { get; set; }
     
        public string Version { get; set; }
       
        public DateTime DownLoadDate { get; set; }
        
        /// <summary>
        /// Remains 0 when the plugin has no entry in the configuration file; GetPluginsBLL treats
        /// only 1 as installed.
        /// </summary>
        public short Enabled { get; set; }

        public string License { get; set; }

        #region 方法

        void SetInstallInfo()
        {
            var pluginsFile = XmlHelper.LoadXmlDocument("/Config/Plugin.config", true);
            var node = pluginsFile.SelectSingleNode("configuration");
            if (node == null)
                return;
            #region 读取配置文件
            var nodes = node.SelectNodes("*");
            var _name = Name;
            foreach (XmlElement xe in nodes)
            {
                // Entries are matched by their inner XML against the name, ignoring case, and only
                // the first match is used.
                if (xe.InnerXml.Equals(_name, StringComparison.OrdinalIgnoreCase))
                {
                    // If an attribute is missing or cannot be parsed, the exception is discarded.
                    // Properties set before the failing line keep their new values, and the rest
                    // keep their old ones.
                    try
                    {
                        this.Enabled = StringHelper.Format<short>(xe.Attributes["enabled"].Value);
                        this.InstallDate = StringHelper.Format<DateTime>(xe.Attributes["installDate"].Value);
                        this.DownLoadDate = StringHelper.Format<DateTime>(xe.Attributes["downloadDate"].Value);
                        this.License = StringHelper.Format<string>(xe.Attributes["license"].Value);
                    }
                    catch (Exception)
                    {
                       
                    }

                    return;
                }
            }
            #endregion

        }
        #endregion
    }
}
