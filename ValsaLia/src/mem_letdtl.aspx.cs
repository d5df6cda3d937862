/*
 * Shows one message record and its replies, and stores a new or edited reply posted back from the
 * same page. Page_Load opens the one shared connection and checks the numeric detail id and the
 * table name taken from the query string. Without a "post" form field it loads the record and
 * binds the reply list; otherwise it checks the referrer and adds or edits a reply. The message's
 * reply state is kept in a field that binding reads through Show_Edit, so Show_Information has to
 * run before Show_Reply. After a reply is saved, the static detail page is rebuilt when the site
 * and record call for it.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web.UI.WebControls;

namespace ValsaLia
{

    public class mem_letdtl : System.Web.UI.UserControl
    {
        /// <summary>
        /// The single connection that every query in the control uses; Page_Load opens it, and each
        /// helper expects it to be open already.
        /// </summary>
        OleDbConnection myConn;
        OleDbCommand myCommand;
        protected PlaceHolder P_1;
        /// <summary>
        /// The reply list; it binds to pa_reply rows in Show_Reply, and its markup can call
        /// Show_Edit and Get_Url.
        /// </summary>
        protected Repeater P1;
        protected string Fb_Type;
        protected string Fb_Title;
        protected string Fb_UserName;
        protected string Fb_Date;
        protected string Fb_State;
        protected string Fb_Content;
        protected string Fb_Siteid;
        protected string Fb_Email;
        /// <summary>
        /// Id of the pa_model row for this table whose type is 'ajax' and whose name is
        /// '{ReplyInfo_Model}'; it stays null when there is no such row.
        /// </summary>
        protected string Model_Id;
        private string Html_Dir;
        private string Is_Html;
        private string lanmuId;
        private string sublanmuId;
        private string Content_Html;
        private string static_dir;
        private string static_file;
        private string UserName;
        private string Site_Id;
        private string TableName;
        private string UserTrueName;
        private string UserDepartment;
        /// <summary>
        /// Raw reply_state of the record; Show_Information sets it and Show_Edit reads it during
        /// binding.
        /// </summary>
        private string answer;
        /// <summary>
        /// One SQL text field that every helper reuses, so each query overwrites the one before it.
        /// </summary>
        private string sql;
        private int id;

        /// <summary>
        /// Write-only setter for the current user's name; it becomes the author of new replies and
        /// is the owner checked by Show_Edit and Edit_Reply, and the queries use an empty string
        /// when it is null.
        /// </summary>
        public string _UserName
        {
            set
            {
                UserName = value;
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            Conn conn = new Conn();
            myConn = conn.OleDbConn();
            Site_Id = Request.QueryString["s"];
            // Only the first request does work; a reply submission arrives as a plain form post
            // that carries a "post" field, not as a control postback.
            if (!Page.IsPostBack)
            {
                myConn.Open();
                // The id must parse as an int and the table name may hold only letters, digits and
                // underscores, because both are put straight into SQL text; if either fails, the
                // browser goes back one page.
                if (CheckRe(Request.QueryString["detailid"]) && IsTable(Request.QueryString["table"]))
                {
                    id = int.Parse(Request.QueryString["detailid"]);
                    TableName = Request.QueryString["table"];
                    if (Request.Form["post"] == null)
                    {
                        Show_Information();
                        Show_Reply();
                    }
                    else
                    {
                        // Only submissions get the referrer check; "add" inserts a reply, and any
                        // other value of "post" edits one.
                        CheckReferrer();
                        if (Request.Form["post"] == "add")
                        {
                            Add_Reply();
                        }
                        else
                            Edit_Reply();
                    }
                }
                else
                {
                    Response.Write("<script type='text/javascript'>history.back();</script>");
                    Response.End();
                }
                // Not reached on a successful add or edit, since those close the connection
                // themselves before Response.End stops the request.
                myConn.Close();
            }
        }
        private void Show_Information()
        {
            OleDbDataReader myReader;
            sql = "select * from " + TableName + " where id=" + id;
            myCommand = new OleDbCommand(sql, myConn);
            myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                Fb_UserName = myReader["username"].ToString();
                if (Fb_UserName == "")
                {
                    Fb_UserName = "匿名";
                }
                Fb_Siteid = myReader["site_id"].ToString();
                Fb_Email = myReader["email"].ToString();
                // Turns the numeric sort_id into a bracketed category name, such as "[News]", or
                // into an empty string when no such category exists.
                Fb_Type = get_one_infor_name(myReader["sort_id"].ToString());
                Fb_Title = myReader["title"].ToString();
                // Assumes thedate is a non-null DateTime; the result looks like "2020-01-05
                // 09:03:00".
                Fb_Date = ((DateTime)myReader["thedate"]).ToString("yyyy-MM-dd HH:mm:ss");
                Fb_Content = myReader["content"].ToString();
                answer = myReader["reply_state"].ToString();
                // State "2" marks the thread as closed and hides the reply form placeholder, "1"
                // marks it as answered, and any other value, empty included, shows the unanswered
                // label in red.
                switch (answer)
                {
                    case "2":
                        Fb_State = "已结束";
                        P_1.Visible = false;
                        break;
                    case "1":
                        Fb_State = "已回复";
                        break;
                    default:
                        Fb_State = "<span style='color:#ff0000'>未回复</span>";
                        break;
                }
            }
            myReader.Close();
            sql = "select id from pa_model where thetable='" + TableName + "' and thetype='ajax' and name='{ReplyInfo_Model}'";
            myCommand = new OleDbCommand(sql, myConn);
            myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                Model_Id = myReader["id"].ToString();
            }
            myReader.Close();
        }
        private void Show_Reply()
        {
            DataSet myDataSet;
            // Replies are matched on both the source table and the record id, and ordered by id so
            // that they appear in insertion order.
            sql = "select * from pa_reply where thetable='" + TableName + "' and detail_id=" + id + " order by id";
            myDataSet = new DataSet();
            OleDbDataAdapter myCommand = new OleDbDataAdapter(sql, myConn);
            myCommand.Fill(myDataSet, "reply");
            P1.DataSource = myDataSet.Tables["reply"].DefaultView;
            P1.DataBind();
        }
        private void Add_Reply()
        {
            DateTime dtd;
            DataSet myDataSet;
            OleDbDataAdapter myCommand;
            OleDbCommandBuilder objCommandBuilder;
            OleDbCommand updCommand;
            // Blank or whitespace-only content ends the method without a message or any database
            // change.
            if (Request.Form["fb_content"].Trim() == "")
            {
                return;
            }
            Get_Userinfo(UserName);
            dtd = DateTime.Now;
            // Marks the record as answered (state 1) in its own table and in pa_replydata before
            // the reply row is inserted.
            sql = "update " + TableName + " set reply_state=1 where id=" + id;
            updCommand = new OleDbCommand(sql, myConn);
            updCommand.ExecuteNonQuery();
            sql = "update pa_replydata set reply_state=1 where thetable='" + TableName + "' and detail_id=" + id;
            updCommand = new OleDbCommand(sql, myConn);
            updCommand.ExecuteNonQuery();
            // Reads one row only to get the pa_reply schema, so NewRow has the right columns and
            // the command builder can create the INSERT that Update runs.
            sql = "select top 1 * from pa_reply";
            myDataSet = new DataSet();
            myCommand = new OleDbDataAdapter(sql, myConn);
            objCommandBuilder = new OleDbCommandBuilder(myCommand);
            myCommand.Fill(myDataSet, "reply");
            DataRow myrow = myDataSet.Tables["reply"].NewRow();
            // The site id comes from the form field "siteid", not from the "s" query value that
            // the log uses; int.Parse throws if it is not numeric.
            myrow["site_id"] = int.Parse(Request.Form["siteid"]);
            myrow["detail_id"] = id;
            myrow["thetable"] = TableName;
            myrow["reply"] = Request.Form["fb_content"];
            myrow["username"] = UserName;
            myrow["truename"] = UserTrueName;
            myrow["department"] = UserDepartment;
            myrow["thedate"] = dtd;
            myDataSet.Tables["reply"].Rows.Add(myrow);
            myCommand.Update(myDataSet, "reply");
            Create_Html_index();
            myConn.Close();
            Log thelog = new Log();
            // Closes the connection first, because Response.End ends the request, and the log
            // entry uses the "s" query value as its site id.
            thelog.Save(int.Parse(Site_Id), 1, "add", 1, UserName, "回复信息");
            Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
            Response.End();
        }
        private void Edit_Reply()
        {
            DateTime dtd;
            DataSet myDataSet;
            OleDbDataAdapter myCommand;
            OleDbCommandBuilder objCommandBuilder;
            if (Request.Form["fb_content"].Trim() == "" || !CheckRe(Request.Form["replayid"]))
            {
                return;
            }
            Get_Userinfo(UserName);
            dtd = DateTime.Now;
            // The select filters on both the reply id and the current user, so another user's
            // reply returns no rows and falls into the error branch.
            sql = "select  * from pa_reply where id=" + Int32.Parse(Request.Form["replayid"]) + " and username=?";
            myDataSet = new DataSet();
            myCommand = new OleDbDataAdapter(sql, myConn);
            myCommand.SelectCommand.Parameters.AddWithValue("@username", UserName ?? "");
            // The command builder builds the UPDATE from this select; every editable column, the
            // author and date included, is rewritten from the form and the current user.
            objCommandBuilder = new OleDbCommandBuilder(myCommand);
            myCommand.Fill(myDataSet, "reply");
            if (myDataSet.Tables["reply"].Rows.Count > 0)
            {
                DataRow myrow = myDataSet.Tables["reply"].Rows[0];
                myrow["site_id"] = int.Parse(Request.Form["siteid"]);
                myrow["detail_id"] = id;
                myrow["thetable"] = TableName;
                myrow["reply"] = Request.Form["fb_content"];
                myrow["username"] = UserName;
                myrow["truename"] = UserTrueName;
                myrow["department"] = UserDepartment;
                myrow["thedate"] = dtd;
                myCommand.Update(myDataSet, "reply");
                Create_Html_index();
                myConn.Close();
                Log thelog = new Log();
                thelog.Save(int.Parse(Site_Id), 1, "edit", 1, UserName, "回复信息修改");
                Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
                Response.End();
            }
            else
            {
                Response.Write("<script type='text/javascript'>alert('修改出错!');location.href=location.href</script>");
                Response.End();
            }
        }
        private void Create_Html_index()
        {
            // Loads the site and record publishing flags into fields before the decision below is
            // made.
            Get_Is_Html(int.Parse(Site_Id), id);
            // Rebuilds only when the site's html flag is "1" and the record's html value is "2";
            // any error during the build is swallowed, so the reply stays saved.
            if (Is_Html == "1" && Content_Html == "2")
            {
                Build_Html bhi = new Build_Html();
                try
                {
                    bhi.Build_Detail(Html_Dir, static_dir, static_file, lanmuId, sublanmuId, id.ToString());
                }
                catch { }
            }
        }
        /// <summary>
        /// The id parameter hides the field of the same name, though callers pass that field
        /// anyway.
        /// </summary>
        private void Get_Is_Html(int thesiteid, int id)
        {
            OleDbDataReader thereader;
            sql = "select [directory],[html] from pa_site where id=" + thesiteid;
            myCommand = new OleDbCommand(sql, myConn);
            thereader = myCommand.ExecuteReader();
            // Reset on every call, so a record that is never read cannot keep a stale "2" and
            // trigger a rebuild.
            Content_Html = "0";
            if (thereader.Read())
            {
                Html_Dir = thereader["directory"].ToString();
                Is_Html = thereader["html"].ToString();
            }
            else
            {
                Html_Dir = null;
                Is_Html = "0";
                // An unknown site reloads the page and ends the request.
                Response.Write("<script type='text/javascript'>location.href=location.href</script>");
                Response.End();
            }
            thereader.Close();
            // Record-level paths are read only when the site publishes static pages.
            if (Is_Html == "1")
            {
                sql = "select [lanmu_id],[sublanmu_id],[static_dir],[static_file],[html] from " + TableName + " where id=" + id;
                myCommand = new OleDbCommand(sql, myConn);
                thereader = myCommand.ExecuteReader();
                if (thereader.Read())
                {
                    lanmuId = thereader["lanmu_id"].ToString();
                    sublanmuId = thereader["sublanmu_id"].ToString();
                    static_dir = thereader["static_dir"].ToString();
                    static_file = thereader["static_file"].ToString();
                    Content_Html = thereader["html"].ToString();
                }
                else
                {
                    static_dir = "";
                    static_file = "";
                    lanmuId = "";
                    sublanmuId = "";
                    Response.Write("<script type='text/javascript'>location.href=location.href</script>");
                    Response.End();
                }
                thereader.Close();
            }
        }
        /// <summary>
        /// The parameter hides the UserName field; the method fills UserTrueName and changes
        /// UserDepartment from a department id into a department name.
        /// </summary>
        private void Get_Userinfo(string UserName)
        {
            OleDbDataReader myReader;
            sql = "select department_id,truename from pa_member where username=?";
            myCommand = new OleDbCommand(sql, myConn);
            myCommand.Parameters.AddWithValue("@username", UserName ?? "");
            myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                UserTrueName = myReader["truename"].ToString();
                UserDepartment = myReader["department_id"].ToString();
            }
            else
            {
                UserTrueName = "";
                // An unknown member gets department "0", and the name lookup for id 0 then usually
                // finds no row and leaves the department empty.
                UserDepartment = "0";
            }
            myReader.Close();
            sql = "select name from pa_department where id=" + UserDepartment;
            myCommand = new OleDbCommand(sql, myConn);
            myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                UserDepartment = myReader["name"].ToString();
            }
            else
            {
                UserDepartment = "";
            }
            myReader.Close();
        }
        private string get_one_infor_name(string theid)
        {
            string Sort_Name;
            // int.Parse throws when sort_id is empty or not numeric.
            sql = "select sort_name from pa_sort where id=" + int.Parse(theid) + "";
            myCommand = new OleDbCommand(sql, myConn);
            OleDbDataReader myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                Sort_Name = "[" + myReader["sort_name"].ToString() + "]";
            }
            else
            {
                Sort_Name = "";
            }
            myReader.Close();
            return Sort_Name;
        }
        //留言地址验证
        private void CheckReferrer()
        {
            if (Request.ServerVariables["HTTP_REFERER"] != null)
            {
                String r = Request.ServerVariables["HTTP_REFERER"];
                r = r.Replace("http://", "");
                r = r.Replace("https://", "");
                String domain = r.Split('/')[0];
                String host = Request.ServerVariables["SERVER_NAME"];

                if (domain.Split(':')[0] != host)
                {

                    // Response.End stops the request, so the caller never reaches the add or edit
                    // code.
                    Response.Write("<script type='text/javascript'>alert('Invalid Submit');</script>");
                    Response.End();
                    return;
                }
            }
        }
        //显示修改界面
        protected string Show_Edit(string User)
        {
            string s;
            // Returns "none" for a closed thread, or for a reply whose author differs from the
            // current user, and "" only when the current user wrote it.
            if (answer == "2")
            {
                s = "none";
            }
            else
            {
                if (User == UserName)
                {
                    s = "";
                }
                else
                {
                    s = "none";
                }
            }
            return s;
        }

        protected string Get_Url(string Type)
        {
            // Builds a relative link to the index page, so Site_Id "3" with Type "5" gives
            // "index.aspx?s=3&type=5".
            string url = "index.aspx?s=" + Site_Id + "&type=" + Type;
            return url;
        }

        //验证表名
        private bool IsTable(string Str)
        {
            bool flag;
            if (string.IsNullOrEmpty(Str))
            {
                return false;
            }
            // The name is lowercased before the check, so "Pa_Data" passes, while "pa data" or
            // "pa;x" fails on the space or the semicolon; null or empty returns false.
            string testString = "abcdefghijklmnopqrstuvwxyz0123456789_";
            Str = Str.ToLower();
            for (int i = 0; i < Str.Length; i++)
            {
                if (testString.IndexOf(Str[i]) == -1)
                {

                    flag = false;
                    return flag;
                }
            }
            flag = true;
            return flag;
        }
        //验证id是否为数值型
        private bool CheckRe(string Input)
        {
            bool flag = false;
            if (Input != null && Input != "")
            {
                int outInt = 0;
                // True only for text that int.TryParse accepts: "42" and "-7" pass, but "4.2",
                // "abc", and values beyond the Int32 range fail.
                flag = int.TryParse(Input, out outInt);
                return flag;
            }
            else
                flag = false;
            return flag;
        }
    }
}
