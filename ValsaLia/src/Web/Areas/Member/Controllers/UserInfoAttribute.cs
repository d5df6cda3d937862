/*
 * Action filter that loads the current member's data for the edit page. It gets the editable
 * pa_member fields and puts them in ViewBag.FieldData. It then reads the member row, with fixed
 * columns plus those fields, into ViewBag.MemberData.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Member.Controllers
{
    /// <summary>
    /// 加载用户信息
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class UserInfoAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // ViewBag.CurrentUser must be set before this filter runs, since the user and its Uid
            // drive both queries.
            CurrentUser currentUser = filterContext.Controller.ViewBag.CurrentUser;
            DataBaseContext dbContext = DbHelper.DbContext();
            MemberBLL userBLL = new MemberBLL(dbContext);
            FieldBLL fieldBLL = new FieldBLL(dbContext);
            //查询编辑页面表的的字段
            var fields = fieldBLL.GetFieldList("pa_member", "edit", currentUser, FromEnum.Member);
            filterContext.Controller.ViewBag.FieldData = fields;

            string columns = "Id,Username,MemberGroupId,DepartmentId,RegDate,LastDate,RegIp,LastIp,Logins,State,Avatar,MobileState,EmailState,NickName,Guid";
            foreach (dynamic item in fields)
            {
                // Each field name is appended, so a field named Age makes the column list end in
                // ",Guid,Age".
                columns += ("," + item.Name);
            }
            var memberData = userBLL.GetData(currentUser.Uid, columns);
            filterContext.Controller.ViewBag.MemberData = memberData;
        }
    }
}
