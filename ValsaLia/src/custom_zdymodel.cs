/*
 * Lists and links the records of a user-defined data model stored in an OLE DB database, as a base
 * page for derived pages. Page_Load opens the shared connection. Read_Data then turns query-string
 * options and the model's table name into fields. Get_Data builds SQL from those fields, fetches
 * one page of ids, reloads the full rows for those ids and re-sorts them. A derived page may set
 * Sql_Sort, Sql_Condition or Zt_Id between those two calls to narrow the list, and the URL helpers
 * share the current-site settings that Data_Dbc caches.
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
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;

namespace ValsaLia
{
    public class custom_zdymodel : System.Web.UI.Page
    {
        /// <summary>
        /// Every query helper in this class runs on this connection, so Page_Load must have run
        /// before any of them is called.
        /// </summary>
        protected System.Data.OleDb.OleDbConnection conn;

        public custom_zdymodel() { }

        /// <summary>
        /// Get_PageLinkText sets this to four default labels and then overwrites them in order with
        /// the comma-separated labels from the site settings.
        /// </summary>
        protected string[] APage_LinkText;    //分页标签
        protected int Site_Id;      //站点ID
        protected int PageSize;				//每页显示文章数量
        protected int RecordCount;			//记录总数
        /// <summary>
        /// Set by Get_RecordCount as RecordCount divided by PageSize, rounded up; it is 0 when
        /// there are no records.
        /// </summary>
        protected int PageCount;			//总页数
        /// <summary>
        /// Read from the query string, then clamped by Get_Data to the range 1..PageCount, and to 1
        /// when PageCount is 0.
        /// </summary>
        protected int CurrentPage;			//当前页数

        protected int Sort_Id;      //栏目ID
        protected int Zt_Id;        //专题ID
        protected string Query_Table;	//数据表
        protected string Query_Sql;			//文章列表SQL
        /// <summary>
        /// Both templates hold {pa:...} placeholders that Get_Data replaces in place, so they can
        /// be filled only once per Read_Data call.
        /// </summary>
        protected string Count_Sql;			//文章数统记Sql
        protected string Sql_Site;      //站点Sql
        protected string Sql_Sort;			//文章栏目Sql  
        /// <summary>
        /// May be set by a derived page without a leading "and"; Get_Data adds one when the trimmed
        /// text does not start with it.
        /// </summary>
        protected string Sql_Condition;	//搜索条件Sql  
        /// <summary>
        /// Holds a full "order by ..." clause; Get_Data strips the prefix so the same text can be
        /// used as a DataView sort expression.
        /// </summary>
        protected string Sql_Order;     //排序
        protected string Sort_Ids;      //栏目ID的子栏目组合字符串
        protected string Page_LinkInfo;

        /// <summary>
        /// The *_old pair caches the current site's settings from Data_Dbc; the pair without the
        /// suffix is overwritten on each URL call, either from this cache or by Is_Url_Html for
        /// another site.
        /// </summary>
        private int Is_Html_old;        //当前站点是否静态
        private int Is_Html;            //链接所属站点是否静态
        private string Weburl_old;      //当前站点URL
        private string Weburl;          //链接所属站点URL
        private string Sql_Zt;          //专题Sql
        /// <summary>
        /// Scratch SQL text reused by several helpers; its value matters only within the helper
        /// that sets it.
        /// </summary>
        private string Sql_Share;       //公用Sql

        protected void Page_Load(object sender, EventArgs e)
        {
            // Opens the connection that all later reads and writes in this page share.
            Conn myconn = new Conn();
            conn = myconn.OleDbConn();//连接数据库
        }

        /// <summary>
        /// Must run after Page_Load and before Get_Data, because it sets the table, paging size,
        /// sort order and the SQL templates that Get_Data fills.
        /// </summary>
        protected void Read_Data(int Model_Id)
        {
            #region 获取自定义模型数据表
            // Yields an empty string when no pa_model row matches Model_Id.
            Query_Table = Get_Data("thetable", "select thetable from pa_model where id=" + Model_Id);//表名
            #endregion

            #region 初始化参数
            // Anything that is not an integer, including a missing value or a number too large for
            // int, falls back to page 1; negative numbers pass here and are clamped later in
            // Get_Data.
            if (isnum(Request.QueryString["page"]))
            {
                CurrentPage = int.Parse(Request.QueryString["page"]);            //自定义当前页面页数
            }
            else
            {
                CurrentPage = 1;        //当前页面页数
            }

            if (isnum(Request.QueryString["siteid"]))
            {
                Site_Id = int.Parse(Request.QueryString["siteid"]);   //增加得到站点ID
            }
            else
            {
                Site_Id = 0;
            }
            // The current-site URL cache is loaded only for a positive site id; with no siteid the
            // *_old fields keep their defaults.
            if (Site_Id > 0)
            {
                Data_Dbc(Site_Id);
            }

            if (isnum(Request.QueryString["sortid"]))
            {
                Sort_Id = int.Parse(Request.QueryString["sortid"]);
            }
            else
            {
                Sort_Id = 0;
            }

            Sql_Order = Request.QueryString["sqlorder"];
            if (Sql_Order != null)
            {
                // Spaces are removed before the check, so "price desc" passes as "pricedesc" and
                // becomes "order by price desc". Any comma, dot or bracket fails the check, and
                // the table's default sort is used instead.
                if (IsFileName(Sql_Order.Replace(" ", "")))
                {
                    Sql_Order = "order by " + Request.QueryString["sqlorder"];
                }
                else
                {
                    Sql_Order = null;
                }
            }
            // Reached both when sqlorder is absent and when it was rejected above.
            if (Sql_Order == null)
            {
                Sql_Order = "order by " + Get_DefaultSort(Query_Table);
            }

            // A page size must be a positive integer; "0", "-5" or text all give the default of
            // 20.
            if (isnum(Request.QueryString["pagesize"]) && int.Parse(Request.QueryString["pagesize"]) > 0)
            {
                PageSize = int.Parse(Request.QueryString["pagesize"]);    //自定义每页显示数量
            }
            else
            {
                PageSize = 20;  //每页显示条数 
            }

            //排序Sql语句
            Query_Sql = "select id from {pa:Sql_Table} where checked=1 {pa:Sql_Site} {pa:Sql_Sort} {pa:Sql_Condition} {pa:Sql_Zt} {pa:Sql_Order}";
            // The list query selects only ids so that the paged fetch stays small; Get_ListData
            // later reloads the full rows for just those ids.
            Count_Sql = "select count(id) as co from {pa:Sql_Table} where checked=1 {pa:Sql_Site} {pa:Sql_Sort} {pa:Sql_Condition} {pa:Sql_Zt}";
            #endregion
        }

        /// <summary>
        /// Fills the templates from the current fields, counts the rows, clamps the page, fetches
        /// that page's rows and returns them in Sql_Order order.
        /// </summary>
        protected DataTable Get_Data()
        {
            #region 组合查询语句
            if (Site_Id > 0)
            {
                // Sql_Site is left unset for site id 0; a null value makes Replace below drop the
                // placeholder, so there is no site filter.
                Sql_Site = " and site_id=" + Site_Id;
            }

            //获取栏目 截取Sql子栏目语句
            if (!string.IsNullOrEmpty(Sql_Sort))
            {
                // A caller-supplied sort filter takes priority over Sort_Id; the "and" check is on
                // the trimmed text, so a leading space does not trigger a second "and".
                if (Sql_Sort.Trim().IndexOf("and") != 0)
                {
                    Sql_Sort = "and " + Sql_Sort;
                }
            }
            else if (Query_Table != "pa_alldata")
            {
                // For pa_alldata with no caller-supplied filter, no sort filter is built at all.
                if (Sort_Id == 0)
                {
                    Sql_Sort = "";
                }
                else
                {
                    // For sort 5 with final child sorts 8 and 9 this gives "5,8,9" and an in()
                    // filter; with no children it gives "5", which isnum accepts, so a plain
                    // equality test is used.
                    Sort_Ids = Get_SortIds(Sort_Id);//获取所选栏目及其子栏目ID
                    //没有下级栏目
                    if (isnum(Sort_Ids))
                    {
                        Sql_Sort = " and sort_id=" + Sort_Ids;
                    }
                    else
                    {
                        Sql_Sort = " and sort_id in(" + Sort_Ids + ")";
                    }
                }
            }

            if (!string.IsNullOrEmpty(Sql_Condition) && Sql_Condition.Trim().IndexOf("and") != 0)
            {
                Sql_Condition = "and " + Sql_Condition;
            }

            // Topic ids are stored as a comma-wrapped list, so matching ",<id>," cannot also match
            // a longer id such as 12 when looking for 2.
            if (Zt_Id > 0 && Query_Table != "pa_alldata")
            {
                Sql_Zt = " and iszt=1 and zt_ids like '%," + Zt_Id + ",%'";
            }

            //替换语句
            Query_Sql = Query_Sql.Replace("{pa:Sql_Table}", Query_Table).Replace("{pa:Sql_Site}", Sql_Site).Replace("{pa:Sql_Sort}", Sql_Sort).Replace("{pa:Sql_Condition}", Sql_Condition).Replace("{pa:Sql_Zt}", Sql_Zt).Replace("{pa:Sql_Order}", Sql_Order);
            // Replace with a null value deletes the placeholder, so any unset clause simply
            // disappears from the SQL.
            Count_Sql = Count_Sql.Replace("{pa:Sql_Table}", Query_Table).Replace("{pa:Sql_Site}", Sql_Site).Replace("{pa:Sql_Sort}", Sql_Sort).Replace("{pa:Sql_Condition}", Sql_Condition).Replace("{pa:Sql_Zt}", Sql_Zt);
            #endregion

            #region 获取分页结果集
            // The page labels are loaded before counting, and the count must come before the clamp
            // below because the clamp needs PageCount.
            Get_PageLinkText();
            Get_RecordCount(Count_Sql);
            // With zero records PageCount is 0, so CurrentPage first drops to 0 and the next check
            // lifts it back to 1, giving a start row of 0.
            if (CurrentPage > PageCount)
                CurrentPage = PageCount;
            if (CurrentPage < 1)
                CurrentPage = 1;

            DataSet MyDataSet = new DataSet();
            OleDbDataAdapter MyCommand = new OleDbDataAdapter(Query_Sql, conn);
            // The adapter skips (CurrentPage - 1) * PageSize rows and keeps up to PageSize; for
            // page 3 at size 20 it keeps rows 40 to 59.
            MyCommand.Fill(MyDataSet, (CurrentPage - 1) * PageSize, PageSize, "default");
            #endregion

            #region 根据id集获取数据列表
            MyDataSet = Get_ListData(MyDataSet, Query_Table);

            // The in() reload in Get_ListData returns rows in no guaranteed order, so the view is
            // sorted again with the same clause, for example "id desc".
            MyDataSet.Tables["default"].DefaultView.Sort = Sql_Order.Replace("order by ", "");//重组数据集
            DataTable result = MyDataSet.Tables["default"].DefaultView.ToTable();
            #endregion

            return result;
        }

        /// <summary>根据数据表id集获取数据
        /// 
        /// </summary>
        /// <param name="MyDataSet">原始数据</param>
        /// <param name="thetable">数据表</param>
        /// <returns></returns>
        private DataSet Get_ListData(DataSet MyDataSet, string thetable)
        {

            int Count = 0;      //记录数
            // The list starts with "0" so that in() is never empty; an empty page yields "in(0)".
            string ids = "0";    //数据Id集
            Count = MyDataSet.Tables["default"].Rows.Count;
            for (int i = 0; i < Count; i++)
            {
                DataRow dr = MyDataSet.Tables["default"].Rows[i];
                ids = ids + "," + dr["id"].ToString();
            }
            // Removes the id-only rows so the same "default" table can be refilled with every
            // column of the matching records.
            MyDataSet.Clear();
            string Sql_ALLDATA = "select * from " + thetable + " where id in(" + ids + ")";
            OleDbDataAdapter MyCommand_ALLDATA = new OleDbDataAdapter(Sql_ALLDATA, conn);
            MyCommand_ALLDATA.Fill(MyDataSet, "default");           

            return MyDataSet;
        }

        /// <summary>获取栏目及其最终子栏目ID
        /// 
        /// </summary>
        /// <param name="id">栏目ID</param>
        /// <returns>栏目ID的子栏目组合字符串</returns>
        private string Get_SortIds(int id)
        {
            string Sort_Ids = id.ToString(); //栏目ID的子栏目组合字符串
            // Matches final sorts of the same site and table whose parent_ids contain ",id,"; the
            // requested id itself is always kept first in the result.
            Sql_Share = "select id from pa_sort where site_id=" + Site_Id + " and thetable=? and final_sort=1 and parent_ids like '%," + id + ",%'";
            OleDbCommand myCommand = new OleDbCommand(Sql_Share, conn);     //创建操作命令
            myCommand.Parameters.AddWithValue("@thetable", Query_Table ?? "");

            OleDbDataReader myReader = myCommand.ExecuteReader();//创建只读数据类
            while (myReader.Read())
            {
                Sort_Ids = Sort_Ids + "," + myReader["id"].ToString();
            }
            myReader.Close();

            return Sort_Ids;
        }

        /// <summary>获取总记录数，
        /// 
        /// </summary>
        /// <param name="Sql">SQL</param>
        private void Get_RecordCount(string Sql)
        {
            OleDbCommand sCommand = new OleDbCommand(Sql, conn);//创建操作命令
            OleDbDataReader sReader = sCommand.ExecuteReader();//创建只读数据类
            // The count query returns a single row aliased "co"; the else branch covers a reader
            // that yields no row.
            if (sReader.Read())
            {
                RecordCount = int.Parse(sReader["co"].ToString());
            }
            else
            {
                RecordCount = 0;
            }
            sReader.Close();

            // For 45 records at 20 per page: 45 % 20 = 5, so PageCount = 45 / 20 + 1 = 3.
            if (RecordCount % PageSize == 0)
                PageCount = RecordCount / PageSize;
            else
                PageCount = RecordCount / PageSize + 1;
        }

        /// <summary>获取分页标签样式
        /// 
        /// </summary>
        private void Get_PageLinkText()
        {
            #region 分页标签
            // These defaults stay in effect when no pa_webset row is found.
            APage_LinkText = new string[] { "上页", "无上一页", "下页", "无下一页" };
            string[] LinkText = APage_LinkText;
            if (Site_Id > 0)
            {
                Sql_Share = "select page_linktext,page_linkinfo from pa_webset where site_id=" + Site_Id;
            }
            else
            {
                // With no site id, the settings come from the site listed first by xuhao.
                Sql_Share = "select page_linktext,page_linkinfo from pa_webset where site_id=" + Get_Data("id", "select id from pa_site order by xuhao");
            }
            OleDbCommand myCommand_Webset = new OleDbCommand(Sql_Share, conn);
            OleDbDataReader myReader_Webset = myCommand_Webset.ExecuteReader();
            if (myReader_Webset.Read())
            {
                LinkText = myReader_Webset["page_linktext"].ToString().Split(',');
                Page_LinkInfo = myReader_Webset["page_linkinfo"].ToString();
            }
            myReader_Webset.Close();
            // Each label read from the settings replaces the default at the same position, so a
            // shorter list keeps the remaining defaults.
            for (int i = 0; i < LinkText.Length; i++)
            {
                APage_LinkText[i] = LinkText[i];
            }
            #endregion
        }

        /// <summary>通过sql获取dt
        /// 
        /// </summary>
        protected DataTable Get_Data(string Sql)
        {
            // Returns the filled table named "zdy"; it has no rows when the query matches nothing.
            DataSet MyDataSet = new DataSet();
            OleDbDataAdapter MyCommand = new OleDbDataAdapter(Sql, conn);
            MyCommand.Fill(MyDataSet, "zdy");
            DataTable MyTable = MyDataSet.Tables["zdy"];
            return MyTable;
        }

        /// <summary>通过sql获取数据并读取一个字段
        /// 
        /// </summary>
        protected string Get_Data(string field, string Sql)
        {
            // Reads only the first row; it returns an empty string when there is none.
            string RStr = "";
            OleDbCommand myCommand = new OleDbCommand(Sql, conn);//创建操作命令
            OleDbDataReader myReader = myCommand.ExecuteReader();//创建只读数据类
            if (myReader.Read())
            {
                RStr = myReader[field].ToString();
            }
            myReader.Close();
            return RStr;
        }

        /// <summary>获取Value所对应的显示值
        /// 
        /// </summary>        
        protected string Get_FiledTxt(string f_value, string field, string table)
        {
            string filed_value = "";

            string return_txt = "";
            // The field's items text holds one option per line, written either as "value,text" or
            // as a bare value.
            string FieldTxt_Sql = "select items from pa_field where [field]=? and thetable=?";
            OleDbCommand myCommand = new OleDbCommand(FieldTxt_Sql, conn);
            myCommand.Parameters.AddWithValue("@field", field ?? "");
            myCommand.Parameters.AddWithValue("@thetable", table ?? "");
            OleDbDataReader myReader = myCommand.ExecuteReader();//创建只读数据类
            if (myReader.Read())
                filed_value = myReader["items"].ToString();
            myReader.Close();
            string[] filed;

            if (filed_value != "")
            {
                // Line breaks are turned into "|" so that both line breaks and "|" separate
                // options.
                filed = filed_value.Replace("\r\n", "|").Split('|');//替换换行，为分割作准备
            }
            else
            {
                return return_txt;
            }

            string[] field_Values = new string[2];
            for (int i = 0; i < filed.Length; i++)
            {
                // An option with exactly one comma is split into value and label. Any other option
                // is used as both; for items "1,Red\r\n2,Blue" and f_value "2" the result is
                // "Blue".
                if (filed[i].Split(',').Length == 2)
                {
                    field_Values = filed[i].Split(',');
                }
                else
                {
                    field_Values[0] = filed[i];
                    field_Values[1] = filed[i];
                }
                // The first matching option wins; when nothing matches, the result is an empty
                // string.
                if (f_value == field_Values[0])
                {
                    return_txt = field_Values[1];
                    break;
                }
            }
            return return_txt;
        }

        /// <summary>根据Sql执行插入、修改操作。
        /// </summary>
        /// <param name="Sql">SQL</param>
        protected void Update_Data(string Sql)
        {
            // Runs the statement as given and discards the affected-row count.
            OleDbCommand myCommand = new OleDbCommand(Sql, conn);
            myCommand.ExecuteNonQuery();
        }

        /// <summary>获取指定内容相关文件数据
        /// 
        /// </summary>
        /// <param name="Table">表名</param>
        /// <param name="Field">字段名</param>
        /// <param name="Id">内容Id</param>
        /// <returns>DataTable</returns>
        protected DataTable Get_File(string Table, string Field, int Id)//加表名，字段名，内容Id参数过滤文件
        {
            // Only the record id is placed in the text; the table and field names are bound in
            // order as the two "?" parameters.
            Sql_Share = "select id,[title],[url],[thumbnail],[point],[downloads],[introduction],[permissions],[filesize],[thedate] from pa_file where thetable=? and field=? and detail_id=" + Id + " order by xuhao";
            OleDbCommand myCommand = new OleDbCommand(Sql_Share, conn);
            myCommand.Parameters.AddWithValue("@thetable", Table ?? "");
            myCommand.Parameters.AddWithValue("@field", Field ?? "");
            DataSet MyDataSet = new DataSet();
            OleDbDataAdapter MyCommand = new OleDbDataAdapter(myCommand);
            MyCommand.Fill(MyDataSet, "zdy");
            DataTable MyTable_Nav = MyDataSet.Tables["zdy"];
            return MyTable_Nav;
        }

        /// <summary>获取指定内容相关的回复
        /// 
        /// </summary>
        /// <param name="Table">表名</param>
        /// <param name="Id">内容Id</param>
        /// <returns>DataTable</returns>
        protected DataTable Get_Reply(string Table, int Id)
        {
            // Returns the record's replies oldest first.
            Sql_Share = "select [site_id],[id],[reply],[username],[truename],[department],[thedate] from pa_reply where thetable=? and detail_id=" + Id + " order by thedate";
            OleDbCommand myCommand = new OleDbCommand(Sql_Share, conn);
            myCommand.Parameters.AddWithValue("@thetable", Table ?? "");
            DataSet MyDataSet = new DataSet();
            OleDbDataAdapter MyCommand = new OleDbDataAdapter(myCommand);
            MyCommand.Fill(MyDataSet, "zdy");
            DataTable MyTable_Nav = MyDataSet.Tables["zdy"];
            return MyTable_Nav;
        }

        /// <summary>获取自定义数据表的排序语句
        /// 
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private string Get_DefaultSort(string table)
        {
            string RStr;
            string order = "";
            Sql_Share = "select default_sort from pa_table where thetable=?";
            OleDbCommand myCommand = new OleDbCommand(Sql_Share, conn);//创建操作命令
            myCommand.Parameters.AddWithValue("@thetable", table ?? "");
            OleDbDataReader myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                order = myReader["default_sort"].ToString();
            }
            myReader.Close();

            // An empty or missing default_sort falls back to "id desc".
            if (order == "")
            {
                order = "id desc";
            }
            RStr = order;
            return RStr;
        }

        /// <summary>获取页码跳转URL
        /// 
        /// </summary>
        /// <param name="Page">当前页数</param>
        /// <returns>string</returns>
        protected string GoPage(int Page)
        {
            string RStr = Request.RawUrl;
            // Without a page parameter, "page=1" is appended first, after "&" or "?" as the URL
            // needs, so that the regex below always has something to rewrite.
            bool hasPage = RStr.IndexOf("page=") >= 0;
            if (!hasPage)
            {
                if (RStr.IndexOf("?") >= 0)
                {
                    RStr = RStr + "&page=1";
                }
                else
                {
                    RStr = RStr + "?page=1";
                }
            }
            // Every "page=<digits>" is rewritten, ignoring case; for example "/list.aspx?sortid=3"
            // with Page 4 becomes "/list.aspx?sortid=3&page=4".
            RStr = System.Text.RegularExpressions.Regex.Replace(RStr, @"page=\d+", "page=" + Page, RegexOptions.IgnoreCase);
            return RStr;
        }

        /// <summary>智能化生成栏目URL
        /// 
        /// </summary>
        /// <param name="SiteId">栏目所属站点ID</param>
        /// <param name="Lanmu_Id">栏目ID</param>
        /// <param name="Lanmu_dir">栏目文件夹路径</param>
        /// <param name="Lanmu_File">栏目页面文件路径</param>        
        /// <param name="zdyurl">自定义URL</param>
        /// <returns>栏目链接URL</returns>
        protected string Lanmu_Url(int SiteId, int Lanmu_Id, string Lanmu_dir, string Lanmu_File, string zdyurl)
        {
            string Str = string.Empty;
            // A custom URL wins over any built path.
            if (zdyurl != "")
            {
                Str = zdyurl;
            }
            else
            {
                // Links to the current site reuse the settings Data_Dbc cached; links to another
                // site query pa_site again through Is_Url_Html.
                if (Site_Id == SiteId)
                {
                    Weburl = Weburl_old;
                    Is_Html = Is_Html_old;
                }
                else
                {
                    Is_Url_Html(SiteId);
                }
                // Static sites link to the folder and file; for example Weburl "/", dir "news" and
                // file "index.html" give "/news/index.html". Dynamic sites get an index.aspx query
                // instead.
                if (Is_Html == 1)
                {
                    Str = Weburl + (Lanmu_dir == "" ? "" : Lanmu_dir + "/") + Lanmu_File;
                }
                else
                {
                    Str = Weburl + "index.aspx?lanmuid=" + Lanmu_Id;
                }
            }
            return Str;
        }


        /// <summary>智能化生成子栏目URL
        /// 
        /// </summary>
        /// <param name="SiteId">栏目所属站点ID</param>
        /// <param name="Lanmu_Id">栏目ID</param>
        /// <param name="SubLanmu_Id">子栏目ID</param>
        /// <param name="Parent_Dir">子栏目父目录</param>
        /// <param name="Lanmu_dir">栏目文件夹路径</param>
        /// <param name="Sublanmu_Dir">子栏目文件夹路径</param>
        /// <param name="zdyurl">自定义URL</param>        
        /// <returns>栏目链接URL</returns>
        protected string Sublanmu_Url(int SiteId, int Lanmu_Id, int SubLanmu_Id, string Parent_Dir, string Lanmu_dir, string Sublanmu_Dir, string zdyurl)
        {
            string Str = string.Empty;
            if (zdyurl != "")
            {
                Str = zdyurl;
            }
            else
            {
                if (Site_Id == SiteId)
                {
                    Weburl = Weburl_old;
                    Is_Html = Is_Html_old;
                }
                else
                {
                    Is_Url_Html(SiteId);
                }
                if (Is_Html == 1)
                {
                    // Joins the base URL with the column, parent and sub-column folders; for
                    // example "/site/" + "news/" + "local" gives "/site/news/local".
                    Str = Weburl + (Lanmu_dir == "" ? "" : Lanmu_dir + "/") + (Parent_Dir == "" ? "" : "/" + Parent_Dir) + Sublanmu_Dir;
                    int Start = Str.StartsWith("http://") ? 7 : 0;
                    Str = Str.Substring(0, Start) + Str.Substring(Start).Replace("//", "/");
                }
                else
                {
                    Str = Weburl + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + SubLanmu_Id;
                }
            }
            return Str;
        }

        /// <summary>获取栏目名称
        /// 
        /// </summary>
        /// <param name="sortid">栏目ID</param>
        /// <returns>栏目名称</returns>
        protected string Sort_Name(int sortid)
        {
            string RStr = "";
            // Returns an empty string for an unknown sort id.
            Sql_Share = "select sort_name from pa_sort where id=" + sortid;
            OleDbCommand myCommand = new OleDbCommand(Sql_Share, conn);//创建操作命令
            OleDbDataReader myReader = myCommand.ExecuteReader();//创建只读数据类
            if (myReader.Read())
            {
                RStr = myReader["sort_name"].ToString();
            }
            myReader.Close();
            return RStr;
        }

        /// <summary>获取栏目链接
        /// 
        /// </summary>
        /// <param name="DataSiteId">数据前端站点Id</param>
        /// <param name="TheTable">栏目类型，对应数据表名</param>
        /// <param name="Sort_Id">栏目Id</param>
        protected string Sort_Url(int DataSiteId, string TheTable, int Sort_Id)
        {
            // Str1 starts as "0" so that a missing sort row leaves no ancestor to try.
            string Str = "", Str1 = "0";

            //检查栏目对应的独立子栏目
            OleDbCommand myCommand = new OleDbCommand("select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1 and sort_id=" + Sort_Id + " and thetable=?", conn);
            myCommand.Parameters.AddWithValue("@thetable", TheTable ?? "");
            OleDbDataReader myReader = myCommand.ExecuteReader();//创建只读数据类
            if (myReader.Read())
            {
                Str = Sublanmu_Url(Site_Id, int.Parse(myReader["lanmu_id"].ToString()), int.Parse(myReader["id"].ToString()), myReader["parent_dir"].ToString(), myReader["lanmu_dir"].ToString(), myReader["sublanmu_dir"].ToString(), myReader["zdy_url"].ToString());
            }
            myReader.Close();

            // Second step: walks the sort's ancestors from the nearest to the farthest.
            if (Str == "")
            {
                //从最近的上级栏目开始查找对应的独立子栏目
                myCommand = new OleDbCommand("select parent_ids from pa_sort where id=" + Sort_Id, conn);
                myReader = myCommand.ExecuteReader();//创建只读数据类
                if (myReader.Read())
                {
                    Str1 = myReader["parent_ids"].ToString();
                }
                myReader.Close();

                string[] SortIds = Str1.Split(',');
                int SortIds_Num = SortIds.Length;
                for (int i = 0; i < SortIds_Num; i++)
                {
                    // Reading from the end reverses parent_ids; ",0,3,7," splits into "", "0",
                    // "3", "7", "" and is tried as 7, then 3, with blanks and the root 0 skipped.
                    string Str2 = SortIds[SortIds_Num - i - 1];
                    if (Str2 == "" || Str2 == "0")
                    {
                        continue;
                    }
                    myCommand = new OleDbCommand("select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1 and sort_id=" + int.Parse(Str2) + " and thetable=?", conn);
                    myCommand.Parameters.AddWithValue("@thetable", TheTable ?? "");
                    myReader = myCommand.ExecuteReader();//创建只读数据类
                    if (myReader.Read())
                    {
                        Str = Sublanmu_Url(Site_Id, int.Parse(myReader["lanmu_id"].ToString()), int.Parse(myReader["id"].ToString()), myReader["parent_dir"].ToString(), myReader["lanmu_dir"].ToString(), myReader["sublanmu_dir"].ToString(), myReader["zdy_url"].ToString());
                        myReader.Close();
                        break;
                    }
                    myReader.Close();
                }
            }

            // Last step: a sub-column bound to the whole table (sort_id 0); if this fails too, an
            // empty string is returned.
            if (Str == "")
            {
                //检查整个数据表对应的独立子栏目
                myCommand = new OleDbCommand("select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1  and sort_id=0 and thetable=?", conn);
                myCommand.Parameters.AddWithValue("@thetable", TheTable ?? "");
                myReader = myCommand.ExecuteReader();//创建只读数据类
                if (myReader.Read())
                {
                    Str = Sublanmu_Url(Site_Id, int.Parse(myReader["lanmu_id"].ToString()), int.Parse(myReader["id"].ToString()), myReader["parent_dir"].ToString(), myReader["lanmu_dir"].ToString(), myReader["sublanmu_dir"].ToString(), myReader["zdy_url"].ToString());
                }
                myReader.Close();
            }

            return Str;            
        }

        /// <summary>
        /// 获取指定数据的URL
        /// </summary>
        /// <param name="dr">数据行</param>
        /// <param name="TheTable">数据表</param>
        /// <returns></returns>
        protected string Detail_Url(System.Data.DataRow dr,string TheTable)
        {
            string Str = "";            

            // A nonzero source_id marks a copied record, whose URL is built from the original row
            // in the same table.
            if(dr["source_id"].ToString() != "0")
            {
                //如果是调用数据则读取原始数据
                dr = Get_Data("select * from " + TheTable + " where id=" + dr["source_id"].ToString()).Rows[0];
            }

            // Records from another site are first routed through a sub-column of the current site
            // that shows that site's data.
            if (dr["site_id"].ToString() != Site_Id.ToString())
            {
                Str = Sort_Url(int.Parse(dr["site_id"].ToString()), TheTable, int.Parse(dr["sort_id"].ToString()));
                if (Str != "")
                {
                    // A URL with "&" already carries a query string, so the id is appended as
                    // another parameter; otherwise it is treated as a folder and given index.aspx.
                    if (Str.IndexOf("&") > 0)
                    {
                        Str += "&id=" + dr["id"].ToString();
                    }
                    else
                    {
                        Str += "/index.aspx?id=" + dr["id"].ToString();
                    }
                }
            }

            // Used when the record belongs to this site or no sub-column matched.
            if (Str == "")
            {
                Str = Html_Url(int.Parse(dr["site_id"].ToString()), TheTable, dr["static_dir"].ToString(), dr["static_file"].ToString(), dr["lanmu_id"].ToString(), dr["sublanmu_id"].ToString(), dr["id"].ToString(), dr["zdy_url"].ToString(), dr["permissions"].ToString(), dr["html"].ToString());
            }
            return Str;
        }

        /// <summary>
        /// 获取指定数据的URL
        /// </summary>
        /// <param name="dr">数据行</param>
        /// <returns></returns>
        protected string Detail_Url(System.Data.DataRow dr)
        {
            // Same steps as the overload above, but it reads the table from Query_Table, so
            // Read_Data must have run first.
            string Str = "";
            if (dr["source_id"].ToString() != "0")
            {
                //如果是调用数据则读取原始数据
                dr = Get_Data("select * from " + Query_Table + " where id=" + dr["source_id"].ToString()).Rows[0];
            }

            if (dr["site_id"].ToString() != Site_Id.ToString())
            {
                Str = Sort_Url(int.Parse(dr["site_id"].ToString()), Query_Table, int.Parse(dr["sort_id"].ToString()));
                if (Str != "")
                {
                    if (Str.IndexOf("&") > 0)
                    {
                        Str += "&id=" + dr["id"].ToString();
                    }
                    else
                    {
                        Str += "/index.aspx?id=" + dr["id"].ToString();
                    }
                }
            }

            if (Str == "")
            {
                Str = Html_Url(int.Parse(dr["site_id"].ToString()), Query_Table, dr["static_dir"].ToString(), dr["static_file"].ToString(), dr["lanmu_id"].ToString(), dr["sublanmu_id"].ToString(), dr["id"].ToString(), dr["zdy_url"].ToString(), dr["permissions"].ToString(), dr["html"].ToString());
            }
            return Str;
        }

        /// <summary>智能化生成内容URL
        /// 
        /// </summary>
        /// <param name="Siteid">内容所属站点ID</param>
        /// <param name="Query_Table">数据表</param>
        /// <param name="Static_Dir">静态文件夹路径</param>
        /// <param name="Static_File">静态文件路径</param>        
        /// <param name="Lanmu_Id">栏目ID</param>
        /// <param name="Sublanmu_Id">子栏目ID</param>
        /// <param name="Id">内容ID</param>
        /// <param name="Zdy_Url">自定义URL</param>
        /// <param name="Permissions">浏览权限</param>
        /// <param name="Html">内容生成方式</param>
        /// <returns>链接URL</returns>
        private string Html_Url(int Siteid,string Query_Table, string Static_Dir,string Static_File,string Lanmu_Id,string Sublanmu_Id, string Id, string Zdy_Url,string Permissions,string Html)
        {
            string Str;
            // A custom URL on the record wins over every generated form.
            if (Zdy_Url != "")
            {
                Str = Zdy_Url;
            }
            else
            {
                if (Site_Id == Siteid)
                {
                    Weburl = Weburl_old;
                    Is_Html = Is_Html_old;
                }
                else
                {
                    Is_Url_Html(Siteid);
                }

                if (Is_Html == 1)
                {
                    // Html "2" with no view permissions links the generated file; for example
                    // Weburl "/", dir "news", no file and Id "15" give "/news/15.html".
                    if (Html == "2" && Permissions == "")
                    {
                        Str = Weburl + (Static_Dir == "" ? "" : Static_Dir + "/") + (Static_File == "" ? Id + ".html" : Static_File);
                    }
                    else if (Html == "1")
                    {
                        // Html "1" gives the table's detail file, such as "/books/detail_15.html"
                        // for table "books".
                        string[] Str1 = new string[5];
                        Str1[0] = Weburl;
                        Str1[1] = Query_Table;
                        Str1[2] = "/detail_";
                        Str1[3] = Id;
                        Str1[4] = ".html";
                        Str = Str1[0] + Str1[1] + Str1[2] + Str1[3] + Str1[4];
                    }
                    else
                    {
                        // Other modes link through the record's sub-column page; for an unknown
                        // sub-column they fall back to the dynamic query URL.
                        DataTable MyTable_Sort = Get_Data("select * from pa_sublanmu where id=" + Sublanmu_Id);
                        if (MyTable_Sort.Rows.Count > 0)
                        {
                            DataRow dr = MyTable_Sort.Rows[0];
                            Str = Sublanmu_Url(int.Parse(dr["site_id"].ToString()), int.Parse(dr["lanmu_id"].ToString()), int.Parse(dr["id"].ToString()), dr["parent_dir"].ToString(), dr["lanmu_dir"].ToString(), dr["sublanmu_dir"].ToString(), "") + "/index.aspx?id=" + Id;
                        }
                        else
                        {
                            Str = Weburl + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + Sublanmu_Id + "&id=" + Id;
                        }
                    }
                }
                else//动态
                {
                    // On dynamic sites the column, sub-column and id always go in the query
                    // string.
                    Str = Weburl + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + Sublanmu_Id + "&id=" + Id;
                }
            }
            return Str;
        }

        /// <summary>读取指定站点的URL和静态配置
        /// 
        /// </summary>
        /// <param name="id">站点ID</param>
        private void Is_Url_Html(int id)
        {
            // Defaults used when the site row is missing: root-relative links and dynamic mode.
            Weburl = "/";
            Is_Html = 0;
            string Sql_CL_Site = "select [html],[directory],[domain],[html] from pa_site where id=" + id;
            OleDbCommand myCommand_CL_Site = new OleDbCommand(Sql_CL_Site, conn);
            OleDbDataReader myReader_CL_Site = myCommand_CL_Site.ExecuteReader();
            if (myReader_CL_Site.Read())
            {
                Is_Html = int.Parse(myReader_CL_Site["html"].ToString());
                string DirName = myReader_CL_Site["directory"].ToString();
                string domain = myReader_CL_Site["domain"].ToString();
                if (domain != "")
                {
                    Weburl = "http://" + domain.Replace("http://","") +"/";
                }
                // A directory is appended to the domain when there is one; otherwise it becomes a
                // root-relative path such as "/cn/".
                if (DirName != "")//如果站点建立在不同的文件夹里面
                {
                    if (domain == "")
                    {
                        Weburl = "/" + DirName + "/";
                    }
                    else
                    {
                        Weburl = Weburl + DirName + "/";
                    }
                }
            }
            myReader_CL_Site.Close();
        }

        /// <summary>读取当前站点的URL和静态配置
        /// 
        /// </summary>
        /// <param name="SId">站点ID</param>
        private void Data_Dbc(int SId)
        {
            #region 读取当前站点配置信息
            // Same steps as Is_Url_Html, but the results go into the *_old cache for the page's
            // own site.
            Weburl_old = "/";
            Is_Html_old = 0;
            string Sql_Site_Url = "select [html],[directory],[domain],[html] from pa_site where id=" + SId;
            OleDbCommand myCommand_Site = new OleDbCommand(Sql_Site_Url, conn);
            OleDbDataReader myReader_Site = myCommand_Site.ExecuteReader();
            if (myReader_Site.Read())
            {
                Is_Html_old = int.Parse(myReader_Site["html"].ToString());
                string DirName = myReader_Site["directory"].ToString();
                string domain = myReader_Site["domain"].ToString();
                if (domain != "")
                {
                    Weburl_old = "http://" + domain.Replace("http://", "") + "/";
                }
                if (DirName != "")//如果站点建立在不同的文件夹里面
                {
                    if (domain == "")
                    {
                        Weburl_old = "/" + DirName + "/";
                    }
                    else
                    {
                        Weburl_old = Weburl_old + DirName + "/";
                    }
                }
            }
            myReader_Site.Close();
            #endregion
        }

        /// <summary>添加关键词链接
        /// 
        /// </summary>
        /// <param name="content">待处理内容</param>
        /// <param name="site_id">指定关键词所属站,为0表示为所有网站应用</param>
        /// <param name="allreplace">全部替换或仅替换第一个</param>
        /// <returns>string 替换后的内容</returns>
        protected string Add_KeyLink(string content,int site_id,bool allreplace)
        {
            //使用正则表达式替换内容
            string pattern = "(?in)[^<>]+(?=(<(?!/(pre|a))[^<>]*>[^<>]*)*(<(a|pre)\\b|$))";
            OleDbDataReader myReader = null;
            string temp = string.Empty;

            // The pattern matches runs of text outside tags that are followed by closing tags only
            // until an opening <a> or <pre> or the end, so text inside links and pre blocks is
            // left alone.
            KeyLink keyLink = new KeyLink();
            keyLink.allreplace = allreplace;
            // A positive site id limits the keywords to that site; 0 or below loads keywords for
            // every site.
            if (site_id > 0)
            {
                Sql_Share = "select id,[key],[link] from pa_keylink where site_id=" + site_id;
            }
            else
            {
                Sql_Share = "select id,[key],[link] from pa_keylink";
            }
            keyLink.keys = new List<string>();
            keyLink.links = new List<string>();
            OleDbCommand myCommand = new OleDbCommand(Sql_Share, conn);
            myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                keyLink.keys.Add(myReader["key"].ToString());
                keyLink.links.Add(myReader["link"].ToString());
            }
            myReader.Close();

            keyLink.length = 0;
            keyLink.temp = string.Empty;
            // One KeyLink instance handles every text run, so keywords removed after their first
            // use stay removed for the rest of the content.
            temp = Regex.Replace(content, pattern, new MatchEvaluator(keyLink.Replace_Key));//替换过程
            return temp;
        }

        /// <summary>内容截断并添加省略号
        /// 
        /// </summary>
        /// <param name="Title">内容</param>
        /// <param name="Title_Num">截断长度</param>
        /// <param name="HtmlEncode">转化HTML</param>
        /// <returns></returns>
        protected string SubStr(string Title, int Title_Num, bool HtmlEncode)
        {
            String Title_Temp;
            // A limit of 0 returns an empty string, even when the text is empty.
            if (Title_Num == 0)
            {
                return "";
            }
            // Characters in this CJK range count as two units and all others as one.
            Regex regex = new Regex("[一-龥]+", RegexOptions.Compiled);
            char[] c = Title.ToCharArray();
            StringBuilder sb = new StringBuilder();
            int i = 0;
            for (int j = 0; j < c.Length; j++)
            {
                if (regex.IsMatch(c[j].ToString()))
                {
                    i += 2;
                }
                else
                {
                    i += 1;
                }
                // For "ab中文" with limit 4: a=1, b=2, 中=4 is kept, 文=6 stops the loop, giving
                // "ab中...".
                if (i <= Title_Num)
                {
                    sb.Append(c[j]);
                }
                else
                {
                    break;
                }
            }

            // The ellipsis is added only when something was cut.
            if (sb.ToString() != Title)//内容被截断则添加省略号
            {
                sb.Append("...");
            }
            // Encoding runs after the ellipsis is added, so it applies to the whole result.
            if (HtmlEncode)
            {
                Title_Temp = Server.HtmlEncode(sb.ToString());
            }
            else
            {
                Title_Temp = sb.ToString();
            }
            return Title_Temp;
        }

        /// <summary>普通UBB代码支持
        /// 
        /// </summary>
        /// <param name="str">内容</param>
        /// <returns>string</returns>
        protected string Ubb(string str)
        {
            // Null or empty input returns an empty string; otherwise line breaks become <br> and
            // each space becomes &nbsp;.
            if (!String.IsNullOrEmpty(str))
            {
                //替换回车换行符为HTML换行符   
                str = str.Replace("\r\n", "<br>");
                //替换空格为HTML空格   
                str = str.Replace(" ", "&nbsp;");
                return str;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>Sql字符串处理
        /// 
        /// </summary>
        /// <param name="str">内容</param>
        /// <param name="isFuzzyQuery">是否模糊查询</param>
        /// <returns>string</returns>
        protected string Sql_Format(string str, bool isFuzzyQuery)
        {
            if (!String.IsNullOrEmpty(str))
            {
                // The round trip through URL encoding removes NUL characters, which encode as
                // "%00".
                str = Server.UrlDecode(Server.UrlEncode(str).Replace("%00", ""));//防止%00截断攻击
                //对单引号的处理   
                str = str.Replace("'", "''");
                //对双引号的处理   
                str = str.Replace("\"", "\"");

                // For LIKE searches, wildcard characters are wrapped in brackets so they match
                // literally, for example "50%" becomes "50[%]".
                if (isFuzzyQuery)
                {
                    //sql特殊字符"[]"，"["，"]"，"_"，%，^为转义符[]]，[[]，[]]，[_]，[%]，[^]。

                    str = str.Replace("[]", "[[]]");   //四个中括号必须写前面    
                    str = str.Replace("[", "[[]");     // "["，"]"，"_"，%，^的过滤必须写在双引号的位置之后   
                    str = str.Replace("]", "[]]");     //(双引号的处理会增加[],[[]中的"]"字符，也需要处理)   
                    str = str.Replace("_", "[_]");
                    str = str.Replace("%", "[%]");
                    str = str.Replace("^", "[^]");
                }
            }
            else
            {
                return string.Empty;
            }
            return str;
        }

        /// <summary>判断文件名是否合法（只包含26个大小写英文字母，阿拉伯数字，下划线）
        /// 
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool IsFileName(string fileName)
        {
            bool bret;
            if (!string.IsNullOrEmpty(fileName))
            {
                // Letters are checked after lowercasing, so upper case passes; an empty name is
                // rejected.
                string ss = "abcdefghijklmnopqrstuvwxyz0123456789_";//是文件名中允许出现的所有字符  
                string sl = fileName.ToLower();//小写

                for (int i = 0; i < sl.Length; i++)
                {
                    if (ss.IndexOf(sl[i]) == -1)//不属于合法文件名之列     
                    {
                        bret = false;
                        return bret;
                    }
                }
                bret = true;
            }
            else
            {
                bret = false;
            }
            return bret;
        }

        /// <summary>判断Request.QueryString是否是数字，如index.aspx?id="1"
        /// 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool isnum(string value)
        {
            bool bret;
            if (!string.IsNullOrEmpty(value))
            {
                int i;
                // Accepts anything int.TryParse accepts, including signs such as "-3"; values
                // outside the int range fail.
                bret = int.TryParse(value, out i);
            }
            else
            {
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Carries the keyword state across the MatchEvaluator calls of one Add_KeyLink run.
        /// </summary>
        private sealed class KeyLink
        {
            /// <summary>
            /// keys and links are parallel lists; index i in one always pairs with index i in the
            /// other.
            /// </summary>
            public List<string> keys;
            public List<string> links;
            /// <summary>
            /// Holds the text length before each keyword pass; a changed length shows that the pass
            /// inserted a link.
            /// </summary>
            public int length;
            public string temp;
            public bool allreplace;

            public string Replace_Key(Match m)
            {
                temp = m.Value;
                length = temp.Length;
                // Runs from the last key to the first, so RemoveAt(i) never shifts a key that has
                // not been tried yet.
                for (int i = keys.Count - 1; i >= 0; i--)
                {
                    // The ^-anchored pattern skips whole <a>...</a> elements, including links
                    // added by earlier keys, and links only the first remaining occurrence of the
                    // key in this run, ignoring case.
                    temp = Regex.Replace(temp,
                        @"(?is)^((?:(?:(?!" + Regex.Escape(keys[i]) + @"|</?a\b).)*<a\b(?:(?!</?a\b).)*</a>)*(?:(?!" + Regex.Escape(keys[i]) + "|</?a\\b).)*)(?<tag>" + Regex.Escape(keys[i]) + ")",
                        "$1" + "<a href=\"" + links[i] + "\" class=\"keylink\" target=\"_blank\">${tag}</a>");

                    //仅替换第一个时，已替换的关键词不再使用
                    if (length != temp.Length && !allreplace)
                    {
                        // When only first occurrences are wanted, a key that produced a link is
                        // dropped together with its link, so later text runs do not link it again.
                        keys.RemoveAt(i);
                        links.RemoveAt(i);
                    }
                    length = temp.Length;
                }
                // Each text run can thus get at most one link per key; allreplace only keeps keys
                // active for later runs.
                return temp;
            }
        }
    }
}
