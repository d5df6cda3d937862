/*
 * A code-behind page that reads column, navigation and site rows from an OleDb database and checks
 * a license against the configured Url. Every query helper shares the conn field, which must be
 * open before any of them runs. Each helper closes its reader before returning, so the next
 * command can use the same connection. getBinRoot reduces both the configured Url and the request
 * host with GetRoot. If CheckSiteLicode matches, it clears foundip and Root and may send a 301
 * redirect; otherwise it fills foundip and Root from the Conn argument.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ValsaLia
{
    public class lanmu : System.Web.UI.Page
    {
        /// <summary>
        /// Shared by every query helper; cmd and strSql are overwritten by each call, so they only
        /// hold the most recent query.
        /// </summary>
        private System.Data.OleDb.OleDbConnection conn;
        private System.Data.OleDb.OleDbCommand cmd;
        private string lancode;
        private string directory;
        private string strSql;
        private string foundip;

        /// <summary>
        /// Set from pa_site.html by getSiteInfo; 0 until that runs.
        /// </summary>
        private int html;
        /// <summary>
        /// Written only as a side effect of getNavIdForSub, which resets it to 0 first.
        /// </summary>
        private int navId;
        private int isipStyle;

        /// <summary>
        /// Returns the first column with thetype 'home' for the site, or else the column with the
        /// lowest xuhao, or 0 if the site has no rows with iszt=0.
        /// </summary>
        private int getMainLanmu(int siteId)
        {
            int lid = 0;
            string sql = "select top 1 id from pa_lanmu where iszt=0 and site_id=" + siteId + " and thetype='home'";

            cmd = new System.Data.OleDb.OleDbCommand(sql, conn);
            System.Data.OleDb.OleDbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                lid = int.Parse(dr["id"].ToString());
            }
            dr.Close();

            if (lid == 0)
            {
                sql = "select top 1 id from pa_lanmu where iszt=0 and site_id=" + siteId + " order by xuhao";
                cmd = new System.Data.OleDb.OleDbCommand(sql, conn);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    lid = int.Parse(dr["id"].ToString());
                }
                dr.Close();
            }
            return lid;
        }

        /// <summary>
        /// detail_id takes precedence over sublanmu_id. For lanmu_id 5, the filter matches rows
        /// with lanmu_id=5 or a nav_share containing ",5,", so a shared id counts only when commas
        /// surround it. Both non-module branches also refresh navId from the sub-column.
        /// </summary>
        private int getchildid(int layout, int lanmu_id, int sublanmu_id, int detail_id)
        {
            string childwhere = "";
            int count = 0;
            if (detail_id != 0)
            {
                getNavIdForSub(sublanmu_id);
                childwhere = " and (lanmu_id=" + lanmu_id
                    + " or nav_share like '%," + lanmu_id + ",%')  and nav_used_detail=1";
            }
            else if (sublanmu_id != 0)
            {
                getNavIdForSub(sublanmu_id);
                childwhere = " and (lanmu_id=" + lanmu_id
                    + " or nav_share like '%," + lanmu_id + ",%') and nav_used_sublanmu=1";
            }
            else
            {
                childwhere = " and (lanmu_id=" + lanmu_id + " or nav_share like '%," + lanmu_id + ",%') and nav_used_module=1";
            }
            // The count covers only rows in the given layout with show=1. If the reader returns no
            // row, 0 is returned.
            strSql = "select count(id) as co from pa_nav where layout="
                    + layout + " and show=1 " + childwhere;
            cmd = new System.Data.OleDb.OleDbCommand(strSql, conn);
            System.Data.OleDb.OleDbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                count = int.Parse(dr["co"].ToString());
            }
            dr.Close();
            return count;
        }

        private void getNavIdForSub(int id)
        {
            navId = 0;
            strSql = "select nav_id from pa_sublanmu where id=" + id;
            cmd = new System.Data.OleDb.OleDbCommand(strSql, conn);
            System.Data.OleDb.OleDbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                navId = int.Parse(dr["nav_id"].ToString());
            }
            dr.Close();
        }

        /// <summary>
        /// The defaults stand when no site row exists. A directory value "en" becomes "/en/", while
        /// an empty value keeps "/". int.Parse throws if html is not an integer.
        /// </summary>
        private void getSiteInfo(int siteId)
        {
            html = 0;
            directory = "/";
            lancode = "zh-cn";

            strSql = "select id,[language],[directory],[html] from pa_site where id=" + siteId;
            System.Data.OleDb.OleDbCommand command = new System.Data.OleDb.OleDbCommand(strSql, conn);
            System.Data.OleDb.OleDbDataReader chk = command.ExecuteReader();
            if (chk.Read())
            {
                lancode = chk["language"].ToString();
                string dir = chk["directory"].ToString();
                html = int.Parse(chk["html"].ToString());
                if (dir != "")
                {
                    directory = "/" + dir + "/";
                }
            }
            chk.Close();
        }

        private void getBinRoot(Conn DataConn, int[] Lt_Login, int[] Lt_Db, int[] Lt_Url)
        {
            string login, servername;

            login = GetRoot(System.Configuration.ConfigurationManager.AppSettings["Url"].ToString().ToLower());
            servername = GetRoot(Request.ServerVariables["SERVER_NAME"].ToLower());

            if (CheckSiteLicode(DataConn.GetString(Lt_Login), login))
            {
                foundip = "";
                Root = "";
                if (!System.Text.RegularExpressions.Regex.IsMatch(login.Replace(".", ""), @"^\d+$"))
                {
                    // Login "example.com" with request host "shop.example.com" gives no redirect,
                    // because the host contains the login.
                    if (servername != "localhost" && servername.IndexOf(login) < 0)
                    {
                        Response.Status = "301 Moved Permanently";
                        Response.AddHeader("Location", "http://" + System.Configuration.ConfigurationManager.AppSettings["Url"].ToString());
                    }
                }
            }
            else
            {
                // isipStyle is cleared only on the license-mismatch path and only when DbType is
                // not "0".
                if (System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString() != "0")
                {
                    isipStyle = 0;
                }
                foundip = DataConn.GetString(Lt_Db);
                Root = DataConn.GetString(Lt_Url);
            }
        }

        /// <summary>
        /// Returns false when License is missing or blank. Otherwise, the text before the first 'g'
        /// must equal Md5.Get_Md5 of login followed by checker.
        /// </summary>
        private bool CheckSiteLicode(string login, string checker)
        {
            bool flag = false;

            if (System.Configuration.ConfigurationManager.AppSettings["License"] == null) { return false; }
            string lic = System.Configuration.ConfigurationManager.AppSettings["License"].ToString();
            if (lic.Trim() != "")
            {
                Md5 myMd5 = new Md5();
                string[] ss = lic.Split('g');
                if (ss[0] == myMd5.Get_Md5(login + checker)) { flag = true; }
            }
            return flag;
        }

        private string Root;

        private string GetRoot(string getName)
        {
            string name = getName;

            if (!IsIntranet(name) && name.IndexOf(@".") >= 0)
            {
                name = name.Replace("www.", "");
            }
            else
            {
                name = "localhost";
            }
            return name;
        }

        private bool IsIntranet(string host)
        {
            string[] intranetRegexList = new string[]{@"^127[.]\d{1,3}[.]\d{1,3}[.]\d{1,3}$",
                                                    @"^localhost$", @"^10[.]\d{1,3}[.]\d{1,3}[.]\d{1,3}$",
                                                    @"^172[.]((1[6-9])|(2\d)|(3[01]))[.]\d{1,3}[.]\d{1,3}$",
                                                    @"^192[.]168[.]\d{1,3}[.]\d{1,3}$"};
            foreach (string regex in intranetRegexList)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(host == null ? "" : host, regex))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empty or null input gives false. Otherwise int.TryParse decides, so "12a" and
        /// "3000000000" both give false.
        /// </summary>
        private bool isInt32(string val)
        {
            bool succ; int i = 0;
            if (string.IsNullOrEmpty(val))
            {
                return false;
            }
            succ = int.TryParse(val, out i);
            if (succ == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
