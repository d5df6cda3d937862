/*
 * Exposes the "App.Install" web API. It reads appType, Name, httpPackage and httpSqlFile from the
 * posted form and hands them to AppInstallBLL.RomoteInstall. The install's string result is
 * returned after passing through JsonHelper.JsonParse<TipsInfo>.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System.Web;

namespace ValsaLia.Web.WebApi
{
    public class AppInstallApi
    {
        [WebApi("App.Install", "应用及插件的安装Api,Post请求，需要传递appType,name,httpPackage,httpSqlFile四个参数")]
        public static string Install(HttpRequestBase requestBase)
        {
            var fun = new WebApiHelper();
            var form = requestBase.Form;
            var appType = form["appType"];
            // Form keys are read as written here, so "Name" is capitalized while the other three
            // keys are not.
            var name = form["Name"];
            var httpPackage = form["httpPackage"];
            var httpSqlFile = form["httpSqlFile"];
            var appbll = new AppInstallBLL();
            string res = appbll.RomoteInstall(appType, name, httpPackage, httpSqlFile);
            var rs = JsonHelper.JsonParse<TipsInfo>(res);
            return rs;
        }
    }
}
