/*
 * Renders the top frame of an admin console. On first load it checks the logged-in admin, reads
 * their member and department rows, fills the site drop-down with the sites they may manage, and
 * selects the site named by the SiteId cookie. Changing the drop-down stores the new choice in the
 * SiteId cookie and, when that site has a domain, sends the whole browser window to the site's
 * management directory. Logging out expires the Master and SiteId cookies and returns the top
 * window to login.aspx. All queries share one OleDb connection that the event handlers open and
 * close, and LoadMemberInfo must run before BindSites because it builds siteIds.
 */
namespace ValsaLia
{
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.OleDb;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;


    public class m_top : Page
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void lbt_Click(object src, EventArgs e)
        {
            // The expired cookies are appended before the redirect script so they go out in the
            // same response. Response.End stops the page so nothing renders after the script.
            ClearLoginCookies();
            Response.Write("<script type='Text/javascript'>top.location.href='login.aspx'</script>");
            Response.End();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Change_Site(object Src, EventArgs e)
        {
            string text = Dp_Sites.SelectedItem.Value;
            HttpCookie httpCookie = new HttpCookie("SiteId");
            // The cookie domain comes from the configured Url rather than the requested host, and
            // is set only when the request host is not local. On localhost or a private address
            // the cookie stays host-only.
            serverDomain = GetCookieDomain(HttpContext.Current.Request.ServerVariables["SERVER_NAME"].ToLower());
            configDomain = GetCookieDomain(ConfigurationManager.AppSettings["Url"].ToString().ToLower());
            if (serverDomain != "localhost")
            {
                httpCookie.Domain = configDomain;
            }
            httpCookie.Value = text;
            Response.AppendCookie(httpCookie);
            // CheckSite(1) may redirect and end the response, so it closes the connection itself
            // before doing so.
            connection.Open();
            CheckSite(1);
            connection.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Page_Load(object src, EventArgs e)
        {
            Conn conn = new Conn();
            connection = conn.OleDbConn();
            // On postback the controls keep their state, so only TheMaster is restored from the
            // label and the database work below is skipped.
            if (IsPostBack)
            {
                TheMaster = AdminName.Text;
                return;
            }
            dbType = ConfigurationManager.AppSettings["DbType"].ToString();
            Master_Valicate master_Valicate = new Master_Valicate();
            master_Valicate.Master_Check(false);
            TheMaster = master_Valicate._UserName;
            AdminName.Text = TheMaster;
            connection.Open();
            LoadMemberInfo();
            BindSites();
            // With 0, CheckSite only loads SiteDir and siteDomain and never redirects.
            CheckSite(0);
            connection.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public m_top()
        { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BindSites()
        {
            string CommandText;
            // Only the user named "admin" sees every site. Others are limited to the siteIds list,
            // which always starts with "0", so the IN clause is never empty.
            bool restricted = AdminName.Text != "admin";
            if (!restricted)
            {
                CommandText = "select sitename,id from pa_site order by xuhao";
            }
            else
            {
                CommandText = "select sitename,id from pa_site where id in (" + siteIds + ") order by xuhao";
            }
            DataSet dataSet = new DataSet();
            OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(CommandText, connection);
            oleDbDataAdapter.Fill(dataSet, "tb");
            Dp_Sites.DataSource = dataSet.Tables["tb"].DefaultView;
            Dp_Sites.DataBind();
            // FindByValue returns null when no item matches the cookie value, and IndexOf then
            // gives -1.
            string selectedValue = Request.Cookies["SiteId"].Value;
            Dp_Sites.SelectedIndex = Dp_Sites.Items.IndexOf(Dp_Sites.Items.FindByValue(selectedValue));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckSite(int redirect)
        {
            bool flag;
            // No selection and the value "0" both return early, leaving SiteDir and siteDomain
            // unchanged.
            if (Dp_Sites.SelectedIndex < 0)
            {
                flag = true;
            }
            else
            {
                flag = !(Dp_Sites.SelectedItem.Value != "0");
            }
            if (flag)
            {
                return;
            }
            // For example, the value "3" yields "where id=3".
            int num = int.Parse(Dp_Sites.SelectedItem.Value);
            string cmdText = "select [domain],[directory] from pa_site where id=" + num;
            OleDbCommand oleDbCommand = new OleDbCommand(cmdText, connection);
            OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
            if (oleDbDataReader.Read())
            {
                SiteDir = oleDbDataReader["directory"].ToString();
                siteDomain = oleDbDataReader["domain"].ToString().Replace("http://", "");
            }
            else
            {
                // A selected id with no pa_site row is handled like a logout.
                ClearLoginCookies();
                Response.Write("<script type='Text/javascript'>top.location.href='login.aspx'</script>");
                Response.End();
            }
            oleDbDataReader.Close();
            if (redirect == 0)
            {
                return;
            }
            if (siteDomain == "")
            {
                return;
            }
            siteDomain = "http://" + siteDomain + ConfigurationManager.AppSettings["ManageDirectory"].ToString();
            Response.Write("<script type='Text/javascript'>top.location.href='" + siteDomain + "'</script>");
            connection.Close();
            Response.End();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadMemberInfo()
        {
            string text = "select id,department_id from pa_member where username=?";
            OleDbCommand oleDbCommand = new OleDbCommand(text, connection);
            // OleDb binds ? placeholders by position, so the parameter name has no effect. A null
            // name is sent as an empty string.
            oleDbCommand.Parameters.AddWithValue("@username", TheMaster ?? "");
            OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
            if (oleDbDataReader.Read())
            {
                // With no matching row, memberId stays 0 and the department label is left
                // unchanged.
                memberId = int.Parse(oleDbDataReader["id"].ToString());
                departmentId = int.Parse(oleDbDataReader["department_id"].ToString());
                Lb_Department.Text = GetDepartmentName(departmentId);
            }
            oleDbDataReader.Close();
            // The list is seeded with "0". Permission rows for sites 2 and 5 give "0,2,5".
            siteIds = "0";
            text = "select site_id from pa_adminpermission where uid=" + memberId;
            oleDbCommand = new OleDbCommand(text, connection);
            oleDbDataReader = oleDbCommand.ExecuteReader();
            while (oleDbDataReader.Read())
            {
                siteIds = siteIds + "," + oleDbDataReader["site_id"].ToString();
            }
            oleDbDataReader.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetDepartmentName(int id)
        {
            string text;
            string CommandText = "select name from pa_department where id=" + id;
            OleDbCommand oleDbCommand = new OleDbCommand(CommandText, connection);
            OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
            if (oleDbDataReader.Read())
            {
                text = oleDbDataReader["name"].ToString();
            }
            else
            {
                // This fixed label is returned when the department id has no row.
                text = "未设置";
            }
            oleDbDataReader.Close();
            return text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearLoginCookies()
        {
            serverDomain = GetCookieDomain(HttpContext.Current.Request.ServerVariables["SERVER_NAME"].ToLower());
            HttpCookie httpCookie = new HttpCookie("Master");
            HttpCookie httpCookie2 = new HttpCookie("SiteId");
            if (serverDomain != "localhost")
            {
                httpCookie.Domain = GetCookieDomain(ConfigurationManager.AppSettings["Url"].ToString().ToLower());
                httpCookie2.Domain = GetCookieDomain(ConfigurationManager.AppSettings["Url"].ToString().ToLower());
            }
            // A past expiry tells the browser to delete the cookie. The domain has to match the
            // one used when the cookie was set, which is why the same GetCookieDomain logic is
            // used.
            httpCookie.Expires = DateTime.Now.AddDays(-1.0);
            httpCookie2.Expires = DateTime.Now.AddDays(-1.0);
            Response.AppendCookie(httpCookie);
            Response.AppendCookie(httpCookie2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsValidName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            // The check is case-insensitive: only letters, digits and underscore pass, and null or
            // empty fails.
            string strA = "abcdefghijklmnopqrstuvwxyz0123456789_";
            string strB = name.ToLower();
            for (int num = 0; num < strB.Length; num++)
            {
                if (strA.IndexOf(strB[num]) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetCookieDomain(string host)
        {
            bool flag;
            if (IsLocalAddress(host))
            {
                flag = false;
            }
            else
            {
                flag = host.IndexOf(".") >= 0;
            }
            if (flag)
            {
                return host.Replace("www.", "");
            }
            return "localhost";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsLocalAddress(string url)
        {
            string[] array = new string[5];
            // The patterns cover the 127 loopback range, the literal localhost, and the 10,
            // 172.16–172.31 and 192.168 private ranges. Because \d{1,3} accepts values up to 999,
            // octets are not range-checked.
            array[0] = "^127[.]\\d{1,3}[.]\\d{1,3}[.]\\d{1,3}$";
            array[1] = "^localhost$";
            array[2] = "^10[.]\\d{1,3}[.]\\d{1,3}[.]\\d{1,3}$";
            array[3] = "^172[.]((1[6-9])|(2\\d)|(3[01]))[.]\\d{1,3}[.]\\d{1,3}$";
            array[4] = "^192[.]168[.]\\d{1,3}[.]\\d{1,3}$";
            for (int num2 = 0; num2 < array.Length; num2++)
            {
                // Null is matched as an empty string, which no pattern accepts.
                if (Regex.IsMatch(url == null ? "" : url, array[num2]))
                {
                    return true;
                }
            }
            return false;
        }

        protected Label AdminName;
        protected Label Lb_Department;
        protected DropDownList Dp_Sites;
        private OleDbConnection connection;
        /// <summary>
        /// Set by CheckSite from the selected site's directory column.
        /// </summary>
        protected string SiteDir;
        protected string TheMaster;
        private string serverDomain;
        private string configDomain;
        private string dbType;
        private string siteDomain;
        /// <summary>
        /// A comma-separated id list built by LoadMemberInfo and spliced into BindSites' IN clause.
        /// </summary>
        private string siteIds;
        private int memberId;
        private int departmentId;
    }
}
