/*
 * Checks the "Member" request cookie to confirm that a site member is logged in. It requires UID
 * and Valicate values, requires UID to be an integer, and loads that member's row from pa_member.
 * Unless database checking is switched off, it then compares the MD5 of the stored login_key with
 * the Valicate value. Each failed step expires the "Member" and "order" cookies, writes a script
 * that sends the browser to the member login page, and ends the response. After Member_Check
 * returns normally, the read-only properties give the loaded member data.
 */
namespace ValsaLia
{
    using System;
    using System.Data.OleDb;
    using System.Runtime.CompilerServices;
    using System.Web;

    public class Member_Valicate
    {
        private string userName;
        private string login_key;
        private int UID;
        private int memberTypeId;
        private int departmentId;
        /// <summary>
        /// Set to true by the constructor and changed only by the two-argument Member_Check; the
        /// new value stays in force for later calls on the same instance.
        /// </summary>
        private bool IsCheckDataBase;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Member_Valicate()
        {
            this.IsCheckDataBase = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DataBaseCheck(string e)
        {
            Conn conn = new Conn();
            OleDbConnection connection = conn.OleDbConn();
            connection.Open();
            OleDbDataReader reader = null;
            try
            {
                string str = "select username,mtype_id,login_key,department_id from pa_member where id=?";
                OleDbCommand command = new OleDbCommand(str, connection);
                command.Parameters.AddWithValue("?", int.Parse(e));
                reader = command.ExecuteReader();
                if (reader.Read())
                {
                    this.UID = int.Parse(e);
                    this.userName = reader["username"].ToString();
                    // A null column becomes "" through ToString, and int.Parse throws on it rather
                    // than storing 0.
                    this.memberTypeId = int.Parse(reader["mtype_id"].ToString());
                    this.departmentId = int.Parse(reader["department_id"].ToString());
                    this.login_key = reader["login_key"].ToString();
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                connection.Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ExistsCheck(string e)
        {
            if (string.IsNullOrEmpty(e))
            {
                return false;
            }
            int num;
            if (!int.TryParse(e, out num))
            {
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoginCheckFailed()
        {
            HttpCookie cookie = new HttpCookie("Member");
            HttpCookie cookie2 = new HttpCookie("order");
            cookie.Expires = DateTime.Now.AddDays(-1.0);
            cookie2.Expires = DateTime.Now.AddDays(-1.0);
            HttpContext.Current.Response.AppendCookie(cookie);
            HttpContext.Current.Response.AppendCookie(cookie2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Member_Check()
        {
            this.Member_Check(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Member_Check(bool IsCheckDataBase, int SiteId)
        {
            this.IsCheckDataBase = IsCheckDataBase;
            this.Member_Check(SiteId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Member_Check(int SiteId)
        {
            string str;
            // For example, SiteId 3 gives "/e/member/index.aspx?s=3&type=login".
            if (SiteId != 0)
            {
                str = "/e/member/index.aspx?s=" + SiteId + "&type=login";
            }
            else
            {
                str = "/e/member/index.aspx?type=login";
            }
            if (HttpContext.Current.Request.Cookies["Member"] == null)
            {
                this.LoginCheckFailed();
                HttpContext.Current.Response.Write("<script type='text/javascript' src='/e/js/member.js'></script><script type='text/javascript'>no_permissions('" + str + "')</script>");
                // Ending the response stops the calling page from producing further output after
                // the redirect script.
                HttpContext.Current.Response.End();
                return;
            }
            // Both values must be present; a missing one is handled the same way as a missing
            // cookie.
            bool flag = (HttpContext.Current.Request.Cookies["Member"].Values["UID"] != null) && (HttpContext.Current.Request.Cookies["Member"].Values["Valicate"] != null);
            if (!flag)
            {
                this.LoginCheckFailed();
                HttpContext.Current.Response.Write("<script type='text/javascript' src='/e/js/member.js'></script><script type='text/javascript'>no_permissions('" + str + "')</script>");
                HttpContext.Current.Response.End();
                return;
            }
            string e = HttpContext.Current.Request.Cookies["Member"].Values["UID"];
            if (!this.ExistsCheck(e))
            {
                this.LoginCheckFailed();
                HttpContext.Current.Response.Write("<script type='text/javascript'>alert('invalid uid!');location.href='" + str + "';</script>");
                HttpContext.Current.Response.End();
                return;
            }
            // Cleared before the lookup so a UID with no row leaves it empty and fails the check
            // below, instead of reusing a key from an earlier call.
            this.login_key = "";
            this.DataBaseCheck(e);
            if (!this.IsCheckDataBase)
            {
                return;
            }
            string str2 = HttpContext.Current.Request.Cookies["Member"].Values["Valicate"].ToString();
            Md5 md = new Md5();
            // The cookie must equal the Md5 helper's output text exactly. An empty key is always
            // rejected, even if its hash matched.
            flag = (md.Get_Md5(this.login_key) == str2) && (this.login_key != "");
            if (!flag)
            {
                this.LoginCheckFailed();
                HttpContext.Current.Response.Write("<script type='text/javascript'>alert('invalid verification!');location.href='" + str + "';</script>");
                HttpContext.Current.Response.End();
            }
        }

        /// <summary>
        /// Like the other properties, it holds the value from the last successful lookup, or the
        /// default null or 0 before any lookup.
        /// </summary>
        public string _UserName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.userName;
            }
        }

        public int _UID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.UID;
            }
        }

        public int _MemberTypeId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.memberTypeId;
            }
        }

        public int _DepartmentId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.departmentId;
            }
        }
    }
}
