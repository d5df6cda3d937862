/*
 * Before an action runs, this loads the signed-in member's record and fills the controller's
 * ViewBag with display data: nickname, avatar, the raw record, email and mobile verification
 * states, the member group name, the department name and a role label. It reads the CurrentUser
 * already placed in ViewBag and uses one database context for every lookup.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Filter
{
    /// <summary>
    /// 当前会员信息属性，需要获取当前会员登录信息时，添加此标签
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class CurrentUserInfoAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // ViewBag.CurrentUser must already hold a CurrentUser before this filter runs; if it
            // is null, reading Uid below throws.
            CurrentUser currentMember = filterContext.Controller.ViewBag.CurrentUser;

            Utils.ORM.DataBaseContext dbcontext = DbHelper.DbContext();

            string nickname = "";
            string avatar = "";

            int uid = currentMember.Uid;
            BLL.MemberBLL memberBLL = new BLL.MemberBLL(dbcontext);
            dynamic memberdata = memberBLL.GetData(uid, "*");

            // With no member record the filter stops here, so none of the ViewBag values below are
            // set.
            if (memberdata == null)
            {
                return;
            }

            nickname = memberdata.NickName;
            avatar = memberdata.Avatar;

            // An empty or null nickname falls back to the login user name.
            if (string.IsNullOrEmpty(nickname))
            {
                nickname = currentMember.UserName;
            }

            filterContext.Controller.ViewBag.NickName = nickname;
            filterContext.Controller.ViewBag.Avatar = avatar;

            filterContext.Controller.ViewBag.CurrentUserData = memberdata;


            // -1 means no well-formed address on record, 0 an address that is not verified, and 1
            // a verified one; for example, a well-formed email with EmailState 2 gives 0.
            int emailState = -1;
            int mobileState = -1;
            if (memberdata != null)
            {
                //判读邮箱是否认证
                if (StringHelper.IsEmail(memberdata.Email))
                {
                    if (memberdata.EmailState == 1)
                    {
                        emailState = 1;
                    }
                    else
                    {
                        emailState = 0;
                    }
                }

                //判读手机是否认证
                if (StringHelper.IsMobile(memberdata.Mobile))
                {
                    if (memberdata.MobileState == 1)
                    {
                        mobileState = 1;
                    }
                    else
                    {
                        mobileState = 0;
                    }
                }

            }

            filterContext.Controller.ViewBag.MobileBindState = mobileState;
            filterContext.Controller.ViewBag.EmailBindState = emailState;


            MemberGroupBLL memberGroupBLL = new MemberGroupBLL(dbcontext);
            filterContext.Controller.ViewBag.MemberGroupName = memberGroupBLL.GetName(currentMember.MemberGroupId);


            DepartmentBLL departmentBLL = new DepartmentBLL(dbcontext);
            string depname = departmentBLL.GetName(currentMember.DepartmentId);

            filterContext.Controller.ViewBag.DepartmentName = depname;




            RoleBLL roleBLL = new RoleBLL(dbcontext);

            // Super admins get a fixed label, and other administrators get their role names joined
            // with "/", so roles A and B become "A/B"; for anyone else RoleName stays unset.
            if (currentMember.IsSuperAdmin)
            {
                filterContext.Controller.ViewBag.RoleName = "超级管理员";
            }
            else if (currentMember.IsAdministrator)
            {
                filterContext.Controller.ViewBag.RoleName = string.Join("/", roleBLL.GetRoleNameList(currentMember.RoleIds));
            }


        }



    }
}
