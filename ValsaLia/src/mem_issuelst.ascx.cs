/*
 * Lists the records in pa_issuedata whose detail_checked is 0 for one work user, a page at a time,
 * in a Repeater with first/prev/next/last links and a page drop-down. On the first load it reads
 * the page size from a per-site XML file, counts the matching rows to get a page count, and binds
 * the first page. The current page, page count and page size are kept in ViewState between
 * postbacks. The paging handlers change the current page and rebind, opening the connection only
 * around each bind. During the bind, Data_Bound and the helper methods run extra queries on that
 * open connection to fill in each row's title, link, table name and edit flag.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;

namespace ValsaLia
{
    public class mem_issuelst : System.Web.UI.UserControl
    {
        protected Repeater P1;
        protected Literal Lblrecordcount;
        protected Literal Lblcurrentpage;
        protected Literal LblpageCount;
        protected LinkButton First;
        protected LinkButton Prev;
        protected LinkButton Next;
        protected LinkButton Last;
        protected DropDownList Dp_page;
        private OleDbConnection MyConn;
        /// <summary>
        /// Rows per page, parsed from the ViewState "PageSzie" string each time it is needed.
        /// </summary>
        private int PageSze;//每页的记录数
        private int siteid;
        private int memid;
        private int departmentid;
        private string wuser;
        /// <summary>
        /// Site base URL built by LoadSiteConfig and read right away by DetailUrl; it is
        /// overwritten on every DetailUrl call.
        /// </summary>
        private string rooturl;
        private string HtmLink;
        private string sqlstr;
        private string ssql;
        private string csql;
        private string xmlpath;

        /// <summary>
        /// A new connection is created on every request, including postbacks, so the paging
        /// handlers can open it again.
        /// </summary>
        protected void Page_Load(object src, EventArgs e)
        {
            Conn myconn = new Conn();

            MyConn = myconn.OleDbConn();
            // The site id comes from the "s" query value and picks both the XML config file and
            // the site used in Get_Url links; int.Parse throws if it is missing or not numeric.
            siteid = int.Parse(Request.QueryString["s"]);


            xmlpath = "/e/incs/site_" + siteid.ToString() + ".xml";

            // Both queries use one positional "?" placeholder, filled from wuser when they run, so
            // _UserName has to be set before the first bind.
            ssql = "select * from pa_issuedata where detail_checked=0 and work_username=? order by id desc";
            csql = "select count(id) as co from pa_issuedata where detail_checked=0 and work_username=?";
            // The order matters: GetPageSize stores the page size that CountPage needs, and
            // CountPage stores the PageCount that DataDataBind reads. On postbacks the Repeater is
            // rebuilt from ViewState and only the paging handlers rebind.
            if (!this.Page.IsPostBack)
            {
                ViewState["CurrentPage"] = 0;
                MyConn.Open();
                GetPageSize();
                CountPage();
                DataDataBind();
                MyConn.Close();
            }

        }

        /// <summary>
        /// Write-only; its value is used as the work_username filter in the count and page queries
        /// and in GetSignState.
        /// </summary>
        public string _UserName
        {
            set { wuser = value; }
        }

        /// <summary>
        /// Clamps the requested page, rebuilds the page drop-down, sets the nav links, and fills
        /// the Repeater with one page of rows. The caller must open MyConn first, because
        /// Data_Bound runs its queries during P1.DataBind.
        /// </summary>
        private void DataDataBind()
        {
            int CurrentPage = (int)this.ViewState["CurrentPage"];
            int PageCount = (int)this.ViewState["PageCount"];
            // Only the local copy is clamped, not the ViewState value. With PageCount 0 the first
            // check gives -1 and the second sets it to 0, so an empty list still binds page 0.
            if (CurrentPage > PageCount - 1)
            {
                CurrentPage = PageCount - 1;
            }
            if (CurrentPage < 0)
            {
                CurrentPage = 0;
            }
            Lblcurrentpage.Text = (CurrentPage + 1).ToString();
            this.Dp_page.Items.Clear();

            // Drop-down values are zero-based page indexes and the texts are one-based. Below page
            // 100 it lists pages 1..100 (fewer if PageCount is smaller). From page 100 on it lists
            // a window of 50 on each side. Example: CurrentPage 150, PageCount 300 gives "1"(0),
            // "..."(99), 101..200 (values 100..199), "..."(200), "300"(299).
            int DestPageCount = 100;
            int bjg = 50;
            int qian;
            int hou;
            if (CurrentPage < DestPageCount)
            {
                qian = 0;
                hou = DestPageCount;
            }
            else
            {
                qian = CurrentPage - bjg;
                hou = CurrentPage + bjg;
                Dp_page.Items.Add(new ListItem("1", "0"));
                Dp_page.Items.Add(new ListItem("...", (qian - 1).ToString()));
            }
            if (hou >= PageCount)
            {
                hou = PageCount;
            }
            for (int i = qian; i < hou; i++)
            {
                Dp_page.Items.Add(new ListItem((i + 1).ToString(), i.ToString()));
            }
            // Example: CurrentPage 5, PageCount 250 lists 1..100, then "..." with value 100, then
            // "250" with value 249.
            if (PageCount > DestPageCount && hou < PageCount - 1)
            {
                Dp_page.Items.Add(new ListItem("...", hou.ToString()));
            }
            if (hou < PageCount)
            {
                Dp_page.Items.Add(new ListItem(PageCount.ToString(), (PageCount - 1).ToString()));
            }
            // FindByValue returns null when the clamped page has no item, in which case IndexOf
            // gives -1 and nothing is selected.
            this.Dp_page.SelectedIndex = this.Dp_page.Items.IndexOf(this.Dp_page.Items.FindByValue(CurrentPage.ToString()));

            First.Enabled = true;
            Prev.Enabled = true;
            if (CurrentPage <= 0)
            {
                First.Enabled = false;
                Prev.Enabled = false;
            }
            if (CurrentPage >= PageCount - 1)
            {
                this.Next.Enabled = false;
                this.Last.Enabled = false;
            }
            else
            {
                this.Next.Enabled = true;
                this.Last.Enabled = true;
            }
            PageSze = int.Parse(this.ViewState["PageSzie"].ToString());
            // Zero-based row offset of the page. With a page size of 10, page 3 starts at row 30.
            int CurrentRecord = CurrentPage * PageSze;
            DataSet myds = new DataSet();
            OleDbDataAdapter myda = new OleDbDataAdapter(ssql, MyConn);
            myda.SelectCommand.Parameters.AddWithValue("@work_username", wuser ?? "");
            // This Fill overload skips the first CurrentRecord rows of the ordered result and
            // keeps at most PageSze rows in a table named "default".
            myda.Fill(myds, CurrentRecord, PageSze, "default");
            P1.DataSource = myds.Tables["default"].DefaultView;
            P1.DataBind();

        }


        // 求记录总数，求总页数
        private void CountPage()
        {
            // Sets Lblrecordcount and LblpageCount, and stores the page count in ViewState for
            // DataDataBind and Page_change.
            PageSze = int.Parse(this.ViewState["PageSzie"].ToString());
            OleDbCommand mycomm = new OleDbCommand(csql, MyConn);
            mycomm.Parameters.AddWithValue("@work_username", wuser ?? "");
            OleDbDataReader myread = mycomm.ExecuteReader();
            int Count;
            if (myread.Read())
            {
                Count = (int)myread["co"];    // 记录总数
            }
            else
            {
                Count = 0;
            }
            Lblrecordcount.Text = Count.ToString();
            int page = 0;
            // This is ceiling division. For example, 23 rows at 10 per page gives 2 + 1 = 3 pages,
            // and 20 rows gives exactly 2.
            if (Count % PageSze == 0)
            {
                page = Count / PageSze;
            }
            else
            {
                page = Count / PageSze + 1;
            }
            // With no rows, ViewState keeps 0 pages, but the label below shows 1.
            ViewState["PageCount"] = page;
            if (page == 0)
                page = 1;
            this.LblpageCount.Text = (page).ToString();
        }

        /// <summary>
        /// Handles the four nav LinkButtons by their CommandName. Any other command keeps the
        /// current page. Prev and Next move by one without checking bounds here, and DataDataBind
        /// clamps the page it shows.
        /// </summary>
        protected void Page_change(object src, CommandEventArgs e)
        {
            string currentPage;
            int PageCount = (int)this.ViewState["PageCount"];
            switch (e.CommandName)
            {
                case "First":
                    currentPage = "0";
                    break;
                case "Prev":
                    currentPage = ViewState["CurrentPage"].ToString();
                    currentPage = (int.Parse(currentPage) - 1).ToString();
                    break;
                case "Next":
                    currentPage = ViewState["CurrentPage"].ToString();
                    currentPage = (int.Parse(currentPage) + 1).ToString();
                    break;
                case "Last":
                    currentPage = (PageCount - 1).ToString();
                    break;
                default:
                    currentPage = ViewState["CurrentPage"].ToString();
                    break;
            }
            ViewState["CurrentPage"] = int.Parse(currentPage);
            MyConn.Open();
            DataDataBind();
            MyConn.Close();
        }

        /// <summary>
        /// The selected item's value is already a zero-based page index, so picking a "..." entry
        /// jumps to the page next to the visible window.
        /// </summary>
        protected void Page_select(object src, EventArgs e)
        {
            string currentPage;
            currentPage = Dp_page.SelectedItem.Value;
            this.ViewState["CurrentPage"] = int.Parse(currentPage);

            MyConn.Open();
            DataDataBind();
            MyConn.Close();
        }

        //加载系统当前设计的数据条数进分页组件
        private void GetPageSize()
        {
            // With XmlResolver set to null, external resources such as DTDs are not resolved while
            // loading.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            //加载xml文件
            xmldoc.Load(Server.MapPath(xmlpath));
            // The PageSize text is stored as is; it is parsed to an int later in CountPage and
            // DataDataBind. A missing node makes xe null and the InnerText read throw.
            XmlNode xn2 = xmldoc.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
            XmlElement xe = (XmlElement)xn2;
            this.ViewState["PageSzie"] = xe.InnerText;
        }

        /// <summary>
        /// Sorts the table by SortStr, then copies rows PageSize*CurrentPage up to but not
        /// including PageSize*(CurrentPage+1), stopping at the last row. For example, a page size
        /// of 10 and page 2 copy rows 20..29.
        /// </summary>
        private DataTable GetPageTable(DataTable dt, int PageSize, int CurrentPage, string SortStr)
        {
            dt.DefaultView.Sort = SortStr;
            DataTable sorttable = dt.DefaultView.ToTable();
            int RowCount = sorttable.Rows.Count;
            DataTable newdt = sorttable.Clone();
            int StartIndex = PageSize * CurrentPage;
            int EndIndex = PageSize * (CurrentPage + 1);
            for (int i = StartIndex; i < EndIndex; i++)
            {
                if (i > RowCount - 1)
                {
                    break;
                }
                newdt.ImportRow(sorttable.Rows[i]);
            }
            return newdt;
        }

        /// <summary>
        /// 前台查看详细的url生成
        /// </summary>
        protected string DetailUrl(string SiteId, string Lanmu_Id, string SubLanmu_Id, string Id)
        {
            string DetailUrl;
            // Reloads the site settings for each link, because rows may belong to different sites.
            // If the site is not found, LoadSiteConfig ends the response.
            LoadSiteConfig(int.Parse(SiteId));
            string[] str = new string[7];
            str[0] = rooturl;
            str[1] = "index.aspx?lanmuid=";
            str[2] = Lanmu_Id;
            str[3] = "&sublanmuid=";
            str[4] = SubLanmu_Id;
            str[5] = "&id=";
            str[6] = Id;
            // Example: with an empty domain and directory "news", ids 3, 5 and 42 give
            // "/news/index.aspx?lanmuid=3&sublanmuid=5&id=42".
            DetailUrl = string.Concat(str);

            return DetailUrl;
        }
        /// <summary>
        /// 根据sortid加载分类
        /// </summary>
        protected string GetSortName(string sortid)
        {
            string sortname;
            sortname = "";
            // int.Parse throws on a non-numeric id. A missing row returns an empty string, not
            // brackets.
            string SqlStr = "select sort_name from pa_sort where id=" + int.Parse(sortid);
            OleDbCommand cmd = new OleDbCommand(SqlStr, this.MyConn);
            OleDbDataReader sqlread = cmd.ExecuteReader();
            if (sqlread.Read())
            {
                sortname = "[" + sqlread["sort_name"].ToString() + "]";
            }
            sqlread.Close();
            return sortname;

        }

        private void LoadSiteConfig(int SiteId)
        {
            rooturl = "/";
            sqlstr = "select [directory],[domain],[html] from pa_site where id=" + SiteId;
            OleDbCommand vscom = new OleDbCommand(sqlstr, MyConn);
            OleDbDataReader sqlread = vscom.ExecuteReader();
            if (sqlread.Read())
            {
                string directory = sqlread["directory"].ToString();
                string sitedomain = sqlread["domain"].ToString();
                HtmLink = sqlread["html"].ToString();
                if (sitedomain != "")
                {
                    rooturl = "http://" + sitedomain.Replace("http://", "") + "/";
                }
                if (directory != "")
                {
                    rooturl = rooturl + directory + "/";
                }
                sqlread.Close();
            }
            else
            {
                // For an unknown site id it closes the reader and connection, writes an alert that
                // reloads the page, and stops the response.
                HtmLink = "0";
                sqlread.Close();
                MyConn.Close();
                Response.Write("<script type='text/javascript'>alert('无效的siteid!');location.href=location.href</script>");
                Response.End();
            }
        }

        /// <summary>
        /// Looks up the member by username and sets memid and departmentid. If no member matches,
        /// it sends the browser back a page and ends the response.
        /// </summary>
        private void LoadWorkUser(string username)
        {
            OleDbDataReader sqlread;
            bool sqled;
            sqlstr = "select id,department_id,sign_permission from pa_member where username=?";
            OleDbCommand dycom = new OleDbCommand(sqlstr, MyConn);
            dycom.Parameters.AddWithValue("@username", username ?? "");
            sqlread = dycom.ExecuteReader();
            sqled = sqlread.Read();
            if (sqled)
            {
                memid = int.Parse(sqlread["id"].ToString());
                departmentid = int.Parse(sqlread["department_id"].ToString());
            }
            else
            {
                Response.Write("<script type='text/javascript'>history.back()</script>");
                Response.End();
            }
            sqlread.Close();
        }

        protected string SubStr(string Title, int Title_Num, bool HtmlEncode)
        {
            if (Title_Num == 0)
            {
                return "";
            }
            Regex regex = new Regex(@"[\u4e00-\u9fa5]+", RegexOptions.Compiled);
            char[] ch = Title.ToCharArray();
            System.Text.StringBuilder strHelp = new System.Text.StringBuilder();
            int len = 0;
            for (int i = 0; i < ch.Length; i++)
            {
                if (regex.IsMatch(ch[i].ToString()))
                {
                    len = len + 2;
                }
                else
                {
                    len = len + 1;
                }
                if (len <= Title_Num)
                {
                    strHelp.Append(ch[i]);
                }
                else { break; }

            }
            // "..." is added only when something was cut, and it is added before HTML encoding, so
            // it does not count toward the width.
            if (strHelp.ToString() != Title)
            {
                strHelp.Append("...");
            }
            if (HtmlEncode == true)
            {
                return Server.HtmlEncode(strHelp.ToString());
            }
            else
            {
                return strHelp.ToString();
            }
        }

        /// <summary>
        /// Returns "" for null or empty input. Otherwise it doubles single quotes and wraps _ and %
        /// in brackets, so they match literally inside a LIKE pattern.
        /// </summary>
        private string _T(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            str = str.Replace("'", "''");
            str = str.Replace("\"", "\"");
            str = str.Replace("_", "[_]");
            str = str.Replace("%", "[%]");
            return str;
        }

        /// <summary>
        /// Returns true only for a non-empty string whose characters, after lowercasing, are all
        /// digits, ASCII letters or underscores.
        /// </summary>
        private bool CheckUserLogin(string vStr)
        {
            bool returnValue;
            string strchar;
            strchar = "0123456789abcdefghijklmnopqrstuvwxyz_";
            if (!string.IsNullOrEmpty(vStr))
            {
                vStr = vStr.ToLower();
                for (int i = 0; i < vStr.Length; i++)
                {
                    if (strchar.IndexOf(vStr[i]) == -1)
                    {
                        returnValue = false;
                        return returnValue;
                    }
                }

                returnValue = true;
            }
            else
            {

                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Example: siteid 3 and Type "news" give "index.aspx?s=3&amp;type=news". The two overloads
        /// below add tid and then id in the same way.
        /// </summary>
        protected string Get_Url(string Type)
        {
            string rstr;
            object[] objArray = new object[] { "index.aspx?s=", this.siteid, "&type=", Type };
            rstr = string.Concat(objArray);
            return rstr;
        }

        protected string Get_Url(string Type, string Tid)
        {
            string url;
            url = "index.aspx?s=" + siteid + "&type=" + Type + "&tid=" + Tid;
            return url;
        }

        protected string Get_Url(string Type, string Tid, string Id)
        {
            string url;
            url = "index.aspx?s=" + siteid + "&type=" + Type + "&tid=" + Tid + "&id=" + Id;
            return url;
        }

        /// <summary>
        /// Runs for each Repeater row while the connection is open. It reads the row's table name,
        /// detail id and work node from hidden labels in the template, then runs three queries: the
        /// detail row, the table's display name, and the node's edit flag.
        /// </summary>
        protected void Data_Bound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items have no data labels and are skipped.
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
            {
                return;
            }

            Label Lb_UserName = (Label)e.Item.FindControl("Lb_UserName");
            string[] sqldy = new string[4];
            int Id;
            string Table;
            // The stored table name is read here before Lb_Table is overwritten with its display
            // name further down.
            Table = ((Label)e.Item.FindControl("Lb_Table")).Text;
            Id = int.Parse(((Label)e.Item.FindControl("Lb_DetailId")).Text);
            int worknode = int.Parse(((Label)e.Item.FindControl("Lb_WorkNode")).Text);
            sqldy[0] = "select title,username,thedate,sort_id,site_id,lanmu_id,subLanmu_id from ";
            sqldy[1] = Table;
            sqldy[2] = " where id=";
            sqldy[3] = Id.ToString();
            string detailsql = string.Concat(sqldy);
            OleDbCommand dycom = new OleDbCommand(detailsql, MyConn);
            OleDbDataReader dyread = dycom.ExecuteReader();
            if (dyread.Read())
            {

                Lb_UserName.Text = dyread["username"].ToString();
                // A subLanmu_id of "0" shows the sort prefix and plain title. Otherwise the title
                // links to the front-end detail URL in the "dataview" frame, with the full encoded
                // title as the tooltip.
                if (dyread["subLanmu_id"].ToString() == "0")
                {
                    ((Label)e.Item.FindControl("Lb_Title")).Text = string.Concat(GetSortName(dyread["sort_id"].ToString()), SubStr(dyread["title"].ToString(), 50, true));

                }
                else
                {

                    ((Label)e.Item.FindControl("Lb_Title")).Text = GetSortName(dyread["sort_id"].ToString()) + "<a href=\"" + DetailUrl(dyread["site_id"].ToString(), dyread["lanmu_id"].ToString(), dyread["subLanmu_id"].ToString(), Id.ToString()) + "\" target=\"dataview\" title=\"" + Server.HtmlEncode(dyread["title"].ToString()) + "\">" + SubStr(dyread["title"].ToString(), 50, true) + "</a>";

                }
            }
            dyread.Close();
            detailsql = "select table_name from pa_table where thetable=?";
            dycom = new OleDbCommand(detailsql, MyConn);
            dycom.Parameters.AddWithValue("@thetable", Table ?? "");
            Label Lb_Table = (Label)e.Item.FindControl("Lb_Table");
            dyread = dycom.ExecuteReader();
            if (dyread.Read())
            {
                Lb_Table.Text = dyread["table_name"].ToString();
            }
            dyread.Close();

            // Lb_Edit is shown only when the node's can_edit reads "1". If no node row is found,
            // its visibility is left as the template sets it.
            detailsql = "select can_edit from pa_work_node where id=" + worknode.ToString();
            dycom = new OleDbCommand(detailsql, MyConn);
            dyread = dycom.ExecuteReader();
            if (dyread.Read())
            {
                if (dyread["can_edit"].ToString() == "1")
                {
                    ((Label)e.Item.FindControl("Lb_Edit")).Visible = true;
                }
                else
                {
                    ((Label)e.Item.FindControl("Lb_Edit")).Visible = false;

                }

            }
            dyread.Close();
        }

        /// <summary>
        /// Gives the in-progress status only while Enddate is later than the current time. An end
        /// date equal to now or earlier counts as ended.
        /// </summary>
        protected string GetState(DateTime Enddate)
        {
            string state;

            if (DateTime.Compare(Enddate, DateTime.Now) > 0)
            {
                state = "签收中";
            }
            else
            {
                state = "签收结束";
            }
            return state;

        }

        /// <summary>
        /// Returns the pa_table id for a table name as a string, or "0" when none matches.
        /// </summary>
        protected string Get_Tid(string Table)
        {
            string Tid;
            string tsql = "select id from pa_table where thetable=?";
            OleDbCommand tcom = new OleDbCommand(tsql, MyConn);
            tcom.Parameters.AddWithValue("@thetable", Table ?? "");
            OleDbDataReader tread;
            tread = tcom.ExecuteReader();
            if (tread.Read())
            {
                Tid = tread["id"].ToString();
            }
            else
            {
                Tid = "0";
            }
            tread.Close();
            return Tid;
        }

        /// <summary>
        /// Returns "hassign" if pa_sign has a row for this table, detail id and the current user,
        /// otherwise "nosign". int.Parse throws on a non-numeric Id.
        /// </summary>
        protected string GetSignState(string Table, string Id)
        {
            string state;
            string sqlstr = "select id from pa_sign where thetable=? and detail_id=" + int.Parse(Id) + " and username=?";
            OleDbCommand cmd = new OleDbCommand(sqlstr, MyConn);
            cmd.Parameters.AddWithValue("@thetable", Table ?? "");
            cmd.Parameters.AddWithValue("@username", wuser ?? "");
            OleDbDataReader dyread;
            dyread = cmd.ExecuteReader();
            if (dyread.Read())
            {
                state = "hassign";
            }
            else
            {
                state = "nosign";
            }
            dyread.Close();
            return state;
        }
    }
}
