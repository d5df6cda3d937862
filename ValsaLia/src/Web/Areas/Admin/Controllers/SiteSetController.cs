/*
 * Lets an admin edit the record of the current site, kept in table pa_site. Index puts the current
 * site id into the request data and renders the detail that DetailBLL returns as JSON. Before an
 * edit is saved, SetRelative checks that the template directory exists and registers duplicate
 * checks for the site directory and the domain. It also normalises the domain and drops the cached
 * URL prefix for the submitted site id.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Specialized;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [Filter.CurrentSite]
    public class SiteSetController : DefaultBaseController
    {
        public SiteSetController()
            : base("pa_site", "Website")
        {
            MvcContext.IncludeAttachments = true;
            MvcContext.IncludeCustomField = true;
            // SetRelative is hooked in as the EditExecuting callback, so it runs before the edit.
            EditExecuting = SetRelative;
        }

        [HttpGet]
        public override ActionResult Index()
        {
            // The cast throws if ViewBag.CurrentSiteId has not been set.
            int id = (int)ViewBag.CurrentSiteId;
            NameValueCollection data = new NameValueCollection();
            data.Add("id", id.ToString());
            // Replaces the request data so that the detail lookup sees only this id.
            MvcContext.Data = data;
            DetailBLL detailBll = new DetailBLL();

            object jsonData = JsonHelper.JsonParse(detailBll.Detail(MvcContext));
            return View(jsonData);
        }

        private void SetRelative()
        {
            NameValueCollection nv = MvcContext.Data;
            string domain = nv["domain"].Trim();
            var templateDirectory = nv["TemplateDirectory"].Trim();
            // The template directory is checked under /Templates. If it is missing, State 0 and a
            // message are set and the method returns before any duplicate checks are added.
            if (!IOHelper.DirectoryIsExists($"/Templates/{templateDirectory}"))
            {
                MvcContext.TipsInfo.State = 0;
                MvcContext.TipsInfo.Msg = "模板目录不存在，请填写正确的模板目录";
                return;
            }
            CheckRepeatFieldDic.Add("directory", "站点目录");
            nv["domain"] = StringHelper.DomainFormat(domain, true);
            // The empty test uses the trimmed raw value, not the formatted one.
            if (!string.IsNullOrEmpty(domain))
            {
                // Only a non-empty domain is checked for duplicates, so several sites may have a
                // blank domain.
                CheckRepeatFieldDic.Add("domain", "站点域名");
            }
            else
            {
                nv["dommain"] = "";
            }

            WebUrlBuildBLL.RemoveSiteUrlPrefixDicKey(StringHelper.Format<int>(Request.Form["id"], ""));
        }
    }
}
