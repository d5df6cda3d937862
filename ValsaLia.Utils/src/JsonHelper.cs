using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValsaLia.Utils
{
    /// <summary>
    /// JSON 序列化（Newtonsoft.Json，日期格式 yyyy-MM-dd HH:mm:ss）
    /// </summary>
    public static class JsonHelper
    {
        private static readonly JsonSerializerSettings _Settings = new JsonSerializerSettings
        {
            DateFormatString = "yyyy-MM-dd HH:mm:ss",
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// 对象转 JSON 字符串
        /// </summary>
        public static string JsonParse(object obj)
        {
            return JsonConvert.SerializeObject(obj, _Settings);
        }

        public static string JsonParse<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj, _Settings);
        }

        /// <summary>
        /// JSON 字符串转对象；dynamic/object 得到 JObject/JArray
        /// </summary>
        public static T DeserializeObject<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default(T);
            return JsonConvert.DeserializeObject<T>(json, _Settings);
        }

        /// <summary>
        /// 是否为 JSON 对象或数组
        /// </summary>
        public static bool IsJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return false;
            json = json.Trim();
            if (!(json.StartsWith("{") && json.EndsWith("}")) && !(json.StartsWith("[") && json.EndsWith("]"))) return false;
            try
            {
                JToken.Parse(json);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }
    }
}
