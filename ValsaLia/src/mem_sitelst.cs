/*
 * Renders a site list for the current member and one content table. On the first request the code
 * reads the table id, looks up that table's name and site list, checks the member's permission,
 * and loads the user's rows from the content table. It then counts those rows per site and binds
 * the sites to the repeater, most-used first. Table must run before Power and PageDataBind,
 * because both use TheTable. PageDataBind must run before get_left, whose per-site counts read dv.
 * The three setters must be called before Page_Load, since Power and PageDataBind read their
 * fields.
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
    public class mem_sitelst : System.Web.UI.UserControl
    {
        /// <summary>
        /// Bound in get_left to the sorted site rows; the markup links each row through Get_Url.
        /// </summary>
        protected System.Web.UI.WebControls.Repeater P1;

        private System.Data.OleDb.OleDbConnection Conn;
        protected string TheTable, TableName;
        private string userName, strSql, id2;
        private int tid, memberTypeId, departmentId, site_id;
        /// <summary>
        /// Holds the user's site_id rows from TheTable; Tongji changes its RowFilter on each call.
        /// </summary>
        private DataView dv;
        public string _UserName
        {
            set { userName = value; }
        }

        public int _MemberTypeId
        {
            set { memberTypeId = value; }
        }

        public int _DepartmentId
        {
            set { departmentId = value; }
        }

        protected void Page_Load(object src, EventArgs e)
        {
            // int.Parse throws when the "s" parameter is missing or not a number, before any
            // database work.
            site_id = Int32.Parse(Request.QueryString["s"]);
            if (Page.IsPostBack == false)
            {
                //连接access数据库
                Conn o = new Conn();
                // One connection is opened here and shared by every helper below, which is why
                // they run inside this block.
                Conn = o.OleDbConn();
                Conn.Open();
                Table();
                Power();
                PageDataBind();
                get_left();

                Conn.Close();
            }
        }

        //--------------------左边--------------
        private void get_left()
        {
            // The list is rebuilt with a leading "0" and no empty items, so the IN clause is never
            // empty: "3,,5," becomes "0,3,5".
            string[] tmp = id2.Split(',');
            DataTable myData = new DataTable("default");
            id2 = "0";
            for (int i = 0; i < tmp.Length; i++)
            {
                if (tmp[i] == "") { }
                else { id2 += "," + tmp[i]; }
            }

            myData.Columns.Add("id", System.Type.GetType("System.Int32"));
            myData.Columns.Add("sitename", System.Type.GetType("System.String"));
            myData.Columns.Add("domain", System.Type.GetType("System.String"));
            myData.Columns.Add("directory", System.Type.GetType("System.String"));
            myData.Columns.Add("tongji", System.Type.GetType("System.Int32"));
            myData.Columns.Add("xuhao", System.Type.GetType("System.Int32"));

            strSql = "select id,sitename,xuhao,[domain],[directory] from pa_site where id in(" + id2 + ")";
            OleDbCommand cmd = new OleDbCommand(strSql, Conn);
            OleDbDataReader reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                DataRow myRow = myData.NewRow();
                myRow["id"] = int.Parse(reader["id"].ToString());
                myRow["sitename"] = reader["sitename"].ToString();
                myRow["xuhao"] = reader["xuhao"].ToString();
                myRow["domain"] = reader["domain"].ToString();
                myRow["directory"] = reader["directory"].ToString();
                // Each site's count of the user's rows is stored in the tongji column, which
                // drives the sort below.
                myRow["tongji"] = Tongji(int.Parse(reader["id"].ToString()));
                myData.Rows.Add(myRow);
            }
            reader.Close();
            DataView dv = new DataView();
            // Sorts by tongji descending, with xuhao breaking ties, so sites holding more of the
            // user's rows come first.
            dv.Table = ChangeView(myData, "tongji desc,xuhao");
            P1.DataSource = dv;
            P1.DataBind();

        }

        private DataTable ChangeView(DataTable myDT, string sort)
        {
            //实现表中的记录排序
            DataTable resultDT = new DataTable();
            myDT.DefaultView.Sort = sort;//表DefaultView这个属性赋值
            // ToTable copies the rows in the order given by the view's Sort, so the returned table
            // is already sorted.
            resultDT = myDT.DefaultView.ToTable();
            return resultDT;
        }

        //--------------------右边--------------
        private void PageDataBind()
        {
            DataSet myDataSet = new DataSet();

            strSql = "select site_id from " + TheTable + " where username=?";
            OleDbDataAdapter myAdapter = new OleDbDataAdapter(strSql, Conn);
            // Uses a positional OleDb parameter; a null userName is sent as DBNull.
            myAdapter.SelectCommand.Parameters.AddWithValue("@username", (object)userName ?? DBNull.Value);
            myAdapter.Fill(myDataSet, "default");
            dv = (myDataSet.Tables["default"]).DefaultView;
        }

        private int Tongji(int sid)
        {
            int n;
            DataView dv2;
            // dv2 refers to the same view as dv, so each call replaces the filter. The count
            // reflects only sid, e.g. 4 rows with site_id=7 returns 4.
            dv2 = dv;
            dv2.RowFilter = "site_id=" + sid;
            n = dv2.Count;
            return n;
        }

        //获取当前站点和栏目信息
        private void Table()
        {
            tid = 0;
            // A tid that fails CheckTid writes an alert, and Response.End stops the request before
            // the lookup.
            if (CheckTid(Request.QueryString["tid"]))
            {
                tid = int.Parse(Request.QueryString["tid"]);
            }
            else
            {
                Response.Write("<script type='text/javascript'>alert('无效的tid!');</script>");
                Response.End();
            }

            strSql = "select site_ids,thetable,table_name from pa_table where id=" + tid;
            System.Data.OleDb.OleDbCommand Cmd1 = new System.Data.OleDb.OleDbCommand(strSql, Conn);
            System.Data.OleDb.OleDbDataReader Rs1 = Cmd1.ExecuteReader();
            if (Rs1.Read() != false)
            {
                TableName = Rs1["table_name"].ToString();
                TheTable = Rs1["thetable"].ToString();
                // site_ids is a comma list of site ids that get_left cleans up and queries.
                id2 = Rs1["site_ids"].ToString();
            }
            else
            {
                // An unknown tid clears the fields and ends the response the same way as an
                // invalid one.
                TheTable = "";
                id2 = "";
                Response.Write("<script type='text/javascript'>alert('无效的tid!');</script>");
                Response.End();
            }
            Rs1.Close();
        }

        //检查传进的栏目论是否有效
        private bool CheckTid(string ttid)
        {

            // Accepts only text that int.TryParse can read as an integer; null, empty or text like
            // "12a" returns false.
            if (!string.IsNullOrEmpty(ttid))
            {
                int dotID;
                if (!int.TryParse(ttid, out dotID))
                    return false;
                else
                    return true;
            }
            else
                return false;
        }

        private bool IsNum(string Expression)
        {

            string strNumber;

            if (string.IsNullOrEmpty(Expression))
            {
                return false;
            }

            // Valid characters are digits, lowercase ASCII letters and underscore. Input is
            // lowercased first, so "Ab_1" passes and "a-b" fails.
            strNumber = "0123456789abcdefghijklmnopqrstuvwxyz_";

            Expression = Expression.ToLower();

            for (int i = 0; i < Expression.Length; i++)
            {

                if (strNumber.IndexOf(Expression[i]) == -1)
                {
                    return false;
                }
            }

            return true;

        }

        //栏目超链接
        protected string Get_Url(string Type,string Siteid)
        {
            string url;
            // Keeps the current s and tid in each link and adds the given type and site id.
            url = "index.aspx?s=" + site_id + "&type=" + Type + "&tid=" + tid + "&siteid=" + Siteid;
            return url;
        }

        //检查权限
        private void Power()
        {
            int PowerCanAdminAllSite = 0;
            // A positive department id selects the department rule; otherwise the member type rule
            // applies.
            if (departmentId > 0)
            {
                strSql = "select can_admin_allsite from pa_member_tgset where site_id=" + site_id + " and department_id=" + departmentId + " and thetable=?";
            }
            else
            {
                strSql = "select can_admin_allsite from pa_member_tgset where site_id=" + site_id + " and mtype_id=" + memberTypeId + " and thetable=?";
            }

            OleDbCommand MyCommand = new OleDbCommand(strSql, Conn);
            MyCommand.Parameters.AddWithValue("@thetable", (object)TheTable ?? DBNull.Value);
            OleDbDataReader MyDataReader = MyCommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                // Stays 0 when no settings row matches, which counts as a denial below.
                PowerCanAdminAllSite = Int32.Parse(MyDataReader["can_admin_allsite"].ToString());
            }
            MyDataReader.Close();

            if (PowerCanAdminAllSite == 0)
            {
                // Closes the shared connection before ending the response, since Page_Load's own
                // Close is never reached after Response.End.
                Conn.Close();
                Response.Write("<script>alert('No permission!');history.back()</script>");
                Response.End();
            }
        }
    }// end class
}
