/*
 * Checks that the current request comes from a logged-in administrator, using the Master and
 * SiteId cookies and the member database. Master_Check drives the flow: it checks that the cookies
 * exist and hold integers, then calls Judge to load the user name and login key and to check site
 * permission. It then reads the License and Url settings and, unless disabled, compares an MD5 of
 * the stored key with the cookie's Valicate value. A failed check writes a script that alerts and
 * sends the top window to login.aspx, then ends the response; most failures first expire both
 * cookies through LoginStatusOut.
 */
using System;
using System.Web;
using System.Configuration;
using System.Data.OleDb;

namespace ValsaLia
{
    public class Master_Valicate
    {
        /// <summary>
        /// User name from the pa_member row, set by Judge; stays empty when no row matches the UID.
        /// </summary>
        private string _u;
        /// <summary>
        /// Login key from pa_member, filled only when m_group is "admin"; otherwise it stays empty,
        /// which the Valicate comparison rejects.
        /// </summary>
        private string _key;
        private string _lc;
        private string _domain;
        private int _uid;
        /// <summary>
        /// When false, Master_Check skips the MD5 comparison of the login key against the cookie.
        /// </summary>
        private bool isCheckDB;
        public string _UserName
        {
            get
            {
                return _u;
            }
        }
        public int _UID
        {
            get
            {
                return _uid;
            }
        }
        public string _LC
        {
            get
            {
                return _lc;
            }
        }
        public string _Domain
        {
            get
            {
                return _domain;
            }
        }
        /// <summary>
        /// Key checking is on by default, so the parameterless Master_Check compares the key unless
        /// the overload turned it off earlier.
        /// </summary>
        public Master_Valicate()
        {
            isCheckDB = true;
        }

        /// <summary>
        /// 验证管理员
        /// </summary>
        /// <param name="IsCheckDataBase">是否验证登录密钥</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Master_Check(bool IsCheckDataBase)
        {
            // The flag stays on the instance, so later parameterless calls on the same object keep
            // this setting.
            isCheckDB = IsCheckDataBase;
            Master_Check();
        }

