/*
 * Admin controller for front-end site settings: Select serves a view, and GetAdminSiteOptions
 * returns as JSON the site options that SiteBLL builds for the current user.
 */
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
	public class SiteController : BaseController
	{
		#region constructor
		public SiteController()
			: base("System/Configure/")
		{
		}


		#endregion
		#region action


		[AcceptVerbs(HttpVerbs.Get)]
		public ActionResult Select()
		{
			return View();
		}


		/// <summary>
		/// 加载前台网站选项器
		/// </summary>
		[AcceptVerbs(HttpVerbs.Get)]
		[NotCheckMenuItemPermissions]
		public JsonResult GetAdminSiteOptions()
		{
			// A new database context is made for each call of this action.
			SiteBLL siteBll = new SiteBLL(DbHelper.DbContext());
			var items = siteBll.GetCanAdminOptions(CurrentUser);
			return Json(items);

		}
		#endregion action
	}
}
