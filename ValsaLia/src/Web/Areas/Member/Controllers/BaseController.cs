/*
 * Base for Member-area controllers. It carries the MemberPermission filter and forwards either no
 * argument or a classify view directory to the AreasBaseController constructors.
 */
using ValsaLia.Common;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Areas.Controllers;
namespace ValsaLia.Web.Areas.Member.Controllers
{
    /// <summary>
    /// 基础控制器
    /// </summary>
    [MemberPermission]
    public class BaseController : AreasBaseController
    {
        public BaseController() : base()
        {
        }
        public BaseController(string classifyViewDirectory) : base(classifyViewDirectory)
        {
        }
    }
}
