/*
 * Online upgrade pages. Index shows the current version from OnlineUpgradeBLL, and GetUpgradeList
 * fetches the available upgrades, turning any exception into a State 0 reply. DownLoad passes the
 * chosen package URL and version to the BLL and logs the outcome message. RestartApplication logs
 * the requesting user and then triggers an application restart, and Visitor can be reached without
 * login and returns a default TipsInfo.
 */
using ValsaLia.BLL;
using System;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 在线升级
    /// </summary>
    public class OnlineUpgradeController : BaseController
    {
        /// <summary>
        /// 升级控制器初始化
        /// </summary>
        public OnlineUpgradeController()
            : base("Tool/")
        {

        }

        /// <summary>
        /// 主页面
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Index()
        {
            OnlineUpgradeBLL onlineUpgradeBLL = new OnlineUpgradeBLL();
            // The BLL property name is used as it stands.
            ViewBag.CurrentVersion = onlineUpgradeBLL.CurrentVserion;
            return View();
        }

        /// <summary>
        /// 获取升级列表信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult GetUpgradeList()
        {
            try
            {
                OnlineUpgradeBLL onlineUpgradeBLL = new OnlineUpgradeBLL();
                TipsInfo tipsInfo = onlineUpgradeBLL.GetCmsUpgradeList();
                return Json(tipsInfo);
            }
            catch (Exception ex)
            {
                // Data is set to an empty string, so the client gets a string rather than null in
                // this case.
                TipsInfo tipsInfo = new TipsInfo
                {
                    State = 0,
                    Msg = ex.Message,
                    Data = ""
                };
                return Json(tipsInfo);
            }
        }

        /// <summary>
        /// 下载升级包
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult DownLoad(FormCollection form)
        {
            OnlineUpgradeBLL onlineUpgradeBLL = new OnlineUpgradeBLL();
            // This object is replaced by the BLL result, which is what gets logged and returned.
            TipsInfo tipsInfo = new TipsInfo();
            //获取要下载的升级包信息
            string version = form["version"];
            string downLoadUrl = form["package"];
            //更新数据
            tipsInfo = onlineUpgradeBLL.DownLoadUpgradePackage(downLoadUrl, version);
            // The log text puts the requested version and the BLL message together under the
            // online upgrade log type.
            LogHelper.SaveLog(WebLogTypeEnum.在线升级日志, "下载V" + version + "升级包(" + tipsInfo.Msg + ")", this.CurrentUser);
            return Json(tipsInfo);
        }

        /// <summary>
        /// 重启应用程序
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult RestartApplication(FormCollection form)
        {
            // The user comes from ViewBag, which must already be filled before this action runs. A
            // null value would throw at UserName.
            CurrentUser currentUser = ViewBag.CurrentUser;
            LogHelper.SaveLog(WebLogTypeEnum.系统操作日志, "在线升级触发了进程重启(用户：" + currentUser.UserName + ")", currentUser);
            //触发程序重启
            CommonHelper.RestartApplication();
            TipsInfo tipsInfo = new TipsInfo();
            return Json(tipsInfo);
        }


        [HttpPost]
        [AllowAnonymous]
        public JsonResult Visitor()
        {
            // Does nothing but return a default TipsInfo.
            TipsInfo tipsInfo = new TipsInfo();
            return Json(tipsInfo);
        }
    }
}
