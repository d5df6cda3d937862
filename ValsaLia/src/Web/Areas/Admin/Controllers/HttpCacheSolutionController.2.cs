/*
 * Admin controller for HTTP cache solutions, built on DefaultBaseController with the
 * pa_httpcache_solution table and a menu path. After every POST action the HTTP cache settings are
 * reloaded through HttpCacheSolutionBLL, and GetName returns one solution's name as JSON.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
	/// <summary>
	/// httpCache  solution
	/// </summary>
	public class HttpCacheSolutionController : DefaultBaseController
	{
		#region constructor
		public HttpCacheSolutionController()
			: base("pa_httpcache_solution", "System/Configure")
		{
			// Adds the name column, with its display label, to the base class's repeat-field
			// dictionary.
			CheckRepeatFieldDic.Add("name", "方案名称");
		}


		#endregion


		/// <summary>
		/// 操作完毕<see cref="ActionResult"/>对象后执行该方法
		/// </summary>
		/// <param name="context">The context.</param>
		protected override void OnActionExecuted(ActionExecutedContext context)
		{
			//post提交过来再重新加载httpcache
			if (context.RequestContext.HttpContext.Request.HttpMethod == "POST")
			{
				// Runs after any POST action on this controller, before the base handling.
				HttpCacheSolutionBLL.Init();
			}

			base.OnActionExecuted(context);
		}

		[AcceptVerbs(HttpVerbs.Get)]
		public ActionResult Select()
		{
			return View();
		}


		/// <summary>
		/// 获取一个httpcache方案名称
		/// </summary>
		[AcceptVerbs(HttpVerbs.Get)]
		[NotCheckMenuItemPermissions]
		public virtual JsonResult GetName()
		{
			int id = Request.QueryString["id"].Format<int>("");
			// An id of 0 gives a null result and no lookup.
			if (id == 0)
			{
				return null;
			}
			MvcContext.Data = Request.QueryString;
			string table = MvcContext.Table;
			var dbContext = MvcContext.DbContext;
			// The condition is built from the parsed integer, so id=7 gives "id=7"; field holds
			// the same text and is passed as the condition.
			string where = "id=" + id, field;
			field = where;

			// A missing name becomes an empty string before it is wrapped for JSON.
			var t = dbContext.GetField(table, "Name", field) ?? "";
			var item = new ah<string>(t);
			return Json(item);
		}
	}
}
