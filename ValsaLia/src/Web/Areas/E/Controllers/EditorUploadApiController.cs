/*
 * Serves the UEditor rich-text editor's server endpoint. A GET action returns the editor
 * configuration, lists stored images or files, and crawls remote images. A POST action accepts
 * image, scrawl, video and file uploads. Both actions first apply the same uploader-level rule
 * from FileSecurityConfig, then choose a UEditor Handler by the action query value and call its
 * Process, which writes the response itself. The editor configuration loaded in the constructor is
 * shared by both actions and supplies each handler's paths, allowed extensions, size limits and
 * form field names.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Areas.E.Controllers.UEditor.Filter;
using UEditor;
using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers {
    /// <summary>
    /// UEditor上传文件类
    /// </summary>
    public class EditorUploadApiController : BaseController {
        /// <summary>
        /// Source of every per-type path, extension list, size limit and field name that either
        /// action passes to a handler.
        /// </summary>
        private UeditorConfig _EditorConfig; //编辑器配置文件
        private string _ConfigFile;

        /// <summary>
        /// 设置在线编辑器配置文件路径
        /// </summary>
        public EditorUploadApiController() {
            // Site-relative path; the configuration is loaded here, before any action runs, so
            // both actions read the same settings.
            _ConfigFile = "/Config/UeditorConfig.json"; //配置文件位置
            _EditorConfig = new UeditorConfig(_ConfigFile);
        }

        /// <summary>
        /// UEditor编辑器配置及文件列表
        /// </summary>
        [HttpGet]
        public ActionResult Index() {
            // The handlers take the raw HttpContext and write to its Response directly, which is
            // why this action returns null rather than an ActionResult.
            HttpContext context = System.Web.HttpContext.Current;
            Handler ueditHandler = null;

            FileSecurityConfig bean = ConfigModelBase<FileSecurityConfig>.Get();
            // UploadUserLevel 1 blocks only anonymous visitors, 2 blocks everyone but
            // administrators, and any other value skips both checks.
            int uploadUserLevel = bean.UploadUserLevel; //上传者用户类型
            if(uploadUserLevel == 1) //限制游客
            {
                // A missing user and a user with Uid 0 both count as guests; the rejection is
                // written through NoPermissionHandler and the action returns before the action
                // parameter is read.
                if(CurrentUser == null || CurrentUser.Uid == 0) {
                    ueditHandler = new global::UEditor.NoPermissionHandler(context);
                    ueditHandler.ErrorMsg = "对不起，权限不足(游客)！";
                    ueditHandler.Process();
                    return null;
                }
            }
            if(uploadUserLevel == 2) //限制普通会员
            {
                if(CurrentUser == null || CurrentUser.IsAdministrator == false) {
                    ueditHandler = new global::UEditor.NoPermissionHandler(context);
                    ueditHandler.ErrorMsg = "对不起，权限不足(要求管理员)！";
                    ueditHandler.Process();
                    return null;
                }
            }

            // Dispatch: config returns editor settings; listimage and listfile list files under
            // the configured list path, filtered by the allowed extensions; catchimage crawls
            // remote images; anything else, including a missing action, gets NotSupportedHandler.
            string action = context.Request.QueryString["action"]; //得到Action
            switch(action) {
                case "config":
                    ueditHandler = new global::UEditor.ConfigHandler(context, _EditorConfig); break;

                case "listimage":
                    ueditHandler = new global::UEditor.ListFileManager(context, _EditorConfig.GetString("imageManagerListPath"), _EditorConfig.GetStringList("imageManagerAllowFiles"), _EditorConfig); break;

                case "listfile":
                    ueditHandler = new global::UEditor.ListFileManager(context, _EditorConfig.GetString("fileManagerListPath"), _EditorConfig.GetStringList("fileManagerAllowFiles"), _EditorConfig); break;

                case "catchimage":
                    ueditHandler = new global::UEditor.CrawlerHandler(context, _EditorConfig); break;

                default:
                    ueditHandler = new global::UEditor.NotSupportedHandler(context); break;
            }

            // The switch assigns exactly one handler, so Process runs once for each permitted
            // request.
            ueditHandler.Process();
            return null;
        }

        /// <summary>
        /// UEditor编辑器通用上传类
        /// </summary>
        [EditorUploadFilter, HttpPost]
        public void Index(FormCollection form) {
            // Runs after EditorUploadFilter; the permission rule below matches the GET action's
            // but uses messages about uploading.
            Handler ueditHandler = null;
            var context = System.Web.HttpContext.Current;

            // The user attached to each UploadConfig is taken from ViewBag, while the permission
            // checks below read the CurrentUser property.
            CurrentUser currentUser = ViewBag.CurrentUser;
            FileSecurityConfig bean = ConfigModelBase<FileSecurityConfig>.Get();
            int uploadUserLevel = bean.UploadUserLevel; //上传者用户类型
            if(uploadUserLevel == 1) //限制游客
            {
                if(CurrentUser == null || CurrentUser.Uid == 0) {
                    ueditHandler = new global::UEditor.NoPermissionHandler(context);
                    ueditHandler.ErrorMsg = "对不起，禁止游客上传文件！";
                    ueditHandler.Process();
                    return;
                }
            }
            if(uploadUserLevel == 2) //限制普通会员
            {
                if(CurrentUser == null || CurrentUser.IsAdministrator == false) {
                    ueditHandler = new global::UEditor.NoPermissionHandler(context);
                    ueditHandler.ErrorMsg = "对不起，禁止普通用户上传文件！";
                    ueditHandler.Process();
                    return;
                }
            }
            // Only the upload path calls this; the GET action never does.
            DbHelper.DbContext(); //填充dbHelper
            // tableName, fieldName and pluginName are read from the combined request values and
            // copied unchanged into whichever UploadConfig is built.
            string tableName = context.Request["tableName"]; //表名
            string fieldName = context.Request["fieldName"]; //字段名
            string pluginName = context.Request["pluginName"]; //插件名
            int maxImageWidth = StringHelper.Format<int>(context.Request["maxImageWidth"], ""); //大图缩放宽度
            // A missing or empty plugin name becomes an empty string, so UploadConfig never
            // receives null for it; tableName and fieldName get no such treatment.
            if(string.IsNullOrEmpty(pluginName)) {
                pluginName = "";
            }

            string action = context.Request.QueryString["action"]; //得到上传类型
            switch(action) {
                //开始处理上传的文件
                case "catchimage":
                    // On POST, catchimage is built with exactly the same image settings as
                    // uploadimage, unlike the GET catchimage, which uses CrawlerHandler.
                    ueditHandler = new global::UEditor.UploadHandler(context, new global::UEditor.UploadConfig() {
                        AllowExtensions = _EditorConfig.GetStringList("imageAllowFiles"),
                        PathFormat = _EditorConfig.GetString("imagePathFormat"),
                        SizeLimit = _EditorConfig.GetInt("imageMaxSize"),
                        UploadFieldName = _EditorConfig.GetString("imageFieldName"),
                        MaxImageWidth = maxImageWidth,
                        CurrentUser = currentUser,
                        TableName = tableName,
                        FieldName = fieldName,
                        PluginName = pluginName,
                        FileType = "images",
                    });
                    break;

                case "uploadimage": ///图片管理
                    ueditHandler = new global::UEditor.UploadHandler(context, new global::UEditor.UploadConfig() {
                        AllowExtensions = _EditorConfig.GetStringList("imageAllowFiles"),
                        PathFormat = _EditorConfig.GetString("imagePathFormat"),
                        SizeLimit = _EditorConfig.GetInt("imageMaxSize"),
                        UploadFieldName = _EditorConfig.GetString("imageFieldName"),
                        MaxImageWidth = maxImageWidth,
                        CurrentUser = currentUser,
                        TableName = tableName,
                        FieldName = fieldName,
                        PluginName = pluginName,
                        FileType = "images",
                    });
                    break;

                case "uploadscrawl": ///涂鸦
                    ueditHandler = new global::UEditor.UploadHandler(context,
                        new global::UEditor.UploadConfig() {
                            // Base64 = true marks the scrawl field as Base64 data; the extension
                            // list is fixed to .png and Base64Filename supplies the name instead
                            // of the configuration.
                            AllowExtensions = new string[] { ".png" },
                            PathFormat = _EditorConfig.GetString("scrawlPathFormat"),
                            SizeLimit = _EditorConfig.GetInt("scrawlMaxSize"),
                            UploadFieldName = _EditorConfig.GetString("scrawlFieldName"),
                            MaxImageWidth = maxImageWidth,
                            Base64 = true,
                            Base64Filename = "scrawl.png",
                            CurrentUser = currentUser,
                            TableName = tableName,
                            FieldName = fieldName,
                            PluginName = pluginName,
                            FileType = "images",
                        });
                    break;

                case "uploadvideo": ///视频管理
                    ueditHandler = new global::UEditor.UploadHandler(context,
                        new global::UEditor.UploadConfig() {
                            // Videos use their own configuration keys but are tagged with FileType
                            // "files", the same as general files; only the image and scrawl cases
                            // use "images".
                            AllowExtensions = _EditorConfig.GetStringList("videoAllowFiles"),
                            PathFormat = _EditorConfig.GetString("videoPathFormat"),
                            SizeLimit = _EditorConfig.GetInt("videoMaxSize"),
                            UploadFieldName = _EditorConfig.GetString("videoFieldName"),
                            MaxImageWidth = maxImageWidth,
                            CurrentUser = currentUser,
                            TableName = tableName,
                            FieldName = fieldName,
                            PluginName = pluginName,
                            FileType = "files",
                        });
                    break;

                case "uploadfile": ///文件管理
                    ueditHandler = new global::UEditor.UploadHandler(context,
                        new global::UEditor.UploadConfig() {
                            AllowExtensions = _EditorConfig.GetStringList("fileAllowFiles"),
                            PathFormat = _EditorConfig.GetString("filePathFormat"),
                            SizeLimit = _EditorConfig.GetInt("fileMaxSize"),
                            UploadFieldName = _EditorConfig.GetString("fileFieldName"),
                            MaxImageWidth = maxImageWidth,
                            CurrentUser = currentUser,
                            TableName = tableName,
                            FieldName = fieldName,
                            PluginName = pluginName,
                            FileType = "files",
                        });
                    break;

                default:
                    // A missing or unknown action falls through to this case, so Process always
                    // has a handler to run.
                    ueditHandler = new global::UEditor.NotSupportedHandler(context);
                    break;
            }
            ueditHandler.Process();
        }
    }
}
