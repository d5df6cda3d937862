/*
 * Action filter that answers with a JSON TipsInfo of State 0 instead of running the action when
 * the submitted account is locked, and otherwise lets the action run.
 */
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Filter
{
    /// <summary>
    /// 检查会员是否被锁定
    /// </summary>
    public class CheckMemberLockAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Passed unchanged to HasLock together with the account string.
        /// </summary>
        public FromEnum FromEnum { get; set; }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {

            MemberLockBLL mlBLL = new MemberLockBLL(DbHelper.DbContext());
            // The identifier comes from account, then from username if account is empty; when
            // smsLogin formats to true, mobile replaces it whatever the other fields hold.
            var user = filterContext.HttpContext.Request.Form["account"];  //提取“账户”识别三种登录方式
            if (string.IsNullOrEmpty(user)) { user = filterContext.HttpContext.Request.Form["username"]; }   //扩展默认注册登录的会员模型
            var smsLogin = StringHelper.Format<bool>(filterContext.HttpContext.Request.Form["smsLogin"]);
            if (smsLogin)
            {
                user = filterContext.HttpContext.Request.Form["mobile"];
            }
            // With no identifier the filter does nothing and the action runs.
            if (string.IsNullOrEmpty(user)) { return; }
            if (mlBLL.HasLock(user, FromEnum))   //判断账户是否已经被锁
            {
                string msg = "出于安全原因，您的账号已被锁定，请稍后再试！";
                TipsInfo result = new TipsInfo();
                result.State = 0;
                result.Msg = msg;
                // Setting Result stops the action from executing.
                filterContext.Result = new JsonResult() { Data = result };
            }
            return;
        }

    }
}
