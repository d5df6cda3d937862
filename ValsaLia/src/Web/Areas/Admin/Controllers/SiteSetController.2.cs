/*
 * Manages settings for the site the admin is working on, stored in pa_site. Index always shows the
 * current site, building a form-style id collection and passing it to DetailBLL. The constructor
 * registers SetRelative as EditExecuting. SetRelative checks that the template directory exists,
 * normalizes the domain, and registers directory and domain as fields that must not repeat. It
 * also drops this site's entry from WebUrlBuildBLL's URL prefix dictionary.
 */
using System;
using System.Collections.Specialized;
using ValsaLia.Common;
using ValsaLia.BLL;
using ValsaLia.Utils.ORM;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    ///站点相关设置管理
    /// </summary>
    [CurrentSite]
    public class SiteSetController : DefaultBaseController
    {
        public SiteSetController()
            : base("pa_site", "Website")
        {
            MvcContext.IncludeAttachments = true;
            MvcContext.IncludeCustomField = true;
            EditExecuting = SetRelative;
        }

        [HttpGet]
        public override ActionResult Index()
        {
            // The cast requires ViewBag.CurrentSiteId to hold an int.
            int siteId = (int)ViewBag.CurrentSiteId;

            NameValueCollection dt = new NameValueCollection();

            dt.Add("id", siteId.ToString());

            MvcContext.Data = dt;


            DetailBLL detailBll = new DetailBLL();

            // Detail returns JSON text, which is parsed into an object for the view model.
            object detailInfo = JsonHelper.JsonParse(detailBll.Detail(MvcContext));

            return View(detailInfo);
        }


        /// <summary>
        /// 设置地址,处理预览地址
        /// </summary>
        private void SetRelative()
        {
            NameValueCollection postData = MvcContext.Data;
            // Both domain and TemplateDirectory must be present in the posted data, since Trim is
            // called on them directly.
            var postDomain = postData["domain"].Trim();
            var templateDirectory = postData["TemplateDirectory"].Trim();

            if (!IOHelper.DirectoryIsExists("/Templates/" + templateDirectory))
            {
                // State 0 marks the edit as failed. Returning here skips the domain handling and
                // the uniqueness registrations.
                MvcContext.TipsInfo.State = 0;
                MvcContext.TipsInfo.Msg = "模板目录不存在，请填写正确的模板目录";
                return;
            }

            //不允许重复添加 directory字段 
            CheckRepeatFieldDic.Add("directory", "站点目录");


            postData["domain"] = StringHelper.DomainFormat(postDomain, true);

            // The test uses the trimmed input, not the formatted value.
            if (!string.IsNullOrEmpty(postDomain))
            {
                //因为数据库 domain 设置的索引，不能为null，这里为了避免重复加域名的唯一验证
                //不允许重复添加 domain字段 
                CheckRepeatFieldDic.Add("domain", "站点域名");
            }
            else
            {
                // An empty domain is stored as "" rather than null and gets no uniqueness check,
                // so many sites may share it.
                postData["domain"] = "";
            }

            int siteId = StringHelper.Format<int>(Request.Form["id"], "");

            // The key is the posted id, so editing site 3 removes entry 3.
            WebUrlBuildBLL.RemoveSiteUrlPrefixDicKey(siteId);
        }
    }
}
