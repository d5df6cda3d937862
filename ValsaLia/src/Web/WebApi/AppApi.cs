/*
 * Exposes static methods tagged with WebApi attributes as named app API calls for install, version
 * lookup and app info. Each method takes the raw request and returns a string, either JSON or the
 * version. Install copies form fields into an AppInstallInfo marked as a remote plugin install. It
 * hands PluginManager.PluginInitialize to the BLL's remote install as a callback and serializes
 * the TipsInfo it gets back to JSON.
 */
using Newtonsoft.Json;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Collections.Specialized;
using System.Web;

namespace ValsaLia.Web.WebApi
{
    public class AppApi
    {
        #region ApiMethod

        /// <summary>
        /// App应用安装Api,Post请求，参数:name(英文名)等信息
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("App.Install", "post", true, "应用安装Api,Post请求，参数:name(英文名)等信息")]
        public static string Install(HttpRequestBase requestBase)
        {
            WebApiHelper webApiHelper = new WebApiHelper();
            NameValueCollection form = requestBase.Form;

            string Name = form["name"];
            string Title = form["title"];
            string Author = form["author"];
            string HttpPackage = form["httpPackage"];
            string HttpSqlFile = form["httpSqlFile"];
            string License = form["license"];
            string Url = form["url"];
            string Summary = form["summary"];

            AppInstallInfo Model = new AppInstallInfo();
            // These two values fix this endpoint to remote installs of type "plugin", whatever the
            // form contains.
            Model.IsLocalInstall = false;
            Model.AppType = "plugin";
            Model.Name = Name;
            Model.Title = Title;
            Model.Author = Author;
            Model.HttpPackage = HttpPackage;
            Model.HttpSqlFile = HttpSqlFile;
            Model.License = License;
            Model.Url = Url;
            Model.Summary = Summary; ;
            AppInstallBLL appBLL = new AppInstallBLL();

            // The BLL receives the plugin initializer as a delegate taking a string; RomoteInstall
            // decides when to call it and with what value.
            Action<string> LocalInstallFunca = PluginManager.PluginInitialize;
            TipsInfo text = appBLL.RomoteInstall(Model, LocalInstallFunca);
            return JsonHelper.JsonParse<TipsInfo>(text);
        }

        /// <summary>
        /// App应用获取版本信息Api,get请求，传递参数:name(英文名)
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("App.GetVersion", "get", true, "获取应用的版本Api,get请求，传递参数:name(英文名)")]
        public static string GetVersion(HttpRequestBase requestBase)
        {
            WebApiHelper webApiHelper = new WebApiHelper();
            // The key is read as "Name", while the description says "name"; request query-string
            // lookup in ASP.NET ignores case, so either spelling matches.
            string Name = requestBase.QueryString["Name"];//参数1
            if (string.IsNullOrEmpty(Name))
            {
                // A missing or empty name returns null instead of an error message.
                return null;
            }
            else
            {
                return new PluginAdminBLL().GetVersion(Name, true);
            }
        }
        
        /// <summary>
        /// App应用获取描述信息Api,get请求，传递参数:name(英文名)
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("App.GetAppInfo", "get", true, "获取应用的描述信息，没有安装则返回null,传递参数:name(英文名)")]
        public static string GetAppInfo(HttpRequestBase requestBase)
        {
            // Unlike GetVersion, this does no empty check: the name goes straight to the BLL and
            // the PluginInfo it returns is serialized to JSON.
            return JsonHelper.JsonParse<PluginInfo>(GetPluginsBLL.GetPluginInfo(requestBase.QueryString["Name"]));
        }
        #endregion
    }
}
