/*
 * Keeps one XML config file per database table in the web-mapped /Entities/ folder. The root
 * configuration element of each file holds remark, deleteProtect and canExpand attributes, and it
 * can hold one child element per field. GetList reads every file's root attributes and creation
 * time into dynamic rows, and List then filters those rows by keyword and pages them. Add writes a
 * new file only after checks against the database. Edit and UpdateConfig load a file through
 * GetDoc, change it and write it back through SaveDoc. Delete removes the table's pa_field rows
 * before it deletes the file.
 */
using ValsaLia.Utils.ORM;
using ValsaLia.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using ValsaLia.Utils;
using ValsaLia.DAL;
using System.Xml;
using System.Web;
using System.Linq;
using System.IO;
using System.Security;

namespace ValsaLia.BLL
{
    public class EntitiesBLL : IListBLL
    {
        /// <summary>
        /// Shared by the existence checks in Add and the field deletion in Delete, which hands it
        /// to FieldBLL.
        /// </summary>
        DataBaseContext _DbContext;
        //实体配置文件目录
        private string _EntitiesDirectory{ get; set; }="/Entities/";
        /// <summary>
        /// Add, Edit, Delete and UpdateConfig all return this one instance, so it keeps any State
        /// and Msg that an earlier call on the same object set.
        /// </summary>
        TipsInfo tipsInfo = new TipsInfo();
        public EntitiesBLL(DataBaseContext dbContext = null)
        {
            // When no context is passed, the default from DbHelper is used.
            _DbContext = dbContext ?? DbHelper.DbContext();
        }

