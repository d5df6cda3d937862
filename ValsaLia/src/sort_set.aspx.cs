/*
 * Serves a settings page for one row of pa_sort, or for a batch of them, and saves what the form
 * posts back. Page_Load runs only on a first request and reads the form field "post". "update"
 * saves one row, and with copy_set it also saves that row's descendants. "p_update" writes only
 * the ticked columns to every id in a list. Any other value loads the HTML option lists and the
 * current row into protected fields, then checks the table through pa_table. The two save paths
 * log the change and reply with a script that calls postover on the parent window.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace ValsaLia
{
    public partial class sort_set : System.Web.UI.Page
    {
        /// <summary>
        /// These protected string fields are filled by the load methods and are left for the page
        /// class built from the markup to read; the save methods also use several of them as
        /// working storage.
        /// </summary>
        protected string Add_Check, Edit_Check, Work_Id, Permissions, comment_open, comment_check, comment_anonymous, SortName, IsFinalSort, Works_Option, Mtype_Option;
        protected string Reply_UserName, Static_Dir;
        protected string TableType, TableName, posttype;
        private string TABLENAME, UserName;
        private int SiteId;
        /// <summary>
        /// A single connection is shared by every method here; each path opens it and closes it
        /// itself.
        /// </summary>
        OleDbConnection objconn;
        protected void Page_Load(object src, EventArgs e)
        {
            string post; ;//当前动作

            Conn get_conn = new Conn();
            objconn = get_conn.OleDbConn();

            // All work, the two save paths included, runs only when IsPostBack is false; a
            // postback gets no response body from this method.
            if (!IsPostBack)
            {
                // UserName is taken from the check object right after Master_Check and is used
                // later only as the user in the log entries.
                Master_Valicate Check = new Master_Valicate(); Check.Master_Check();//登录检测
                UserName = Check._UserName;

                // int.Parse throws if the SiteId cookie is not numeric; mtype_sel and both log
                // calls use this value.
                SiteId = int.Parse(Request.Cookies["SiteId"].Value);//站点ID;

                post = Request.Form["post"];
                switch (post)
                {
                    case "update":
                        this.update();
                        break;
                    case "p_update":
                        this.p_update();
                        break;
                    default:
                        // The three reads share one open connection, and each closes its reader
                        // before the next command runs on it.
                        objconn.Open();
                        this.works_sel();
                        this.mtype_sel();
                        this.table_edit();
                        objconn.Close();
                        break;
                }
            }

        }
        /// <summary>
        /// Builds option tags from pa_work in xuhao order; the id is compared as a string, so an
        /// option is marked selected only when Work_Id holds exactly the same text.
        /// </summary>
        private void works_sel()
        {
            Works_Option = "";
            string sql = "select id,[name] from pa_work order by xuhao";
            OleDbCommand objcom = new OleDbCommand(sql, objconn);
            OleDbDataReader objread = objcom.ExecuteReader();
            while (objread.Read())
            {
                if (Work_Id == objread["id"].ToString())
                {
                    Works_Option = Works_Option + "<option value='" + objread["id"] + "' selected>" + objread["name"] + "</option>";
                }
                else
                {
                    Works_Option = Works_Option + "<option value='" + objread["id"] + "'>" + objread["name"].ToString() + "</option>";
                }
            }
            objread.Close();
        }
        /// <summary>
        /// Rows with site_id 0 are listed for every site, along with the current site's own rows;
        /// for SiteId 3 the filter is "in(0,3)".
        /// </summary>
        private void mtype_sel()//会员类型
        {
            Mtype_Option = "";
            string sql = "select id,[name]  from pa_member_type where site_id in(0," + SiteId + ") order by xuhao";
            OleDbCommand objcom = new OleDbCommand(sql, objconn);
            OleDbDataReader objread = objcom.ExecuteReader();
            while (objread.Read())
            {
                Mtype_Option = Mtype_Option + "<option value='" + objread["id"].ToString() + "'>" + objread["name"] + "</option>";
            }
            objread.Close();
        }
        /// <summary>
        /// Sets posttype, which selects the save path for the next submit, and fills TableType and
        /// TableName from pa_table.
        /// </summary>
        private void table_edit()//当前表数据
        {
            OleDbDataReader objread;

            // A numeric id selects single-category mode; without one the page goes into batch mode
            // for the table named in the query string. IsInteger accepts a leading minus, so "-5"
            // passes and parses to -5.
            if (IsInteger(Request.QueryString["id"]))
            {
                int TFid = int.Parse(Request.QueryString["id"]);
                posttype = "update";
                string sql = "select * from pa_sort where id=" + TFid;
                OleDbCommand objcom = new OleDbCommand(sql, objconn);
                objread = objcom.ExecuteReader();
                // ToString turns a DBNull column into an empty string, so a null field shows up as
                // "".
                if (objread.Read())
                {
                    TABLENAME = objread["thetable"].ToString();
                    IsFinalSort = objread["final_sort"].ToString();
                    SortName = objread["sort_name"].ToString();
                    comment_open = objread["comment_open"].ToString();
                    comment_check = objread["comment_check"].ToString();
                    comment_anonymous = objread["comment_anonymous"].ToString();
                    Permissions = objread["permissions"].ToString();
                    Add_Check = objread["add_check"].ToString();
                    Edit_Check = objread["edit_check"].ToString();
                    Work_Id = objread["work_id"].ToString();
                    Reply_UserName = objread["reply_username"].ToString();
                    Static_Dir = objread["static_dir"].ToString();
                }
                else
                {
                    // Response.End stops the request here, so the pa_table lookup below never runs
                    // for an unknown id.
                    TABLENAME = "";
                    Response.Write("ID值无效");
                    Response.End();
                }
                objread.Close();
            }
            else
            {
                // In batch mode the table name comes from the query string without checks, and the
                // page treats the set as final sorts.
                TABLENAME = Request.QueryString["table"];
                posttype = "p_update";
                SortName = "批量设置属性";
                IsFinalSort = "1";
            }
            // mydataForm_sql doubles single quotes, and a missing table name becomes "", which
            // does not match a real table and leads to the "table无效" reply.
            string sql_z = "select table_name,thetype from pa_table where thetable='" + mydataForm_sql(TABLENAME) + "'";
            OleDbCommand objcom_z = new OleDbCommand(sql_z, objconn);
            objread = objcom_z.ExecuteReader();
            if (!objread.Read())
            {
                TableType = "";
                Response.Write("table无效");
                Response.End();
            }
            else
            {
                TableType = objread["thetype"].ToString();
                TableName = objread["table_name"].ToString();
            }
            objread.Close();
        }
        /// <summary>
        /// Writes the posted settings to one pa_sort row through a DataSet and a command builder,
        /// then, on request, copies them to all of the row's descendants.
        /// </summary>
        private void update()
        {
            int comment_open_num, comment_open_check, comment_open_anonymous;
            // comment_open must be present and numeric. The two checkboxes become 1 when they are
            // posted and 0 when they are not.
            comment_open_num = int.Parse(Request.Form["comment_open"]);
            comment_open_check = 1;
            comment_open_anonymous = 1;
            if (Request.Form["comment_check"] == null)
            {
                comment_open_check = 0;
            }
            if (Request.Form["comment_anonymous"] == null)
            {
                comment_open_anonymous = 0;
            }
            // The id list is wrapped in commas so that a whole entry can be matched: "2,5" becomes
            // ",2,5,", while "0,2" becomes ",0,2,", which holds ",0," and clears Permissions to
            // "".
            Permissions = "," + Request.Form["permissions"] + ",";
            if (Permissions.IndexOf(",0,") >= 0)
            {
                Permissions = "";
            }
            Add_Check = Request.Form["add_check"];
            Edit_Check = Request.Form["edit_check"];
            Work_Id = Request.Form["work_id"];
            Reply_UserName = Request.Form["reply_username"];
            Static_Dir = Request.Form["static_dir"];
            // If no pa_sort row has this id, Rows[0] throws, so the save fails before any write.
            int ID = int.Parse(Request.Form["id"]);
            string mysql = "select top 1 * from pa_sort where id=" + ID;
            objconn.Open();
            OleDbDataAdapter myda = new OleDbDataAdapter(mysql, objconn);
            // The command builder derives the UPDATE for myda.Update from this single-table
            // select, and it needs the table's primary key in the selected columns.
            OleDbCommandBuilder buildsql = new OleDbCommandBuilder(myda);
            DataSet ds_sort = new DataSet();
            myda.Fill(ds_sort, "table1");
            DataRow dr1 = ds_sort.Tables["table1"].Rows[0];

            dr1["comment_open"] = comment_open_num;
            dr1["comment_check"] = comment_open_check;
            dr1["comment_anonymous"] = comment_open_anonymous;
            dr1["permissions"] = Permissions;
            // add_check, edit_check and work_id must all parse as int, or the save throws before
            // myda.Update runs.
            dr1["add_check"] = int.Parse(Add_Check);
            dr1["edit_check"] = int.Parse(Edit_Check);
            dr1["work_id"] = int.Parse(Work_Id);
            dr1["reply_username"] = Reply_UserName;
            dr1["static_dir"] = Static_Dir;
            myda.Update(ds_sort, "table1");

            // Descendants are matched by their comma-wrapped parent_ids: for ID 7, ",1,7,12,"
            // matches but ",17," does not.
            IsFinalSort = Request.Form["FinalSort"];
            if (IsFinalSort == "0" && Request.Form["copy_set"] == "1")
            {
                string comment_open_num_str = "update pa_sort set comment_open=" + comment_open_num + ",";
                string mysql_son = comment_open_num_str + "comment_check=" + comment_open_check + ",comment_anonymous=" + comment_open_anonymous + ",permissions='" + mydataForm_sql(Permissions) + "',add_check=" + int.Parse(Add_Check) + ",edit_check=" + int.Parse(Edit_Check) + ",work_id=" + int.Parse(Work_Id) + ",reply_username='" + mydataForm_sql(Reply_UserName) + "',static_dir='" + mydataForm_sql(Static_Dir) + "' where parent_ids like '%," + ID + ",%'";
                OleDbCommand mycom_son = new OleDbCommand(mysql_son, objconn);
                mycom_son.ExecuteNonQuery();
            }
            objconn.Close();

            Log mylog = new Log();
            // The log text takes the category name from the query string, not from the form.
            mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "类别设置(" + Request.QueryString["name"] + ")");
            Response.Write("<script type='text/javascript'>parent.postover('提交成功!');</script>");
            Response.End();
        }
        /// <summary>
        /// Writes, for each id in the posted "ids" list, only the column groups whose *_set flag
        /// equals "1"; the other columns keep their values.
        /// </summary>
        private void p_update()
        {
            int comment_open_num, comment_open_check, comment_open_anonymous;
            comment_open_num = int.Parse(Request.Form["comment_open"]);
            comment_open_check = 1;
            comment_open_anonymous = 1;
            if (Request.Form["comment_check"] == null)
            {
                comment_open_check = 0;
            }
            if (Request.Form["comment_anonymous"] == null)
            {
                comment_open_anonymous = 0;
            }
            Permissions = "," + Request.Form["permissions"] + ",";
            if (Permissions.IndexOf(",0,") >= 0)
            {
                Permissions = "";
            }
            Add_Check = Request.Form["add_check"];
            Edit_Check = Request.Form["edit_check"];
            Work_Id = Request.Form["work_id"];
            Reply_UserName = Request.Form["reply_username"];

            // Every fragment starts with a comma and is added after "xuhao=xuhao", which changes
            // nothing, so the SET list is valid even when no flag is set. For example,
            // add_check_set=1 with add_check=2 gives "update pa_sort set xuhao=xuhao,add_check=2
            // where id=9".
            string columns_string = "";
            if (Request.Form["tg_visiter_set"] == "1")
            {
                columns_string = columns_string + ",permissions='" + mydataForm_sql(Permissions) + "'";
            }
            if (Request.Form["comment_open_set"] == "1")
            {
                // The comment checkbox values travel together, so comment_check and
                // comment_anonymous are reset along with comment_open.
                columns_string = columns_string + ",comment_open=" + comment_open_num + ",comment_check=" + comment_open_check + ",comment_anonymous=" + comment_open_anonymous;
            }
            if (Request.Form["add_check_set"] == "1")
            {
                columns_string = columns_string + ",add_check=" + int.Parse(Add_Check);
            }
            if (Request.Form["edit_check_set"] == "1")
            {
                columns_string = columns_string + ",edit_check=" + int.Parse(Edit_Check) + "";
            }
            if (Request.Form["work_id_set"] == "1")
            {
                columns_string = columns_string + ",work_id=" + int.Parse(Work_Id) + "";
            }
            if (Request.Form["reply_username_set"] == "1")
            {
                columns_string = columns_string + ",reply_username='" + mydataForm_sql(Reply_UserName) + "'";
            }
            if (Request.Form["static_dir_set"] == "1")
            {
                // static_dir is read straight from the form here, unlike the other values, which
                // were first copied into fields.
                columns_string = columns_string + ",static_dir='" + mydataForm_sql(Request.Form["static_dir"]) + "'";
            }
            // Empty entries are skipped, so "3,,5," updates ids 3 and 5. A non-numeric entry makes
            // int.Parse throw partway through, after the earlier ids have already been updated.
            string[] theid_array = Request.Form["ids"].Split(',');
            objconn.Open();
            for (int i = 0; i < theid_array.Length; i++)
            {
                if (theid_array[i] != "")
                {
                    string sql = "update pa_sort set xuhao=xuhao" + columns_string + " where id=" + int.Parse(theid_array[i]);
                    OleDbCommand objcom = new OleDbCommand(sql, objconn);
                    objcom.ExecuteNonQuery();
                }
            }

            objconn.Close();

            Log mylog = new Log();
            // The batch log entry names the table taken from the posted "tablename" field.
            mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "类别批设属性(所属表：" + Request.Form["tablename"] + ")");
            Response.Write("<script type='text/javascript'>parent.postover('提交成功!');</script>");
            Response.End();

        }
        /// <summary>
        /// Returns "" for null or empty input; otherwise it doubles every single quote so the value
        /// can sit inside a quoted SQL literal, so "O'Neil" becomes "O''Neil".
        /// </summary>
        private string mydataForm_sql(string strdata)//输入参数值，并返回值的时候用来转化 
        {
            string result;
            if (string.IsNullOrEmpty(strdata) == true)
            {
                result = "";
            }
            else
            {
                strdata = strdata.Replace("'", "''");
                strdata = strdata.Replace("\"", "\"");
                result = strdata;
            }
            return result;
        }
        /// <summary>
        /// Accepts a string of ASCII digits with an optional leading minus. Only one minus is
        /// removed, so "--5" fails on its second "-", and "12a" fails on "a".
        /// </summary>
        private bool IsInteger(string value)//检测是否为数字
        {
            string lower;
            bool result;
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            if (value.IndexOf("-") == 0)
            {
                value = value.Substring(1);
            }
            string str = "0123456789";
            lower = value.ToLower();
            result = true;
            // Only the characters are checked and not the size, so a very long digit string passes
            // here and the int.Parse that follows throws OverflowException.
            for (int i = 0; i < lower.Length; i++)
            {
                if (str.IndexOf(lower[i]) == -1)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }
    }
}
