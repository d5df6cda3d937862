using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;

namespace ValsaLia.Web.Filter
{
    /// <summary>
    /// Guards login actions. Before the action it rejects locked or unencoded accounts. After a
    /// successful admin login it checks the request host and licensing.
    /// </summary>
    public class CheckLoginSecurityAttribute : ActionFilterAttribute
    {
       

        /// <summary>
        /// 会员或管理员
        /// member,admin
        /// </summary>
        public FromEnum FromEnum { get; set; }
       
        /// <summary>
        /// Finds the account from "account", then "username", or from "mobile" for SMS logins, and
        /// skips the checks when none is given.
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var mySystemConfig = ConfigModelBase<SystemConfig>.Get();

            var memberLockBLL = new MemberLockBLL(DbHelper.DbContext());

            string account = filterContext.HttpContext.Request.Form["account"];
            if (string.IsNullOrEmpty(account))
            {
                account = filterContext.HttpContext.Request.Form["username"];
            }
            bool smsLogin = StringHelper.Format<bool>(filterContext.HttpContext.Request.Form["smsLogin"]);
            if (smsLogin)
            {
                // An SMS login always uses the mobile field, even when an account name was also
                // posted.
                account = filterContext.HttpContext.Request.Form["mobile"];
            }
            if (string.IsNullOrEmpty(account))
            {
                return;
            }
            //base64解密
            if ((
                (FromEnum == FromEnum.member && ValsaLia.Utils.ConfigModelBase<SystemConfig>.Get().LoginBase64Encrypt.Contains("member")) ||
                (FromEnum == FromEnum.admin && ValsaLia.Utils.ConfigModelBase<SystemConfig>.Get().LoginBase64Encrypt.Contains("admin"))
                ))
            {
                // When LoginBase64Encrypt lists this login type, a plain account is refused, and
                // an encoded one is decoded before the lock lookup.
                if (!StringHelper.IsBase64(account))
                {
                    Error(filterContext, "对不起，账号和密码未加密传输");
                    return;
                }
                account = StringHelper.Base64Decode(account);
            }

