/*
 * Lists one user's feedback entries a page at a time, with first/previous/next/last buttons and a
 * page dropdown, and lets the user delete an entry. On the first load it reads the page size from
 * a per-site XML file picked by the "s" query value, counts the user's rows and binds page 0. Page
 * size, page count, record count and current page are kept in ViewState, so postback handlers can
 * rebind without reading the config again. Every handler opens the shared connection around
 * DataBind_List, which needs it open.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using ValsaLia;

namespace ValsaLia
{
    public class mem_fbklst : System.Web.UI.UserControl
    {
        OleDbConnection conn;
        OleDbCommand cmd;
        int PageSzie;
        string username;
        string _SiteID;
        string SqlStr;
        string SiteCfg;
        protected Repeater P1;
        protected DropDownList Dp_page;
        protected Literal Lblrecordcount, Lblcurrentpage, LblpageCount;
        protected Panel Page_panel;
        protected LinkButton First, Prev, Next, Last;
        /// <summary>
        /// Write-only; the value filters every query, and null is sent as an empty string.
        /// </summary>
        public string _UserName
        {
            set
            {
                username = value;
            }
        }
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Conn myConn = new Conn();
            conn = myConn.OleDbConn();
            // Used both in the config file path and in the links Get_Url builds.
            _SiteID = Request.QueryString["s"];
            SiteCfg = "/e/incs/site_" + _SiteID + ".xml";
            if (!IsPostBack)
            {
                // Order matters: Get_Page_cfg stores PageSzie, which Get_DatasCount and
                // DataBind_List read, and Get_DatasCount stores PageCount, which DataBind_List
                // reads.
                this.ViewState["CurrentPage"] = 0;
                Get_Page_cfg();
                conn.Open();
                Get_DatasCount();
                DataBind_List();
                conn.Close();
            }
        }
        private void DataBind_List()
        {
            PageSzie = int.Parse(ViewState["PageSzie"].ToString());
            // Fill skips startRecord rows of the newest-first result, so with page size 10 and
            // CurrentPage 2 it keeps rows 21 to 30.
            int startRecord = (int)ViewState["CurrentPage"] * PageSzie;
            SqlStr = "select id,type,title,reply_state,thedate from pa_feedback where username=? order by id desc";
            DataSet DSPageData = new DataSet();
            OleDbDataAdapter da = new OleDbDataAdapter(SqlStr, conn);
            da.SelectCommand.Parameters.AddWithValue("@username", username ?? "");
            da.Fill(DSPageData, startRecord, PageSzie, "feedback");
            P1.DataSource = DSPageData.Tables["feedback"].DefaultView;
            P1.DataBind();
            int CurrentPage = (int)ViewState["CurrentPage"];
            int PageCount = (int)ViewState["PageCount"];
            First.Enabled = true;
            Prev.Enabled = true;
            Next.Enabled = true;
            Last.Enabled = true;
            // With no records PageCount is 0, so 0 >= -1 disables Next/Last, and the next check
            // disables First/Prev.
            if (CurrentPage >= PageCount - 1)
            {
                Next.Enabled = false;
                Last.Enabled = false;
            }
            if (CurrentPage <= 0)
            {
                First.Enabled = false;
                Prev.Enabled = false;
            }
            Lblcurrentpage.Text = (CurrentPage + 1).ToString();
            Dp_page.Items.Clear();
            int n = 50;
            int startIndex, endIndex;
            // Pages below index 100 show the first 100 pages; later pages show 50 on each side
            // plus a leading "1" and "...". For CurrentPage 150 and PageCount 300 the items are
            // "1", "..." (value 99), pages 101 to 200, "..." (value 200) and "300" (value 299).
            if (CurrentPage < 100)
            {
                startIndex = 0;
                endIndex = 100;
            }
            else
            {
                //前面添加分页信息
                startIndex = CurrentPage - n;
                endIndex = CurrentPage + n;
                Dp_page.Items.Add(new ListItem("1", "0"));
                Dp_page.Items.Add(new ListItem("...", (startIndex - 1).ToString()));
            }
            // Clamp so the loop never lists a page past the last one.
            if (endIndex >= PageCount)
            {
                endIndex = PageCount;
            }
            for (int i = startIndex; i < endIndex; i++)
            {
                Dp_page.Items.Add(new ListItem((i + 1).ToString(), i.ToString()));
            }
            // A trailing "..." is added only when there are more than 100 pages and a gap is left
            // before the last page; its value is the first page after the window.
            if (PageCount > 100 && endIndex < PageCount - 1)
            {
                Dp_page.Items.Add(new ListItem("...", endIndex.ToString()));
            }
            // Adds the last page when the loop stopped before it.
            if (endIndex < PageCount)
            {
                //后面添加分页信息
                Dp_page.Items.Add(new ListItem(PageCount.ToString(), (PageCount - 1).ToString()));
            }
            Dp_page.SelectedIndex = Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(CurrentPage.ToString()));
        }

        private void Get_DatasCount()
        {
            PageSzie = int.Parse(ViewState["PageSzie"].ToString());
            SqlStr = "select count(id) as co from pa_feedback where username=?";
            cmd = new OleDbCommand(SqlStr, conn);
            cmd.Parameters.AddWithValue("@username", username ?? "");
            OleDbDataReader dr = cmd.ExecuteReader();
            int RecordCount;
            if (dr.Read())
            {
                RecordCount = int.Parse(dr["co"].ToString());
            }
            else
            {
                RecordCount = 0;
            }
            dr.Close();
            // Rounds up: 25 records at size 10 give 3 pages, 20 give 2, and 0 give 0.
            int PageCount = (0 == RecordCount % PageSzie) ? RecordCount / PageSzie : RecordCount / PageSzie + 1;
            ViewState["PageCount"] = PageCount;
            ViewState["RecordCount"] = RecordCount;
            Lblrecordcount.Text = RecordCount.ToString();
            // Only the label shows 1; ViewState keeps 0.
            if (PageCount == 0)
            {
                PageCount = 1;
            }
            LblpageCount.Text = PageCount.ToString();
        }
        /// <summary>
        /// "1" and "2" map to fixed labels, and any other value, including null, gets the label
        /// wrapped in red-styled HTML.
        /// </summary>
        protected string Get_State(string Str)
        {
            string IsTrue="";
            switch (Str)
            {
                case "1":
                    IsTrue="已回复";
                    break;
                case "2":
                    IsTrue="已结束";
                    break;
                default:
                    IsTrue="<span style='color:#ff0000'>未回复</span>";
                    break;
            }
            return IsTrue;
        }

        protected void Data_Delete(object sender, CommandEventArgs e)
        {
            // The button's CommandName carries the row id; a non-numeric value makes int.Parse
            // throw.
            int did = int.Parse(e.CommandName);
            conn.Open();
            SqlStr = "delete from pa_feedback where id=" + did + " and username=?";
            cmd = new OleDbCommand(SqlStr, conn);
            cmd.Parameters.AddWithValue("@username", username ?? "");
            // The username condition means a row is deleted only if it belongs to this user, and
            // replies are removed only when that delete hit a row.
            int deleted = cmd.ExecuteNonQuery();
            if (deleted > 0)
            {
                //删除评论
                SqlStr = "delete from pa_reply where detail_id=" + did + " and thetable='feedback'";
                cmd = new OleDbCommand(SqlStr, conn);
                cmd.ExecuteNonQuery();
            }
            // Counts again, since the page count can shrink after a delete.
            conn.Close();
            conn.Open();
            Get_DatasCount();
            DataBind_List();
            conn.Close();
        }
        /// <summary>
        /// Both overloads build index.aspx links by joining the site id and the given values as
        /// they are.
        /// </summary>
        protected string Get_Url(string Type)
        {
            string UrlStr;
            UrlStr = "index.aspx?s=" + _SiteID + "&type=" + Type;
            return UrlStr;
        }
        protected string Get_Url(string Type, string Id)
        {
            string UrlStr;
            UrlStr = "index.aspx?s=" + _SiteID + "&type=" + Type + "&detailid=" + Id;
            return UrlStr;
        }
        /// <summary>
        /// No bounds checks here; DataBind_List disables the buttons at the first and last page,
        /// which keeps Prev/Next in range. An unknown command leaves the page unchanged.
        /// </summary>
        protected void Page_change(object src, CommandEventArgs e)
        {
            int c_Page = (int)ViewState["PageCount"];
            int CurrentPage = (int)ViewState["CurrentPage"];
            string CommandName = e.CommandName;
            switch (CommandName)
            {
                case "First":
                    CurrentPage = 0;
                    break;
                case "Prev":
                    CurrentPage--;
                    break;
                case "Next":
                    CurrentPage++;
                    break;
                case "Last":
                    CurrentPage = c_Page - 1;
                    break;
            }
            ViewState["CurrentPage"] = CurrentPage;
            conn.Open();
            DataBind_List();
            conn.Close();
        }
        protected void Page_select(object src, System.EventArgs e)
        {
            int FPage;
            // Item values are zero-based page indexes, so picking an ellipsis jumps to the page
            // just outside the shown window.
            FPage = int.Parse(Dp_page.SelectedItem.Value);
            ViewState["CurrentPage"] = FPage;
            conn.Open();
            DataBind_List();
            conn.Close();
        }
        protected void P1_Bound(Object src, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items have no Delete button, so they are skipped.
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
                return;
            LinkButton Lbu_delete = (LinkButton)e.Item.FindControl("Delete");
            // Returning false from the confirm dialog cancels the postback.
            Lbu_delete.Attributes.Add("onclick", "return confirm('确定删除吗？');");
        }
        private void Get_Page_cfg()
        {
            string configFile = Server.MapPath(SiteCfg);
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs or entities referenced in the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(configFile);
            XmlNode node = doc.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
            XmlElement Pslement = (XmlElement)node;
            // Stored as text and parsed by its readers; if the node is missing, the cast gives
            // null and InnerText throws.
            ViewState["PageSzie"] = Pslement.InnerText;
        }
        public mem_fbklst()
        {
        }
    }
}
