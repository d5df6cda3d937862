/*
 * Saves site settings submitted by an administrator. UpdateConfig first patches older XML config
 * files so that newer elements exist. It then checks the main domain and the access key, turns
 * multi-line lists into comma lists, and writes each config object to its file. Next it rebuilds
 * the UEditor JSON from a template, and last it passes the domain-related values to
 * UpdateWebConfig. That method saves web.config and restarts the application only when a value
 * changed, and reports this back through hasRestart. DesDecryptHttpPackage decrypts a payload with
 * a key derived from the stored secret, or from the domain when no secret is set.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Web;
using System.Collections.Generic;
using System.Configuration;
using System.Web.Configuration;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 业务逻辑类 SystemBLL
    /// </summary>
    public class SystemBLL
	{
        /// <summary>
        /// Returns a TipsInfo whose State is 0 with a message when validation fails; hasRestart is
        /// only assigned on the success path, so early returns leave the caller's value untouched.
        /// </summary>
        public TipsInfo UpdateConfig(SystemConfig systemConfig, Dictionary<string, string> webConfig,WaterMarkConfig waterMarkConfig, EmailConfig emailConfig, SmsConfig smsConfig, EditorConfig editorConfig, FileSecurityConfig fileConfig, ref bool hasRestart)
        {
            // Runs before anything is written, so the typed UpdateFile calls below find every
            // element they expect in the existing files.
            UpdateConfigProc();

            TipsInfo t = new TipsInfo();

            string accessKeyId = systemConfig.AccessKeyId?.Trim();
            string accessKeySecret = systemConfig.AccessKeySecret?.Trim();
            // Read from the webConfig dictionary, so the caller must supply "Domain",
            // "DomainConstraint" and "InstallEnabled" keys or the indexer throws
            // KeyNotFoundException.
            string domain = webConfig["Domain"]?.Trim().DomainFormat(true);
            string memerDomain = systemConfig.MemberDomain?.Trim().DomainFormat(true);
            if (string.IsNullOrEmpty(domain))
            {
                t.State = 0;
                t.Msg = "请填写网站主域名!";
                return t;
            }

            // A blank key id clears both id and secret, so a half-filled pair is never stored.
            if (!string.IsNullOrEmpty(accessKeyId))
            {
                if (!CheckAccessKey(accessKeyId, accessKeySecret))
                {
                    t.State = 0;
                    t.Msg = "accessKeyId/accessKeySecret填写错误!";
                    return t;
                }
            }
            else
            {
                systemConfig.AccessKeyId = "";
                systemConfig.AccessKeySecret = "";
            }

            if (!string.IsNullOrEmpty(systemConfig.CrossDomain))
            {
                // Windows and Unix line breaks both become commas; for example
                // "a.com\r\nb.com\nc.com" becomes "a.com,b.com,c.com".
                systemConfig.CrossDomain = systemConfig.CrossDomain.Replace("\r\n", ",").Replace("\n", ",");
            }
            if (!string.IsNullOrEmpty(systemConfig.AdminIPLimit))
            {
                systemConfig.AdminIPLimit = systemConfig.AdminIPLimit.Replace("\r\n", ",").Replace("\n", ",");
            }
            SystemConfig.UpdateFile(systemConfig);
            
            FileSecurityConfig.RemoveCache();
            // The cache is dropped first so Get reads the file on disk. The stored BlackUploadExt
            // then overwrites whatever the submitted fileConfig carried.
            var loaded = FileSecurityConfig.Get();
            fileConfig.BlackUploadExt = loaded.BlackUploadExt;
            if (string.IsNullOrEmpty(fileConfig.BlackUploadExt))
            {
                // Fallback blocklist written when the stored list is empty.
                fileConfig.BlackUploadExt = "jsp,php,php3,php4,php5,phtml,phps,htaccess,htpasswd,phar,pht,scr,asp,aspx,ascx,axd,ashx,asmx,browser,html,htm,cshtm,apk,com,ocx,vxd,sys";
            }
            FileSecurityConfig.UpdateFile(fileConfig);
            WaterMarkConfig.UpdateFile(waterMarkConfig);
            EmailConfig.UpdateFile(emailConfig);
            SmsConfig.UpdateFile(smsConfig);
            SystemConfig.UpdateFile(systemConfig);
            EditorConfig.UpdateFile(editorConfig);
            UpdateEditorJson(editorConfig);

            // Passing null for the connection settings leaves the connection strings in web.config
            // untouched.
            hasRestart = UpdateWebConfig(null, domain, webConfig["DomainConstraint"],webConfig["InstallEnabled"]);

            return t;
        }

        /// <summary>
        /// Any argument given as null is skipped. The three appSettings keys must already exist in
        /// web.config, because the Value lookup is made on the returned element directly.
        /// </summary>
        public static bool UpdateWebConfig(ConnectionStringSettings connectionSettiongs,string domain, string domainConstraint, string installEnabled)
        {
            bool hasUpdate = false;
            
            Configuration cfg = WebConfigurationManager.OpenWebConfiguration("~");
            if (domain != null && domain!= cfg.AppSettings.Settings["Domain"].Value)
            {
                cfg.AppSettings.Settings["Domain"].Value = domain;
                hasUpdate = true;
            }
            if (domainConstraint != null && domainConstraint != cfg.AppSettings.Settings["DomainConstraint"].Value)
            {
                cfg.AppSettings.Settings["DomainConstraint"].Value = domainConstraint;
                hasUpdate = true;
            }
            if (installEnabled != null && installEnabled!= cfg.AppSettings.Settings["InstallEnabled"].Value)
            {
                cfg.AppSettings.Settings["InstallEnabled"].Value = installEnabled;
                hasUpdate = true;
            }
            if (connectionSettiongs != null)
            {
                // A fresh "Default" entry copies only the connection string and provider. It is
                // removed and then added again so the collection ends up holding the passed values
                // under that name.
                ConnectionStringSettings setting = new ConnectionStringSettings();
                setting.Name = "Default";
                setting.ConnectionString = connectionSettiongs.ConnectionString;
                setting.ProviderName = connectionSettiongs.ProviderName;

                cfg.ConnectionStrings.ConnectionStrings.Remove(setting);
                cfg.ConnectionStrings.ConnectionStrings.Add(setting);
                hasUpdate = true;

            }

            if (hasUpdate)
            {
                // Only modified sections are written back.
                cfg.Save(ConfigurationSaveMode.Modified);
                // Saving through the configuration API does not restart the application on Mono.
                CommonHelper.RestartApplication();
            }
            else
            {
                cfg = null;
            }
            return hasUpdate;
        }

        #region 配置文件升级

        /// <summary>
        /// Each block reads one file and inserts missing elements as empty tags after a known
        /// sibling tag. It writes the file back only when a check found something missing;
        /// updateConfig is false exactly when a write is needed.
        /// </summary>
        private void UpdateConfigProc()
        {
            //升级process
            bool updateConfig = true;
            string str = IOHelper.ReadFile("/config/system.config", "UTF-8");
            // If the anchor tag is absent too, Replace changes nothing, yet the unchanged text is
            // still written back.
            if (str.IndexOf("</passwordRegex>") < 0)
            {
                updateConfig = false;
                str = str.Replace("</timestampInterval>", "</timestampInterval>\r\n<passwordRegex></passwordRegex>");
            }
            if (str.IndexOf("</adminDomain>") < 0)
            {
                updateConfig = false;
                str = str.Replace("</adminPath>", "</adminPath>\r\n<adminDomain></adminDomain>");
            }
            if (str.IndexOf("</crossDomain>") < 0)
            {
                updateConfig = false;
                str = str.Replace("</adminIPLimit>", "</adminIPLimit>\r\n<crossDomain></crossDomain>");
            }
            if (str.IndexOf("</intranetAddress>") < 0)
            {
                updateConfig = false;
                str = str.Replace("</adminAuthenticationCode>", "</adminAuthenticationCode>\r\n<intranetAddress></intranetAddress>");
            }
            // Anchored on </intranetAddress>, which the step above may have just inserted, so this
            // check must stay after it.
            if (str.IndexOf("</redisHost>") < 0)
            {
                updateConfig = false;
                str = str.Replace("</intranetAddress>", "</intranetAddress>\r\n<redisHost></redisHost>");
            }
            // Uses the same anchor as intranetAddress. When both are missing, this element lands
            // directly after </adminAuthenticationCode>, ahead of intranetAddress.
            if (str.IndexOf("</loginBase64Encrypt>") < 0)
            {
                updateConfig = false;
                str = str.Replace("</adminAuthenticationCode>", "</adminAuthenticationCode>\r\n<loginBase64Encrypt></loginBase64Encrypt>");
            }
            if (str.IndexOf("</resourceCacheMinutes>") < 0)
            {
                updateConfig = false;
                str = str.Replace("</tableCacheMinutes>", "</tableCacheMinutes>\r\n<resourceCacheMinutes></resourceCacheMinutes>");
            }
            if (!updateConfig)
            {
                IOHelper.UpdateFile("/config/system.config", str);
            }

            updateConfig = true;
            str = IOHelper.ReadFile("/config/Email.config", "UTF-8");
            // Only the title tag is checked, but the title and content elements are inserted
            // together.
            if (str.IndexOf("</validateCodeEmailTitle>") < 0)
            {
                updateConfig = false;
                str = str.Replace("</sign>", "</sign>\r\n<validateCodeEmailTitle></validateCodeEmailTitle><validateCodeEmailContent></validateCodeEmailContent>");
            }
            if (!updateConfig)
            {
                IOHelper.UpdateFile("/config/Email.config", str);
            }

            updateConfig = true;
            str = IOHelper.ReadFile("/config/Sms.config", "UTF-8");
            if (str.IndexOf("</validateCodeTemplate>") < 0)
            {
                updateConfig = false;
                str = str.Replace("</signName>", "</signName>\r\n<validateCodeTemplate></validateCodeTemplate>");
            }
            if (!updateConfig)
            {
                IOHelper.UpdateFile("/config/Sms.config", str);
            }

            updateConfig = true;
            str = IOHelper.ReadFile("/config/File.config", "UTF-8");
            if (str.IndexOf("</uploadUserLevel>") < 0)
            {
                updateConfig = false;
                // Unlike the other inserted elements, this one gets a default value of 1.
                str = str.Replace("</canReadExt>", "</canReadExt>\r\n<uploadUserLevel>1</uploadUserLevel>");
            }
            if (str.IndexOf("</blackUploadExt>") < 0)
            {
                updateConfig = false;
                str = str.Replace("</canUploadExt>", "</canUploadExt>\r\n<blackUploadExt></blackUploadExt>");
            }
            if (!updateConfig)
            {
                IOHelper.UpdateFile("/config/File.config", str);
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// Fills placeholders in configTemplate.txt and overwrites UeditorConfig.json, so edits
        /// made by hand to the JSON are lost on each save.
        /// </summary>
        private void UpdateEditorJson(EditorConfig editorConfig)
        {
            string editorStr = IOHelper.ReadFile("/Incs/UEditor/net/configTemplate.txt", "UTF-8");

            //图片			
            string imageAllowFiles = editorConfig.ImageExt.Format<string>("");
            int imageMaxSize = editorConfig.ImageMaxSize;
            // Turns a comma list into quoted JSON array items; for example ".png,.jpg" becomes
            // "\".png\",\".jpg\"". An empty list yields "\"\"", a single empty item.
            imageAllowFiles = "\"" + string.Join("\",\"", imageAllowFiles.Split(',')) + "\"";

            //视频
            string videoAllowFiles = editorConfig.MediaExt.Format<string>("");
            int videoMaxSize = editorConfig.MediaMaxSize;
            videoAllowFiles = "\"" + string.Join("\",\"", videoAllowFiles.Split(',')) + "\"";

            //文件
            string fileAllowFiles = editorConfig.FileExt.Format<string>("");
            int fileMaxSize = editorConfig.FileMaxSize.Format<int>("");
            fileAllowFiles = "\"" + string.Join("\",\"", fileAllowFiles.Split(',')) + "\"";

            // Each size is multiplied by 1024 before it is inserted; for example an ImageMaxSize
            // of 2048 becomes 2097152.
            editorStr = editorStr.Replace("{imageMaxSize}", (imageMaxSize * 1024).ToString());
            editorStr = editorStr.Replace("{imageAllowFiles}", imageAllowFiles);
            editorStr = editorStr.Replace("{videoMaxSize}", (videoMaxSize * 1024).ToString());
            editorStr = editorStr.Replace("{videoAllowFiles}", videoAllowFiles);
            editorStr = editorStr.Replace("{fileMaxSize}", (fileMaxSize * 1024).ToString());
            editorStr = editorStr.Replace("{fileAllowFiles}", fileAllowFiles);

            IOHelper.UpdateFile("/Config/UeditorConfig.json", editorStr);
        }

        /// <summary>
        /// Only the secret is examined. It returns true just for a length of exactly 28, while
        /// lengths 18, 27 or 30 all return false. The secret must not be null.
        /// </summary>
        public static bool CheckAccessKey(string accessKeyId, string accessKeySecret)
        {
            TipsInfo t = new TipsInfo();
            if (accessKeySecret.Length == 18 || accessKeySecret.Length == 28)
            {
                if (accessKeySecret.Length >= 28)
                {
                    return true;
                }
            }
            return false;
        }

        internal static string DesDecryptHttpPackage(string httpPackag)
        {
            SystemConfig systemConfig = SystemConfig.Get();
            // The fallback key is the domain as formatted by DomainFormat(false), so it only works
            // if the sender derives its key the same way.
            string domain = systemConfig.Domain.DomainFormat(false);
            string accessKeyId = systemConfig.AccessKeyId;

            string accessKeySecret = systemConfig.AccessKeySecret;
            if (string.IsNullOrEmpty(accessKeySecret))
            {
                accessKeySecret = domain;
            }
            // The MD5 of the secret, or of the domain, becomes the DES key handed to
            // EncryptHelper.DesDecrypt.
            accessKeySecret = EncryptHelper.MD5(accessKeySecret);
            return EncryptHelper.DesDecrypt(httpPackag, accessKeySecret);
        }
        #endregion

    }
}
