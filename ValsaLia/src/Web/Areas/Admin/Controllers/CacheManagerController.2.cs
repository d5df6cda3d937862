/*
 * Admin actions for the front-end cache: Index serves the page, PageListData reads paging values
 * from the query string and returns one page of cached entries as JSON, and Delete removes one
 * cache entry by its posted name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.Areas.Admin.Controllers
{

	/// <summary>
	/// 前台缓存管理
	/// </summary>
	public class CacheManagerController : BaseController
	{
		public CacheManagerController() : base("Tool/")
		{
		}

		/// <summary>
		/// 默认前台缓存管理界面
		/// </summary>
		[AcceptVerbs(HttpVerbs.Get)]
		public ActionResult Index()
		{
			return View();
		}

		/// <summary>
		/// 列表数据(json)
		/// </summary>
		[AcceptVerbs(HttpVerbs.Get)]
		public virtual JsonResult PageListData()
		{
			NameValueCollection qCollection = Request.QueryString;
			PageInfo pageInfo = new PageInfo();
			// Query values replace the PageInfo defaults only when they parse as integers; for
			// example, CurrentPage=3 selects page 3, while CurrentPage=abc keeps the default.
			int currentPage = 1;
			if (StringHelper.IsInt(qCollection["CurrentPage"]))
			{
				currentPage = int.Parse(qCollection["CurrentPage"]);
				pageInfo.CurrentPage = currentPage;
			}
			int pageSize = pageInfo.PageSize;
			if (StringHelper.IsInt(qCollection["pagesize"]))
			{
				pageSize = int.Parse(qCollection["pagesize"]);
				pageInfo.PageSize = pageSize;
			}
			IEnumerable<Hashtable> list = CacheHelper.ListCache();
			// The same pageInfo is used both to split the list and in the JSON result.
			list = list.Split(pageInfo);
			return Json(list, pageInfo);
		}



		[HttpPost]
		public  JsonResult Delete(FormCollection form)
		{
			TipsInfo tipsInfo = new TipsInfo();

			string cacheName = form["name"];
			CacheHelper.Remove(cacheName);
			// The tips object is returned unchanged, whatever Remove did.
			return Json(tipsInfo);
		}
	}
}
