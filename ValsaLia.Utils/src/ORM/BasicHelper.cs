/*
 * Holds small static helpers: a check that a string has only ASCII letters, digits and
 * underscores, an upper-caser for the first character, and a deep copy made by serializing an
 * object and reading it back. The helpers share no state and can be called in any order.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 基础帮助
    /// </summary>
    internal class BasicHelper
    {
        /// <summary>
        /// 是否是数据字符
        /// </summary>
        public static bool IsStr(string str)
        {
            // Null or empty input fails at once, so an empty string never counts as valid.
            if (string.IsNullOrEmpty(str)) return false;
            string allowedChars = "abcdefghijklmnopqrstuvwxyz0123456789_";
            // Lower-casing first lets one lower-case list cover upper-case letters too; for
            // example "User_1" becomes "user_1" and passes, while "a-b" fails at the hyphen.
            string tempStr = str.ToLower();
            for (int i = 0; i < tempStr.Length; i++)
            {
                if (allowedChars.IndexOf(tempStr[i]) == -1)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 首字符大写
        /// </summary>
        public static string FirstCharUpper(string str)
        {
            // Null or empty input comes back unchanged.
            if (!string.IsNullOrEmpty(str))
            {
                if (str.Length > 1)
                {
                    // Only the first character changes; "abc" gives "Abc", and the rest keeps its
                    // own case.
                    str = str[0].ToString().ToUpper() + str.Substring(1, str.Length - 1);
                }
                else
                {
                    str = str.ToUpper();
                }
            }
            return str;
        }

        /// <summary>
        /// 对参数对象进行深拷贝
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isXmlSerializer">默认为真，采用Xml序列化，如果为假，则采用Json序列化（标记 [Serializable] 的对象按字段复制）。用Xml序列化则必须是动态类型</param>
        public static T DeepClone<T>(T obj, bool isXmlSerializer = true) where T : class
        {
            if (obj == null) return null;
            using (Stream stream = new MemoryStream())
            {
                if (isXmlSerializer)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(stream, obj);
                    // The stream must be rewound after writing, or deserializing would start at
                    // its end and find no data.
                    stream.Seek(0, SeekOrigin.Begin);
                    // The as cast yields null instead of throwing if the result is not a T.
                    return serializer.Deserialize(stream) as T;
                }
                else
                {
                    // Setting IgnoreSerializableAttribute to false makes Json.NET copy the fields,
                    // private ones included, of types marked [Serializable] instead of their
                    // public properties.
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        ContractResolver = new DefaultContractResolver { IgnoreSerializableAttribute = false }
                    };
                    string json = JsonConvert.SerializeObject(obj, settings);
                    return JsonConvert.DeserializeObject<T>(json, settings);
                }
            }

        }
    }
}
