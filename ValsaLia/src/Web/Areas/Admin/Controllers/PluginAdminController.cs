using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 已安装的插件：启用、禁用、卸载（PluginAdminBLL 与 PluginManager 的调用方）；重启程序后按新状态加载插件
    /// </summary>
    public class PluginAdminController : BaseController
    {
        public PluginAdminController()
            : base("App/")
        {
        }

        [HttpGet]
        public ActionResult Index()
        {
            ViewBag.Plugins = GetPluginsBLL.GetList();
            return View();
        }

        [HttpPost]
        public JsonResult Open(string pluginName)
        {
            return Json(new PluginAdminBLL().Open(pluginName, DbHelper.DbContext(), null, PluginManager.PluginInitialize));
        }

        [HttpPost]
        public JsonResult Close(string pluginName)
        {
            return Json(new PluginAdminBLL().Close(pluginName, DbHelper.DbContext()));
        }

        [HttpPost]
        public JsonResult Uninstall(string pluginName)
        {
            return Json(new PluginAdminBLL().Uninstall(pluginName, DbHelper.DbContext(), PluginManager.PluginUnload));
        }
    }
}
