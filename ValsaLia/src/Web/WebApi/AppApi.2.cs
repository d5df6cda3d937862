/*
 * Exposes static handlers, marked with the WebApi attribute, that install a plugin from posted
 * data and report a plugin's version or description from the query string. Each handler reads its
 * values by key from the request and hands them to business-layer classes, then returns a string.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System;
using System.Web;
using System.Web.Security;
using System.Collections.Specialized;

namespace ValsaLia.Web.WebApi
{
    public class AppApi
    {
        /// <summary>
        /// 应用程序的安装
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("App.Install", "post", true, "应用安装Api,Post请求，参数:name(英文名)等信息")]
        public static string Install(HttpRequestBase requestBase)
        {
            WebApiHelper webApiHelper = new WebApiHelper();
            NameValueCollection nvc = requestBase.Form;
            string name = nvc["name"];
            string title = nvc["title"];
            string author = nvc["author"];
            string httpPackage = nvc["httpPackage"];
            string httpSqlFile = nvc["httpSqlFile"];
            string license = nvc["license"];
            string url = nvc["url"];
            string summary = nvc["summary"];

            // Form fields missing from the post come through as null, and the install is always
            // marked as remote and of type plugin.
            ValsaLia.BLL.AppInstallInfo appInstallInfo = new ValsaLia.BLL.AppInstallInfo();
            appInstallInfo.IsLocalInstall = false;
            appInstallInfo.AppType = "plugin";
            appInstallInfo.Name = name;
            appInstallInfo.Title = title;
            appInstallInfo.Author = author;
            appInstallInfo.HttpPackage = httpPackage;
            appInstallInfo.HttpSqlFile = httpSqlFile;
            appInstallInfo.License = license;
            appInstallInfo.Url = url;
            appInstallInfo.Summary = summary;
            AppInstallBLL appInstallBLL = new AppInstallBLL();
            // PluginManager.PluginInitialize is passed in as a callback for RomoteInstall to use,
            // and the install result is returned serialized as JSON.
            Action<string> pluginInitialize = PluginManager.PluginInitialize;
            var tipsInfo = appInstallBLL.RomoteInstall(appInstallInfo, pluginInitialize);

            var json = tipsInfo.JsonParse();
            return json;

        }

        /// <summary>
        /// 获取应用的版本，注意参数不要加密
        /// </summary>
        [WebApi("App.GetVersion", "get", true, "获取应用的版本Api,get请求，传递参数:name(英文名)")]
        public static string GetVersion(HttpRequestBase requestBase)
        {
            WebApiHelper webApiHelper = new WebApiHelper();
            NameValueCollection nvc = requestBase.QueryString;
            // The key Name is looked up case-insensitively, so a query parameter written as name
            // also matches.
            string name = nvc["Name"];
            // A missing or empty Name returns null before any lookup is made.
            if(string.IsNullOrEmpty(name))
            {
                return null;
            }
            PluginAdminBLL pluginAdminBLL = new PluginAdminBLL();
            return pluginAdminBLL.GetVersion(name, true);
        }


        /// <summary>
        /// 获取应用的描述信息
        /// </summary>
        [WebApi("App.GetAppInfo", "get", true, "获取应用的描述信息，没有安装则返回null,传递参数:name(英文名)")]
        public static string GetAppInfo(HttpRequestBase requestBase)
        {
            NameValueCollection nvc = requestBase.QueryString;
            // Unlike GetVersion there is no empty check here, so a missing Name is passed straight
            // to GetPluginInfo.
            string name = nvc["Name"];
            var pluginInfo = BLL.GetPluginsBLL.GetPluginInfo(name);
            var json = pluginInfo.JsonParse();
            return json;
     
        }
    }
}
