/*
 * Checks that the current request comes from a logged-in back-office administrator, using the
 * "Master" and "SiteId" cookies, and ends the response with a script alert and a redirect to
 * login.aspx on any failure. Master_Check first validates the cookies. It then calls SqlGet to
 * load the member's username and login key and to confirm admin-group membership and site
 * permission. Next it reads the License and Url app settings and, unless IsCheckDataBase is false,
 * compares the cookie's Valicate value with Md5.Get_Md5 of the stored key. ClearCookie expires
 * both cookies, scoped to the domain that GetDomainURL derives. After a successful check, the
 * read-only properties expose the loaded values.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace ValsaLia
{
    /// <summary>
    /// 后台权限验证类
    /// </summary>
    public class MasterValidate
    {
        /// <summary>
        /// Set by SqlGet from the member row, or to "" when no row matches the id.
        /// </summary>
        private string Username;
        /// <summary>
        /// Loaded only for members whose m_group is "admin". It is "" when no row matches.
        /// </summary>
        private string Login_Key;
        private string _licence;
        private string _domain;
        private int _uid;
        /// <summary>
        /// When false, Master_Check skips the login-key comparison. The constructor defaults it to
        /// true.
        /// </summary>
        private bool IsCheckDataBase;

        public MasterValidate()
        {
            IsCheckDataBase = true;
        }

        public void Master_Check(bool IsCheckDataBase)
        {
            // Stored in the field, so the flag also applies to later parameterless calls on this
            // instance.
            this.IsCheckDataBase = IsCheckDataBase;
            Master_Check();
        }
        /// <summary>
        /// 检查站点登录状态
        /// </summary>
        public void Master_Check()
        {
            String MasterId;
            //前台用以跨域传递验证的cookie参数
            if (HttpContext.Current.Request.Cookies["Master"] == null)
            {
                // Unlike the later failure paths, this one does not call ClearCookie before ending
                // the response.
                HttpContext.Current.Response.Write("<script type='text/javascript'>alert('未登陆或登陆超时');top.location.href='login.aspx';</script>");
                HttpContext.Current.Response.End();
                return;
            }

            // SiteId must be an integer because SqlGet passes int.Parse of it to the permission
            // query.
            if (HttpContext.Current.Request.Cookies["SiteId"] == null || !IsInt(HttpContext.Current.Request.Cookies["SiteId"].Value))
            {
                ClearCookie();
                HttpContext.Current.Response.Write("<script type='text/javascript'>alert('无效的SiteId');top.location.href='login.aspx';</script>");
                HttpContext.Current.Response.End();
                return;
            }

            // Both subkeys are required here, even though Valicate is read only when
            // IsCheckDataBase is true.
            if (HttpContext.Current.Request.Cookies["Master"].Values["UID"] != null 
                && HttpContext.Current.Request.Cookies["Master"].Values["Valicate"] != null)
            {
                MasterId = HttpContext.Current.Request.Cookies["Master"].Values["UID"].ToString();
            }
            else
            {
                ClearCookie();
                HttpContext.Current.Response.Write("<script type='text/javascript'>alert('未登陆或登陆超时');top.location.href='login.aspx';</script>");
                HttpContext.Current.Response.End();
                return;
            }
            // This guards the int.Parse below. For example, "12" passes, while "12a" or
            // "99999999999" (overflow) fails int.TryParse.
            if (!IsInt(MasterId))
            {
                ClearCookie();
                HttpContext.Current.Response.Write("<script type='text/javascript'>alert('invalid uid');top.location.href='login.aspx';</script>");
                HttpContext.Current.Response.End();
                return;
            }

            Md5 md5 = new Md5();

            int uid = int.Parse(MasterId);
            _uid = uid;
            // SqlGet itself ends the response for non-admin-group members and for users without
            // permission on the site.
            SqlGet(uid);

            // ToString throws a NullReferenceException if the License setting is absent.
            _licence = ConfigurationManager.AppSettings["License"].ToString().Trim();
            _domain = GetDomainURL(((NameValueCollection)ConfigurationManager.AppSettings)["Url"].ToString().Trim());

            //检查是否登陆状态
            if (IsCheckDataBase)
            {
                string LoginKey = ((NameValueCollection)HttpContext.Current.Request.Cookies["Master"].Values)["Valicate"].ToString();

                // The empty-key test rejects ids with no member row, even if the cookie happens to
                // match the hash of "".
                if (md5.Get_Md5(Login_Key) != LoginKey || Login_Key == "")
                {
                    ClearCookie();
                    HttpContext.Current.Response.Write("<script type='text/javascript'>alert('invalid verification');top.location.href='login.aspx';</script>");

                    HttpContext.Current.Response.End();
                    return;
                }
            }
        }

        /// <summary>
        /// 根据会员编号，获取会员登陆权限
        /// </summary>
        /// <param name="MEMBER_ID"></param>
        private void SqlGet(int MEMBER_ID)
        {
            OleDbDataReader dr;
            //连接数据库
            Conn InsConn = new Conn();
            // One connection serves both queries and is closed before every Response.End and at
            // the end.
            OleDbConnection InsSqlConn = InsConn.OleDbConn();

            InsSqlConn.Open();
            // OleDb binds "?" placeholders by position, so the "@id" name is ignored and only
            // parameter order matters.
            string sql = "select username,login_key,m_group from pa_member where id=?";
            OleDbCommand iCommand = new OleDbCommand(sql, InsSqlConn);
            iCommand.Parameters.AddWithValue("@id", MEMBER_ID);
            dr = iCommand.ExecuteReader();

            if (dr.Read())
            {
                Username = dr["username"].ToString();
                // Any group other than "admin" gets an alert, and the response is ended.
                if (dr["m_group"].ToString() == "admin")
                {
                    Login_Key = dr["login_key"].ToString();
                }
                else
                {
                    dr.Close();
                    InsSqlConn.Close();
                    HttpContext.Current.Response.Write("<script type='text/javascript'>alert('非法登录!');top.location.href='login.aspx';</script>");
                    HttpContext.Current.Response.End();
                }
            }
            else
            {
                // Leaving both values empty makes the later key comparison in Master_Check fail.
                Username = ""; Login_Key = "";
            }

            dr.Close();

            //判断管理员权限
            if (Username != "admin")
            {
                //判断当前站点是否由其管理
                sql = "select id from pa_adminpermission where site_id=? and uid=?";
                iCommand = new OleDbCommand(sql, InsSqlConn);
                // Parameters are added in placeholder order: site_id first, then uid.
                iCommand.Parameters.AddWithValue("@site_id", int.Parse(HttpContext.Current.Request.Cookies["SiteId"].Value));
                iCommand.Parameters.AddWithValue("@uid", MEMBER_ID);
                dr = iCommand.ExecuteReader();
                if (!dr.Read())
                {
                    dr.Close();
                    InsSqlConn.Close();
                    HttpContext.Current.Response.Write("<script type='text/javascript'>alert('当前站点您没有管理权限!');top.location.href='login.aspx';</script>");
                    HttpContext.Current.Response.End();

                }
                dr.Close();
            }
            InsSqlConn.Close();
        }

        /// <summary>
        /// 清除cookie
        /// </summary>
        private void ClearCookie()
        {
            string url;

            // When the server host is local or private, url becomes "localhost" and no Domain is
            // set, so the expired cookies apply to the current host.
            url = GetDomainURL(HttpContext.Current.Request.ServerVariables["SERVER_NAME"].ToLower());

            HttpCookie cookiezero = new HttpCookie("Master");
            HttpCookie cookieone = new HttpCookie("SiteId");
            if (url != "localhost")
            {
                cookiezero.Domain = GetDomainURL(((NameValueCollection)ConfigurationManager.AppSettings)["Url"].ToString().ToLower());
                cookieone.Domain = GetDomainURL(((NameValueCollection)ConfigurationManager.AppSettings)["Url"].ToString().ToLower());
            }
            // A past expiry makes the browser drop the cookies, provided the domain matches the
            // one they were issued with.
            cookiezero.Expires = DateTime.Now.AddDays(-1);
            cookieone.Expires = DateTime.Now.AddDays(-1);
            HttpContext.Current.Response.AppendCookie(cookie: cookiezero);
            HttpContext.Current.Response.AppendCookie(cookie: cookieone);

        }



        #region URL地址处理部分
        /// <summary>
        /// 获取主域名
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns></returns>
        private string GetDomainURL(string url)
        {
            string Url;
            if (TheServerIsIP(url))
            {
                Url = "localhost";
            }
            else
            {
                string domain;
                if (url.IndexOf(".") >= 0) { domain = url.Replace("www.", ""); } else { domain = "localhost"; }
                Url = domain;
            }
            return Url;

        }

        /// <summary>
        /// 检查是否是本地域名或IP
        /// </summary>
        private bool TheServerIsIP(string _DomainOrIP)
        {
            bool b_return = false;
            string[] p_patterns = { "^127[.]\\d{1,3}[.]\\d{1,3}[.]\\d{1,3}$",
                                      "^localhost$", "^10[.]\\d{1,3}[.]\\d{1,3}[.]\\d{1,3}$",
                                      "^172[.]((1[6-9])|(2\\d)|(3[01]))[.]\\d{1,3}[.]\\d{1,3}$",
                                      "^192[.]168[.]\\d{1,3}[.]\\d{1,3}$"
                                  };
            for (int i = 0; i < p_patterns.Length; i++)
            {
                // A null argument is tested as "", which no pattern matches, so the method returns
                // false.
                if (System.Text.RegularExpressions.Regex.IsMatch(((_DomainOrIP == null) ? "" : _DomainOrIP), p_patterns[i]))
                {
                    b_return = true;
                    break;
                }
            }
            return b_return;
        }
        #endregion

        #region 验证站点Id
        /// <summary>
        /// 验证站点Id是否为有效的站点Id
        /// </summary>
        /// <param name="SiteId">站点Id</param>
        /// <returns></returns>
        private bool IsInt(string SiteId)
        {
            // int.TryParse with its default style also accepts a leading sign or surrounding
            // whitespace, so " -5" counts as an integer.
            if (!string.IsNullOrEmpty(SiteId))
            {
                int c;
                if (int.TryParse(SiteId, out c))
                    return true;
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Master参数

        /// <summary>
        /// The properties below hold meaningful values only after Master_Check has run past SqlGet
        /// and the configuration reads.
        /// </summary>
        public string _UserName
        {
            get
            {
                return Username;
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
                return _licence;
            }
        }

        public string _Domain
        {
            get
            {
                return _domain;
            }
        }
        #endregion
    }
}
