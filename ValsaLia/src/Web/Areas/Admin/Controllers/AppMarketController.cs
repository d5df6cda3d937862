/*
 * Admin endpoints for the app market: an index view, a paged JSON list of apps filtered by
 * query-string values, an install action that restarts the application when the business layer
 * reports state 1, and a remote image proxy. The proxy streams an absolute http or https URL only
 * when its authority matches the configured plugin market API or every address its host resolves
 * to passes IsPublicHost.
 */
namespace ValsaLia.Web.Areas.Admin.Controllers
{
    #region 引用系统命名空间
    using System;
    using System.IO;
    using System.Web;
    using System.Web.Mvc;
    #endregion

    #region 引用自定义命名空间
    using ValsaLia.BLL;
    using ValsaLia.Utils;
    using ValsaLia.Common;
    using System.Net;
    using System.Net.Sockets;
    #endregion

    /// <summary>
    /// 类名：AppMarketController
    /// 功能：应用市场
    /// 创建日期：2015-09-06 23:12:39
    /// </summary>
    public class AppMarketController : BaseController
    {
        #region 初始化
        

        public AppMarketController()
            : base("App/")//路径
        {

        }
        #endregion

        #region 首页
        /// <summary>
        /// 软件管理
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }
        #endregion

        #region 获得列表
        /// <summary>
        /// 获得数据列表
        /// </summary>
        /// <returns>返回应用列表的json格式数据</returns>
        [HttpGet]
        public JsonResult PageListData()
        {
            PageInfo pageInfo = new PageInfo();
            pageInfo.PageSize = 15;
            // Page size is fixed at 15, and only the page number comes from the request, as
            // "currentPage".
            pageInfo.CurrentPage = StringHelper.Format<int>(Request.QueryString["currentPage"]);
            // The filters are passed through as raw query-string strings. The same pageInfo goes
            // to both GetList and Json, so whatever GetList records in it reaches the response.
            var list = new AppMarketBLL().GetList(pageInfo, Request.QueryString["isfree"], Request.QueryString["keyword"], Request.QueryString["classifyId"]);
            return Json(list, pageInfo);
        }
        #endregion

        #region 安装
        /// <summary>
        /// 安装插件
        /// </summary>
        /// <param name="id">插件id</param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Install(int id,string name)
        {
            var response = new AppMarketBLL().Install(id,name);
            // The restart happens only when State is 1. Any other state returns the response with
            // no restart.
            if (response.State == 1)
            {
                CommonHelper.RestartApplication();
            }
            return Json(response);
        }
        #endregion

        #region 市场远程图片
        /// <summary>
        /// 市场远程图片
        /// </summary>
        /// <returns>返回url远程图片</returns>
        [HttpGet]
        public FileResult GetAppImage()
        {
            var url = Request.QueryString["path"];

            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            FileResult file = null;
            // Anything other than an absolute http or https URL gets a null result.
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                Uri uri, market;
                // If PluginMarketApi is not a valid absolute URI, isMarket is false and only the
                // public-host test can admit the URL.
                bool isMarket = Uri.TryCreate(ConfigModelBase<CmsConfig>.Get().PluginMarketApi, UriKind.Absolute, out market);
                // Because && binds tighter than ||, a URL passes when it parses and either its
                // authority (host plus port) equals the market's, compared case-insensitively, or
                // its host resolves only to public addresses. The DNS lookup is skipped when the
                // market authority matches.
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !(isMarket && string.Equals(uri.Authority, market.Authority, StringComparison.OrdinalIgnoreCase) || IsPublicHost(uri.DnsSafeHost)))
                {
                    return null;
                }
                using (var imageStream = new MemoryStream())
                {
                    WebClient wc = new WebClient();
                    var downloadImageStream = wc.OpenRead(url);//下载图片
                    // The remote stream is labelled image/png whatever content type the remote
                    // server sends.
                    file = File(downloadImageStream, "image/png");
                }
            }
            else
            {
                return null;
            }
            return file;
        }

        /// <summary>
        /// 判断主机是否只解析到公网地址
        /// </summary>
        private static bool IsPublicHost(string host)
        {
            IPAddress[] addresses;
            try
            {
                // A resolution failure counts as not public, and so does an empty address list.
                addresses = Dns.GetHostAddresses(host);
            }
            catch (Exception)
            {
                return false;
            }
            if (addresses.Length == 0)
            {
                return false;
            }
            foreach (var address in addresses)
            {
                var ip = address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
                if (IPAddress.IsLoopback(ip) || ip.IsIPv6LinkLocal || ip.IsIPv6SiteLocal || ip.Equals(IPAddress.Any) || ip.Equals(IPAddress.IPv6Any))
                {
                    return false;
                }
                byte[] b = ip.GetAddressBytes();
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (b[0] == 10 || b[0] == 127 || b[0] == 0 || (b[0] == 169 && b[1] == 254) || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168) || (b[0] == 100 && b[1] >= 64 && b[1] <= 127))
                    {
                        return false;
                    }
                }
                else if (ip.AddressFamily == AddressFamily.InterNetworkV6 && (b[0] & 0xfe) == 0xfc)
                {
                    return false;
                }
            }
            // Returns true only when every resolved address passed all checks. A single private
            // address rejects the whole host.
            return true;
        }
        #endregion
    }
}