        /// <summary>
        /// 验证管理员
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Master_Check()
        {
            Md5 md5 = null;
            if (HttpContext.Current.Request.Cookies["Master"] == null)
            {
                HttpContext.Current.Response.Write("<script type='text/javascript'>alert('未登陆或登陆超时');top.location.href='login.aspx';</script>");
                HttpContext.Current.Response.End();
                return;
            }
            HttpCookie siteCookie = HttpContext.Current.Request.Cookies["SiteId"];
            // SiteId is validated here because Judge later passes its value straight to int.Parse
            // for non-admin users.
            if (!IsValidUid(siteCookie == null ? null : siteCookie.Value))
            {
                LoginStatusOut();
                HttpContext.Current.Response.Write("<script type='text/javascript'>alert('无效的SiteId');top.location.href='login.aspx';</script>");
                HttpContext.Current.Response.End();
                return;
            }
            if (HttpContext.Current.Request.Cookies["Master"].Values["UID"] == null || HttpContext.Current.Request.Cookies["Master"].Values["Valicate"] == null)
            {
                LoginStatusOut();
                HttpContext.Current.Response.Write("<script type='text/javascript'>alert('未登陆或登陆超时');top.location.href='login.aspx';</script>");
                HttpContext.Current.Response.End();
                return;
            }
            string id = HttpContext.Current.Request.Cookies["Master"].Values["UID"].ToString();
            if (!IsValidUid(id))
            {
                LoginStatusOut();
                HttpContext.Current.Response.Write("<script type='text/javascript'>alert('invalid uid');top.location.href='login.aspx';</script>");
                HttpContext.Current.Response.End();
                return;
            }
            // IsValidUid has already confirmed that int.TryParse accepts this string, so int.Parse
            // cannot fail here.
            _uid = int.Parse(id);
            md5 = new Md5();
            Judge(int.Parse(id));
            _lc = ConfigurationManager.AppSettings["License"].ToString().Trim();
            _domain = Get_WYM(ConfigurationManager.AppSettings["Url"].ToString().Trim());

            if (isCheckDB)
            {
                string Valicate = HttpContext.Current.Request.Cookies["Master"].Values["Valicate"].ToString();
                // Both parts must hold: the key must be non-empty and its MD5 must equal the
                // cookie value, so a missing row or an empty key always fails.
                if (!(md5.Get_Md5(_key) == Valicate && _key != ""))
                {
                    LoginStatusOut();
                    HttpContext.Current.Response.Write("<script type='text/javascript'>alert('invalid verification');top.location.href='login.aspx';</script>");
                    HttpContext.Current.Response.End();
                    return;
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoginStatusOut()
        {
            // Local names and private IP addresses collapse to "localhost", which decides whether
            // a cookie Domain is set below.
            string serverName = Get_WYM(HttpContext.Current.Request.ServerVariables["SERVER_NAME"].ToLower());
            HttpCookie cookie = new HttpCookie("Master");
            HttpCookie temp = new HttpCookie("SiteId");
            if (serverName != "localhost")
            {
                cookie.Domain = Get_WYM(ConfigurationManager.AppSettings["Url"].ToString().ToLower());
                temp.Domain = Get_WYM(ConfigurationManager.AppSettings["Url"].ToString().ToLower());
            }
            // Sending a cookie with a past expiry date makes the browser delete it.
            cookie.Expires = DateTime.Now.AddDays(-1);
            temp.Expires = DateTime.Now.AddDays(-1);
            HttpContext.Current.Response.AppendCookie(cookie);
            HttpContext.Current.Response.AppendCookie(temp);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string Get_WYM(string url)
        {
            if (!CheckLocalWeb(url))
            {
                if (url.IndexOf(".") >= 0)
                {
                    string temp = url.Replace("www.", "");
                    return temp;
                }
            }
            return "localhost";
        }
        /// <summary>
        /// 判断是否在局域网环境下
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool CheckLocalWeb(string urlstr)
        {
            string[] iparr = {
                "^localhost$",
                "^10[.]\\d{1,3}[.]\\d{1,3}[.]\\d{1,3}$",
                 "^172[.]((1[6-9])|(2\\d)|(3[01]))[.]\\d{1,3}[.]\\d{1,3}$",
                 "^192[.]168[.]\\d{1,3}[.]\\d{1,3}$",
                "^127[.]\\d{1,3}[.]\\d{1,3}[.]\\d{1,3}$"
            };
            bool z = false;
            for (int i = 0; i < iparr.Length; i++)
            {
                // A null input is tested as an empty string, which matches none of the patterns.
                z = System.Text.RegularExpressions.Regex.IsMatch(((urlstr == null) ? "" : urlstr), iparr[i]) ? true : false;
                if (z == true)
                {
                    break;
                }
            }
            return z;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsValidUid(string id)
        {
            bool b;
            // Returns true only for a non-empty string that int.TryParse accepts with default
            // styles, so a sign or surrounding whitespace passes, as in " -3 ".
            if (!string.IsNullOrEmpty(id))
            {
                int res = 0;
                if (int.TryParse(id, out res))
                {
                    b = true;
                }
                else
                {
                    b = false;
                }
            }
            else
            {
                b = false;
            }
            return b;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Judge(int id)
        {
            // Both fields are reset so that values from an earlier call on the same instance do
            // not survive a lookup that finds no row.
            _key = "";
            _u = "";
            Conn conn = new Conn();
            OleDbConnection Sconne = conn.OleDbConn();
            Sconne.Open();
            OleDbCommand myoCmd = new OleDbCommand("select username,login_key,m_group from pa_member where id=" + id, Sconne);
            OleDbDataReader theReader = myoCmd.ExecuteReader();
            if (theReader.Read())
            {
                _u = theReader["username"].ToString();
                // Only members in the admin group get a key; any other group ends the response
                // here.
                if (theReader["m_group"].ToString() == "admin")
                {
                    _key = theReader["login_key"].ToString();
                }
                else
                {
                    theReader.Close();
                    Sconne.Close();
                    HttpContext.Current.Response.Write("<script type='text/javascript'>alert('非法登录!');top.location.href='login.aspx';</script>");
                    HttpContext.Current.Response.End();
                }
            }
            theReader.Close();
            // The user named "admin" skips the per-site check; any other user needs a
            // pa_adminpermission row for this site and UID.
            if (_u != "admin")
            {
                myoCmd = new OleDbCommand("select id from pa_adminpermission where site_id=? and uid=?", Sconne);
                // OleDb binds "?" parameters by position, so these two AddWithValue calls must
                // stay in the same order as site_id and uid in the query.
                myoCmd.Parameters.AddWithValue("?", int.Parse(HttpContext.Current.Request.Cookies["SiteId"].Value));
                myoCmd.Parameters.AddWithValue("?", id);
                theReader = myoCmd.ExecuteReader();
                if (!theReader.Read())
                {
                    theReader.Close();
                    Sconne.Close();
                    HttpContext.Current.Response.Write("<script type='text/javascript'>alert('当前站点您没有管理权限!');top.location.href='login.aspx';</script>");
                    HttpContext.Current.Response.End();
                }
                theReader.Close();
            }
            Sconne.Close();
        }
    }
}
