/*
 * Lets a member record a named receipt (a "sign") against one row of a table chosen by the "table"
 * and "detailid" query values. On first load, Page_Load works out the current user and, with the
 * connection open, Get_SignData reads the pa_signdata deadline and recipient lists. It binds the
 * recipients to the repeater, whose Data_Bound handler calls Get_SignInfo for each row to fetch
 * that member's sign record and department name. On postback, Page_Load only reloads table and
 * detailid into fields. Add_Sign then uses those fields to insert a pa_sign row. It identifies the
 * user from lb_currentuser or from posted credentials via Check_Member.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ValsaLia
{
	public class mem_sign : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Button bt;
        protected System.Web.UI.WebControls.Label lb_siteid;
        protected System.Web.UI.WebControls.Label lb_title;
        protected System.Web.UI.WebControls.Label lb_state;
        protected System.Web.UI.WebControls.Label lb_currentuser;
        protected System.Web.UI.WebControls.PlaceHolder PLogin, Psign;
        protected System.Web.UI.WebControls.Repeater P1;

        /// <summary>
        /// Created on every request in Page_Load; each handler opens and closes it around its own
        /// queries.
        /// </summary>
        private OleDbConnection Conn;
        protected string TheDate,EndDate;
        /// <summary>
        /// signature, sign_state, sign_date, sign_ip and department are overwritten by Get_SignInfo
        /// for each repeater row and read back straight away by Data_Bound; username is filled by
        /// Add_Sign or Check_Member.
        /// </summary>
        private string table, username, sign_state, signature, sign_date, sign_ip, department, current_user;
        private int detailid;
		protected void Page_Load(object src, System.EventArgs e)
		{
            Conn = (new Conn()).OleDbConn();
			if(!this.Page.IsPostBack)
			{
				//判断是否登录
				current_user="";
				// The master check runs only when both the Master cookie exists and ismaster is
				// "1"; any other combination takes the member path.
				if( Request.Cookies["Master"] == null || Request.QueryString["ismaster"] != "1")
				{
					Member_Valicate memberstate=new Member_Valicate();
					memberstate.Member_Check();
					current_user=memberstate._UserName;
					this.PLogin.Visible=false;
				}
				else
				{
					Master_Valicate state=new Master_Valicate();
					state.Master_Check();
					current_user=state._UserName;
					this.PLogin.Visible=false;
				}
				// Add_Sign reads the user back from this label on postback, because current_user
				// is assigned only on first load.
				this.lb_currentuser.Text=current_user;
				//文章实名签收
				if(IsSafeStr(Request.QueryString["table"]) && IsNumber(Request.QueryString["detailid"]))
				{
					// The connection must stay open until Get_SignData returns, because binding
					// the repeater triggers Data_Bound, which queries through the same connection.
					Conn.Open();
					Get_SignData();
					Conn.Close();
				}
            }
            else
            {
				//获取签收的表名及详细ID
				if(IsSafeStr(Request.QueryString["table"]) && IsNumber(Request.QueryString["detailid"]))
				{
					table = Request.QueryString["table"];
					// Both values were checked just above, so int.Parse cannot fail here; Add_Sign
					// depends on these fields being set before it runs.
					detailid = int.Parse(Request.QueryString["detailid"]);
				}
				else
				{
					Response.Write("无效参数");
					Response.End();
				}
            }
		}

		private void Get_SignData()
		{
			string str,wzstr;
			OleDbCommand comma;
			OleDbDataReader dr;
			detailid = int.Parse(Request.QueryString["detailid"]);
            //获取签收文章记录
			table = Request.QueryString["table"];
			wzstr="select department_ids,username_ids,enddate,thedate from pa_signdata where thetable='" + table + "' and  detail_id=" + detailid;
            comma = new OleDbCommand(wzstr, Conn);
            dr = comma.ExecuteReader();
            if (dr.Read())
            {
                this.TheDate = ((DateTime)dr["thedate"]).ToString("yyyy-MM-dd");
                this.EndDate = ((DateTime)dr["enddate"]).ToString("yyyy-MM-dd HH:mm:ss");
                // A deadline equal to or later than now keeps signing open and attaches the client
                // check to the button; once the deadline has passed, the sign panel is hidden and
                // lb_state is shown instead.
                if (DateTime.Compare((DateTime)dr["enddate"], DateTime.Now) >= 0)
                { this.bt.Attributes.Add("onclick", "return ck()"); }
                else
                { this.Psign.Visible = false; this.lb_state.Visible = true; }
                // Both id lists are passed as stored text; Bind_Members wraps them as they stand.
                Bind_Members(dr["department_ids"].ToString(), dr["username_ids"].ToString());
            }
            else
            {
                Response.Write("无效的ID");
                Response.End();
            }
            dr.Close();

            str = "select site_id,title from " + table + " where id=" + detailid;
            comma = new OleDbCommand(str, Conn);
            OleDbDataReader dr2 = comma.ExecuteReader();
            // Add_Sign later parses lb_siteid.Text as an int, so it relies on this label having
            // been filled on first load.
            if (dr2.Read()) { lb_siteid.Text = dr2["site_id"].ToString(); lb_title.Text = dr2["title"].ToString(); } else { Response.Write("无效的DetailId"); Response.End(); }
            dr2.Close();
		}

		private void Bind_Members(string department, string username)
		{
			string str;
            //--------开始组合SQL并检索出会员
            if (department != "" && username != "")
            { str = "select username,truename,department_id from pa_member where (department_id in (-1" + department + "-2) or id in (-1" + username + "-2)) order by id desc"; }
            else if (department != "")
            { str = "select username,truename,department_id from pa_member where department_id in (-1" + department + "-2) order by id desc"; }
            else if (username != "")
            { str = "select username,truename,department_id from pa_member where id in (-1" + username + "-2)  order by id desc"; }
            else { str = ""; }
            if (str != "")
            {
                DataSet ds = new DataSet();
                OleDbDataAdapter ada = new OleDbDataAdapter(str, Conn);
                ada.Fill(ds, "tb");
                this.P1.DataSource = ds.Tables["tb"].DefaultView;
                this.P1.DataBind();
            }
		}

		//添加实名签收
		protected void Add_Sign(Object src,System.EventArgs e)
		{
			string wzstr;
			OleDbCommand comma;
			OleDbDataReader dr;
			Conn.Open();
			// An empty label means no user was resolved on first load, so the posted username and
			// password are verified instead.
			if(this.lb_currentuser.Text=="")
			{
				//匿名签收
				Check_Member();
			}
			else
			{
				username=this.lb_currentuser.Text;
			}
			//检查是否已经签收过
			wzstr="select id from pa_sign where detail_id="+detailid+" and thetable='"+table+"' and username=?";
			comma=new OleDbCommand(wzstr,Conn);
			comma.Parameters.AddWithValue("@username", username);
			dr=comma.ExecuteReader();
			if(dr.Read())
			{
				Response.Write("<script type='text/javascript'>alert('您好，您已经签收过此文件!');location.href=location.href</script>");
				// Response.End stops the request here, so an existing receipt is never inserted
				// twice.
				Response.End();
			}
			else
			{
				//插入一条签收记录
				wzstr="insert into pa_sign(site_id,thetable,detail_id,username,signature,ip) values("+int.Parse(lb_siteid.Text)+",'"+table+"',"+detailid+",?,?,?)";
				comma=new OleDbCommand(wzstr,Conn);
				comma.Parameters.AddWithValue("@username", username);
				comma.Parameters.AddWithValue("@signature", Request.Form["signature"] ?? "");
				comma.Parameters.AddWithValue("@ip", Request.ServerVariables["REMOTE_ADDR"] ?? "");
				comma.ExecuteNonQuery();
			}
			dr.Close();
			Conn.Close();
			Log Logs = new Log();
			// The log entry uses the same site id and title that Get_SignData put into the labels.
			Logs.Save(int.Parse(lb_siteid.Text), 1, "sign", 1, username, "签收信息(标题：" + lb_title.Text + ")");
			Response.Write("<script type='text/javascript'>alert('成功签收!');location.href=location.href</script>");
			Response.End();
		}

		//匿名签收信息检索密码是否正确
		private void Check_Member()
		{
			Md5 MD5=new Md5();
            string password, str;
            // The posted password is hashed before comparison, so pa_member.userpassword is
            // expected to hold the same hash form.
            password = MD5.Get_Md5(Request.Form["password"]);
            // Setting the username field here is how Add_Sign learns who is signing once the
            // credentials match.
            username = Request.Form["username"];
            if (!IsSafeStr(username)) { Response.Write("<script type='text/javascript'>alert('用户名填写错误!');location.href=location.href</script>"); Response.End(); }
            str = "select m_type from pa_member where username='" + username + "' and userpassword='" + password + "' order by id";
            OleDbCommand comma = new OleDbCommand(str, Conn);
            OleDbDataReader dr = comma.ExecuteReader();
            if (!dr.Read()) { Response.Write("<script type='text/javascript'>alert('用户名或密码填写错误!');location.href=location.href</script>"); Response.End(); }
            dr.Close();
		}

		//绑定签收记录明细
		protected void Data_Bound(Object sender,RepeaterItemEventArgs e)
		{
			bool flag=false;
			Label username_li_lb,department_li_lb;
            // Header, footer and separator items have no such controls, so only data rows are
            // handled.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
				username_li_lb=(Label)e.Item.FindControl("lb_username");
				department_li_lb=(Label)e.Item.FindControl("lb_department");
				// flag is false when the row's member is the current user; that row gets the
				// current class.
				flag=!(current_user==username_li_lb.Text);
                if (!flag)
                { var P1litLab = (Literal)e.Item.FindControl("li_current"); P1litLab.Text = " class='current'"; }
                // lb_department still holds the numeric department_id at this point; it is
                // replaced by the name three lines below.
                Get_SignInfo(username_li_lb.Text, department_li_lb.Text);
                var P1lbsignature = (Label)e.Item.FindControl("lb_signature"); P1lbsignature.Text = HttpUtility.HtmlEncode(signature);
                var LbState = (Literal)e.Item.FindControl("lb_state"); LbState.Text = sign_state;
                var P1lbsigndate = (Label)e.Item.FindControl("lb_sign_date"); P1lbsigndate.Text = sign_date;
                var P1lbsignip = (Label)e.Item.FindControl("lb_sign_ip"); P1lbsignip.Text = sign_ip;
                department_li_lb.Text = department;
            }
        }
        
		//邦定签收信息
		private void Get_SignInfo(string username, string department)
		{
			string str;
            str = "select signature,thedate,ip from pa_sign where detail_id=" + detailid + " and thetable='" + table + "' and username=?";
            OleDbCommand comma = new OleDbCommand(str, Conn);
            comma.Parameters.AddWithValue("@username", username ?? "");
            OleDbDataReader signReader = comma.ExecuteReader();
            // A missing pa_sign row resets every per-row field to empty, so values from the
            // previous row never carry over.
            if (signReader.Read()) { sign_state = "hassign";signature = signReader["Signature"].ToString(); sign_date = signReader["thedate"].ToString(); sign_ip = signReader["ip"].ToString(); } else { sign_state = "nosign";signature = ""; sign_date = ""; sign_ip = ""; } signReader.Close();
            // department is the department_id text from the bound row; when no department matches,
            // the name becomes empty.
            str = "select name from pa_department where id=" + department;
            comma = new OleDbCommand(str, Conn);
            OleDbDataReader departmentReader = comma.ExecuteReader();
            if (departmentReader.Read()) { this.department = departmentReader["name"].ToString(); } else { this.department = ""; }
            departmentReader.Close();
		}

        private static bool IsNumber(string value)
        {
            bool flag;
            bool flag2 = !string.IsNullOrEmpty(value);
            if (flag2)
            {
                int operand = 0;
                // TryParse accepts an optional sign and surrounding whitespace, so "-3" and " 5"
                // pass while "1.5" and "12a" fail; null or empty returns false.
                flag2 = !int.TryParse(value, out operand);
                if (flag2)
                {
                    flag = false;
                }
                else
                {
                    flag = true;
                }
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        private static bool IsSafeStr(string value)
        {
            bool flag;
            string str2;
            int index;
            bool flag2 = !string.IsNullOrEmpty(value);
            if (flag2)
            {
                str2 = "0123456789abcdefghijklmnopqrstuvwxyz_";
                // Lowercasing first lets upper-case letters pass, so "Pa_News" is accepted while
                // "pa-news" or "a b" fails at the first character outside digits, a–z and
                // underscore; null or empty returns false.
                value = value.ToLower();
                flag = true;
                for (index = 0; index < value.Length; index++)
                {
                    flag2 = str2.IndexOf(value[index]) == -1;
                    if (flag2)
                    {
                        flag = false;
                        break;
                    }
                }
            }
            else
            {
                flag = false;
            }
            return flag;
        }
    }
}
