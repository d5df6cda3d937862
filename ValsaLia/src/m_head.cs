/*
 * Guards an admin page at load time: it requires a Master cookie with a UID, reads the user and
 * site ids from cookies, and then checks the database to decide whether the request may continue.
 * Page_Load calls CheckAdminPermission, which opens the shared connection that
 * CheckTablePermission reuses, so the table checks only run inside that call. The value set
 * through Type picks the rule: some values map to a per-table column in pa_member_tgset or a
 * pa_issuedata row, the rest to a substring test on basic_permissions. Any refusal ends the
 * response, often after a script alert that sends the browser back.
 */
using System;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
//管理员权限
namespace ValsaLia
{
    public class m_head : System.Web.UI.UserControl
    {
        /// <summary>
        /// Opened in CheckAdminPermission and reused by CheckTablePermission; the finally in
        /// Page_Load closes it even when Response.End aborts the request.
        /// </summary>
        OleDbConnection objconn;
        string comm_user_name;
        string permissions;
        string nlmc;
        int comm_site_id;
        int admin_id;
        /// <summary>
        /// Write-only; the stored value selects the permission rule in CheckAdminPermission, and
        /// when it is empty or never set only the user lookup is done.
        /// </summary>
        public string Type
        {
            set
            {
                this.nlmc = value;
            }
        }
        protected void Page_Load(object src, EventArgs e)
        {
            {
                if ((Request.Cookies["Master"] != null))
                {
                    // Without a UID value the response ends with no output.
                    if (!(Request.Cookies["Master"].Values["UID"] != null))
                    {
                        Response.End();
                    }
                    else
                    {
                        // When the fc cookie is "0", expired Master and SiteId cookies are sent to
                        // the browser; the request's own cookies are unchanged, so the lines below
                        // still read them.
                        if ((Request.Cookies["fc"] != null))
                        {
                            if ((Request.Cookies["fc"].Value == "0"))
                            {
                                this.ClearLoginCookies();
                            }
                        }
                        // int.Parse throws on a missing or non-numeric value, so no permission
                        // check runs in that case.
                        this.admin_id = int.Parse(Request.Cookies["Master"].Values["UID"].ToString());
                        this.comm_site_id = int.Parse(Request.Cookies["SiteId"].Value);
                        // Response.End inside the check ends the request by throwing, so this
                        // finally is what closes the connection on refusal paths.
                        try
                        {
                            this.CheckAdminPermission();
                        }
                        finally
                        {
                            if (this.objconn != null)
                            {
                                this.objconn.Close();
                            }
                        }
                    }
                }
                else
                {
                    Response.End();
                }
            }
        }
        private void CheckAdminPermission()
        {
            Conn cn = new Conn();
            this.objconn = cn.OleDbConn();
            this.objconn.Open();
            // admin_id is an int, so only digits reach this SQL text.
            string sqlmember = "select username from pa_member where id=" + this.admin_id;
            OleDbCommand objcmda = new OleDbCommand(sqlmember, this.objconn);
            OleDbDataReader dr = objcmda.ExecuteReader();
            if (dr.Read())
            {
                this.comm_user_name = dr["username"].ToString();
            }
            else
            {
                // An id with no member row ends the request.
                Response.End();
            }
            dr.Close();
            // The account named admin skips every rule below.
            if ((this.comm_user_name == "admin"))
            {
                return;
            }
            if (string.IsNullOrEmpty(this.nlmc))
            {
                return;
            }
            #region 权限检查
            // Editing through member_add needs no further check.
            if ((this.nlmc == "member_add") && (Request.QueryString["act"] == "edit"))
            {
                return;
            }
            // field_list is checked as member_field for the member table; for any other table it
            // becomes empty, and since IndexOf of an empty string is 0 the basic_permissions test
            // below passes once a row exists.
            if ((this.nlmc == "field_list"))
            {
                if ((Request.QueryString["table"] == "pa_member"))
                {
                    this.nlmc = "member_field";
                }
                else
                {
                    this.nlmc = "";
                }
            }
            // Sent as a parameter, so a missing table value becomes an empty string in
            // CheckTablePermission.
            string used = Request.QueryString["table"];
            if ((this.nlmc == "sort_list"))
            {
                this.CheckTablePermission(used, "sort_admin");
                return;
            }
            if ((this.nlmc == "data_list"))
            {
                this.CheckTablePermission(used, "can_admin");
                return;
            }
            // A numeric id means an existing record: id=15 checks can_edit, while no id checks
            // can_add.
            if ((this.nlmc == "data_add"))
            {
                if (this.IsNumeric(Request.QueryString["id"]))
                {
                    this.CheckTablePermission(used, "can_edit");
                }
                else
                {
                    this.CheckTablePermission(used, "can_add");
                }
                return;
            }
            // pa_zt comments fall through to the basic_permissions test as zt_comment; other
            // tables use a column check, can_admin when a numeric detailid is given and
            // comments_admin otherwise.
            if ((this.nlmc == "comment_list"))
            {
                if ((Request.QueryString["table"] == "pa_zt"))
                {
                    this.nlmc = "zt_comment";
                }
                else
                {
                    if (this.IsNumeric(Request.QueryString["detailid"]))
                    {
                        this.CheckTablePermission(used, "can_admin");
                    }
                    else
                    {
                        this.CheckTablePermission(used, "comments_admin");
                    }
                    return;
                }
            }
            object[] objxxzq = new object[] { "select basic_permissions from pa_adminpermission where site_id=", this.comm_site_id, " and uid=", this.admin_id };
            string sqlxxzq = string.Concat(objxxzq);
            OleDbCommand cmd = new OleDbCommand(sqlxxzq, this.objconn);
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                this.permissions = dr["basic_permissions"].ToString();
            }
            else
            {
                this.permissions = "";
                // No permission row for this user and site ends the response without the alert.
                Response.End();
            }
            dr.Close();
            this.objconn.Close();
            // A substring test: with basic_permissions "data_list,member_field", the value
            // member_field passes, and so would any value contained in that text.
            if ((this.permissions.IndexOf(this.nlmc) >= 0))
            {
                return;
            }
            Response.Write("<script type='text/javascript'>alert('对不起，您没有管理权限!');history.back();</script>");
            Response.End();
            #endregion
        }
        /// <summary>
        /// Ends the response with an alert unless a matching row exists; it uses the connection
        /// CheckAdminPermission opened, so it must only be called from there.
        /// </summary>
        private void CheckTablePermission(string table, string field)
        {
            string sqlxxzq;
            OleDbCommand cmd;
            OleDbDataReader dr;
            // For edits tied to a work node, access depends on a pa_issuedata row for this user,
            // node, table and record with detail_checked=0 rather than on the column flags.
            if ((field == "can_edit") && this.IsNumeric(Request.QueryString["worknode"]))
            {
                // IsNumeric allows any digit string, so a value past int range makes int.Parse
                // throw OverflowException here.
                sqlxxzq = "select id from pa_issuedata where detail_checked=0 and work_username=? and work_node=" + int.Parse(Request.QueryString["worknode"]) + " and thetable=? and detail_id=?";
                cmd = new OleDbCommand(sqlxxzq, this.objconn);
                // OleDb binds ? parameters by position, so these three must stay in the order of
                // the placeholders in the SQL.
                cmd.Parameters.AddWithValue("?", (object)this.comm_user_name ?? "");
                cmd.Parameters.AddWithValue("?", (object)table ?? "");
                cmd.Parameters.AddWithValue("?", (object)Request.QueryString["id"] ?? DBNull.Value);
                dr = cmd.ExecuteReader();
                if (!dr.Read())
                {
                    Response.Write("<script type='text/javascript'>alert('对不起，您没有管理权限!');history.back();</script>");
                    Response.End();
                }
                dr.Close();
                return;
            }
            // field is placed in the SQL text as a column name; the callers above pass only
            // can_admin, sort_admin, can_edit, can_add or comments_admin. The row must also have
            // mtype_id and department_id of 0.
            sqlxxzq = "select id from pa_member_tgset where uid=" + this.admin_id + " and mtype_id=0 and department_id=0 and site_id=" + this.comm_site_id + " and thetable=? and " + field + ">0";
            cmd = new OleDbCommand(sqlxxzq, this.objconn);
            cmd.Parameters.AddWithValue("?", (object)table ?? "");
            dr = cmd.ExecuteReader();
            // The result is taken before Close so the reader is released before a refusal ends the
            // response.
            bool allowed = dr.Read();
            dr.Close();
            if (allowed)
            {
                return;
            }
            Response.Write("<script type='text/javascript'>alert('对不起，您没有管理权限!');history.back();</script>");
            Response.End();
        }
        private void ClearLoginCookies()
        {
            // New cookies with the same names and a past expiry tell the browser to delete its
            // copies.
            HttpCookie httpCookie = new HttpCookie("Master");
            HttpCookie httpCookie2 = new HttpCookie("SiteId");
            httpCookie.Expires = DateTime.Now.AddDays(-1.0);
            httpCookie2.Expires = DateTime.Now.AddDays(-1.0);
            this.Response.AppendCookie(httpCookie);
            this.Response.AppendCookie(httpCookie2);
        }

        /// <summary>
        /// 判断是否为数字
        /// </summary>
        private bool IsNumeric(string str_dgzb)
        {
            string str;
            // Null or empty is not numeric, so a missing query value never passes.
            if (string.IsNullOrEmpty(str_dgzb))
            {
                return false;
            }
            str = "0123456789";
            string str_dgzb2 = str_dgzb.ToLower();
            // Every character must be a digit 0-9: "007" returns true, while "-5", "1.5" and "12a"
            // return false.
            for (int i = 0; i < str_dgzb2.Length; i++)
            {
                if (str.IndexOf(str_dgzb2[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
