/*
 * Shows one record from a table named in the query string, lists its replies, and lets the
 * signed-in user add, edit, delete or forward replies and close the record. Page_Load checks the
 * detailid and table query values and stores them in fields. On the first request it opens the
 * shared objConn and calls GetUserInfo, which fills the fields and labels the markup reads. Each
 * postback handler opens objConn itself and runs its SQL. It then either calls GetUserInfo again
 * to refill the page, or writes an alert script that reloads the page. Add, edit and delete also
 * call Set_Html, which rebuilds a static detail page when both the site and the record turn that
 * on.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;

namespace ValsaLia
{
public class data_reply : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.Label Lb_Email;
    protected System.Web.UI.WebControls.Label Username;
    protected System.Web.UI.WebControls.Label Lb_id;
    protected System.Web.UI.WebControls.Label Lb_siteid;
    protected System.Web.UI.WebControls.Label Lb_err;
    protected System.Web.UI.WebControls.Label Lb_zb;
    protected System.Web.UI.WebControls.Label Lb_Reply_UserName;
    protected System.Web.UI.WebControls.CheckBox C_State;
    protected System.Web.UI.WebControls.TextBox Reply;
    protected System.Web.UI.WebControls.TextBox Tranform_UserName;
    protected System.Web.UI.WebControls.Repeater P1;
    protected System.Web.UI.WebControls.Button Bt_Update;
    protected System.Web.UI.WebControls.Button Bt_Add;
    protected System.Web.UI.WebControls.Button Bt_Cancel;
    protected System.Web.UI.WebControls.LinkButton Lbt_Over;
    /// <summary>
    /// Created in every Page_Load but left closed. The helpers run commands on it without opening
    /// it, so each caller must open it first.
    /// </summary>
    OleDbConnection objConn;
    /// <summary>
    /// Protected so the markup can read them. GetUserInfo fills them, so on a postback they are
    /// only set if that request called GetUserInfo.
    /// </summary>
    protected string Fb_Title, Fb_Sort, Fb_Content,Fb_State,Fb_Date,Reply_State , Table_Name,Model_Id;
    /// <summary>
    /// sql is one shared scratch string that each method overwrites before it runs a command.
    /// appstatic, appdir, static_dir, static_file, aLanmu_id, sLanmu_id and html are filled by
    /// GetClassInfor for Set_Html.
    /// </summary>
    string appstatic,appdir,static_dir,static_file,username,username2,aLanmu_id,sLanmu_id,html, truename, department, department_id, Label_Name, sql, AddMsg;

    /// <summary>
    /// SuccessMsg is set to 1 by Data_Add and to 0 by Set_Html when the static build throws. Its
    /// value goes to the log entry.
    /// </summary>
    int siteid,detailid,SuccessMsg;

    protected void Page_Load(object sender, EventArgs e)
    {
        //验证是否登录
        Master_Valicate a = new Master_Valicate();
        a.Master_Check();
		// Taken after Master_Check. Used as the author of new replies and in Show_Edit's ownership
		// test.
		username = a._UserName;
        // A missing SiteId cookie makes the indexer return null, which throws here. A value that
        // is not a number makes int.Parse throw.
        siteid = int.Parse(Request.Cookies["SiteId"].Value);
        //判断参数的合法性
        if (!IsNumeric(Request.QueryString["detailid"]) || !EngNumOnly(Request.QueryString["table"]))
        {
            // Response.End stops the request, so no later code runs with Label_Name or detailid
            // unset.
            Response.Write("<script type='text/javascript'>history.back()</script>");
            Response.End();
        }
        else
        {
            // EngNumOnly allowed only letters, digits and underscore. This value is pasted into
            // SQL as a table name.
            Label_Name = Request.QueryString["table"];
            // IsNumeric allowed only digits, but a long value such as eleven nines still overflows
            // int.Parse and throws.
            detailid = int.Parse(Request.QueryString["detailid"]);
        }

        //数据库连接池
        Conn conn = new Conn();
        objConn = conn.OleDbConn();
        // Only the first request loads the record here. On postbacks each event handler reloads
        // what it needs.
        if (!IsPostBack)
        {
            objConn.Open();
            GetUserInfo();
            // username2 is set only when GetUserInfo found a pa_replydata row for this record.
            if (string.IsNullOrEmpty(username2))
            {
                Lb_zb.Text = "当前回复用户：未指定";
            }
            else
            {
                // The name is URL-encoded for the query string, then HTML-encoded for the
                // attribute and the link text.
                Lb_zb.Text = "当前回复用户：" + "<a href='member_info.aspx?username=" + HttpUtility.HtmlEncode(HttpUtility.UrlEncode(username2)) + "'>" + HttpUtility.HtmlEncode(username2) + "</a>";
            }
            objConn.Close();
        }
        else
        {
            // Clears any old message. Event handlers run after Page_Load, so Data_Tranform can
            // still set a new one.
            Lb_err.Text = "";
        }
    }
    /// <summary>
    /// Needs objConn open. It reads the record, the model id, the assigned reply user, the reply
    /// list and the display table name, in that order, and stores each in fields or labels.
    /// </summary>
    private void GetUserInfo()
    {
        sql = "select * from " + Label_Name + " where id=" + detailid;
        OleDbCommand objCmd = new OleDbCommand(sql, objConn);
        OleDbDataReader objReader = objCmd.ExecuteReader();
        // With no matching row the reader is closed and the request ends, so the column reads
        // below never run on an empty reader.
        if (!(objReader.Read()))
        {
            objReader.Close();
            Response.Write("<script type='text/javascript'>history.back()</script>");
            Response.End();
        } 
        Reply_State = objReader["reply_state"].ToString();
        // State "2" also hides the close link. Any value other than "1" or "2" is shown the same
        // way as "0".
        switch (Reply_State)
        {
            case "0":
                Fb_State = "<span style='color:#ff0000'>未回复</span>";
                break;
            case "1":
                Fb_State = "已回复";
                break; 
            case "2":
                Fb_State = "已结束";
                Lbt_Over.Visible = false;
                break ;
            default:
                Fb_State = "<span style='color:#ff0000'>未回复</span>";
                break;
        }
        // An empty username is shown as anonymous and gets no member link.
        if (objReader["username"].ToString() == "")
        {
            Username.Text = "发布人：匿名";
        }
        else
        {
            Username.Text = "发布人：<a href='member_info.aspx?username=" + HttpUtility.HtmlEncode(HttpUtility.UrlEncode(objReader["username"].ToString())) + "'>" + HttpUtility.HtmlEncode(objReader["username"].ToString()) + "</a>";
        }
        Fb_Title = objReader["title"].ToString();
        Fb_Content = objReader["content"].ToString();
        // The cast needs thedate to hold a date. A DBNull value throws. The text format is
        // year-month-day with 24-hour time.
        Fb_Date = ((DateTime)objReader["thedate"]).ToString("yyyy-MM-dd HH:mm:ss");
        // GetSortName runs its own query on objConn while this reader is still open.
        Fb_Sort = GetSortName(objReader["sort_id"].ToString());
        Lb_siteid.Text = objReader["site_id"].ToString();
        Lb_Email.Text = HttpUtility.HtmlEncode(objReader["email"].ToString());
        objReader.Close();
        sql = "select id from pa_model where thetable='" + Label_Name + "' and thetype='ajax' and name='{ReplyInfo_Model}'";
        objCmd = new OleDbCommand(sql, objConn);
        objReader = objCmd.ExecuteReader();
        // If no model row matches, Model_Id keeps its previous value, which is null on a fresh
        // request.
        if (objReader.Read())
        {
            Model_Id = objReader["id"].ToString();
        }
        objReader.Close();

        sql = "select reply_username from pa_replydata where detail_id=" + detailid + " and thetable='" + Label_Name + "'";
        objCmd = new OleDbCommand(sql, objConn);
        objReader = objCmd.ExecuteReader();
        // Only the first pa_replydata row for this record is used.
        if (objReader.Read())
        {
            username2 = objReader["reply_username"].ToString();
            Lb_Reply_UserName.Text = HttpUtility.HtmlEncode(username2);
            // With an empty reply user, the member lookup is skipped and truename and department
            // are left as they were.
            if (username2 != "")
            {
                GetRepliesUserInfo(username2);
            }
        }
        objReader.Close();
        // Binds the reply list before the last lookup. An empty result binds an empty repeater.
        Show_Reply_Info(Label_Name, detailid);
        sql = "select table_name from pa_table where thetable='" + Label_Name + "'";
        objCmd = new OleDbCommand(sql, objConn);
        objReader = objCmd.ExecuteReader();
        if (objReader.Read())
        {
            Table_Name = objReader["table_name"].ToString();
        }
        objReader.Close();
    }
    //显示帖子信息
    private void Show_Reply_Info(string t, int sid)
    {
        DataSet objDataSet;
        // Selects every pa_reply row whose table name and record id match the two arguments.
        sql = "select * from pa_reply where thetable='" + t + "' and detail_id=" + sid;
        objDataSet = new DataSet();
        OleDbDataAdapter objCommand = new OleDbDataAdapter(sql, objConn);
        objCommand.Fill(objDataSet, "reply");
        P1.DataSource = objDataSet.Tables["reply"].DefaultView;
        P1.DataBind();
        return;
    }
    /// <summary>
    /// Marks the record closed (state 2) both in the record's own table and in pa_replydata, then
    /// reloads the page data.
    /// </summary>
    protected void Feedback_Over(object sender, EventArgs e)
    {
        objConn.Open();
        //修改稿件状态
        sql = "update " + Label_Name + " set reply_state=2 where id=" + detailid;
        OleDbCommand objCommanda = new OleDbCommand(sql, objConn);
        objCommanda.ExecuteNonQuery();

        sql = "update pa_replydata set reply_state=2 where thetable='" + Label_Name + "' and detail_id=" + detailid;
        OleDbCommand objCommandb = new OleDbCommand(sql, objConn);
        objCommandb.ExecuteNonQuery();
        // Closing and reopening gives GetUserInfo an open connection with no readers left from the
        // updates.
        objConn.Close();
        objConn.Open();
        GetUserInfo();
        objConn.Close();
    }
    //编辑
    protected void Reply_Edit(object sender, CommandEventArgs e)
    {
        int reply_id;
        // The command argument carries the reply id. A value that is not a number throws.
        reply_id=int.Parse(e.CommandArgument.ToString());
        objConn.Open();
        sql = "select * from pa_reply where id=" + reply_id;
        OleDbCommand objCommand = new OleDbCommand(sql, objConn);
        OleDbDataReader objReader = objCommand.ExecuteReader();
        if (objReader.Read())
        {
            // Lb_id keeps the id across the postback so Data_Update knows which row to change. The
            // button swap puts the form into edit mode.
            Lb_id.Text = reply_id.ToString();
            Reply.Text = objReader["reply"].ToString();
            Bt_Update.Visible = true;
            Bt_Cancel.Visible = true;
            Bt_Add.Visible = false;
        }
        objReader.Close();
        objConn.Close();
        objConn.Open();
        // Only runs when the reply row was found. If no row matched, the form stays as it was, but
        // the page data is still reloaded.
        GetUserInfo();
        objConn.Close();
    }
    //删除
    protected void Reply_Delete(object sender, CommandEventArgs e)
    {
        int reply_id;
        reply_id = int.Parse(e.CommandArgument.ToString());
        objConn.Open();
        // Deletes the reply row only. The pa_replydata row is left as it is.
        sql = "delete from pa_reply where id=" + reply_id;
        OleDbCommand objCommand = new OleDbCommand(sql, objConn);
        objCommand.ExecuteNonQuery();
        objConn.Close();

        Log log = new Log();
        log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, username, "删除信息回复(所属表：" + Request.QueryString["name"] + ")");
         
        objConn.Open();
        // Checks whether any reply is left for this record. If none is, the record's state goes
        // back to 0.
        sql = "select id from pa_reply where thetable='" + Label_Name + "' and detail_id=" + detailid;
        objCommand = new OleDbCommand(sql, objConn);
        OleDbDataReader objReader = objCommand.ExecuteReader();
        if (!(objReader.Read()))
        {
            sql = "update " + Label_Name + " set reply_state=0  where id=" + detailid;
            objCommand = new OleDbCommand(sql, objConn);
            objCommand.ExecuteNonQuery();
        }
        objReader.Close();
        // Runs on the still-open connection. GetUserInfo and Set_Html both need it open.
        GetUserInfo();
        Set_Html();
        objConn.Close();
    }
    //更新
    protected void Data_Update(object sender, EventArgs e)
    {
        int id;
        string r_reply;
        objConn.Open();
        // Lb_id is filled by Reply_Edit. If it is empty, int.Parse throws.
        id = int.Parse(Lb_id.Text);
        r_reply = Reply.Text;
        // Text that is only whitespace is rejected. Otherwise the text is saved untrimmed.
        if (Reply.Text.Trim() != "")
        {
            sql = "select * from pa_reply where id=" + id;
            DataSet objDataSet = new DataSet();
            OleDbDataAdapter objCommand0 = new OleDbDataAdapter(sql, objConn);
            // The command builder writes the UPDATE from the select. It needs the table to have a
            // key column, and Rows[0] throws if the id no longer exists.
            OleDbCommandBuilder objCB = new OleDbCommandBuilder(objCommand0);
            objCommand0.Fill(objDataSet, "reply");
            DataRow objRow = objDataSet.Tables["reply"].Rows[0];
            objRow["reply"] = r_reply;
            objCommand0.Update(objDataSet, "reply");

            //发送邮件通知用户收到回复
            if (Request.Form["sendmail"] == "1")
            {
                SendNoteReply(r_reply);
            }

            Set_Html(); //生成静态

            objConn.Close();
            Log log = new Log();
            log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, username, "修改信息回复(所属表：" + Request.QueryString["name"] + ")");
            
            // Reassigning location.href reloads the page as a GET, so the refreshed reply list is
            // shown.
            Response.Write("<script type='text/javascript'>alert('修改成功!');location.href=location.href</script>");
            Response.End();
        }
        else
        {
            Response.Write("<script type='text/javascript'>alert('请输入回复的内容!');</script>");
            Response.End();
        }
    }
    //取消更新
    protected void Data_Cancel(object sender, EventArgs e)
    {
        Bt_Update.Visible = false;
        Bt_Cancel.Visible = false;
        Bt_Add.Visible = true;
        Reply.Text = "";
        objConn.Open();
        GetUserInfo();
        objConn.Close();
    }
    //添加
    protected void Data_Add(object sender, EventArgs e)
    {
        string r_reply;
        DateTime dateNow;
        OleDbCommand objCommand;
        objConn.Open();
        r_reply = Reply.Text;
        if (Reply.Text.Trim() != "")
        {
            // Fills truename and department for the new row. If the member has no department,
            // department keeps whatever value it had before.
            GetRepliesUserInfo(username);
            dateNow = DateTime.Now;

            //修改资料状态
            sql = "update " + Label_Name + " set reply_state=1 where id=" + detailid;
            objCommand = new OleDbCommand(sql, objConn);
            objCommand.ExecuteNonQuery();

            sql = "update pa_replydata set reply_state=1 where thetable='" + Label_Name + "' and detail_id=" + detailid;
            objCommand = new OleDbCommand(sql, objConn);
            objCommand.ExecuteNonQuery();
            //插入回复信息
            sql = "select * from pa_reply";
            DataSet objDataSet = new DataSet();
            OleDbDataAdapter objCommand1 = new OleDbDataAdapter(sql, objConn);
            OleDbCommandBuilder objCB = new OleDbCommandBuilder(objCommand1);
            objCommand1.Fill(objDataSet, "reply");
            DataRow objRow = objDataSet.Tables["reply"].NewRow();
            // Relies on the label keeping, across the postback, the site id that GetUserInfo put
            // there on the first request.
            objRow["site_id"] = int.Parse(Lb_siteid.Text);
            objRow["thetable"] = Label_Name;
            objRow["detail_id"] = detailid;
            objRow["reply"] = r_reply;
            objRow["username"] = username;
            objRow["truename"] = truename;
            objRow["department"] = department;
            objRow["thedate"] = dateNow;

            objDataSet.Tables["reply"].Rows.Add(objRow);

            objCommand1.Update(objDataSet, "reply");

            //发送邮件通知用户收到回复
            if (Request.Form["sendmail"] == "1")
            {
                SendNoteReply(r_reply);
            }

            // Reset before Set_Html, which may change them to a build-error message and 0. The log
            // then records the outcome.
            AddMsg = "";
            SuccessMsg = 1;
            
            //生成静态页
            Set_Html();
            objConn.Close();

            Log log = new Log();
            log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", SuccessMsg, username, "信息回复(所属表：" + Request.QueryString["name"] + ")" + AddMsg);
            
            Response.Write("<script type='text/javascript'>alert('回复成功!');location.href=location.href</script>");
            Response.End();
        }
        else
        {
            // No Response.End here, so the rest of the page still renders after the alert.
            Response.Write("<script type='text/javascript'>alert('请输入回复的内容!');;location.href=location.href</script>");
        }
    }
    //生成栏目和类别对应信息的静态页面
    private void Set_Html()
    {
        // GetClassInfor sets appstatic from the site and html from the record. The build runs only
        // when they are "1" and "2". For example, site "1" with record "0" skips it.
        GetClassInfor(siteid, detailid);
        if (appstatic == "1" && html == "2")
        {
            Build_Html b = new Build_Html();
            try
            {
                b.Build_Detail(appdir, static_dir, static_file, aLanmu_id.ToString(), sLanmu_id.ToString(), detailid.ToString());
            }
            catch (Exception ex)
            {
                // A build failure does not stop the request. It is only reported through AddMsg
                // and SuccessMsg in the log entry.
                AddMsg = "<br><span style='color:#ff0000'>生成静态出错：" + ex.Message + "</span>";
                SuccessMsg = 0;
            }
        }
    }


    //获取当前帖子内容信息中的栏目和类别编号
    private void GetClassInfor(int si, int id)
    {
        OleDbCommand objCmd;
        // Reset first, so when the site has static pages off (appstatic not "1") html stays "0"
        // and Set_Html skips the build.
        html = "0";
        sql = "select [directory],[html] from pa_site where id=" + si;
        objCmd = new OleDbCommand(sql, objConn);
        OleDbDataReader objReader = objCmd.ExecuteReader();
        if (objReader.Read())
        {
            appdir = objReader["directory"].ToString();
            appstatic = objReader["html"].ToString();
        }
        else
        {
            appdir = null;
            appstatic = "0";
            // With no site row the request ends with a reload script, so Set_Html never uses the
            // cleared fields.
            Response.Write("<script type='text/javascript'>location.href=location.href</script>");
            Response.End();
        }
        objReader.Close();

        if (appstatic == "1")
        {
            // The record's own static settings are read only when the site has static pages on.
            sql = "select [lanmu_id],[sublanmu_id],[static_dir],[static_file],[html] from " + Label_Name + " where id=" + id;
            objCmd = new OleDbCommand(sql, objConn);
            objReader = objCmd.ExecuteReader();
            if (objReader.Read())
            {
                aLanmu_id = objReader["lanmu_id"].ToString();
                sLanmu_id = objReader["sublanmu_id"].ToString();
                static_dir = objReader["static_dir"].ToString();
                static_file = objReader["static_file"].ToString();
                html = objReader["html"].ToString();
            }
            else
            {
                static_dir = "";
                static_file = "";
                aLanmu_id = "";
                sLanmu_id = "";
                Response.Write("<script type='text/javascript'>location.href=location.href</script>");
                Response.End();
            }
            objReader.Close();
        }
    }
    //获取回复者的资料
    private void GetRepliesUserInfo(string user)
    {
        OleDbDataReader objReader;
        // The username goes in as an OleDb parameter. A missing member gives an empty truename and
        // department_id "0".
        sql = "select department_id,truename from pa_member where username=?";
        OleDbCommand objCommand = new OleDbCommand(sql, objConn);
        objCommand.Parameters.AddWithValue("@username", user);
        objReader = objCommand.ExecuteReader();
        if (objReader.Read())
        {
            truename = objReader["truename"].ToString();
            department_id = objReader["department_id"].ToString();
        }
        else
        {
            truename = "";
            department_id = "0";
        }
        objReader.Close();
        // department_id "0" skips the department lookup, so department keeps its earlier value.
        if (department_id != "0")
        {
            sql = "select name from pa_department where id=" + department_id;
            objCommand = new OleDbCommand(sql, objConn);
            objReader = objCommand.ExecuteReader();
            if (objReader.Read())
            {
                department = objReader["name"].ToString();
            }
            else
            {
                department = "";
            }
            objReader.Close();
        }

    }
    private string GetSortName(string sortid)
    {
        string sortname = "";
        OleDbCommand objCmd;
        OleDbDataReader objReader;
        // An empty or non-numeric sort_id makes int.Parse throw. A found name comes back in square
        // brackets, for example "[News]"; a missing row gives an empty string.
        sql = "select sort_name from pa_sort where id=" + int.Parse(sortid);
        objCmd = new OleDbCommand(sql, objConn);
        objReader = objCmd.ExecuteReader();
        if (objReader.Read())
        {
            sortname = "[" + objReader["sort_name"].ToString() + "]";
        }
        else
        {
            sortname = "";
        }
        objReader.Close();
        return sortname;
    }
    //转发
    protected void Data_Tranform(object sender, EventArgs e)
    {
        string tranform_username;
        OleDbCommand objCommand;
        DateTime dateNow = DateTime.Now;//记录时间
        objConn.Open();
        tranform_username = Tranform_UserName.Text;

        // With no user chosen, an error is shown and the page data is reloaded. No rows are
        // changed.
        if (tranform_username == "")
        {
            Lb_err.Text = "请选择用户";
            GetUserInfo();
        }
        else
        {
            // The label holds text only when GetUserInfo found a pa_replydata row with a non-empty
            // user, so that row is updated. Otherwise a new row is inserted.
            if (Lb_Reply_UserName.Text != "")
            {
                // When checked, the forward also puts the record and its pa_replydata row back to
                // state 0. When not checked, only the user and the time change.
                if (C_State.Checked)//是否选择了更新状态
                {
                    //更新大类的回复状态为未回复
                    sql = "update " + Label_Name + " set reply_state=0 where id=" + detailid;
                    objCommand = new OleDbCommand(sql, objConn);
                    objCommand.ExecuteNonQuery();

                    // dateNow is turned into text using the server's current culture format.
                    sql = "update pa_replydata set reply_username=?,reply_state=0,thedate='" + dateNow + "' where thetable='" + Label_Name + "' and detail_id=" + detailid;
                    objCommand = new OleDbCommand(sql, objConn);
                    objCommand.Parameters.AddWithValue("@reply_username", tranform_username);
                    objCommand.ExecuteNonQuery();
                }
                else
                {
                    sql = "update pa_replydata set reply_username=?,thedate='" + dateNow + "' where thetable='" + Label_Name + "' and detail_id=" + detailid;
                    objCommand = new OleDbCommand(sql, objConn);
                    objCommand.Parameters.AddWithValue("@reply_username", tranform_username);
                    objCommand.ExecuteNonQuery();
                }
            }
            else
            {
                // A new assignment always starts at state 0, and the record is set to 0 to match.
                sql = "insert into pa_replydata([site_id],[thetable],[detail_id],[reply_state],[reply_username],[thedate]) values(" + siteid + ",'" + Label_Name + "'," + detailid + ",0,?,'" + dateNow + "')";
                objCommand = new OleDbCommand(sql, objConn);
                objCommand.Parameters.AddWithValue("@reply_username", tranform_username);
                objCommand.ExecuteNonQuery();

                //转发的回复状态为未回复
                sql = "update " + Label_Name + " set reply_state=0 where id=" +detailid;
                objCommand = new OleDbCommand(sql, objConn);
                objCommand.ExecuteNonQuery();
            }
            objConn.Close();

            Log log = new Log();
            log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, username, "信息回复转发(所属表：" + Request.QueryString["table"] + ")");
            
            Response.Write("<script type='text/javascript'>alert('转发成功!');location.href=location.href</script>");
            Response.End();
        }
    }
    //发送邮件
    private void SendNoteReply(string mes)
    {
        string sendNoteName = "";
        OleDbDataReader objReader;
        // Only the first pa_webset row for the site is used. Its sender name goes into the mail
        // body, and the subject is left empty.
        sql = "select top 1 * from pa_webset where site_id=" + siteid;
        OleDbCommand objCmd = new OleDbCommand(sql, objConn);
        objReader = objCmd.ExecuteReader();
        if (objReader.Read())
        {
            sendNoteName = objReader["fajianname"].ToString();
            // Mail is sent only when the shown address passes IsEmail. Nothing is sent when the
            // webset row is missing.
            if (IsEmail(Lb_Email.Text))
            {
                SendMessage sendMess = new SendMessage(siteid);
                string ToEmail = Lb_Email.Text;
                string subject = "";
                string strBody = "来自于" + sendNoteName + "的信息回复。";
                sendMess.SendEmail(ToEmail, "", subject, strBody, mes);
            }
        }
        objReader.Close();
    }
    //判断权限
    protected bool Show_Edit(string Reply_UserName)
    {
        bool a;
        if (Reply_State!="2")
        {
            if (username == Reply_UserName)
            {
                a = true;
            }
            else
            {
                a = false;
            }
        }
        else
        {
            a = false;
        }

        return a;
    }
    //绑定事件
    protected void P1_Bind(object sender, RepeaterItemEventArgs e)
    {
        // Only data items are handled. Header, footer and separator items have no Delete control.
        if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
        {
            LinkButton Delete = (LinkButton)e.Item.FindControl("Delete");
            // If the user cancels the confirm box, the click returns false and no postback
            // happens.
            Delete.Attributes.Add("onclick", "return confirm('确定删除吗?');");
        }
    }
    //判断电子邮箱格式
    private bool IsEmail(string email)
    {
        // The local part may use letters, digits, underscore, dash and dot. The domain is dotted
        // labels or a bracketed numeric prefix, ending in 2 to 4 letters or 1 to 3 digits. A
        // six-letter ending fails.
        string strExp = "^([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";
        Regex r = new Regex(strExp);
        return r.IsMatch(email);
    }
    //参数验证-判断英文
    private bool EngNumOnly(string inString)
    {
        if (String.IsNullOrEmpty(inString)) return false;
        string s = "abcdefghijklmnopqrstuvwxyz0123456789_";
        int i = 0;
        // Lowercasing lets uppercase letters pass. The loop breaks at the first character not in
        // the set. For example, "pa-info" stops at index 2, so i is not the length and the result
        // is false.
        for (; i < inString.ToLower().Length; i++)
        {
            if (s.IndexOf(inString.ToLower()[i]) == -1) break;
        }
        if (i == inString.Length)
            return true;
        else
        {
            return false;
        }
    }
    //参数验证-判断是否是数字或小数点字符串
    private bool IsNumeric(string t)
    {
        // Only the digits 0 to 9 pass. A sign or decimal point gives false, so "1.5" returns
        // false, and so does a null or empty string.
        if (!String.IsNullOrEmpty(t))
        {
            string str = "0123456789";
            for (int i = 0; i < t.Length; i++)
            {
                if (str.IndexOf(t[i]) == -1)
                {
                    return false; ;
                }
            }
            return true;
        }
        else
        {
            return false;
        }
    }
}
}
