/*
 * Resolves an incoming site request into site, column or detail data for MVC views.
 * OnActionExecuting reads the site id from route data, and the helper methods then fill shared
 * fields and ViewBag entries in sequence. GetSiteData sets _SiteName and HttpcacheSolutionId,
 * which the column and detail methods read later, so it should run first. PathMatchHandle turns
 * PagePath into _ColumnPath, _CurrentPage, _InfoTableUrlSymbol and _InfoIdPath, which
 * GetColumnData and GetinfoDetailData consume. A missing site throws a 404, while a missing column
 * or detail is reported by leaving ColumnId or DetailId at 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.Mvc;
using System.Text.RegularExpressions;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Controllers
{
    public class BaseController : Controller
    {
        #region 解析变量
        /// <summary>
        /// Filled by GetSiteData and PathMatchHandle and read by the later lookup methods, so their
        /// values depend on the order in which those methods are called.
        /// </summary>
        private string _ColumnPath, _InfoTable, _InfoTableUrlSymbol, _SiteName, _InfoIdPath;
        protected string PagePath;
        protected string ColumnViewPath;
        protected string DetailViewPath;
        protected string TempleteDirectory;
        private string _FileExtName;
        #endregion

        protected dynamic SiteData, ColumnData;
        protected int SiteId, HttpcacheSolutionId, ColumnId, InfoTableId, DetailId, DetailState, CurrentPage;

        /// <summary>
        /// 是否栏目详情页
        /// </summary>
        protected int IsDetailPage;
        /// <summary>
        /// Page number taken from the URL: 0 means none was given, and GetColumnData turns 0 into 1
        /// before exposing it to the view.
        /// </summary>
        protected int _CurrentPage;
        /// <summary>
        /// 请求的文件是否匹配
        /// </summary>
        protected int IsMatch;

        protected ValsaLia.Utils.ORM.DataBaseContext _DbContext;

        /// <summary>
        /// One database context per controller instance, passed to every BLL object created in the
        /// methods below.
        /// </summary>
        public BaseController()
        {
            //数据库连接
            this._DbContext = DbHelper.DbContext();
            // PathMatchHandle uses this extension to tell detail URLs apart from column URLs.
            _FileExtName = ".cshtml";
        }

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The unboxing cast throws if the route has no siteId value or holds it as something
            // other than an int.
            SiteId = (int)RouteData.Values["siteId"];
            ViewBag.SiteId = SiteId;
            ViewBag.SiteUrlPrefix = (string)RouteData.Values["urlPrefix"];
        }

        /// <summary>
        /// 获取系统数据
        /// </summary>
        /// <param name="siteId"></param>
        protected void GetSiteData(int siteId)
        {
            BLL.SiteBLL siteBLL = new BLL.SiteBLL(_DbContext);
            SiteData = siteBLL.GetData(siteId);
            // An unknown site id ends the request with a 404 before any column or detail lookup
            // runs.
            if (SiteData == null)
            {
                throw new HttpException(404, "page not found");
            }
            //几个变量继承
            ViewBag.GzipCompression = SiteData.Compression;
            _SiteName = SiteData.Name;
            HttpcacheSolutionId = SiteData.HttpcacheSolutionId;
            ViewBag.SiteName = _SiteName;
            this.TempleteDirectory = SiteData.TemplateDirectory;
            ViewBag.TemplateDirectory = "/Templates/" + TempleteDirectory;

        }
        /// <summary>
        /// 获取PagePath中保存的URL路径，是否与栏目、详情地址匹配
        /// </summary>
        protected void PathMatchHandle()
        {
            // IsMatch is only ever set to 1 in this method, and a failed match is signalled by
            // setting _ColumnPath to null.
            _ColumnPath = PagePath;
            _CurrentPage = 0;
            if (String.IsNullOrEmpty(_ColumnPath))
            {
                IsMatch = 1;
            }
            else
            {
                // The test is > 0, not >= 0, so a path that starts with the extension goes to the
                // column branch.
                if (_ColumnPath.IndexOf(_FileExtName, StringComparison.OrdinalIgnoreCase) > 0)
                {
                    //访问的是详情页面
                    string regexPattern = @"^(?<urlSymbol>[0-9a-zA-Z_-]+)/(?<infoIdPath>[^/]+)\" + _FileExtName + "$";
                    // The url symbol group allows no slash, so "news/12.cshtml" gives urlSymbol
                    // "news" and infoIdPath "12", while "a/b/12.cshtml" fails and clears
                    // _ColumnPath.
                    Match match = Regex.Match(_ColumnPath, regexPattern, RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        _InfoTableUrlSymbol = match.Groups["urlSymbol"].Value;
                        _InfoIdPath = match.Groups["infoIdPath"].Value;
                        //为详情页面
                        this.IsDetailPage = 1;
                        //设置了匹配成功
                        IsMatch = 1;
                    }
                    else
                    {
                        _ColumnPath = null;
                    }
                }
                else
                {
                    //访问的是：
                    //栏目列表
                    //资讯列表
                    //其它自定义页面
                    string regexPattern = @"^(?<path>.+?)/((?<page>[1-9]\d{0,8}){0,1}/){0,1}$";
                    // The pattern requires a trailing slash, so one is added: "about/us/3" becomes
                    // "about/us/3/", which the lazy path group splits into path "about/us" and
                    // page 3.
                    if (!String.IsNullOrEmpty(_ColumnPath) && !_ColumnPath.EndsWith("/"))
                    {
                        _ColumnPath = _ColumnPath + "/";
                    }
                    Match match = Regex.Match(_ColumnPath, regexPattern, RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        _ColumnPath = match.Groups["path"].Value;
                        // A page has 1 to 9 digits and no leading zero, so int.Parse cannot
                        // overflow, and "news/0/" keeps "news/0" as the path with no page.
                        if (match.Groups["page"].Value != "")
                        {
                            _CurrentPage = int.Parse(match.Groups["page"].Value);
                        }
                        //设置了匹配成功
                        IsMatch = 1;
                        //路径为纯数字时作为页码
                        if (StringHelper.IsInt(_ColumnPath))
                        {
                            _CurrentPage = int.Parse(_ColumnPath);
                            _ColumnPath = null;
                        }

                    }
                    else
                    {
                        _ColumnPath = null;
                    }
                }

            }

        }

        /// <summary>
        /// 获取栏目信息
        /// </summary>
        protected void GetColumnData()
        {
            BLL.ColumnBLL columnBLL = new BLL.ColumnBLL(_DbContext);
            if (!String.IsNullOrEmpty(_ColumnPath))
            {
                _ColumnPath = string.Join("/", _ColumnPath.Split('/'));
            }
            ColumnData = columnBLL.GetColumn(SiteId, _ColumnPath);
            if (ColumnData == null)
            {
                // ColumnId 0 tells the caller that no column matched; the view and SEO fields are
                // left unset.
                ColumnId = 0;
                return;
            }
            else
            {
                ColumnId = ColumnData.Id;
                InfoTableId = ColumnData.TableId;
            }
            byte columnType = ColumnData.ColumnType;
            //信息栏目
            //供浏览器和http缓存模块处理无参数和分页地址的页面缓存处理
            ViewBag.ColumnPath = BLL.WebUrlBuildBLL.GetColumnUrl(_DbContext, ColumnId, false);
            ViewBag.ColumnId = ColumnId;

            //栏目设置了自定义的缓存方案时覆盖站点的缓存方案
            int httpcacheSolutionId = ColumnData.HttpcacheSolutionId;
            if (httpcacheSolutionId != 0)
            {
                HttpcacheSolutionId = httpcacheSolutionId;
            }
            ViewBag.HttpcacheSolutionId = HttpcacheSolutionId;
            // Type 1 is an info column and gets its table name; any other non-zero type rejects a
            // page number of 1 or more by resetting ColumnId to 0, and type 0 falls through.
            if (columnType == 1)
            {
                BLL.InfoTableBLL infoTableBLL = new BLL.InfoTableBLL(_DbContext);
                _InfoTable = infoTableBLL.GetTableName(InfoTableId);
                ViewBag.InfoTable = _InfoTable;
            }
            else if (columnType != 0)
            {
                if (_CurrentPage >= 1)
                {
                    ColumnId = 0;
                    return;
                }

            }
            //分页处理
            if (_CurrentPage == 0)
            {
                _CurrentPage = 1;
            }
            ViewBag.CurrentPage = _CurrentPage;

            //获取视图页面
            BLL.ColumnTemplateSetBLL ColumnTemplateSetBLL = new BLL.ColumnTemplateSetBLL(_DbContext);
            // ColumnViewPath keeps its previous value when the column has no template row.
            dynamic templateViewData = ColumnTemplateSetBLL.Get(ColumnId, true);
            if (templateViewData != null)
            {
                this.ColumnViewPath = templateViewData.Template;
            }

            //获取SEO设置，TITLE之类会被覆盖掉
            BLL.ColumnSeoSetBLL ColumnSeoSetBLL = new BLL.ColumnSeoSetBLL(_DbContext);
            dynamic seoSetData = ColumnSeoSetBLL.Get(ColumnId, true);
            string strTitle = "";
            // Without SEO data, a column of type above 0 gets "Name-SiteName" (for example
            // "News-Demo"), and type 0 gets the site name alone.
            if (seoSetData == null)
            {
                //提取网站和栏目名称作网页title
                if (columnType > 0)
                {
                    strTitle = ColumnData.Name + "-" + _SiteName;
                }
                else
                {
                    strTitle = _SiteName;
                }
            }
            else
            {
                ViewBag.Keywords = seoSetData.Keywords;
                ViewBag.Description = seoSetData.Description;
                strTitle = seoSetData.Title;
                // An SEO row with an empty title still sets keywords and description, but the
                // title falls back to the same name rule.
                if (String.IsNullOrEmpty(strTitle))
                {
                    //提取网站和栏目名称作网页title
                    if (columnType > 0)
                    {
                        strTitle = ColumnData.Name + "-" + _SiteName;
                    }
                    else
                    {
                        strTitle = _SiteName;
                    }
                }
            }
            ViewBag.Title = strTitle;
        }

        /// <summary>
        /// 获取资讯详情信息
        /// </summary>
        protected void GetinfoDetailData()
        {
            BLL.InfoTableBLL infoTableBLL = new BLL.InfoTableBLL(_DbContext);
            // _InfoTableUrlSymbol comes from PathMatchHandle, so this method relies on a detail
            // URL having matched first.
            dynamic tableData = infoTableBLL.GetData(SiteId, _InfoTableUrlSymbol);
            if (tableData == null)
            {
                return;
            }
            this._InfoTable = tableData.Name;
            BLL.InfoDataBLL infoDataBLL = new BLL.InfoDataBLL(_InfoTable, _DbContext);
            // A numeric id is used directly; otherwise TryParse leaves DetailId at 0 and the text
            // is looked up as a URL alias for that table.
            if (!int.TryParse(_InfoIdPath, out DetailId))
            {
                //非数字，继续处理url
                BLL.InfoDataUrlBLL infoDataUrlBLL = new BLL.InfoDataUrlBLL(_InfoTable, _DbContext);
                DetailId = infoDataUrlBLL.GetDetailId(_InfoIdPath);
            }
            if (DetailId == 0)
            {
                return;
            }
            dynamic detailData = infoDataBLL.GetData(DetailId, "*");
            if (detailData == null)
            {
                DetailId = 0;
                return;
            }

            DetailState = detailData.State;
            // Items whose state is -3 or lower are treated as not viewable and reported as not
            // found.
            if (DetailState <= -3)
            {
                DetailId = 0;
                return;
            }
            ColumnId = detailData.ColumnId;
            BLL.ColumnBLL columnBLL = new BLL.ColumnBLL(_DbContext);
            //栏目判断,0的时候为站点详情
            if (ColumnId == 0)
            {
                ColumnData = columnBLL.GetHomeData(SiteId);
                ColumnId = ColumnData.Id;
            }
            else
            {
                ColumnData = columnBLL.GetData(ColumnId);
                if (ColumnData == null)
                {
                    ColumnData = columnBLL.GetHomeData(SiteId);
                    ColumnId = ColumnData.Id;
                }
            }
            if (ColumnData == null)
            {
                ColumnId = 0;
                return;
            }

            //是否同站点，不同站点且管理权限的时候跳转
            int columnSiteId = ColumnData.SiteId;
            // When the column belongs to another site, the column id is taken from the columnId
            // query-string value instead, and 0 there stops processing.
            if (columnSiteId != SiteId)
            {
                ColumnId = StringHelper.Format<int>(Request.QueryString["columnId"], "");
                if (ColumnId == 0)
                {
                    return;
                }
            }
            //信息栏目
            byte columnType = ColumnData.ColumnType;
            // Only single-page (0) and info (1) columns can show a detail item.
            if (columnType != 1 && columnType != 0)
            {
                ColumnId = 0;
                return;
            }

            //栏目设置了自定义的缓存方案时覆盖站点的缓存方案
            int httpcacheSolutionId = ColumnData.HttpcacheSolutionId;
            if (httpcacheSolutionId != 0)
            {
                HttpcacheSolutionId = httpcacheSolutionId;
            }

            //供浏览器和http缓存模块处理无参数和分页地址的页面缓存处理
            ViewBag.ColumnPath = BLL.WebUrlBuildBLL.GetColumnUrl(_DbContext, ColumnId, false);
            ViewBag.ColumnId = ColumnId;
            ViewBag.HttpcacheSolutionId = HttpcacheSolutionId;

            ViewBag.InfoTable = _InfoTable;
            ViewBag.InfoId = DetailId;
            ViewBag.InfoData = detailData;

            //获取视图页面
            BLL.InfoTemplateSetBLL infoTemplateSetBLL = new BLL.InfoTemplateSetBLL(_InfoTable, _DbContext);
            // Template precedence: the item's own template first, then the table's detail template
            // for single-page columns or the column's detail template otherwise; DetailViewPath is
            // left unchanged if none is found.
            string templateViewPath = infoTemplateSetBLL.GetTemplate(DetailId);
            if (!String.IsNullOrEmpty(templateViewPath))
            {
                //用资讯自自定义的视图
                DetailViewPath = templateViewPath;
            }
            else
            {
                if (columnType == 0)
                {
                    //单页，取模型详情视图设置
                    DetailViewPath = tableData.TemplateDetail;
                }
                else
                {
                    BLL.ColumnTemplateSetBLL ColumnTemplateSetBLL = new BLL.ColumnTemplateSetBLL(_DbContext);
                    dynamic columnTemplateData = ColumnTemplateSetBLL.Get(ColumnId, true);
                    if (columnTemplateData != null)
                    {
                        DetailViewPath = columnTemplateData.TemplateDetail;
                    }
                }
            }

            //获取默认SEO
            string strTitle = detailData.Title + "-" + _SiteName;
            //获取SEO设置，TITLE之类会被覆盖掉
            BLL.InfoSeoSetBLL infoSeoSetBLL = new BLL.InfoSeoSetBLL(_InfoTable, _DbContext);
            dynamic seoSetData = infoSeoSetBLL.GetData(DetailId);
            if (seoSetData != null)
            {
                if (!String.IsNullOrEmpty(seoSetData.Title))
                {
                    strTitle = seoSetData.Title;
                }
                // Keywords and description are set whenever an SEO row exists, even if its title
                // was empty.
                ViewBag.Keywords = seoSetData.Keywords;
                ViewBag.Description = seoSetData.Description;
            }
            ViewBag.Title = strTitle;
        }

        /// <summary>
        /// 获取视图名称
        /// </summary>
        /// <param name="viewPath">可能包含分类</param>
        /// <returns></returns>
        protected string GetViewName(string viewPath)
        {
            string viewName = null;
            // viewPath must not be null; it is lowercased, every ".cshtml" is removed and the
            // result is split on '/', so "News/List.cshtml" gives ["news","list"].
            List<string> doubts = viewPath.ToLower().Replace(".cshtml", "").Split(new char[] { '/' }).ToList();
            ViewBag.ViewFilePath = string.Join("/", doubts);
            // With a directory part, the last segment is the view name ("list") and the rest
            // becomes ClassifyViewDirectory ("news"); a single segment such as "Index" just
            // returns "index".
            if (doubts.Count > 1)
            {
                //大于1，说明有目录，最后一个为视图名
                viewName = doubts.ElementAt(doubts.Count - 1);
                doubts.RemoveAt(doubts.Count - 1);
                string doubtViewDirectory = string.Join("/", doubts);
                ViewBag.ClassifyViewDirectory = doubtViewDirectory;
            }
            else
            {
                viewName = doubts.ElementAt(0);
            }
            return viewName;
        }
    }
}
