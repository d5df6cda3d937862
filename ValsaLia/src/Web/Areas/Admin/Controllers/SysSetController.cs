/*
 * Runs the admin system settings pages. The GET Index loads each configuration section plus a few
 * web.config app settings, turns them into JSON-parsed objects for the view, and blanks the upload
 * extension blacklist. The POST Index hands every section to SystemBLL.UpdateConfig, which reports
 * through a ref flag whether it will restart the application itself. Other actions send test email
 * and SMS messages, check remote attachment storage with a temporary file round trip, save the
 * remote attachment config, and restart the application after writing an admin log entry.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Common;
using ValsaLia.BLL;

using EmailHelper = ValsaLia.Common.EmailHelper;
using SmsHelper = ValsaLia.Common.SmsHelper;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 系统设置
    /// </summary>
    public class SysSetController : BaseController
    {
        public SysSetController() : base("System/Configure/")
        {

        }

        [HttpGet]
        public virtual ActionResult Index()
        {
            // Each section is parsed with JsonHelper.JsonParse before it goes into ViewBag, so the
            // view gets plain objects rather than the config types.
            ViewBag.SystemConfig = JsonHelper.JsonParse(SystemConfig.Get());
            var web = new
            {
                Domain = ConfigurationManager.AppSettings["Domain"],
                DomainConstraint = ConfigurationManager.AppSettings["DomainConstraint"],
                InstallEnabled = ConfigurationManager.AppSettings["InstallEnabled"],
            };
            ViewBag.WebConfig = JsonHelper.JsonParse(web);
            ViewBag.WaterMarkConfig = JsonHelper.JsonParse(WaterMarkConfig.Get());
            ViewBag.EmailConfig = JsonHelper.JsonParse(EmailConfig.Get());
            ViewBag.SmsConfig = JsonHelper.JsonParse(SmsConfig.Get());
            ViewBag.EditorConfig = JsonHelper.JsonParse(EditorConfig.Get());
            var fileConfig = FileSecurityConfig.Get();
            // The blacklist is cleared only on the copy sent to the view, so the page always shows
            // it as empty.
            fileConfig.BlackUploadExt = "";
            ViewBag.FileConfig = JsonHelper.JsonParse(fileConfig);
            return View();
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult Index(SystemConfig systemConfig, Dictionary<string, string> webConfig,
            WaterMarkConfig waterMarkConfig, EmailConfig emailConfig, SmsConfig smsConfig, EditorConfig editorConfig,
            FileSecurityConfig fileConfig, int needRestart)
        {
            SystemBLL bll = new SystemBLL();
            TipsInfo tipsInfo = new TipsInfo();
            CommonHelper.PasswordIsSecurity("123456", systemConfig.PasswordRegex);
            // UpdateConfig sets this flag when it triggers a restart on its own. The explicit
            // restart below runs only when the client sent needRestart 1 and the flag is still
            // false, so the application is not restarted twice.
            bool isNeedRestart = false;
            tipsInfo = bll.UpdateConfig(systemConfig, webConfig, waterMarkConfig, emailConfig, smsConfig, editorConfig,
                fileConfig, ref isNeedRestart);
            if (needRestart == 1 && !isNeedRestart)
                CommonHelper.RestartApplication();
            return Json(tipsInfo);
        }

        [HttpPost]
        public JsonResult Upload(FormCollection form)
        {
            return UploadFile(form);
        }

        #region Email配置相关

        [HttpGet]
        public ActionResult EmailTest()
        {
            return View();
        }

        [HttpPost]
        public JsonResult EmailTest(FormCollection form)
        {
            // Missing form fields are formatted with an empty default, so the helper receives
            // empty strings rather than nulls.
            TipsInfo tipsInfo = EmailHelper.SendEmail(StringHelper.Format<string>(form["email"], ""), StringHelper.Format<string>(form["title"], ""),
                StringHelper.Format<string>(form["content"], ""));
            return Json(tipsInfo);
        }
        #endregion


        #region Sms配置相关

        [HttpGet]
        public ActionResult SmsTest()
        {
            return View();
        }

        [HttpPost]
        public JsonResult SmsTest(FormCollection form)
        {
            // Sends the test SMS with the posted mobile number, content and parameter string, each
            // defaulting to empty.
            TipsInfo tipsInfo = SmsHelper.SendSms(StringHelper.Format<string>(form["mobile"], ""), StringHelper.Format<string>(form["content"], ""),
                StringHelper.Format<string>(form["paramString"], ""));
            return Json(tipsInfo);
        }
        #endregion

        #region 远程附件配置相关

        [NotCheckMenuItemPermissions]
        [HttpPost]
        public JsonResult RemoteAttachmentTest()
        {
            TipsInfo tipsInfo = new TipsInfo();
            RemoteAttachmentConfig config = RemoteAttachmentConfig.Get();
            // A GUID in N format gives the local file a unique name under /upload/, so concurrent
            // tests do not collide.
            string tempFilePath = "/upload/" + StringHelper.NewGuid("N") + ".txt";
            IOHelper.AppendFile(tempFilePath, "test");
            try
            {
                tipsInfo = CommonHelper.PushRemoteFile(config, new[] { tempFilePath }, new[] { "" });
                // The remote copy is deleted only if the push reported State 1. Otherwise the push
                // result is returned as is.
                if (tipsInfo.State == 1)
                {
                    tipsInfo = CommonHelper.DeleteRemoteFile(config, new[] { tempFilePath });
                }
            }
            catch (Exception ex)
            {
                // Any exception from the push or delete becomes a failed TipsInfo carrying the
                // exception message instead of an error response.
                tipsInfo.State = 0;
                tipsInfo.Msg = ex.Message;
            }
            // The local file is removed on every path that reaches this point, including after a
            // caught exception.
            IOHelper.DelFile(tempFilePath);
            return Json(tipsInfo);
        }

        [HttpPost]
        public JsonResult RemoteAttachmentUpdate()
        {
            TipsInfo tipsInfo = new TipsInfo();
            // The posted "config" field is JSON that is deserialized into RemoteAttachmentConfig
            // and written with UpdateFile. The freshly constructed TipsInfo is returned regardless
            // of what UpdateFile did.
            string configString = Request.Form["config"];
            RemoteAttachmentConfig config = JsonHelper.DeserializeObject<RemoteAttachmentConfig>(configString);
            RemoteAttachmentConfig.UpdateFile(config);
            return Json(tipsInfo);
        }
        #endregion


        #region 服务器设置

        /// <summary>
        /// 重启服务器
        /// </summary>
        [HttpPost]
        public JsonResult Restart()
        {
            TipsInfo tipsInfo = new TipsInfo();
            // The current user is read from ViewBag, so an earlier step must have set CurrentUser.
            // The log entry is saved before the restart call.
            CurrentUser currentUser = ViewBag.CurrentUser;
            LogHelper.SaveLog(WebLogTypeEnum.管理后台, ("管理员" + currentUser.UserName) + "触发了Application重启请求", currentUser, "", "");
            CommonHelper.RestartApplication();
            return Json(tipsInfo);
        }
        #endregion

    }
}
