using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Areas.Controllers;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Member.Controllers
{
    /// <summary>
    /// 会员的处理登录验证
    /// </summary>
    [MemberPermission]
    public class MyLoginController : MyLoginBaseController
    {

    }
}
