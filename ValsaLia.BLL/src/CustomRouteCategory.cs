/*
 * Keeps a static in-memory list of the *Route.config files found in the subfolders of /Templates,
 * and lets callers create, rename and annotate those files. The static constructor fills the list
 * when the type is first used, and RefreshRouteCategory scans the folders again.
 * CustomRouteCategoryBLL changes the files on disk but never refreshes the list. ListData
 * therefore shows additions, renames and remark changes only after RefreshRouteCategory has run.
 */
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 自定义路由分类
    /// </summary>
    public class CustomRouteCategory
    {
        #region 属性
        public DateTime CreationTime { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public string FullName { get; set; }
        public DateTime LastWriteTime { get; set; }
        /// <summary>
        /// File size in KB, rounded to two decimals through a string round-trip; for example, 2560
        /// bytes gives 2.50.
        /// </summary>
        public double FileLength { get; set; }

        /// <summary>
        /// 所属模板文件夹
        /// </summary>
        public string SiteTemplateDirectory { get; set; }
        #endregion

        #region 缓存属性
        /// <summary>
        /// Replaced as a whole by each scan; readers get whichever complete list was assigned last.
        /// </summary>
        private static IEnumerable<CustomRouteCategory> _CustomRouteCategoryList { get; set; }
        #endregion

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static CustomRouteCategory()
        {
            // Runs once, before the first use of the type. Any exception thrown during the scan
            // surfaces as a TypeInitializationException.
            InitCustomRouteCategory();
        }

        /// <summary>
        /// 初始化自定义路由分类
        /// </summary>
        private static void InitCustomRouteCategory()
        {
            List<CustomRouteCategory> customRouteCategoryList = new List<CustomRouteCategory>();
            string templateDir = IOHelper.MapPath("/Templates");
            DirectoryInfo rootDirInfo = new DirectoryInfo(templateDir);
            // Looks only at the top level of each immediate subfolder, so route files placed
            // directly in /Templates or nested deeper are not listed.
            var markFiles = rootDirInfo.GetDirectories().Select(c => c.GetFiles("*Route.config", SearchOption.TopDirectoryOnly));
            foreach (var fileInfoGroup in markFiles)
            {
                foreach (var fileInfo in fileInfoGroup)
                {
                    string name = fileInfo.Name;
                    string fullName = fileInfo.FullName;
                    string remark = XmlHelper.NodeAttribute("configuration", "remark", fullName, false);
                    // The default remark drops the last 7 characters (".config"); for example,
                    // "NewsRoute.config" gives "NewsRoute".
                    if (string.IsNullOrEmpty(remark))
                    {
                        remark = name.Substring(0, name.Length - 7);
                    }
                    CustomRouteCategory customRouteCategory = new CustomRouteCategory();
                    customRouteCategory.CreationTime = fileInfo.CreationTime;
                    customRouteCategory.FileLength = StringHelper.Format<double>((fileInfo.Length / 1024f).ToString("F2"));
                    customRouteCategory.FullName = fileInfo.FullName;
                    customRouteCategory.LastWriteTime = fileInfo.LastWriteTime;
                    customRouteCategory.Name = fileInfo.Name;
                    customRouteCategory.Remark = remark;
                    // The template root is stripped and separators are normalised before
                    // splitting. With root C:\site\Templates and folder C:\site\Templates\Default,
                    // the remainder "/Default" splits into "" and "Default", which gives
                    // /Templates/Default.
                    string[] pathArray = Regex.Split(Path.GetDirectoryName(fileInfo.FullName).Replace(templateDir, "").Replace("\\", "/"), "/", RegexOptions.IgnoreCase);
                    customRouteCategory.SiteTemplateDirectory = "/Templates/" + pathArray[1];
                    customRouteCategoryList.Add(customRouteCategory);
                }
            }
            // Assigned only after the whole scan succeeds, so an exception partway through leaves
            // the previous list in place.
            _CustomRouteCategoryList = customRouteCategoryList;
        }

        /// <summary>
        /// 取出数据
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<CustomRouteCategory> GetCustomRouteCategoryList()
        {
            return _CustomRouteCategoryList;
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public static void RefreshRouteCategory()
        {
            InitCustomRouteCategory();
        }
    }

    /// <summary>
    /// File operations on route config files. Add and Edit catch exceptions and return them as Msg
    /// with State 0; UpdateRemark lets its exceptions escape to the caller.
    /// </summary>
    public class CustomRouteCategoryBLL
    {
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="customRouteCategory"></param>
        /// <returns></returns>
        public TipsInfo Add(CustomRouteCategory customRouteCategory)
        {
            TipsInfo tipsInfo = new TipsInfo();
            try
            {
                string name = customRouteCategory.Name.Trim();
                // The suffix is always the last 12 characters, compared case-insensitively with
                // "route.config". A name shorter than 12 characters gives a negative start, so
                // Substring throws and the exception text becomes Msg.
                int suffixStart = name.Length - 12;
                int suffixLength = name.Length - suffixStart;
                if (name.Substring(suffixStart, suffixLength).ToLower() != "route.config")
                {
                    tipsInfo.State = 0;
                    tipsInfo.Msg = "文件必须包含Route.config！";
                    return tipsInfo;
                }
                // On input, FullName holds the target virtual directory, and the name is appended
                // with no separator added. For example, "/Templates/Default/" plus
                // "NewsRoute.config" is mapped to a physical path.
                customRouteCategory.FullName = IOHelper.MapPath(customRouteCategory.FullName.Trim() + name);
                if (IOHelper.FileIsExists(customRouteCategory.FullName))
                {
                    tipsInfo.State = 0;
                    tipsInfo.Msg = "文件已存在，请修改后重新提交！";
                    return tipsInfo;
                }
                // Writes a configuration root element with empty content and the remark attribute.
                // A null Remark makes the XAttribute constructor throw, which is caught below.
                XElement ducoment = new XElement(new XElement("configuration", "", new XAttribute("remark", customRouteCategory.Remark)));
                XmlWriterSettings writerSettings = new XmlWriterSettings();
                writerSettings.Encoding = new UTF8Encoding();
                writerSettings.Indent = true;
                XmlWriter writer = XmlWriter.Create(customRouteCategory.FullName, writerSettings);
                // 保存创建的XML文档对象
                ducoment.Save(writer);
                // 关闭流写入器
                writer.Flush();
                // The file exists on disk only after the writer is flushed and closed.
                writer.Close();
            }
            catch (Exception ex)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = ex.Message;
            }
            return tipsInfo;
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="customRouteCategory"></param>
        public TipsInfo Edit(CustomRouteCategory customRouteCategory)
        {
            TipsInfo tipsInfo = new TipsInfo();
            try
            {
                // On input, FullName here is the existing physical path of the file being edited.
                string oldName = System.IO.Path.GetFileName(customRouteCategory.FullName);
                string dir = System.IO.Path.GetDirectoryName(customRouteCategory.FullName);
                // The names are compared case-insensitively, so a change of letter case alone does
                // not rename the file and only updates the remark.
                if (oldName.Trim().ToLower() != customRouteCategory.Name.Trim().ToLower())
                {
                    //新名称不一样则为重命名
                    string fullName = dir + "\\" + customRouteCategory.Name;
                    // The target name is checked for a clash before its suffix is validated.
                    if (IOHelper.FileIsExists(fullName))
                    {
                        tipsInfo.State = 0;
                        tipsInfo.Msg = "文件已存在，请修改后重新提交！";
                        return tipsInfo;
                    }
                    string name = customRouteCategory.Name;
                    int suffixStart = name.Length - 12;
                    int suffixLength = name.Length - suffixStart;
                    if (name.Substring(suffixStart, suffixLength).ToLower() != "route.config")
                    {
                        tipsInfo.State = 0;
                        tipsInfo.Msg = "文件必须包含Route.config！";
                        return tipsInfo;
                    }
                    // The file is moved first, so the remark is then written at the new path.
                    IOHelper.MoveFile(customRouteCategory.FullName, fullName);
                    UpdateRemark(fullName, customRouteCategory.Remark);
                }
                else
                {
                    UpdateRemark(customRouteCategory.FullName, customRouteCategory.Remark);
                }
            }
            catch (Exception ex)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = ex.Message;
            }
            return tipsInfo;
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <param name="remark"></param>
        public void UpdateRemark(string xmlPath, string remark)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlPath);
            // Expects the root element to be named configuration. Otherwise the cast result is
            // null, and the next line throws, which Edit catches.
            XmlElement xe = (XmlElement)doc.SelectSingleNode("configuration"); //根节点

            xe.SetAttribute("remark", remark);
            doc.Save(xmlPath);
        }

        /// <summary>
        /// 查路由文件
        /// </summary>
        /// <param name="path">所属模板文件夹</param>
        /// <returns></returns>
        public List<CustomRouteCategory> ListData(string path)
        {
            // Matches SiteTemplateDirectory exactly and case-sensitively (for example
            // "/Templates/Default"), newest file first. The result reflects the last scan, not the
            // current disk.
            var list = CustomRouteCategory.GetCustomRouteCategoryList().Where(c => c.SiteTemplateDirectory == path).OrderByDescending(c => c.CreationTime);
            return list.ToList();
        }

    }
}
