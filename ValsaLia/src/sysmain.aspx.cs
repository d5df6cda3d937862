/*
 * Builds the back-office home page for the site chosen in the SiteId cookie and runs a set of
 * database clean-up jobs each time the page loads. Page_Load checks the signed-in user, opens a
 * single OleDb connection and fills the protected count fields that the page markup shows. It then
 * binds the list of content tables the user may manage and runs the housekeeping steps in a fixed
 * order before closing the connection. Every helper uses that shared open connection, so each one
 * must run between Open and Close. Where date arithmetic is needed, DbType "0" selects the
 * Jet/Access SQL syntax and any other value selects the SQL Server syntax.
 */
namespace ValsaLia
{
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.OleDb;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.UI.WebControls;

    public class sysmain : System.Web.UI.Page
    {
        protected Repeater P_table;
        /// <summary>
        /// Opened and closed only in Page_Load; every query helper relies on it being open when
        /// called.
        /// </summary>
        private OleDbConnection sqlobj;
        /// <summary>
        /// These count fields hold strings as returned by seltable_MHU, for example "0" when no row
        /// comes back.
        /// </summary>
        protected string Orders;
        protected string Exchanges;
        protected string Members;
        protected string Members_nocheck;
        protected string Members_nojh;
        protected string Msgs;
        protected string Issue_datas;
        protected string Reply_datas;
        protected string Fbk_datas;
        protected string Sign_datas;
        protected int SiteId;
        protected int i;
        /// <summary>
        /// Set to 1 when the License setting is non-empty after trimming, otherwise 0.
        /// </summary>
        protected int IsBusiness;
        private string myDbType;
        private string myUserName;
        private string lice;
        private int myUid;
        /// <summary>
        /// Stays 0 when GetUserDep finds no member row for the user name.
        /// </summary>
        private int myDepartmentId;

        protected void Page_Load(object src, EventArgs e)
        {
            Master_Valicate master_Valicate = new Master_Valicate();
            master_Valicate.Master_Check(false);
            this.myUserName = (string)master_Valicate._UserName;
            this.myUid = master_Valicate._UID;
            this.myDbType = ConfigurationManager.AppSettings["DbType"].ToString();
            // int.Parse throws if the SiteId cookie is missing or not a whole number.
            this.SiteId = int.Parse(base.Request.Cookies["SiteId"].Value);
            this.lice = ConfigurationManager.AppSettings["License"].ToString().Trim();
            // A SiteId of 0 means no site is set up yet, so the page shows an alert, sends the
            // browser to site_add.aspx and ends the response so that nothing below runs.
            if (this.SiteId == 0)
            {
                base.Response.Write("<script type='text/javascript'>alert('无站点记录存在，请现在设置好站点!');location.href='site_add.aspx'</script>");
                base.Response.End();
            }
            this.IsBusiness = ((this.lice.Trim() != "") ? 1 : 0);
            Conn conn = new Conn();
            this.sqlobj = conn.OleDbConn();
            this.sqlobj.Open();
            this.Orders = this.seltable_MHU("select count(id) as co from pa_orders where sendstate=0");
            this.Exchanges = this.seltable_MHU("select count(id) as co from pa_exchange where sendstate=0");
            this.Members = this.seltable_MHU("select count(id) as co from pa_member");
            this.Members_nocheck = this.seltable_MHU("select count(id) as co from pa_member where checked=-1");
            this.Members_nojh = this.seltable_MHU("select count(id) as co from pa_member where checked=0");
            // The user name fills the single ? placeholder, so only this user's unread inbox
            // messages are counted.
            this.Msgs = this.seltable_MHU("select count(id) as co from pa_msg_inbox where readed=0 and receiver=?", this.myUserName);
            this.Issue_datas = this.seltable_MHU("select count(id) as co from pa_issuedata where detail_checked=0 and work_username=?", this.myUserName);
            this.Reply_datas = this.seltable_MHU("select count(id) as co from pa_replydata where reply_state=0 and reply_username=?", this.myUserName);
            this.Fbk_datas = this.seltable_MHU("select count(id) as co from pa_feedback where reply_state=0");
            // Must run before the Sign_datas query, which puts myDepartmentId into its department
            // filter.
            this.GetUserDep();
            // The suffix keeps only sign items whose enddate is today or later, because
            // datediff(enddate, now) <= 0 when the end date has not yet passed.
            string str;
            if (this.myDbType == "0")
            {
                str = " and datediff('d',enddate,Now())<=0";
            }
            else
            {
                str = " and datediff(day,enddate,getdate())<=0";
            }
            // Counts sign items this user has not yet signed. The user is targeted when
            // username_ids or department_ids contains the id wrapped in commas; for example uid 7
            // matches ",3,7,12," but not ",17,".
            this.Sign_datas = this.seltable_MHU("select count(id) as co from pa_signdata where detail_id not in(select pa_sign.detail_id from pa_sign where pa_sign.username=? and pa_sign.thetable=pa_signdata.thetable and pa_sign.detail_id=pa_signdata.detail_id) and (username_ids like '%," + this.myUid + ",%'  or department_ids like '%," + this.myDepartmentId + ",%')" + str, this.myUserName);
            this.tableList();
            this.UpdateTaskDomain();
            this.DelExpiredMsgs();
            this.CheckDateDrt();
            this.DelOtherFiles();
            this.CronUpFiles();
            this.DelOrderList();
            this.sqlobj.Close();
        }

