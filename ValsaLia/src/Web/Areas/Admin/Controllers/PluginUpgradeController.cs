/*
 * Serves the admin page and JSON endpoints for upgrading a plugin online. Index shows one plugin's
 * details alongside the plugin list. GetUpgradeList and DownLoad each build a new OnlineUpgradeBLL
 * from the plugin name in the request, to list upgrades or fetch a chosen package.
 * RestartApplication restarts the application once a package is in place.
 */
using System;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class PluginUpgradeController : BaseController
    {
        /// <summary>
        /// Passes "App/" as the classify directory to the base controller.
        /// </summary>
        public PluginUpgradeController()
            : base("App/")
        {
        }

        [HttpGet]
        public ActionResult Index(string pluginName)
        {
            PluginInfo info = GetPluginsBLL.GetPluginInfo(pluginName);
            ViewBag.PluginInfo = info;
            ViewBag.Plugins = GetPluginsBLL.GetList();
            return View();
        }

        [HttpGet]
        public JsonResult GetUpgradeList(string pluginName)
        {
            try
            {
                OnlineUpgradeBLL bll = new OnlineUpgradeBLL(pluginName);
                var tips = bll.GetPluginUpgradeList();
                return Json(tips);
            }
            catch (Exception ex)
            {
                // A failed lookup still answers with JSON: a TipsInfo with State 0 and the
                // exception message, so the page can show the error.
                TipsInfo errorTips = new TipsInfo() { State = 0, Msg = ex.Message, Data = "" };
                return Json(errorTips);
            }
        }

        [HttpPost]
        public JsonResult DownLoad(FormCollection form)
        {
            OnlineUpgradeBLL bll = new OnlineUpgradeBLL(form["pluginName"]);
            TipsInfo tips = new TipsInfo();
            string version = form["version"];
            string package = form["package"];
            // The empty TipsInfo is replaced by the download result. Exceptions are not caught
            // here, unlike in GetUpgradeList.
            tips = bll.DownLoadUpgradePackage(package, version);
            // The log records the version and the message returned by the download, whether or not
            // it succeeded.
            LogHelper.SaveLog(WebLogTypeEnum.在线升级日志, "下载" + version + "升级文件(" + tips.Msg + ")", CurrentUser, "", "");
            return Json(tips);
        }

        //重新启动程序
        [HttpPost]
        public JsonResult RestartApplication(FormCollection form)
        {
            // The restart is requested before the response is built, and the reply is a default
            // TipsInfo.
            ValsaLia.Common.CommerHelper.RestartApplication();
            TipsInfo tips = new TipsInfo();
            return Json(tips);
        }

        [HttpPost]
        public JsonResult Visitor(FormCollection form)
        {
            // Replies with a default TipsInfo without reading the form.
            TipsInfo tips = new TipsInfo();
            return Json(tips);
        }
    }
}