        /// <summary>
        /// Builds the full row list from disk on every call, then applies paging values, keyword
        /// search, newest-first ordering and the page split, in that order.
        /// </summary>
        public IEnumerable<dynamic> List(MvcControllerContext context)
        {
            var form = context.Data;
            var pageInfo = context.PageInfo;
            var data = GetList(form);

            var currentIndex = 0;
            // A non-numeric or missing value leaves the PageInfo default unchanged. For example,
            // currentPage=3 and pagesize=20 set both values before the split.
            if (StringHelper.IsInt(form["currentPage"]))
            {
                currentIndex = int.Parse(form["currentPage"]);
                pageInfo.CurrentPage = currentIndex;
            }

            var pagesize = pageInfo.PageSize;
            if (StringHelper.IsInt(form["pagesize"]))
            {
                pagesize = int.Parse(form["pagesize"]);
                pageInfo.PageSize = pagesize;
            }

            //搜索
            var searchField = form["searchField"];
            var searchKeyword = form["searchKeyword"];
   
            // An empty keyword skips filtering. A searchField other than "name", including a
            // missing one, searches Remark. The match is case-insensitive, so "user" matches a
            // Name of "sys_User".
            if (!string.IsNullOrEmpty(searchKeyword))
            {
                //按关键词搜索
                if (searchField == "name")
                {
                    data = data.Where(c => c.Name.IndexOf(searchKeyword, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                }
                else
                {
                    data = data.Where(c => c.Remark.IndexOf(searchKeyword, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                }
            }

            //分页
            data = IEnumerableHelper.Split(data.OrderByDescending(c => c.Thedate), pageInfo);
            return data;
        }

        public dynamic Detail(string table)
        {
            var node = GetTableAttribute(table);
            // The array slots follow GetTableAttribute: 0 is remark, 1 is deleteProtect, 2 is
            // canExpand. A missing attribute gives null.
            return new { Name = table, Remark = node[0], DeleteProtect = node[1],CanExpand=node[2] };
        }

        private string GetConfigFile(string tableName)
        {
            // Trailing separators are trimmed so that this string compares equal to
            // Path.GetDirectoryName of a file inside the folder.
            var dir = Path.GetFullPath(HttpContext.Current.Server.MapPath(_EntitiesDirectory)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var file = Path.GetFullPath(Path.Combine(dir, tableName + ".config"));
            // A name such as "../web" or "a/b" resolves to a different directory and is rejected
            // here, so only names of files directly inside the folder pass.
            if (!string.Equals(Path.GetDirectoryName(file), dir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("表名格式错误", "tableName");
            }
            return file;
        }

        /// <summary>
        /// Throws if the resolved file does not exist or is not well-formed XML.
        /// </summary>
        private XmlDocument GetDoc(string tableName)
        {
            var file = GetConfigFile(tableName);
            var doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        

        private void SaveDoc(string tableName, XmlDocument doc)
        {
            var file = GetConfigFile(tableName);

            doc.Save(file);
        }


        /// <summary>
        /// Opens each config file once through GetTableAttribute, so one unreadable file makes the
        /// whole list call throw.
        /// </summary>
        public IEnumerable<dynamic> GetList(NameValueCollection form)
        {
            var files = GetFiles(_EntitiesDirectory);
            var list = new List<dynamic>();
            foreach (var fileName in files)
            {
                dynamic data = new ExpandoObject();
                var tableName = fileName.Key;
                data.Name = fileName.Key;
      
                var attrs = GetTableAttribute(tableName);
                data.Remark = attrs[0];
                data.DeleteProtect = attrs[1];
                data.CanExpand = attrs[2];
                data.Thedate = fileName.Value;



                list.Add(data);
            }
            return list;
        }


        private Dictionary<string, DateTime> GetFiles(string dirPath)
        {
            var files = new Dictionary<string, DateTime>();
            var dir = new DirectoryInfo(HttpContext.Current.Server.MapPath(dirPath));
            var systemFileInfo = dir.GetFiles("*.config");
            foreach (FileInfo fileInfo in systemFileInfo)
            {
                // The key is the file name up to its first dot, so "user.config" becomes "user".
                // Two files that share that prefix make Dictionary.Add throw.
                files.Add(fileInfo.Name.Split('.')[0], fileInfo.CreationTime);
            }
            return files;
        }

        public IEnumerable<dynamic> GetFields(string tableName)
        {
            // Field reading is handed to EntitiesDAL, which gets the same folder path.
            return new EntitiesDAL().GetFields( _EntitiesDirectory,tableName);
        }

        /// <summary>
        /// 添加空模型
        /// </summary>
        public TipsInfo Add(string table, NameValueCollection form)
        {
            var file = _EntitiesDirectory + table + ".config";
            file = HttpContext.Current.Server.MapPath(file);

            // The checks run in this order: name format, not an info table, not a sub table, the
            // physical table exists, and no config file exists yet. The first one that fails sets
            // State to 0 and a message, then returns before anything is written.
            if (!StringHelper.IsStr(table))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "表名格式错误，请重新填写！";
                return tipsInfo;
            }

            
            if(DbDataBasicMethod.IsExists(_DbContext, "pa_info_table", "name", table))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "不能填写信息表，只能添加系统预设的系统功能表！";
                return tipsInfo;
            }
            
            if (DbDataBasicMethod.IsExists(_DbContext, "pa_sub_table", "name", table))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "不能填写附表，只能添加系统预设的系统表！";
                return tipsInfo;
            }
            

            if (!DbBasicMethod.TableIsExists(_DbContext, table))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "表：" + table + "不存在，请重新填写！";
                return tipsInfo;
            }

            if (File.Exists(file))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "当前表已经存在，请不要重复添加！";
                return tipsInfo;
            }

            var doc = new XmlDocument();
            // SecurityElement.Escape turns quotes, angle brackets and ampersands into entities so
            // form values can sit inside the attribute quotes. A missing form value concatenates
            // as an empty string.
            string xmlcontext = "<?xml version='1.0' encoding='utf-8'?>" +
                "<configuration " +
                "remark=\"" + SecurityElement.Escape(form["remark"]) + "\" " +
                "deleteProtect=\"" + SecurityElement.Escape(form["deleteProtect"]) + "\" " +
                "canExpand=\"" + SecurityElement.Escape(form["canExpand"]) +
                "\"></configuration>";
            doc.LoadXml(xmlcontext);
            doc.Save(file);
            return tipsInfo;
        }

        public TipsInfo Edit(string tableName, NameValueCollection form)
        {
            var doc = GetDoc(tableName);
            // The file must exist and have a configuration root. The three root attributes are
            // overwritten from the form on every save.
            var node = (XmlElement)doc.SelectSingleNode("configuration");
            node.SetAttribute("remark", form["remark"]);
            node.SetAttribute("canExpand", form["canExpand"]);
            node.SetAttribute("deleteProtect", form["deleteProtect"]);
         

            SaveDoc(tableName, doc);
            return tipsInfo;
        }

        public TipsInfo Delete(string tableName)
        {
            // Called only so that a name resolving outside the folder throws before any field or
            // file is deleted.
            GetConfigFile(tableName);
            var bll = new FieldBLL(_DbContext);
            // Single quotes are doubled for the SQL literal, so O'x is queried as 'O''x'.
            foreach (var row in QueryToDynamic.Query(_DbContext, "pa_field","id", "tableName='" + (tableName ?? "").Replace("'", "''") + "'").ToList())
            {
                int fieldId = row.Id;
                // Each field is first removed through FieldBLL, and then its pa_field row is
                // deleted directly.
                bll.Delete(_DbContext, fieldId);
                DbDataBasicMethod.Delete(_DbContext, "pa_field", "id=" + fieldId);
            }

            IOHelper.DelFile(_EntitiesDirectory + tableName + ".config");
            return tipsInfo;
        }

        //获取表的属性
        private string[] GetTableAttribute(string tableName)
        {
            // All three slots stay null when the file has no configuration root or lacks an
            // attribute.
            string[] attrs = new string[3];
            var doc = GetDoc(tableName);
            var attr = doc.SelectSingleNode("configuration");
            if (attr != null)
            {
                var element = (XmlElement)attr;
                if (element.HasAttribute("remark"))
                {
                    attrs[0] = element.Attributes["remark"].Value;
                }

                if (element.HasAttribute("deleteProtect"))
                {
                    attrs[1] = element.Attributes["deleteProtect"].Value;
                }

                if (element.HasAttribute("canExpand"))
                {
                    attrs[2] = element.Attributes["canExpand"].Value;
                }
            }
            return attrs;
        }

        public TipsInfo UpdateConfig(string tableName, NameValueCollection form)
        {
            var doc = GetDoc(tableName);
            XmlElement field;
            var config = doc.SelectSingleNode("configuration");

            var nodeName = form["name"];
            // form["name"] is used both as the XPath that finds an existing child and as the name
            // for a new element. A missing child is created and appended, and an existing one is
            // reused.
            var node = config.SelectSingleNode(nodeName);
            if (node == null)
            {
                field = doc.CreateElement(nodeName);
                config.AppendChild(field);
            }
            else
            {
                field = (XmlElement)node;
            }
            var attrs = new string[] { "remark", "valueType", "valueLength", "canAdd", "canEdit", "searchType", "listItem", "orderItem" };
            // All eight attributes are written on each call, so any attribute missing from the
            // form is overwritten along with the rest.
            for(var i = 0; i < attrs.Length; i++)
            {
                field.SetAttribute(attrs[i], form[attrs[i]]);
            }
            SaveDoc(tableName, doc);
            return tipsInfo;
        }
    }
}
