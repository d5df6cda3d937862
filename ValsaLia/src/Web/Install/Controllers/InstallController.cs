/*
 * Serves the installer wizard, and the Install filter gates every action. Step3 shows database and
 * domain values read from the live configuration. SetConfig first has SetDataBase build a
 * connection string into _ConnectionString, test it, run the install script if needed and seed
 * default rows. Only on success does UpdateConfig write that same field into Web.config, so both
 * must run in that order within one request. SetAdminer creates or updates the first administrator
 * in one transaction. Over needs the admin path cookie that UpdateConfig sets, then turns
 * InstallEnabled off. GetPermission reports folder rights.
 */
namespace ValsaLia.Web.Install.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.Mvc;
    using ValsaLia.BLL;
    using ValsaLia.Common;
    using ValsaLia.Utils;
    using ValsaLia.Utils.ORM;
    using System.Xml;
    using System.Configuration;
    using Controllers.Filter;

    /// <summary>
    /// 安装向导
    /// </summary>
    [Install]
    public class InstallController : Controller
    {
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        string _ConnectionString;

        #region 迎接用户界面
        /// <summary>
        /// 迎接用户界面
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Index()
        {
            // The welcome page has no view of its own name, so Index renders Step1.
            return View("Step1");
        }
        #endregion
        #region 设置路径和域名信息
        /// <summary>
        /// 设置路径和域名信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Step2()
        {
            return View();
        }
        #endregion
        #region 基础配置
        /// <summary>
        /// 基础配置
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Step3()
        {
            #region 处理数据库连接字符串
            // Each value runs from its key to the next semicolon, and a key that is absent yields
            // an empty string, because a failed match has an empty group 1. For example, "Data
            // Source=.;Initial Catalog=cms" gives dbServer "." and dbName "cms", with dbUser
            // empty.
            string connectionString = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
            var dbInfo = new
            {
                dbServer = Regex.Match(connectionString, "Data Source=([^;]+)", RegexOptions.IgnoreCase).Groups[1].Value,
                dbName = Regex.Match(connectionString, "Initial Catalog=([^;]+)", RegexOptions.IgnoreCase).Groups[1].Value,
                dbUser = Regex.Match(connectionString, "User ID=([^;]+)", RegexOptions.IgnoreCase).Groups[1].Value,
                dbPass = Regex.Match(connectionString, "Password=([^;]+)", RegexOptions.IgnoreCase).Groups[1].Value
            };
            // The four values reach the view as JsonHelper output on ViewBag, so the form can
            // start from the current settings.
            ViewBag.DbInfo = JsonHelper.JsonParse(dbInfo);
            #endregion
            #region 处理域名信息
            // The domain comes from the current request, the admin path and domains come from
            // SystemConfig, and DomainConstraint comes from the Web.config app settings.
            var sysConfig = SystemConfig.Get();
            var systemInfo = new
            {
                domain = RequestUrlHelper.GetDomain(true),
                adminPath = sysConfig.AdminPath,
                adminDomain = sysConfig.AdminDomain,
                memberDomain = sysConfig.MemberDomain,
                domainConstraint = System.Configuration.ConfigurationManager.AppSettings["DomainConstraint"]
            };
            ViewBag.SysTemInfo = JsonHelper.JsonParse(systemInfo);
            #endregion
            return View();
        }
        /// <summary>
        /// 处理配置表单
        /// </summary>
        /// <returns></returns>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult SetConfig(FormCollection form)
        {
            // SetDataBase sets State to 0 on each failure path. Web.config and System.config are
            // therefore written only when the database step leaves State at 1, and UpdateConfig
            // relies on the _ConnectionString field that SetDataBase just filled.
            TipsInfo tipsInfo = new TipsInfo();
            tipsInfo = SetDataBase(form, tipsInfo);
            if (tipsInfo.State == 1)
            {
                tipsInfo = UpdateConfig(form, tipsInfo);
            }
            return Json(tipsInfo);
        }
        #endregion
        #region 添加管理员
        /// <summary>
        /// 添加管理员
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Step4()
        {
            return View();
        }
        /// <summary>
        /// 处理表单
        /// </summary>
        /// <returns></returns>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult SetAdminer(FormCollection form)
        {
            // This calls the private three-argument overload, which does the work and reports
            // through the same TipsInfo.
            TipsInfo tipsInfo = new TipsInfo();
            tipsInfo = SetAdminer(form, tipsInfo);
            return Json(tipsInfo);
        }
        #endregion
        #region 安装成功提示界面
        /// <summary>
        /// 安装成功提示界面
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Over()
        {
            // UpdateConfig writes this cookie during SetConfig. Without it the request is sent
            // back to the installer entry, so Over cannot turn off installation from a browser
            // that never completed SetConfig.
            string firstAdminPath = CookieHelper.Get("AdminLoginUrl");
            if (string.IsNullOrEmpty(firstAdminPath))
            {
                return new RedirectResult("/Initialization/Install/");
            }
            // The cookie is removed first, so a second visit to Over redirects instead of showing
            // the admin address again.
            CookieHelper.Remove("AdminLoginUrl");
            System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
            // Once this value is saved, InstallAttribute answers every wizard action with the
            // NoEnabled view.
            config.AppSettings.Settings["InstallEnabled"].Value = "false";
            // Modified mode writes only the settings changed on this Configuration object.
            config.Save(ConfigurationSaveMode.Modified);
            // Saving through the configuration API does not restart the application on Mono, so it is
            // restarted here, once this page has been sent, to start installed.
            System.Threading.Tasks.Task.Delay(1000).ContinueWith(t => HttpRuntime.UnloadAppDomain());
            // The view receives the admin path the user entered in Step3, taken from the cookie
            // read above.
            ViewBag.AdminUrl = firstAdminPath;
            return View();
        }
        #endregion

        #region 方法
        /// <summary>
        /// 更新网站配置文件
        /// </summary>
        /// <param name="form">修改表单</param>
        /// <param name="tipsInfo">提示信息</param>
        private TipsInfo UpdateConfig(FormCollection form, TipsInfo tipsInfo)
        {
            // The admin path is trimmed and stored in a cookie before the file writes start, so
            // the cookie exists even if the writes below fail.
            string domain = StringHelper.DomainFormat(form["Domain"], true);
            string adminPath = form["AdminPath"].Trim();
            CookieHelper.Add("AdminLoginUrl", adminPath);
            try
            {
                // These three values are written to /Config/System.config under its configuration
                // node. adminDomain is cleared, and a new secretKey is made on every run.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("adminPath", adminPath);
                dict.Add("adminDomain", "");
                // The key is the eight characters that start at index 5 of the new GUID text.
                dict.Add("secretKey", StringHelper.NewGuid("N").Substring(5, 8));
                XmlHelper.UpdateNodeValue("configuration", dict, "/Config/System.config");
                string path = IOHelper.MapPath("/Web.config");
                XmlDocument xmlDoc = XmlHelper.LoadXmlDocument(path, false);
                XmlNode appSettings = xmlDoc.SelectSingleNode("configuration/appSettings");
                // Nodes without attributes, such as comments, are skipped. Only the Domain and
                // DomainConstraint entries change, and every other app setting keeps its value.
                foreach (XmlNode xmlNode in appSettings)
                {
                    if (xmlNode.Attributes != null)
                    {
                        string attName = xmlNode.Attributes["key"].Value;
                        switch (attName)
                        {
                            case "Domain":
                                xmlNode.Attributes["value"].Value = domain;
                                break;
                            case "DomainConstraint":
                                xmlNode.Attributes["value"].Value = form["DomainConstraint"];
                                break;
                        }
                    }
                }

                // The Default entry is matched without regard to case, and the loop stops after
                // the first match. It receives the string that SetDataBase built for this same
                // request.
                XmlNode connectionStrings = xmlDoc.SelectSingleNode("configuration/connectionStrings");
                var childList = connectionStrings.ChildNodes;
                foreach (XmlNode childNode in childList)
                {
                    if (childNode.NodeType == XmlNodeType.Element && childNode.Attributes["name"] != null
                        && childNode.Attributes["name"].Value.Equals("Default", StringComparison.OrdinalIgnoreCase))
                    {
                        childNode.Attributes["connectionString"].Value = _ConnectionString;
                        break;
                    }
                }
                // One save writes both the appSettings and the connectionStrings changes.
                // System.config was already written above, so a failure here leaves that file
                // updated.
                xmlDoc.Save(path);
            }
            catch (Exception ex)
            {
                // Any exception from either file write becomes State 0 with the exception text as
                // the message for the client.
                tipsInfo.State = 0;
                tipsInfo.Msg = ex.Message;
            }
            return tipsInfo;
        }
        /// <summary>
        /// 设置数据库信息
        /// </summary>
        /// <param name="form">提交的表单</param>
        /// <param name="tipsInfo">提示信息</param>
        /// <returns></returns>
        private TipsInfo SetDataBase(FormCollection form, TipsInfo tipsInfo)
        {
            // The work starts from the configured Default string, so extra keys such as pooling
            // survive and only the four fields below are swapped.
            var connSetting = ConfigurationManager.ConnectionStrings["Default"];
            _ConnectionString = connSetting.ConnectionString;
            if (String.IsNullOrEmpty(_ConnectionString))
            {
                // When the configured string is empty, this template supplies the four keys that
                // the replacements below need to find.
                _ConnectionString = "Data Source=127.0.0.1;Initial Catalog=dbName;User ID=user;Password=pass;pooling=True;MultipleActiveResultSets=True;App=EntityFramework";
            }
            _ConnectionString = Regex.Replace(_ConnectionString, "Data Source=([^;]*)", "Data Source=" + form["dbServer"], RegexOptions.IgnoreCase);
            _ConnectionString = Regex.Replace(_ConnectionString, "Initial Catalog=([^;]*)", "Initial Catalog=" + form["dbName"], RegexOptions.IgnoreCase);
            _ConnectionString = Regex.Replace(_ConnectionString, "User ID=([^;]*)", "User ID=" + form["dbUser"], RegexOptions.IgnoreCase);
            _ConnectionString = Regex.Replace(_ConnectionString, "Password=([^;]*)", "Password=" + form["dbPass"], RegexOptions.IgnoreCase);

            // The provider name still comes from the configuration, and only the connection string
            // comes from the form.
            var dataBaseContext = new DataBaseContext(connSetting.ProviderName, _ConnectionString);

            #region 检测连接并写入初始化数据
            // An unreachable database stops the step before any script or seed data runs.
            if (!dataBaseContext.ConnectionEnabled)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "对不起，数据库连接失败，请检测数据库参数是否填写正确！";
                return tipsInfo;
            }
            else
            {
                // The pa_site table serves as the marker that the schema exists. The script runs
                // only when that table is missing, so running the wizard again against an
                // installed database skips it.
                if (!DbBasicMethod.TableIsExists(dataBaseContext, "pa_site"))
                {
                    string scriptPath = "/AppData/Install.sql";
                    if (!IOHelper.FileIsExists(scriptPath))
                    {
                        tipsInfo.State = 0;
                        tipsInfo.Msg = "缺少Sql脚本文件，请确认/AppData/Install.sql文件是否存在！";
                        return tipsInfo;
                    }
                    else
                    {
                        try
                        {
                            // The script is read as UTF-8 text and handed whole to RunSqlScript.
                            // Any exception becomes the message returned to the client.
                            string ScriptContent = IOHelper.ReadFile(scriptPath, "UTF-8");
                            DbBasicMethod.RunSqlScript(dataBaseContext, ScriptContent);
                        }
                        catch (Exception ex)
                        {
                            tipsInfo.State = 0;
                            tipsInfo.Msg = ex.Message;
                            return tipsInfo;
                        }
                    }
                }

                // This second check confirms that the script really created pa_site, even when
                // RunSqlScript did not throw.
                if (!DbBasicMethod.TableIsExists(dataBaseContext, "pa_site"))
                {
                    tipsInfo.State = 0;
                    tipsInfo.Msg = "Sql脚本运行失败！";
                    return tipsInfo;
                }
                // Seeding runs on both fresh and existing schemas, and each table in
                // InsertBasciData is only filled when its row is missing.
                InsertBasciData(dataBaseContext, form);
            }
            #endregion
            // On success State is left as the caller passed it in.
            return tipsInfo;

        }
        /// <summary>
        /// 设置管理员
        /// </summary>
        /// <param name="form">提交的表单</param>
        /// <param name="tipsInfo">提示信息</param>
        private TipsInfo SetAdminer(FormCollection form, TipsInfo tipsInfo)
        {
            #region 一些初始数据
            // The context targets pa_member and holds the posted form. The form then gets the
            // hashed password and the default member fields before AddBLL.Add receives the
            // context.
            MvcControllerContext context = new MvcControllerContext(null);
            context.Table = "pa_member";
            context.IncludeCustomField = true;
            context.Data = form;
            // The password is trimmed before the strength check and the hash, so leading and
            // trailing spaces are never part of it.
            string pwd = form["password"].Trim();
            //密码强度验证
            if (!CommonHelper.PasswordIsSecurity(pwd))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "对不起，密码强度不满足密码安全的要求！";
                return tipsInfo;
            }
            // The MD5 result replaces the form value and is also what the same-name update below
            // stores.
            pwd = EncryptHelper.MD5(pwd);
            form["password"] = pwd;
            string ip = CommonHelper.ClientIP();
            form["regIp"] = ip;
            // The registration time uses a 24-hour yyyy-MM-dd HH:mm:ss pattern.
            form["regDate"] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            form["logins"] = "0";
            form["state"] = "1";
            form["memberGroupId"] = "1";
            form["departmentId"] = "1";
            form["guid"] = StringHelper.NewGuid("N");
            string userName = form["username"].Trim();
            string updateSameUser = form["updateSameUser"];
            #endregion
            DataBaseContext dataBaseContext = context.DbContext;
            var memberBLL = new MemberBLL(dataBaseContext);
            var administratorBLL = new AdministratorBLL(dataBaseContext);
            using (dataBaseContext)
            {
                // The lookup happens before the transaction. Any uid above 0 means a member with
                // this name already exists.
                int uid = memberBLL.GetUid(userName);
                try
                {
                    // The password update or insert, the super-admin record, the lock cleanup and
                    // the quick menu are committed together at TransactionCommit.
                    dataBaseContext.TransactionBegin();
                    if (uid > 0)
                    {
                        // Only the exact string "true" allows an existing member to be taken over.
                        // In that case only its password is replaced, and its other fields are
                        // kept.
                        if (updateSameUser == "true")
                        {
                            #region 保存同名管理员
                            DbKeyValueList dbKeyValueList = new DbKeyValueList();
                            dbKeyValueList.Add("password", pwd);
                            dataBaseContext.SetDbParamter("@uid", uid);
                            DbDataBasicMethod.Update(dataBaseContext, "pa_member", dbKeyValueList, "id=@uid");
                            #endregion
                        }
                        else
                        {
                            tipsInfo.State = 0;
                            tipsInfo.Msg = "此用户已经存在，请更换一个用户名！";
                            // This returns before TransactionCommit, and nothing has been written
                            // in this branch.
                            return tipsInfo;
                        }
                    }
                    else
                    {
                        #region 添加管理员
                        AddBLL dataBLL = new AddBLL();
                        // The returned TipsInfo replaces the local one, so AddBLL's own failure
                        // state and message reach the client unchanged.
                        tipsInfo = dataBLL.Add(context);
                        if (tipsInfo.State != 1)
                        {
                            return tipsInfo;
                        }
                        // After a successful add, DetailId holds the new member's id, which the
                        // quick menu below needs.
                        uid = context.DetailId;
                        #endregion
                    }
                    //添加超级管理员
                    administratorBLL.AddSuperAdmin(userName, StringHelper.Format<bool>(updateSameUser, ""));
                    //清除锁定的用户
                    MemberLockBLL memberLockBLL = new MemberLockBLL(dataBaseContext);
                    // Lock records are cleared by user name, so an account locked before
                    // installation can log in.
                    memberLockBLL.RemoveLockLog(userName);
                    //添加管理员默认快捷菜单
                    QuickMenuBLL quickMenuBLL = new QuickMenuBLL(dataBaseContext);
                    // uid is either the existing member's id or the id that AddBLL just created.
                    quickMenuBLL.AddDefaultMenu(uid);
                    dataBaseContext.TransactionCommit();
                }
                catch (Exception ex)
                {
                    // Any exception inside the transaction is reported with State 0 and the
                    // exception text.
                    tipsInfo.State = 0;
                    tipsInfo.Msg = ex.Message;
                }
            }
            return tipsInfo;
        }
        /// <summary>
        /// 写入初始化数据
        /// </summary>
        /// <param name="dataBaseContext"></param>
        private void InsertBasciData(DataBaseContext dataBaseContext, FormCollection form)
        {
            string table = "pa_site";
            // A missing value becomes 0 through the ?? operator, so 0 means the table has no
            // default site yet.
            int id = (int)(DbDataBasicMethod.GetField(dataBaseContext, table, "id", "isDefault=1", null) ?? 0);
            if (id == 0)
            {

                // A new default site takes the form's domain. An existing one only has its domain
                // refreshed, so running setup again keeps its other settings.
                DbKeyValueList dbKeyValueList = new DbKeyValueList();
                dbKeyValueList.Add("name", "我的网站");
                dbKeyValueList.Add("remark", "默认站点");
                dbKeyValueList.Add("directory", "cn");
                dbKeyValueList.Add("templateDirectory", "default");
                dbKeyValueList.Add("isDefault", 1);
                dbKeyValueList.Add("domain", form["domain"]);
                DbDataBasicMethod.Insert(dataBaseContext, table, dbKeyValueList, true);
            }
            else
            {
                DbKeyValueList dbKeyValueList = new DbKeyValueList();
                string domain = StringHelper.DomainFormat(form["Domain"], true);
                dbKeyValueList.Add("domain", domain);
                DbDataBasicMethod.Update(dataBaseContext, table, dbKeyValueList, "id=" + id.ToString());
            }
            table = "pa_member_group";
            // The default member group is created only when no row has isDefault=1.
            id = (int)(DbDataBasicMethod.GetField(dataBaseContext, table, "id", "isDefault=1", null) ?? 0);
            if (id == 0)
            {

                DbKeyValueList dbKeyValueList = new DbKeyValueList();
                dbKeyValueList.Add("name", "普通会员组");
                dbKeyValueList.Add("remark", "默认会员组");
                dbKeyValueList.Add("canReg", 1);
                dbKeyValueList.Add("rank", 1);
                dbKeyValueList.Add("isDefault", 1);
                DbDataBasicMethod.Insert(dataBaseContext, table, dbKeyValueList, true);
            }
            table = "pa_role";
            // The condition "id>0" matches any row, so a role is added only when pa_role is empty.
            id = (int)(DbDataBasicMethod.GetField(dataBaseContext, table, "id", "id>0", null) ?? 0);
            if (id == 0)
            {
                DbKeyValueList dbKeyValueList = new DbKeyValueList();
                dbKeyValueList.Add("name", "普通管理员");
                dbKeyValueList.Add("remark", "权限待设置");
                dbKeyValueList.Add("RoleType", 1);
                DbDataBasicMethod.Insert(dataBaseContext, table, dbKeyValueList, true);
            }

        }

        #endregion

        #region 检测安装目录权限
        /// <summary>
        /// 安装校验权限
        /// </summary>
        /// <param name="path">网站路径</param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult GetPermission(string path, string type)
        {
            //要检查的可写目录
            string[] writeList = { "/Web.Config", "/Config", "/Entities", "/AppData", "/AppPlugins", "/Upload" };
            //要检查的可删目录
            string[] delList = { "/AppData", "/AppPlugins", "/Upload" };
            //要检查的可解压目录
            string[] zipList = { "/AppData", "/AppPlugins", "/Upload" };

            // CheckPermission overwrites each array in place. Every path becomes "true" or "false"
            // at the same position, so write[1] answers for /Config.
            CheckPermission(writeList, "write");
            CheckPermission(delList, "delete");
            CheckPermission(zipList, "decompress");
            var results = new { write = writeList, delete = delList, decompress = zipList };
            return Json(results);
        }
        /// <summary>
        /// 校验目录权限
        /// </summary>
        /// <param name="paths"></param>
        /// <param name="checkType"></param>
        private void CheckPermission(string[] paths, string checkType)
        {
            // The loop writes results into the array it walks, so each path is read before it is
            // replaced.
            for (int i = 0; i < paths.Length; i++)
            {
                //是否是文件夹
                string fileName = "_permissionTemp.txt";
                string path = paths[i];
                // A path without a dot counts as a folder. "/Upload" tests
                // "/Upload/_permissionTemp.txt", while "/Web.Config" keeps the bare file name.
                if (path.IndexOf(".") < 0)
                {
                    fileName = path + "/" + fileName;
                }

                switch (checkType)
                {
                    case "write": //创建文件
                        try
                        {
                            // Appending empty text creates the file. A failed cleanup is ignored,
                            // so a place that allows creating but not deleting still counts as
                            // writable.
                            IOHelper.AppendFile(fileName, "");
                            try
                            {
                                IOHelper.DelFile(fileName);
                            }
                            catch { }
                            paths[i] = "true";
                        }
                        catch
                        {
                            paths[i] = "false";
                        }
                        break;
                    case "delete": //删除文件
                        try
                        {
                            // A file is created first if needed, so the test measures only the
                            // right to delete.
                            if (!IOHelper.FileIsExists(fileName))
                            {
                                IOHelper.CreateFile(fileName, "");
                            }
                            IOHelper.DelFile(fileName);
                            paths[i] = "true";
                        }
                        catch
                        {
                            paths[i] = "false";
                        }
                        break;
                    case "decompress":
                        try
                        {
                            if (!IOHelper.FileIsExists(fileName))
                            {
                                IOHelper.CreateFile(fileName, "");
                            }
                            // For "/AppData" the archive is "/AppData/PermissionTemp.zip". The
                            // file is zipped and deleted, then restored by extraction into the
                            // same folder, and both are removed again.
                            string zipPath = path + "/PermissionTemp.zip";
                            ZipHelper.Compress(fileName, zipPath);
                            IOHelper.DelFile(fileName);
                            ZipHelper.DeCompress(zipPath, path);
                            // This deletes the copy that extraction wrote back, so success means
                            // the folder allowed the archive to unpack.
                            IOHelper.DelFile(fileName);
                            IOHelper.DelFile(zipPath);
                            paths[i] = "true";
                        }
                        catch
                        {
                            paths[i] = "false";
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