        /// <summary>
        /// Reads the user's department_id. With no matching row the field keeps its default of 0; a
        /// non-numeric value makes int.Parse throw.
        /// </summary>
        private void GetUserDep()
        {
            bool flag;
            string commandText = "select department_id from pa_member where username=?";
            OleDbCommand command = new OleDbCommand(commandText, this.sqlobj);
            command.Parameters.AddWithValue("?", this.myUserName ?? "");
            OleDbDataReader reader = (OleDbDataReader)command.ExecuteReader();
            flag = !reader.Read();
            if (!flag)
            {
                this.myDepartmentId = int.Parse(reader["department_id"].ToString());
            }
            reader.Close();
        }

        /// <summary>
        /// Runs a count query whose ? placeholders are bound in the order given, with null values
        /// sent as "". It returns the "co" column as text, or "0" when no row is read.
        /// </summary>
        private string seltable_MHU(string sql, params string[] values)
        {
            string str;
            OleDbCommand command = new OleDbCommand(sql, this.sqlobj);
            foreach (string value in values)
            {
                command.Parameters.AddWithValue("?", value ?? "");
            }
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                str = reader["co"].ToString();
            }
            else
            {
                str = "0";
            }
            reader.Close();
            return str;
        }

        /// <summary>
        /// Counts rows in Table for the current site, limited to iscg=0 and source_id=0. "noreply"
        /// counts unreplied rows and applies only when Ttype is "feedback", returning "0"
        /// otherwise. "nochecked" counts unchecked rows, and any other value counts all rows.
        /// </summary>
        protected string Get_Data(string Table, string Ttype, string thetype)
        {
            string commandText;
            string o = "";
            switch (thetype)
            {
                case "noreply":
                    if (Ttype != "feedback")
                    {
                        return "0";
                    }
                    commandText = "select count(id) as co from " + Table + " where site_id=" + this.SiteId + " and reply_state=0 and iscg=0 and source_id=0";
                    break;
                case "nochecked":
                    commandText = "select count(id) as co from " + Table + " where site_id=" + this.SiteId + " and checked=0 and iscg=0 and source_id=0";
                    break;
                default:
                    commandText = "select count(id) as co from " + Table + " where site_id=" + this.SiteId + " and iscg=0 and source_id=0";
                    break;
            }
            OleDbCommand command = new OleDbCommand(commandText, this.sqlobj);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                o = reader["co"].ToString();
            }
            else
            {
                o = "0";
            }
            reader.Close();
            // Non-zero pending counts are wrapped for highlighting; for example 3 unchecked rows
            // give "<span class='tx'>3</span>", while plain totals and zero stay as bare numbers.
            if (((thetype == "nochecked") || (thetype == "noreply")) && (o != "0"))
            {
                return ("<span class='tx'>" + o + "</span>");
            }
            return o;
        }

        /// <summary>
        /// Counts comments on one table for the current site; thetype 0 counts only unchecked
        /// comments and highlights a non-zero result the same way Get_Data does.
        /// </summary>
        protected string Get_Comments(string Table, int thetype)
        {
            string commandText;
            string str2 = "0";
            if (thetype == 0)
            {
                commandText = "select count(id) as co from pa_comments where thetable=? and site_id=" + this.SiteId + " and checked=0";
            }
            else
            {
                commandText = "select count(id) as co from pa_comments where  thetable=? and site_id=" + this.SiteId;
            }
            OleDbCommand command = new OleDbCommand(commandText, this.sqlobj);
            command.Parameters.AddWithValue("?", Table ?? "");
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                str2 = reader["co"].ToString();
            }
            else
            {
                str2 = "0";
            }
            reader.Close();
            if ((thetype == 0) && (str2 != "0"))
            {
                return ("<span class='tx'>" + str2 + "</span>");
            }
            return str2;
        }

        /// <summary>
        /// Loads the content tables enabled for this site, where site_ids holds comma-wrapped ids
        /// such as ",1,5,", in xuhao order, and binds them to the P_table repeater.
        /// </summary>
        private void tableList()
        {
            string str = "select thetable,table_name,thetype from pa_table where site_ids like '%," + this.SiteId.ToString() + ",%' order by xuhao";
            DataSet dataSet = new DataSet();
            OleDbDataAdapter adapter = new OleDbDataAdapter(str, this.sqlobj);
            adapter.Fill(dataSet, "tb");
            DataTable table = dataSet.Tables["tb"];
            // The user named "admin" sees every table. Any other user keeps a table only when
            // pa_member_tgset has a row for their uid with can_admin above 0.
            if (this.myUserName != "admin")
            {
                for (int num = 0; num < table.Rows.Count; num++)
                {
                    string str2 = "select id from pa_member_tgset where uid=" + this.myUid + " and mtype_id=0 and department_id=0 and site_id=" + this.SiteId + " and thetable=? and can_admin>0";
                    OleDbCommand command2 = new OleDbCommand(str2, this.sqlobj);
                    command2.Parameters.AddWithValue("?", table.Rows[num]["thetable"].ToString());
                    OleDbDataReader reader = (OleDbDataReader)command2.ExecuteReader();
                    if (!reader.Read())
                    {
                        // Delete only marks the row as deleted and leaves it in the collection, so
                        // indexing by num stays valid inside the loop. AcceptChanges then removes
                        // the marked rows before binding.
                        table.Rows[num].Delete();
                    }
                    reader.Close();
                }
                table.AcceptChanges();
            }
            this.P_table.DataSource = dataSet.Tables["tb"].DefaultView;
            this.P_table.DataBind();
        }

        /// <summary>
        /// Deletes this site's log rows older than log_expire days. With log_expire 30, a row dated
        /// 31 days ago gives datediff 31 &gt; 30 and is removed, while a row dated 30 days ago is
        /// kept.
        /// </summary>
        private void CheckDateDrt()
        {
            int num = 0;
            string str = "select log_expire from pa_webset where site_id=" + this.SiteId;
            OleDbCommand command = new OleDbCommand(str, this.sqlobj);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                num = int.Parse(reader["log_expire"].ToString());
            }
            reader.Close();
            // A log_expire of 0, or no pa_webset row for the site, turns log clean-up off.
            if (num != 0)
            {
                if (this.myDbType == "0")
                {
                    str = "delete from pa_log where site_id=" + this.SiteId + " and datediff('d',thedate,Now())>" + num;
                }
                else
                {
                    str = "delete from pa_log where site_id=" + this.SiteId + " and datediff(day,thedate,getdate())>" + num;
                }
                command = new OleDbCommand(str, this.sqlobj);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Uses msg_expire from the first pa_member_set row by id as a day limit for every user's
        /// inbox and outbox messages.
        /// </summary>
        private void DelExpiredMsgs()
        {
            int num = 0;
            string str = "select top 1 msg_expire from pa_member_set order by id";
            OleDbCommand command = new OleDbCommand(str, this.sqlobj);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                num = int.Parse(reader["msg_expire"].ToString());
            }
            reader.Close();
            // Zero, or no settings row, keeps all messages.
            if (num == 0)
            {
                return;
            }
            if (this.myDbType == "0")
            {
                str = "delete from pa_msg_inbox where datediff('d',thedate,Now())>" + num;
            }
            else
            {
                str = "delete from pa_msg_inbox where datediff(day,thedate,getdate())>" + num;
            }
            command = new OleDbCommand(str, this.sqlobj);
            command.ExecuteNonQuery();
            if (this.myDbType == "0")
            {
                str = "delete from pa_msg_outbox where datediff('d',thedate,Now())>" + num;
            }
            else
            {
                str = "delete from pa_msg_outbox where datediff(day,thedate,getdate())>" + num;
            }
            command = new OleDbCommand(str, this.sqlobj);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Collects every name in pa_table, including tables not enabled for this site. In each
        /// table, rows whose pinning has ended (istop=1 and actdate in the past) are unpinned and
        /// actdate is reset to thedate.
        /// </summary>
        private void CronUpFiles()
        {
            string tables = "";
            OleDbDataReader reader = new OleDbCommand("select thetable from pa_table", this.sqlobj).ExecuteReader();
            while (reader.Read())
            {
                tables = tables + "," + reader["thetable"].ToString();
            }
            reader.Close();
            // The list starts with a comma, so the first element after Split is empty and is
            // skipped below.
            string[] strArray = tables.Split(new char[] { ',' });
            for (int i = 0; i < strArray.Length; i++)
            {
                if (strArray[i] != "")
                {
                    string str;
                    if (this.myDbType == "0")
                    {
                        str = "update " + strArray[i] + " set istop=0,[actdate]=[thedate] where istop=1 and datediff('s',[actdate],Now())>0";
                    }
                    else
                    {
                        str = "update " + strArray[i] + " set istop=0,[actdate]=[thedate] where istop=1 and datediff(second,[actdate],getdate())>0";
                    }
                    new OleDbCommand(str, this.sqlobj).ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes uploads that are not tied to a record (detail_id below 1) and are more than one
        /// day old.
        /// </summary>
        private void DelOtherFiles()
        {
            string commandText;
            if (this.myDbType == "0")
            {
                commandText = "select [url],[thumbnail] from pa_file where detail_id<1 and datediff('d',thedate,Now())>1";
            }
            else
            {
                commandText = "select [url],[thumbnail] from pa_file where detail_id<1 and datediff(day,thedate,getdate())>1";
            }
            OleDbDataReader reader = new OleDbCommand(commandText, this.sqlobj).ExecuteReader();
            // The disk files are deleted while the rows are still readable; the rows are removed
            // only afterwards, so their paths are not lost.
            while (reader.Read())
            {
                this.DelFile(reader["url"].ToString());
                this.DelFile(reader["thumbnail"].ToString());
            }
            // The reader is closed before the delete command runs on the same connection.
            reader.Close();
            if (this.myDbType == "0")
            {
                commandText = "delete from pa_file where detail_id<1 and datediff('d',thedate,Now())>1 ";
            }
            else
            {
                commandText = "delete from pa_file where detail_id<1 and datediff(day,thedate,getdate())>1";
            }
            new OleDbCommand(commandText, this.sqlobj).ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes a disk file only for site-relative paths that start with "/e/upload/" and
        /// contain no colon. Paths under a "/zdy/" folder are kept, and a missing file is ignored.
        /// </summary>
        private void DelFile(string path)
        {
            if ((path == "") || (path.IndexOf(":") >= 0) || (path.IndexOf("/e/upload/") != 0))
            {
                return;
            }
            if (path.IndexOf("/zdy/") >= 0)
            {
                return;
            }
            path = Server.MapPath(path);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Deletes pa_orderlist rows with state 0 that are more than 30 days old.
        /// </summary>
        private void DelOrderList()
        {
            string commandText;
            if (this.myDbType == "0")
            {
                commandText = "delete from pa_orderlist where state=0 and datediff('d',thedate,Now())>30";
            }
            else
            {
                commandText = "delete from pa_orderlist where state=0 and datediff(day,thedate,getdate())>30";
            }
            new OleDbCommand(commandText, this.sqlobj).ExecuteNonQuery();
        }

        private void UpdateTaskDomain()
        {
            string domain = this.Request.ServerVariables["SERVER_NAME"].ToLower() + ":" + Request.Url.Port;
            // Get_TextForm doubles any single quote so the value stays inside the quoted SQL
            // literal.
            string commandText = "update pa_task set [domain]='" + this.Get_TextForm(domain) + "' where site_id=" + this.SiteId;
            OleDbCommand command = new OleDbCommand(commandText, this.sqlobj);
            command.ExecuteNonQuery();
            commandText = "update pa_task set [domain]='" + this.Get_TextForm(domain) + "' where site_id=0";
            command = new OleDbCommand(commandText, this.sqlobj);
            command.ExecuteNonQuery();
            if (this.myDbType == "0")
            {
                commandText = "update pa_task set isopen=0 where datediff('d',enddate,Now())>0";
            }
            else
            {
                commandText = "update pa_task set isopen=0 where datediff(day,enddate,getdate())>0";
            }
            command = new OleDbCommand(commandText, this.sqlobj);
            command.ExecuteNonQuery();
        }

        private string urlDoProcessUrl(string url)
        {
            string str = "localhost";
            if (!this.IsLocalHost(url) && (url.IndexOf(".") >= 0))
            {
                str = url.Replace("www.", "");
            }
            return str;
        }

        /// <summary>
        /// Matches the whole string against the loopback range, "localhost" and the 10.x,
        /// 172.16–172.31 and 192.168 private ranges; null is tested as "".
        /// </summary>
        private bool IsLocalHost(string possibleUrl)
        {
            foreach (string str in new string[] { 
                "^127[.]\\d{1,3}[.]\\d{1,3}[.]\\d{1,3}$", "^localhost$", "^10[.]\\d{1,3}[.]\\d{1,3}[.]\\d{1,3}$", "^172[.]((1[6-9])|(2\\d)|(3[01]))[.]\\d{1,3}[.]\\d{1,3}$", "^192[.]168[.]\\d{1,3}[.]\\d{1,3}$"
             })
            {
                if (Regex.IsMatch(possibleUrl == null ? "" : possibleUrl, str))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so O'Brien becomes O''Brien.
        /// Null or empty input gives "".
        /// </summary>
        private string Get_TextForm(string T_Value)
        {
            string str;
            if (!string.IsNullOrEmpty(T_Value))
            {
                T_Value = T_Value.Replace("'", "''");
                T_Value = T_Value.Replace("\"", "\"");
                str = T_Value;
            }
            else
            {
                str = "";
            }
            return str;
        }

        /// <summary>
        /// True only when the value is non-empty and every character, after lowercasing, is an
        /// ASCII letter, an ASCII digit or an underscore; for example "Ab_9" passes and "a-b"
        /// fails.
        /// </summary>
        private bool Get_IsLetterOrDigit(string cValue)
        {
            if (string.IsNullOrEmpty(cValue))
            {
                return false;
            }
            string str = "abcdefghijklmnopqrstuvwxyz0123456789_";
            string str2 = cValue.ToLower();
            int index = 0;
            while (true)
            {
                if (index >= str2.Length)
                {
                    break;
                }
                if (str.IndexOf(str2[index]) == -1)
                {
                    return false;
                }
                index++;
            }
            return true;
        }

        /// <summary>
        /// True only for a non-empty string made entirely of ASCII digits 0–9; "123" passes, while
        /// "-1", "1.5" and "" fail.
        /// </summary>
        private bool Get_InputNumber(string theValue)
        {
            string str;
            if (string.IsNullOrEmpty(theValue))
            {
                return false;
            }
            str = "0123456789";
            int index = 0;
            while (true)
            {
                if (index >= theValue.Length)
                {
                    break;
                }
                if (str.IndexOf(theValue[index]) == -1)
                {
                    return false;
                }
                index++;
            }
            return true;
        }
    }
}
