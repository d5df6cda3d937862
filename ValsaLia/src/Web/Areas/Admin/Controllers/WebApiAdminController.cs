/*
 * Manages API access keys in the pa_accessKey table, listed by id in ascending order. Opening the
 * add view runs GetAccessKey and then GetWebApiList, while the edit view runs only GetWebApiList.
 * Together they fill ViewBag with a new key pair and the selectable API method names.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class WebApiAdminController : DefaultBaseController
    {
        public WebApiAdminController()
            : base("pa_accessKey", "System/Configure/")
        {
            MvcContext.ListOrder = "id asc";
            this.AddViewExecuting = new Action(this.GetAccessKey);
            // The += chains a second handler, so both run for the add view in the order they were
            // added.
            this.AddViewExecuting += new Action(this.GetWebApiList);
            this.EditViewExecuting = new Action(this.GetWebApiList);
        }

        private void GetAccessKey()
        {
            string str = CommonHelper.NewGuid();
            ViewBag.AccessKeySecret = str;
            // The id is "ak" followed by 16 characters taken from the MD5 of the secret, starting
            // at index 8, so it is derived from the secret shown alongside it.
            ViewBag.AccessKeyId = "ak" + EncryptHelper.MD5(str).Substring(8, 0x10);
        }

        [HttpGet]
        public virtual ViewResult AccessKey()
        {
            return base.View();
        }

        [HttpGet]
        public virtual JsonResult ApiList()
        {
            ApiAdminBLL bll = new ApiAdminBLL();
            // The query string is added to MvcContext.Data before PageList runs, so the paging and
            // filter values reach the BLL through the context.
            MvcContext.Data.Add(base.Request.QueryString);
            PageInfo pageInfo = MvcContext.PageInfo;
            IEnumerable<WebApiDescriptor> enumerable = bll.PageList(MvcContext);
            return Json(enumerable, pageInfo);
        }

        [HttpGet]
        public virtual JsonResult AccessKeyList()
        {
            return base.PageListData();
        }
        private void GetWebApiList()
        {
            var bll = new ApiAdminBLL();
            var list = new List<OptionsDescriptor>();
            foreach (var item in bll.WebApiMethods.Where(c => c.IsPublic))
            {
                // Only public methods that require signature checking are offered as options, each
                // using its name as both value and label.
                if (item.CheckSignature == false) { continue; }
                list.Add(new OptionsDescriptor { value = item.Name, label = item.Name });
            }
            ViewBag.WebApiList = JsonHelper.JsonParse(list);
        }
    }
}
