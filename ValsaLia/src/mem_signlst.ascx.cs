/*
 * Shows a paged list of sign-off records from pa_signdata addressed to the current user id or
 * department id, with the page size read from a per-site XML file. On first load Page_Load opens
 * the connection, stores the page size and page count in ViewState and binds one page to the
 * Repeater; on postback Page_change and Page_select only update ViewState["CurrentPage"] and
 * rebind. ViewState carries PageSzie, PageCount and CurrentPage between requests, so GetSiteInfo
 * and GetRecordCount must run before the first BindDataList. During binding, Data_Bound looks up
 * each row's title, category and link, and the item template can call GetState, GetSignState and
 * Get_Url. The user id, department id and user name come from write-only properties set by the
 * hosting page.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

namespace ValsaLia
{
    public class mem_signlst : System.Web.UI.UserControl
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

        int myPageSize;
        int GetPageSiteId;
        int UId;
        int DepartmentId;
        string UserName;
        /// <summary>
        /// Base path ending in "/" that SiteGetPath writes and mygetlink_2 reads straight after; it
        /// holds only the last site looked up.
        /// </summary>
        string mylink;
        string SiteJsonUrl;

        #region 属性
        public string _UserName
        {
            set { UserName = value; }
        }
        public int _UID
        {
            set { UId = value; }
        }
        public int _DepartmentId
        {
            set { DepartmentId = value; }
        }
        #endregion

        #region 打开数据库等
        /// <summary>
        /// A new connection is built on every request in Page_Load, but it is opened only around
        /// each binding pass. Data_Bound, SiteGetPath, ReadSortName and GetSignState run during
        /// DataBind and rely on it being open then.
        /// </summary>
        OleDbConnection myconn;
        protected void Page_Load(object src, System.EventArgs e)
        {
            Conn myconn1 = new Conn();
            myconn = myconn1.OleDbConn();
            // Int32.Parse throws if "s" is missing or not numeric. The id picks the config file,
            // e.g. s=3 gives /e/incs/site_3.xml.
            GetPageSiteId = Int32.Parse(Request.QueryString["s"]);
            SiteJsonUrl = "/e/incs/site_" + GetPageSiteId.ToString() + ".xml";
            bool MyPostBack = Page.IsPostBack;
            if (!MyPostBack)//如果不是数据回发
            {
                myconn.Open();
                // Page indexes are zero-based; the label shows index + 1.
                ViewState["CurrentPage"] = 0;
                GetSiteInfo();//读取分页参数
                GetRecordCount();//获取记录总数
                BindDataList();//读取数据表
                myconn.Close();
            }
        }
        #endregion

        #region 数据绑定过程
        //获取记录总数和总页数
        void GetRecordCount()
        {
            // The id lists are matched as comma-delimited text, so a stored value such as ",5,12,"
            // matches UId 12 through '%,12,%'. An id with no comma on each side does not match.
            string sql = "select count(id) as co from pa_signdata where (username_ids like '%," + UId + ",%'  or department_ids like '%," + DepartmentId + ",%')";
            // Holds the XML text saved by GetSiteInfo; a non-numeric value throws here, and a
            // value of 0 would divide by zero below.
            myPageSize = Int32.Parse(ViewState["PageSzie"].ToString());//每页显示数量取自开始页面时读取的配置参数
            OleDbCommand mycmd = new OleDbCommand(sql, myconn);
            OleDbDataReader mydr = mycmd.ExecuteReader();
            int myrecordcount = mydr.Read() ? (int)mydr["co"] : 0;
            Lblrecordcount.Text = myrecordcount.ToString();
            // Ceiling division: 45 records at 20 per page gives 2 rem 5, so 3 pages; 40 records
            // gives exactly 2.
            int mypagecount = (myrecordcount % myPageSize == 0) ? myrecordcount / myPageSize : myrecordcount / myPageSize + 1;
            ViewState["PageCount"] = mypagecount;
            // ViewState keeps 0 when there are no records; only the label is raised to 1.
            if (mypagecount == 0) mypagecount = 1;
            LblpageCount.Text = mypagecount.ToString();
            mydr.Close();
        }
        //执行数据库查询和绑定
        void BindDataList()
        {
            //数据来源于pa_signdata 签收信息
            string mysql = "select id,thetable,detail_id,thedate,enddate from pa_signdata where (username_ids like '%," + UId + ",%'  or department_ids like '%," + DepartmentId + ",%')  order by id desc";
            myPageSize = Int32.Parse(ViewState["PageSzie"].ToString());//每页显示数量取自开始页面时读取的配置参数
            //设置ListControl的分页页
            int mycurrentpage = (int)ViewState["CurrentPage"];
            int mypagecount = (int)ViewState["PageCount"];
            // The upper clamp runs before the lower one, so a page count of 0 gives -1 and then 0,
            // and an empty first page is bound.
            if (mycurrentpage > mypagecount - 1) //如果设定页大于总页数，显示最后一页
                mycurrentpage = mypagecount - 1;
            if (mycurrentpage < 0)
                mycurrentpage = 0;
            Lblcurrentpage.Text = (mycurrentpage + 1).ToString();
            Dp_page.Items.Clear();
            int i;
            int j;
            int h;
            // Below page index 100 the dropdown lists pages 1 to min(100, count). For current
            // index 150 of 300 pages it lists "1", "..." (value 99), pages 101–200 (values
            // 100–199), "..." (value 200) and "300" (value 299).
            if (mycurrentpage < 100)
            {
                j = 0;
                h = 100;
            }
            else
            {
                //超过100页时，显示当前页前后50页，首页页尾
                j = mycurrentpage - 50;
                h = mycurrentpage + 50;
                Dp_page.Items.Add(new ListItem("1", "0"));
                Dp_page.Items.Add(new ListItem("...", (j - 1).ToString()));
            }
            if (h >= mypagecount)
                h = mypagecount;
            for (i = j; i < h; i++)
                Dp_page.Items.Add(new ListItem((i + 1).ToString(), i.ToString()));
            // For index 5 of 250 pages, h is 100, so a "..." with value 100 and a final "250" with
            // value 249 follow the first 100 pages.
            if (mypagecount > 100 && h < mypagecount - 1)
                Dp_page.Items.Add(new ListItem("...", h.ToString()));
            if (h < mypagecount)
                Dp_page.Items.Add(new ListItem(mypagecount.ToString(), (mypagecount - 1).ToString()));
            // Every item value is a zero-based page index, so the current page is found by its
            // value rather than by its position.
            Dp_page.SelectedIndex = Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(mycurrentpage.ToString()));
            //设置导航按钮
            First.Enabled = true;
            Prev.Enabled = true;
            Next.Enabled = true;
            Last.Enabled = true;
            // With a single page both conditions hold and all four buttons end up disabled.
            if (mycurrentpage >= mypagecount - 1)
            {
                Next.Enabled = false;
                Last.Enabled = false;
            }
            if (mycurrentpage <= 0)
            {
                First.Enabled = false;
                Prev.Enabled = false;
            }
            int mybeginrecord;//起始记录
            mybeginrecord = mycurrentpage * myPageSize;
            DataSet myds = new DataSet();
            OleDbDataAdapter myda = new OleDbDataAdapter(mysql, myconn);
            // The adapter reads the whole ordered result but keeps only myPageSize rows starting
            // at mybeginrecord; e.g. index 2 with size 20 keeps rows 40–59.
            myda.Fill(myds, mybeginrecord, myPageSize, "default");
            P1.DataSource = myds.Tables["default"].DefaultView;
            P1.DataBind();
        }
        #endregion

        /// <summary>
        /// Unknown command names leave the page unchanged. Prev and Next are not bounded here;
        /// BindDataList clamps the index it displays and disables the buttons at either end.
        /// </summary>
        protected void Page_change(object src, CommandEventArgs e)
        {
            //获取当前页，指定的转向页
            int mycurrentpage = (int)ViewState["CurrentPage"];
            int mypagecount = (int)ViewState["PageCount"];
            switch (e.CommandName)
            {
                case "First": mycurrentpage = 0; break;
                case "Prev": mycurrentpage--; break;
                case "Next": mycurrentpage++; break;
                case "Last": mycurrentpage = mypagecount - 1; break;

            }
            //将转向页值赋给ViewState保存
            //设置DataList分页属性，执行数据绑定
            ViewState["CurrentPage"] = mycurrentpage;
            myconn.Open();
            BindDataList();
            myconn.Close();
        }


        /// <summary>
        /// Item values are zero-based page indexes; a "..." item jumps to the page just outside the
        /// listed window.
        /// </summary>
        protected void Page_select(object src, EventArgs e)
        {
            int mycurrentpage;
            mycurrentpage = Int32.Parse(Dp_page.SelectedItem.Value);
            ViewState["CurrentPage"] = mycurrentpage;
            myconn.Open();
            BindDataList();
            myconn.Close();
        }
        #region 数据绑定时
        //读取站点设置文件，获取分页参数
        private void GetSiteInfo()
        {
            XmlDocument mydoc = new XmlDocument();
            // Server.MapPath turns the site-relative path into a file path, and Load throws if the
            // file is absent.
            mydoc.Load(Server.MapPath(SiteJsonUrl));
            XmlNode node;
            XmlElement element;
            node = mydoc.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
            element = (XmlElement)node;
            // The node must exist or the cast result is null and InnerText throws. The key
            // spelling "PageSzie" has to match the reads in GetRecordCount and BindDataList.
            ViewState["PageSzie"] = element.InnerText;
        }
        //组合每条记录的标题、访问路径和表名
        protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items have no data labels, so they are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // Relies on the template labels Lb_DetailId, Lb_Table and Lb_Title; the detail id
                // text must parse as an integer.
                int myId = Int32.Parse(((Label)e.Item.FindControl("Lb_DetailId")).Text);//详细页的ID
                Label myTablename = (Label)e.Item.FindControl("Lb_Table");
                string myTable = myTablename.Text;//表名
                // The table name goes inside [ ] below; a name containing "]" would end that
                // identifier, so such rows keep their bound text unchanged.
                if (myTable.IndexOf(']') >= 0)
                    return;
                Label myTitle = (Label)e.Item.FindControl("Lb_Title");
                string strsql = "select title,thedate,sort_id,site_id,static_dir,lanmu_id,subLanmu_id from [" + myTable + "] where id=" + myId;
                OleDbCommand mycmd = new OleDbCommand(strsql, myconn);
                OleDbDataReader mydr = mycmd.ExecuteReader();
                if (mydr.Read())
                {
                    // Every title gets a "[category]" prefix. When subLanmu_id is "0" the title is
                    // plain text; otherwise it is a link that opens in the window named
                    // "dataview", with the full title in the tooltip.
                    if (mydr["subLanmu_id"].ToString() == "0")
                        myTitle.Text = ReadSortName(mydr["sort_id"].ToString()) + SubStr(mydr["title"].ToString(), 50, true);
                    else
                        myTitle.Text = ReadSortName(mydr["sort_id"].ToString()) + "<a href=\"" + mygetlink_2(mydr["site_id"].ToString(), mydr["lanmu_id"].ToString(), mydr["subLanmu_id"].ToString(), myId.ToString()) + "\" target=\"dataview\" title=\"" + Server.HtmlEncode(mydr["title"].ToString()) + "\">" + SubStr(mydr["title"].ToString(), 50, true) + "</a>";
                }
                mydr.Close();
                // Replaces the table code shown in Lb_Table with its display name from pa_table;
                // if no row matches, the code stays.
                strsql = "select table_name from pa_table where thetable=?";
                mycmd = new OleDbCommand(strsql, myconn);
                mycmd.Parameters.AddWithValue("thetable", myTable);
                mydr = mycmd.ExecuteReader();
                if (mydr.Read())
                {
                    myTablename.Text = mydr["table_name"].ToString();
                }
                mydr.Close();
            }
        }
        #endregion

        #region 连接路径的组合
        //组合连接路径的访问方式
        private string mygetlink_2(string mysiteid, string mylanmuid, string mysublanmu, string myid)
        {
            string myreturn;
            SiteGetPath(Int32.Parse(mysiteid));
            // With no domain and directory "news", site, column 3, sub-column 7 and id 42 give
            // /news/index.aspx?lanmuid=3&sublanmuid=7&id=42.
            myreturn = mylink + "index.aspx?lanmuid=" + mylanmuid + "&sublanmuid=" + mysublanmu + "&id=" + myid;
            return myreturn;
        }
        //根据siteid取得站点设置信息
        private void SiteGetPath(int mysiteid)
        {
            string strSql;
            mylink = "/";
            strSql = "select [directory],[domain] from pa_site where id=" + mysiteid;
            OleDbCommand mycmd = new OleDbCommand(strSql, myconn);
            OleDbDataReader mydr = mycmd.ExecuteReader();
            if (mydr.Read())
            {
                string mydirectory = mydr["directory"].ToString();
                string mydomain = mydr["domain"].ToString();
                if (mydomain != "")
                {
                    if (mydirectory != "")
                        mylink = @"http://" + mydomain.Replace(@"http://", "") + "/" + mydirectory + "/";
                    else
                        mylink = @"http://" + mydomain.Replace(@"http://", "") + "/";
                }
                else
                {
                    if (mydirectory != "")
                        mylink = "/" + mydirectory + "/";
                    else
                        mylink = "/";
                }
            }
            else
            {
                // An unknown site id ends the request: the reader and connection are closed, a
                // script alerts and reloads the page, and Response.End stops any further output.
                mydr.Close();
                myconn.Close();
                Response.Write("<script type='text/javascript'>alert('无效的siteid!');location.href=location.href</script>");
                Response.End();
            }
            mydr.Close();
        }
        #endregion

        #region 得到栏目名称
        //根据栏目id，用某个表名获得栏目名称
        private string ReadSortName(string sortId)
        {
            string re = string.Empty;
            // int.Parse throws on a non-numeric sort id; when no category row exists the prefix is
            // an empty string.
            string selectsql = "select sort_name from pa_sort where id=" + int.Parse(sortId);
            OleDbCommand mycmd = new OleDbCommand(selectsql, myconn);
            OleDbDataReader myDataReader = mycmd.ExecuteReader();
            if (myDataReader.Read())
            {
                re = "[" + myDataReader["sort_name"].ToString() + "]";
            }
            myDataReader.Close();
            return re;
        }
        #endregion

        #region 辅助方法{截取字符串、查询签收结束时间、过滤带参数的url防止sql注入}
        //截取字符串
        protected string SubStr(string Title, int Title_Num, bool HtmlEncode)
        {
            // Counts display width: each character in the 一-龥 range adds 2, any other adds 1, and
            // copying stops before the total passes Title_Num. With Title_Num 50, 30 Chinese
            // characters hit 52 on the 26th, so 25 are kept and "..." is appended.
            StringBuilder TempStr = new StringBuilder();
            if (Title_Num != 0)
            {
                char[] Str = Title.ToCharArray();
                int k = 0;
                int j = 0;
                Regex reg = new Regex("[一-龥]+", RegexOptions.Compiled);
                for (; k < Str.Length; k++)
                {
                    if (reg.IsMatch(Str[k].ToString()))//中文自动两个字节
                        j = j + 2;
                    else
                        j = j + 1;
                    if (j > Title_Num)
                        break;
                    else
                        TempStr.Append(Str[k]);
                }
                // "..." is added only when something was cut; a Title_Num of 0 returns "" at once.
                if (TempStr.ToString() != Title)
                    TempStr.Append("...");
            }
            else
                return "";
            // Encoding happens after truncation, so an HTML entity is never split.
            if (HtmlEncode)
                return Server.HtmlEncode(TempStr.ToString());
            else
                return TempStr.ToString();
        }
        //更改查询语句中带有单引号的字符串，用于数据无法查询
        private string CheckStr(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace("'", "''");
                str = str.Replace("\"", "\"");
                str = str.Replace("_", "[_]");
                str = str.Replace("%", "[%]");
                return str;
            }
            else
                return "";

        }
        //判断是否签收
        protected string GetState(string Enddate)
        {
            string myresult;
            // A sign-off counts as finished once Enddate is at or before now; DateTime.Parse uses
            // the current culture and throws on text it cannot read.
            bool myresult2 = (DateTime.Compare(DateTime.Parse(Enddate), DateTime.Now) <= 0 ? true : false);
            if (myresult2)//签收时间已到
            { myresult = "<span title='结束时间：" + Enddate + "'>签收结束</span>"; }
            else
            { myresult = "签收中"; }
            return myresult;
        }
        //get_url
        protected string Get_Url(string Type)
        {
            // Joins the parts through string.Concat, e.g. site 3 and type "sign" give
            // index.aspx?s=3&type=sign; the overloads below append &tid= and &id= in that order.
            string myresult;
            object[] temp = new object[4];
            temp[0] = "index.aspx?s=";
            temp[1] = GetPageSiteId;
            temp[2] = "&type=";
            temp[3] = Type;
            myresult = string.Concat(temp);
            return myresult;
        }
        protected string Get_Url(string Type, string Tid)
        {
            string myresult;
            object[] temp = new object[6];
            temp[0] = "index.aspx?s=";
            temp[1] = GetPageSiteId;
            temp[2] = "&type=";
            temp[3] = Type;
            temp[4] = "&tid=";
            temp[5] = Tid;
            myresult = string.Concat(temp);
            return myresult;
        }
        protected string Get_Url(string Type, string Tid, string Id)
        {
            string myresult;
            object[] temp = new object[8];
            temp[0] = "index.aspx?s=";
            temp[1] = GetPageSiteId;
            temp[2] = "&type=";
            temp[3] = Type;
            temp[4] = "&tid=";
            temp[5] = Tid;
            temp[6] = "&id=";
            temp[7] = Id;
            myresult = string.Concat(temp);
            return myresult;
        }
        //查询当前用户是否已签收该信息
        protected string GetSignState(string Table, string Id)
        {
            string result = "nosign";
            // OleDb binds "?" placeholders by position, so the parameters must be added in the
            // same order: table first, then user name.
            string mysql = "select id from pa_sign where thetable=? and detail_id=" + int.Parse(Id) + " and username=?";
            OleDbCommand mycmd = new OleDbCommand(mysql, myconn);
            mycmd.Parameters.AddWithValue("thetable", Table ?? "");
            // A null table or user name is sent as "", and int.Parse throws if Id is not numeric.
            mycmd.Parameters.AddWithValue("username", this.UserName ?? "");
            OleDbDataReader myDataReader = mycmd.ExecuteReader();
            // Any matching pa_sign row means this user has signed that item, giving "hassign";
            // otherwise "nosign".
            if (myDataReader.Read())
            {
                result = "hassign";
            }
            myDataReader.Close();
            return result;
        }
        #endregion
    }
}
