/*
 * Resolves a site request path into site, column or detail-page data for Razor templates and
 * publishes the results through ViewBag. The constructor opens one database context, which every
 * data method passes to its BLL objects. OnActionExecuting supplies SiteId from the route. A
 * caller is expected to set PagePath, call GetSiteData and PathMatchHandle, then call
 * GetColumnData or GetinfoDetailData depending on IsDetailPage, and finally pass the chosen view
 * path to GetViewName. Private fields carry the parsed path, page number, URL symbol and site name
 * between these calls, so titles and cache ids are only right when that order is kept.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Mvc;
using System.Text.RegularExpressions;
using System.Linq;
using ValsaLia.Common;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.Controllers
{
    /// <summary>
    /// Base controller that holds the per-request routing state; each instance gets its own
    /// database context and fields.
    /// </summary>
    public class BaseController : Controller
    {
        /// <summary>
        /// 生成的栏目路径
        /// </summary>
        private string _ColumnPath;
        /// <summary>
        /// 当前内容表名
        /// </summary>
        private string _InfoTable;
        /// <summary>
        /// 自定义表urlSymbol,与_InfoIdPath配套使用,生成内容详细页时使用
        /// </summary>
        private string _InfoTableUrlSymbol;
        /// <summary>
        /// 站点名
        /// </summary>
        private string _SiteName;
        /// <summary>
        /// 内容标识串
        /// </summary>
        private string _InfoIdPath;
        /// <summary>
        /// 模板类型名,cshtml
        /// </summary>
        private string _FileExtName;
        /// <summary>
        /// 当前URL路径
        /// </summary>
        protected string PagePath;
        /// <summary>
        /// 生成的栏目url对应的是模板中的哪个模板
        /// </summary>
        protected string ColumnViewPath;
        /// <summary>
        /// 生成的内容详细页对应的是模板中的哪个模板
        /// </summary>
        protected string DetailViewPath;
        /// <summary>
        /// 当前使用的模板文件夹名,如templates/default
        /// </summary>
        protected string TempleteDirectory;
        /// <summary>
        /// 站点数据
        /// </summary>
        protected dynamic SiteData;
        /// <summary>
        /// 栏目数据
        /// </summary>
        protected dynamic ColumnData;
        /// <summary>
        /// 当前站点Id
        /// </summary>
        protected int SiteId;
        /// <summary>
        /// 模板数据缓存ID
        /// </summary>
        protected int HttpcacheSolutionId;
        /// <summary>
        /// 当前栏目Id
        /// </summary>
        protected int ColumnId;
        /// <summary>
        /// 当前内容表Id
        /// </summary>
        protected int InfoTableId;
        /// <summary>
        /// 当前请求的内容详细页Id
        /// </summary>
        protected int DetailId;
        /// <summary>
        /// 当前内容详细页的状态,如正常,草稿,已删除
        /// </summary>
        protected int DetailState;
        /// <summary>
        /// 当前分页序号
        /// </summary>
        protected int CurrentPage;
        /// <summary>
        /// 当前访问的地址是否为内容详细页访问地址
        /// </summary>
        protected int IsDetailPage;
        /// <summary>
        /// 临时使用的当前页变量
        /// </summary>
        protected int _CurrentPage;
        /// <summary>
        /// 当前URL请求与生成的URL和现有目录的是否取配
        /// </summary>
        protected int IsMatch;
        /// <summary>
        /// 数据库上下文
        /// </summary>
        protected DataBaseContext _DbContext;

 

        public BaseController()
        {
            // The context is shared by every BLL object this controller creates during the
            // request.
            _DbContext = DbHelper.DbContext();
            // Used as the detail-page marker in PathMatchHandle; it is appended to the regex after
            // a backslash so that its dot matches only a literal dot.
            _FileExtName = ".cshtml";
        }

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The route value must be a boxed int, because an unboxing cast of any other type
            // throws InvalidCastException.
            SiteId = (int)RouteData.Values["siteId"];
            ViewBag.SiteId = SiteId;
            ViewBag.SiteUrlPrefix = (string)RouteData.Values["urlPrefix"];
        }

        /// <summary>
        /// 取站点数据
        /// </summary>
        protected void GetSiteData(int siteId)
        {
            SiteBLL siteBll = new SiteBLL(_DbContext);
            SiteData = siteBll.GetData(siteId);
            if (SiteData == null)
            {
                // An unknown site id stops the request with a 404 before any column or detail
                // lookup runs.
                throw new HttpException(404, "page not found");
            }

            ViewBag.GzipCompression = SiteData.Compression;
            this._SiteName = SiteData.Name;
            // This site-level cache id is the default; GetColumnData and GetinfoDetailData replace
            // it when the column has a nonzero value of its own.
            this.HttpcacheSolutionId = SiteData.HttpcacheSolutionId;
            ViewBag.SiteName = _SiteName;
            this.TempleteDirectory = SiteData.TemplateDirectory; //模板存放目录
            ViewBag.TemplateDirectory = "/Templates/" + TempleteDirectory;
        }

        /// <summary>
        /// 匹配当前url,取得栏目路径,分页序号,判断是否为详细页
        /// </summary>
        protected void PathMatchHandle()
        {
            // The method reads PagePath without a leading slash. An empty path is the home page
            // and counts as matched with page 0.
            _ColumnPath = PagePath;
            _CurrentPage = 0;
            if (string.IsNullOrEmpty(_ColumnPath))
            {
                IsMatch = 1;
                return;
            }
            Match m;
            string r;
            // IndexOf must be greater than 0, so a path that is only ".cshtml" skips this branch
            // and is handled as a column path.
            if (_ColumnPath.IndexOf(_FileExtName, StringComparison.OrdinalIgnoreCase) > 0)
            {
                //详细页,格局如 /news/016829d7.cshtml
                r = @"^(?<urlSymbol>[0-9a-zA-Z_-]+)/(?<infoIdPath>[^/]+)\" + _FileExtName + "$"; //适合匹配/news/638435167265070000.cshtml
                // Example: "news/016829d7.cshtml" gives urlSymbol "news" and infoIdPath
                // "016829d7". A leading slash or a nested folder fails the match, because the
                // symbol cannot contain "/".
                m = Regex.Match(_ColumnPath, r, RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    _InfoTableUrlSymbol = m.Groups["urlSymbol"].Value;
                    _InfoIdPath = m.Groups["infoIdPath"].Value;
                    this.IsDetailPage = 1;
                    this.IsMatch = 1;
                    return;
                }
                else
                {
                    // A failed detail match leaves IsMatch as it was and clears the column path,
                    // so no column is looked up.
                    _ColumnPath = null;
                    return;
                }
            }
            //栏目,格局如 /news/
            r = @"^(?<path>.+?)/((?<page>[1-9]\d{0,8}){0,1}/){0,1}$";
            //不为空优先添加尾斜杠
            if (!string.IsNullOrEmpty(_ColumnPath) && !_ColumnPath.EndsWith("/"))
            {
                // The trailing slash lets "news" and "news/" match the same way, since the regex
                // requires the path to end in "/".
                _ColumnPath = _ColumnPath + "/";
            }
            // The lazy path group keeps the shortest prefix. "news/2/" gives path "news" and page
            // 2. In "news/0/" the page group cannot start with 0, so the path becomes "news/0". A
            // page has at most nine digits, so int.Parse below stays within int range.
            m = Regex.Match(_ColumnPath, r, RegexOptions.IgnoreCase);
            if (m.Success)
            {
                _ColumnPath = m.Groups["path"].Value;
                if (m.Groups["page"].Value != "")
                {
                    _CurrentPage = int.Parse(m.Groups["page"].Value);
                }
                this.IsMatch = 1;

                //路径为数字时,视为首页的分页序号
                if (StringHelper.IsInt(_ColumnPath))
                {
                    // Example: "3" becomes "3/", which gives path "3" with no page, so this turns
                    // it into page 3 of the home page with a null column path.
                    _CurrentPage = int.Parse(_ColumnPath);
                    _ColumnPath = null;
                }
            }
            else
            {
                _ColumnPath = null;
            }
        }

        /// <summary>
        /// 取栏目数据,设置当前栏目对应的模板及seo信息
        /// </summary>
        protected void GetColumnData()
        {
            ColumnBLL bll = new ColumnBLL(_DbContext);
            if (!string.IsNullOrEmpty(_ColumnPath))
            {
                _ColumnPath = string.Join("/", _ColumnPath.Split('/')); 
            }
            // A null _ColumnPath is passed as it is, which is how home-page requests reach the
            // column lookup.
            ColumnData = bll.GetColumn(SiteId, _ColumnPath);
            if (ColumnData == null)
            {
                // ColumnId 0 signals that no column was found; the method returns before any
                // ViewBag column values are set.
                this.ColumnId = 0;
                return;
            }
            this.ColumnId = ColumnData.Id;
            this.InfoTableId = ColumnData.TableId;
            byte columnType = ColumnData.ColumnType;

            ViewBag.ColumnPath = WebUrlBuildBLL.GetColumnUrl(_DbContext, this.ColumnId, false);
            ViewBag.ColumnId = this.ColumnId;
            int columnHttpcacheSolutionId = ColumnData.HttpcacheSolutionId;
            if (columnHttpcacheSolutionId != 0)
            {
                // The column's cache id overrides the site's only when it is nonzero.
                this.HttpcacheSolutionId = columnHttpcacheSolutionId;
            }
            ViewBag.HttpcacheSolutionId = this.HttpcacheSolutionId;
            if (columnType == (int)ColumnTypeEnum.Data)
            {
                //列表页
                InfoTableBLL infoTableBLL = new InfoTableBLL(_DbContext);
                this._InfoTable = infoTableBLL.GetTableName(this.InfoTableId);
                ViewBag.InfoTable = _InfoTable;
            }
            else if (columnType == (int)ColumnTypeEnum.Home)
            {
                // For the home column any page number from the URL makes the request unresolved
                // (ColumnId 0).
                if (_CurrentPage > 0)
                {
                    //自定义栏目 无分页模式
                    ColumnId = 0;
                    return;
                }
            }
            else
            {
                // The other non-data column types also reject any page from 1 upward, so only data
                // columns accept a page number.
                if (_CurrentPage >= 1)
                {
                    //自定义栏目 分页模式
                    ColumnId = 0;
                    return;
                }
            }

            // A request without a page number is shown as page 1. For example, "news/" is page 1
            // and "news/2/" is page 2.
            if (_CurrentPage == 0)
            {
                //默认为第1页
                _CurrentPage = 1;
            }
            ViewBag.CurrentPage = _CurrentPage;

            //页面模板
            var templateRow = new ColumnTemplateSetBLL(_DbContext).Get(ColumnId, true);
            if (templateRow != null)
            {
                ColumnViewPath = templateRow.Template;
            }

            //页面seo设置
            var seoRow = new ColumnSeoSetBLL(_DbContext).Get(ColumnId, true);
            // Without a SEO row the title falls back to "Column-Site" for column types above 0,
            // e.g. "News-MySite", and to the plain site name otherwise. The method then returns
            // early, so Keywords and Description are not set.
            string siteTitleName = "";
            if (seoRow == null)
            {
                if (columnType > 0)
                {
                    siteTitleName = ColumnData.Name + "-" + _SiteName;
                }
                else
                {
                    siteTitleName = _SiteName;
                }
                ViewBag.Title = siteTitleName;
                return;
            }
            else
            {
                siteTitleName = seoRow.Title;
                // An SEO row with an empty title uses the same fallback as the missing-row case,
                // but its keywords and description are still applied.
                if (string.IsNullOrEmpty(siteTitleName))
                {
                    if (columnType > 0)
                    {
                        siteTitleName = ColumnData.Name + "-" + _SiteName;
                    }
                    else
                    {
                        siteTitleName = _SiteName;
                    }
                }
                ViewBag.Title = siteTitleName;
            }

            ViewBag.Keywords = seoRow.Keywords;
            ViewBag.Description = seoRow.Description;
        }

        /// <summary>
        /// 取内容详细页数据
        /// </summary>
        protected void GetinfoDetailData()
        {
            // The URL symbol taken from the detail path selects the content table within the
            // current site; an unknown symbol returns with DetailId still at its default.
            var infotableRow = new InfoTableBLL(_DbContext).GetData(SiteId,_InfoTableUrlSymbol);
            if (infotableRow == null)
            {
                return;
            }

            _InfoTable = infotableRow.Name;
            InfoDataBLL bll = new InfoDataBLL(_InfoTable, _DbContext);
            // A numeric segment such as "123" is used directly as the id. "016829d7" or
            // "638435167265070000" (too large for int) fail TryParse and are resolved through the
            // URL table instead.
            if (!int.TryParse(_InfoIdPath, out DetailId))
            {
                //如果内容路径不是整数,则从内容url表中查找
                InfoDataUrlBLL urlBll = new InfoDataUrlBLL(_InfoTable, _DbContext);
                DetailId = urlBll.GetDetailId(_InfoIdPath);
            }
            if (DetailId == 0)
            {
                return;
            }
            var infoRow = bll.GetData(DetailId, "*");
            if (infoRow == null)
            {
                DetailId = 0;
                return;
            }
            DetailState = infoRow.State;
            // States of -3 and below are treated as not found, while other states such as drafts
            // pass through in DetailState.
            if (DetailState <= -3)
            {
                //标记为不可查询状态的数据
                DetailId = 0;
                return;
            }
            ColumnId = infoRow.ColumnId;

            //栏目数据
            ColumnBLL columnBLL = new ColumnBLL(_DbContext);
            if (ColumnId == 0)
            {
                // Content with no column, or whose column row is missing, falls back to the site's
                // home column.
                ColumnData = columnBLL.GetHomeData(SiteId);
            }
            else
            {
                ColumnData = columnBLL.GetData(ColumnId);
                if (ColumnData == null)
                {
                    ColumnData = columnBLL.GetHomeData(SiteId);
                }
            }

            if (ColumnData == null)
            {
                //数据错误,栏目数据不存在时,立即返回.
                ColumnId = 0;
                return; 
            }
            ColumnId = ColumnData.Id;

            // When the resolved column belongs to another site, the column id comes from the
            // "columnId" query value. If that gives 0 the method stops, and ColumnData keeps the
            // other site's row.
            if (ColumnData.SiteId != SiteId)
            {
                //如果栏目表里的站点ID与原始站点Id不符合,则取url参数columnId.
                ColumnId = StringHelper.Format<int>(Request.QueryString["columnId"], "");
                if (ColumnId == 0)
                {
                    return;
                }
            }
            byte columnType = ColumnData.ColumnType;
            // Only data and home columns can show detail pages; any other type yields ColumnId 0.
            if (columnType != (int)ColumnTypeEnum.Data && columnType != (int)ColumnTypeEnum.Home)
            {
                ColumnId = 0;
                return;
            }

            int columnHttpcacheSolutionId = ColumnData.HttpcacheSolutionId;
            if (columnHttpcacheSolutionId != 0)
            {
                this.HttpcacheSolutionId = columnHttpcacheSolutionId;
            }

            ViewBag.ColumnPath = WebUrlBuildBLL.GetColumnUrl(_DbContext, ColumnId, false);
            ViewBag.ColumnId = this.ColumnId;
            ViewBag.HttpcacheSolutionId = HttpcacheSolutionId;
            ViewBag.InfoTable = _InfoTable;
            ViewBag.InfoId = DetailId;
            ViewBag.InfoData = infoRow;

            //内容详细页模板指向
            var detailTemplateRow = new InfoTemplateSetBLL(_InfoTable, _DbContext).GetTemplate(DetailId);
            if (!string.IsNullOrEmpty(detailTemplateRow))
            {
                DetailViewPath = detailTemplateRow;
            }
            else if (columnType == 0)
            {
                //自定义栏目,取数据表中的详细页模板
                DetailViewPath = infotableRow.TemplateDetail;
            }
            else
            {
                //获取栏目表对应的栏目模板
                var templateRow = new ColumnTemplateSetBLL(_DbContext).Get(ColumnId, true);
                if (templateRow != null)
                {
                    DetailViewPath = templateRow.TemplateDetail;
                }
            }

            //页面seo设置
            string siteTitleName = infoRow.Title + "-" + _SiteName;
            dynamic detailSeoRow = new InfoSeoSetBLL(_InfoTable, _DbContext).GetData(DetailId);
            if (detailSeoRow != null)
            {
                //如果内容单独设置了seo
                if (!string.IsNullOrEmpty(detailSeoRow.Title))
                {
                    siteTitleName = detailSeoRow.Title;
                }
                ViewBag.Keywords = detailSeoRow.Keywords;
                ViewBag.Description = detailSeoRow.Description;
            }
            ViewBag.Title = siteTitleName;
        }

        /// <summary>
        /// Example: "Default/News/List.cshtml" gives ViewFilePath "default/news/list",
        /// ClassifyViewDirectory "default/news" and the return value "list". viewPath must not be
        /// null, because ToLower is called on it directly.
        /// </summary>
        protected string GetViewName(string viewPath)
        {
            string viewName = null;
            // The path is lowercased before ".cshtml" is removed, so the extension is stripped in
            // any letter case.
            var parts = viewPath.ToLower().Replace(".cshtml", "").Split('/').ToList();
            ViewBag.ViewFilePath = string.Join("/", parts);
            if (parts.Count > 1)
            {
                //父分类目录
                viewName = parts.ElementAt(parts.Count - 1);
                parts.RemoveAt(parts.Count - 1);
                string classifyViewName = string.Join("/", parts);
                ViewBag.ClassifyViewDirectory = classifyViewName;
            }
            else
            {
                // A single-segment path such as "list.cshtml" returns "list" and leaves
                // ClassifyViewDirectory unset.
                viewName = parts.ElementAt(0);
            }
            return viewName;
        }

    }
}
