/*
 * Before an action runs, this filter reads the member registration config and copies its settings
 * into the controller's ViewBag so registration views can use them. It also opens one database
 * context and fetches two lists from it: the custom form fields, only when ShowCustomField is 1,
 * and the member groups open for registration.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.Member.Controllers.Reg
{

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ConfigAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var configData = MemberRegConfig.Get();
            filterContext.Controller.ViewBag.Open = configData.Open;
            filterContext.Controller.ViewBag.DefaultState = StringHelper.Format<int>(configData.DefaultState);
            filterContext.Controller.ViewBag.MobileFieldSet = configData.MobileFieldSet;
            filterContext.Controller.ViewBag.EmailFieldSet = configData.EmailFieldSet;
            filterContext.Controller.ViewBag.VerificationCode = configData.VerificationCode;
            filterContext.Controller.ViewBag.MobileOnlyOne = configData.MobileOnlyOne;
            filterContext.Controller.ViewBag.EmailOnlyOne = configData.EmailOnlyOne;
            var defaultMemberGroupId = StringHelper.Format<int>(configData.DefaultMemberGroupId);
            filterContext.Controller.ViewBag.DefaultMemberGroupId = defaultMemberGroupId;//默认会员组
            // One context serves both business objects, so the field and group lookups share it
            // for this request.
            var dao = DbHelper.DbContext();
            var groupBLL = new MemberGroupBLL(dao);
            var fieldBLL = new FieldBLL(dao);
            // Any ShowCustomField value other than 1 yields an empty list rather than null, so
            // views can enumerate FieldData unconditionally.
            var fieldData = configData.ShowCustomField == 1 ? (System.Collections.Generic.IEnumerable<dynamic>)fieldBLL.GetFieldList("pa_member", "add", null, FromEnum._Form_) : new System.Collections.Generic.List<dynamic>();
            filterContext.Controller.ViewBag.FieldData = fieldData;//自定义字段
            // Only groups whose CanReg is 1 are kept, lowest Rank first. Where and OrderBy are
            // deferred, so the filtering and sorting run when the view enumerates the list.
            var groupData = groupBLL.GetList().Where(c => c.CanReg == 1).OrderBy(c => c.Rank);
            filterContext.Controller.ViewBag.CanRegMemberGroupList = groupData;//可注册的会员组
        }
    }

}
