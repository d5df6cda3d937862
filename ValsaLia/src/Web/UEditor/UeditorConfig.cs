using System.Linq;
using Newtonsoft.Json.Linq;
using ValsaLia.Utils;

namespace UEditor
{
    /// <summary>
    /// UEditor 配置（读取 /Config/UeditorConfig.json）；缺少的键返回 ""、空数组或 0
    /// </summary>
    public class UeditorConfig
    {
        /// <param name="configFile">配置文件虚拟路径</param>
        public UeditorConfig(string configFile)
        {
            ConfigFile = configFile;
            string json = IOHelper.ReadFile(configFile);
            Items = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
        }

        /// <summary>
        /// 配置文件虚拟路径
        /// </summary>
        public string ConfigFile { get; private set; }

        /// <summary>
        /// 全部配置项（config 动作原样返回给编辑器）
        /// </summary>
        public JObject Items { get; private set; }

        public string GetString(string key)
        {
            JToken token = Items[key];
            return token == null || token.Type == JTokenType.Null ? "" : (string)token;
        }

        public int GetInt(string key)
        {
            JToken token = Items[key];
            return token == null || token.Type == JTokenType.Null ? 0 : (int)token;
        }

        public string[] GetStringList(string key)
        {
            JArray array = Items[key] as JArray;
            return array == null ? new string[0] : array.Select(c => (string)c).ToArray();
        }
    }
}
