/*
 * Gathers site-wide static helpers: IP and AJAX checks, upload file name and password checks, the
 * version stored in an XML config, and pushing or deleting attachments on FTP, Aliyun OSS or Qiniu
 * storage according to a RemoteAttachmentConfig. PushRemoteFile and DeleteRemoteFile branch on the
 * config Type, build a client for that backend and walk the given site-relative paths. Each path
 * becomes an object key by dropping its first character. Exceptions thrown during that backend
 * work come back as a TipsInfo with State 0 and a message. The only state kept between calls is
 * the lazily loaded domain-mapping list; other settings are read on each call through
 * FileSecurityConfig.Get and SystemConfig.Get.
 */
using Aliyun.OSS;
using ValsaLia.Utils;
using Qiniu.Http;
using Qiniu.Storage;
using Qiniu.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;

namespace ValsaLia.Common
{
    /// <summary>
    /// 整站通用辅助工具
    /// </summary>
    public class CommonHelper
    {
        /// <summary>
        /// Filled on the first GetDomainMappings call and then returned as-is, so the mapping file
        /// is read at most once per load unless deserialization yields null.
        /// </summary>
        private static List<DomainMapping> _domainMappings;//域名映射

        /// <summary>
        /// 获取新的GUID
        /// </summary>
        public static string NewGuid()
        {
            // The "N" format gives 32 hex digits with no hyphens or braces, so the value can be
            // used directly in file names and keys.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 是不是内网IP
        /// </summary>
        /// <returns></returns>
        public static bool IsInternalIp(string str)
        {
            string[] rxs = new string[]
            {
                @"^127[.]\d{1,3}[.]\d{1,3}[.]\d{1,3}$",
                @"^10[.]\d{1,3}[.]\d{1,3}[.]\d{1,3}$",
                @"^172[.]((1[6-9])|(2\d)|(3[01]))[.]\d{1,3}[.]\d{1,3}$",
                @"^192[.]168[.]\d{1,3}[.]\d{1,3}$",
            };
            foreach (string s in rxs)
            {
                // A null input is tested as an empty string, which matches no pattern, so null
                // gives false instead of throwing.
                if (Regex.IsMatch(str ?? "", s))
                {
                    return true;
                }
            }
            return false;
        }

        #region 检查文件上传类型，黑名单，白名单
        /// <summary>
        /// 是否可以上传的文件类型
        /// </summary>
        /// <returns></returns>
        public static bool IsCanUploadExt(string fileName)
        {
            //不能超过目录长度
            string fileNameOutExt = System.IO.Path.GetFileNameWithoutExtension(fileName);
            // Path.GetExtension includes the leading dot, for example ".jpg", and returns an empty
            // string when the name has no extension.
            string fileInfoExt = System.IO.Path.GetExtension(fileName);
            // The whole base name is searched for the ";", "0x00" and "％00" markers.
            if (fileNameOutExt.IndexOf(";") >= 0 || fileNameOutExt.IndexOf("0x00") >= 0 || fileNameOutExt.IndexOf("％00") >= 0)
            {
                return false;
            }
            // A name without an extension becomes ".", which is accepted only if the whitelist
            // holds a bare "." entry.
            if (!fileInfoExt.StartsWith("."))
            {
                fileInfoExt = "." + fileInfoExt;
            }
            //获取配置
            FileSecurityConfig fileSecurityConfig = FileSecurityConfig.Get();
            //过滤掉黑名单中的类型
            string blackUploadExt = fileSecurityConfig.BlackUploadExt;
            // An empty blacklist setting splits into one empty entry, which never equals an
            // extension that starts with a dot, so nothing is blocked.
            if (string.IsNullOrEmpty(blackUploadExt))
            {
                blackUploadExt = "";
            }
            // Entries are written comma-separated with or without the dot; "exe,.bat" normalises
            // to ".exe" and ".bat" so they compare like GetExtension output.
            string[] blackList = blackUploadExt.Split(',');
            for (int i = 0; i < blackList.Length; i++)
            {
                string item = blackList[i];
                if (!string.IsNullOrEmpty(item) && !item.StartsWith("."))
                {
                    blackList[i] = "." + item;
                }
            }
            // The blacklist is checked first, so an extension listed in both lists is rejected.
            if (blackList.Contains(fileInfoExt, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }
            //允许的类型
            string canUpload = fileSecurityConfig.CanUploadExt;
            if (string.IsNullOrEmpty(canUpload))
            {
                canUpload = "";
            }
            string[] whiteList = canUpload.Split(',');
            for (int i = 0; i < whiteList.Length; i++)
            {
                string item = whiteList[i];
                if (!string.IsNullOrEmpty(item) && !item.StartsWith("."))
                {
                    whiteList[i] = "." + item;
                }
            }
            // Matching ignores case, so "photo.JPG" passes when "jpg" is listed; an empty
            // CanUploadExt setting lets nothing through.
            if (whiteList.Contains(fileInfoExt, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 验证是否符合密码强度
        /// </summary>
        /// <param name="password"></param>
        /// <param name="passwordRegex"></param>
        /// <returns></returns>
        public static bool PasswordIsSecurity(string password, string passwordRegex = null)
        {
            bool isSecurity = true;
            // Only null triggers the configured pattern; an explicit empty string skips both the
            // config lookup and the regex check, so any non-empty password passes.
            if (passwordRegex == null)
            {
                SystemConfig systemConfig = SystemConfig.Get();
                passwordRegex = systemConfig.PasswordRegex;
            }
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            // Line breaks are stripped before matching, so "ab\r\ncd" is checked as "abcd".
            password = password.Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
            //对密码的正则强度进行判断
            if (!string.IsNullOrEmpty(passwordRegex))
            {
                // IgnorePatternWhitespace makes literal spaces in the configured pattern
                // meaningless, so a pattern that must match a space has to escape it.
                Regex rx = new Regex(passwordRegex, RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
                isSecurity = rx.IsMatch(password);
            }
            return isSecurity;
        }
        #endregion

        #region 版本判定逻辑
        /// <summary>
        /// 从当前系统中获取版本号
        /// </summary>
        public static string GetCurrentVersion(bool cache = true)
        {
            // The cache flag is passed through to XmlHelper; pass false to read the file again,
            // for example right after UpdateCurrentVersion.
            return XmlHelper.NodeValue("/configuration/version", "/Config/Version.config", cache);
        }
        /// <summary>
        /// 更新当前版本
        /// </summary>
        public static void UpdateCurrentVersion(string version)
        {
            XmlHelper.UpdateNodeValue("/configuration/version", version, "/Config/Version.config");
        }
        #endregion

        #region 获取包装后的工具
        //获得阿里云OSS接口
        private static OssClient GetAliyunOssClient(RemoteAttachmentConfig remoteAttachmentConfig)
        {
            string endPoint = remoteAttachmentConfig.EndPoint;
            string accessKeyId = remoteAttachmentConfig.AccessKeyId;
            string accessKeySecret = remoteAttachmentConfig.AccessKeySecret;
            string bucketName = remoteAttachmentConfig.BucketName;
            // A new client is built from the config on each call; the bucket name is supplied
            // separately on each operation.
            OssClient ossClient = new OssClient(endPoint, accessKeyId, accessKeySecret);
            return ossClient;
        }
        //获得七牛的区域
        private static Zone GetQiniuZone(string region)
        {
            // A null region throws here; inside PushRemoteFile and DeleteRemoteFile that exception
            // is caught and returned as the TipsInfo message.
            region = region.ToLower();
            switch (region)
            {
                case "z0":
                    return Zone.ZONE_CN_East;
                case "z1":
                    return Zone.ZONE_CN_North;
                case "z2":
                    return Zone.ZONE_CN_South;
                case "as0":
                    return Zone.ZONE_AS_Singapore;
                case "na0":
                    return Zone.ZONE_US_North;
                default:
                    // Unrecognised codes fall back to the same zone as "z2".
                    return Zone.ZONE_CN_South;
            }
        }
        #endregion

        #region 上传文件到远程主机
        /// <summary>
        /// 根据配置推送文件到远程服务器
        /// </summary>
        /// <param name="remoteAttachmentConfig"></param>
        /// <param name="localPaths"></param>
        /// <param name="originalFilenames">附件的原文件名称，为了避免中文问题，用来修改OSS系统的ContentType</param>
        /// <returns></returns>
        public static TipsInfo PushRemoteFile(RemoteAttachmentConfig remoteAttachmentConfig, string[] localPaths, string[] originalFilenames)
        {
            TipsInfo tipsInfo = new TipsInfo();
            // With no remote storage configured the TipsInfo comes back untouched and local files
            // are left in place.
            if (remoteAttachmentConfig.Type == RemoteAttachmentTypeEnum.NoRemote)
            {
                return tipsInfo;
            }
            try
            {
                //Ftp和Httpd服务器只用推送
                if (remoteAttachmentConfig.Type == RemoteAttachmentTypeEnum.Ftp)
                {
                    // FTP uses each site-relative path as both local source and remote target, and
                    // passes RemoveLocal so the helper can delete the local copy.
                    FtpHelper ftpHelper = new FtpHelper(remoteAttachmentConfig.FtpServer, remoteAttachmentConfig.FtpUsername, remoteAttachmentConfig.FtpPassword, remoteAttachmentConfig.FtpRootPath, remoteAttachmentConfig.FtpUsePassive, remoteAttachmentConfig.Timeout);
                    foreach (string path in localPaths)
                    {
                        if (path.IsFile())
                            ftpHelper.Push(path, path, remoteAttachmentConfig.RemoveLocal);
                    }
                }
                else if (remoteAttachmentConfig.Type == RemoteAttachmentTypeEnum.AliyunOSS)
                {
                    // The loop index pairs each local path with the entry at the same position in
                    // originalFilenames, so that array must be at least as long as localPaths.
                    int i = 0;//用来找到原始文件名称
                    OssClient ossClient = GetAliyunOssClient(remoteAttachmentConfig);
                    string contentType = "";
                    foreach (string path in localPaths)
                    {
                        string originalFilename = originalFilenames[i];
                        if (path.IsFile())
                        {
                            ObjectMetadata objectMetadata = new ObjectMetadata();
                            contentType = IOHelper.GetContentType(Path.GetExtension(path));
                            objectMetadata.ContentType = contentType;
                            // Only files whose extension maps to the generic
                            // application/octet-stream type get a Content-Disposition with the
                            // original name, so downloads keep a readable file name.
                            if (!string.IsNullOrEmpty(originalFilename) && contentType.Equals("application/octet-stream"))
                            {
                                objectMetadata.ContentDisposition = "attachment;filename=" + originalFilename;
                            }
                            // A path such as "/upload/a.jpg" becomes key "upload/a.jpg"; the path
                            // is expected to begin with a slash.
                            string key = path.Substring(1);//要去掉第一个/
                            string filename = IOHelper.MapPath(path);
                            ossClient.PutObject(remoteAttachmentConfig.BucketName, key, filename, objectMetadata);//不用包称从本地推送
                        }
                        i++;
                    }
                }
                else if (remoteAttachmentConfig.Type == RemoteAttachmentTypeEnum.QiniuOSS)
                {
                    int i = 0;
                    #region 七牛设置
                    // The upload token is built once for the whole batch and is valid for 3600
                    // seconds from this point.
                    Mac mac = new Mac(remoteAttachmentConfig.AccessKeyId, remoteAttachmentConfig.AccessKeySecret);
                    string bucket = remoteAttachmentConfig.BucketName;
                    //存储相关的设置
                    PutPolicy putPolicy = new PutPolicy();
                    putPolicy.Scope = bucket;
                    putPolicy.SetExpires(3600);
                    String jstr = putPolicy.ToJsonString();
                    string token = Qiniu.Util.Auth.CreateUploadToken(mac, jstr);
                    //文件上传相关的配置
                    Config config = new Config();
                    config.Zone = GetQiniuZone(remoteAttachmentConfig.Region);
                    //是否使用https域名
                    config.UseHttps = true;
                    //上传是否使用cdn加速
                    config.UseCdnDomains = true;
                    //设置断点续传时的分块大小
                    config.ChunkSize = ChunkUnit.U512K;
                    #endregion
                    // Unlike the other backends, no IsFile check is made here, so every path is
                    // sent to the uploader.
                    foreach (string path in localPaths)
                    {
                        string key = path.Substring(1);//要去掉第一个/
                        string filename = IOHelper.MapPath(path);
                        FormUploader target = new FormUploader(config);
                        HttpResult result = target.UploadFile(filename, key, token, null);
                        // The first non-200 response stops the batch: later paths are not
                        // uploaded, local copies are removed if RemoveLocal is set, and the
                        // response text becomes the message.
                        if (result.Code != 200)
                        {
                            UploadCallBack(remoteAttachmentConfig, localPaths);
                            tipsInfo.State = 0;
                            tipsInfo.Msg = result.Text;
                            return tipsInfo;
                        }
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and every local file in the batch is deleted, whether or not
                // RemoveLocal is set.
                tipsInfo.Msg = ex.Message;
                tipsInfo.State = 0;
                //将异常写入日志
                LogHelper.SaveLog(WebLogTypeEnum.Error, ex.Message);
                //老套路，出现问题后本地删除
                foreach (string path in localPaths)
                {
                    if (path.IsFile())
                        IOHelper.DelFile(path);
                }
            }
            // Runs after a completed batch and also after a caught exception, in which case the
            // files are usually already gone and IsFile skips them.
            UploadCallBack(remoteAttachmentConfig, localPaths);
            return tipsInfo;
        }
        /// <summary>
        /// 上传之后的操作
        /// </summary>
        /// <param name="remoteAttachmentConfig"></param>
        /// <param name="localPaths"></param>
        private static void UploadCallBack(RemoteAttachmentConfig remoteAttachmentConfig, string[] localPaths)
        {
            // Keeps local copies unless the config asks for removal; callers that still need the
            // files afterwards depend on this flag.
            if (remoteAttachmentConfig.RemoveLocal)
            {
                foreach (string path in localPaths)
                {
                    if (path.IsFile())
                        IOHelper.DelFile(path);
                }
            }
        }
        #endregion
        
        #region 域名映射关系的文件
        /// <summary>
        /// 获得域名映射的文件
        /// </summary>
        /// <returns></returns>
        public static List<DomainMapping> GetDomainMappings()
        {
            // Later calls return the same list instance, so changes a caller makes to it are seen
            // by every other caller.
            if (_domainMappings != null)
            {
                return _domainMappings;
            }
            // Set before the file check so a missing file leaves a cached empty list, and a file
            // added later is not picked up.
            _domainMappings = new List<DomainMapping>();
            string mappingFile = "Config/DomainMapping.json";
            if (IOHelper.FileIsExists(mappingFile))
            {
                // If the JSON deserializes to null the field stays null, and the next call tries
                // the file again.
                _domainMappings = JsonHelper.DeserializeObject<List<DomainMapping>>(IOHelper.ReadFile(mappingFile, "UTF-8"));
            }
            return _domainMappings;
        }
        #endregion

        #region 删除远程文件
        /// <summary>
        /// 删除远程服务器文件
        /// </summary>
        /// <param name="remoteAttachmentConfig"></param>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static TipsInfo DeleteRemoteFile(RemoteAttachmentConfig remoteAttachmentConfig, params string[] paths)
        {
            TipsInfo tipsInfo = new TipsInfo();
            // With no remote storage configured nothing is deleted and the default TipsInfo is
            // returned.
            if (remoteAttachmentConfig.Type == RemoteAttachmentTypeEnum.NoRemote)
            {
                return tipsInfo;
            }
            try
            {
                if (remoteAttachmentConfig.Type == RemoteAttachmentTypeEnum.Ftp)
                {
                    FtpHelper ftpHelper = new FtpHelper(remoteAttachmentConfig.FtpServer, remoteAttachmentConfig.FtpUsername, remoteAttachmentConfig.FtpPassword, remoteAttachmentConfig.FtpRootPath, remoteAttachmentConfig.FtpUsePassive, remoteAttachmentConfig.Timeout);
                    foreach (string path in paths)
                    {
                        // Only files that exist on the FTP server are deleted, so paths already
                        // removed are skipped without error.
                        if (path.IsFile() && ftpHelper.IsFileExist(path))
                        {
                            ftpHelper.DeleteFile(path);
                        }
                    }
                }
                else if (remoteAttachmentConfig.Type == RemoteAttachmentTypeEnum.AliyunOSS)
                {
                    OssClient ossClient = GetAliyunOssClient(remoteAttachmentConfig);
                    foreach (string path in paths)
                    {
                        if (path.IsFile())
                        {
                            // The key is built the same way as on upload, so deletes hit the
                            // objects PushRemoteFile created.
                            string key = path.Substring(1);//要去掉第一个/
                            ossClient.DeleteObject(remoteAttachmentConfig.BucketName, key);
                        }
                    }
                }
                else if (remoteAttachmentConfig.Type == RemoteAttachmentTypeEnum.QiniuOSS)
                {
                    #region 七牛设置
                    Mac mac = new Mac(remoteAttachmentConfig.AccessKeyId, remoteAttachmentConfig.AccessKeySecret);
                    //文件上传相关的配置
                    Config config = new Config();
                    config.Zone = GetQiniuZone(remoteAttachmentConfig.Region);
                    config.UseHttps = true;
                    config.UseCdnDomains = true;
                    // No upload token is needed here; the manager signs its requests with the same
                    // key pair.
                    BucketManager bucketManager = new BucketManager(mac, config);
                    #endregion
                    foreach (string path in paths)
                    {
                        if (path.IsFile())
                        {
                            string key = path.Substring(1);//要去掉第一个/
                            bucketManager.Delete(remoteAttachmentConfig.BucketName, key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The first exception ends the loop, so later paths are not deleted; unlike
                // PushRemoteFile, nothing is logged.
                tipsInfo.Msg = ex.Message;
                tipsInfo.State = 0;
            }
            return tipsInfo;
        }
        #endregion

        /// <summary>
        /// 获得客每端IP
        /// </summary>
        /// <returns></returns>
        public static string ClientIP()
        {
            // Outside an HTTP request, such as a background task, the loopback address is
            // returned.
            if (HttpContext.Current == null)
            {
                return "127.0.0.1";
            }
            return StringHelper.GetClientIP();
        }


        /// <summary>
        /// 通过重启IIS进行网站的重启
        /// </summary>
        public static void RestartApplication()
        {
            // Touching Web.config makes ASP.NET notice a configuration change and recycle the
            // application.
            File.SetLastWriteTime(IOHelper.MapPath("/Web.config"), DateTime.Now);
            // Mono does not recycle on that change, so the application is unloaded too, once the
            // current answer has been sent.
            System.Threading.Tasks.Task.Delay(1000).ContinueWith(t => HttpRuntime.UnloadAppDomain());
        }

        /// <summary>
        /// 获得严格的自定义程序集
        /// </summary>
        /// <returns></returns>
        public static Assembly[] GetCustomAAssembly()
        {
            // Dynamic assemblies are skipped first because reading CodeBase on them throws. The
            // rest are kept if the name contains "ValsaLia." or the load path contains
            // App_Data\Bin.
            return AppDomain.CurrentDomain.GetAssemblies().Where(c => !c.IsDynamic).Where(c => c.FullName.Contains("ValsaLia.") || c.CodeBase.Contains(@"App_Data\Bin")).ToArray();
        }

        /// <summary>
        /// 签名
        /// </summary>
        public static string GetSignString(string str, string screctKey)
        {
            // Produces an HMAC-SHA1 signature of str keyed with screctKey; the output encoding is
            // set by the signer.
            ISigner signer = new HmacSha1();
            return signer.SignString(str, screctKey);

        }

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string DesEncrypt(string str)
        {
            // Despite the name, this calls EncryptHelper.AesEncrypt with the SecretKey from
            // SystemConfig, so output only decrypts while that key is unchanged.
            return EncryptHelper.AesEncrypt(str, SystemConfig.Get().SecretKey, true);
        }

        /// <summary>
        /// 解密字符串，从加密结果中读取字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string DesDecrypt(string str)
        {
            // Must use the same SecretKey that DesEncrypt used; a changed key makes earlier values
            // unreadable.
            return EncryptHelper.AesDecrypt(str, SystemConfig.Get().SecretKey, true);
        }

        /// <summary>
        /// 判断是不是Ajax请求方式
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static bool IsAjaxRequest(HttpRequestBase request)
        {

            // Any value counts, even an empty one; only a missing header gives false.
            string xReq = request.Headers["X-Requested-With"];
            // Only the X-Requested-With header marks AJAX. Browsers also send Origin with an
            // ordinary form post, so Origin says nothing here.
            if (xReq != null)
            {
                return true;
            }
            return false;
        }
    }
}
