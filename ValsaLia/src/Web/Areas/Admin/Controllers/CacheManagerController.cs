/*
 * Lets the admin area view and delete cache entries. PageListData reads the page number and page
 * size from the query string, gets every entry from CacheHelper.ListCache and returns one page of
 * them as JSON. Delete removes the entry named in the posted form.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Mvc;
using ValsaLia.Utils.ORM;
namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 缓存管理
    /// </summary>
    public class CacheManagerController : BaseController
    {
        public CacheManagerController()
            : base("Tool/")
        {
        }

        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }

        [HttpGet]
        public virtual JsonResult PageListData()
        {
            System.Collections.Specialized.NameValueCollection para = Request.QueryString;
            PageInfo pagein = new PageInfo();

            int currentpage = 1;
            // A paging value replaces the PageInfo default only when it parses as an integer; for
            // example, CurrentPage=abc keeps the default page.
            if (StringHelper.IsInt(para["CurrentPage"]))
            {
                currentpage = int.Parse(para["CurrentPage"]);
                pagein.CurrentPage = currentpage;
            }

            int pagesize = pagein.PageSize;

            if (StringHelper.IsInt(para["pagesize"]))
            {
                pagesize = int.Parse(para["pagesize"]);
                pagein.PageSize = pagesize;
            }

            IEnumerable<Hashtable> ht = CacheHelper.ListCache();

            // Split cuts the full list down to the page that pagein describes, and pagein is
            // passed to Json as well.
            ht = ht.Split<Hashtable>(pagein);
            return this.Json(ht, pagein);

        }

        /// <summary>
        /// 删除缓存
        /// </summary>
        [HttpPost]
        public JsonResult Delete(FormCollection form)
        {
            TipsInfo tip = new TipsInfo();
            string cachename = form["name"];
            CacheHelper.Remove(cachename);

            // tip is returned as constructed: nothing in it is set from the result of Remove.
            return Json(tip);
        }

        

    }
}
