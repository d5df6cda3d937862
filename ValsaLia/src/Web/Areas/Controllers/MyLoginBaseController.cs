/*
 * Base MVC controller for the signed-in member's own account area: it serves views for security,
 * profile, password, email and mobile binding and the login log, plus the JSON endpoints those
 * views call. Every data action takes the member id from CurrentUser.Uid rather than from the
 * request. Profile edits go through EditBLL on pa_member and, on success, refresh the logged-in
 * user data and the cache entry. Binding actions validate a submitted code first, and only then
 * remove it and write the new address or number. The login log is a paged ListBLL query over
 * pa_web_log filtered to the current user.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Filter;
using ValsaLia.Web.Areas.Member.Controllers;
using System.Web.Mvc;
using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.Controllers
{
    public class MyLoginBaseController : AreasBaseController
    {
        public MyLoginBaseController()
        {

        }
        /// <summary>
        /// Passes the view directory through to the base controller; the parameterless constructor
        /// leaves it to the base default.
        /// </summary>
        public MyLoginBaseController(string classifyViewDirectory):base(classifyViewDirectory)
        {
        }

        #region 我的账户

        /// <summary>
        /// 账户安全
        /// </summary>
        [CurrentUserInfo]
        [HttpGet]
        public ActionResult Security()
        {
            return View();
        }

        /// <summary>
        /// 个人资料
        /// </summary>
        [UserInfo]
        [HttpGet]
        public ActionResult UserInfo()
        {
            return View();
        }

        /// <summary>
        /// 获取用户资料
        /// </summary>
        [UserInfo]
        [CurrentUserInfo]
        [HttpGet]
        public ActionResult GetInfo()
        {
            // This method sets none of these ViewBag values itself, so any entry not filled before
            // the action runs is sent as null in the JSON.
            var data = new
            {
                MemberData = ViewBag.MemberData,
                MemberGroupName = ViewBag.MemberGroupName,
                DepartmentName = ViewBag.DepartmentName,
                RoleName = ViewBag.RoleName
            };

            return Json(data);
        }

        /// <summary>
        /// 个人资料
        /// </summary>
        [HttpPost]
        public JsonResult ModifyInfo(FormCollection form)
        {
            var context = new MvcControllerContext();
            var uid = CurrentUser.Uid;
            // Overwrites any id sent by the client so the edit always targets the current member's
            // row.
            form["id"] = uid.ToString();
            context.Data = form;
            context.Table = "pa_member";
            context.IncludeCustomField = true;
            context.IncludeAttachments = true;
            context.CurrentUser = CurrentUser;

            var editBll = new EditBLL();
            // These fields are set to null in the form before Edit, so values the client sends for
            // them (name, group, department, dates, IPs, states, password) are not passed on as
            // submitted.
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
            // Avatar is the only field named for attachment handling.
            editBll.EntitiesAttachmentFields = "Avatar";
            var resultInfo = editBll.Edit(context);
            // State 1 is success; the logged-in user data is reloaded and the cached pa_member
            // entry for this uid is dropped so the next read sees the new values.
            if (resultInfo.State == 1)
            {
                new LoginingUserBLL(context.DbContext).UpdateData(uid);
                CacheHelper.Remove(context.Table, uid);
            }
            // The must-fill event is logged whether or not the edit succeeded, whenever the form
            // carries MustFillInformation=1.
            if (form["MustFillInformation"] == "1")
            {
                new LoginingUserEventLogBLL(context.DbContext).AddMustFillInformationEvent(uid);
            }
            return Json(resultInfo);
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        [HttpGet]
        public ActionResult ModifyPassword()
        {
            return View();
        }

        /// <summary>
        /// 是否空密码
        /// </summary>
        [HttpGet]
        public JsonResult IsEmptyPassword()
        {
            // Stays false when no member row is found for the uid.
            var state = false;
            var memberBll = new MemberBLL(DbHelper.DbContext());
            var uid = CurrentUser.Uid;
            dynamic member = memberBll.GetData(uid, "password");

            if (member != null)
            {
                // Both a null and an empty password count as empty.
                state = string.IsNullOrEmpty(member.Password);
            }
            var data = new
            {
                state
            };

            return Json(data);
        }


        /// <summary>
        /// 修改密码
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public virtual JsonResult ModifyPassword(FormCollection form)
        {
            var resultInfo = new TipsInfo();
            resultInfo.Msg = "修改成功！";
            var memberBll = new MemberBLL(DbHelper.DbContext());

            var uid = CurrentUser.Uid;
            var oldPassword = form["oldPassword"];
            var password = form["newPassword"];
            // Strength is checked before the old password, so a weak new password returns at once
            // without verifying the old one.
            if (!CommonHelper.PasswordIsSecurity(password))
            {
                resultInfo.State = 0;
                resultInfo.Msg = "对不起，密码强度不满足密码安全的要求！";
                return Json(resultInfo);
            }
            // The old password is checked by looking for a member with this uid and that password;
            // on a mismatch nothing is changed.
            if (!memberBll.IsExists(uid, oldPassword))
            {
                resultInfo.State = 0;
                resultInfo.Msg = "对不起，旧密码输入错误！";
            }
            else
            {
                // Success keeps the "修改成功！" message set at the start; State is not assigned on
                // this path.
                memberBll.ModifyPassword(password, uid);
            }
            return Json(resultInfo);
        }
        #endregion

        #region 账户绑定


        /// <summary>
        /// 绑定邮箱
        /// 提交数据到EmailBind(FormCollection form)中
        /// </summary>
        [CurrentUserInfo]
        [HttpGet]
        public ActionResult EmailBind()
        {
            return View();
        }


        /// <summary>
        /// 验证邮箱验证码
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public virtual JsonResult EmailBind(FormCollection form)
        {
            var email = form["email"];
            var code = form["EmailCode"];
            var uid = CurrentUser.Uid;
            var emailModel = new EmailCodeBLL { Uid = uid };
            // The code is validated against both the email and this member's uid.
            var resultInfo = emailModel.Validate(email, code);
            if (resultInfo.State == 1)
            {
                // One database context is shared by the two updates below.
                var context = DbHelper.DbContext();
                // The code is removed only after it validated, before the email is written to the
                // logged-in user data and the member record.
                emailModel.Remove(email);
                new LoginingUserBLL(context).UpdateEmail(email, uid);
                new MemberBLL(context).BindEmail(email, uid);
            }

            return Json(resultInfo);
        }
        /// <summary>
        /// 绑定手机
        /// 提交数据到MobileBind(FormCollection form)中
        /// </summary>
        [CurrentUserInfo]
        [HttpGet]
        public ActionResult MobileBind()
        {
            return View();
        }

        /// <summary>
        /// 验证手机验证码
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public virtual JsonResult MobileBind(FormCollection form)
        {
            var mobile = form["mobile"];
            var code = form["SmsCode"];
            var uid = CurrentUser.Uid;
            var smsModel = new SmsCodeBLL { Uid = uid };
            // Same flow as EmailBind: validate the SMS code for this uid and mobile, then remove
            // it and update both stores.
            var resultInfo = smsModel.Validate(mobile, code);
            if (resultInfo.State == 1)
            {
                var context = DbHelper.DbContext();
                smsModel.Remove(mobile);
                new LoginingUserBLL(context).UpdateMobile(mobile, uid);
                new MemberBLL(context).BindMobile(mobile, uid);
            }
            return Json(resultInfo);
        }

        #endregion

        #region 系统消息

        /// <summary>
        /// 登录日志
        /// </summary>
        [HttpGet]
        public ActionResult LoginLog()
        {
            return View();
        }

        /// <summary>
        /// 异步登录日志数据
        /// </summary>
        [HttpGet]
        public virtual JsonResult LoginLogList()
        {
            var uid = CurrentUser.Uid;
            var context = new MvcControllerContext();
            // The query string supplies the paging and any other list options that ListBLL reads
            // from context.Data.
            var queryDict = Request.QueryString;
            context.Table = "pa_web_log";
            context.Data = queryDict;
            // These values bind to @uid and @logType in the condition below, keeping the user id
            // out of the SQL text.
            context.DbContext.SetDbParamter(new
            {
                uid,
                logType = 6
            });
            context.SqlCondition = "uid=@uid and logType=@logType";

            // The page info is read from the context and returned alongside the list in the JSON.
            PageInfo pageInfo = context.PageInfo;
            var list = new ListBLL().List(context);
            return Json(list, pageInfo);
        }

        #endregion
    }
}
