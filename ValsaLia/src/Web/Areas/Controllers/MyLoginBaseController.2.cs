/*
 * Serves the signed-in member's own account pages: security, profile, password, email and mobile
 * binding, and login history. The GET actions that return views only render, and the JSON
 * endpoints do the work. Every write endpoint takes the user id from CurrentUser.Uid, not from the
 * submitted form. Profile edits go through EditBLL against pa_member and then refresh the
 * login-user record and the cache. The binding endpoints check a code, remove it, and then update
 * both the login-user and member records. The login log endpoint pages through pa_web_log rows
 * filtered to this user and log type 6.
 */
#region

using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Areas.Member.Controllers;
using ValsaLia.Web.Filter;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Mvc;

#endregion

namespace ValsaLia.Web.Areas.Controllers
{
    /// <summary>
    ///     前台模块登录基类
    /// </summary>
    public class MyLoginBaseController : AreasBaseController
    {
        public MyLoginBaseController()
        {
        }

        /// <summary>
        /// Passes the view directory to AreasBaseController so subclasses can point views at their
        /// own folder.
        /// </summary>
        public MyLoginBaseController(string classifyViewDirectory) : base(classifyViewDirectory)
        {
        }

        #region 安全设置

        /// <summary>
        ///     安全设置
        /// </summary>
        [CurrentUserInfo]
        [HttpGet]
        public ActionResult Security()
        {
            return View();
        }

        #endregion

        #region 个人信息

        /// <summary>
        ///     个人信息
        /// </summary>
        [UserInfo]
        [HttpGet]
        public ActionResult UserInfo()
        {
            return View();
        }

        /// <summary>
        ///     获取用户信息
        /// </summary>
        /// <returns></returns>
        [UserInfo]
        [CurrentUserInfo]
        [HttpGet]
        public ActionResult GetInfo()
        {
            // Copies four ViewBag values set by the action's attributes into an anonymous object.
            // The object casts turn the dynamic ViewBag reads into plain properties, and a value
            // no attribute set serialises as null.
            var model = new
            {
                MemberData = (object)ViewBag.MemberData,
                MemberGroupName = (object)ViewBag.MemberGroupName,
                DepartmentName = (object)ViewBag.DepartmentName,
                RoleName = (object)ViewBag.RoleName
            };
            return Json(model);
        }

        /// <summary>
        ///     修改资料
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult ModifyInfo(FormCollection form)
        {
            var context = new MvcControllerContext();
            var uid = CurrentUser.Uid;
            // Overwrites any id the client posted with the caller's uid, so the edit can only
            // target the caller's own pa_member row.
            form["id"] = uid.ToString();
            context.Data = form;
            context.Table = "pa_member";
            // Custom fields and attachments are included, and Avatar, set below, is named as the
            // attachment field.
            context.IncludeCustomField = true;
            context.IncludeAttachments = true;
            context.CurrentUser = CurrentUser;
            var editBll = new EditBLL();
            // form is the same object assigned to context.Data above, so these null assignments
            // made after that assignment are still what Edit reads at the call below. Account,
            // status, login-tracking and password keys are all blanked this way.
            form["Username"] = null;
            form["MemberGroupId"] = null;
            form["departmentId"] = null;
            form["RegDate"] = null;
            form["LastDate"] = null;
            form["RegIp"] = null;
            form["LastIp"] = null;
            form["Logins"] = null;
            form["State"] = null;
            form["MobileState"] = null;
            form["EmailState"] = null;
            form["Password"] = null;
            editBll.EntitiesAttachmentFields = "Avatar";
            var toolTip = editBll.Edit(context);
            // State 1 counts as success. Only then is the login-user row reloaded for uid and the
            // cached pa_member entry for uid removed, so later reads pick up the edited values.
            if (toolTip.State == 1)
            {
                //刷新登录状态
                var loginUserBll = new LoginingUserBLL(context.DbContext);
                loginUserBll.UpdateData(uid);
                //刷新缓存
                CacheHelper.Remove(context.Table, uid);
            }
            // Runs whatever the edit result was. A MustFillInformation value of exactly "1" in the
            // posted form logs the must-fill-information event for the user.
            if (form["MustFillInformation"] == "1")
            {
                var loginUserLogBll = new LoginingUserEventLogBLL(context.DbContext);
                loginUserLogBll.AddMustFillInformationEvent(uid);
            }
            return Json(toolTip);
        }

        #endregion

        #region 修改密码

        /// <summary>
        ///     修改密码
        /// </summary>
        [HttpGet]
        public ActionResult ModifyPassword()
        {
            return View();
        }

        /// <summary>
        ///     判断密码是否为空（如果为空的话，则没必要输入旧密码）
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult IsEmptyPassword()
        {
            var bol = false;
            // Reads only the password column for the current user. bol stays false when no member
            // is found, and becomes true when the stored password is null or empty, in which case
            // the page can skip asking for the old password.
            var context = DbHelper.DbContext();

            var memberBll = new MemberBLL(context);
            var uid = CurrentUser.Uid;
            var pwd = memberBll.GetData(uid, "password");
            if (pwd != null) bol = string.IsNullOrEmpty(pwd.Password);

            var model = new
            {
                bol
            };
            return Json(model);
        }