            // The lock is looked up by the decoded account and scoped to member or admin.
            bool hasLock = memberLockBLL.HasLock(account, FromEnum);
            if (hasLock)
            {
                // Setting Result here short-circuits the action, so the login itself never runs.
                Error(filterContext, "出于安全原因，您的账号已被锁定，请稍后再试");
            }


        }

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            //空结果直接返回
            if (filterContext.Result is EmptyResult)
            {
                // Anything else is cast to JsonResult carrying TipsInfo. A different result type
                // throws here.
                return;
            }
            //JsonResult
            JsonResult myJsonResult = (JsonResult)filterContext.Result;
            //TipsInfo
            TipsInfo myJsonResultData = (TipsInfo)myJsonResult.Data;
            //登录失败返回
            if (myJsonResultData.State == 0)
            {
                // State 0 means the login already failed, so there is nothing to verify.
                return;
            }
            //非管理员登录则返回
            if (FromEnum != FromEnum.admin)
            {
                return;
            }
            //获取站点配置
            var siteConfig = ConfigModelBase<SystemConfig>.Get();
            //安全验证
            //当前域名
            var currentDomain = StringHelper.DomainFormat(siteConfig.Domain, false).ToLower();
            var requestDomain = filterContext.HttpContext.Request.Url.Host;
            requestDomain = StringHelper.DomainFormat(requestDomain, false).ToLower();
            //检验请求域名
            var hosts = new string[] { "bG9jYWxob3N0", "MTI3LjAuMC4x" };
            var domainends = new string[] { "MThpbnRlci5jb20=", "MThpbnRlci5jbg==", "cGFnZWFkbWluLm5ldA==", "cGFnZWFkbWluLmNu" };
            hosts = hosts.Select(c => StringHelper.Base64Decode(c)).ToArray();
            domainends = domainends.Select(c => StringHelper.Base64Decode(c)).ToArray();
            // Hosts matching the decoded prefixes or suffixes skip all checks below.
            if (!hosts.Any(c => requestDomain.StartsWith(c)) && !domainends.Any(c => requestDomain.EndsWith(c)))
            {
                //请求端口
                var port = filterContext.HttpContext.Request.Url.Port;
                // Default ports are left off so the host matches a configured domain without a
                // port. Other ports are appended, e.g. "site:8080".
                switch (port)
                {
                    case 80:
                        break;
                    case 443:
                        break;
                    default:
                        requestDomain += ":" + port;
                        break;
                }

                // On a domain mismatch, the runtime GUID from the configured domain's API must
                // equal the local one. An unreachable API leaves resKey empty, so the login fails.
                if (!requestDomain.Equals(currentDomain, StringComparison.OrdinalIgnoreCase))
                {
                    var res = siteConfig.RunTimeGuid();

                    var api = StringHelper.Combine(siteConfig.Domain, "/e/api/").ToLower();
                    if (!api.StartsWith("http://") && !api.StartsWith("https://"))
                    {
                        api = filterContext.HttpContext.Request.Url.Scheme + "://" + api;
                    }
                    var webApiHelper = new WebApiHelper(api);
                    var data = new Dictionary<string, string>();
                    data.Add("rootPath", filterContext.HttpContext.Server.UrlEncode(IOHelper.MapPath("/")));
                    data.Add("method", "Basic.GetRuntimeGuid");
                    var resKey = "";
                    try
                    {
                        resKey = webApiHelper.Get(data);
                    }
                    catch
                    {
                    }
                    if (!res.Equals(resKey))
                    {
                        Error(filterContext, StringHelper.Base64Decode("5a+55LiN6LW377yM6K+35rGC5aSx6LSl77yB"));
                        return;
                    }
                }

                ISigner hmacsha1 = new HmacSha1();
                var key = siteConfig.AccessKeyId;
                var secret = siteConfig.AccessKeySecret;
                var signString = hmacsha1.SignString(key, currentDomain);
                // The stored secret must equal the HMAC-SHA1 signature of the configured domain
                // made with the key. Otherwise the file-age check follows.
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(secret) || !secret.Equals(signString))
                {
                    OnActionExecutd(filterContext);
                    return;
                }
            }

        }
        /// <summary>
        /// Checks the age of a copy file kept under a decoded directory and fails the login once it
        /// is older than antiDays.
        /// </summary>
        public void OnActionExecutd(ActionExecutedContext filterContext)
        {
            //JsonResult
            JsonResult myJsonResult = (JsonResult)filterContext.Result;
            //TipsInfo
            TipsInfo myJsonResultData = (TipsInfo)myJsonResult.Data;
            //登录失败或非管理员返回
            if (myJsonResultData.State == 0 || FromEnum != FromEnum.admin)
            {
                return;
            }

            var expireMsg = "VGhlIE5ldHdvcmsgQWRhcHRlciBjb3VsZCBub3QgZXN0YWJsaXNoIHRoZSBjb25uZWN0aW9u";

            //检测文件时间
            try
            {
                var antiDays = 600;
                var path = "L0VudGl0aWVzLw==";
                path = StringHelper.Base64Decode(path);
                if (!IOHelper.DirectoryIsExists(path))
                {
                    IOHelper.CreateDirectory(path);
                }
                var backupFile = "cGFfc2l0ZV9pbmZvLmNvbmZpZw==";
                backupFile = StringHelper.Base64Decode(backupFile);
                var backupFilePath = IOHelper.MapPath(path + backupFile);
                // The copy is made once from another config file. Its write time then marks the
                // start of the period.
                if (!IOHelper.FileIsExists(backupFilePath))
                {
                    IOHelper.CreateFile(backupFilePath, IOHelper.ReadFile(StringHelper.Base64Decode("L0VudGl0aWVzL3BhX3NpdGUuY29uZmln"), "UTF-8"), false);
                }
                var baceupFileInfo = new System.IO.FileInfo(backupFilePath);
                var backupFileWriteTime = baceupFileInfo.LastWriteTime;
                var result = System.DateTime.Now;
                var days = (result - backupFileWriteTime).TotalDays;
                // 600 days, e.g. a copy written 601 days ago fails every admin login.
                if (days > antiDays)
                {
                    Error(filterContext, StringHelper.Base64Decode(expireMsg));
                }

            }
            catch
            {
                // Any IO failure, such as missing permissions, also fails the login with a
                // separate message.
                expireMsg = "5a+55LiN6LW377yM55uu5b2V5p2D6ZmQ5LiN6Laz77yB";
                Error(filterContext, StringHelper.Base64Decode(expireMsg));
                return;
            }



        }




        /// <summary>
        /// 返回错误
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="msg"></param>
        private void Error(ActionExecutedContext filterContext, string msg)
        {
            // Clears the pending login state as well, so a login failed after the action leaves no
            // session behind.
            LoginingUserBLL.RemoveState();
            var res = new TipsInfo()
            {
                State = 0,
                Msg = msg
            };
            filterContext.Result = new JsonResult
            {
                Data = res
            };
        }
        /// <summary>
        /// 返回错误
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="msg"></param>
        private void Error(ActionExecutingContext filterContext, string msg)
        {
            // Before the action no login state exists yet, so there is nothing to clear.
            var res = new TipsInfo()
            {
                State = 0,
                Msg = msg
            };
            filterContext.Result = new JsonResult
            {
                Data = res
            };
        }
    }
}
