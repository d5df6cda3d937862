/*
 * Works out once per process whether the site is installed, whether the database is reachable and
 * whether its pa_site table exists. Routing reads these flags to decide if site routes can be
 * built. Later calls reuse the cached instance, so these flags are not re-checked while the
 * process runs.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Web;

namespace ValsaLia.Web
{
    /// <summary>
    /// 网站状态信息
    /// </summary>
    public class WebSiteState
    {
        private static WebSiteState _WebSiteState;
        private WebSiteState()
        {
            var isInstall = ConfigurationManager.AppSettings["InstallEnabled"];
            // An empty or whitespace InstallEnabled value counts as not installed; any other text
            // counts as installed.
            if (isInstall.Trim() == "")
            {
                HasInstalled = false;
            }
            else
            {
                HasInstalled = true;
            }

            DbContext = DbHelper.DbContext();

            //判断数据库连接是否正常
            string connectionString = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
            // Pulls the server and database names out of the connection string, e.g. "Data
            // Source=srv;Initial Catalog=db" yields "srv" and "db"; if either is missing the
            // connection is marked unusable without asking the database.
            var serverName = Regex.Match(connectionString, "Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value;
            var serverDbName = Regex.Match(connectionString, "Initial Catalog=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value;
            if (string.IsNullOrEmpty(serverName) || string.IsNullOrEmpty(serverDbName))
            {
                ConnnectionEnabled = false;
            }
            else
            {
                ConnnectionEnabled = DbContext.ConnectionEnabled;
            }

            if (ConnnectionEnabled)
            {
                // The table check only runs over a usable connection; otherwise HasTable stays
                // false.
                HasTable = DbBasicMethod.TableIsExists(DbContext, "pa_site");
            }
            else
            {
                HasTable = false;
            }
        }
        /// <summary>
        /// First call builds and stores the instance; every later call returns that same object.
        /// </summary>
        public static WebSiteState GetWebSiteState()
        {
            if (_WebSiteState == null)
            {
                _WebSiteState = new WebSiteState();
            }
            return _WebSiteState;
        }
        public bool HasTable { get; set; }
        public bool ConnnectionEnabled { get; set; }

        public bool HasInstalled { get; set; }

        public DataBaseContext DbContext { get; set; }
    }
}
