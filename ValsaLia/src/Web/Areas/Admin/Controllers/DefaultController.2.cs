/*
 * Serves the admin shell. Index and Home render views, and Index also records whether the
 * PASiteGroup plugin exists. Three JSON endpoints supply admin notices, CMS notices and remote CMS
 * information. CmsInfo calls GetCmsInfo, which sends the site's domain, access key id and current
 * version to the configured CMS information API and returns the raw response text. CmsInfo then
 * parses that text into a dynamic object before returning it as JSON.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Filter;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 管理员后台
    /// </summary>
    [CurrentSite(AllowAnonymous = true)]
    public class DefaultController : BaseController
    {
        /// <summary>
        /// 管理首页
        /// </summary>
        /// <returns></returns>
		[HttpGet]
        [Default]
        [CanAdminTable(PermissionType = InformationPermissionType.Admin)]
        public ActionResult Index()
        {
            // The plugin check result reaches the Index view through ViewBag.SupportSiteGroup.
            bool isSiteGroup = BLL.GetPluginsBLL.IsExists("PASiteGroup");
            ViewBag.SupportSiteGroup = isSiteGroup;
            return View();
        }

        /// <summary>
        /// 后台管理首页
        /// </summary>
        /// <returns></returns>
        [CurrentUserInfo]
		[HttpGet]
        [Home]
        public ActionResult Home()
        {
            return View();
        }

        /// <summary>
        /// 获取Web提示
        /// </summary>
        /// <returns></returns>
		[HttpGet]
        public JsonResult GetWebNotice()
        {
            int number = StringHelper.Format<int>(Request.QueryString["number"]);
            // A parsed value of 0 falls back to 8 notices, so the request can omit or zero the
            // count.
            if (number == 0)
            {
                number = 8;
            }
            NoticeBLL noticeBLL = new NoticeBLL(DbHelper.DbContext());
            return Json(noticeBLL.GetAdminNotice(number));
        }

        /// <summary>
        /// 获取cms提示
        /// </summary>
        /// <returns></returns>
		[HttpGet]
        public JsonResult GetCmsNotice()
        {
            return Json(NoticeBLL.GetCmsNotice());
        }

        /// <summary>
        /// 获取cms通知信息
        /// </summary>
        /// <returns></returns>
		[HttpGet]
        public JsonResult CmsInfo()
        {
            string information = GetCmsInfo();
            // The response is deserialized to object, so whatever JSON the API returns is passed
            // through without a fixed model.
            dynamic entity = JsonHelper.DeserializeObject<object>(information);
            return Json(entity);
        }

        /// <summary>
        /// 获取cms信息
        /// </summary>
        /// <returns></returns>
        private string GetCmsInfo()
        {
            HttpRequestHelper httpHelper = new HttpRequestHelper();
            // The remote call may wait up to 60 seconds before timing out.
            httpHelper.TimeoutSecond = 60;
            string result;
            // The version and API address are read outside the try block, so failures there
            // propagate unwrapped. Only configuration reading and the request itself get the
            // connection-error wrapper.
            string currentVersion = CommonHelper.GetCurrentVersion(true);
            string cmsInformationApi = ConfigModelBase<CmsConfig>.Get().CmsInformationApi;
            try
            {
                SystemConfig config = ConfigModelBase<SystemConfig>.Get();
                string domain = StringHelper.DomainFormat(config.Domain);
                string accessKeyId = config.AccessKeyId;
                System.Collections.Generic.Dictionary<string, string> parameters = new System.Collections.Generic.Dictionary<string, string>();
                parameters.Add("accessKeyId", accessKeyId);
                parameters.Add("domain", domain);
                parameters.Add("version", currentVersion);
                // The access key id, formatted domain and current version are sent as parameters
                // of a GET to the CMS information API.
                result = httpHelper.Get(cmsInformationApi, parameters);
            }
            catch (System.Exception ex)
            {
                // This rethrows with a Chinese prefix meaning "connection error" followed by the
                // original message. The original exception is not attached as the inner exception.
                throw new System.Exception("连接出错," + ex.Message);
            }
            return result;
        }
    }
}
