/*
 * Renders one sub-column list page from the pa_sublanmu row chosen by SublanmuId. Page_Load opens
 * the shared OleDbConnection. Page_Initialize reads the column settings and checks member
 * permissions, then either hosts the search control (when modelid is numeric) or prepares the
 * paging state and SQL templates; it ends by building the breadcrumb from pa_webset and the parent
 * chain. Get_Data fills the templates and returns one page of full rows, while GoPage, Detail_Url,
 * SubStr, Ubb and Add_KeyLink format links and text. Most helpers query conn and overwrite shared
 * scratch fields (Sql_Str, PathPrefix, Path_IsStatic), so they need the connection open and must
 * run one at a time.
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
    /// <summary>
    /// User control whose host sets SiteId, SublanmuId, UrlPrefix, IsStatic and Language before
    /// Page_Load, because Page_Initialize reads them straight away.
    /// </summary>
    public class sublanmu_zdymodel:System. Web.UI.UserControl
    {
        /// <summary>
        /// Receives the search user control only when the query string carries a numeric modelid;
        /// in the list case it stays empty.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder P_Search;
        /// <summary>
        /// GoPage reads this only when _IsStatic is 1: mode 1 links to list_N.html, mode 2 to
        /// N.html up to Build_ListPage, and any other value falls back to the dynamic URL with
        /// /index.aspx shortened.
        /// </summary>
        private int Build_Id;                                    //列表页生成方式
        /// <summary>
        /// In mode 2, pages above this number link to index.aspx?page=N instead of a static file;
        /// for example, with 5 here, page 7 goes to the dynamic page.
        /// </summary>
        private int Build_ListPage;                              //生成静态的列表页数
        
        #region 变量和属性
        protected OleDbConnection conn;                   //数据库连接
        /// <summary>
        /// Always holds four slots after Page_Initialize; slots with no configured text hold "".
        /// </summary>
        protected string[] APage_LinkText;                   //栏目位置链接显示文字
        protected string Current_Location;                //当前位置
        protected string Current_Name;                           //当前位置晚栏目名称

        private String _UrlPrefix;                               //通用路径前缀
        /// <summary>
        /// Prefix for links to this site; the URL builders copy it into PathPrefix whenever the
        /// target site is Site_Id.
        /// </summary>
        public string UrlPrefix
        {
            get { return _UrlPrefix; }
            set { _UrlPrefix = value; }
        }
        protected int Site_Id;                                   //站点ID
        public int SiteId { set { Site_Id = value; } }
        protected int Sublanmu_Id;                               //子栏目ID
        public int SublanmuId { set { Sublanmu_Id = value; } }
        private int _IsStatic;
        /// <summary>
        /// A value of 1 makes GoPage and the URL builders produce static paths; any other value
        /// produces index.aspx query links.
        /// </summary>
        public int IsStatic { set { _IsStatic = value; } }
        protected string Page_LinkInfo;                          //页面链接信息
        protected int PageSize;                                  //分页大小
        protected int RecordCount;                               //记录总数
        /// <summary>
        /// Inline CSS fragment built from the configured picture width and height, empty when both
        /// are "0".
        /// </summary>
        protected string TitlePic_Size;
        protected int PageCount;                                 //总页数
        protected int CurrentPage;                               //当前页
        protected string Target;                                 //链接打开方式
        protected string TheContent;                             //栏目介绍
      
        protected int Sort_Id;
        protected string Sort_Ids;
        protected int Zt_Id;
        protected int Title_Num;
        protected int IsSearch;
        protected string Query_Table;
        /// <summary>
        /// Query_Sql and Count_Sql hold {pa:...} placeholders that Get_Data replaces; once filled,
        /// a second Get_Data call finds no placeholders and reuses the filled text.
        /// </summary>
        protected string Query_Sql;
        protected string Count_Sql;
        /// <summary>
        /// May be set before Get_Data runs; Get_Data then only makes sure it starts with "and",
        /// otherwise it builds the sort filter itself.
        /// </summary>
        protected string Sql_Sort;
        protected string Sql_Condition;
        protected string Sql_Order;

        /// <summary>
        /// PathPrefix and Path_IsStatic are scratch values that Get_SitePath or the own-site branch
        /// of each URL builder sets just before the builder reads them.
        /// </summary>
        private string PathPrefix;                               //站点路径前缀
        private int Path_IsStatic;                               //站点是否生成静态
        private string Parent_Ids;
        private string TitlePic_Width;
        private string TitlePic_Height;
        /// <summary>
        /// Reused by many methods for their query text, so its value only holds until the next
        /// query is built.
        /// </summary>
        private string Sql_Str;
        private string LanmuId;
        private string Lanmu_Dir;
        private string Parent_Dir;
        private string Sublanmu_Dir;
        private string _Language;
        private string Permissions;
        private string Sql_Site;
        private string Sql_Zt;
        /// <summary>
        /// A value of 0 from the column row means the current site; Get_Data swaps in Site_Id in
        /// that case.
        /// </summary>
        private int Data_SiteId;

        public string Language
        {
            get { return _Language; }
            set { _Language = value; }
        }
        #endregion

        #region 页面初始化

        /// <summary>
        /// Page_Initialize and its helpers all run on this one connection; the paths in
        /// Check_Permissions that end the response close it themselves, because the Close after the
        /// call is never reached.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Conn c = new Conn();
            conn = c.OleDbConn();
            conn.Open();
            Page_Initialize();
            conn.Close();
        }


        /// <summary>
        /// Loads the column settings and chooses search or list mode, then builds Current_Location
        /// and the page-link texts. It expects a pa_sublanmu row for Sublanmu_Id; without one
        /// LanmuId stays null and the int.Parse before Build_Location throws.
        /// </summary>
        private void Page_Initialize()
        {
            //获取栏目基本信息
            OleDbCommand SQLcom;
            OleDbDataReader DR;

            Sql_Str = "select data_siteid,zt_id,lanmu_id,lanmu_dir,parent_dir,sublanmu_dir,sort_id,name,content,thetable,zdy_condition,zdy_sort,target,show_num,title_num,titlepic_width,titlepic_height,parent_ids,permissions,list_html,list_html_page from pa_sublanmu where id=" + Sublanmu_Id + "";
            SQLcom = new OleDbCommand(Sql_Str, conn);
            DR = SQLcom.ExecuteReader();
            if (DR.Read())
            {
                #region 栏目基本信息
                Data_SiteId = int.Parse(DR["data_siteid"].ToString());
                Zt_Id = int.Parse(DR["zt_id"].ToString());
                LanmuId = DR["lanmu_id"].ToString();
                Permissions = DR["permissions"].ToString();
                // Runs while DR is still open on the connection; if access is denied it closes
                // conn and ends the response, so nothing below executes.
                Check_Permissions(Permissions);
                // The current id is appended so the breadcrumb ends at this column; for example
                // parent_ids "0,4" with SublanmuId 12 gives "0,4,12".
                Parent_Ids = DR["parent_ids"].ToString() + "," + Sublanmu_Id;
                Current_Name = DR["name"].ToString();
                TheContent = DR["content"].ToString();
                Sort_Id = int.Parse(DR["sort_id"].ToString());
                // PageSize comes from show_num and becomes the divisor in Get_PageCount and the
                // window size in Get_Data, so a value of 0 makes Get_PageCount throw
                // DivideByZeroException.
                PageSize = int.Parse(DR["show_num"].ToString());
                Build_Id = int.Parse(DR["list_html"].ToString());
                Build_ListPage = int.Parse(DR["list_html_page"].ToString());
                Query_Table = DR["thetable"].ToString();
                Sql_Order = DR["zdy_sort"].ToString();
                // An empty custom sort falls back to pa_table's default_sort, and then to "id
                // desc", always stored with the "order by " prefix that Get_Data strips again when
                // it re-sorts.
                if (Sql_Order == "")
                {
                    Sql_Order = "order by " + Get_DefaultSort(Query_Table);
                }
                #endregion

                // Search mode: the settings are handed to the search control, and the list-only
                // fields below (directories, condition, templates, CurrentPage) are left unset.
                if (IsNum(Request.QueryString["modelid"]))
                {
                    IsSearch = 1;
                    UserControl Search_Control = (UserControl)this.Page.LoadControl("~/e/search/uc_search.ascx");
                    ((uc_search)Search_Control).SiteId = Site_Id;
                    ((uc_search)Search_Control).UrlPrefix = _UrlPrefix;
                    ((uc_search)Search_Control).IsStatic = _IsStatic;
                    ((uc_search)Search_Control).SortId = Sort_Id;
                    ((uc_search)Search_Control).OrderStr = Sql_Order.Replace("order by ", "");
                    ((uc_search)Search_Control).PageSize = PageSize;
                    ((uc_search)Search_Control).SublanmuName = Current_Name;
                    P_Search.Controls.Add(Search_Control);

                }
                else
                {
                    IsSearch = 0;
                    Lanmu_Dir = DR["lanmu_dir"].ToString();
                    Parent_Dir = DR["parent_dir"].ToString();
                    Sublanmu_Dir = DR["sublanmu_dir"].ToString();
                    Sql_Condition = DR["zdy_condition"].ToString();
                    TitlePic_Width = DR["titlepic_width"].ToString();
                    TitlePic_Height = DR["titlepic_height"].ToString();
                    // A value of "0" drops that dimension; for example width 120 and height 0 give
                    // "width:120px;".
                    TitlePic_Size = (TitlePic_Width == "0" ? "" : "width:" + TitlePic_Width + "px;") + (TitlePic_Height == "0" ? "" : "height:" + TitlePic_Height + "px;");
                    Title_Num = int.Parse(DR["title_num"].ToString());
                    Target = DR["target"].ToString();
                    // A non-numeric or missing page falls back to 1; out-of-range numbers such as
                    // 0 or 999 are clamped later in Get_Data once PageCount is known.
                    if (IsNum(Request.QueryString["page"]))
                    {
                        CurrentPage = int.Parse(Request.QueryString["page"]);
                    }
                    else
                    {
                        CurrentPage = 1;
                    }
                    // The count template has no order placeholder, because ordering has no effect
                    // on count(id).
                    Query_Sql = "select id from {pa:Sql_Table} where checked=1 {pa:Sql_Site} {pa:Sql_Sort} {pa:Sql_Condition} {pa:Sql_Zt} {pa:Sql_Order}";
                    Count_Sql = "select count(id) as co from {pa:Sql_Table} where checked=1 {pa:Sql_Site} {pa:Sql_Sort} {pa:Sql_Condition} {pa:Sql_Zt}";
                }
            }
            DR.Close();

            Current_Location = "";
            // Defaults used when pa_webset has no row for Site_Id: an empty location prefix, four
            // empty link texts and no link info.
            APage_LinkText = new string[] { "", "", "", "" };
            string[] page_LinkText = APage_LinkText;
            Page_LinkInfo = "";
            Sql_Str = "select location_prefix,page_linktext,page_linkinfo from pa_webset where site_id=" + Site_Id + "";
            SQLcom = new OleDbCommand(Sql_Str, conn);
            DR = SQLcom.ExecuteReader();
            if (DR.Read())
            {

                Current_Location = DR["location_prefix"].ToString();
                page_LinkText = DR["page_linktext"].ToString().Split(',');
                Page_LinkInfo = DR["page_linkinfo"].ToString();
            }

            DR.Close();
            // Copies by the length of the split result, so fewer than four parts leave the
            // remaining slots empty, and more than four parts throw IndexOutOfRangeException.
            for (int i = 0; i < page_LinkText.Length; i++)
            {
                APage_LinkText[i] = page_LinkText[i];
            }
            Build_Location(int.Parse(LanmuId), Parent_Ids);
        }
        #endregion


        
        #region 栏目代码生成


        #region 获取栏目ID列表，用于排序条件中
        /// <summary>
        /// Returns SortId followed by the ids of every final (leaf) sort in Query_Table whose
        /// parent_ids contains ",SortId,"; for example sort 3 with leaves 8 and 9 gives "3,8,9",
        /// and a sort with no leaves gives just "3".
        /// </summary>
        protected string SortIds(int SortId)
        {
            OleDbDataReader DR;
            OleDbCommand Com;
            string SortIds;

            SortIds = SortId.ToString();
            // Sql_Site is read here, so Get_Data must set it before calling this method; the table
            // name goes in as the single positional parameter.
            Sql_Str = "select id from pa_sort where thetable=? " + Sql_Site + " and final_sort=1 and parent_ids like '%," + SortId + ",%'";
            Com = new OleDbCommand(Sql_Str, conn);
            Com.Parameters.AddWithValue("@thetable", Query_Table ?? "");
            DR = Com.ExecuteReader();
            while (DR.Read())
            {
                SortIds = SortIds + "," + DR["id"].ToString();
            }
            DR.Close();
            return SortIds;

        }
        #endregion

        #region 栏目位置
        /// <summary>
        /// Appends " &amp;gt; &lt;a&gt;" links to Current_Location: first the main column, then
        /// each numeric id in Parent_Dirs in order, each looked up in pa_sublanmu.
        /// </summary>
        private void Build_Location(int Lanmu_Id, string Parent_Dirs)       //栏目位置生成
        {

            OleDbCommand Sql_Com2;
            OleDbDataReader DR;
            string Sql;


            Sql = "select name,lanmu_dir,lanmu_file,zdy_url,thetype,location_style from pa_lanmu where id=" + Lanmu_Id + "";

            //获取主栏目的名称和URL路径
            Sql_Com2 = new OleDbCommand(Sql, conn);
            DR = Sql_Com2.ExecuteReader();
            if (DR.Read())
            {
                // The main column is shown only when it is of type "normal" and its location_style
                // is "0"; otherwise the trail starts with the sub-columns.
                if (DR["thetype"].ToString() == "normal" && DR["location_style"].ToString() == "0")
                {
                    Current_Location = Current_Location + " &gt; <a href=\"" + Lanmu_Url(Site_Id, Lanmu_Id, DR["lanmu_dir"].ToString(), DR["lanmu_file"].ToString(), DR["zdy_url"].ToString()) + "\" class=\"cl_1\">" + DR["name"].ToString() + "</a>";
                }
            }

            DR.Close();



            // A value of "0" means no parent chain; non-numeric parts, such as an empty part from
            // a leading comma, are skipped by IsNum.
            if (Parent_Dirs != "0")
            {
                string[] Parent_Dir = Parent_Dirs.Split(',');
                for (int i = 0; i < Parent_Dir.Length; i++)
                {
                    if (IsNum(Parent_Dir[i]))
                    {
                        //用循环获取栏目名称和栏目URL路径地址，并输入到站点导航目录结构上
                        Sql = "select name,lanmu_id,lanmu_dir,zdy_url,parent_dir,sublanmu_dir,permissions from pa_sublanmu where id=" + int.Parse(Parent_Dir[i]) + "";
                        Sql_Com2 = new OleDbCommand(Sql, conn);
                        DR = Sql_Com2.ExecuteReader();
                        if (DR.Read())
                        {

                            // Every entry uses the current main-column id and site, with each
                            // sub-column's own directories and custom URL.
                            Current_Location = Current_Location + " &gt; <a href=\"" + Sublanmu_Url(Site_Id, Lanmu_Id, int.Parse(Parent_Dir[i]), DR["parent_dir"].ToString(), DR["lanmu_dir"].ToString(), DR["sublanmu_dir"].ToString(), DR["zdy_url"].ToString()) + "\">" + DR["name"].ToString() + "</a>";

                        }
                        DR.Close();
                    }
                }
            }
            // Adjacent separators are collapsed, for example when the location prefix already ends
            // with "&gt;".
            Current_Location = Current_Location.Replace("&gt; &gt;", "&gt;");
        }
        #endregion

        #region 判断主表的排序

        /// <summary>
        /// Looks up the default sort expression for the table in pa_table; a missing row or empty
        /// value gives "id desc", so the result is never empty.
        /// </summary>
        private string Get_DefaultSort(string Table)
        {
         
            string Field;
            OleDbCommand SortCom;
            OleDbDataReader DR;
            Field = "";
            Sql_Str = "select default_sort from pa_table where thetable=?";
            SortCom = new OleDbCommand(Sql_Str, conn);
            SortCom.Parameters.AddWithValue("@thetable", Table ?? "");


            DR = SortCom.ExecuteReader();
            if (DR.Read())
            {
                Field = DR["default_sort"].ToString();
            }
            DR.Close();
            if (Field == "")
            {
                Field = "id desc";
            }
            return Field;

        }

        #endregion

        #region 获取各类URL地址

        /// <summary>
        /// Builds the link for page number Page. For example, with UrlPrefix "/", Lanmu_Dir "news",
        /// Parent_Dir "", Sublanmu_Dir "local" and mode 1, page 3 gives "/news/local/list_3.html".
        /// In dynamic mode the current request URL is reused with its page value changed.
        /// </summary>
        protected string GoPage(int Page)				 //页转到地址
        {
            string Go_Page;

            if (_IsStatic != 1)
            {
                Go_Page = Dynamic_PageUrl(Page, 0);
            }
            else
            {
                switch (Build_Id)
                {
                    case 1:
                        Go_Page = _UrlPrefix + (Lanmu_Dir == "" ? "" : Lanmu_Dir + "/") + (Parent_Dir == "" ? "" : "/" + Parent_Dir) + Sublanmu_Dir + "/list_" + Page + ".html";
                        break;
                    case 2:
                        // For example, with Build_ListPage 5, page 4 gives ".../local/4.html" and
                        // page 7 gives ".../local/index.aspx?page=7".
                        if (Page <= Build_ListPage)
                        {
                            Go_Page = _UrlPrefix + (Lanmu_Dir == "" ? "" : Lanmu_Dir + "/") + (Parent_Dir == "" ? "" : "/" + Parent_Dir) + Sublanmu_Dir + "/" + Page + ".html";
                        }
                        else
                        {
                            Go_Page = _UrlPrefix + (Lanmu_Dir == "" ? "" : Lanmu_Dir + "/") + (Parent_Dir == "" ? "" : "/" + Parent_Dir) + Sublanmu_Dir + "/index.aspx?page=" + Page;
                        }
                        break;
                    default:
                        Go_Page = Dynamic_PageUrl(Page, 1);
                        break;
                }
            }
            return Go_Page;

        }

        /// <summary>
        /// Rewrites the current raw URL to point at Page. For example, "/x/index.aspx?lanmuid=3"
        /// gains "&amp;page=1", and then the regex sets it to page=4; with IsStaticDir 1 it becomes
        /// "/x/?lanmuid=3&amp;page=4".
        /// </summary>
        private string Dynamic_PageUrl(int Page, int IsStaticDir)
        {
            string URL;

            URL = Request.RawUrl;
            // A page parameter is added first so that the regex below always has a "page=digits"
            // to replace.
            if (URL.IndexOf("page=") < 0)
            {
                if (URL.IndexOf("?") >= 0)
                {
                    URL = URL + "&page=1";
                }
                else
                {
                    URL = URL + "?page=1";
                }
            }
            URL = System.Text.RegularExpressions.Regex.Replace(URL, "page=\\d+", "page=" + Page, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (IsStaticDir == 1)
                URL = System.Text.RegularExpressions.Regex.Replace(URL, "/index.aspx", "/", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return URL;
        }

        /// <summary>
        /// A non-empty custom URL wins as is. Otherwise the site's prefix and static flag decide
        /// between "prefix + dir/ + file" and "prefix + index.aspx?lanmuid=id".
        /// </summary>
        protected string Lanmu_Url(int SiteId, int Lanmu_Id, string Lanmu_dir, string Lanmu_File, string zdyurl)		//栏目URL生成
        {
            string Url;
            Url = "";
            if (zdyurl != "")

            {
                Url = zdyurl;

            }

            else
            {
                // For another site, Get_SitePath loads that site's prefix and static flag into the
                // shared scratch fields read just below.
                if (SiteId != Site_Id)
                {
                    Get_SitePath(SiteId);
                }
                else
                {

                    PathPrefix = _UrlPrefix;
                    Path_IsStatic = _IsStatic;
                }
                if (Path_IsStatic == 1)
                {
                    Url = PathPrefix + ((Lanmu_dir == "") ? "" : Lanmu_dir + "/") + Lanmu_File;
                }
                else
                {
                    Url = PathPrefix + "index.aspx?lanmuid=" + Lanmu_Id;
                }
            }

            return Url;

        }


        /// <summary>
        /// Same choice as Lanmu_Url, for a sub-column: a custom URL, a static directory path, or
        /// index.aspx with both lanmuid and sublanmuid.
        /// </summary>
        protected string Sublanmu_Url(int SiteId, int Lanmu_Id, int SubLanmu_Id, string Parent_Dir, String Lanmu_dir, string Sublanmu_Dir, string zdyurl)	//子栏目URL生成
        {
            string Url;
            Url = "";
            if (zdyurl != "")
            {
                Url = zdyurl;
            }
            else
            {
                if (Site_Id != SiteId)
                {
                    Get_SitePath(SiteId);
                }
                else
                {

                    PathPrefix = _UrlPrefix;
                    Path_IsStatic = _IsStatic;
                }
                if (Path_IsStatic == 1)
                {
                    Url = PathPrefix + ((Lanmu_dir == "") ? "" : Lanmu_dir + "/") + ((Parent_Dir == "") ? "" : "/" + Parent_Dir) + Sublanmu_Dir;
                    // Collapses the doubled slash that the joined pieces can produce; for example
                    // "/" + "news/" + "/sub/" + "local" gives "/news//sub/local", which becomes
                    // "/news/sub/local".
                    Url = Url.Replace("//", "/");
                }
                else
                {
                    Url = PathPrefix + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + SubLanmu_Id;
                }
            }
            return Url;
        }

        /// <summary>
        /// Returns the sort's name, or "" when no pa_sort row has that id.
        /// </summary>
        protected string Sort_Name(int sortid)                         //生成分类名称
        {
            string SortName;
            OleDbCommand ItemCom;
            OleDbDataReader ItemSQL;
            Sql_Str = "select sort_name from pa_sort where id=" + sortid + "";
            ItemCom = new OleDbCommand(Sql_Str, conn);
            ItemSQL = ItemCom.ExecuteReader();
            if (ItemSQL.Read())
            {

                SortName = ItemSQL["sort_name"].ToString();


            }
            else
            {

                SortName = "";

            }
            ItemSQL.Close();


            return SortName;
        }

        /// <summary>
        /// Finds the sub-column page that lists a sort, trying three stages: an exact sort_id
        /// match, then the sort's ancestors from the nearest outward, then a catch-all with sort_id
        /// 0. It returns "" when all three fail.
        /// </summary>
        protected string Sort_Url(int DataSiteId, string TheTable, int Sort_Id)    //生成栏目url
        {
            string pids;
            pids = "0";
            string sort_dir;
            string Site_Url;
            Site_Url = "";
            OleDbCommand Sql_Com2;
            OleDbDataReader DR2;

            Sql_Str = "select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1 and sort_id=" + Sort_Id + " and thetable=?";
            Sql_Com2 = new OleDbCommand(Sql_Str, conn);
            Sql_Com2.Parameters.AddWithValue("@thetable", TheTable ?? "");
            DR2 = Sql_Com2.ExecuteReader();
            if (DR2.Read())
            {
                Site_Url = Sublanmu_Url(Site_Id, int.Parse(DR2["lanmu_id"].ToString()), int.Parse(DR2["id"].ToString()), DR2["parent_dir"].ToString(), DR2["lanmu_dir"].ToString(), DR2["sublanmu_dir"].ToString(), DR2["zdy_url"].ToString());
            }
            DR2.Close();

            if (Site_Url == "")
            {
                Sql_Str = "select parent_ids from pa_sort where id=" + Sort_Id;
                Sql_Com2 = new OleDbCommand(Sql_Str, conn);
                DR2 = Sql_Com2.ExecuteReader();

                if (DR2.Read())
                {
                    pids = DR2["parent_ids"].ToString();
                }
                DR2.Close();

                // parent_ids is walked from its end, so the nearest ancestor is tried first; for
                // example ",0,3,7," splits to "", "0", "3", "7", "", and only 7 then 3 are
                // queried.
                string[] pid = pids.Split(',');
                int plen = pid.Length;
                for (int pi = 0; pi < plen; pi++)
                {
                    sort_dir = pid[plen - pi - 1];

                    if (sort_dir != "" && sort_dir != "0")
                    {
                        Sql_Str = "select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1 and sort_id=" + int.Parse(sort_dir) + " and thetable=?";
                        Sql_Com2 = new OleDbCommand(Sql_Str, conn);
                        Sql_Com2.Parameters.AddWithValue("@thetable", TheTable ?? "");
                        DR2 = Sql_Com2.ExecuteReader();
                        if (DR2.Read())
                        {
                            Site_Url = Sublanmu_Url(Site_Id, int.Parse(DR2["lanmu_id"].ToString()), int.Parse(DR2["id"].ToString()), DR2["parent_dir"].ToString(), DR2["lanmu_dir"].ToString(), DR2["sublanmu_dir"].ToString(), DR2["zdy_url"].ToString());
                            // The reader is closed before break, because the Close after the if is
                            // skipped on that path.
                            DR2.Close();
                            break;
                        }
                        DR2.Close();
                    }
                }
            }

            if (Site_Url == "")
            {
                Sql_Str = "select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1  and sort_id=0 and thetable=?";
                Sql_Com2 = new OleDbCommand(Sql_Str, conn);
                Sql_Com2.Parameters.AddWithValue("@thetable", TheTable ?? "");
                DR2 = Sql_Com2.ExecuteReader();
                if (DR2.Read())
                {
                    Site_Url = Sublanmu_Url(Site_Id, int.Parse(DR2["lanmu_id"].ToString()), int.Parse(DR2["id"].ToString()), DR2["parent_dir"].ToString(), DR2["lanmu_dir"].ToString(), DR2["sublanmu_dir"].ToString(), DR2["zdy_url"].ToString());
                }
                DR2.Close();
            }

            return Site_Url;
        }

        /// <summary>
        /// Detail link for a row of TheTable. A row with a non-zero source_id is replaced by its
        /// source row, which must exist because Rows[0] is read. A row of this site is first linked
        /// through its sort's sub-column page, and the path builder is used when no such page is
        /// found.
        /// </summary>
        protected string Detail_Url(DataRow dr, string TheTable)      //生成详细url
        {
            string Url;
            {
                Url = "";
                if (dr["source_id"].ToString() != "0")
                {
                    DataTable st = new DataTable();
                    st = Get_Data("select * from " + TheTable + " where id=" + dr["source_id"].ToString());
                    dr = st.Rows[0];
                    st.Dispose();

                }


                if (dr["site_id"].ToString() == Site_Id.ToString())
                {

                    Url = Sort_Url(Int32.Parse(dr["site_id"].ToString()), TheTable, Int32.Parse(dr["sort_id"].ToString()));
                    if (Url != "")
                    {
                        // A "&" means Sort_Url returned a dynamic index.aspx query link, so the id
                        // is appended as another parameter; a static directory gets
                        // "/index.aspx?id=" instead.
                        if (Url.IndexOf("&") > 0)
                        {
                            Url = Url + "&id=" + dr["id"].ToString();
                        }
                        else
                        {
                            Url = Url + "/index.aspx?id=" + dr["id"].ToString();

                        }
                    }
                }
                if (Url == "")
                {
                    Url = Detail_PathUrl(Int32.Parse(dr["site_id"].ToString()), TheTable, dr["static_dir"].ToString(), dr["static_file"].ToString(), dr["lanmu_id"].ToString(), dr["sublanmu_id"].ToString(), dr["id"].ToString(), dr["zdy_url"].ToString(), dr["permissions"].ToString(), dr["html"].ToString());
                }
            }
            return Url;
        }

        /// <summary>
        /// Same steps for rows of Query_Table, except that the sort-page route is tried only when
        /// the row's site_id differs from Site_Id.
        /// </summary>
        protected string Detail_Url(DataRow dr)      //生成详细url
        {
            string Url;
            {
                Url = "";
                if (dr["source_id"].ToString() != "0")
                {
                    dr = Get_Data("select * from " + Query_Table + " where id=" + dr["source_id"].ToString()).Rows[0];


                }

                if (dr["site_id"].ToString() != Site_Id.ToString())
                {

                    Url = Sort_Url(Int32.Parse(dr["site_id"].ToString()), Query_Table, Int32.Parse(dr["sort_id"].ToString()));
                    if (Url != "")
                    {
                        if (Url.IndexOf("&") > 0)
                        {
                            Url = Url + "&id=" + dr["id"].ToString();
                        }
                        else
                        {
                            Url = Url + "/index.aspx?id=" + dr["id"].ToString();

                        }
                    }
                }
                if (Url == "")
                {
                    Url = Detail_PathUrl(Int32.Parse(dr["site_id"].ToString()), Query_Table, dr["static_dir"].ToString(), dr["static_file"].ToString(), dr["lanmu_id"].ToString(), dr["sublanmu_id"].ToString(), dr["id"].ToString(), dr["zdy_url"].ToString(), dr["permissions"].ToString(), dr["html"].ToString());
                }
            }
            return Url;
        }

        /// <summary>
        /// Builds a detail link from the row's fields. A custom URL wins; otherwise, for a static
        /// site, html "2" with no permissions gives the row's own static file, html "1" gives
        /// TheTable/detail_id.html, and any other case goes through the row's sub-column. A dynamic
        /// site always gets an index.aspx query.
        /// </summary>
        private string Detail_PathUrl(int DataSiteId, string TheTable, string Static_Dir, string Static_File, string lanmuId, string sublanmuId, string Id, string Zdy_Url, string permissions, string Html)
        {
            DataTable tempdt;
            DataRow newdr;
            string Url;
            if (Zdy_Url != "")
            {
                Url = Zdy_Url;
            }
            else
            {
                if (Site_Id != DataSiteId)
                {
                    Get_SitePath(DataSiteId);
                }
                else
                {
                    PathPrefix = _UrlPrefix;
                    Path_IsStatic = _IsStatic;
                }
                if (Path_IsStatic == 1)
                {
                    if (Html == "2" && permissions == "")
                    {

                        // For example, with PathPrefix "/", Static_Dir "news" and an empty
                        // Static_File, id 15 gives "/news/15.html".
                        Url = PathPrefix + (Static_Dir == "" ? "" : Static_Dir + "/") + (Static_File == "" ? Id + ".html" : Static_File);

                    }
                    else if (Html == "1")
                    {
                        Url = PathPrefix + TheTable + "/detail_" + Id + ".html";
                    }
                    else
                    {
                        // A missing sub-column row falls back to the plain index.aspx link, so
                        // this branch always produces a URL.
                        tempdt = Get_Data("select * from pa_sublanmu where id=" + sublanmuId);


                        if (tempdt.Rows.Count > 0)
                        {
                            newdr = tempdt.Rows[0];
                            Url = Sublanmu_Url(Int32.Parse(newdr["site_id"].ToString()), int.Parse(newdr["lanmu_id"].ToString()), int.Parse(newdr["id"].ToString()), newdr["parent_dir"].ToString(), newdr["lanmu_dir"].ToString(), newdr["sublanmu_dir"].ToString(), "") + "/index.aspx?id=" + Id;
                        }
                        else
                        {
                            Url = PathPrefix + "index.aspx?lanmuid=" + lanmuId + "&sublanmuid=" + sublanmuId + "&id=" + Id;
                        }

                    }
                }
                else
                {
                    Url = PathPrefix + "index.aspx?lanmuid=" + lanmuId + "&sublanmuid=" + sublanmuId + "&id=" + Id;
                }
            }
            return Url;
        }

        private void Get_SitePath(int siteId)
        {
            OleDbDataReader DR;
            string DIR;                  //站点标识目录
            string Domain;
            PathPrefix = "/";
            Path_IsStatic = 0;
            Sql_Str = "select [html],[directory],[domain],[html] from pa_site where id=" + siteId;
            OleDbCommand cmd = new OleDbCommand(Sql_Str, conn);
            DR = cmd.ExecuteReader();

            if (DR.Read())
            {
                Path_IsStatic = int.Parse(DR["html"].ToString());
                DIR = DR["directory"].ToString();
                Domain = DR["domain"].ToString();
                if (Domain != "")
                {
                    PathPrefix = "http://" + Domain.Replace("http://", "") + "/";
                }
                if (DIR != "")
                {
                    PathPrefix = PathPrefix + DIR + "/";
                }
            }
            DR.Close();
        }






        #endregion
        #endregion

        #region 关键词替换

        /// <summary>
        /// Wraps occurrences of pa_keylink keys in the content with links, touching only text
        /// outside tags and outside existing a and pre elements. A site_id of 0 or less uses keys
        /// from every site. When allreplace is false, each key is linked at most once in the whole
        /// content.
        /// </summary>
        protected string Add_KeyLink(string content, int site_id, bool allreplace)
        {
            KeyLinkEvaluator kle = new KeyLinkEvaluator();
            kle.allreplace = allreplace;
            if (site_id > 0)
            {
                Sql_Str = "select id,[key],[link] from pa_keylink where site_id=" + site_id;
            }
            else
            {
                Sql_Str = "select id,[key],[link] from pa_keylink";
            }
            kle.keys = new System.Collections.Generic.List<string>();
            kle.links = new System.Collections.Generic.List<string>();
            OleDbCommand commond = new OleDbCommand(Sql_Str, conn);

            OleDbDataReader read = commond.ExecuteReader();

            while (read.Read())
            {
                kle.keys.Add(read["key"].ToString());
                kle.links.Add(read["link"].ToString());
            }
            read.Close();
            // (?in) turns on case-insensitive matching and explicit capture. Each match is a run
            // of text between tags whose lookahead reaches the next "<a" or "<pre", or the end,
            // without crossing a closing </a> or </pre>, so text inside those elements is never
            // matched.
            System.Text.RegularExpressions.Regex re =
                new System.Text.RegularExpressions.Regex(@"(?in)[^<>]+(?=(<(?!/(pre|a))[^<>]*>[^<>]*)*(<(a|pre)\b|$))");
            kle.length = 0;
            // The evaluator instance and its key lists are shared by every match of this Replace
            // call, so keys removed while handling one text run stay removed for the later runs.
            kle.temp = string.Empty;
            return re.Replace(content, new System.Text.RegularExpressions.MatchEvaluator(kle.Add_Link));
        }

        /// <summary>
        /// Match evaluator holding parallel lists in which keys[i] is linked to links[i]; length
        /// and temp are per-match working values.
        /// </summary>
        private sealed class KeyLinkEvaluator
        {
            public System.Collections.Generic.List<string> keys;
            public System.Collections.Generic.List<string> links;
            public int length;
            public string temp;
            public bool allreplace;

            public KeyLinkEvaluator()
            {
            }

            /// <summary>
            /// For each key, links its first occurrence in the matched text that is not inside an
            /// existing &lt;a&gt;...&lt;/a&gt;; the pattern is anchored at ^ and skips whole
            /// anchors, so at most one occurrence per key changes per text run.
            /// </summary>
            public string Add_Link(System.Text.RegularExpressions.Match m)
            {
                
        int i;
                temp = m.Value;
                length = temp.Length;
                // Iterating from the end means RemoveAt(i) never shifts the indexes still to be
                // visited.
                for (i = keys.Count - 1; i >= 0; i--)
                {
                    temp = System.Text.RegularExpressions.Regex.Replace(temp,
                      @"(?is)^((?:(?:(?!" + System.Text.RegularExpressions.Regex.Escape(keys[i]) + @"|</?a\b).)*<a\b(?:(?!</?a\b).)*</a>)*(?:(?!" + System.Text.RegularExpressions.Regex.Escape(keys[i]) + @"|</?a\b).)*)(?<tag>" + System.Text.RegularExpressions.Regex.Escape(keys[i]) + ")",
                      @"$1<a href=""" + links[i] + @""" class=""keylink"" target=""_blank"">${tag}</a>");
                    // A length change means a link was inserted; unless allreplace is set, that
                    // key and its link are dropped so later text runs leave it alone.
                    if (!(length == temp.Length || allreplace))
                    {
                        keys.RemoveAt(i);
                        links.RemoveAt(i);
                    }
                    length = temp.Length;
                }
                return temp;
            }
        }

        #endregion

        #region 标题截取

        /// <summary>
        /// Cuts Title to a width budget of Title_Num units and adds "..." when anything was cut.
        /// For example, "abc" with 2 gives "ab...". A Title_Num of 0 returns "" at once.
        /// </summary>
        protected string SubStr(string Title, int Title_Num, bool HtmlEncode)
        {
            //传入截取的字符串，
            //该字符串截取为多少个英文字母的长度
            //将截取后的字符串经过HtmlEncode输出

            string Temp_Title = "";

            if (Title_Num == 0)
            {
                return Temp_Title;
            }

            // Characters in this range count as two units and all others as one, so a budget of 4
            // fits two such characters or four Latin letters.
            System.Text.RegularExpressions.Regex Reg_Cn = new System.Text.RegularExpressions.Regex("[一-龥]+", System.Text.RegularExpressions.RegexOptions.Compiled);
            char[] Title_Chars = Title.ToCharArray();
            System.Text.StringBuilder Sb = new System.Text.StringBuilder();
            int Length = 0;
            for (int i = 0; i < Title_Chars.Length; i++)
            {
                if (Reg_Cn.IsMatch(Title_Chars[i].ToString()))
                {
                    Length += 2;
                }
                else
                {
                    Length++;
                }
                if (Length > Title_Num)
                {
                    break;
                }
                Sb.Append(Title_Chars[i]);
            }
            // Compares the kept text with the whole title, so "..." is added only when at least
            // one character was dropped.
            if (Sb.ToString() != Title)
            {
                Sb.Append("...");
            }

            if (HtmlEncode == true)
            {
                Temp_Title = Server.HtmlEncode(Sb.ToString());
            }
            else
            {
                Temp_Title = Sb.ToString();
            }

            return Temp_Title;
        }
        #endregion

        #region Ubb函数

        /// <summary>
        /// Turns each CRLF into &lt;br&gt; and each space into &amp;nbsp;; a lone \n is left as is,
        /// and null or empty input gives "".
        /// </summary>
        protected string Ubb(string str)                   //Ubb函数
        {
            string A;
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace("\r\n", "<br>");
                str = str.Replace(" ", "&nbsp;");
                A = str;
            }
            else
            {
                A = string.Empty;
            }

            return A;
        }
        #endregion

        #region 数据库操作函数
        #region 获取过滤筛选的SQL变量串
        /// <summary>
        /// Prepares user text for SQL string literals: NUL characters are removed, single quotes
        /// are doubled, and for LIKE searches the bracket, underscore, percent and caret characters
        /// are wrapped in brackets. Null or empty input returns "".
        /// </summary>
        protected string Sql_Format(string str, bool isFuzzyQuery)
        {
            string ReturnStr;

            if (string.IsNullOrEmpty(str))
            {
                ReturnStr = string.Empty;
                return ReturnStr;
            }
            str = Server.UrlDecode(Server.UrlEncode(str).Replace("%00", "")); //防止用户利用URL截断目录，%00 == null
            str = str.Replace("'", "''");      //对字符串过滤，所有的单引号ascii单引号生成的ascii码
            if (isFuzzyQuery)
            {
                //对用户模糊查询向的内容进行处理
                str = str.Replace("[]", "[[]]");   //对含有[]符号进行转义处理
                // The bracket replacements run before the _, % and ^ steps, so the brackets those
                // steps add are not escaped again.
                str = str.Replace("[", "[[]");     //对含有[符号进行转义处理
                str = str.Replace("]", "[]]");     //对含有]符号进行转义处理
                str = str.Replace("_", "[_]");    //将下划线转化成[_]这样的格式进行查询
                str = str.Replace("%", "[%]");    //将百分号转化成[%]这样的格式进行查询
                str = str.Replace("^", "[^]");   //对含有^符号进行转义处理
            }
            ReturnStr = str;

            return ReturnStr;
        }
        #endregion
        #region 自定义数字校验
        /// <summary>
        /// True only when int.TryParse accepts the text: "-3" passes, while "3.5", "" and numbers
        /// beyond the int range fail.
        /// </summary>
        private bool IsNum(string idStr)
        {
            bool Result;

            if (!string.IsNullOrEmpty(idStr))
            {
                int id = 0;
                if (int.TryParse(idStr, out id))
                {
                    Result = true;
                }
                else
                {
                    Result = false;
                }
            }
            else
            {
                Result = false;
            }
            return Result;

        }
        #endregion
        #endregion

        #region 数据库操作类

        /// <summary>
        /// Runs the given statement on the open shared connection and ignores the affected-row
        /// count.
        /// </summary>
        protected void Update_Data(string Sql)
        {
            OleDbCommand Com = new OleDbCommand(Sql, conn);
            Com.ExecuteNonQuery();
        }

        #region 获取指定查询语句是字段符合相应value值的内容

        #region 获取字段对应的标题值
        /// <summary>
        /// 根据字典表获取字段Value值的标题
        /// </summary>
        /// <param name="f_value">字段的值</param>
        /// <param name="table">表名</param>
        /// <param name="field">字段名</param>
        protected string Get_FiledTxt(string f_value, string field, string table)
        {
            // Looks up the items list for field and table in pa_field and returns the title paired
            // with f_value, or "" when there is no match.
            string Title, Items, field_val;
            OleDbDataReader DR;

            Title = "";
            Items = "";
            field_val = "select items from pa_field where [field]=? and thetable=?";
            OleDbCommand cmd = new OleDbCommand(field_val, conn);
            cmd.Parameters.AddWithValue("@field", field ?? "");
            cmd.Parameters.AddWithValue("@thetable", table ?? "");
            DR = cmd.ExecuteReader();
            if (DR.Read())
            {
                Items = DR["items"].ToString();
            }
            DR.Close();
            if (Items != "")
            {
                string[] st;
                // Entries are split on CRLF or "|"; an entry with exactly one comma is
                // "value,title", and any other entry serves as both. For example, items
                // "1,Yes|0,No" with f_value "0" give "No".
                string[] enums = Items.Replace("\r\n", "|").Split('|');
                for (int k = 0; k < enums.Length; k++)
                {
                    if (enums[k].Split(',').Length == 2)
                    {
                        st = enums[k].Split(',');
                    }
                    else
                    {
                        st = new string[2];
                        st[0] = enums[k];
                        st[1] = enums[k];
                    }
                    if (f_value == st[0])
                    {
                        Title = st[1];
                        break;
                    }
                }

            }
            return Title;

        }
        #endregion
        #endregion

        #region 获取数据内容相关访问函数集合

        #region 以记录集的形式返回满足要求的记录集
        /// <summary>
        /// 以记录集的形式返回满足要求的记录集
        /// </summary>
        /// <param name="Sql">SQL语句</param>
        protected DataTable Get_Data(string Sql)
        {
            //使用数据适配器获取记录集
            DataSet Set = new DataSet();
            // Fills a fresh DataSet and returns its "zdy" table; a query with no rows still
            // returns a table, with no rows.
            OleDbDataAdapter Adapter = new OleDbDataAdapter(Sql, conn);										  //新建数据适配器和数据集
            Adapter.Fill(Set, "zdy");										  //建立内存记录集
            return Set.Tables["zdy"];							//将记录集转化成记录表
        }

        private DataTable Get_ParamData(string Sql, params string[] Values)
        {
            DataSet Set = new DataSet();
            OleDbDataAdapter Adapter = new OleDbDataAdapter(Sql, conn);
            for (int i = 0; i < Values.Length; i++)
            {
                Adapter.SelectCommand.Parameters.AddWithValue("@p" + i, Values[i] ?? "");
            }
            Adapter.Fill(Set, "zdy");
            return Set.Tables["zdy"];
        }

        #endregion

        #region 以记录表的形式返回满足要求的记录集 (可用于数据列表中,比sql效率要高点,
        /// <summary>
        /// 按分页取得的ID重新读取完整记录
        /// </summary>
        /// <param name="TheSet">分页取得的记录集</param>
        /// <param name="Table">数据表</param>
        private DataSet Get_RecordData(DataSet TheSet, string Table)
        {
            // Turns one page of bare ids into full rows. The ids are joined after a leading 0, so
            // a page with ids 5 and 9 queries "id in(0,5,9)" and an empty page queries "id in(0)".
            string sSql;
            Int32 iLenth = 0; string idStr = "0";
            iLenth = TheSet.Tables["default"].Rows.Count;
            if (iLenth > 0)
            {
                for (int iRow = 0; iRow < iLenth; iRow++)
                {
                    DataRow dr = TheSet.Tables["default"].Rows[iRow];
                    idStr = idStr + "," + dr["id"].ToString();
                }
            }
            // Clear empties the id rows so the full rows loaded into the same "default" table are
            // not mixed with them.
            TheSet.Clear();
            sSql = "select * from " + Table + " where id in(" + idStr + ")";
            OleDbDataAdapter Adapter = new OleDbDataAdapter(sSql, conn);										  //新建数据适配器和数据集
            Adapter.Fill(TheSet, "default");										  //建立内存记录集
            return TheSet;

        }

        #endregion

        #region 根据SQL语句，返回第一条记录指定字段的值
        /// <summary>
        /// 根据SQL语句，返回第一条记录指定字段的值
        /// </summary>
        /// <param name="field"></param>
        /// <param name="Sql"></param>
        protected string Get_Data(string field, string Sql)
        {
            // Returns the given field of the first row as text, or "" when the query returns no
            // rows.
            string Result;

            OleDbDataReader DR;
            OleDbCommand Cmd;

            Cmd = new OleDbCommand(Sql, conn);
            DR = Cmd.ExecuteReader();
            if (DR.Read())
            {
                Result = DR[field].ToString();

            }
            else
            {
                Result = "";
            }
            DR.Close();
            return Result;

        }
        #endregion


        #region 获取相关文件
        protected DataTable Get_File(string Table, string Field, int Id)		//获取相关文件
        {
            // Table and field go in as positional parameters in that order; the int Id is joined
            // into the text, and files are ordered by xuhao.
            Sql_Str = "select id,[title],[url],[thumbnail],[point],[downloads],[introduction],[permissions],[filesize],[thedate] from pa_file where thetable=? and field=? and detail_id=" + Id + " order by xuhao";

            return Get_ParamData(Sql_Str, Table, Field);

        }
        #endregion


        #region 相关评论
        protected DataTable Get_Reply(string Table, int Id)                 //获取回复评论
        {
            // Only the table name is a parameter; replies for the record Id are returned in
            // whatever order the database yields.
            Sql_Str = "select [site_id],[id],[reply],[username],[truename],[department],[thedate] from pa_reply where thetable=? and detail_id=" + Id + "";
            return Get_ParamData(Sql_Str, Table);
        }
        #endregion
        #endregion


        #endregion
        #region 权限访问
        /// <summary>
        /// e is "0" or "" for open access; otherwise it is a comma list of member type ids. Denied
        /// requests get a script calling Check_Permission and the response ends.
        /// </summary>
        private void Check_Permissions(string e)
        {
            if (e == "0" || e == "")
            {
                return;
            }
            if (Request.Cookies["Member"] == null)
            {
                // The connection is closed here because Response.End stops the request and
                // Page_Load's own Close is never reached.
                conn.Close();
                Response.Write("<script type='text/javascript' src='/e/js/" + Language + "/lang.js'></script><script type='text/javascript'>Check_Permission('" + Site_Id + "','not_login');</script>");
                Response.End();

            }
            else
            {
                Member_Valicate member = new Member_Valicate();
                member.Member_Check(Site_Id);
                int _MemberTypeId = member._MemberTypeId;
                string ss = _MemberTypeId.ToString();
                string[] ss2 = e.Split(',');
                bool flags = false;
                // Exact text match against each listed id; for example "2,5" admits member type 5
                // but not 25.
                for (int i = 0; i < ss2.Length; i++)
                {
                    if (ss2[i] == ss)
                    {
                        flags = true;
                        break;
                    }
                }
                if (!flags)
                {
                    // The member type's name is used in the message when found; otherwise the
                    // message carries the numeric id.
                    Sql_Str = "select name from pa_member_type where id=" + ss;
                    OleDbCommand Sql_Com2 = new OleDbCommand(Sql_Str, conn);
                    OleDbDataReader DR2 = Sql_Com2.ExecuteReader();
                    if (DR2.Read())
                        ss = DR2["name"].ToString();
                    DR2.Close();
                    conn.Close();
                    Response.Write("<script type='text/javascript' src='/e/js/" + Language + "/lang.js'></script><script type='text/javascript'>Check_Permission('" + Site_Id + "','no_permissions','" + ss + "');</script>");
                    Response.End();

                }
            }
        }
        #endregion
        #region 获取记录总数和总页数
        /// <summary>
        /// Reads the "co" count and derives PageCount by rounding up; for example 25 records with
        /// PageSize 10 give 25 % 10 = 5, so 2 + 1 = 3 pages, and 0 records give 0 pages.
        /// </summary>
        private void Get_PageCount(string Sql)
        {
            OleDbCommand Sql_Com;
            OleDbDataReader DR;
            Sql_Com = new OleDbCommand(Sql, conn);
            DR = Sql_Com.ExecuteReader();

            if (DR.Read())
            {
                RecordCount = int.Parse(DR["co"].ToString());
            }
            else
            {
                RecordCount = 0;
            }
            DR.Close();

            if (RecordCount % PageSize == 0)
            {
                PageCount = RecordCount / PageSize;
            }
            else
            {
                PageCount = RecordCount / PageSize + 1;
            }
        }
        #endregion
        #region 获取记录集
        /// <summary>
        /// Fills the SQL templates with site, sort, condition and topic filters, counts the
        /// matches, clamps CurrentPage, and returns that page's full rows sorted by Sql_Order. It
        /// uses the list-mode fields from Page_Initialize.
        /// </summary>
        protected DataTable Get_Data()
        {
            if (Data_SiteId == 0)
            {
                Data_SiteId = Site_Id;
            }
            // A negative Data_SiteId leaves Sql_Site unset, so the query has no site filter.
            if (Data_SiteId > 0)
            {
                Sql_Site = "and site_id=" + Data_SiteId + "";
            }

            if (!string.IsNullOrEmpty(Sql_Sort))
            {
                // A preset fragment that does not already begin with "and" gets one, so it can
                // follow "checked=1" directly.
                if (Sql_Sort.Trim().IndexOf("and") != 0)
                {
                    Sql_Sort = "and " + Sql_Sort;
                }
            }
            else
            {
                // pa_alldata gets no sort filter and no topic filter; other tables filter on the
                // sort and all its leaf sorts when Sort_Id is non-zero.
                if (Query_Table != "pa_alldata")
                {
                    if (Sort_Id != 0)
                    {

                        Sort_Ids = SortIds(Sort_Id);
                        // A single id means there are no leaf sorts, so equality is used; a list
                        // such as "3,8,9" becomes "sort_id in(3,8,9)".
                        if (IsNum(Sort_Ids))
                        {
                            Sql_Sort = " and sort_id=" + Sort_Ids;
                        }
                        else
                        {
                            Sql_Sort = " and sort_id in(" + Sort_Ids + ")";
                        }
                    }
                    else
                    {
                        Sql_Sort = "";
                    }
                }
            }

            if (!string.IsNullOrEmpty(Sql_Condition))
            {
                if (Sql_Condition.Trim().IndexOf("and") != 0)
                {
                    Sql_Condition = "and " + Sql_Condition;
                }
            }

            if (Zt_Id > 0 && Query_Table != "pa_alldata")
            {
                Sql_Zt = " and iszt=1 and zt_ids like '%," + Zt_Id + ",%'";
            }

            // Fragments that were never set are null, and String.Replace with a null value simply
            // removes their placeholder.
            Query_Sql = Query_Sql.Replace("{pa:Sql_Table}", Query_Table).Replace("{pa:Sql_Site}", Sql_Site).Replace("{pa:Sql_Sort}", Sql_Sort).Replace("{pa:Sql_Condition}", Sql_Condition).Replace("{pa:Sql_Zt}", Sql_Zt).Replace("{pa:Sql_Order}", Sql_Order);
            Count_Sql = Count_Sql.Replace("{pa:Sql_Table}", Query_Table).Replace("{pa:Sql_Site}", Sql_Site).Replace("{pa:Sql_Sort}", Sql_Sort).Replace("{pa:Sql_Condition}", Sql_Condition).Replace("{pa:Sql_Zt}", Sql_Zt);

            Get_PageCount(Count_Sql);
            // The upper clamp runs first: with 0 records PageCount is 0, so CurrentPage drops to 0
            // and the next check lifts it back to 1.
            if (CurrentPage > PageCount)
            {
                CurrentPage = PageCount;
            }
            if (CurrentPage < 1)
            {
                CurrentPage = 1;
            }


            DataSet Set = new DataSet();
            
            OleDbDataAdapter Adapter = new OleDbDataAdapter(Query_Sql, conn);

            // Only the id rows of the current page are kept; for example page 3 with PageSize 10
            // skips 20 rows and keeps up to 10.
            Adapter.Fill(Set, (CurrentPage - 1) * PageSize, PageSize, "default");
            Set = Get_RecordData(Set, Query_Table);
            // The "id in(...)" reload does not keep the paging order, so the view re-sorts by
            // Sql_Order without its "order by " prefix, for example "id desc".
            Set.Tables["default"].DefaultView.Sort = Sql_Order.Replace("order by ", "");
            return Set.Tables["default"].DefaultView.ToTable();

        }
        #endregion
    }
}
