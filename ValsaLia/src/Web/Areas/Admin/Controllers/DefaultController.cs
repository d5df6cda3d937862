/*
 * Backs the admin shell. Index renders the main page and tells the view whether the PASiteGroup
 * plugin exists. Home renders the dashboard, and HomeAttribute fills its ViewBag with version and
 * path values. The JSON endpoints return notices from NoticeBLL and system information fetched
 * from a remote API whose address comes from CmsConfig.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Web.Filter;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [CurrentSite(AllowAnonymous = true)]
    public class DefaultController : BaseController
    {
        [CanAdminTable(PermissionType=InformationPermissionType.Query)]
        [HttpGet]
        [Default]
        public ActionResult Index()
        {            
            ViewBag.SupportSiteGroup = GetPluginsBLL.IsExists("PASiteGroup");
            return View();
        }
        [CurrentUserInfo]
        [Home]
        [HttpGet]
        public ActionResult Home()
        {
            return View();

        }
        /// <summary>      
        /// 网站提醒/公告
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult GetWebNotice()
        {
            int top = StringHelper.Format<int>(Request.QueryString["number"]);
            // When number formats to 0, for example number=0, eight notices are returned.
            // Otherwise the given count is used, so number=5 returns five.
            if (top == 0) { top = 8; }
            NoticeBLL bll = new NoticeBLL(DbHelper.DbContext());

            return Json(bll.GetAdminNotice(top));

        }
        /// <summary>      
        /// 网站提醒/公告
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult GetCmsNotice()
        {
            return Json(NoticeBLL.GetCmsNotice());

        }
        /// <summary>
        /// 系统版本信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult CmsInfo()
        {
            // The remote reply is parsed as dynamic JSON and serialized again, so the client
            // receives the fields the remote API returns.
            var model = JsonHelper.DeserializeObject<dynamic>(GetCmsInfo());
            return Json(model);
        }
        private string GetCmsInfo()
        {
            HttpRequestHelper hr = new HttpRequestHelper();
            hr.TimeoutSecond = 60;
            string response;
            string version = CommonHelper.GetCurrentVersion(true);
            string url = ConfigModelBase<CmsConfig>.Get().CmsInformationApi;
            try
            {
                var webinfo = ConfigModelBase<SystemConfig>.Get();
                string domain = StringHelper.DomainFormat(webinfo.Domain);
                string accessKeyId = webinfo.AccessKeyId;
                // The site's access key id, its formatted domain and the current version are sent
                // as parameters on the GET to the information API.
                Dictionary<string, string> p = new Dictionary<string, string>();
                p.Add("accessKeyId", accessKeyId);
                p.Add("domain", domain);
                p.Add("version", version);
                response = hr.Get(url, p);
            }
            catch (Exception ex)
            {
                // A failure while reading SystemConfig or making the HTTP GET is rethrown with a
                // connection-error prefix plus the original message. The version and URL are read
                // before the try, so their failures are not wrapped.
                throw new Exception("连接出错," + ex.Message);
            }

            return response;
        }
    }
}
