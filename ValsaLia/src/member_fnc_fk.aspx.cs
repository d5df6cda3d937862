/*
 * An admin page credits a member with money (type 1) or points (type 2). Page_Load checks the
 * master login, reads the site id cookie, builds the connection and fills the username box from
 * the query string. On submit, Data_Add validates the amount for the chosen type and opens the
 * shared connection. It then runs member_Update and fnc_list_Add on that connection, closes it,
 * saves a log entry and redirects to the member info page.
 */
using System;
using System.Data.OleDb;
using System.Web.UI.WebControls;

namespace ValsaLia
{
    public class member_fnc_fk : System.Web.UI.Page
    {
        protected TextBox Username;
        protected TextBox fnc_fk_amount;
        protected TextBox beizhu;
        protected Label Lbl_Info;
        protected DropDownList fnc_fk_reason;
        /// <summary>
        /// Created in Page_Load but opened only in Data_Add; member_Update and fnc_list_Add expect
        /// it to be open already.
        /// </summary>
        private OleDbConnection Conn;
        private int siteid;
        private string adminName;

        protected void Page_Load(object sender, EventArgs e)
        {
            Master_Valicate Valicate = new Master_Valicate();
            Valicate.Master_Check();
            this.adminName = Valicate._UserName;
            // int.Parse throws if the SiteId cookie value is not an integer.
            this.siteid = int.Parse(Request.Cookies["SiteId"].Value);
            Conn Conn = new Conn();
            this.Conn = Conn.OleDbConn();
            // Page_Load also runs on postbacks before Data_Add, so the username used there is the
            // query-string value, replacing whatever was posted in the box.
            Username.Text = base.Request.QueryString["username"];
        }
        protected void Data_Add(object sender, EventArgs e)
        {
            // Read from the raw form rather than a server control: "1" selects money, "2" selects
            // points.
            string thetype = Request.Form["fnc_type"];
            string amount = fnc_fk_amount.Text.Trim();
            string detail = fnc_fk_reason.SelectedItem.Text;
            string beizhu = this.beizhu.Text;

            if (thetype == "1")
            {
                if (isNumeric(amount) == false)
                {
                    Response.Write("<script type='text/javascript'>alert('出错，请输入有效的入款金额数值!');location.href=location.href</script>");
                    // Response.End stops the request here, so no update or log happens for
                    // rejected input.
                    Response.End();
                }
            }
            else if (thetype == "2")
            {
                if (!isNumeric1(amount))
                {
                    Response.Write("<script type='text/javascript'>alert('出错，请输入有效的返回点数值!');location.href=location.href</script>");
                    Response.End();
                }
            }

            // The balance update runs before the ledger insert, both on this one connection.
            Conn.Open();
            member_Update(thetype, amount);
            fnc_list_Add(thetype, amount, detail, beizhu);
            Conn.Close();

            string action = "add";
            string username = Username.Text;
            Log log = new Log();
            if (thetype == "1")
            {
                log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, action, 1, this.adminName, "返款(会员：" + username + "；金额：" + amount + ")");
            }
            else if (thetype == "2")
            {
                log.Save(int.Parse(base.Request.Cookies["SiteId"].Value), 1, action, 1, this.adminName, "返积分(会员：" + username + "；数量：" + amount + ")");
            }
            Response.Write("<script type='text/javascript'>alert('操作成功!');location.href='member_info.aspx?username=" + Server.UrlEncode(username) + "'</script>");
            Response.End();

        }
        private void member_Update(string thetype, string amount)
        {
            string username = Username.Text;
            OleDbCommand cmd;
            if (thetype == "1")
            {
                // The amount is parsed and written into the SQL text, and only the username is
                // bound to the ? placeholder; "12.5" adds 12.5 to both fnc_fk and fnc_ky.
                cmd = new OleDbCommand("update pa_member set fnc_fk=fnc_fk+" + double.Parse(amount) + ",fnc_ky=fnc_ky+" + double.Parse(amount) + " where username=?", Conn);
            }
            else
            {
                // For points the amount is parsed as an integer; "30" adds 30 to both point_fk and
                // point_ky.
                cmd = new OleDbCommand("update pa_member set point_fk=point_fk+" + int.Parse(amount) + ",point_ky=point_ky+" + int.Parse(amount) + " where username=?", Conn);
            }
            // OleDb binds parameters by position, so the name here is only a label.
            cmd.Parameters.AddWithValue("@username", username ?? "");
            cmd.ExecuteNonQuery();
        }
        private void fnc_list_Add(string thetype, string amount, string detail, string beizhu)
        {
            string username = Username.Text;
            string sql = "insert into pa_fnc_list(site_id,thetype,username,act,amount,detail,beizhu,operator,thedate) values(";
            // The four ? placeholders match the AddWithValue calls below in order (username,
            // detail, beizhu, operator); act is fixed to 'f'.
            sql += this.siteid + "," + int.Parse(thetype) + ",?,'f'," + double.Parse(amount) + ",?,?,?,'" + DateTime.Now + "')";
            OleDbCommand cmd = new OleDbCommand(sql, Conn);
            cmd.Parameters.AddWithValue("@username", username ?? "");
            cmd.Parameters.AddWithValue("@detail", detail ?? "");
            cmd.Parameters.AddWithValue("@beizhu", beizhu ?? "");
            cmd.Parameters.AddWithValue("@operator", this.adminName ?? "");
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Doubles single quotes, so "O'Neil" becomes "O''Neil"; null or empty input returns "".
        /// </summary>
        private string filterSql(string Str)
        {
            string reStr;
            if (string.IsNullOrEmpty(Str))
            {
                reStr = "";
            }
            else
            {
                Str = Str.Replace("'", "''");
                Str = Str.Replace("\"", "\"");
                reStr = Str;
            }
            return reStr;
        }
        /// <summary>
        /// Accepts only digits with at most one dot: "12.5" passes, while "1.2.3" and "-3" fail.
        /// </summary>
        private bool isNumeric(string Str)
        {
            bool isInt = false;
            string Nstr = "0123456789.";
            if (string.IsNullOrEmpty(Str))
            {
                return false;
            }
            // Counts dots by length difference: "1.2.3" is 5 characters long and 3 without dots,
            // giving 2 dots, so it is rejected.
            bool pointCount = Str.Length - Str.Replace(".", string.Empty).Length <= 1;
            if (!pointCount)
            {
                return false;
            }
            for (int i = 0; i < Str.Length; i++)
            {
                if (Nstr.IndexOf(Str[i]) == -1)
                {
                    return false;
                }
            }
            isInt = true;
            return isInt;
        }
        /// <summary>
        /// Accepts digits only: "30" passes, while "3.0", "-3" and empty input fail.
        /// </summary>
        private bool isNumeric1(string Str)
        {
            bool isInt = false;
            string Nstr = "0123456789";
            if (string.IsNullOrEmpty(Str))
            {
                isInt = false;
                return isInt;
            }
            for (int i = 0; i < Str.Length; i++)
            {
                if (Nstr.IndexOf(Str[i]) == -1)
                {
                    return false;
                }
            }
            isInt = true;
            return isInt;
        }
    }
}
