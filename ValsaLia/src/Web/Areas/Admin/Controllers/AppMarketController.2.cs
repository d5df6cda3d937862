/*
 * Serves the admin side of an app market: a page, a paged JSON list filtered by query-string
 * values, app installation and an image proxy. Install restarts the application only when the
 * business layer reports success. GetAppImage serves a local file when the path is not http(s) and
 * has an image extension. Otherwise it streams a remote image only when the host matches the
 * configured plugin market API authority or resolves solely to public addresses through
 * IsPublicHost.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 功能SaaS市场
    /// </summary>
    public class AppMarketController : BaseController
    {
        public AppMarketController()
            : base("App/")
        {
        }

        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 获取列表数据
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult PageListData()
        {

            PageInfo page = new PageInfo();
            // Page size is fixed at 15; the same PageInfo instance goes to GetList and then to
            // Json together with the list.
            page.PageSize = 15;
            page.CurrentPage = StringHelper.Format<int>(Request.QueryString["currentPage"]);

            AppMarketBLL bll = new AppMarketBLL();
            var listData = bll.GetList(page, Request.QueryString["isfree"], Request.QueryString["keyword"], Request.QueryString["classifyId"]);

            return Json(listData, page);
        }


        [HttpPost]
        public JsonResult Install(int id, string name)
        {
            AppMarketBLL bll = new AppMarketBLL();
            TipsInfo tip = bll.Install(id, name);
            // The restart runs only on success, so a failed install leaves the running application
            // untouched.
            if (tip.State == TipsState.Success)
            {
                CommonHelper.RestartApplication();
            }
            return Json(tip);
        }

        [HttpGet]
        public FileResult GetAppImage()
        {
            string path = Request.QueryString["path"];
            if (string.IsNullOrEmpty(path))
                return null;

            //本地文件
            if (!path.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) && !path.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
            {
                // GetExtension can return null, which becomes empty and is rejected; lowercasing
                // lets "A.PNG" match ".png".
                string ext = (Path.GetExtension(path) ?? string.Empty).ToLowerInvariant();
                if (ext != ".png" && ext != ".jpg" && ext != ".jpeg" && ext != ".gif" && ext != ".bmp" && ext != ".ico")
                    return null;
                // Every allowed extension is sent with the image/png content type.
                return File(path, "image/png"); //输出png图片
            }


            Uri uri, market;
            bool isMarket = Uri.TryCreate(ConfigModelBase<CmsConfig>.Get().PluginMarketApi, UriKind.Absolute, out market);
            // && binds tighter than ||, so a parsed URL passes if the market URL is configured and
            // its authority (host plus port) matches, or if the host is public; a market host on
            // another port must pass the public check.
            if (!Uri.TryCreate(path, UriKind.Absolute, out uri) || !(isMarket && string.Equals(uri.Authority, market.Authority, StringComparison.OrdinalIgnoreCase) || IsPublicHost(uri.DnsSafeHost)))
                return null;

            using (MemoryStream zipStream = new MemoryStream())
            {
                WebClient wc = new WebClient();
                Stream stream = wc.OpenRead(path);
                return File(stream, "image/png");
            }
           
        }

        /// <summary>
        /// 判断主机是否只解析到公网地址
        /// </summary>
        private static bool IsPublicHost(string host)
        {
            IPAddress[] addresses;
            try
            {
                // A failed lookup counts as not public.
                addresses = Dns.GetHostAddresses(host);
            }
            catch (Exception)
            {
                return false;
            }
            if (addresses.Length == 0)
                return false;
            foreach (var address in addresses)
            {
                var ip = address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
                if (IPAddress.IsLoopback(ip) || ip.IsIPv6LinkLocal || ip.IsIPv6SiteLocal || ip.Equals(IPAddress.Any) || ip.Equals(IPAddress.IPv6Any))
                    return false;
                // For IPv6, masking the first byte with 0xfe and comparing to 0xfc rejects both fc
                // and fd prefixes (fc00::/7).
                byte[] b = ip.GetAddressBytes();
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (b[0] == 10 || b[0] == 127 || b[0] == 0 || (b[0] == 169 && b[1] == 254) || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168) || (b[0] == 100 && b[1] >= 64 && b[1] <= 127))
                        return false;
                }
                else if (ip.AddressFamily == AddressFamily.InterNetworkV6 && (b[0] & 0xfe) == 0xfc)
                    return false;
            }
            // Reached only when every resolved address passed every check.
            return true;
        }
    }
}
