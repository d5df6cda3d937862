/*
 * Reads the enabled rows of pa_onlinepay in xuhao order, and the member's fnc_ky value, into
 * protected fields for the control's markup. It also builds links back to index.aspx. Page_Load
 * takes the site id from the query string, gets a connection from Conn and runs Load_Info. The
 * user name must already have been set through _UserName; otherwise the member lookup runs with an
 * empty string and Fnc_Ky stays null.
 */
using System;
using System.Text;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ValsaLia
{
    public class mem_pay: System.Web.UI.UserControl
    {
        protected string SiteId;
        protected string P_Type;
        protected string Fnc_Ky;
        protected string P_Name;
        protected string UserName;
        public string _UserName
        {
            set
            {
                UserName = value;
            }
        }
        private OleDbConnection Conn;
        protected void Page_Load(object sender, EventArgs e)
        {
            SiteId = Request.QueryString["s"];
            Conn D = new Conn();
            Conn = D.OleDbConn();
            Load_Info();
        }
        private void Load_Info()
        {
            string SQLStr;
            OleDbDataReader reader;
            StringBuilder typeBuilder = new StringBuilder();
            StringBuilder nameBuilder = new StringBuilder();
            SQLStr = "select * from pa_onlinepay where onlinepay_open=1 order by xuhao";
            Conn.Open();
            OleDbCommand cmd = new OleDbCommand(SQLStr, Conn);
            reader = cmd.ExecuteReader();
            typeBuilder = new StringBuilder();
            nameBuilder = new StringBuilder();
            while (reader.Read())
            {
                // Every value gets a trailing comma, so two rows with types a and b give "a,b,".
                // P_Type and P_Name stay parallel, item for item in the same row order.
                typeBuilder.Append(reader["onlinepay_type"].ToString() + ",");
                nameBuilder.Append(reader["onlinepay_name"].ToString() + ",");
            }
            reader.Close();
            SQLStr = "select fnc_ky from pa_member where username=?";
            cmd = new OleDbCommand(SQLStr, Conn);
            cmd.Parameters.AddWithValue("?", UserName ?? "");
            reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                Fnc_Ky = reader["fnc_ky"].ToString();
            }
            reader.Close();
            Conn.Close();
            // The lists are only copied out after both queries succeed, so the fields stay null if
            // either read throws.
            P_Type = typeBuilder.ToString();
            P_Name = nameBuilder.ToString();
        }
        protected string Get_Url(string Type)
        {
            // Both values are URL-encoded and null becomes empty, so a type of "x y" with site 3
            // gives index.aspx?s=3&type=x+y.
            string Url = "index.aspx?s=" + HttpUtility.UrlEncode(SiteId ?? "") + "&type=" + HttpUtility.UrlEncode(Type ?? "");
            return Url;
        }
    }
}
