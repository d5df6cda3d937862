/*
 * Lists the records of one configurable database table a page at a time over an OLE DB connection,
 * and builds front-end links to categories and detail pages. Page_Load opens the connection, reads
 * the page number and navigation texts, and builds two SQL templates that contain {pa:...}
 * placeholders. Get_Data() later fills the placeholders with site, category, condition, topic and
 * order fragments, counts the matches, fetches one page of ids and reloads those rows in full. The
 * URL helpers share the Site_Url_Prefix and Site_IsStatic fields, which are set from this
 * control's own settings or by Get_SiteInfo just before each link is assembled. Every query method
 * runs on the shared conn field, so it must be open when they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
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
    /// User control whose query state lives in fields that are filled by the setter-only properties
    /// below, by Page_Load and by Get_Data().
    /// </summary>
    public class search_zdymodel : System.Web.UI.UserControl
    {
        /// <summary>
        /// Both placeholders are hidden when IsSublanmu is set to 1.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder P_Head;
        protected System.Web.UI.WebControls.PlaceHolder P_Footer;

        /// <summary>
        /// Single connection used by every query method; Page_Load opens it and closes it again
        /// before returning.
        /// </summary>
        protected System.Data.OleDb.OleDbConnection conn;
        
        /// <summary>
        /// Four navigation texts, reset to empty strings and then filled from the comma-separated
        /// page_linktext column in GetPageCondition.
        /// </summary>
        protected string[] APage_LinkText;//导航条文字
        protected string Current_Location;//当前位置

        //相关模型变量
        protected string Current_Name;//当前模块名称
        /// <summary>
        /// Read from pa_webset together with Current_Location; it stays null when no settings row
        /// exists.
        /// </summary>
        protected string Page_LinkInfo;//导航条内容
        /// <summary>
        /// Comma-separated category id list produced by SortIds, such as "5,8,9", or a single id
        /// when the category has no leaf descendants.
        /// </summary>
        protected string Sort_Ids;   //表示本栏目及子栏目ID
        protected string Query_Table;//查询数据表名称
        /// <summary>
        /// Template that selects only ids; Fill_DataSet loads the full rows for the chosen page
        /// afterwards.
        /// </summary>
        protected string Query_Sql;  //查询记录SQL语句
        protected string Count_Sql;  //记录条数SQL语句
        /// <summary>
        /// SQL fragment; Get_Data() prefixes "and " unless the trimmed text already starts with
        /// "and". When empty, it is derived from Sort_Id instead.
        /// </summary>
        protected string Sql_Sort;//查询语句中的栏目(标签中)
        protected string Sql_Condition;//查询语句中的任意条件(标签中)
        /// <summary>
        /// Used verbatim in the query, so it has to include the "order by" keywords; Get_Data()
        /// strips those words again to sort the view.
        /// </summary>
        protected string Sql_Order;//查询语句中的排序(标签中)
        
        protected int Site_Id;//当前站点ID
        /// <summary>
        /// Divisor in Get_RecordCount, so it must be positive; a zero value makes the modulo throw
        /// DivideByZeroException.
        /// </summary>
        protected int PageSize;   //列表模式时每页显示记录数
        protected int RecordCount;  //总记录数
        protected int PageCount;  //总分页数
        /// <summary>
        /// Taken from the "page" query string and clamped to the range 1..PageCount, or 1 when
        /// there are no records.
        /// </summary>
        protected int CurrentPage; //当前页码
        protected int Sort_Id;//栏目ID
        /// <summary>
        /// When greater than zero, Get_Data() adds a filter that keeps only topic records whose
        /// zt_ids list contains this id.
        /// </summary>
        protected int Zt_Id;  //专题ID
        protected int Title_Num;//任意查询中的标题截取字符数

        private string Url_Prefix;  //网站根目录 
        /// <summary>
        /// Scratch values set by the URL helpers right before they are used, either copied from
        /// Url_Prefix/Is_Static or loaded by Get_SiteInfo.
        /// </summary>
        private string Site_Url_Prefix;  //所属站点网站根目录
        private string Lang;     //站点语言     

        /// <summary>
        /// Stays null unless Site_Id &gt; 0; Replace with a null value removes the placeholder, and
        /// string concatenation in SortIds treats null as empty.
        /// </summary>
        private string Sql_Site;   //查询时的站点条件语句
        private string Zt_Sql;     //查询时的专题条件语句
        private string Temp_Sql;   //临时查询语句
        private int Is_Static;       //是否生成静态页面
        private int Site_IsStatic;   //所属站点是否生成静态页面
        /// <summary>
        /// A value of 1 hides P_Head and P_Footer in SetPage_Sort.
        /// </summary>
        private int Sublanmu_Slt;   //是否指定了子栏目


        //站点ID号
        public int SiteId
        {
            // A value of zero or less means no site filter in Get_Data(), and navigation settings
            // are taken from the first site ordered by xuhao.
            set { this.Site_Id = value; }
        }
        //站点语言
        public string Language
        {
            get { return this.Lang; }
            set { this.Lang = value; }
        }
        //当前根目录
        public string UrlPrefix
        {
            get { return this.Url_Prefix; }
            set { this.Url_Prefix = value; }
        }
        //表名
        public string Table
        {
            // Concatenated into both templates inside Page_Load, so it must be assigned before
            // Page_Load runs.
            set { this.Query_Table = value; }
        }
        //是否生成静态页面
        public int IsStatic
        {
            set { this.Is_Static = value; }
        }
        //模型名称
        public string ModelName
        {
            set { this.Current_Name = value; }
        }
        //列表分页时每页显示记录数
        public int Page_Size
        {
            set { this.PageSize = value; }
        }
        //当前页是否为子栏目
        public int IsSublanmu
        {
            set { this.Sublanmu_Slt = value; }
        }
        //当前页所属栏目ID
        public int SortId
        {
            set { this.Sort_Id = value; }
        }
        //查询条件
        public string SqlCondition
        {
            set { this.Sql_Condition = value; }
        }
        //查询结果排序
        public string SqlOrder
        {
            set { this.Sql_Order = value; }
        }
        
        /// <summary>
        /// The order matters: SetPage_Sort reads pa_webset, so the connection has to be open first,
        /// and the connection is closed once the templates have been built.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            //连接数据库
            Conn Conn=new Conn();
            conn = Conn.OleDbConn();
            conn.Open();


            //获取当前页码及页面链接信息
            SetPage_Sort();
            //查询语句及记录数语句模板
            Query_Sql = "select id from "+this.Query_Table+" where checked=1 {pa:Sql_Site} {pa:Sql_Sort} {pa:Sql_Condition} {pa:Sql_Zt} {pa:Sql_Order}";
            Count_Sql = "select count(id) as co from "+this.Query_Table+" where checked=1 {pa:Sql_Site} {pa:Sql_Sort} {pa:Sql_Condition} {pa:Sql_Zt}";

        
            conn.Close();
        }
 
        //设置当前页码及页面信息
        void SetPage_Sort()
        {
            // A missing or non-integer "page" value leaves CurrentPage unchanged, which is 0 on a
            // fresh control; the clamp below then turns it into 1.
            if (IsNumber(Request.QueryString["page"]))
            {
                CurrentPage = int.Parse(Request.QueryString["page"]);
            }

            // For example, page=-3 parses to -3 and becomes 1.
            if (CurrentPage < 1)  { CurrentPage = 1; }

            GetPageCondition();

            // IsSublanmu must be assigned before Page_Load for this check to see it.
            if (Sublanmu_Slt == 1)
            {
                P_Head.Visible = false;
                P_Footer.Visible = false;
            }
        }

        //获取相关页面链接信息
        void GetPageCondition()
        {
            string sql = "";

            Current_Location = "";
            // Starting from four empty strings keeps them empty when no settings row is found;
            // texts points to the same array, so in that case the copy loop only copies the array
            // onto itself.
            APage_LinkText = new string[] { "", "", "", "" };
            string[] texts = APage_LinkText;

            // Without a site id, the settings of the first pa_site row ordered by xuhao are used,
            // looked up through Get_Data(field, sql).
            if (Site_Id <= 0)
            {
                sql = "select location_prefix,page_linktext,page_linkinfo from pa_webset where site_id=" + Get_Data("id", "select id from pa_site order by xuhao");
            }
            else
            {
                sql = "select location_prefix,page_linktext,page_linkinfo from pa_webset where site_id=" + Site_Id;
            }

            
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            OleDbDataReader reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                Current_Location = reader["location_prefix"].ToString();
                // "a,b,c,d" splits into four entries that line up with the four slots of
                // APage_LinkText.
                texts = reader["page_linktext"].ToString().Split(',');
                
                Page_LinkInfo = reader["page_linkinfo"].ToString();
            }
            reader.Close();

            for (int i = 0; i < texts.Length; i++)
            {
                APage_LinkText[i] = texts[i];
            }
        }

        //获取记录总数及总页数
        void Get_RecordCount(string Sql)
        {
            // Reads the "co" alias produced by Count_Sql; when the reader returns no row, the
            // count becomes 0.
            OleDbCommand cmd = new OleDbCommand(Sql, conn);
            OleDbDataReader objRec = cmd.ExecuteReader();
            if (objRec.Read())
            {
                RecordCount = int.Parse(objRec["co"].ToString());
            }
            else
            {
                RecordCount = 0;
            }
            objRec.Close();

            // Ceiling division: 25 records with 10 per page gives 25/10 + 1 = 3 pages, 20 records
            // give exactly 2, and 0 records give 0.
            if (RecordCount % PageSize == 0)
            {
                PageCount = RecordCount / PageSize;
            }
            else
            {
                PageCount = RecordCount / PageSize + 1;
            }
        }
        
        // 获取当前栏目下的所有栏目ID
        protected string SortIds(int SortId)
        {
            // The list starts with the given id and then appends every leaf category
            // (final_sort=1) of Query_Table whose parent_ids contains ",id,". For example, id 5
            // with leaf descendants 8 and 9 yields "5,8,9". Sql_Site is part of the query, so
            // Get_Data() sets it before calling this method.
            string S_IDS = SortId.ToString();
            System.Data.OleDb.OleDbDataReader objRec = null;
            Temp_Sql = "select id from pa_sort where thetable=? " + Sql_Site + " and final_sort=1 and parent_ids like '%," + SortId + ",%'";
            OleDbCommand cmd = new OleDbCommand(Temp_Sql, conn);
            // OLE DB parameters are positional, so this value binds to the single "?" in the
            // query.
            cmd.Parameters.AddWithValue("@thetable", Query_Table ?? "");
            objRec = cmd.ExecuteReader();
            while (objRec.Read())
            {
                S_IDS = S_IDS + "," + objRec["id"].ToString();
            }
       
            objRec.Close();
            return S_IDS;
       }

        //获取列表页数据
        protected System.Data.DataTable Get_Data()
        {
            // Builds every fragment, substitutes them into both templates, counts the matches,
            // clamps the page number, fetches one page of ids, reloads those rows in full and
            // returns them sorted as a DataTable.
            DataSet pa_ds;
            System.Data.DataTable pa_tb;

            // When Site_Id is 0 or less, Sql_Site keeps its earlier value, which is null unless it
            // was set before.
            if (Site_Id > 0)
            {
                Sql_Site = "and site_id=" + Site_Id;
            }

            if (!string.IsNullOrEmpty(Sql_Sort))
            {
                 // "sort_id=3" becomes "and sort_id=3", while "and sort_id=3" is left as it is.
                 if (Sql_Sort.Trim().IndexOf("and") != 0)
	             {
                     Sql_Sort = "and " + Sql_Sort;
		         }
            }
            else
            {
                // With neither an explicit fragment nor a category id, the listing is not
                // restricted by category.
                if (Sort_Id == 0) //如果未指定栏目，外部调用
                {
                    Sql_Sort = "";
                }
                else
                {
                    //cms 当前页栏目ID
                    Sort_Ids = this.SortIds(Sort_Id);
                    // IsNumber is true only when SortIds found no descendants, so a single id gets
                    // an equality test and a list gets in(...).
                    if (IsNumber(Sort_Ids))
                    {
                        Sql_Sort = " and sort_id=" + Sort_Ids;
                    }
                    else
                    {
                        Sql_Sort = " and sort_id in(" + Sort_Ids + ")";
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


                // Comma-wrapped matching means id 7 matches ",3,7," but not ",17,".
                if (Zt_Id > 0)
                {
                    Zt_Sql = " and iszt=1 and zt_ids like '%," +Zt_Id+ ",%'";
                }

            

            // Each placeholder is replaced once per call, because the templates are overwritten
            // with the filled text; a second call in the same request would find no placeholders
            // left.
            Query_Sql = Query_Sql.Replace("{pa:Sql_Site}", Sql_Site).Replace("{pa:Sql_Sort}", Sql_Sort).Replace("{pa:Sql_Condition}", Sql_Condition).Replace("{pa:Sql_Zt}", Zt_Sql).Replace("{pa:Sql_Order}", this.Sql_Order);

            //获取记录总数
            Count_Sql = Count_Sql.Replace("{pa:Sql_Site}", Sql_Site).Replace("{pa:Sql_Sort}", Sql_Sort).Replace("{pa:Sql_Condition}", Sql_Condition).Replace("{pa:Sql_Zt}", Zt_Sql);
            // Sets RecordCount and PageCount, which the page clamp below depends on.
            Get_RecordCount(Count_Sql);

            //获取记录
            OleDbDataAdapter adapter;
            //验证 CurrentPage 范围
            if (CurrentPage > PageCount) { CurrentPage = PageCount; }
            // The upper clamp runs first: page 7 of 3 becomes 3. With no records PageCount is 0,
            // so CurrentPage becomes 0 and is then raised back to 1, keeping the fill offset at 0.
            if (CurrentPage < 1)  { CurrentPage = 1; }
            pa_ds = new DataSet();
            adapter = new OleDbDataAdapter(Query_Sql, conn);
            // The start offset is (CurrentPage - 1) * PageSize, so page 3 with 10 per page skips
            // 20 rows and keeps up to 10 rows into the "default" table.
            adapter.Fill(pa_ds, (CurrentPage - 1) * PageSize, PageSize, "default");
            // The reload uses where id in(...) with no order, so rows may come back in database
            // order; the view sort below applies Sql_Order again.
            pa_ds = Fill_DataSet(pa_ds, Query_Table);

            if (Sql_Order != "")
            {
                // For example, "order by id desc" becomes the view sort expression "id desc".
                pa_ds.Tables["default"].DefaultView.Sort = Sql_Order.Replace("order by ", "");
            }
            //转换为DataTable
            pa_tb = pa_ds.Tables["default"].DefaultView.ToTable();

            return pa_tb;
           }


        //按当前页记录ID重新获取完整记录
        DataSet Fill_DataSet(DataSet pa_ds, string Query_Table)
        {
            
            // The list starts with "0" so the in(...) clause is never empty: no rows gives
            // "in(0)", and rows 12 and 15 give "in(0,12,15)".
            int num = pa_ds.Tables["default"].Rows.Count;
            string ids = "0";
            if (num > 0)
            {
                for (int i = 0; i <= num - 1; i++)
	            {
                    DataRow dr = pa_ds.Tables["default"].Rows[i];
                    ids = ids + "," +dr["id"].ToString();
		        }
            }
            // Clear removes the id-only rows while keeping the "default" table, so the second Fill
            // writes the full rows into the same table.
            pa_ds.Clear();
            string sql = "select * from "+Query_Table+" where id in(" + ids +")";
            OleDbDataAdapter adapter;
            adapter = new OleDbDataAdapter(sql, conn);
            adapter.Fill(pa_ds, "default");
                return pa_ds;
        }


        //获取数据
        protected System.Data.DataTable Get_Data(string Sql)
        {
            // Runs the given SQL and returns all of its rows in a table named "zdy".
            DataSet pa_ds = new DataSet();
            OleDbDataAdapter adapter = new OleDbDataAdapter(Sql, conn);
            adapter.Fill(pa_ds, "zdy");
            return pa_ds.Tables["zdy"];
        }

        //获取数据
        protected string Get_Data(string field, string Sql)
        {
            // Returns the named column of the first row, or an empty string when the query returns
            // no rows.
            string Temp_Data = "";
            OleDbCommand cmd = new OleDbCommand(Sql, conn);
            OleDbDataReader objRec = cmd.ExecuteReader();
            if (objRec.Read())
            {
                Temp_Data = objRec[field].ToString();
            }
            objRec.Close();
            return Temp_Data;
        }

        //配置选项
        protected string Get_FiledTxt(string f_value, string field, string table)
        {
            // Converts a stored option value into its display text by using the items list that
            // pa_field holds for the given field and table.
            string strTemp = "";  
            string[] p_values;   
            string sql;	
            sql = "select items from pa_field where [field]=? and thetable=?";

            string @items;
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            // OLE DB binds parameters by position, so these two values must be added in the same
            // order as the "?" marks: field first, then table.
            cmd.Parameters.AddWithValue("@field", @field ?? "");
            cmd.Parameters.AddWithValue("@thetable", table ?? "");
            OleDbDataReader objRec = cmd.ExecuteReader();
            if (objRec.Read())
            {
                @items = objRec["items"].ToString();
            }
            else
            {
                @items = "";
            }
            objRec.Close();

            if (@items != "")
            {
                // Options are separated by CRLF or "|" and each one is "value,text". An option
                // without exactly one comma is used as both value and text, so "1,Yes\r\n0,No"
                // with f_value "0" gives "No", and "Red" maps to "Red".
                string[] p_itemss = @items.Replace("\r\n", "|").Split('|');
                for (int k = 0; k < p_itemss.Length; k++)
                {
                    if (p_itemss[k].Split(',').Length == 2)
                    {
                        p_values = p_itemss[k].Split(',');
                    }
                    else
                    {
                        p_values = new string[2] { p_itemss[k], p_itemss[k] };
                    }

                    if (f_value == p_values[0])
                    {
                        strTemp = p_values[1];
                        break;
                    }
                }
            }
            // The result is empty when there is no items row or no option value matches.
            return strTemp;
        }

        //执行sql语句
        protected void Update_Data(string Sql)
        {
            // Runs the statement on the shared connection; the affected-row count is discarded.
            OleDbCommand cmd = new OleDbCommand(Sql, conn);
            cmd.ExecuteNonQuery();
        }
        
        //获取文件表中数据
        protected System.Data.DataTable Get_File(string Table, string Field, int Id)
        {
            // Returns the file rows attached to one record and field of a table, in xuhao order.
            string sql;
            sql = "select id,[title],[url],[thumbnail],[point],[downloads],[introduction],[permissions],[filesize],[thedate] from pa_file where thetable=? and field=? and detail_id=" + Id + " order by xuhao";
            DataSet pa_ds = new DataSet();
            OleDbDataAdapter adapter = new OleDbDataAdapter(sql, conn);
            // These values bind by position, so thetable must be added before field to match the
            // order of the "?" marks.
            adapter.SelectCommand.Parameters.AddWithValue("@thetable", Table ?? "");
            adapter.SelectCommand.Parameters.AddWithValue("@field", Field ?? "");
            adapter.Fill(pa_ds, "zdy");
            return pa_ds.Tables["zdy"];
        }

        //获取回复表中数据
        protected System.Data.DataTable Get_Reply(string Table, int Id)
        {
            
                // Returns every reply row attached to one record of the given table; the only "?"
                // binds to thetable.
                string sql;
                sql = "select [site_id],[id],[reply],[username],[truename],[department],[thedate] from pa_reply where thetable=? and detail_id=" + Id;
                DataSet pa_ds = new DataSet();
                OleDbDataAdapter adapter = new OleDbDataAdapter(sql, conn);
                adapter.SelectCommand.Parameters.AddWithValue("@thetable", Table ?? "");
                adapter.Fill(pa_ds, "zdy");
                return pa_ds.Tables["zdy"];
        }


        //获取指定分页的链接信息
        protected string GoPage(int Page)
        {

            // When the raw URL has no "page=" yet, "&page=1" is appended so the regex always has a
            // number to replace. For example, "/list.aspx?id=3" with Page 4 becomes
            // "/list.aspx?id=3&page=1" and then "/list.aspx?id=3&page=4".
            string @url;
            if (Request.RawUrl.IndexOf("page=") < 0)
            {
                @url = Request.RawUrl + "&page=1";
            }
            else
            {
                @url = Request.RawUrl;
            }

            @url = System.Text.RegularExpressions.Regex.Replace(@url, "page=\\d+", "page=" + Page, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            return @url;
        }
        //获取指定栏目的前台URL地址
        protected string Lanmu_Url(int SiteId, int Lanmu_Id, string Lanmu_dir, string Lanmu_File, string zdyurl)
        {
            //获取URL地址
            string @url;
            // A non-empty custom address overrides every other setting.
            if (zdyurl != "")
            {//优先使用自定义地址
                @url = zdyurl;
            }
            else
            {
                //获取所属站点网站根目录
                if (Site_Id == SiteId)
                {
                    Site_Url_Prefix = Url_Prefix;
                    Site_IsStatic = Is_Static;
                }
                else
                {
                    Get_SiteInfo(SiteId);
                }

                //判断是否为静态链接
                if (Site_IsStatic == 1)
                {
                    // Static links are made of prefix, directory and file: "/" + "news/" +
                    // "index.html" gives "/news/index.html". Dynamic links take the form
                    // "/index.aspx?lanmuid=5".
                    @url = Site_Url_Prefix + (Lanmu_dir == "" ? "" : Lanmu_dir + "/") + Lanmu_File;
                }
                else
                {
                    @url = Site_Url_Prefix + "index.aspx?lanmuid=" + Lanmu_Id;
                }
            }
           
            return @url;
        }
        //获取指定子栏目的前台URL地址
        protected string Sublanmu_Url(int SiteId, int Lanmu_Id, int SubLanmu_Id, string Parent_Dir, string Lanmu_dir, string Sublanmu_Dir, string zdyurl)
        {
            //获取URL地址
            string @url;
            if (zdyurl != "")
            {//优先使用自定义地址
                @url = zdyurl;
            }
            else
            {
                //获取所属站点网站根目录
                if (Site_Id == SiteId)
                {
                    Site_Url_Prefix = Url_Prefix;
                    Site_IsStatic = Is_Static;
                }
                else
                {
                    Get_SiteInfo(SiteId);
                }

                //判断是否为静态链接
                if (Site_IsStatic == 1)
                {
                    // With an empty parent directory, "/" + "news/" + "intl" gives "/news/intl";
                    // the Replace then collapses any doubled slashes that come from joining the
                    // parts.
                    @url = Site_Url_Prefix + (Lanmu_dir == "" ? "" : Lanmu_dir + "/") + (Parent_Dir == "" ? "" : "/" + Parent_Dir) + Sublanmu_Dir;
                    @url = @url.Replace("//", "/");
                }
                else
                {
                    // This dynamic form contains "&", which Detail_Url uses to tell dynamic links
                    // apart from static ones.
                    @url = Site_Url_Prefix + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + SubLanmu_Id;
                }
            }
         
            return @url;
        }
        //获取指定栏目的栏目名称，需要提前连接数据库
        protected string Sort_Name(int sortid)
        {
            // Returns an empty string when no category has this id.
            string sortname;
            string sql;
            sortname = "";
            sql = "select sort_name from pa_sort where id=" + sortid;
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            OleDbDataReader objRec = cmd.ExecuteReader();
            if (objRec.Read())
            {
                sortname = objRec["sort_name"].ToString();
            }
            objRec.Close();
            return sortname;
        }
        //前台调用时获取指定栏目的前台URL
        protected string Sort_Url(int DataSiteId, string TheTable, int Sort_Id)
        {
            // Resolves a category of another data site to a sub-column of this site in three
            // steps: first a mapping for the category itself, then one for each of its ancestors,
            // and finally the table's root mapping (sort_id=0). It returns an empty string when
            // none exists.
            string url = "", Sql = "";
            string[] Parent_Ids;
            string Ids = "0";
            
            System.Data.OleDb.OleDbDataReader objRec;
            OleDbCommand cmd;
            int m;
            string m_id;

            Sql = "select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId
                + " and is_sortsublanmu=1 and sort_id=" + Sort_Id + " and thetable=?";
      
            cmd = new OleDbCommand(Sql, conn);
            cmd.Parameters.AddWithValue("@thetable", TheTable ?? "");
            objRec = cmd.ExecuteReader();
            if (objRec.Read())
            {
                // The URL is built with the control's own Site_Id, because the mapping rows are
                // selected for this site.
                url = Sublanmu_Url(Site_Id, int.Parse(objRec["lanmu_id"].ToString()), int.Parse(objRec["id"].ToString()), objRec["parent_dir"].ToString(), objRec["lanmu_dir"].ToString(), objRec["sublanmu_dir"].ToString(), objRec["zdy_url"].ToString());
            }
            objRec.Close();

            if (url == "")
            {   //按上级栏目逐级查找
                Sql = "select parent_ids from pa_sort where id=" + Sort_Id;
                cmd = new OleDbCommand(Sql, conn);
                objRec = cmd.ExecuteReader();
                if (objRec.Read())
                {
                    Ids = objRec["parent_ids"].ToString();
                }
                objRec.Close();

                // For example, ",0,3,7," splits into "", "0", "3", "7", "" and is checked from the
                // end of the list, trying 7 and then 3; empty and "0" entries are skipped.
                Parent_Ids = Ids.Split(',');
                m = Parent_Ids.Length;
                for (int i = 0; i < m; i++)
                {
                    m_id = Parent_Ids[m - i - 1];
                    if (m_id != "" && m_id != "0")
                    {
                        Sql = "select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId
                          + " and is_sortsublanmu=1 and sort_id=" + int.Parse(m_id) + " and thetable=?";
                        cmd = new OleDbCommand(Sql, conn);
                        cmd.Parameters.AddWithValue("@thetable", TheTable ?? "");
                        objRec = cmd.ExecuteReader();
                        if (objRec.Read())
                        {
                            url = Sublanmu_Url(Site_Id, int.Parse(objRec["lanmu_id"].ToString()), int.Parse(objRec["id"].ToString()), objRec["parent_dir"].ToString(), objRec["lanmu_dir"].ToString(), objRec["sublanmu_dir"].ToString(), objRec["zdy_url"].ToString());
                            // The reader has to be closed here because break skips the Close call
                            // after the if block.
                            objRec.Close();
                            break;
                        }
                        objRec.Close();
                    }
                }

                if (url == "")
                {//没有找到则使用根栏目
                    Sql = "select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id
               + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1  and sort_id=0 and thetable=?";

                    cmd = new OleDbCommand(Sql, conn);
                    cmd.Parameters.AddWithValue("@thetable", TheTable ?? "");
                    objRec = cmd.ExecuteReader();
                    if (objRec.Read())
                    {
                        url = Sublanmu_Url(Site_Id, int.Parse(objRec["lanmu_id"].ToString()), int.Parse(objRec["id"].ToString()), objRec["parent_dir"].ToString(), objRec["lanmu_dir"].ToString(), objRec["sublanmu_dir"].ToString(), objRec["zdy_url"].ToString());
                    }
                    objRec.Close();
                }
            }
            return url;
        }

        //获取页面详细信息链接指向地址
        protected string Detail_Url(System.Data.DataRow dr, string TheTable)
        {
            // A row whose source_id is not "0" points to another record, and the link is built for
            // that source row instead. Every row passed in needs the columns source_id, site_id,
            // sort_id, static_dir, static_file, lanmu_id, sublanmu_id, id, zdy_url, permissions
            // and html.
            string url = "";
            if (dr["source_id"].ToString() != "0")
            {
                dr = Get_Data("select * from " + TheTable + " where id=" + dr["source_id"].ToString()).Rows[0];
            }

            // A record from another site is first linked through this site's sub-column mapping of
            // its category, when Sort_Url finds one.
            if (dr["site_id"].ToString() != Site_Id.ToString())
            {
                url = Sort_Url(int.Parse(dr["site_id"].ToString()), TheTable, int.Parse(dr["sort_id"].ToString()));
                if (url != "")
                {
                    // Dynamic URLs contain "&" and get "&id=15" appended; static directory URLs
                    // such as "/news/intl" get "/news/intl/index.aspx?id=15".
                    if (url.IndexOf("&") > 0) //非静态情况
                    {
                        url = url + "&id=" + dr["id"].ToString();
                    }
                    else
                    { //静态情况
                        url = url + "/index.aspx?id=" + dr["id"].ToString();

                    }
                }
            }

            // When the record belongs to this site, or no mapping was found, the link comes from
            // the record's own static or dynamic settings.
            if (url == "")
            {
                //栏目详细页URL地址
                url = Detail_Url(int.Parse(dr["site_id"].ToString()), TheTable, dr["static_dir"].ToString(), dr["static_file"].ToString(), dr["lanmu_id"].ToString(), dr["sublanmu_id"].ToString(), dr["id"].ToString(), dr["zdy_url"].ToString(), dr["permissions"].ToString(), dr["html"].ToString());
            }


            return url;
        }

        //获取页面详细信息链接指向地址
        protected string Detail_Url(System.Data.DataRow dr)
        {
            // Same steps as the overload that takes a table name, but it reads and links within
            // Query_Table.
            string url = "";
            if (dr["source_id"].ToString() != "0")
            {
                dr = Get_Data("select * from " + Query_Table + " where id=" + dr["source_id"].ToString()).Rows[0];
            }

            if (dr["site_id"].ToString() != Site_Id.ToString())
            {
                url = Sort_Url(int.Parse(dr["site_id"].ToString()), Query_Table, int.Parse(dr["sort_id"].ToString()));
                if (url != "")
                {
                    if (url.IndexOf("&") > 0) //非静态情况
                    {
                        url = url + "&id=" + dr["id"].ToString();
                    }
                    else
                    { //静态情况
                        url = url + "/index.aspx?id=" + dr["id"].ToString();

                    }
                }
            }

            if (url == "")
            {
                //栏目详细页URL地址
                url = Detail_Url(int.Parse(dr["site_id"].ToString()), Query_Table, dr["static_dir"].ToString(),  dr["static_file"].ToString(), dr["lanmu_id"].ToString(), dr["sublanmu_id"].ToString(), dr["id"].ToString(), dr["zdy_url"].ToString(), dr["permissions"].ToString(), dr["html"].ToString());
            }
            return url;
        }

        //获取页面详细信息链接指向地址
        private string Detail_Url(int Site_Id, string TheTable, string static_dir, string static_file, string main_lanmu_id, string sub_lanmu_id, string id, string zdyurl, string permissions, string html)
        {
            // The Site_Id parameter hides the field, so this.Site_Id is used to compare against
            // the control's own site.
            string url = "";
            if (zdyurl != "") //自定义URL
            {
                url = zdyurl;
            }
            else
            {
                //获取所属站点网站根目录
                if (Site_Id != this.Site_Id)
                {
                    Get_SiteInfo(Site_Id);
                }
                else
                {
                    Site_Url_Prefix = this.Url_Prefix;
                    Site_IsStatic = Is_Static;
                }

                if (Site_IsStatic == 1)
                {//静态
                    // html "2" without permissions points to the generated file: prefix "/",
                    // static_dir "news", an empty static_file and id 15 give "/news/15.html".
                    if (html == "2" && permissions == "")
                    {
                        url = Site_Url_Prefix + (static_dir == "" ? "" : static_dir + "/") + (static_file == "" ? id + ".html" : static_file);
                    }
                    else if (html == "1")
                    {
                        // html "1" uses a per-table detail file, such as "/article/detail_15.html"
                        // for table "article".
                        url = Site_Url_Prefix + TheTable + "/detail_" + id + ".html";
                    }
                    else
                    {
                        // In every other static case, the link goes to the record's sub-column
                        // page with "/index.aspx?id=" appended; the dynamic form is used when the
                        // sub-column row does not exist.
                        System.Data.DataTable sublanmu = Get_Data("select * from pa_sublanmu where id=" + sub_lanmu_id);
                        if (sublanmu.Rows.Count > 0)
                        {
                            System.Data.DataRow dr = sublanmu.Rows[0];
                            url = Sublanmu_Url(int.Parse(dr["site_id"].ToString()), int.Parse(dr["lanmu_id"].ToString()), int.Parse(dr["id"].ToString()), dr["parent_dir"].ToString(), dr["lanmu_dir"].ToString(), dr["sublanmu_dir"].ToString(), "") + "/index.aspx?id=" + id;
                        }
                        else
                        {
                            url = Site_Url_Prefix + "index.aspx?lanmuid=" + main_lanmu_id + "&sublanmuid=" + sub_lanmu_id + "&id=" + id;
                        }
                    }
                }
                else
                {//非静态
                    url = Site_Url_Prefix + "index.aspx?lanmuid=" + main_lanmu_id + "&sublanmuid=" + sub_lanmu_id + "&id=" + id;
                }
            }
            return url;
        }
        
        //获取指定站点的根目录及静态设置
        void Get_SiteInfo(int site_id)
        {
            // Falls back to prefix "/" and a non-static site, and keeps those values when the site
            // row is missing.
            string sql = "select [html],[directory],[domain],[html] from pa_site where id=" + site_id;

            string strdirectory;
            string strurl;

            Site_Url_Prefix = "/";
            Site_IsStatic = 0;

            OleDbCommand cmd = new OleDbCommand(sql, conn);
            OleDbDataReader objRec = cmd.ExecuteReader();

            if (objRec.Read())
            {
                // The html column must hold an integer, because it is parsed here.
                Site_IsStatic = int.Parse(objRec["html"].ToString());
                strdirectory = objRec["directory"].ToString();
                strurl = objRec["domain"].ToString();
                if (strurl != "") //设置了站点域名
                {
                    Site_Url_Prefix = "http://" + strurl.Replace("http://", "") + "/";
                }

                if (strdirectory != "")
                {
                    if (strurl == "")
                    {
                        Site_Url_Prefix = "/" + strdirectory + "/";
                    }
                    else
                    {
                        Site_Url_Prefix = Site_Url_Prefix + strdirectory + "/";
                    }
                }
            }
            objRec.Close();
        }

        //需要提前连接数据库
        protected string Add_KeyLink(string content, int site_id,bool allreplace)
        {
            // With site_id 0 or less, the keywords of all sites are loaded.
            string sql;
            if (site_id > 0)
            {
                sql = "select id,[key],[link] from pa_keylink where site_id=" + site_id;
            }
            else
            {
                sql = "select id,[key],[link] from pa_keylink";
            }
            var keys = new List<string>();
            var links = new List<string>();
            System.Data.OleDb.OleDbCommand cmd = new OleDbCommand(sql, conn);
            OleDbDataReader objRec = cmd.ExecuteReader();
            while (objRec.Read())
            {
                keys.Add(objRec["key"].ToString());
                links.Add(objRec["link"].ToString());
            }
            objRec.Close();

            // Matches runs of text between tags and only keeps runs that are followed by an
            // opening <a or <pre tag, or by the end of the content, without first passing a
            // closing </a> or </pre>. Text inside existing links or pre blocks is therefore never
            // changed. (?in) makes the pattern case-insensitive and captures only named groups.
            Regex AContentRegx = new Regex("(?in)[^<>]+(?=(<(?!/(pre|a))[^<>]*>[^<>]*)*(<(a|pre)\\b|$))");
            int length = 0;
            string temp = string.Empty;
            return AContentRegx.Replace(content, m =>
            {
                temp = m.Value;
                length = temp.Length;
                // Keywords are applied from the last loaded to the first. The keys and links lists
                // are captured by the lambda, so removals carry over to every later text run.
                for (int n = keys.Count - 1; n >= 0; n--)
                {
                    // Anchored at the start, the pattern replaces at most one occurrence of each
                    // keyword per run: the first one that is not inside a complete <a>...</a>.
                    // This stops later keywords from matching inside links inserted for earlier
                    // ones.
                    temp = System.Text.RegularExpressions.Regex.Replace(temp, @"(?is)^((?:(?:(?!" + (System.Text.RegularExpressions.Regex.Escape(keys[n])) + @"|</?a\b).)*<a\b(?:(?!</?a\b).)*</a>)*(?:(?!" + (System.Text.RegularExpressions.Regex.Escape(keys[n])) + @"|</?a\b).)*)(?<tag>" + System.Text.RegularExpressions.Regex.Escape(keys[n]) + ")",
                        "$1<a href=\"" + links[n] + "\" target=\"keylink\">${tag}</a>");
                    // Any replacement makes the text longer, so a change in length shows that a
                    // keyword was linked. Unless allreplace is set, that keyword is then dropped,
                    // so it is linked only once in the whole content.
                    if (length != temp.Length && !allreplace)
                    {
                        keys.Remove(keys[n]);//执行了替换则不再替换，避免重复替换
                        links.Remove(links[n]);
                    }
                    length = temp.Length;
                }
                return temp;
            });
            
        
        }

        protected string SubStr(string Title, int Title_Num, bool HtmlEncode)
        {
            string temp = string.Empty;
            // A limit of 0 returns an empty string.
            if (Title_Num != 0)
            {
                // Characters in the 一–龥 range count as two width units and all others as one.
                System.Text.RegularExpressions.Regex fontReg = new System.Text.RegularExpressions.Regex("[一-龥]+", System.Text.RegularExpressions.RegexOptions.Compiled);
                char[] charArr = Title.ToCharArray();
                System.Text.StringBuilder stb = new System.Text.StringBuilder();// 定义临时变量
                int len = 0;
                for (int zi = 0; zi < charArr.Length; zi++)
                {
                    if (fontReg.IsMatch(charArr[zi].ToString()))
                    {
                        len += 2;
                    }
                    else
                    {
                        len++;
                    }
                    // With limit 5, "ab中文c" counts a=1, b=2, 中=4, 文=6, so it stops at 文 and keeps
                    // "ab中".
                    if (len <= Title_Num)
                    {
                        stb.Append(charArr[zi]);
                    }
                    else
                    {
                        break;
                    }
                }

                // "..." is appended only when something was cut, and it counts toward the encoded
                // text but not toward the limit.
                if (stb.ToString() != Title)
                {
                    stb.Append("...");
                }

                temp = HtmlEncode ? Server.HtmlEncode(stb.ToString()) : stb.ToString();
            }

            return temp;
        }

        /// <summary>
        /// Only CRLF pairs become &lt;br&gt;, so a lone "\n" is kept as it is; every space becomes
        /// &amp;nbsp;.
        /// </summary>
        protected string Ubb(string str)
        {
            string temp;
            string rpc_chars = "\r\n";
            string rpc_res = "<br>";


            if (!string.IsNullOrEmpty(str))
            {
                {
                    str = str.Replace(rpc_chars, rpc_res);

                    str = str.Replace(" ", "&nbsp;");
                }

                temp = str;
            }
            else
            {
                temp = string.Empty;
            }

            return temp;
        }


        /// <summary>
        /// 处理特殊字符
        /// </summary>
        /// <param name="str">搜索关键词</param>
        /// <param name="isFuzzyQuery">是否为模糊查询</param>
        /// <returns>替换后的搜索关键词</returns>
        protected string Sql_Format(string str, bool isFuzzyQuery)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            // Encoding to URL form, dropping "%00" and decoding again removes NUL characters from
            // the keyword.
            str = Server.UrlDecode(Server.UrlEncode(str).Replace("%00", ""));
            // Single quotes are doubled so the keyword can be placed inside a quoted SQL string
            // literal.
            str = str.Replace("'", "''");
            str = str.Replace("\"", "\"");

            // For LIKE searches, wildcard characters are wrapped in brackets so they match
            // literally; for example, "_" becomes "[_]" and "%" becomes "[%]".
            if (isFuzzyQuery)
            {
                str = str.Replace("[]", "[[]]");
                str = str.Replace("[", "[[]");
                str = str.Replace("]", "[]]");
                str = str.Replace("_", "[_]");
                str = str.Replace("%", "[%]");
                str = str.Replace("^", "[^]");
            }

            return str;
        }
        

        //判断是否全是数字
        bool IsNumber(string js_varchar)
        {
            // True only for text that int.TryParse accepts: "12" and "-3" pass, while "5,8",
            // values outside the Int32 range, null and "" fail. Get_Data() relies on "5,8" failing
            // so that it chooses in(...).
            bool Jsbl;
            int i = 0;
            if (!string.IsNullOrEmpty(js_varchar))
            {
                if (int.TryParse(js_varchar, out i))
                {
                    Jsbl = true;
                }
                else
                {
                    Jsbl = false;
                }
            }
            else
            {
                Jsbl = false;
            }
            return Jsbl;
        }
    }
}
