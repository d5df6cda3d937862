/*
 * Serves the admin app market: an index view, a paged JSON list filtered by free flag, keyword and
 * classification, app installation by id and name, and image output for app entries. Install hands
 * off to AppMarketBLL and restarts the application only after a successful result.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.IO;
using System.Net;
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
            // Page size is fixed at 15, and only the page number comes from the query string.
            page.PageSize = 15;
            page.CurrentPage = StringHelper.Format<int>(Request.QueryString["currentPage"]);

            AppMarketBLL bll = new AppMarketBLL();
            // Filters are passed through as raw query-string values, so any that are absent arrive
            // as null.
            var listData = bll.GetList(page, Request.QueryString["isfree"], Request.QueryString["keyword"], Request.QueryString["classifyId"]);

            return Json(listData, page);
        }


        [HttpPost]
        public JsonResult Install(int id, string name)
        {
            AppMarketBLL bll = new AppMarketBLL();
            TipsInfo tip = bll.Install(id, name);
            // The restart runs only on Success. Any other state returns the tips without
            // restarting.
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
            // A missing or empty path returns null instead of a file result.
            if (string.IsNullOrEmpty(path))
                return null;

            //本地文件
            if (!path.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) && !path.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
                return File(path, "image/png"); //输出png图片


            using (MemoryStream zipStream = new MemoryStream())
            {
                WebClient wc = new WebClient();
                // A remote URL is opened as a stream and returned with the same image/png type as
                // a local file.
                Stream stream = wc.OpenRead(path);
                return File(stream, "image/png");
            }
           
        }
    }
}
