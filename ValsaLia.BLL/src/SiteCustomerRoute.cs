/*
 * Loads URL route definitions into a static in-memory collection and edits the XML files they come
 * from. The definitions come from every *Route.config file found one level below the site's
 * /Templates folder. SiteCustomerRoute's static constructor builds the collection on first use,
 * and RefreshSiteCustomerRoute rebuilds it. SiteCustomerRouteBLL filters and pages that cached
 * collection, while Add, Edit and Delete rewrite the XML file directly without touching the cache.
 * A route is located by its template directory, its file name and Xuhao, its 1-based position
 * among the valid route elements of that file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ValsaLia.DAL;
using ValsaLia.Utils;
using System.Web;
using System.Xml.Linq;
using ValsaLia.Common;
using System.Text.RegularExpressions;
using System.Xml;
namespace ValsaLia.BLL
{
    public class SiteCustomerRoute
    {
        /// <summary>
        /// Runs once, before the first access to any static member, so the collection is filled
        /// before GetCustomerRouteCollection can return it.
        /// </summary>
        static SiteCustomerRoute()
        {
            InitSiteCustomerRoute();
        }

        /// <summary>
        /// Replaced as a whole by each rebuild; it holds a deferred ordering over the built list,
        /// so each enumeration sorts it again.
        /// </summary>
        private static IEnumerable<SiteCustomerRoute> _SiteCustomerRouteCollection;
        public int HttpcacheSolutionId { set; get; }
        public string UrlConstraint { set; get; }
        public string ViewPath { set; get; }
        public string SiteTemplateDirectory { set; get; }
        public string Title { set; get; }
        public string Keywords { set; get; }
        public string Description { set; get; }
        public string InfoTable { set; get; }
        public int ColumnId { set; get; }
        public string FileName { set; get; }
        /// <summary>
        /// 1-based position of the route among the kept elements of its file;
        /// SiteCustomerRouteBLL.FindRouteElement counts elements the same way to find the route
        /// again.
        /// </summary>
        public int Xuhao { set; get; }
        public string Remark { set; get; }


        /// <summary>
        /// Scans each immediate subdirectory of /Templates for *Route.config files and parses every
        /// child element of each configuration element. It keeps only the elements that have both
        /// viewPath and urlConstraint.
        /// </summary>
        private static void InitSiteCustomerRoute()
        {
            var resultList = new List<SiteCustomerRoute>();
            var phyTemplatesPath = IOHelper.MapPath("/Templates");
            var dir = new DirectoryInfo(phyTemplatesPath);
            List<FileInfo> fileInfos = new List<FileInfo>();
            dir.GetDirectories().Select(c => c.GetFiles("*Route.config",
                SearchOption.TopDirectoryOnly)).ToList().ForEach(s =>
                    {
                        fileInfos.AddRange(s.ToList());
                    }
                );

            // Files are processed in creation-time order, which fixes the relative order of routes
            // from different files in the final collection.
            fileInfos = fileInfos.OrderBy(c => c.CreationTime).ToList();
            foreach (var item in fileInfos)
            {
                // Numbering restarts for every file and advances only for elements that are kept.
                int xuhao = 1;
                var phyFilePath = item.FullName;
                var xdoc = XDocument.Load(phyFilePath);
                resultList.AddRange(xdoc.Descendants("configuration").Elements().Select(c =>
                {
                    var istanceModel = new SiteCustomerRoute();
                    var viewPath = c.Attribute("viewPath")?.Value;
                    var urlConstraint = c.Attribute("urlConstraint")?.Value;
                    if (string.IsNullOrEmpty(viewPath) || string.IsNullOrEmpty(urlConstraint))
                    {
                        return null;
                    }
                    istanceModel.HttpcacheSolutionId = StringHelper.Format<int>(c.Attribute("httpcacheSolutionId")?.Value, "");
                    istanceModel.ViewPath = viewPath;
                    istanceModel.UrlConstraint = urlConstraint;
                    // Turns the file's folder into a path relative to the templates root and
                    // splits it. For a file in <Templates>\Default the remainder \Default becomes
                    // /Default, splitting gives an empty entry and Default, and strFiles[1] yields
                    // /Templates/Default.
                    var strFiles = Regex.Split(Path.GetDirectoryName(phyFilePath).Replace(phyTemplatesPath, "").Replace("\\", "/"), "/", RegexOptions.IgnoreCase); ;
                    if (strFiles.Count() < 2)
                    {
                        return null;
                    }
                    istanceModel.SiteTemplateDirectory = "/Templates/" + strFiles[1];


                    istanceModel.Title = c.Attribute("title")?.Value;
                    istanceModel.Keywords = c.Attribute("keywords")?.Value;
                    istanceModel.Description = c.Attribute("description")?.Value;
                    istanceModel.InfoTable = c.Attribute("infoTable")?.Value;
                    istanceModel.ColumnId = StringHelper.Format<int>(c.Attribute("columnId")?.Value, "");
                    istanceModel.Remark = c.Attribute("remark")?.Value;
                    istanceModel.FileName = item.Name;
                    istanceModel.Xuhao = xuhao;
                    xuhao++;
                    return istanceModel;
                }));
            }



            // Rejected elements were returned as null by the selector and are dropped here.
            resultList.RemoveAll(c => c == null);
            // OrderByDescending is stable, so higher positions come first and ties keep file
            // order. For file A with routes 1 and 2 and a later file B with route 1, the order is
            // A2, A1, B1.
            _SiteCustomerRouteCollection = resultList.OrderByDescending(c => c.Xuhao); ;
        }

        public static IEnumerable<SiteCustomerRoute> GetCustomerRouteCollection()
        {
            return _SiteCustomerRouteCollection;
        }

        /// <summary>
        /// Rebuilds from disk; listings reflect an Add, Edit or Delete only after this runs.
        /// </summary>
        public static void RefreshSiteCustomerRoute()
        {
            InitSiteCustomerRoute();
        }

    }

    /// <summary>
    /// Rewrites route files and pages the cached routes. Add, Edit and Delete report failure
    /// through a TipsInfo with State 0 and a message instead of throwing.
    /// </summary>
    public class SiteCustomerRouteBLL
    {
        private static string GetRouteFilePath(SiteCustomerRoute siteCustomerRoute)
        {
            // The trailing separator makes the prefix test match whole folder names, so a sibling
            // folder such as /TemplatesOld does not count as inside /Templates.
            string basePath = Path.GetFullPath(IOHelper.MapPath("/Templates")).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string phyFilePath = Path.GetFullPath(IOHelper.MapPath(siteCustomerRoute.SiteTemplateDirectory) + "\\" + siteCustomerRoute.FileName);
            // A directory or FileName that resolves outside the templates root, for example
            // through .. segments, is rejected. The calling method catches the ArgumentException
            // and returns its message.
            if (!phyFilePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("文件路径无效！");
            }
            return phyFilePath;
        }

        /// <summary>
        /// Uses the same filter as InitSiteCustomerRoute: non-element nodes and elements missing
        /// viewPath or urlConstraint are skipped and not counted, so position matches the cached
        /// Xuhao. Returns null when fewer than xuhao elements qualify.
        /// </summary>
        private static XmlElement FindRouteElement(XmlDocument xdoc, int xuhao)
        {
            int position = 0;
            foreach (XmlNode config in xdoc.SelectNodes("//configuration"))
            {
                foreach (XmlNode child in config.ChildNodes)
                {
                    var e = child as XmlElement;
                    if (e == null || string.IsNullOrEmpty(e.GetAttribute("viewPath")) || string.IsNullOrEmpty(e.GetAttribute("urlConstraint")))
                    {
                        continue;
                    }
                    position++;
                    if (position == xuhao)
                    {
                        return e;
                    }
                }
            }
            return null;
        }

        public TipsInfo Add(SiteCustomerRoute siteCustomerRoute)
        {
            TipsInfo tipInfo = new TipsInfo();
            if (string.IsNullOrEmpty(siteCustomerRoute.UrlConstraint))
            {
                tipInfo.State = 0;
                tipInfo.Msg = "Url规则不能为空！";
                return tipInfo;
            }

            try
            {
                // The match result is ignored; only building the pattern matters here, since an
                // invalid regular expression throws ArgumentException and is reported below.
                Regex.IsMatch("sdkfjsfj", siteCustomerRoute.UrlConstraint);
            }
            catch (Exception ex)
            {
                tipInfo.State = 0;
                tipInfo.Msg = "正则表达式填写错误！";
                return tipInfo;
            }

            try
            {
                string phyFilePath = GetRouteFilePath(siteCustomerRoute);
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(phyFilePath);
                var xe = xdoc.DocumentElement;
                // The new route is appended as the last child of the root, so after a refresh it
                // receives the highest Xuhao in its file.
                var newNode = (xdoc.CreateNode("element", "route", ""));
                var node = (XmlElement)newNode;
                node.SetAttribute("urlConstraint", siteCustomerRoute.UrlConstraint);
                node.SetAttribute("viewPath", siteCustomerRoute.ViewPath);
                node.SetAttribute("title", siteCustomerRoute.Title);
                node.SetAttribute("keywords", siteCustomerRoute.Keywords);
                node.SetAttribute("description", siteCustomerRoute.Description);
                node.SetAttribute("httpcacheSolutionId", siteCustomerRoute.HttpcacheSolutionId.ToString());
                node.SetAttribute("remark", siteCustomerRoute.Remark);
                xe.AppendChild(newNode);
                // Failures from the path check, loading or saving all land in the catch below,
                // which returns the exception's message.
                xdoc.Save(phyFilePath);
            }
            catch (Exception ex)
            {
                tipInfo.State = 0;
                tipInfo.Msg = ex.Message;
                return tipInfo;
            }


            // On success the freshly constructed TipsInfo is returned unchanged.
            return tipInfo;
        }

        public TipsInfo Edit(SiteCustomerRoute siteCustomerRoute)
        {
            TipsInfo tipInfo = new TipsInfo();
            if (string.IsNullOrEmpty(siteCustomerRoute.UrlConstraint))
            {
                tipInfo.State = 0;
                tipInfo.Msg = "Url规则不能为空！";
                return tipInfo;
            }
            try
            {
                Regex.IsMatch("sdkfjsfj", siteCustomerRoute.UrlConstraint);
            }
            catch (Exception ex)
            {
                tipInfo.State = 0;
                tipInfo.Msg = "正则表达式填写错误！";
                return tipInfo;
            }

            try
            {
                string phyFilePath = GetRouteFilePath(siteCustomerRoute);
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(phyFilePath);
                var xe = xdoc.DocumentElement;
                // Xuhao is the 1-based position among the configuration child elements that have
                // both viewPath and urlConstraint, counted the same way as when the cache is built.
                var node = FindRouteElement(xdoc, siteCustomerRoute.Xuhao);
                // If Xuhao matches no element, node is null and this call throws; the catch below
                // reports the error.
                node.SetAttribute("urlConstraint", siteCustomerRoute.UrlConstraint);
                node.SetAttribute("viewPath", siteCustomerRoute.ViewPath);

                node.SetAttribute("title", siteCustomerRoute.Title);
                node.SetAttribute("keywords", siteCustomerRoute.Keywords);
                node.SetAttribute("description", siteCustomerRoute.Description);
                node.SetAttribute("httpcacheSolutionId", siteCustomerRoute.HttpcacheSolutionId.ToString());
                node.SetAttribute("remark", siteCustomerRoute.Remark);

                // Saving rewrites the whole document, but the cache keeps the old values until
                // RefreshSiteCustomerRoute runs.
                xdoc.Save(phyFilePath);
            }
            catch (Exception ex)
            {
                tipInfo.State = 0;
                tipInfo.Msg = ex.Message;
                return tipInfo;
            }
            return tipInfo;
        }

        public TipsInfo Delete(SiteCustomerRoute siteCustomerRoute)
        {
            TipsInfo tipInfo = new TipsInfo();

            try
            {
                string phyFilePath = GetRouteFilePath(siteCustomerRoute);
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(phyFilePath);
                var xe = xdoc.DocumentElement;
                var node = FindRouteElement(xdoc, siteCustomerRoute.Xuhao);
                // Removal goes through the root element, so it succeeds only when the route's
                // configuration element is the root. Otherwise, or when no element matched, the
                // exception's message is returned. Later routes in the file move down one
                // position, so cached Xuhao values for that file are stale until a refresh.
                xe.RemoveChild(node);
                xdoc.Save(phyFilePath);
            }
            catch (Exception ex)
            {
                tipInfo.State = 0;
                tipInfo.Msg = ex.Message;
                return tipInfo;
            }


            return tipInfo;
        }

        /// <summary>
        /// Filters the cached collection by the criteria set on siteCustomerRoute, fills
        /// RecordCount and PageCount on pageInfo, clamps CurrentPage and returns that page. The
        /// filters stay deferred until Count, Skip and Take enumerate them.
        /// </summary>
        public IEnumerable<SiteCustomerRoute> PageListData(SiteCustomerRoute siteCustomerRoute, PageInfo pageInfo)
        {
            var result = SiteCustomerRoute.GetCustomerRouteCollection();

            if (!string.IsNullOrEmpty(siteCustomerRoute.SiteTemplateDirectory))
            {
                result = result.Where(c => c.SiteTemplateDirectory == siteCustomerRoute.SiteTemplateDirectory);
            }

            // The file filter applies only when FileName contains a dot after its first character;
            // a bare name without an extension is ignored.
            if (!string.IsNullOrEmpty(siteCustomerRoute.FileName) && siteCustomerRoute.FileName.IndexOf(".") > 0)
            {
                result = result.Where(c => c.FileName == siteCustomerRoute.FileName);
            }

            if (!string.IsNullOrEmpty(siteCustomerRoute.Remark))
            {
                // Remark is a substring match; routes without a remark are excluded whenever this
                // filter is set.
                result = result.Where(c => c.Remark != null && c.Remark.IndexOf(siteCustomerRoute.Remark) != -1);

            }


            int recordCount = result.Count();
            int pageSize = pageInfo.PageSize;
            pageInfo.RecordCount = recordCount;
            // Ceiling division: 23 records at a page size of 10 give 2 here, then 3 after the
            // remainder check. PageSize must be nonzero, or the division throws.
            pageInfo.PageCount = recordCount / pageSize;

            if (recordCount % pageSize > 0)
            {
                pageInfo.PageCount++;
            }

            if (pageInfo.CurrentPage < 0)
            {
                pageInfo.CurrentPage = 1;
            }

            // With 3 pages, a requested page 5 becomes 3, the start index is 20, and 3 rows are
            // returned. With no matches PageCount is 0, so CurrentPage becomes 0 and startRowIndex
            // is negative. Skip treats a negative count as zero, giving an empty page.
            if (pageInfo.CurrentPage > pageInfo.PageCount)
            {
                pageInfo.CurrentPage = pageInfo.PageCount;
            }
            int startRowIndex = (pageInfo.CurrentPage - 1) * pageSize;
            //获取相关的记录集合
            result = result.Skip(startRowIndex).Take(pageSize);
            return result;
        }
    }
}
