/*
 * Checks the anti-forgery token before an annotated controller or action runs, and answers a
 * failed check with a JSON error instead of running the action.
 */
using System;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using ValsaLia.Utils;

namespace ValsaLia.Web.Filter
{
	/// <summary>
	///  一个自定义的防止跨站伪造请求的特性，避免攻击者通过拼凑的表单或是ajax vector伪造身份请求，可以和默认的ValidateAntiForgeryToken联合使用
	/// </summary>   
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class CustomValidateAntiForgeryTokenAttribute : FilterAttribute, IAuthorizationFilter
	{
		/// <summary>
		/// Bound by the constructor to AntiForgery.Validate, which throws when the tokens are
		/// missing or don't match.
		/// </summary>
		internal Action ValidateAction { get; private set; }

		public CustomValidateAntiForgeryTokenAttribute()
		{
            this.ValidateAction = new Action(AntiForgery.Validate);
		}


		public void OnAuthorization(AuthorizationContext filterContext)
		{
			if (filterContext == null)
			{
				throw new ArgumentNullException("filterContext");
			}

			try
			{
				this.ValidateAction.Invoke();
			}
			catch (Exception)
			{
				// Any exception lands here; setting Result skips the action and returns key 0 with
				// a refresh-and-resubmit message.
				filterContext.Result = new JsonResult { ContentType = "application/json", JsonRequestBehavior = JsonRequestBehavior.AllowGet, Data = new { key = 0, msg = "对不起,不安全的操作,请刷新页面重新提交！" } };
			}
		}
	}

}
