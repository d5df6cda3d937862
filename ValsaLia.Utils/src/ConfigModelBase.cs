/*
 * Gives each configuration model type a static, in-memory copy of its XML file. The static
 * constructor loads the copy on first use of ConfigModelBase<T>, and Get returns it. Both
 * UpdateFile overloads write values under the "configuration" node and then reload, so Get
 * reflects the file after an update. Each closed type, such as ConfigModelBase<SystemConfig>,
 * holds its own copy.
 */
using ValsaLia.Utils.ORM;
using System.Collections.Generic;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 配置文件实体继承对象
    /// </summary>
    public abstract class ConfigModelBase<T> where T : class, new()
    {

        static ConfigModelBase()
        {
            // Runs once per closed generic type, before Get can be called.
            RemoveCache();
        }

        /// <summary>
        /// 配置文件模型缓存
        /// </summary>
        private static T _TModel;
        /// <summary>
        /// 获取当前配置文件缓存模型
        /// </summary>
        /// <returns>配置模型</returns>
        public static T Get()
        {
            return _TModel;
        }

        public static void RemoveCache()
        {
            string configPath = ConfigFileAttributeHelper.GetConfigPath<T>();
            _TModel = XmlHelper.AllNodeValue<T>("configuration", configPath);
        }

        /// <summary>
        /// 更新配置文件
        /// </summary>
        /// <param name="configModel">配置文件模型</param>
        public static void UpdateFile(T configModel)
        {
            string configPath = ConfigFileAttributeHelper.GetConfigPath<T>();
            // The JSON round trip turns the model's properties into name/value strings for
            // XmlHelper.
            var dicConfig = JsonHelper.DeserializeObject<Dictionary<string, string>>(JsonHelper.JsonParse<T>(configModel));
            XmlHelper.UpdateNodeValue("configuration", dicConfig, configPath);
            // Reloading replaces the cached model with what is now in the file.
            RemoveCache();
        }
        public static void UpdateFile(Dictionary<string, string> dicConfig)
        {
            string configPath = ConfigFileAttributeHelper.GetConfigPath<T>();
            XmlHelper.UpdateNodeValue("configuration", dicConfig, configPath);
            RemoveCache();
        }
    }
}
