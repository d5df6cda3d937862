/*
 * A user control that lists the articles of one third-level column. Page_Load picks the language,
 * opens one shared connection and runs Get_Lanmu3Id, GetTags and Get_Lanmu in that order, closing
 * the connection in finally. Get_Lanmu reads the column's lanmu3 row for paging, order, style,
 * image, date and target settings. It then calls Tongji to count visible records and fill the page
 * list, and Data_Bind to load one page into one of three list controls. The other public methods
 * are helpers used by the markup during binding, and Get_PageUrl builds pager links by the
 * UrlRewrite setting.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ValsaLia
{
    /// <summary>
    /// 内容页
    /// </summary>
    public class article : System.Web.UI.UserControl
    {
        public Repeater DL_Information;
        public DataList DL_Pic_1;
        public DataList DL_Pic_2;
        /// <summary>
        /// Hidden by Tongji when there is at most one page.
        /// </summary>
        public PlaceHolder Page_panel;
        public DropDownList Dp_page;
        public HyperLink First, Prev, Next, Last;

        public string Lanmu_site; //当前位置:网站首页-二级栏目-三级栏目
        public string Lanmu_3;    //三级栏目位置
        public string Lanmu_Header; //三级栏目导读内容
        public string ImageStyle;  //图片大小
        public string Target;      //打开方式
        public string Date_Show;   //是否显示日期
        public string Site_Tag;    //当前位置
        public string FileSize_Tag;//文件大小
        public string FileDownLoad_Tag;//文件下载
        public string Page_Tag1;//共
        public string Page_Tag2;//记录
        public string Page_Tag3;//当前页次：
        public string Page_Tag4;//转到：
        public string Page_Tag5;//页

        /// <summary>
        /// Read from article_show_num; a value of 0 makes the modulo in Tongji throw.
        /// </summary>
        public int PageSize;   //每页显示个数
        public int RecordCount;//记录总数
        public int PageCount;  //总页数
        public int CurrentPage;//当前显示页

        private string P_Language;
        OleDbConnection conn;

        /// <summary>
        /// The lanmuid query value when it is all digits, otherwise 0.
        /// </summary>
        private int _Id;
        public void Page_Load(Object sender, EventArgs e)
        {
            // A language query value overrides the configured one; GetUrl escapes it, but
            // Get_PageUrl puts it into URLs as given.
            if (Request.QueryString["language"] == null)
            {
                P_Language = ConfigurationManager.AppSettings["Language"].ToString();
            }
            else
            {
                P_Language = Request.QueryString["language"];
            }
            Conn myconn = new Conn();
            string constr = myconn.Constr();
            conn = new OleDbConnection(constr);
            try
            {
                // The order matters: Get_Lanmu needs _Id from Get_Lanmu3Id, and all three share
                // the connection opened here, which finally closes even when a parse throws.
                conn.Open();
                Get_Lanmu3Id();
                GetTags();
                Get_Lanmu();
            }
            finally
            {
                conn.Close();
            }
        }

        public void Get_Lanmu()
        {
            int id = _Id;
            // When no lanmu3 row has this id (for example _Id 0), nothing is bound and the public
            // strings stay null.
            string sql = "select * from lanmu3 where id=" + id;
            OleDbCommand com = new OleDbCommand(sql, conn);
            OleDbDataReader dr = com.ExecuteReader();
            if (dr.Read())
            {
                // When both levels share a name, only one is shown; otherwise the path reads
                // lanmu2 &gt lanmu3.
                if (dr["lanmu3"].ToString() == dr["lanmu2"].ToString())
                {
                    Lanmu_site = dr["lanmu3"].ToString();
                }
                else
                {
                    Lanmu_site = dr["lanmu2"].ToString() + " &gt " + dr["lanmu3"].ToString();
                }
                Lanmu_3 = dr["lanmu3"].ToString();
                // A missing wzname session value makes ToString throw here.
                Session["title"] = Lanmu_3 + Session["wzname"].ToString();

                int infor1_id = int.Parse(dr["infor1id"].ToString());
                int infor2_id;
                // An all-digit categoryid in the query overrides the column's own infor2id.
                if (IsNum(Request.QueryString["categoryid"]))
                {
                    infor2_id = int.Parse(Request.QueryString["categoryid"]);
                }
                else
                {
                    infor2_id = int.Parse(dr["infor2id"].ToString());
                }

                PageSize = int.Parse(dr["article_show_num"].ToString());
                ViewState["Title_Num"] = dr["article_title_num"].ToString();
                string Show_Style = dr["article_show_style"].ToString();
                string List_Order;
                // list_order "0" lists newest first with ties by id descending; any other value
                // lists oldest first.
                if (dr["list_order"].ToString() == "0")
                {
                    List_Order = " order by thedate desc,id desc";
                }
                else
                {
                    List_Order = " order by thedate,id";
                }
                int Pic_Columns = int.Parse(dr["article_columns"].ToString());
                Lanmu_Header = dr["content"].ToString();
                // Width 120 and height 80 give "width:120px;height:80px", and width 120 with
                // height 0 gives "width:120px". Width 0 gives a height-only style, so both zero
                // gives "height:0px".
                if (dr["width"].ToString() != "0" && dr["height"].ToString() != "0")
                {
                    ImageStyle = "width:" + dr["width"].ToString() + "px;height:" + dr["height"].ToString() + "px";
                }
                else
                {
                    if (dr["width"].ToString() == "0")
                    {
                        ImageStyle = "height:" + dr["height"].ToString() + "px";
                    }
                    else
                    {
                        ImageStyle = "width:" + dr["width"].ToString() + "px";
                    }
                }
                // Date_Show becomes a CSS display value and Target a link target for the markup.
                if (dr["article_date_show"].ToString() == "0")
                {
                    Date_Show = "none";
                }
                else
                {
                    Date_Show = "inline";
                }
                if (dr["target"].ToString() == "0")
                {
                    Target = "_self";
                }
                else
                {
                    Target = "_blank";
                }
                // Tongji must run first because Data_Bind uses PageCount for the Last link and for
                // disabling links.
                Tongji(infor1_id, infor2_id);
                Data_Bind(infor1_id, infor2_id, List_Order, Pic_Columns, Show_Style);
            }
        }

        public void Tongji(int Infor1Id, int Infor2Id)
        {
            string sql;
            // An Infor2Id of 0 counts by the first-level id; otherwise it counts by the
            // second-level id. Only rows with show=1 are counted, matching the rows Data_Bind
            // lists.
            if (Infor2Id == 0)
            {
                sql = "select count(*) as co from information where show=1 and infor1id=" + Infor1Id;
            }
            else
            {
                sql = "select count(*) as co from information where show=1 and infor2id=" + Infor2Id;
            }
            OleDbCommand com = new OleDbCommand(sql, conn);
            OleDbDataReader dr = com.ExecuteReader();
            if (dr.Read())
            {
                RecordCount = int.Parse(dr["co"].ToString());
            }
            else
            {
                RecordCount = 0;
            }
            // Ceiling division: 23 records at PageSize 10 gives 2 plus one for the remainder, so 3
            // pages, and 20 records gives exactly 2. Zero records gives 0 pages, an empty list and
            // a hidden panel.
            if (RecordCount % PageSize == 0)
            {
                PageCount = RecordCount / PageSize;
            }
            else
            {
                PageCount = RecordCount / PageSize + 1;
            }
            // Each item's text and value are the page number, which Page_select and FindByValue
            // rely on.
            Dp_page.Items.Clear();
            for (int i = 1; i <= PageCount; i++)
            {
                Dp_page.Items.Add(i.ToString());
            }
            if (PageCount <= 1)
            {
                Page_panel.Visible = false;
            }
        }

        public void Data_Bind(int Infor1Id, int Infor2Id, string List_Order, int Pic_Columns, string Show_Style)
        {
            if (Request.QueryString["page"] == null)
            {
                CurrentPage = 1;
            }
            else
            {
                // A non-numeric page value falls back to 1; a numeric value is not capped at
                // PageCount.
                if (IsNum(Request.QueryString["page"]))
                {
                    CurrentPage = int.Parse(Request.QueryString["page"]);
                }
                else
                {
                    CurrentPage = 1;
                }
            }
            string sql;
            if (Infor2Id == 0)
            {
                sql = "select * from information where infor1id=" + Infor1Id + " and  show=1 " + List_Order;
            }
            else
            {
                sql = "select * from information where infor2id=" + Infor2Id + " and  show=1 " + List_Order;
            }
            // The offset skips earlier pages: page 3 at PageSize 10 gives st 20, and Fill then
            // keeps records 21 to 30 of the ordered result.
            int st = (CurrentPage - 1) * PageSize;
            DataSet myds = new DataSet();
            OleDbDataAdapter myda = new OleDbDataAdapter(sql, conn);
            myda.Fill(myds, st, PageSize, "information");

            // Show_Style "2" uses DL_Pic_2 and "1" uses DL_Pic_1 with Pic_Columns columns; any
            // other value uses the DL_Information repeater. The other two controls are hidden.
            switch (Show_Style)
            {
                case "2":
                    DL_Information.Visible = false;
                    DL_Pic_1.Visible = false;
                    DL_Pic_2.DataSource = myds.Tables["information"].DefaultView;
                    DL_Pic_2.DataBind();
                    break;
                case "1":
                    DL_Information.Visible = false;
                    DL_Pic_2.Visible = false;
                    DL_Pic_1.RepeatColumns = Pic_Columns;
                    DL_Pic_1.DataSource = myds.Tables["information"].DefaultView;
                    DL_Pic_1.DataBind();
                    break;
                default:
                    DL_Pic_1.Visible = false;
                    DL_Pic_2.Visible = false;
                    DL_Information.DataSource = myds.Tables["information"].DefaultView;
                    DL_Information.DataBind();
                    break;
            }
            // With a categoryid, the heading becomes the infor2 name of the first listed row; an
            // empty page keeps the column name.
            if (Request.QueryString["categoryid"] != null && myds.Tables["information"].Rows.Count > 0)
            {
                Lanmu_3 = myds.Tables["information"].Rows[0]["infor2"].ToString();
            }
            // Prev and Next can point to page 0 or past the last page; at the edges those links
            // are disabled below. On page 1 of 3, First and Prev are disabled, while Next and Last
            // stay enabled.
            First.NavigateUrl = Get_PageUrl(1);
            Prev.NavigateUrl = Get_PageUrl(CurrentPage - 1);
            Next.NavigateUrl = Get_PageUrl(CurrentPage + 1);
            Last.NavigateUrl = Get_PageUrl(PageCount);
            // FindByValue returns null for a page not in the list, and IndexOf(null) gives -1,
            // which clears the selection.
            Dp_page.SelectedIndex = Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(CurrentPage.ToString()));

            if (CurrentPage >= PageCount)
            {
                Next.Enabled = false;
                Last.Enabled = false;
            }
            if (CurrentPage <= 1)
            {
                First.Enabled = false;
                Prev.Enabled = false;
            }
        }

        public void Page_select(object src, EventArgs e)
        {
            // The dropdown value is the page number; Response.Redirect with one argument already
            // ends the response.
            int selectpage = int.Parse(Dp_page.SelectedItem.Value);
            Response.Redirect(Get_PageUrl(selectpage));
            Response.End();
        }

        //显示图片
        public string Get_Upload(string Upload)
        {
            // An empty upload path falls back to /images/noimage.gif.
            if (Upload == "")
            {
                return "/images/noimage.gif";
            }
            else
            {
                return Upload;
            }
        }

        public string Images_Exists(string Upload)
        {
            // Returns "none" for an empty path and an empty string otherwise, a pair the markup
            // can use as a display value.
            if (Upload == "")
            {
                return "none";
            }
            else
            {
                return "";
            }
        }

        //标题限长

        public string Get_title_num(string Title)
        {
            // Title_Num was stored by Get_Lanmu earlier in the same request, before any list
            // binds. The limit is counted in GB2312 bytes, where a Chinese character takes two
            // bytes and ASCII takes one.
            int n = int.Parse(ViewState["Title_Num"].ToString());
            System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("GB2312");
            byte[] hbyte = gb2312.GetBytes(Title); //将标题转换为字节数组                  
            byte[] mybyte = new byte[n];    //初始化字节数组，从上面起点取N个            
            int m = hbyte.Length;
            // For example, n=10 and a title of 8 Chinese characters gives 16 bytes, so the first
            // 10 bytes (5 characters) are kept and "..." is added. A character cut in half decodes
            // to '?', which becomes '.', and so does any real '?' in the kept text.
            if (m > n)  //内容长度大于N才进行计算
            {
                for (int i = 0; i < n; i++)
                {
                    mybyte[i] = hbyte[i];
                }
                return gb2312.GetString(mybyte).Replace("?", ".") + "...";
            }
            else
            {
                return Title;
            }
        }

        public string GetUrl(string MenuId, string Lanmu3Id, string Id)
        {
            // UrlRewrite "1" gives a path form: menu 2, column 5, id 9 and language en give
            // /en/articleinfo/detail_2_5_9.html. Any other value gives the index.aspx query form.
            // A null language becomes an empty segment.
            string s = ConfigurationManager.AppSettings["UrlRewrite"].ToString();
            switch (s)
            {
                case "1":
                    return "/" + Uri.EscapeDataString(P_Language ?? "") + "/articleinfo/detail_" + MenuId + "_" + Lanmu3Id + "_" + Id + ".html";
                default:
                    return "/index.aspx?menuid=" + MenuId + "&type=articleinfo&lanmuid=" + Lanmu3Id + "&infoid=" + Id + "&language=" + Uri.EscapeDataString(P_Language ?? "");
            }
        }

        public string Get_PageUrl(int IPage)
        {
            // menuid, lanmuid and categoryid are copied from the current query, and categoryid is
            // kept only when it is all digits. With rewriting on, menuid 3, lanmuid 7, page 2 and
            // language cn give /cn/article/lanmu_3_7_2.html.
            string s = ConfigurationManager.AppSettings["UrlRewrite"].ToString();
            string Page = IPage.ToString();
            string MenuId = Request.QueryString["menuid"];
            string LanmuId = Request.QueryString["lanmuid"];
            string CategoryId = Request.QueryString["categoryid"];
            switch (s)
            {
                case "1":
                    if (IsNum(Request.QueryString["categoryid"]))
                    {
                        return "/" + P_Language + "/article/lanmu_" + MenuId + "_" + LanmuId + "/category_" + CategoryId + "_" + Page + ".html";
                    }
                    else
                    {
                        return "/" + P_Language + "/article/lanmu_" + MenuId + "_" + LanmuId + "_" + Page + ".html";
                    }
                default:
                    if (IsNum(Request.QueryString["categoryid"]))
                    {
                        return "/index.aspx?menuid=" + MenuId + "&type=article&lanmuid=" + LanmuId + "&categoryid=" + CategoryId + "&page=" + Page + "&language=" + P_Language;
                    }
                    else
                    {
                        return "/index.aspx?menuid=" + MenuId + "&type=article&lanmuid=" + LanmuId + "&page=" + Page + "&language=" + P_Language;
                    }
            }
        }

        public bool GetBool(String Str)
        {
            // Only the exact string "1" is true.
            if (Str == "1")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public string Get_Icon(string DownLoad)
        {
            // The icon comes from the text after the first dot: "report.pdf" gives pdf, but
            // "a.b.zip" gives b and falls to save. The match is case-sensitive, so "X.PDF" also
            // gives save, and a name without a dot gives save.
            string[] myarr = DownLoad.Split('.');
            if (myarr.Length < 2)
            {
                return "save";
            }
            else
            {
                switch (myarr[1])
                {
                    case "rar":
                        return "rar";
                    case "zip":
                        return "zip";
                    case "exe":
                        return "exe";
                    case "doc":
                        return "doc";
                    case "xls":
                        return "xls";
                    case "pdf":
                        return "pdf";
                    default:
                        return "save";
                }
            }
        }

        public bool Show_DownLoad(string DownLoad)
        {
            // True when the path has at least one dot; an empty string splits into one element and
            // gives false.
            string[] myarr = DownLoad.Split('.');
            if (myarr.Length >= 2)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void GetTags()
        {
            // Only exactly "en" gets English; any other value, including null or "EN", gets the
            // Chinese texts.
            switch (P_Language)
            {
                case "en":
                    Site_Tag = "Home";
                    FileSize_Tag = "File Size";
                    FileDownLoad_Tag = "Download";
                    Page_Tag1 = "Total ";
                    Page_Tag2 = " Records";
                    Page_Tag3 = "Current Page:";
                    First.Text = "First";
                    Prev.Text = "Previous";
                    Next.Text = "Next";
                    Last.Text = "Last";
                    Page_Tag4 = "Go TO Page ";
                    Page_Tag5 = "";
                    break;
                default:
                    Site_Tag = "当前位置：首页";
                    FileSize_Tag = "文件大小";
                    FileDownLoad_Tag = "文件下载";
                    Page_Tag1 = "共";
                    Page_Tag2 = "条记录";
                    Page_Tag3 = "当前页次：";
                    First.Text = "首页";
                    Prev.Text = "上一页";
                    Next.Text = "下一页";
                    Last.Text = "尾页";
                    Page_Tag4 = "转到：";
                    Page_Tag5 = "页";
                    break;
            }
        }

        private void Get_Lanmu3Id()
        {
            // A value that is not all digits, or is missing, leaves _Id at 0, which matches no
            // column in Get_Lanmu.
            if (IsNum(Request.QueryString["lanmuid"]))
            {
                _Id = int.Parse(Request.QueryString["lanmuid"]);
            }
            else
            {
                _Id = 0;
            }
        }

        public bool IsNum(string str)
        {
            // Null and empty give false; only ASCII digits pass, so "-1" and "1.5" are rejected
            // and "007" is accepted.
            string mystr = "0123456789";
            if ((str != "") && (str != null))
            {
                for (int i = 0; i < str.Length; i++)
                {
                    if (mystr.IndexOf(str[i]) == -1)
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
