/*
 * Shows one member's rows from pa_exchange as a paged list, newest first, in a repeater with
 * first/prev/next/last buttons and a page drop-down. On first load it reads the site id from the
 * "s" query value, loads the page size from that site's XML file into ViewState, counts the
 * member's rows to get a page count, and binds page 0. Postbacks change ViewState["CurrentPage"]
 * and rebind, so PageSzie and PageCount come from ViewState saved on the first load. The username
 * must be set through _UserName before loading. The URL helpers query the shared connection
 * without opening it, so they only work while a bind holds it open.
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
using System.Xml;

namespace ValsaLia
{
	public class mem_exlst : System.Web.UI.UserControl
    {
        /// <summary>
        /// Created anew on each load and opened only around the first setup and each Bind call.
        /// </summary>
        private OleDbConnection conn;
        protected Repeater P1;
        protected DropDownList Dp_page;
        protected Literal Lblrecordcount;
        protected Literal Lblcurrentpage;

        protected Literal LblpageCount;
        protected Panel Page_panel;
        protected LinkButton First;
        protected LinkButton Prev;
        protected LinkButton Next;
        protected LinkButton Last;
        /// <summary>
        /// Set to 1 on each load; Bind declares its own local i, so the loop there does not change
        /// this field.
        /// </summary>
        protected int i;
        private int PageSzie;
        private int siteid;
        private string filename;
        private string thepath;
        private string countSql;
        private string _xmlPath;
        private string username;

        public string _UserName { set { this.username = value; } }
        protected void Page_Load(object sender, EventArgs e)
        {

            Conn OpenConn = new Conn();
            conn = OpenConn.OleDbConn();


            // Throws if "s" is missing or not a number; the id picks the XML config file and is
            // put into Get_Url links.
            siteid =int.Parse(Request.QueryString["s"]);
            _xmlPath = "/e/incs/site_" + siteid  + ".xml";
            i = 1;
            if (!this.Page.IsPostBack)
            {
                // Only a first request starts at page 0; later requests keep the page index stored
                // in ViewState.
                ViewState["CurrentPage"] = 0;
                conn.Open();
                Setsize();
                showcount();
                Bind();
                conn.Close();
            }
        }

        void Bind()
        {
            PageSzie = int.Parse(ViewState["PageSzie"].ToString());
            int pageindex = int.Parse(ViewState["CurrentPage"].ToString());
            int pagesize = PageSzie;
            // Zero-based paging: page index 2 with size 10 skips 20 rows.
            int startrow = pageindex * pagesize;         
            string strData = "select * from pa_exchange where username=? order by id desc";
            DataSet ds = new DataSet();
            OleDbDataAdapter myAdapter = new OleDbDataAdapter(strData, conn);
            myAdapter.SelectCommand.Parameters.AddWithValue("@username", this.username ?? string.Empty);
            // Fill skips startrow rows from the full ordered result and keeps at most pagesize, so
            // page 0 holds the highest ids.
            myAdapter.Fill(ds, startrow, pagesize, "orders");
            P1.DataSource = ds.Tables["orders"].DefaultView;
            P1.DataBind();
            int CurPage = (int)ViewState["CurrentPage"];
            int PageCount = (int)ViewState["PageCount"];
            int DispPages = 100;//变化下拉框的显示个数
             int SubPages = 50;
            int BeginPage;
            int EndPage;
	// The drop-down shows at most 100 pages: below page 100 it lists pages 0 to 99, and at page
	// 120 it lists 70 to 169. Both ranges are cut off at PageCount.
	if (CurPage >= DispPages){ BeginPage = CurPage - SubPages; EndPage = CurPage + SubPages; }else{ BeginPage = 0; EndPage = DispPages; }
		if (EndPage >= PageCount){ EndPage = PageCount; }
		
		// Set the properties of buttons
		
		First.Enabled = true;
		Prev.Enabled = true;
		Next.Enabled = true;
		Last.Enabled = true;
		
		// With no rows, PageCount is 0, so all four buttons are disabled.
		if (CurPage >= (PageCount - 1))
		{
			Next.Enabled = false;
			Last.Enabled = false;
		}

		if (CurPage <= 0)
		{
			First.Enabled = false;
			Prev.Enabled = false;
		}

		Lblcurrentpage.Text = (CurPage + 1).ToString();
		
		// Build page list with Go Back and Go Forward buttons
		
		Dp_page.Items.Clear();
		// Item values are zero-based page indexes and the texts are one-based.
		if (BeginPage != 0)
		{
			Dp_page.Items.Add(new ListItem("1", "0"));
			Dp_page.Items.Insert(Dp_page.Items.Count, new ListItem("...", (BeginPage - 1).ToString()));
		}
		int i;
		for (i = BeginPage; i < EndPage; i++)
		{
			Dp_page.Items.Add(new ListItem((i + 1).ToString(), i.ToString()));
		}
		// With PageCount 300 at page 120, EndPage is 170. This adds "..." with value 170, and the
		// next step adds "300" with value 299.
		if (PageCount > DispPages && EndPage < PageCount - 1)
		{
			Dp_page.Items.Add(new ListItem("...", EndPage.ToString()));
		}
		if (EndPage < PageCount)
		{
			Dp_page.Items.Add(new ListItem(PageCount.ToString(), (PageCount - 1).ToString()));
		}
		Dp_page.SelectedIndex =
			Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(CurPage.ToString()));
        }
        protected void P1_Bound(Object src, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
               
            }
        }
        protected string Get_Url(string Type, string id)
        {
            return "index.aspx?s=" + siteid + "&type=" + Type + "&detailid=" + id;
        }
        /// <summary>
        /// Builds the link only if thetable is listed in pa_table; only then is the name put into
        /// the SQL. Returns an empty string if it is not listed or no row has that id. int.Parse
        /// throws on a non-numeric Id.
        /// </summary>
        protected string Get_DetailUrl(string thetable, string Id)
        {                     
            string url="";
            int tableexists = 0;
            string strSql = "select id from pa_table where thetable=?";
            OleDbCommand cmd = new OleDbCommand(strSql, conn);
            cmd.Parameters.AddWithValue("@thetable", thetable ?? string.Empty);
            OleDbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                tableexists = 1;
            }
            dr.Close();
            if (tableexists == 1)
            {
                strSql = "select id,site_id,lanmu_id,sublanmu_id from " + thetable + " where id=?";
                cmd = new OleDbCommand(strSql, conn);
                cmd.Parameters.AddWithValue("@id", int.Parse(Id));
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // Geturl sets thepath for the row's own site, and get_newsurlbylanmuid then
                    // puts it in front of the query string.
                    Geturl(int.Parse(dr["site_id"].ToString()));
                    url = get_newsurlbylanmuid(thepath, dr["lanmu_id"].ToString(), dr["sublanmu_id"].ToString(), dr["id"].ToString());
                }
                dr.Close();
            }
       
              return url;
        }
        string get_newsurlbylanmuid(string thepath, string lanmuid, string sublanmuid, string id)
        {
            return thepath + "index.aspx?lanmuid=" + lanmuid + "&sublanmuid=" + sublanmuid + "&id=" + id;
        }
        void Geturl(int siteid)
        {
            thepath = "/";
            string strSql = "select [directory],[domain],[html] from pa_site where id=" + siteid;
            OleDbCommand cmd = new OleDbCommand(strSql, conn);
            OleDbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                string directory = dr["directory"].ToString();
                string sitedomain = dr["domain"].ToString();
                filename = dr["html"].ToString();
                if (sitedomain != "")
                {
                    thepath = "http://" + sitedomain.Replace("http://", "") + "/";
                }
                if (directory != "")
                {
                    if (sitedomain == "")//如果域名为空的情况
                    {
                        thepath = "/" + directory + "/";
                    }
                    else
                    {
                        thepath = thepath + directory + "/";
                    }
                }
            }
            else
            {
                filename = "0";
                thepath = "";
                Response.Write("<script type='text/javascript'>alert('无效的siteid!');history.back();</script>");
                Response.End();
            }
            dr.Close();
        }
        /// <summary>
        /// Changes the page index by the button's command name; Bind disables buttons at the ends,
        /// which keeps Prev and Next inside the page range.
        /// </summary>
        protected void Page_change(Object src, CommandEventArgs e)
        {
            int currentPage = (int)ViewState["CurrentPage"];
            int PageCount = (int)ViewState["PageCount"];
            switch (e.CommandName)
            {
                case "First":
                    currentPage = 0;
                    break;
                case "Prev":
                    currentPage--;
                    break;
                case "Next":
                    currentPage++;
                    break;
                case "Last":
                    currentPage = PageCount - 1;
                    break;
            }
            ViewState["CurrentPage"] = currentPage;
            conn.Open();
            Bind();
            conn.Close();
        }
        protected void Page_select(Object src, EventArgs e)
        {
            // The selected value is already a zero-based page index.
            int currentpage = int.Parse(Dp_page.SelectedItem.Value);
            ViewState["CurrentPage"] = currentpage;
            conn.Open();
            Bind();
            conn.Close();
        }
        /// <summary>
        /// Counts the member's rows and works out the page count by rounding up: 25 rows at size 10
        /// gives 2 whole pages plus a rest, so 3 pages.
        /// </summary>
        void showcount()
        {
            PageSzie = int.Parse(ViewState["PageSzie"].ToString());
            int recordcount;
            int pagecount;

            countSql = "select count(id) as co from pa_exchange where username=?";
            OleDbCommand cmd = new OleDbCommand(countSql, conn);
            cmd.Parameters.AddWithValue("@username", this.username ?? string.Empty);
            OleDbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                recordcount = int.Parse(dr["co"].ToString());
            }
            else
            {
                recordcount = 0;
            }
            dr.Close();
            // A page size of 0 in the XML throws a divide-by-zero here.
            if (recordcount % PageSzie == 0)
            {
                pagecount = recordcount / PageSzie;
            }
            else
            {
                pagecount = recordcount / PageSzie + 1;
            }
            // Saved before the clamp below, so ViewState can hold 0 pages while the label shows 1.
            this.ViewState["PageCount"] = pagecount;
            this.ViewState["RecordCount"] = recordcount;

            Lblrecordcount.Text = recordcount.ToString();
            if (pagecount == 0)
            {
                pagecount = 1;
            }
            LblpageCount.Text = pagecount.ToString();
        }
        /// <summary>
        /// Loads ValsaLiaConfig/Member/PageSize from the site's XML file and stores its text; Bind
        /// and showcount parse it later. A missing node makes the cast result null, and reading
        /// InnerText then throws.
        /// </summary>
        void Setsize()//设置条数
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(Server.MapPath(_xmlPath));
            XmlNode node = xmldoc.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
            XmlElement x = (XmlElement)node;
            ViewState["PageSzie"] = x.InnerText;
        }
    }
}
