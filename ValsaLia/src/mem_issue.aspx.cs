/*
 * Runs one step of a sign-off workflow for a single record, identified by a table name and a
 * record id from the query string. Page_Load checks the parameters and the acting user, then on a
 * first request either handles a posted action or loads data for display. For display,
 * Get_Condition reads the record, its pa_issuedata row and the site settings, Get_Edit builds the
 * node option list, and Issue_List binds the action history. For a posted "update", Data_SaveEdit
 * reloads the current node, checks the user against it, then records the action, advances the
 * workflow and optionally sends messages and builds static HTML. All steps share one
 * OleDbConnection and fields such as currnt_node, which earlier calls fill for later ones.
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
using System.Web.SessionState;
namespace ValsaLia
{
    public class mem_issue : System.Web.UI.Page
    {
        /// <summary>
        /// Opened in Page_Load on a first request and used by every data method here; Data_SaveEdit
        /// closes it itself, because Response.End stops Page_Load before its own Close runs.
        /// </summary>
        private OleDbConnection MyConnection;
        /// <summary>
        /// Taken from the query string after IsValidName, so it holds only letters, digits and
        /// underscores; it is spliced into SQL both as a table name and as the value of the
        /// thetable column.
        /// </summary>
        private string table;
        private string username;
        private int detailid;
        private int SiteId;
        /// <summary>
        /// Set by Update_State to 1 when a "pass" finds no later node; Data_SaveEdit then builds
        /// the static page.
        /// </summary>
        private int issue_checked;
        /// <summary>
        /// Sent to the parent window through postover: 1 normally, 0 when Build_Static catches an
        /// exception.
        /// </summary>
        private int build_state;
        protected int Work_Id;
        /// <summary>
        /// The pa_work_node id where the record currently sits, read from pa_issuedata.work_node; 0
        /// stands for a record sent back to its submitter.
        /// </summary>
        protected int currnt_node;
        /// <summary>
        /// The record's checked column, forced to 1 when the record row is missing.
        /// </summary>
        protected int data_checked;
        protected string DataTitle;
        /// <summary>
        /// Any rejected parameter writes an alert script and calls Response.End, which stops the
        /// request, so the int.Parse calls below only ever see values that IsNumeric accepted.
        /// </summary>
        protected void Page_Load(object src, EventArgs e)
        {
            if (!IsValidName(Request.QueryString["table"]) || !IsNumeric(Request.QueryString["detailid"]) || !IsNumeric(Request.QueryString["workid"]))
            {
                Response.Write("<script type='text/javascript'>alert('参数错误!');parent.CloseDialog()</script>");
                Response.End();
            }
            // from=master takes the administrator path, with SiteId read from the SiteId cookie;
            // every other value requires the Member cookie and takes SiteId from the "s" query
            // value.
            if (Request.QueryString["from"] == "master")
            {
                //管理员权限验证
                Master_Valicate user = new Master_Valicate();
                user.Master_Check();
                username = user._UserName;
                // int.Parse throws if the SiteId cookie is missing or not an integer.
                SiteId = int.Parse(Request.Cookies["SiteId"].Value);
            }
            else
            {
                if (Request.Cookies["Member"] == null)
                {
                    Response.Write("<script type='text/javascript'>alert('未登录或登录失效!');parent.CloseDialog()</script>");
                    Response.End();
                }
                //无单位权限验证
                Member_Valicate user = new Member_Valicate();
                user.Member_Check();
                username = user._UserName;
                // The table check repeats the one above, so in practice only the "s" value decides
                // this branch.
                if (IsNumeric(Request.QueryString["s"]) && IsValidName(Request.QueryString["table"]))
                {
                    SiteId = int.Parse(Request.QueryString["s"]);
                }
                else
                {
                    SiteId = 0;
                    Response.Write("<script type='text/javascript'>alert('参数错误!');parent.CloseDialog()</script>");
                    Response.End();
                }
            }
            table = Request.QueryString["table"];
            detailid = int.Parse(Request.QueryString["detailid"]);
            Work_Id = int.Parse(Request.QueryString["workid"]);
            if (!Page.IsPostBack)
            {
                Conn MyConn = new Conn();
                MyConnection = MyConn.OleDbConn();
                MyConnection.Open();
                // A form field "post" equal to "update" selects the action path; anything else
                // renders the page.
                if (Request.Form["post"] == "update")
                {
                    Data_SaveEdit();
                }
                else
                {
                    // Get_Condition must run first: it sets currnt_node, which Get_Edit uses to
                    // mark the selected option, and it may redirect to another domain before
                    // anything is rendered.
                    Get_Condition();
                    Get_Edit();
                    Issue_List();
                }
                MyConnection.Close();
            }
        }
        /// <summary>
        /// Writes one history row to pa_issue. For "pass" and "rework" the stored label comes from
        /// the form, with a fixed default when that field is empty. If the field is absent
        /// altogether, act becomes null, the default is skipped, and an empty string is stored. Any
        /// other act value is stored unchanged.
        /// </summary>
        private void Add_Issue(string act)
        {
            string reply = Request.Form["reply"];
            switch (act)
            {
                case "pass":
                    act = Request.Form["current_passname"];
                    if (act == "")
                    {
                        act = "通过";
                    }
                    break;
                case "rework":
                    act = Request.Form["current_reworkname"];
                    if (act == "")
                    {
                        act = "退回";
                    }
                    break;
            }
            // OleDb binds "?" markers by position, so the three AddWithValue calls must keep the
            // order act, reply, username used in the column list.
            string sSql = "insert into pa_issue([site_id],[thetable],[detail_id],[act],[work_node],[reply],[username]) values(" + SiteId + ",'" + table + "'," + detailid + ",?," + currnt_node + ",?,?)";
            OleDbCommand InsertCommand = new OleDbCommand(sSql, MyConnection);
            InsertCommand.Parameters.AddWithValue("?", act ?? "");
            InsertCommand.Parameters.AddWithValue("?", reply ?? "");
            InsertCommand.Parameters.AddWithValue("?", username ?? "");
            InsertCommand.ExecuteNonQuery();
        }
        /// <summary>
        /// Mails the next node's user when that node asks for a notice. DataTitle is overwritten
        /// with an HTML fragment wrapping the title, and if no pa_member row matches the user,
        /// nothing is sent.
        /// </summary>
        private void Send_Notice(string work_username)
        {
            if (DataTitle != null)
            {
                DataTitle = "，信息标题：<font color='#0066ff'>" + DataTitle + "</font>。";
            }
            string sSql = "select [email] from pa_member where username=?";
            OleDbCommand SelectCommand = new OleDbCommand(sSql, MyConnection);
            SelectCommand.Parameters.AddWithValue("?", work_username ?? "");
            OleDbDataReader MyDataReader = SelectCommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                SendMessage sender = new SendMessage(SiteId);
                sender.SendEmail(MyDataReader["email"].ToString(), "", "", "您有新的签发任务！", work_username + "！您好：<br>&nbsp;&nbsp;&nbsp;&nbsp;有新的信息等待您签发" + DataTitle);
            }
            MyDataReader.Close();
        }
        /// <summary>
        /// Moves the record to its next workflow node and stamps the result on four tables. The
        /// "pass" path takes the node in the same work whose id is the next larger one: with nodes
        /// 5, 8 and 12 and currnt_node 8, it moves to node 12. From node 12 no row exists, so the
        /// record is marked checked and stays at its node, with the current user and the form's
        /// pass label. The "rework" path jumps to the node id posted by the form.
        /// </summary>
        private void Update_State(string act)
        {
            int isChecked = 0;
            int nextNode;
            int recheckNode = 0;
            string workState;
            string workUser;
            string sendNotice;
            string sSql;
            OleDbCommand SelectCommand;
            OleDbDataReader MyDataReader;
            if (act == "pass")
            {
                sSql = "select top 1 id,work_username,process_name,send_notice from pa_work_node where work_id=" + Work_Id + " and id>" + currnt_node + " order by id";
                SelectCommand = new OleDbCommand(sSql, MyConnection);
                MyDataReader = SelectCommand.ExecuteReader();
                if (MyDataReader.Read())
                {
                    nextNode = int.Parse(MyDataReader["id"].ToString());
                    workUser = MyDataReader["work_username"].ToString();
                    workState = MyDataReader["process_name"].ToString();
                    sendNotice = MyDataReader["send_notice"].ToString();
                }
                else
                {
                    isChecked = 1;
                    nextNode = currnt_node;
                    workUser = current_username;
                    workState = Request.Form["current_passname"];
                    sendNotice = "0";
                }
                MyDataReader.Close();
            }
            else
            {
                // int.Parse throws if current_reworknode is missing or not an integer.
                int reworkNode = int.Parse(Request.Form["current_reworknode"]);
                sSql = "select id,work_username,send_notice from pa_work_node where work_id=" + Work_Id + " and id=" + reworkNode;
                SelectCommand = new OleDbCommand(sSql, MyConnection);
                MyDataReader = SelectCommand.ExecuteReader();
                if (MyDataReader.Read())
                {
                    nextNode = int.Parse(MyDataReader["id"].ToString());
                    workUser = MyDataReader["work_username"].ToString();
                    workState = Request.Form["current_reworkname"];
                    sendNotice = MyDataReader["send_notice"].ToString();
                }
                else
                {
                    // No matching node (for example a target of 0) sends the record back to node 0
                    // with no assigned user, and only in this case is recheck_node taken from the
                    // form; elsewhere it stays 0.
                    nextNode = 0;
                    workUser = "";
                    workState = Request.Form["current_reworkname"];
                    sendNotice = "0";
                    recheckNode = int.Parse(Request.Form["current_rechecked_node"]);
                }
                MyDataReader.Close();
            }
            // Kept in a field so Data_SaveEdit can decide after this call whether to build the
            // static page.
            issue_checked = isChecked;
            OleDbCommand UpdateCommand;
            // The update time is written as a "yyyy-MM-dd HH:mm:ss" text literal taken from the
            // server clock.
            sSql = "update pa_issuedata set detail_checked=" + isChecked + ",work_node=" + nextNode + ",work_state=?,work_username=?,recheck_node=" + recheckNode + ",thedate='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where thetable='" + table + "' and  detail_id=" + detailid;
            UpdateCommand = new OleDbCommand(sSql, MyConnection);
            UpdateCommand.Parameters.AddWithValue("?", workState ?? "");
            UpdateCommand.Parameters.AddWithValue("?", workUser ?? "");
            UpdateCommand.ExecuteNonQuery();
            string title = Request.Form["title"] ?? "";
            sSql = "update " + table + " set [title]=?,checked=" + isChecked + " where id=" + detailid;
            UpdateCommand = new OleDbCommand(sSql, MyConnection);
            UpdateCommand.Parameters.AddWithValue("?", title);
            UpdateCommand.ExecuteNonQuery();
            // Same change applied to rows in the record's table whose source_id points at this
            // record, so copies of it follow the original's title and checked state.
            sSql = "update " + table + " set [title]=?,checked=" + isChecked + " where source_id=" + detailid;
            UpdateCommand = new OleDbCommand(sSql, MyConnection);
            UpdateCommand.Parameters.AddWithValue("?", title);
            UpdateCommand.ExecuteNonQuery();
            sSql = "update pa_alldata set [title]=?,checked=" + isChecked + " where thetable='" + table + "' and detail_id=" + detailid;
            UpdateCommand = new OleDbCommand(sSql, MyConnection);
            UpdateCommand.Parameters.AddWithValue("?", title);
            UpdateCommand.ExecuteNonQuery();
            // The notice goes to workUser, so on a final "pass" it would go to the current node's
            // user, but sendNotice is "0" there.
            if (sendNotice == "1")
            {
                Send_Notice(workUser);
            }
        }
        /// <summary>
        /// Delegates the deletion to CommMethod, handing over the already open shared connection
        /// through _conn.
        /// </summary>
        private void Data_Delete()
        {
            CommMethod method = new CommMethod(SiteId);
            method._conn = MyConnection;
            method.Delete_Data(table, detailid);
        }
        /// <summary>
        /// Reads the record's work_node and only then loads that node. The reader is closed first
        /// because Get_CurrentNode runs its own query on the same connection. With no pa_issuedata
        /// row, currnt_node stays 0 and the current_* fields stay unset.
        /// </summary>
        private void Load_CurrentNode()
        {
            string sSql = "select work_node from pa_issuedata where thetable='" + table + "' and  detail_id=" + detailid;
            OleDbCommand SelectCommand = new OleDbCommand(sSql, MyConnection);
            OleDbDataReader MyDataReader = SelectCommand.ExecuteReader();
            bool found = false;
            if (MyDataReader.Read())
            {
                currnt_node = int.Parse(MyDataReader["work_node"].ToString());
                found = true;
            }
            MyDataReader.Close();
            if (found)
            {
                Get_CurrentNode(currnt_node);
            }
        }
        /// <summary>
        /// Applies one posted action and ends the response with a script call to the parent window.
        /// Fields filled by Load_CurrentNode decide the permission checks, so it must run first.
        /// </summary>
        private void Data_SaveEdit()
        {
            Load_CurrentNode();
            // Only the node's assigned user or "admin" may act. When no node was loaded,
            // current_username is null and any non-null username other than "admin" is refused.
            if ((username != current_username) && (username != "admin"))
            {
                Response.Write("<script type='text/javascript'>alert('此步骤您无权限操作!');</script>");
                Response.End();
            }
            // author and the title come from the posted form here, not from the database as they
            // do on display.
            author = Request.Form["author"];
            DataTitle = Request.Form["current_title"];
            string title = DataTitle;
            // The log keeps at most 50 characters: a 60-character title is logged as its first 50
            // characters plus "...".
            if (title.Length > 50)
            {
                title = title.Substring(0, 50) + "...";
            }
            string act = Request.Form["act"];
            Log log = new Log();
            switch (act)
            {
                case "pass":
                    Add_Issue(act);
                    Update_State(act);
                    log.Save(SiteId, 1, "issue", 1, username, "签发信息：通过(标题：" + title + ")");
                    break;
                case "rework":
                    Add_Issue(act);
                    Update_State(act);
                    log.Save(SiteId, 1, "issue", 1, username, "签发信息：退回(标题：" + title + ")");
                    break;
                case "delete":
                    // Deletion is refused only when can_delete was loaded with a value other than
                    // "1" and the user isn't "admin"; a null can_delete (no workflow row) lets it
                    // through.
                    if ((can_delete != null) && (can_delete != "1") && (username != "admin"))
                    {
                        Response.Write("<script type='text/javascript'>alert('此步骤您无权限操作!');</script>");
                        Response.End();
                    }
                    Data_Delete();
                    log.Save(SiteId, 1, "issue", 1, username, "签发信息：删除信息(标题：" + title + ")");
                    break;
            }
            // Message and mail sending run for every act value, including ones that matched no
            // case above.
            if (Request.Form["sendmsg"] == "1")
            {
                Send_Msg();
            }
            if (Request.Form["sendmail"] == "1")
            {
                Send_Mail();
            }
            // Build_Static does nothing unless the record's own html column is 2, so both calls
            // below depend on the record as well as the form.
            if ((Request.Form["is_static"] == "1") && (Request.Form["data_html"] == "2"))
            {
                Build_Static();
            }
            // Reset after the optional build above, so only a failure in the build triggered by
            // issue_checked reaches the parent window.
            build_state = 1;
            if (issue_checked == 1)
            {
                Build_Static();
            }
            MyConnection.Close();
            Response.Write("<script type='text/javascript'>parent.postover('" + act + "'," + build_state + ")</script>");
            Response.End();
        }
        /// <summary>
        /// Generates the static detail page only when the record's html column is 2 and the row
        /// exists. Any exception from the builder is caught and turned into build_state 0, so the
        /// response still completes.
        /// </summary>
        private void Build_Static()
        {
            string sSql = "select id,site_dir,static_dir,static_file,lanmu_id,sublanmu_id from " + table + " where [html]=2 and id=" + detailid;
            OleDbCommand SelectCommand = new OleDbCommand(sSql, MyConnection);
            OleDbDataReader MyDataReader = SelectCommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                Build_Html builder = new Build_Html();
                try
                {
                    builder.Build_Detail(MyDataReader["site_dir"].ToString(), MyDataReader["static_dir"].ToString(), MyDataReader["static_file"].ToString(), MyDataReader["lanmu_id"].ToString(), MyDataReader["sublanmu_id"].ToString(), MyDataReader["id"].ToString());
                }
                catch
                {
                    build_state = 0;
                }
            }
            MyDataReader.Close();
        }
        /// <summary>
        /// Adds an inbox message to the record's author. The "top 1 *" query only gives the adapter
        /// the table's columns; the command builder then generates the insert for the one new row
        /// when Update runs. An empty author skips sending.
        /// </summary>
        private void Send_Msg()
        {
            if (author != "")
            {
                string sender = username;
                string title = Request.Form["fb_title"];
                string content = Request.Form["reply"];
                DateTime thedate = DateTime.Now;
                string sSql = "select top 1 * from pa_msg_inbox";
                OleDbDataAdapter MyAdapter = new OleDbDataAdapter(sSql, MyConnection);
                OleDbCommandBuilder MyBuilder = new OleDbCommandBuilder(MyAdapter);
                DataSet MyDataSet = new DataSet();
                MyAdapter.Fill(MyDataSet, "msg");
                DataRow MyRow = MyDataSet.Tables["msg"].NewRow();
                MyRow["Site_id"] = SiteId;
                MyRow["sender"] = sender;
                MyRow["receiver"] = author;
                MyRow["title"] = title;
                MyRow["content"] = content;
                MyRow["readed"] = 0;
                MyRow["thedate"] = thedate;
                MyDataSet.Tables["msg"].Rows.Add(MyRow);
                MyAdapter.Update(MyDataSet, "msg");
            }
        }
        /// <summary>
        /// Mails the reply text to the author. The address comes from Get_AuthorEmail and is an
        /// empty string when the author has no pa_member row.
        /// </summary>
        private void Send_Mail()
        {
            if (author != "")
            {
                string title = Request.Form["fb_title"];
                string content = Request.Form["reply"];
                string email = Get_AuthorEmail();
                SendMessage sender = new SendMessage(SiteId);
                sender.SendEmail(email, "", "", title, content);
            }
        }
        /// <summary>
        /// Returns the email of the pa_member row matching author, or an empty string when none
        /// matches.
        /// </summary>
        private string Get_AuthorEmail()
        {
            string email = "";
            string sSql = "select email from pa_member where username=?";
            OleDbCommand SelectCommand = new OleDbCommand(sSql, MyConnection);
            SelectCommand.Parameters.AddWithValue("?", author ?? "");
            OleDbDataReader MyDataReader = SelectCommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                email = MyDataReader["email"].ToString();
            }
            MyDataReader.Close();
            return email;
        }
        /// <summary>
        /// Binds every history row for this record to the plist repeater, newest first by id. The
        /// shared connection is still open during DataBind.
        /// </summary>
        private void Issue_List()
        {
            string sSql = "select * from pa_issue where thetable='" + table + "' and detail_id=" + detailid + " order by id desc";
            DataSet MyDataSet = new DataSet();
            OleDbDataAdapter MyAdapter = new OleDbDataAdapter(sSql, MyConnection);
            MyAdapter.Fill(MyDataSet, "list");
            plist.DataSource = MyDataSet.Tables["list"].DefaultView;
            plist.DataBind();
        }
        protected System.Web.UI.WebControls.Repeater plist;
        /// <summary>
        /// Builds the option HTML for every node of the work, unless viewstate=1 is passed. The
        /// node matching currnt_node is marked selected and red. Node_List starts null, and string
        /// concatenation treats null as empty, so the first += works.
        /// </summary>
        private void Get_Edit()
        {
            if (Request.QueryString["viewstate"] != "1")
            {
                string sSql;
                OleDbCommand SelectCommand;
                sSql = "select * from pa_work_node where work_id=" + Work_Id;
                SelectCommand = new OleDbCommand(sSql, MyConnection);
                OleDbDataReader MyDataReader;
                MyDataReader = SelectCommand.ExecuteReader();
                while (MyDataReader.Read())
                {
                    if (currnt_node.ToString() == MyDataReader["id"].ToString())
                    {
                        Node_List += "<option value='" + MyDataReader["id"].ToString() + "' style='color:#ff0000' selected>" + MyDataReader["name"].ToString() + "</option>\r\n";
                    }
                    else
                    {
                        Node_List += "<option value='" + MyDataReader["id"].ToString() + "'>" + MyDataReader["name"].ToString() + "</option>\r\n";
                    }
                }
                // At node 0 no pa_work_node row can match, so an option with value 0 and a fixed
                // label is put first and selected instead.
                if (currnt_node == 0)
                {
                    Node_List = "<option value='0' style='color:#ff0000' selected>退回提交者</option>\r\n" + Node_List;
                }
                MyDataReader.Close();
            }
        }
        protected string Is_Static;
        protected string Node_List;
        protected string DataHtml;
        /// <summary>
        /// Loads the record, its workflow row and its site's static-page settings into the
        /// protected fields that the page shows. If the record is missing, site_id stays "0" and
        /// data_checked becomes 1. If no pa_issuedata row exists, the state shows a fixed label.
        /// </summary>
        private void Get_Condition()
        {
            string fdomain = "";
            string site_id = "0";
            Is_Static = "0";
            string sSql;
            sSql = "select [site_id],[title],[checked],[username],[html] from " + table + " where id=" + detailid;
            OleDbCommand SelectCommand;
            OleDbDataReader MyDataReader;
            SelectCommand = new OleDbCommand(sSql, MyConnection);
            MyDataReader = SelectCommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                //基本信息
                site_id = MyDataReader["site_id"].ToString();
                DataTitle = MyDataReader["title"].ToString();
                data_checked = int.Parse(MyDataReader["checked"].ToString());
                if (current_workid == "0")
                {
                    if (data_checked == 0)
                    {
                        current_work_state = "待审核";
                        can_delete = "1";
                    }
                    else
                    {
                        current_work_state = "已审核";
                    }

                }
                author = MyDataReader["username"].ToString();
                // html = "2" marks a record served as a static page; Build_Static and the redirect
                // check below both test for that value.
                DataHtml = MyDataReader["html"].ToString();
            }
            else
            {
                data_checked = 1;
            }
            MyDataReader.Close();
            sSql = "select work_id,work_node,work_state from pa_issuedata where thetable='" + table + "' and  detail_id=" + detailid;
            SelectCommand = new OleDbCommand(sSql, MyConnection);
            MyDataReader = SelectCommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                // Get_CurrentNode is called while this reader is still open and fills
                // current_username, the names of the pass and rework actions, and can_delete.
                current_workid = MyDataReader["work_id"].ToString();
                currnt_node = int.Parse(MyDataReader["work_node"].ToString());
                Get_CurrentNode(currnt_node);
                current_work_state = MyDataReader["work_state"].ToString();

            }
            else
            {
                current_work_state = "已审核";
            }
            MyDataReader.Close();
            //生成静态情况
            sSql = "select [html],[domain] from pa_site" + " where id=" + site_id;
            SelectCommand = new OleDbCommand(sSql, MyConnection);
            MyDataReader = SelectCommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                Is_Static = MyDataReader["html"].ToString();
                fdomain = MyDataReader["domain"].ToString().Trim();
            }
            MyDataReader.Close();
            // Redirects to the same workflow page on the site's own domain when the site uses
            // static pages, the record is static, the domain is set and differs from the current
            // host, and viewstate isn't 1. The connection is closed first because the request ends
            // there.
            if (Is_Static == "1")
            {
                //判断如果出现需要重新生成的情况,需要2次转向
                if ((DataHtml == "2") && (fdomain != "") && (fdomain != Request.ServerVariables["SERVER_NAME"]) && (Request.QueryString["viewstate"] != "1"))
                {
                    MyConnection.Close();
                    string url = "http://" + fdomain + "/e/member/issue.aspx?s=" + site_id + "&table=" + table + "&id=" + detailid + "&workid=" + Work_Id + "&ismaster=0";
                    Response.Redirect(url);
                    Response.End();
                }
            }
        }
        protected string author;
        protected string current_username;
        protected string current_workid;
        protected string current_process_name;
        protected string current_pass_name;
        protected string current_rework_name;
        protected string current_rework_node;
        protected string current_work_state;
        protected string current_rechecked_node;
        protected string can_delete;
        /// <summary>
        /// Fills the current_* fields from one pa_work_node row. With recheck_mode "1",
        /// current_rechecked_node becomes the node's own id, otherwise "0". With no matching row,
        /// only rework_node ("0") and can_delete ("1") are set, and the other fields keep their
        /// earlier values.
        /// </summary>
        private void Get_CurrentNode(int node)
        {
            string sSql = "select * from pa_work_node where id=" + node;
            OleDbCommand SelectCommand;
            OleDbDataReader MyDataReader;
            SelectCommand = new OleDbCommand(sSql, MyConnection);
            MyDataReader = SelectCommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                current_username = MyDataReader["work_username"].ToString();
                current_process_name = MyDataReader["process_name"].ToString();
                current_pass_name = MyDataReader["pass_name"].ToString();
                current_rework_name = MyDataReader["rework_name"].ToString();
                current_rework_node = MyDataReader["rework_node"].ToString();
                bool recheck_mode = MyDataReader["recheck_mode"].ToString() == "1";
                if (recheck_mode)
                {
                    current_rechecked_node = node.ToString();
                }
                else
                {
                    current_rechecked_node = "0";
                }
                can_delete = MyDataReader["can_delete"].ToString();
            }
            else
            {
                current_rework_node = "0";
                can_delete = "1";
            }
            MyDataReader.Close();
        }
        /// <summary>
        /// Returns a node's name, or an empty string when no row matches. int.Parse throws on a
        /// non-numeric id, and MyConnection must be open when this is called.
        /// </summary>
        protected string GetNodeName(string Nodeid)
        {
            string _getname;
            string sSql;
            OleDbCommand SelectCommand;
            sSql = "select [name] from pa_work_node where  id=" + int.Parse(Nodeid);
            SelectCommand = new OleDbCommand(sSql, MyConnection);
            OleDbDataReader MyDataReader;
            MyDataReader = SelectCommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                _getname = MyDataReader["name"].ToString();
            }
            else
            {
                _getname = "";
            }
            MyDataReader.Close();
            return _getname;
        }
        /// <summary>
        /// An empty name maps to a fixed label; a null name passes through as null.
        /// </summary>
        protected string GetUser(string str)
        {
            string _getuser;
            if (str == "")
            {
                _getuser = "匿名投稿";
            }
            else
            {
                _getuser = str;
            }
            return _getuser;
        }
        protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
        {
        }
        /// <summary>
        /// Accepts a non-empty string whose lowercased characters are all digits, a to z or
        /// underscore. "Pa_News2" passes, while "pa-news" and null fail.
        /// </summary>
        private bool IsValidName(string e)
        {
            bool result;
            if (string.IsNullOrEmpty(e) == false)
            {
                result = true;
                string i = "0123456789abcdefghijklmnopqrstuvwxyz_";
                string m = e.ToLower();
                int r = 0;
                while (r < m.Length)
                {
                    if (i.IndexOf(m[r]) == -1)
                    {
                        result = false;
                        break;
                    }
                    r++;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Uses int.TryParse, which allows a sign and surrounding whitespace, so "-5" passes while
        /// "12.5" and values beyond the int range fail.
        /// </summary>
        private bool IsNumeric(string e)
        {
            bool result;
            if (string.IsNullOrEmpty(e) == false)
            {
                int num;
                if (int.TryParse(e, out num))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }
    }
}
