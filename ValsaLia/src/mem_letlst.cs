/*
 * Lists the reply records in pa_replydata for one user name, one page at a time, inside a Web
 * Forms user control. On the first request, Page_Load opens the connection and reads the page size
 * from a per-site XML file into ViewState. It then counts the matching rows to get the page count,
 * and fills the repeater and the pager. Postback handlers only change the stored page index and
 * redraw. Page size, page count and current index carry between requests in ViewState alone.
 * Binding the repeater runs further lookups per row on the same connection, so it must happen
 * while that connection is open.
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
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
namespace ValsaLia
{
    public class mem_letlst : System.Web.UI.UserControl
    {
        /// <summary>
        /// Fields wired by ID to controls declared in the control's markup, as Web Forms does for
        /// protected fields.
        /// </summary>
        protected System.Web.UI.WebControls.Repeater P1;
        protected System.Web.UI.WebControls.DropDownList Dp_page;
        protected System.Web.UI.WebControls.Literal Lblrecordcount;
        protected System.Web.UI.WebControls.Literal Lblcurrentpage;
        protected System.Web.UI.WebControls.Literal LblpageCount;
        protected System.Web.UI.WebControls.LinkButton First;
        protected System.Web.UI.WebControls.LinkButton Prev;
        protected System.Web.UI.WebControls.LinkButton Next;
        protected System.Web.UI.WebControls.LinkButton Last;
        //数据库连接
        OleDbConnection Con_ValsaLia;
        //当前域
        string WebPath;
        //当前用户名
        string UserName;
        //当前站点ID
        string siteid;
        //站点查询语句
        string ddlSql;
        //获取XML配置文件路径
        string cfgPath;
        //每页数量
        int PageSize;
        /// <summary>
        /// Write-only. The value becomes the reply_username parameter of both queries, and null is
        /// sent as an empty string.
        /// </summary>
        public string _UserName
        {
            set { UserName = value; }
        }
        protected void Page_Load(Object sender, EventArgs e)
        {
            //SQL连接
            Conn thisconn = new Conn();
            // A connection object is created on every request, but only the methods that run
            // queries open it, and they close it again.
            Con_ValsaLia = thisconn.OleDbConn();
            siteid = Request.QueryString["s"];
            // The "s" query value picks the config file; getCFG refuses any resolved path outside
            // /e/incs/.
            cfgPath = "/e/incs/site_" + siteid + ".xml";
            if (!Page.IsPostBack)
            {
                // Order matters: getCFG stores the page size that GetRecord needs, and GetRecord
                // stores the page count that GetData reads.
                ViewState["CurrentPage"] = 0;
                Con_ValsaLia.Open();
                getCFG();
                GetRecord();
                GetData();
                Con_ValsaLia.Close();
            }
        }
        /// <summary>
        /// 显示DATA中的数据
        /// </summary>
        void GetData()
        {
            int PageCount, CurrentPage;
            string mySql;
            // "PageSzie" is the exact ViewState key getCFG writes; parsing fails if the XML text
            // is not an integer.
            PageSize = int.Parse(this.ViewState["PageSzie"].ToString());
            CurrentPage = (int)ViewState["CurrentPage"];
            PageCount = (int)ViewState["PageCount"];
            mySql = "select * from pa_replydata where  reply_username=? order by id desc";
            //取Dp_page中对应的页显示
            OleDbDataAdapter myda = new OleDbDataAdapter(mySql, Con_ValsaLia);
            myda.SelectCommand.Parameters.AddWithValue("@reply_username", UserName ?? "");
            DataSet myds = new DataSet();

            // Clamps into 0..PageCount-1. With no records PageCount is 0, so the index first
            // becomes -1 and then 0 on the next line.
            CurrentPage = (CurrentPage <= PageCount - 1) ? CurrentPage : PageCount - 1;  //当当前页号大于总页号时候，显示最后一页
            CurrentPage = (CurrentPage >= 0) ? CurrentPage : 0;                    //当当前页号小于0时候，显示第一页
            Lblcurrentpage.Text = (CurrentPage + 1).ToString();
            //下拉列表框
            Dp_page.Items.Clear();
            // Builds a window of page numbers. Below index 100 it lists pages 1 to 100. Otherwise
            // it lists 50 each side of the current page. Example: index 150 of 300 pages gives
            // "1", "...", 101..200, "...", "300".
            int iSpan = 100, span = 50, first, end, i;
            if (CurrentPage < iSpan)
            {
                //当当前页码小于100时候生成0至99页
                first = 0;
                end = iSpan;
            }
            else
            {
                first = CurrentPage - span;
                end = CurrentPage + span;
                Dp_page.Items.Add(new ListItem("1", "0"));
                // Choosing this "..." jumps to the page just before the window, here index 99.
                Dp_page.Items.Add(new ListItem("...", (first - 1).ToString()));
            }
            if (end >= PageCount)
            {
                end = PageCount;
            }
            for (i = first; i < end; i++)
            {
                Dp_page.Items.Add(new ListItem((i + 1).ToString(), i.ToString()));
            }
            // The trailing "..." carries the first index after the window, so choosing it moves
            // forward.
            if (PageCount > iSpan && end < PageCount - 1)
            {
                Dp_page.Items.Add(new ListItem("...", end.ToString()));
            }
            if (end < PageCount)
            {
                Dp_page.Items.Add(new ListItem(PageCount.ToString(), (PageCount - 1).ToString()));
            }
            // Selects the entry whose value is the clamped zero-based index.
            Dp_page.SelectedIndex = Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(CurrentPage.ToString()));

            // Skips PageSize*CurrentPage rows of the ordered result and keeps PageSize. For
            // example, index 2 with size 10 gives rows 20 to 29.
            myda.Fill(myds, PageSize * CurrentPage, PageSize, "default");
            P1.DataSource = myds.Tables["default"].DefaultView;
            // Binding raises P1_Bound per row, which runs more queries on Con_ValsaLia, so callers
            // keep the connection open across this call.
            P1.DataBind();
            //判断第一页或者最后一页并让特定的按钮失效
            First.Enabled = true;
            Prev.Enabled = true;
            Next.Enabled = true;
            Last.Enabled = true;
            // The buttons are reset to enabled first, then disabled at the ends. With a single
            // page, all four end up disabled.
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

        }
        //返回总记录
        void GetRecord()
        {
            string mySql;
            int recordcount, PageCount;
            mySql = "select count(id) as co from pa_replydata where reply_username=?";
            //查询符合条件的记录条数
            PageSize = int.Parse(this.ViewState["PageSzie"].ToString());
            OleDbCommand mycmd = new OleDbCommand(mySql, Con_ValsaLia);
            mycmd.Parameters.AddWithValue("@reply_username", UserName ?? "");
            OleDbDataReader mydr = mycmd.ExecuteReader();
            if (mydr.Read())
            {
                // The cast expects the provider to return the count as a 32-bit integer.
                recordcount = (int)mydr["co"];
            }
            else
            {
                recordcount = 0;
            }
            Lblrecordcount.Text = recordcount.ToString();
            // Rounds up: 23 records at 10 per page gives 23/10+1 = 3 pages, while 20 records gives
            // 2.
            if (recordcount % PageSize != 0)
            {
                PageCount = recordcount / PageSize + 1;
            }
            else
            {
                PageCount = recordcount / PageSize;
            }
            // ViewState keeps 0 when nothing matched; only the label is raised to 1.
            this.ViewState["PageCount"] = PageCount;
            if (PageCount == 0)
            {
                PageCount = 1;
            }
            LblpageCount.Text = PageCount.ToString();
        }
        protected void Page_change(Object src, CommandEventArgs e)
        {
            int CurrentPage, PageCount;
            CurrentPage = (int)ViewState["CurrentPage"];
            PageCount = (int)ViewState["PageCount"];
            // Prev and Next do not check bounds here; GetData clamps the page it shows but does
            // not write the clamped value back.
            switch (e.CommandName)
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
                    CurrentPage = PageCount - 1;
                    break;
                default:
                    break;
            }
            this.ViewState["CurrentPage"] = CurrentPage;
            Con_ValsaLia.Open();
            GetData();
            Con_ValsaLia.Close();
        }
        protected void Page_select(Object src, EventArgs e)
        {
            int CurrentPage;
            // The item value is the zero-based page index, including the values set on the "..."
            // entries.
            CurrentPage = int.Parse(Dp_page.SelectedItem.Value);
            this.ViewState["CurrentPage"] = CurrentPage;
            Con_ValsaLia.Open();
            GetData();
            Con_ValsaLia.Close();
        }
        /// <summary>
        /// 读取XML文件信息
        /// </summary>
        void getCFG()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external references in the XML are not fetched.
            doc.XmlResolver = null;
            XmlNode opt;
            string cfgDir = System.IO.Path.GetFullPath(Server.MapPath("/e/incs/")).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            string cfgFile = System.IO.Path.GetFullPath(Server.MapPath(cfgPath));
            // Compares the resolved file's folder with /e/incs/ ignoring case, so a site ID
            // containing path steps that leave that folder ends in a 404.
            if (!string.Equals(System.IO.Path.GetDirectoryName(cfgFile), cfgDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new HttpException(404, "配置文件不存在");
            }
            doc.Load(cfgFile);
            // If this node is absent, optel is null and the assignment below throws.
            opt = doc.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
            XmlElement optel = (XmlElement)opt;
            ViewState["PageSzie"] = optel.InnerText;
        }
        /// <summary>
        /// 根据站点id获取站点信息
        /// </summary>
        /// <param name="siteid"></param>
        void GetSiteInfo(int siteid)
        {
            WebPath = "/";
            ddlSql = "select [directory],[domain] from pa_site where id=" + siteid;
            OleDbCommand mycmd = new OleDbCommand(ddlSql, Con_ValsaLia);
            OleDbDataReader mydr = mycmd.ExecuteReader();
            if (mydr.Read())
            {
                string Sites = mydr["directory"].ToString();
                string site_domain = mydr["domain"].ToString();
                if (site_domain != "")
                {
                    WebPath = "http://" + site_domain.Replace("http://", "") + "/";
                }
                if (Sites != "")
                {
                    if (site_domain == "")
                    {
                        WebPath = "/" + Sites + "/";
                    }
                    else
                    {
                        WebPath = WebPath + Sites + "/";
                    }
                }
            }
            else
            {
                //如果站点不存在
                mydr.Close();
                Con_ValsaLia.Close();
                // Response.End stops the request, so the caller's code after this call does not
                // run.
                Response.Write("<script type='text/javascript'>alert('无效的siteid!');location.href=location.href</script>");
                Response.End();
            }
            mydr.Close();
        }
        /// <summary>
        /// 取栏目名称
        /// </summary>
        string GetSort(string sortid)
        {
            OleDbDataReader mydr;
            string tmpSortName = "";
            // int.Parse throws on non-numeric input. An unmatched ID returns an empty string
            // rather than empty brackets.
            string ddlSql = "select sort_name from pa_sort where id=" + int.Parse(sortid);
            OleDbCommand mycmd = new OleDbCommand(ddlSql, Con_ValsaLia);
            mydr = mycmd.ExecuteReader();
            if (mydr.Read())
            {
                tmpSortName = "[" + mydr["sort_name"].ToString() + "]";
            }
            mydr.Close();
            return tmpSortName;
        }
        /// <summary>
        /// 返回显示页面记录
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="e"></param>
        protected void P1_Bound(Object Source, RepeaterItemEventArgs e)
        {

            // Header, footer and separator items hold no data labels, so they are passed over.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Label Lb_DetailId = (Label)e.Item.FindControl("Lb_DetailId");
                int DetailID = int.Parse(Lb_DetailId.Text);
                Label Lb_Table = (Label)e.Item.FindControl("Lb_Table");
                string TableId = Lb_Table.Text;
                Label Lb_Title = (Label)e.Item.FindControl("Lb_Title");
                Label Lb_UserName = (Label)e.Item.FindControl("Lb_UserName");
                OleDbDataReader mydr;
                // A table name cannot be an OleDb parameter, so it is put into the text only when
                // it is made of letters, digits and underscores.
                if (IsNumEngStr(TableId))
                {
                    string mySql = "select title,thedate,sort_id,site_id,static_dir,lanmu_id,subLanmu_id,username from "
                    + TableId + " where id=" + DetailID;

                    OleDbCommand mycmd = new OleDbCommand(mySql, Con_ValsaLia);
                    mydr = mycmd.ExecuteReader();
                    if (mydr.Read())
                    {
                        if (mydr["username"].ToString() != "")
                        {
                            Lb_UserName.Text = mydr["username"].ToString();
                        }

                        // A sub-column ID of "0" shows the title as plain text; any other value
                        // wraps it in a link to that detail page.
                        if (mydr["subLanmu_id"].ToString() == "0")
                        {
                            Lb_Title.Text = GetSort(mydr["sort_id"].ToString()) + SubStr(mydr["title"].ToString(), 50, true);
                        }
                        else
                        {
                            Lb_Title.Text = GetSort(mydr["sort_id"].ToString()) + "<a href=\"" + Get_Static_Url(mydr["site_id"].ToString(), mydr["lanmu_id"].ToString(), mydr["subLanmu_id"].ToString(), DetailID.ToString())
                                + "\" target=\"dataview\" title=\"" + Server.HtmlEncode(mydr["title"].ToString())
                                + "\">" + SubStr(mydr["title"].ToString(), 50, true) + "</a>";
                        }

                    }
                    mydr.Close();
                }
                //根据表ID显示名称
                string ddlSql = "select table_name from pa_table where thetable=?";
                // After the detail lookup, the label's raw table name is replaced by its display
                // name when pa_table has one.
                OleDbCommand mycmd2 = new OleDbCommand(ddlSql, Con_ValsaLia);
                mycmd2.Parameters.AddWithValue("@thetable", TableId);
                mydr = mycmd2.ExecuteReader();
                if (mydr.Read())
                {
                    Lb_Table.Text = mydr["table_name"].ToString();
                }
                mydr.Close();
            }
        }
        /// <summary>
        /// 生成静态文件路径
        /// </summary>
        /// <param name="site_id"></param>
        /// <param name="LanmuId"></param>
        /// <param name="SubLanmuId"></param>
        /// <param name="DetailId"></param>
        /// <returns></returns>
        string Get_Static_Url(string site_id, string LanmuId, string SubLanmuId, string DetailId)
        {
            string ret;
            // Queries pa_site again for each linked row, and ends the response if the site ID is
            // unknown.
            GetSiteInfo(int.Parse(site_id));
            ret = WebPath + "index.aspx?lanmuid=" + LanmuId + "&sublanmuid=" + SubLanmuId + "&id=" + DetailId;
            return ret;
        }
        /// <summary>
        /// 生成动态文件路径
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="Table"></param>
        /// <param name="DetailId"></param>
        /// <returns></returns>
        protected string Get_Url(string Type, string Table, string DetailId)
        {
            string ret;
            // siteid is the "s" query value read in Page_Load; the other parts are added as
            // passed.
            ret = "index.aspx?s=" + siteid + "&type=" + Type + "&table=" + Table + "&detailid=" + DetailId;
            return ret;
        }
        /// <summary>
        /// 检查录用状态
        /// </summary>
        /// <param name="State"></param>
        /// <returns></returns>
        protected string GetReplayState(string State)
        {
            string str;
            // "2" maps to closed, "1" maps to replied, and any other value, null included, shows
            // "not replied" in red.
            switch (State)
            {
                case "2":
                    str = "已办结";
                    break;
                case "1":
                    str = "已回复";
                    break;
                default:
                    str = "<span style='color:#ff0000'>未回复</span>";
                    break;
            }
            return str;
        }
        /// <summary>
        /// 截取字符串
        /// </summary>
        protected string SubStr(string Title, int Title_Num, bool HtmlEncode)
        {
            if (Title_Num == 0)
            {
                return "";
            }
            // Counts characters in this CJK range as width 2 and all others as 1, to get a display
            // width.
            Regex reg = new Regex(@"[一-龥]+", RegexOptions.Compiled);

            char[] chars = Title.ToCharArray();
            StringBuilder sb = new StringBuilder();
            int strLen = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                if (reg.IsMatch(chars[i].ToString()))
                {
                    strLen = strLen + 2;
                }
                else
                {
                    strLen++;
                }
                // Stops before the character that would pass the limit. With a limit of 5, "ab中文c"
                // reaches widths 1, 2, 4, then 6, so "ab中" is kept.
                if (strLen > Title_Num)
                {
                    break;
                }
                sb.Append(chars[i]);
            }
            // "..." is added only when something was cut, before any HTML encoding.
            if (sb.ToString() != Title)
            {
                sb.Append("...");
            }
            if (HtmlEncode)
            {
                return Server.HtmlEncode(sb.ToString());
            }
            else
            {
                return sb.ToString();
            }


        }
        /// <summary>
        /// 检测是否为数字和字符串，数字和英文字母
        /// </summary>
        bool IsNumEngStr(string strInput)
        {
            string str = "0123456789abcdefghijklmnopqrstuvwxyz_";
            bool isAllowed = false;
            if (!string.IsNullOrEmpty(strInput))
            {
                strInput = strInput.ToLower();
                for (int i = 0; i < strInput.Length; i++)
                {
                    // Checks each lowercased character against the allowed set: "pa_news1" passes,
                    // and "pa-news" fails at the hyphen.
                    isAllowed = (str.IndexOf(strInput[i]) == -1) ? false : true;
                    if (!isAllowed)
                    {
                        return false;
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
