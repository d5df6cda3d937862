/*
 * Reads and updates XML files through LoadXmlDocument, which maps the path with IOHelper.MapPath
 * and can keep the parsed document in CacheHelper under the lowercased path. Read methods select
 * nodes with XPath and return text, attribute values, an ExpandoObject of child values, or a new T
 * whose properties are matched to child element names. Update methods load without the cache,
 * change element text or attributes in memory and save to the mapped path. DeepClone copies an
 * object by an XmlSerializer round trip.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace ValsaLia.Utils
{
    public class XmlHelper
    {
        public static XmlDocument LoadXmlDocument(string xmlPath, bool cache = false)
        {
            // Only the cache key is lowercased, so it is case-insensitive while the file is loaded
            // by its real path.
            xmlPath = IOHelper.MapPath(xmlPath);
            XmlDocument xmlDoc = null;
            //如果使用缓存，并且当前缓存中存在该xml对象
            string xmlCacheKey = xmlPath.ToLower();

            // A cached document is used only when the caller asks for caching and the key is
            // present; otherwise the file is parsed again below.
            if (cache && CacheHelper.Contains(xmlCacheKey))
            {
                xmlDoc = CacheHelper.Get<XmlDocument>(xmlCacheKey);
            }

            if (xmlDoc == null)
            {
                xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities named in the file are not fetched
                // during Load.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(xmlPath);
                if (cache)
                {
                    // The mapped file path goes to CacheHelper together with the key and document.
                    CacheHelper.Add(xmlCacheKey, xmlDoc, xmlPath);
                }
            }
            return xmlDoc;
        }

        /// <summary>
        /// XmlSerializer copies only public read/write members of a public type that has a
        /// parameterless constructor; anything else is lost or makes the serializer throw.
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            using (Stream objectStream = new MemoryStream())
            {
                //利用 XmlSerializer序列化与反序列化完成引用对象的复制
                XmlSerializer formatter = new XmlSerializer(typeof(T));
                formatter.Serialize(objectStream, obj);
                // The stream is rewound so that Deserialize reads from the start of what was just
                // written.
                objectStream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(objectStream);
            }
        }
        public static XmlNode GetXmlNode(string nodePath, string xmlPath)
        {
            // This always reads the file without the cache.
            var xmlDoc = LoadXmlDocument(xmlPath);
            return xmlDoc.SelectSingleNode(nodePath);
        }

        /// <summary>
        /// 指定的节点路径是否存在
        /// </summary>
        /// <param name="nodePath">节点</param>
        /// <param name="xmlPath">路径</param>
        /// <returns>boolean</returns>
        public static bool IsExists(string nodePath, string xmlPath)
        {
            var xmlDoc = LoadXmlDocument(xmlPath);
            return xmlDoc.SelectSingleNode(nodePath) != null;
        }

        /// <summary>
        /// 读取一个节点值
        /// </summary>
        /// <param name="nodePath">节点</param>
        /// <param name="xmlPath">路径</param>
        /// <param name="cache">是否缓存</param>
        /// <returns>返回节点值</returns>
        public static string NodeValue(string nodePath, string xmlPath, bool cache = false)
        {
            XmlDocument doc = LoadXmlDocument(xmlPath, cache);
            XmlNode node = doc.SelectSingleNode(nodePath);
            if (node == null)
            {
                return null;
            }

            // The XPath must select an element; an attribute or text node makes this cast throw
            // InvalidCastException.
            return ((XmlElement)node).InnerText;
        }

        /// <summary>
        /// 指定节点下的多个子节点值
        /// </summary>
        /// <param name="nodeNames">节点名称Name,如 new string[] {"X","Y","Z" }</param>
        /// <param name="parentNodePath">节点路径,如 configuration/area</param>
        /// <param name="xmlPath">节点值文件路径</param>
        /// <param name="cache">是否缓存</param>
        /// <returns>返回一个无类型的Dictionary,如{X:"11",Y:"22",Z:"33" }</returns>
        public static dynamic NodeValue(string[] nodeNames, string parentNodePath, string xmlPath, bool cache = false)
        {
            dynamic dicNodeValue = new ExpandoObject();
            // The parent path must exist, or the ChildNodes access below throws. Only direct
            // element children whose name exactly matches one of nodeNames (case-sensitive) become
            // entries. For example, nodeNames {"x","y"} with children x, y and z yield entries for
            // x and y only.
            var nodeCount = nodeNames.Length;
            //搜索带有指定属性名的节点。
            foreach (XmlNode selectNode in LoadXmlDocument(xmlPath, cache).SelectSingleNode(parentNodePath).ChildNodes)
            {
                if (selectNode.NodeType == XmlNodeType.Element)
                {
                    var element = (XmlElement)selectNode;
                    for (int i = 0; i < nodeCount; i++)
                    {
                        if (element.Name == nodeNames[i])
                        {
                            ((IDictionary<string, object>)dicNodeValue).Add(StringHelper.FirstCharUpper(element.Name), element.InnerText);
                            // Once one name matches, the search stops; two children with the same
                            // name would add the same key twice, and the ExpandoObject rejects
                            // that.
                            break;
                        }
                    }
                }
            }

            return dicNodeValue;
        }

        /// <summary>
        /// 指定节点下所有的子节点值
        /// </summary>
        /// <param name="parentNodePath">节点路径</param>
        /// <param name="xmlPath">节点值文件路径</param>
        /// <param name="cache">是否缓存</param>
        /// <returns>返回一个无类型的Dictionary,如{name:"sdf",year:"2002",month:"04】}</returns>
        public static dynamic AllNodeValue(string parentNodePath, string xmlPath, bool cache = false)
        {
            dynamic dicNodeValue = new ExpandoObject();
            // Every element child becomes an entry keyed through StringHelper.FirstCharUpper;
            // comments and text nodes are skipped.
            var childXmlNodeList = LoadXmlDocument(xmlPath, cache).SelectSingleNode(parentNodePath).ChildNodes;
            foreach (XmlNode selectNode in childXmlNodeList)
            {
                if (selectNode.NodeType == XmlNodeType.Element)
                {
                    var element = (XmlElement)selectNode;
                    ((IDictionary<string, object>)dicNodeValue).Add(StringHelper.FirstCharUpper(element.Name), element.InnerText);
                }
            }

            return dicNodeValue;
        }

        /// <summary>
        /// 指定节点下所有的子节点值，返回一个强类型
        /// </summary>
        /// <param name="parentNodePath">节点路径</param>
        /// <param name="xmlPath">节点值文件路径</param>
        /// <param name="cache">是否缓存</param>
        /// <returns>返回一个强类型的实例,如{name:"sdf",year:"2002",month:"04】}</returns>
        public static T AllNodeValue<T>(string parentNodePath, string xmlPath, bool cache = false) where T : class, new()
        {
            // The parent path must exist. Properties with no matching element keep the values set
            // by new T().
            var childXmlNodeList = LoadXmlDocument(xmlPath, cache).SelectSingleNode(parentNodePath).ChildNodes;

            var entityType = typeof(T);
            var newModel = new T();

            //获取对象所有属性
            PropertyInfo[] propertys = entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (XmlNode selectNode in childXmlNodeList)
            {
                if (selectNode.NodeType == XmlNodeType.Element)
                {
                    var element = (XmlElement)selectNode;
                    var nodeName = element.Name;
                    //循环属性判断是否存在该同名属性
                    var property = propertys.Where(c => c.Name.Equals(nodeName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                    // Names match case-insensitively, and the first matching public instance
                    // property wins; read-only properties are skipped.
                    if (property != null && property.CanWrite)
                    {
                        // StringHelper.Format converts the element text to the property's type
                        // before assignment.
                        property.SetValue(newModel, StringHelper.Format(element.InnerText, property.PropertyType, ""));
                    }
                }
            }

            return newModel;
        }

        /// <summary>
        /// 更新xml节点值
        /// </summary>
        /// <param name="nodeName">xml节点名称</param>
        /// <param name="nodeValue">xml节点值</param>
        /// <param name="xmlPath">xml路径</param>
        public static void UpdateNodeValue(string nodeName, string nodeValue, string xmlPath)
        {
            // The file is read without the cache, so the change starts from what is on disk.
            XmlDocument xmlDoc = LoadXmlDocument(xmlPath);
            var node = (XmlElement)xmlDoc.SelectSingleNode(nodeName);
            // The XPath must select an existing element; this method does not create one.
            node.InnerText = nodeValue;

            xmlDoc.Save(IOHelper.MapPath(xmlPath));
        }

        /// <summary>
        /// 更新同节点下多个节点值
        /// </summary>
        /// <param name="parentNode">父节点</param>
        /// <param name="dicNodeValue">字典key为节点名称，value为节点值</param>
        /// <param name="xmlPath">路径</param>
        public static void UpdateNodeValue(string parentNode, IDictionary<string, string> dicNodeValue, string xmlPath)
        {
            XmlDocument xmlDoc = LoadXmlDocument(xmlPath);
            //循环节点判断是否存在该同名键

            foreach (XmlNode xmlNode in xmlDoc.SelectSingleNode(parentNode).ChildNodes)
            {
                if (xmlNode.NodeType == XmlNodeType.Element)
                {
                    var element = (XmlElement)xmlNode;
                    // Dictionary keys match child names case-insensitively under the current
                    // culture; keys with no matching child are ignored rather than added.
                    foreach (var item in dicNodeValue)
                    {
                        if (element.Name.Equals(item.Key, StringComparison.CurrentCultureIgnoreCase))
                        {
                            element.InnerText = item.Value;
                            break;
                        }
                    }
                }
            }

            xmlDoc.Save(IOHelper.MapPath(xmlPath));
        }

        /// <summary>
        /// 更新一个表单集合里的值到xml节点里
        /// </summary>
        /// <param name="nodePath"></param>
        /// <param name="form"></param>
        /// <param name="xmlPath"></param>
        /// <param name="prefix">用于从表单集合中的那些以此作为前缀的字段，去掉该前缀用来更新节点，如：tb_id 将映射到 id</param>
        public static void UpdateNodeValue(string nodePath, NameValueCollection form, string xmlPath, string prefix = "")
        {
            // With an empty prefix every form key is a candidate; otherwise only keys starting
            // with the prefix are kept.
            var formKeys = form.AllKeys;
            string[] keys = formKeys.ToArray();
            if (keys != null && prefix != "")
            {
                //键名以指定前缀开头
                keys = formKeys.Where(k => k.IndexOf(prefix) == 0).ToArray();

            }

            XmlDocument xmlDoc = LoadXmlDocument(xmlPath);
            //循环节点判断是否存在该同名键

            foreach (XmlNode xmlNode in xmlDoc.SelectSingleNode(nodePath).ChildNodes)
            {
                if (xmlNode.NodeType == XmlNodeType.Element)
                {
                    var element = (XmlElement)xmlNode;
                    foreach (var key in keys)
                    {
                        var newKey = key;
                        if (prefix != "")
                        {
                            // The prefix is removed to find the element name, and the original key
                            // is rebuilt to read the form value. For example, prefix "tb_" and key
                            // "tb_id" update the element named id with form["tb_id"].
                            newKey = newKey.Substring(prefix.Length);
                        }
                        if (element.Name.Equals(newKey, StringComparison.CurrentCultureIgnoreCase))
                        {
                            element.InnerText = form[prefix + newKey];
                            break;
                        }
                    }
                }
            }

            xmlDoc.Save(IOHelper.MapPath(xmlPath));
        }

        /// <summary>
        /// 获取xml节点属性值
        /// </summary>
        /// <param name="nodePath">节点路径</param>
        /// <param name="attributeName">属性名称</param>
        /// <param name="xmlPath">xml路径</param>
        /// <param name="cache">是否缓存</param>
        /// <returns>返回节点属性值</returns>
        public static string NodeAttribute(string nodePath, string attributeName, string xmlPath, bool cache = false)
        {
            // Null is returned when the node or the attribute is missing, but a selected node that
            // is not an element makes the cast below throw.
            var xmlDoc = LoadXmlDocument(xmlPath, cache);
            var xmlNode = xmlDoc.SelectSingleNode(nodePath);

            if (xmlNode == null)
            {
                return null;
            }

            var node = (XmlElement)xmlNode;
            var attr = node.Attributes[attributeName];
            if (attr == null)
            {
                return null;
            }
            else
            {
                return attr.Value;
            }

        }


        /// <summary>
        /// 更新属性值
        /// </summary>
        /// <param name="nodePath">节点</param>
        /// <param name="attributeName">属性名称</param>
        /// <param name="attributeValue">属性值</param>
        /// <param name="xmlPath">xml路径</param>
        public static void UpdateAttributeValue(string nodePath, string attributeName, string attributeValue, string xmlPath)
        {
            XmlDocument xmlDoc = LoadXmlDocument(xmlPath);
            var node = (XmlElement)xmlDoc.SelectSingleNode(nodePath);
            // Only an existing attribute is updated; the node and the attribute must both already
            // exist.
            XmlAttribute attr = node.Attributes[attributeName];
            attr.Value = attributeValue;

            // The change is saved straight back to the mapped file path.
            xmlDoc.Save(IOHelper.MapPath(xmlPath));
        }




    }
}
