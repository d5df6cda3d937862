using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Areas.Admin.Controllers.Member;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 会员管理（pa_member）：DefaultBaseController 的 pa_member 分支、Member/UpdateLoginingUserAttribute 与 User 视图目录所需的控制器
    /// </summary>
    public class MemberController : DefaultBaseController
    {
        public MemberController()
            : base("pa_member", "User")
        {
            MvcContext.IncludeCustomField = true;
            AddExecuting = SetRegData;
        }

        /// <summary>
        /// 与安装、注册时一样：密码以 MD5 保存（登录时按 MD5 比对），记下注册时间与 IP
        /// </summary>
        void SetRegData()
        {
            MvcContext.Data["password"] = EncryptHelper.MD5(MvcContext.Data["password"]);
            MvcContext.Data["regDate"] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            MvcContext.Data["regIp"] = CommonHelper.ClientIP();
        }

        /// <summary>
        /// 删除会员后更新其登录数据
        /// </summary>
        [HttpPost]
        [UpdateLoginingUser]
        public override JsonResult Delete(FormCollection form)
        {
            return base.Delete(form);
        }
    }
}
