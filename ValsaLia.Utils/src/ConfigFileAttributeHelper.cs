/*
 * Resolves the configuration file path for a model type and caches it by the type's full name. A
 * ConfigFileAttribute on the class supplies the path; without one, the type's simple name is used.
 * ConfigModelBase calls this before reading or writing a model's file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 配置文件ConfigFileAttribute特性
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ConfigFileAttribute : Attribute
    {
        public ConfigFileAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

    }

    /// <summary>
    /// 配置文件ConfigFileAttribute特性帮助类
    /// </summary>
    class ConfigFileAttributeHelper
    {
        static ConfigFileAttributeHelper()
        {
            _ConfigPathDictionary = new Dictionary<string, string>();
        }

        public static string GetConfigPath<T>() where T : class, new()
        {
            Type entityType = typeof(T);
            // A path cached by an earlier call is returned without any reflection.
            if (_ConfigPathDictionary.ContainsKey(entityType.FullName))
            {
                return _ConfigPathDictionary[entityType.FullName];
            }
            // Without the attribute, a class named Foo yields the path "Foo".
            string configPath = entityType.Name;
            if (entityType.IsDefined(typeof(ConfigFileAttribute), false))
            {
                var att = entityType.GetCustomAttributes(typeof(ConfigFileAttribute), false).FirstOrDefault();
                // Reads Path by reflection from the attribute found above.
                configPath = att.GetType().GetProperty("Path").GetValue(att).ToString();
            }
            // An empty path yields null and is not cached, so the lookup is repeated on every
            // call.
            if (string.IsNullOrEmpty(configPath))
            {
                return null;
            }
            if (!_ConfigPathDictionary.ContainsKey(entityType.FullName))
            {
                _ConfigPathDictionary.Add(entityType.FullName, configPath);
            }
            return configPath;
        }

        /// <summary>
        /// 配置路径字典缓存
        /// </summary>
        private static Dictionary<string, string> _ConfigPathDictionary;

    }

}
