/*
 * Lets a member spend account balance on a point card from pa_pointcard. Page_Load opens one
 * connection that Load_Info, Bind_List and Buy_Point all share, then loads the member's balance
 * and points. On a first request it binds the site's cards to the List repeater; on a postback it
 * buys the card named by the posted pid. Each failed purchase step writes a script that shows an
 * alert and reloads the page, then ends the response. On success P1 is hidden and P2 shown.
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
    public class mem_point : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.PlaceHolder P1;
        protected System.Web.UI.WebControls.PlaceHolder P2;
        protected System.Web.UI.WebControls.Repeater List;
        private OleDbConnection Conn;
        private string SiteId;
        private string UserName;
        private string SQLStr;
        public string _UserName
        {
            set
            {
                UserName = value;
            }
        }
        protected string Fnc_Ky;
        protected string Point_Ky;
        protected void Page_Load(object sender, EventArgs e)
        {
            Conn D = new Conn();
            Conn = D.OleDbConn();
            SiteId = Request.QueryString["s"];
            bool ispostback = this.Page.IsPostBack;
            Conn.Open();
            // Load_Info must run before Buy_Point, which reads Fnc_Ky and Point_Ky from it.
            Load_Info();
            if (ispostback)
            {
                Buy_Point();
            }
            else
            {
                Bind_List();
            }
            Conn.Close();
        }
        private void Bind_List()
        {
            DataSet DS;
            OleDbDataAdapter Adapter;
            SQLStr = "select * from pa_pointcard where site_id=? order by xuhao";
            DS = new DataSet();
            Adapter = new OleDbDataAdapter(SQLStr, Conn);
            Adapter.SelectCommand.Parameters.AddWithValue("?", SiteId ?? "");
            Adapter.Fill(DS, "tb");
            List.DataSource = DS.Tables["tb"].DefaultView;
            List.DataBind();
        }
        void Buy_Point()
        {
            OleDbCommand cmd;
            OleDbDataReader reader;
            string Name = "";
            string PointId;
            int Spending;
            int Point;
            PointId = Request.Form["pid"];
            if (!Is_Int(PointId))
            {
                Response.Write("<script type='text/javascript'>alert('无效的pid!');location.href=location.href</script>");
                Response.End();
                return;
            }
            Spending = 0;
            Point = 0;
            // The id is concatenated as an int, which Is_Int has already shown the posted pid
            // parses to.
            SQLStr = "select top 1 spending,point,name from pa_pointcard where id=" + int.Parse(Request.Form["pid"]);
            cmd = new OleDbCommand(SQLStr, Conn);
            reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                Name = reader["name"].ToString();
                Spending = int.Parse(reader["spending"].ToString());
                Point = int.Parse(reader["point"].ToString());
            }
            else
            {
                Response.Write("<script type='text/javascript'>alert('无此记录!');location.href=location.href</script>");
                Response.End();
                return;
            }
            reader.Close();
            // A first check against the balance read in Load_Info; the update below checks again
            // inside the database.
            if (double.Parse(Fnc_Ky) < Spending)
            {
                Response.Write("<script type='text/javascript'>alert('账户余额不足!');location.href=location.href</script>");
                Response.End();
                return;
            }
            // Moves Spending from fnc_ky to fnc_xf and adds Point to both point_ky and point_rk.
            // For example, balance 50, spending 30 and point 100 leave fnc_ky at 20 and raise
            // point_ky by 100. The fnc_ky>=Spending condition means zero rows change if the
            // balance fell below the price after it was read, or if no member matches; that case
            // gets the same alert.
            SQLStr = "update pa_member set fnc_ky=fnc_ky-" + Spending + ",fnc_xf=fnc_xf+" + Spending + ",point_ky=point_ky+" + Point + ",point_rk=point_rk+" + Point + " where username=? and fnc_ky>=" + Spending;
            cmd = new OleDbCommand(SQLStr, Conn);
            cmd.Parameters.AddWithValue("?", UserName ?? "");
            if (cmd.ExecuteNonQuery() == 0)
            {
                Response.Write("<script type='text/javascript'>alert('账户余额不足!');location.href=location.href</script>");
                Response.End();
                return;
            }
            // Records the spend as a thetype 1, act 'k' ledger row with the card name in beizhu.
            // OleDb binds the ? markers by position, so the three parameters must be added in
            // site, user, name order.
            SQLStr = "insert into pa_fnc_list(site_id,thetype,username,act,amount,[cost],detail,beizhu,thedate) values(?,1,?,'k'," + Spending + ",0,'购买积分',?,'" + System.DateTime.Now + "')";
            cmd = new OleDbCommand(SQLStr, Conn);
            cmd.Parameters.AddWithValue("?", SiteId);
            cmd.Parameters.AddWithValue("?", UserName ?? "");
            cmd.Parameters.AddWithValue("?", Name ?? "");
            cmd.ExecuteNonQuery();
            // A second ledger row, thetype 2 and act 'c', records the points gained; unlike the
            // first row it sets no cost column.
            SQLStr = "insert into pa_fnc_list(site_id,thetype,username,act,amount,detail,beizhu,thedate) values(?,2,?,'c'," + Point + ",'购买积分',?,'" + System.DateTime.Now + "')";
            cmd = new OleDbCommand(SQLStr, Conn);
            cmd.Parameters.AddWithValue("?", SiteId);
            cmd.Parameters.AddWithValue("?", UserName ?? "");
            cmd.Parameters.AddWithValue("?", Name ?? "");
            cmd.ExecuteNonQuery();
            // Updates the shown point total in memory rather than re-reading it, so "40" plus 100
            // gives "140".
            Point_Ky = (int.Parse(Point_Ky) + Point).ToString();
            P1.Visible = false;
            P2.Visible = true;
        }
        private void Load_Info()
        {
            OleDbCommand cmd;
            OleDbDataReader reader;
            SQLStr = "select top 1 fnc_ky,point_ky from pa_member where username=?";
            cmd = new OleDbCommand(SQLStr, Conn);
            cmd.Parameters.AddWithValue("?", UserName ?? "");
            reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                Fnc_Ky = reader["fnc_ky"].ToString();
                Point_Ky = reader["point_ky"].ToString();
            }
            reader.Close();
        }
        /// <summary>
        /// True only for a non-empty string that parses as a 32-bit int, so "12a" and "99999999999"
        /// both give false.
        /// </summary>
        private bool Is_Int(string intStr)
        {
            bool result;
            if (string.IsNullOrEmpty(intStr))
            {
                result = false;
            }
            else
            {
                int ii;
                if (int.TryParse(intStr, out ii))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
        protected string Get_Url(string Type)
        {
            // Builds the same link form as the payment control: site id and type URL-encoded, null
            // taken as empty.
            string Url = "index.aspx?s=" + HttpUtility.UrlEncode(SiteId ?? "") + "&type=" + HttpUtility.UrlEncode(Type ?? "");
            return Url;
        }
    }
}
