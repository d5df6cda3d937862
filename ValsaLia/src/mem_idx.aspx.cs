/*
 * Builds a member's dashboard data for a user control: it looks up the member named through
 * _UserName and counts their feedback, unpaid orders, unread messages and favorites. It then reads
 * a comma-delimited feature list from the member's department or member type, and sets a "1" flag
 * for each feature named in that list. Page_Load opens one OleDb connection and calls GetUserData,
 * GetTables and ShowHide in that order, then closes it. Every query writes its SQL into the shared
 * YLMSql field before running.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
namespace ValsaLia
{
    public class mem_idx : System.Web.UI.UserControl
    {
        /// <summary>
        /// Opened and closed only inside Page_Load; every helper below assumes it is already open.
        /// </summary>
        OleDbConnection conn;

        /// <summary>
        /// Each Show field stays null unless ShowHide finds its key in mtm_set, and then it holds
        /// "1".
        /// </summary>
        protected string ShowIssue;
        protected string ShowSign;
        protected string ShowLetter;
        protected string ShowMsg;
        protected string ShowFnc;
        protected string ShowPoint;
        protected string ShowOrder;
        protected string ShowFbk;
        protected string ShowFavorites;
        protected string SiteId;

        protected string UserName;
        protected string UID;
        protected string Mem_type;
        protected string TrueName;
        protected string Email;
        protected string Msg_New;
        protected string Msg_Inbox;
        protected string Fnc_Rk;
        protected string Fnc_Ky;
        protected string Point_Rk;
        protected string Point_Ky;
        protected string Reg_Date;
        protected string Last_Date;
        protected string Order_Pay;
        protected string Order_NoPay;
        protected string Feedback_Reply;
        protected string Feedback_NoReply;
        protected string Favolst_Num;
        protected string Logins;
        protected string Space_Open;

        /// <summary>
        /// These three counts are filled only when their feature key ("letter", "sign", "issue") is
        /// enabled; otherwise they keep the int default 0.
        /// </summary>
        protected int Letters;
        protected int Signs;
        protected int Issues;


        /// <summary>
        /// Table names from pa_table in xuhao order, each followed by a comma, e.g.
        /// "news,product,".
        /// </summary>
        string tableids;
        /// <summary>
        /// Feature list read by Get_Set; reset to "" in GetUserData, so an unknown member, type or
        /// department leaves every feature hidden.
        /// </summary>
        string mtm_set;
        string YLMSql;
        /// <summary>
        /// Zero means the member has no department, which makes Get_Set use the member type's
        /// settings instead.
        /// </summary>
        int Mdepartment_id;

        /// <summary>
        /// Must be set before Page_Load runs, or every lookup is made with an empty user name.
        /// </summary>
        public string _UserName
        {
            set
            {
                UserName = value;
            }
        }

        /// <summary>
        /// GetUserData must run before ShowHide, because ShowHide reads mtm_set and SignTime_State
        /// needs UID and Mdepartment_id, which only GetUserData sets.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Conn bd = new Conn();
            conn = bd.OleDbConn();
            // The "s" query value is echoed, URL-encoded, into links by Get_Url.
            SiteId = Request.QueryString["s"];
            conn.Open();
            GetUserData();
            GetTables();
            ShowHide();
            conn.Close();
        }

        private void GetUserData()
        {
            mtm_set = "";
            Mdepartment_id = 0;
            YLMSql = "select id,mtype_id,username,email,fnc_rk,fnc_ky,point_rk,point_ky,thedate,lastdate,logins,department_id from pa_member where username=?";
            OleDbCommand Cmd = new OleDbCommand(YLMSql, conn);
            // A null UserName is sent as an empty string, which matches no member row.
            Cmd.Parameters.AddWithValue("@username", UserName ?? "");
            OleDbDataReader dr = Cmd.ExecuteReader();
            if (dr.Read() == true)
            {
                UID = dr["id"].ToString();
                // DBNull turns into an empty string, which int.Parse rejects with an exception, so
                // department_id must hold a number.
                Mdepartment_id = int.Parse(dr["department_id"].ToString());
                // Overwrites the name passed in with the stored spelling, so the later count
                // queries use the database value.
                UserName = dr["username"].ToString();
                Email = dr["email"].ToString();
                Fnc_Ky = dr["fnc_ky"].ToString();
                Point_Ky = dr["point_ky"].ToString();
                Reg_Date = dr["thedate"].ToString();
                Last_Date = dr["lastdate"].ToString();
                // Argument 0 selects unreplied feedback, unpaid orders and unread messages.
                Feedback_NoReply = UCount(0);
                Order_NoPay = Get_Info(0);
                Msg_New = GetStatMsg(0);
                Logins = dr["logins"].ToString();
                Favolst_Num = GetFavoritesNum();
                // Runs last because it needs both mtype_id and the parsed department id from this
                // row.
                Get_Set(int.Parse(dr["mtype_id"].ToString()), Mdepartment_id);
            }
            dr.Close();
        }
        private void ShowHide()
        {
            bool YLCheck;
            // A key matches only when commas surround it. For example, ",message,point," enables
            // messages, but "message,point" enables nothing at its ends.
            YLCheck = (mtm_set.IndexOf(",m_space,") < 0);
            if (YLCheck == false)
            {
                Space_Open = "1";
            }
            YLCheck = (mtm_set.IndexOf(",message,") < 0);
            if (YLCheck == false)
            {
                ShowMsg = "1";
            }
            YLCheck = (mtm_set.IndexOf(",point,") < 0);
            if (YLCheck == false)
            {
                ShowPoint = "1";
            }
            YLCheck = (mtm_set.IndexOf(",issue,") < 0);
            if (YLCheck == false)
            {
                // The count queries run only for enabled features, so disabled features cost no
                // database call.
                Issue_State();
                ShowIssue = "1";
            }
            YLCheck = (mtm_set.IndexOf(",sign,") < 0);
            if (YLCheck == false)
            {
                SignTime_State();
                ShowSign = "1";
            }
            YLCheck = (mtm_set.IndexOf(",letter,") < 0);
            if (YLCheck == false)
            {
                Letters_state();
                ShowLetter = "1";
            }
            YLCheck = (mtm_set.IndexOf(",order,") < 0);
            if (YLCheck == false)
            {
                ShowOrder = "1";
            }
            YLCheck = (mtm_set.IndexOf(",fnc,") < 0);
            if (YLCheck == false)
            {
                ShowFnc = "1";
            }
            YLCheck = (mtm_set.IndexOf(",feedback,") < 0);
            if (YLCheck == false)
            {
                ShowFbk = "1";
            }
            YLCheck = (mtm_set.IndexOf(",favorites,") < 0);
            if (YLCheck == false)
            {
                ShowFavorites = "1";
            }
        }
        private void Get_Set(int User_Cls, int department_id)
        {
            // When a department is set, its m_set is used and the member type's setting is
            // ignored. If no row is found, mtm_set stays as it was.
            if (department_id == 0)
            {
                YLMSql = "select m_set from pa_member_type where id=" + User_Cls;
                OleDbCommand Cmd = new OleDbCommand(YLMSql, conn);
                OleDbDataReader dr = Cmd.ExecuteReader();
                if (dr.Read() == true)
                {
                    mtm_set = dr["m_set"].ToString();
                }
                dr.Close();
                return;
            }
            YLMSql = "select m_set from pa_department where id=" + department_id;
            OleDbCommand Cmd2 = new OleDbCommand(YLMSql, conn);
            OleDbDataReader dr2 = Cmd2.ExecuteReader();
            if (dr2.Read() == true)
            {
                mtm_set = dr2["m_set"].ToString();
            }
            dr2.Close();
        }
        private string UCount(int sta)
        {
            string UCount1;
            OleDbDataReader Dr;

            // sta is a number concatenated into the SQL, while the user name is passed as a
            // positional OleDb parameter.
            YLMSql = "select count(id) as co from pa_feedback where reply_state=" + sta + " and username=?";
            UCount1 = "0";
            OleDbCommand Cmd = new OleDbCommand(YLMSql, conn);
            Cmd.Parameters.AddWithValue("@username", UserName ?? "");
            Dr = Cmd.ExecuteReader();
            if (Dr.Read() == true)
            {
                UCount1 = Dr["co"].ToString();
            }
            Dr.Close();
            return UCount1;
        }
        /// <summary>
        /// inf is compared with paystate; GetUserData passes 0 to count unpaid orders. If no row
        /// comes back, the result is "0".
        /// </summary>
        private string Get_Info(int inf)
        {
            string GetInfo1;
            OleDbDataReader Dr;
            bool bcle;

            YLMSql = "select count(id) as co from pa_orders where paystate=" + inf + " and username=?";
            GetInfo1 = "0";
            OleDbCommand Cmd = new OleDbCommand(YLMSql, conn);
            Cmd.Parameters.AddWithValue("@username", UserName ?? "");
            Dr = Cmd.ExecuteReader();
            bcle = Dr.Read();
            if (bcle == true)
            {
                GetInfo1 = Dr["co"].ToString();
            }
            Dr.Close();
            return GetInfo1;
        }

        private string GetFavoritesNum()
        {
            string GetFavoritesNum1;
            OleDbDataReader Dr;
            bool bcle;
            YLMSql = "select count(id) as co from pa_favourites where username=?";
            GetFavoritesNum1 = "0";
            OleDbCommand Cmd = new OleDbCommand(YLMSql, conn);
            Cmd.Parameters.AddWithValue("@username", UserName ?? "");
            Dr = Cmd.ExecuteReader();
            bcle = Dr.Read();
            if (bcle == true)
            {
                GetFavoritesNum1 = Dr["co"].ToString();
            }
            Dr.Close();
            return GetFavoritesNum1;
        }
        /// <summary>
        /// Only sta 1 counts the whole inbox; any other value counts messages with readed=0.
        /// </summary>
        private string GetStatMsg(int sta)
        {
            string Msg_Msg1;
            bool bcle;
            OleDbDataReader Dr;
            if (sta == 1)
            {
                YLMSql = "select count(id) as co from pa_msg_inbox where receiver=?";
            }
            else
            {
                YLMSql = "select count(id) as co from pa_msg_inbox where readed=0 and  receiver=?";
            }
            Msg_Msg1 = "0";
            OleDbCommand Cmd = new OleDbCommand(YLMSql, conn);
            // OleDb binds parameters by position, so this name serves only as a label for the
            // single "?".
            Cmd.Parameters.AddWithValue("@receiver", UserName ?? "");
            Dr = Cmd.ExecuteReader();
            bcle = Dr.Read();
            if (bcle == true)
            {
                Msg_Msg1 = Dr["co"].ToString();
            }
            Dr.Close();
            return Msg_Msg1;
        }
        private void GetTables()
        {
            OleDbDataReader Dr;
            YLMSql = "select [thetable] from pa_table order by xuhao";
            tableids = "";
            OleDbCommand Cmd = new OleDbCommand(YLMSql, conn);
            Dr = Cmd.ExecuteReader();
            // Appends a trailing comma after each table name, so an empty pa_table leaves tableids
            // as "".
            while (Dr.Read() == true)
            {
                tableids = tableids + Dr["thetable"].ToString() + ",";
            }
            Dr.Read();
        }
        private void Issue_State()
        {
            OleDbDataReader Dr;
            // Counts issue items assigned to this user whose detail_checked flag is still 0.
            YLMSql = "select count(id) as co from pa_issuedata where detail_checked=0 and work_username=?";
            OleDbCommand Cmd = new OleDbCommand(YLMSql, conn);
            Cmd.Parameters.AddWithValue("@work_username", UserName ?? "");
            Dr = Cmd.ExecuteReader();
            bool bcle = Dr.Read();
            if (bcle == true)
            {
                Issues = int.Parse(Dr["co"].ToString());
            }
            else
            {
                Issues = 0;
            }
            Dr.Close();
        }
        private void Letters_state()
        {
            OleDbDataReader Dr;
            // Counts reply records addressed to this user whose reply_state is still 0.
            YLMSql = "select count(id) as co from pa_replydata where reply_state=0 and reply_username=?";
            OleDbCommand Cmd = new OleDbCommand(YLMSql, conn);
            Cmd.Parameters.AddWithValue("@reply_username", UserName ?? "");
            Dr = Cmd.ExecuteReader();
            bool bcle = Dr.Read();
            if (bcle == true)
            {
                Letters = int.Parse(Dr["co"].ToString());
            }
            else
            {
                Letters = 0;
            }
            Dr.Close();
        }
        private void SignTime_State()
        {
            string YLTheDate;
            string DbType;
            OleDbDataReader Dr;
            bool bcle;
            Signs = 0;
            // Requires the DbType app setting to exist. "0" picks Access date syntax, and any
            // other value picks SQL Server syntax.
            DbType = ConfigurationManager.AppSettings["DbType"].ToString();
            YLTheDate = "";
            if (DbType == "0")
            {
                // datediff(enddate, now) <= 0 keeps only entries whose end date is today or later.
                YLTheDate = " and datediff('d',enddate,Now())<=0";
            }
            else
            {
                YLTheDate = " and datediff(day,enddate,getdate())<=0";
            }
            // Counts sign requests aimed at this member, either by id or by department, that have
            // no matching pa_sign row by this user for the same table and detail. The lists are
            // matched with commas around the value, so UID 12 matches ",3,12,40," but not ",112,".
            YLMSql = "select count(id) as co from pa_signdata where detail_id not in(select pa_sign.detail_id from pa_sign where pa_sign.username=? and pa_sign.thetable=pa_signdata.thetable and pa_sign.detail_id=pa_signdata.detail_id) and (username_ids like '%," + UID + ",%'  or department_ids like '%," + Mdepartment_id + ",%')" + YLTheDate;
            OleDbCommand Cmd = new OleDbCommand(YLMSql, conn);
            Cmd.Parameters.AddWithValue("@username", UserName ?? "");
            Dr = Cmd.ExecuteReader();
            // The flag is inverted here, so false means a row was read.
            bcle = !(Dr.Read());
            if (bcle == false)
            {
                Signs = int.Parse(Dr["co"].ToString());
            }
            else
            {
                Signs = 0;
            }
            Dr.Close();
        }

        /// <summary>
        /// Builds a link back to index.aspx that keeps the current site id. For example, SiteId "a
        /// b" and Type "order" give "index.aspx?s=a+b&amp;type=order". Type is appended without
        /// encoding.
        /// </summary>
        protected string Get_Url(string Type)
        {
            string YLRUrl;
            YLRUrl = "index.aspx?s=" + HttpUtility.UrlEncode(SiteId ?? "") + "&type=" + Type;
            return YLRUrl;
        }
    }
}