        /// <summary>
        ///     用户修改密码
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [ValidateInput(false)]
        [HttpPost]
        public virtual JsonResult ModifyPassword(FormCollection form)
        {
            // Msg starts as the success text and is replaced on each failure branch below.
            var toolTip = new TipsInfo
            {
                Msg = "修改成功！"
            };

            var context = DbHelper.DbContext();
            var bll = new MemberBLL(context);
            var uid = CurrentUser.Uid;

            var oldPwd = form["oldPassword"];
            var newPwd = form["newPassword"];
            // The strength check comes before the old-password check, so a weak new password
            // returns State 0 at once without testing the old one.
            if (!CommonHelper.PasswordIsSecurity(newPwd))
            {
                toolTip.State = 0;
                toolTip.Msg = "对不起，密码强度不满足密码安全的要求！";
                return Json(toolTip);
            }
            // IsExists with uid and the old password is used as the old-password check. On a
            // mismatch nothing is changed. Otherwise the new password is saved for uid.
            if (!bll.IsExists(uid, oldPwd))
            {
                toolTip.State = 0;
                toolTip.Msg = "对不起，旧密码输入错误！";
            }
            else
            {
                bll.ModifyPassword(newPwd, uid);
            }

            return Json(toolTip);
        }

        #endregion

        #region 扩展安全验证

        #region 邮箱绑定

        /// <summary>
        /// 绑定邮箱
        /// </summary>
        /// <returns></returns>
        [CurrentUserInfo]
        [HttpGet]
        public ActionResult EmailBind()
        {
            return View();
        }
        /// <summary>
        /// 绑定邮件（验证邮箱验证码）
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [ValidateInput(false)]
        [HttpPost]
        public virtual JsonResult EmailBind(FormCollection form)
        {
            var email = form["email"];
            var code = form["EmailCode"];
            var uid = CurrentUser.Uid;
            var emailBll = new EmailCodeBLL();
            // Uid is set on the code helper before Validate is called.
            emailBll.Uid = uid;
            var toolTip = emailBll.Validate(email, code);
            // Only on State 1 is the used code removed by email. The login-user email is then
            // updated before the member record is bound, and both use the same db context.
            if (toolTip.State == 1)
            {
                var context = DbHelper.DbContext();
                //验证通过后，移除此验证码
                emailBll.Remove(email);
                //改变登录用户表的状态
                var loginUserBll = new LoginingUserBLL(context);
                loginUserBll.UpdateEmail(email, uid);
                //重新绑定
                var memberBll = new MemberBLL(context);
                memberBll.BindEmail(email, uid);
            }
            return Json(toolTip);
        }

        #endregion

        #region 手机绑定
        /// <summary>
        /// 绑定手机
        /// </summary>
        /// <returns></returns>
        [CurrentUserInfo]
        [HttpGet]
        public ActionResult MobileBind()
        {
            return View();
        }
        /// <summary>
        /// 绑定手机（验证手机短信验证码）
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [ValidateInput(false)]
        [HttpPost]
        public virtual JsonResult MobileBind(FormCollection form)
        {
            var mobile = form["mobile"];
            var code = form["SmsCode"];
            var uid = CurrentUser.Uid;
            var smsBll = new SmsCodeBLL();
            smsBll.Uid = uid;
            // Same flow as the email binding, but keyed by the mobile number and SmsCode field.
            var toolTip = smsBll.Validate(mobile, code);

            if (toolTip.State == 1)
            {
                var context = DbHelper.DbContext();
                //验证通过后，移除此验证码
                smsBll.Remove(mobile);
                //改变登录用户表的状态
                var loginUserBll = new LoginingUserBLL(context);
                loginUserBll.UpdateMobile(mobile, uid);
                //重新绑定
                var memberBll = new MemberBLL(context);
                memberBll.BindMobile(mobile, uid);
            }
            return Json(toolTip);
        }
        #endregion

        #endregion

        #region 用户登录日志

        /// <summary>
        ///     我的登录日志
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult LoginLog()
        {
            return View();
        }

        /// <summary>
        ///     登录日志
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public virtual JsonResult LoginLogList()
        {
            int uid = CurrentUser.Uid;
            MvcControllerContext context = new MvcControllerContext();
            // The query string supplies the paging and list parameters through context.Data.
            NameValueCollection q = Request.QueryString;
            context.Table = "pa_web_log";
            context.Data = q;
            // uid comes from CurrentUser and logType is fixed at 6. Both are bound as parameters
            // for the SqlCondition below, so query-string values cannot widen the filter.
            context.DbContext.SetDbParamter(new { uid = uid, logType = 6 });
            context.SqlCondition = "uid=@uid and logType=@logType";
            // The page info is read from the context before List runs and is returned alongside
            // the rows.
            PageInfo info = context.PageInfo;
            var listBll = new ListBLL();
            // Despite its name, length holds the returned rows, not a count.
            IEnumerable<dynamic> length = listBll.List(context);
            return Json(length, info);
        }

        #endregion
    }
}
