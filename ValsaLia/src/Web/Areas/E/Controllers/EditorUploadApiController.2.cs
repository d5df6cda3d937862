/*
 * Serves the UEditor rich-text editor's backend endpoint. A GET to Index dispatches on the
 * query-string action to a configuration, file-listing or remote-image handler. A POST to Index
 * first enforces the upload permission level from FileSecurityConfig. It then builds an
 * UploadConfig from the shared editor configuration plus request fields and runs an upload
 * handler. Both paths pick exactly one UEditor.Handler and call its Process method, falling back
 * to NotSupportedHandler for unknown actions.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    /// <summary>
    /// 编辑器异步上传API控制器
    /// </summary>
    public class EditorUploadApiController : BaseController
    {
        //配置文件实例化类
        private global::UEditor.UeditorConfig _EditorConfig;
        /// <summary>
        /// Virtual path of the JSON file the editor settings are loaded from; it is set once in the
        /// constructor.
        /// </summary>
        private string _ConfigFile;
        #region 构造函数
        /// <summary>
        /// 构造函数，无参数
        /// </summary>
        public EditorUploadApiController()
        {
            // Each controller instance loads the editor configuration from this path, so every key
            // read later (path formats, size limits, allowed extensions) comes from this one file.
            _ConfigFile = "/Config/UeditorConfig.json";
            _EditorConfig = new global::UEditor.UeditorConfig(_ConfigFile);

        }
        #endregion

        //编辑器文件列表、配置信息处理
        [HttpGet]
        public ActionResult Index()
        {
            // Works from the current HttpContext rather than MVC's request wrappers because every
            // UEditor handler here is constructed with an HttpContext.
            HttpContext context = System.Web.HttpContext.Current;
            string method = context.Request.RequestType;
            global::UEditor.Handler action = null;
            // The action value picks exactly one handler; a missing or unrecognized value,
            // including null, lands in the default branch.
            switch (context.Request.QueryString["action"])
            {
                //配置信息 
                case "config":
                    action = new global::UEditor.ConfigHandler(context, _EditorConfig);
                    break;
                //列出(图片)文件
                case "listimage":
                    // Image and file listings use the same manager class and differ only in the
                    // configured list path and allowed-extension keys.
                    action = new global::UEditor.ListFileManager(context, _EditorConfig.GetString("imageManagerListPath"), _EditorConfig.GetStringList("imageManagerAllowFiles"), _EditorConfig);
                    break;
                //列出(文件)文件
                case "listfile":
                    action = new global::UEditor.ListFileManager(context, _EditorConfig.GetString("fileManagerListPath"), _EditorConfig.GetStringList("fileManagerAllowFiles"), _EditorConfig);
                    break;
                //远程图片捕获
                case "catchimage":
                    // On GET, catchimage goes to the crawler handler; the POST overload routes the
                    // same action name to an upload handler instead.
                    action = new global::UEditor.CrawlerHandler(context, _EditorConfig);
                    break;
                default:
                    action = new global::UEditor.NotSupportedHandler(context);
                    break;
            }
            // The chosen handler produces the output itself, so the action returns null, which MVC
            // treats as an empty result that adds nothing further.
            action.Process();
            return null;
        }

        //编辑器文件上传
        [UEditor.Filter.EditorUploadFilter]
        [HttpPost]
        public void Index(FormCollection form)
        {
            global::UEditor.Handler action = null;
            HttpContext context = System.Web.HttpContext.Current;

            //上传用户权限控制
            ValsaLia.Utils.CurrentUser currentUser = base.ViewBag.CurrentUser;
            var fileSafeConfig = ConfigModelBase<FileSecurityConfig>.Get();
            var uploadUserLevel = fileSafeConfig.UploadUserLevel;
            // Level 1 blocks guests: a null user or a Uid of 0 gets NoPermissionHandler, and the
            // method returns before any upload handler is built. Level 2 admits administrators
            // only; any other level value skips both checks.
            if (uploadUserLevel == 1)
            {
                //不是管理员也不是当前用户
                if (CurrentUser == null || CurrentUser.Uid == 0)
                {
                    action = new global::UEditor.NoPermissionHandler(context);
                    action.ErrorMsg = "对不起，禁止游客上传文件！";
                    action.Process();
                    return;
                }
            }
            if (uploadUserLevel == 2)
            {
                //不是管理员
                if (CurrentUser == null || !CurrentUser.IsAdministrator)
                {
                    action = new global::UEditor.NoPermissionHandler(context);
                    action.ErrorMsg = "对不起，禁止普通用户上传文件！";
                    action.Process();
                    return;
                }
            }
            var dbcontext = DbHelper.DbContext();//数据库连接上下文
            var tableName = context.Request["tableName"];
            var fieldName = context.Request["fieldName"];
            var pluginName = context.Request["pluginName"];
            //图片最大宽度
            var maxImageWidth = StringHelper.Format<int>(context.Request["maxImageWidth"], "");
            // An absent plugin name is normalized to an empty string so UploadConfig never
            // receives null for it.
            if (string.IsNullOrEmpty(pluginName))
            {
                pluginName = "";
            }
            // The upload kind is read from the query string only, while the table, field and
            // plugin values above use Request's indexer, which also searches form fields and
            // cookies.
            var action_name = context.Request.QueryString["action"];
            switch (action_name)
            {
                case "catchimage":
                    // On POST, catchimage is treated as an ordinary image upload, using the same
                    // image keys and the images file type as uploadimage.
                    action = new global::UEditor.UploadHandler(context, new global::UEditor.UploadConfig()
                    {
                        AllowExtensions = _EditorConfig.GetStringList("imageAllowFiles"),
                        PathFormat = _EditorConfig.GetString("imagePathFormat"),
                        SizeLimit = _EditorConfig.GetInt("imageMaxSize"),
                        UploadFieldName = _EditorConfig.GetString("imageFieldName"),
                        MaxImageWidth = maxImageWidth,
                        CurrentUser = currentUser,
                        TableName = tableName,
                        FieldName = fieldName,
                        PluginName = pluginName,
                        FileType = "images"
                    });
                    break;
                case "uploadimage":
                    action = new global::UEditor.UploadHandler(context, new global::UEditor.UploadConfig()
                    {
                        AllowExtensions = _EditorConfig.GetStringList("imageAllowFiles"),
                        PathFormat = _EditorConfig.GetString("imagePathFormat"),
                        SizeLimit = _EditorConfig.GetInt("imageMaxSize"),
                        UploadFieldName = _EditorConfig.GetString("imageFieldName"),
                        MaxImageWidth = maxImageWidth,
                        CurrentUser = currentUser,
                        TableName = tableName,
                        FieldName = fieldName,
                        PluginName = pluginName,
                        FileType = "images"
                    });
                    break;
                case "uploadscrawl":
                    action = new global::UEditor.UploadHandler(context, new global::UEditor.UploadConfig()
                    {
                        // Scrawl uploads arrive as Base64 data rather than a posted file, so only
                        // .png is allowed and the decoded content gets the fixed name scrawl.png.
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
                        FileType = "images"
                    });
                    break;
                case "uploadvideo":
                    action = new global::UEditor.UploadHandler(context, new global::UEditor.UploadConfig()
                    {
                        // Video uses its own configured extensions, path and size limit but is
                        // stored under the files type, like general attachments.
                        AllowExtensions = _EditorConfig.GetStringList("videoAllowFiles"),
                        PathFormat = _EditorConfig.GetString("videoPathFormat"),
                        SizeLimit = _EditorConfig.GetInt("videoMaxSize"),
                        UploadFieldName = _EditorConfig.GetString("videoFieldName"),
                        MaxImageWidth = maxImageWidth,
                        CurrentUser = currentUser,
                        TableName = tableName,
                        FieldName = fieldName,
                        PluginName = pluginName,
                        FileType = "files"
                    });
                    break;
                case "uploadfile":
                    action = new global::UEditor.UploadHandler(context, new global::UEditor.UploadConfig()
                    {
                        AllowExtensions = _EditorConfig.GetStringList("fileAllowFiles"),
                        PathFormat = _EditorConfig.GetString("filePathFormat"),
                        SizeLimit = _EditorConfig.GetInt("fileMaxSize"),
                        UploadFieldName = _EditorConfig.GetString("fileFieldName"),
                        MaxImageWidth = maxImageWidth,
                        CurrentUser = currentUser,
                        TableName = tableName,
                        FieldName = fieldName,
                        PluginName = pluginName,
                        FileType = "files"
                    });
                    break;
                default:
                    action = new global::UEditor.NotSupportedHandler(context);
                    break;
            }
            // Process runs for whichever handler was chosen, including NotSupportedHandler for
            // unrecognized action names.
            action.Process();
        }
    }
}
