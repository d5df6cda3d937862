/*
 * A web user control that loads a list of records for one navigation block from an OLE DB database
 * and supplies helpers that turn those rows into trimmed titles, links and looked-up text.
 * Page_Load opens the shared connection and takes one of two paths: it uses the settings already
 * pushed in through the setter properties, or it reads them from the pa_nav row named by NavId.
 * Either path leaves a SELECT template with {pa:...} placeholders in Query_Sql. Get_Data() fills
 * those placeholders, fetches the matching ids and then the full rows. The URL helpers share
 * currentUrlPrefix and currentIsStatic, which each call resets for the site it is building a link
 * for.
 */
namespace ValsaLia
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Text;
    using System.Text.RegularExpressions;

    public class nav_zdymodel : System.Web.UI.UserControl
    {
        /// <summary>
        /// The single connection every query in this control runs on; Page_Load opens it and closes
        /// it again at the end.
        /// </summary>
        protected OleDbConnection conn;
        protected string Sort_Ids;
        protected string Nav_Id;
        protected string TitlePic_Size;
        protected string Target;
        protected string Nav_title;
        protected string More_Url;
        protected string Nav_Header;
        protected string Query_Table;
        protected string Nav_ClassName;
        protected string Nav_box_style;
        protected string Nav_titlebox_style;
        protected string Nav_title_style;
        protected string Nav_more_style;
        protected string Nav_content_style;
        /// <summary>
        /// SELECT template whose {pa:...} placeholders are filled by Get_Data(); after that call it
        /// holds the finished query.
        /// </summary>
        protected string Query_Sql;
        protected string Sql_Sort;
        protected string Sql_Condition;
        protected string Sql_Order;
        /// <summary>
        /// Prefix for links into the control's own site: given by the UrlPrefix setter, or rebuilt
        /// by Load_Site on the property path.
        /// </summary>
        private string urlPrefix;
        /// <summary>
        /// Scratch prefix and static flag for the site of the link being built, rewritten at the
        /// start of each URL helper call.
        /// </summary>
        private string currentUrlPrefix;
        private string titlePicWidth;
        private string titlePicHeight;
        private string sqlText;
        private string language;
        private string sqlSite;
        private string sqlZt;
        protected int Site_Id;
        protected int Sort_Id;
        protected int Zt_Id;
        protected int Title_Num;
        protected int Zdy_Tag;
        protected int CleanContainer;
        /// <summary>
        /// A value of 1 selects static file paths in the URL helpers; any other value selects
        /// index.aspx query-string links.
        /// </summary>
        private int isStatic;
        private int currentIsStatic;
        private int tagSiteId;
        private int showNum;

        public int SiteId
        {
            set { Site_Id = value; }
        }

        public int TagSiteId
        {
            set { tagSiteId = value; }
        }

        public string Language
        {
            get { return language; }
            set { language = value; }
        }

        public string UrlPrefix
        {
            set { urlPrefix = value; }
        }

        public string NavId
        {
            set { Nav_Id = value; }
        }

        public int IsStatic
        {
            set { isStatic = value; }
        }

        public int ZdyTag
        {
            set { Zdy_Tag = value; }
        }

        public int TagSortId
        {
            set { Sort_Id = value; }
        }

        public int TagZtId
        {
            set { Zt_Id = value; }
        }

        public string TagTable
        {
            set { Query_Table = value; }
        }

        public string TitlePicWidth
        {
            set { titlePicWidth = value; }
        }

        public string TitlePicHeight
        {
            set { titlePicHeight = value; }
        }

        public int TitleNum
        {
            set { Title_Num = value; }
        }

        public int ShowNum
        {
            set { showNum = value; }
        }

        public string TheTarget
        {
            set { Target = value; }
        }

        public string SqlOrder
        {
            set { Sql_Order = value; }
        }

        public string SqlCondition
        {
            set { Sql_Condition = value; }
        }

        /// <summary>
        /// Opens the connection, picks the settings source and builds the query template; no rows
        /// are fetched here.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Conn conn4 = new Conn();
            this.conn = conn4.OleDbConn();
            this.conn.Open();
            // A nonzero ZdyTag, or a NavId that is empty or not an integer, means the setter
            // properties already describe the query; otherwise the settings come from pa_nav.
            if (this.Zdy_Tag != 0 || !this.IsNumeric(this.Nav_Id))
            {
                this.Query_Sql = "select top " + this.showNum + " id from {pa:Sql_Table} where checked=1 {pa:Sql_Site} {pa:Sql_Sort} {pa:Sql_Condition} {pa:Sql_Zt} {pa:Sql_Order}";
                // A sort clause that is only the keyword, e.g. "order by " set through SqlOrder,
                // is completed with the table's default sort. SqlOrder must be set before this
                // runs, because Trim on a null string throws.
                if (this.Sql_Order.Trim() == "order by")
                {
                    this.Sql_Order = "order by " + this.Get_DefaultSort(this.Query_Table);
                }
                // Builds inline CSS from the two sizes, and a size of "0" is left out; width "120"
                // and height "0" give "width:120px;".
                this.TitlePic_Size = (this.titlePicWidth == "0" ? "" : ("width:" + this.titlePicWidth + "px;")) + (this.titlePicHeight == "0" ? "" : ("height:" + this.titlePicHeight + "px;"));
                // Rebuilds urlPrefix and isStatic from pa_site, replacing whatever the UrlPrefix
                // and IsStatic setters gave. The pa_nav path skips this and keeps the setter
                // values.
                this.Load_Site(this.Site_Id);
            }
            else
            {
                this.Load_Nav();
            }
            this.conn.Close();
        }

        /// <summary>
        /// Copies one pa_nav row into the query, display and style fields. NavId is already known
        /// to parse as an int here. When no row matches, those fields keep their earlier values and
        /// Query_Sql is not set.
        /// </summary>
        private void Load_Nav()
        {
            this.sqlText = "select data_siteid,show_num,titlepic_width,titlepic_height,title_num,thetable,sort_id,zdy_condition,zt_id,zdy_sort,target,name,clean_container,zdy_header,tourl,zdy_style,height from pa_nav where id=" + int.Parse(this.Nav_Id);
            OleDbCommand command = new OleDbCommand(this.sqlText, this.conn);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                this.tagSiteId = int.Parse(reader["data_siteid"].ToString());
                this.Sort_Id = int.Parse(reader["sort_id"].ToString());
                this.Zt_Id = int.Parse(reader["zt_id"].ToString());
                this.Sql_Condition = reader["zdy_condition"].ToString();
                this.Query_Table = reader["thetable"].ToString();
                this.Sql_Order = reader["zdy_sort"].ToString();
                // An empty zdy_sort falls back to the table's default sort, so Sql_Order always
                // ends up with an "order by" clause.
                if (this.Sql_Order == "")
                {
                    this.Sql_Order = "order by " + this.Get_DefaultSort(this.Query_Table);
                }
                this.showNum = int.Parse(reader["show_num"].ToString());
                this.titlePicWidth = reader["titlepic_width"].ToString();
                this.titlePicHeight = reader["titlepic_height"].ToString();
                this.TitlePic_Size = (this.titlePicWidth == "0" ? "" : ("width:" + this.titlePicWidth + "px;")) + (this.titlePicHeight == "0" ? "" : ("height:" + this.titlePicHeight + "px;"));
                this.Title_Num = int.Parse(reader["title_num"].ToString());
                this.Target = reader["target"].ToString();
                this.Nav_title = reader["name"].ToString();
                this.CleanContainer = int.Parse(reader["clean_container"].ToString());
                this.Nav_Header = reader["zdy_header"].ToString();
                this.More_Url = reader["tourl"].ToString();
                // The content style starts with the row's height and is finished by Load_Style.
                // For example, height "200px" gives "height:200px;" before the pa_style content
                // style is appended.
                string styleId = reader["zdy_style"].ToString();
                this.Nav_content_style = "";
                string height = reader["height"].ToString();
                if (height != "")
                {
                    this.Nav_content_style = this.Nav_content_style + "height:" + height + ";";
                }
                this.Load_Style(styleId);
                // The same template as the property path, built only after showNum has been read
                // from the row.
                this.Query_Sql = "select top " + this.showNum + " id from {pa:Sql_Table} where checked=1 {pa:Sql_Site} {pa:Sql_Sort} {pa:Sql_Condition} {pa:Sql_Zt} {pa:Sql_Order}";
            }
            reader.Close();
        }

        /// <summary>
        /// Returns the given sort id followed by the ids of all pa_sort rows for the current table
        /// that have final_sort=1 and list it in parent_ids. For sort 5 with such rows 12 and 13
        /// the result is "5,12,13"; with none it is "5". It relies on sqlSite, which Get_Data sets
        /// before it calls this method.
        /// </summary>
        private string Get_ChildSortIds(int sortId)
        {
            string ids = sortId.ToString();
            this.sqlText = "select id from pa_sort where thetable=? " + this.sqlSite + " and final_sort=1 and parent_ids like '%," + sortId + ",%'";
            OleDbCommand command = new OleDbCommand(this.sqlText, this.conn);
            command.Parameters.AddWithValue("@thetable", this.Query_Table);
            OleDbDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                ids = ids + "," + reader["id"].ToString();
            }
            reader.Close();
            return ids;
        }

        /// <summary>
        /// Fills the template's placeholders, selects up to showNum ids, reloads those rows in full
        /// and returns them sorted by Sql_Order. Query_Sql is overwritten in place, so a second
        /// call finds no placeholders and runs the same finished query.
        /// </summary>
        protected DataTable Get_Data()
        {
            // A data site id of 0 means the control's own site. A negative value leaves sqlSite
            // unset, so no site filter is applied.
            if (this.tagSiteId == 0)
            {
                this.tagSiteId = this.Site_Id;
            }
            if (this.tagSiteId > 0)
            {
                this.sqlSite = "and site_id=" + this.tagSiteId;
            }
            if (!string.IsNullOrEmpty(this.Sql_Sort))
            {
                // Prefixes "and " unless the trimmed clause already starts with it, so "status=1"
                // becomes "and status=1" and fits after "checked=1".
                if (this.Sql_Sort.Trim().IndexOf("and") != 0)
                {
                    this.Sql_Sort = "and " + this.Sql_Sort;
                }
            }
            else if (this.Query_Table != "pa_alldata")
            {
                // For the pa_alldata table the sort id is not applied and Sql_Sort stays as it
                // was.
                if (this.Sort_Id != 0)
                {
                    this.Sort_Ids = this.Get_ChildSortIds(this.Sort_Id);
                    // A single id, such as "5", gives an equality test; a list, such as "5,12,13",
                    // gives an in(...) test.
                    if (this.IsNumeric(this.Sort_Ids))
                    {
                        this.Sql_Sort = " and sort_id=" + this.Sort_Ids;
                    }
                    else
                    {
                        this.Sql_Sort = " and sort_id in(" + this.Sort_Ids + ")";
                    }
                }
                else
                {
                    this.Sql_Sort = "";
                }
            }
            if (!string.IsNullOrEmpty(this.Sql_Condition))
            {
                if (this.Sql_Condition.Trim().IndexOf("and") != 0)
                {
                    this.Sql_Condition = "and " + this.Sql_Condition;
                }
            }
            // The Zt filter matches ids wrapped in commas inside zt_ids. For example, Zt_Id 4
            // matches ",2,4,9," but not ",14,".
            if (this.Zt_Id > 0 && this.Query_Table != "pa_alldata")
            {
                this.sqlZt = " and iszt=1 and zt_ids like '%," + this.Zt_Id + ",%'";
            }
            // Placeholders whose value is still null are removed by String.Replace, so unused
            // filters leave only spaces in the SQL.
            this.Query_Sql = this.Query_Sql.Replace("{pa:Sql_Table}", this.Query_Table).Replace("{pa:Sql_Site}", this.sqlSite).Replace("{pa:Sql_Sort}", this.Sql_Sort).Replace("{pa:Sql_Condition}", this.Sql_Condition).Replace("{pa:Sql_Zt}", this.sqlZt).Replace("{pa:Sql_Order}", this.Sql_Order);
            DataSet set = new DataSet();
            OleDbDataAdapter adapter = new OleDbDataAdapter(this.Query_Sql, this.conn);
            // Loads at most showNum rows, starting at the first, into the "default" table; only
            // the id column is selected here.
            adapter.Fill(set, 0, this.showNum, "default");
            set = this.Fill_ByIds(set, this.Query_Table);
            // The in(...) reload does not keep the first query's order, so the rows are sorted
            // again in the view. "order by id desc" becomes the view sort "id desc".
            set.Tables["default"].DefaultView.Sort = this.Sql_Order.Replace("order by ", "");
            return set.Tables["default"].DefaultView.ToTable();
        }

        /// <summary>
        /// Replaces the id-only rows with every column of the same records, looked up in one
        /// in(...) query on the given table.
        /// </summary>
        private DataSet Fill_ByIds(DataSet set, string table)
        {
            int count = set.Tables["default"].Rows.Count;
            // Starting the list with "0" keeps it from being empty when the first query found
            // nothing, so "in(0)" is still valid SQL.
            string ids = "0";
            for (int i = 0; i < count; i++)
            {
                DataRow row = set.Tables["default"].Rows[i];
                ids = ids + "," + row["id"].ToString();
            }
            // Clear removes the rows but keeps the "default" table, so the following Fill puts the
            // full rows into that same table.
            set.Clear();
            string cmdText = "select * from " + table + " where id in(" + ids + ")";
            OleDbDataAdapter adapter = new OleDbDataAdapter(cmdText, this.conn);
            adapter.Fill(set, "default");
            return set;
        }

        /// <summary>
        /// Runs any query and returns its rows as a table named "zdy".
        /// </summary>
        protected DataTable Get_Data(string Sql)
        {
            DataSet set = new DataSet();
            OleDbDataAdapter adapter = new OleDbDataAdapter(Sql, this.conn);
            adapter.Fill(set, "zdy");
            return set.Tables["zdy"];
        }

        /// <summary>
        /// Returns the named column of the first row as text, or an empty string when the query
        /// returns no rows.
        /// </summary>
        protected string Get_Data(string field, string Sql)
        {
            string value = "";
            OleDbCommand command = new OleDbCommand(Sql, this.conn);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                value = reader[field].ToString();
            }
            reader.Close();
            return value;
        }

        /// <summary>
        /// Maps a stored value to its display text using the items list kept in pa_field for this
        /// field and table. Each line is either "value,text" or a single entry used as both. With
        /// items "1,Yes" and "2,No" on separate lines, the value "2" gives "No". An unknown value,
        /// or no items at all, gives an empty string.
        /// </summary>
        protected string Get_FiledTxt(string f_value, string field, string table)
        {
            string text = "";
            string items = "";
            string cmdText = "select items from pa_field where [field]=? and thetable=?";
            OleDbCommand command = new OleDbCommand(cmdText, this.conn);
            command.Parameters.AddWithValue("@field", field);
            command.Parameters.AddWithValue("@thetable", table);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                items = reader["items"].ToString();
            }
            reader.Close();
            if (items != "")
            {
                string[] pair = new string[2];
                // Line breaks are turned into '|' so that both separators split the list the same
                // way.
                string[] lines = items.Replace("\r\n", "|").Split(new char[] { '|' });
                for (int i = 0; i < lines.Length; i++)
                {
                    // A line with no comma, or with more than one, does not split into exactly two
                    // parts, so the whole line is used as both value and text.
                    if (lines[i].Split(new char[] { ',' }).Length == 2)
                    {
                        pair = lines[i].Split(new char[] { ',' });
                    }
                    else
                    {
                        pair[0] = lines[i];
                        pair[1] = lines[i];
                    }
                    if (f_value == pair[0])
                    {
                        text = pair[1];
                        break;
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Runs a statement that returns no rows against the shared connection.
        /// </summary>
        protected void Update_Data(string Sql)
        {
            OleDbCommand command = new OleDbCommand(Sql, this.conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the file rows attached to one record, for the given table and field, in xuhao
        /// order.
        /// </summary>
        protected DataTable Get_File(string Table, string Field, int Id)
        {
            this.sqlText = "select id,[title],[url],[thumbnail],[point],[downloads],[introduction],[permissions],[filesize],[thedate] from pa_file where thetable=? and field=? and detail_id=" + Id + " order by xuhao";
            OleDbCommand command = new OleDbCommand(this.sqlText, this.conn);
            command.Parameters.AddWithValue("@thetable", Table);
            command.Parameters.AddWithValue("@field", Field);
            DataSet set = new DataSet();
            new OleDbDataAdapter(command).Fill(set, "zdy");
            return set.Tables["zdy"];
        }

        /// <summary>
        /// Returns the reply rows for one record of the given table, with no ordering applied.
        /// </summary>
        protected DataTable Get_Reply(string Table, int Id)
        {
            this.sqlText = "select [site_id],[id],[reply],[username],[truename],[department],[thedate] from pa_reply where thetable=? and detail_id=" + Id;
            OleDbCommand command = new OleDbCommand(this.sqlText, this.conn);
            command.Parameters.AddWithValue("@thetable", Table);
            DataSet set = new DataSet();
            new OleDbDataAdapter(command).Fill(set, "zdy");
            return set.Tables["zdy"];
        }

        /// <summary>
        /// Loads the style row and then turns each style into ready-to-print attribute text. For
        /// example, nav_box_style "border:0" becomes style="border:0" with a trailing space, and a
        /// class name gets a leading space so it can follow another class. An id of "0" or "" skips
        /// the lookup, and the wrapping still runs. Running this a second time would wrap the
        /// values again.
        /// </summary>
        private void Load_Style(string styleId)
        {
            if (styleId != "0" && styleId != "")
            {
                this.sqlText = "select classname,nav_box_style,nav_titlebox_style,nav_title_style,nav_more_style,nav_content_style from pa_style where id=" + styleId;
                OleDbCommand command = new OleDbCommand(this.sqlText, this.conn);
                OleDbDataReader reader = command.ExecuteReader();
                if (reader.Read())
                {
                    this.Nav_ClassName = reader["classname"].ToString();
                    this.Nav_box_style = reader["nav_box_style"].ToString();
                    this.Nav_titlebox_style = reader["nav_titlebox_style"].ToString();
                    this.Nav_title_style = reader["nav_title_style"].ToString();
                    this.Nav_more_style = reader["nav_more_style"].ToString();
                    // Appended rather than assigned, so the height set by Load_Nav comes first.
                    this.Nav_content_style += reader["nav_content_style"].ToString();
                }
                reader.Close();
            }
            this.Nav_ClassName = string.IsNullOrEmpty(this.Nav_ClassName) ? "" : (" " + this.Nav_ClassName);
            this.Nav_box_style = string.IsNullOrEmpty(this.Nav_box_style) ? "" : ("style=\"" + this.Nav_box_style + "\" ");
            this.Nav_titlebox_style = string.IsNullOrEmpty(this.Nav_titlebox_style) ? "" : ("style=\"" + this.Nav_titlebox_style + "\" ");
            this.Nav_title_style = string.IsNullOrEmpty(this.Nav_title_style) ? "" : ("style=\"" + this.Nav_title_style + "\" ");
            this.Nav_more_style = string.IsNullOrEmpty(this.Nav_more_style) ? "" : ("style=\"" + this.Nav_more_style + "\" ");
            this.Nav_content_style = string.IsNullOrEmpty(this.Nav_content_style) ? "" : ("style=\"" + this.Nav_content_style + "\" ");
        }

        /// <summary>
        /// Returns pa_table's default_sort for the table, or "id desc" when the value is empty or
        /// no row exists.
        /// </summary>
        private string Get_DefaultSort(string table)
        {
            string orderStr = "";
            this.sqlText = "select default_sort from pa_table where thetable=?";
            OleDbCommand command = new OleDbCommand(this.sqlText, this.conn);
            command.Parameters.AddWithValue("@thetable", table);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                orderStr = reader["default_sort"].ToString();
            }
            reader.Close();
            if (orderStr == "")
            {
                orderStr = "id desc";
            }
            return orderStr;
        }

        /// <summary>
        /// Builds a link to a lanmu. A non-empty zdyurl is returned as given. Otherwise the target
        /// site's prefix is chosen, followed by either the static path or the dynamic query. For
        /// example, prefix "/", dir "news" and file "index.html" give "/news/index.html" on a
        /// static site and "/index.aspx?lanmuid=3" on a dynamic one.
        /// </summary>
        protected string Lanmu_Url(int SiteId, int Lanmu_Id, string Lanmu_dir, string Lanmu_File, string zdyurl)
        {
            if (zdyurl != "")
            {
                return zdyurl;
            }
            if (this.Site_Id == SiteId)
            {
                this.currentUrlPrefix = this.urlPrefix;
                this.currentIsStatic = this.isStatic;
            }
            else
            {
                this.Load_SiteUrl(SiteId);
            }
            if (this.currentIsStatic == 1)
            {
                return this.currentUrlPrefix + (Lanmu_dir == "" ? "" : (Lanmu_dir + "/")) + Lanmu_File;
            }
            return this.currentUrlPrefix + "index.aspx?lanmuid=" + Lanmu_Id;
        }

        /// <summary>
        /// Builds a link to a sublanmu in the same way as Lanmu_Url, with the dynamic form carrying
        /// both ids.
        /// </summary>
        protected string Sublanmu_Url(int SiteId, int Lanmu_Id, int SubLanmu_Id, string Parent_Dir, string Lanmu_dir, string Sublanmu_Dir, string zdyurl)
        {
            string url = "";
            if (zdyurl != "")
            {
                url = zdyurl;
                return url;
            }
            if (this.Site_Id != SiteId)
            {
                this.Load_SiteUrl(SiteId);
            }
            else
            {
                this.currentUrlPrefix = this.urlPrefix;
                this.currentIsStatic = this.isStatic;
            }
            if (this.currentIsStatic != 1)
            {
                url = this.currentUrlPrefix + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + SubLanmu_Id;
            }
            else
            {
                url = (Lanmu_dir == "" ? "" : (Lanmu_dir + "/")) + (Parent_Dir == "" ? "" : ("/" + Parent_Dir)) + Sublanmu_Dir;
                url = this.currentUrlPrefix + url.Replace("//", "/");
            }
            return url;
        }

        protected string Sort_Name(int sortid)
        {
            string name = "";
            this.sqlText = "select sort_name from pa_sort where id=" + sortid;
            OleDbCommand command = new OleDbCommand(this.sqlText, this.conn);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                name = reader["sort_name"].ToString();
            }
            reader.Close();
            return name;
        }

        /// <summary>
        /// Finds the sublanmu page that shows a sort, trying three lookups in order. First it looks
        /// for one bound to the sort itself, then for one bound to its nearest ancestor, then for
        /// the table's catch-all row with sort_id=0. All three are restricted to the control's own
        /// site and the given data site. When none matches it returns an empty string.
        /// </summary>
        protected string Sort_Url(int DataSiteId, string TheTable, int Sort_Id)
        {
            string parentIds = "0";
            string url = "";
            string cmdText = "select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + this.Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1 and sort_id=" + Sort_Id + " and thetable=?";
            OleDbCommand command = new OleDbCommand(cmdText, this.conn);
            command.Parameters.AddWithValue("@thetable", TheTable);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                url = this.Sublanmu_Url(this.Site_Id, int.Parse(reader["lanmu_id"].ToString()), int.Parse(reader["id"].ToString()), reader["parent_dir"].ToString(), reader["lanmu_dir"].ToString(), reader["sublanmu_dir"].ToString(), reader["zdy_url"].ToString());
            }
            reader.Close();
            if (url != "")
            {
                return url;
            }
            cmdText = "select parent_ids from pa_sort where id=" + Sort_Id;
            command = new OleDbCommand(cmdText, this.conn);
            reader = command.ExecuteReader();
            if (reader.Read())
            {
                parentIds = reader["parent_ids"].ToString();
            }
            reader.Close();
            // parent_ids is read from the end so the closest ancestor is tried first. For example,
            // ",0,3,7," splits into "", "0", "3", "7" and "", so 7 is tried and then 3, while
            // empty parts and 0 are skipped.
            string[] strArray = parentIds.Split(new char[] { ',' });
            int length = strArray.Length;
            for (int i = 0; i < length; i++)
            {
                string parentId = strArray[length - i - 1];
                if (parentId == "" || parentId == "0")
                {
                    continue;
                }
                cmdText = "select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + this.Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1 and sort_id=" + int.Parse(parentId) + " and thetable=?";
                command = new OleDbCommand(cmdText, this.conn);
                command.Parameters.AddWithValue("@thetable", TheTable);
                reader = command.ExecuteReader();
                // A reader that found no row is closed before the next ancestor is tried, because
                // a connection can have only one open reader.
                if (!reader.Read())
                {
                    reader.Close();
                    continue;
                }
                url = this.Sublanmu_Url(this.Site_Id, int.Parse(reader["lanmu_id"].ToString()), int.Parse(reader["id"].ToString()), reader["parent_dir"].ToString(), reader["lanmu_dir"].ToString(), reader["sublanmu_dir"].ToString(), reader["zdy_url"].ToString());
                reader.Close();
                break;
            }
            if (url != "")
            {
                return url;
            }
            cmdText = "select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + this.Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1  and sort_id=0 and thetable=?";
            command = new OleDbCommand(cmdText, this.conn);
            command.Parameters.AddWithValue("@thetable", TheTable);
            reader = command.ExecuteReader();
            if (reader.Read())
            {
                url = this.Sublanmu_Url(this.Site_Id, int.Parse(reader["lanmu_id"].ToString()), int.Parse(reader["id"].ToString()), reader["parent_dir"].ToString(), reader["lanmu_dir"].ToString(), reader["sublanmu_dir"].ToString(), reader["zdy_url"].ToString());
            }
            reader.Close();
            return url;
        }

        /// <summary>
        /// Builds the detail link for a row of the given table. When source_id is not "0", the row
        /// it points to is used instead. For a record from another site, the link goes through that
        /// record's sort page, if one is found. Otherwise the record's own settings decide the link
        /// through Get_DetailUrl.
        /// </summary>
        protected string Detail_Url(DataRow dr, string TheTable)
        {
            string str = "";
            if (dr["source_id"].ToString() != "0")
            {
                dr = this.Get_Data("select * from " + TheTable + " where id=" + dr["source_id"].ToString()).Rows[0];
            }
            if (dr["site_id"].ToString() != this.Site_Id.ToString())
            {
                str = this.Sort_Url(int.Parse(dr["site_id"].ToString()), TheTable, int.Parse(dr["sort_id"].ToString()));
                if (str != "")
                {
                    // A link containing '&' is a query-string form and just gets another
                    // parameter. Any other link is a directory path, so "/news/local" becomes
                    // "/news/local/index.aspx?id=42".
                    if (str.IndexOf("&") > 0)
                    {
                        str = str + "&id=" + dr["id"].ToString();
                    }
                    else
                    {
                        str = str + "/index.aspx?id=" + dr["id"].ToString();
                    }
                }
            }
            if (str == "")
            {
                str = this.Get_DetailUrl(int.Parse(dr["site_id"].ToString()), TheTable, dr["static_dir"].ToString(), dr["static_file"].ToString(), dr["lanmu_id"].ToString(), dr["sublanmu_id"].ToString(), dr["id"].ToString(), dr["zdy_url"].ToString(), dr["permissions"].ToString(), dr["html"].ToString());
            }
            return str;
        }

        /// <summary>
        /// Same as the other Detail_Url, but uses Query_Table as the table.
        /// </summary>
        protected string Detail_Url(DataRow dr)
        {
            string filePath = "";
            if (dr["source_id"].ToString() != "0")
            {
                dr = this.Get_Data("select * from " + this.Query_Table + " where id=" + dr["source_id"].ToString()).Rows[0];
            }
            if (dr["site_id"].ToString() != this.Site_Id.ToString())
            {
                filePath = this.Sort_Url(int.Parse(dr["site_id"].ToString()), this.Query_Table, int.Parse(dr["sort_id"].ToString()));
                if (filePath != "")
                {
                    if (filePath.IndexOf("&") > 0)
                    {
                        filePath = filePath + "&id=" + dr["id"].ToString();
                    }
                    else
                    {
                        filePath = filePath + "/index.aspx?id=" + dr["id"].ToString();
                    }
                }
            }
            if (filePath == "")
            {
                filePath = this.Get_DetailUrl(int.Parse(dr["site_id"].ToString()), this.Query_Table, dr["static_dir"].ToString(), dr["static_file"].ToString(), dr["lanmu_id"].ToString(), dr["sublanmu_id"].ToString(), dr["id"].ToString(), dr["zdy_url"].ToString(), dr["permissions"].ToString(), dr["html"].ToString());
            }
            return filePath;
        }

        /// <summary>
        /// Chooses the detail link form in priority order. A non-empty zdyUrl is returned as given.
        /// A dynamic site gets the index.aspx query. A static site uses html "2" with no
        /// permissions for its own static file, and html "1" for the table's detail_id.html.
        /// Anything else goes under the record's sublanmu, or falls back to the dynamic query when
        /// that sublanmu row is missing.
        /// </summary>
        private string Get_DetailUrl(int siteId, string table, string staticDir, string staticFile, string lanmuId, string sublanmuId, string id, string zdyUrl, string permissions, string html)
        {
            if (zdyUrl != "")
            {
                return zdyUrl;
            }
            if (this.Site_Id == siteId)
            {
                this.currentUrlPrefix = this.urlPrefix;
                this.currentIsStatic = this.isStatic;
            }
            else
            {
                this.Load_SiteUrl(siteId);
            }
            if (this.currentIsStatic != 1)
            {
                return this.currentUrlPrefix + "index.aspx?lanmuid=" + lanmuId + "&sublanmuid=" + sublanmuId + "&id=" + id;
            }
            if (html == "2" && permissions == "")
            {
                // An empty static file name falls back to the id, so prefix "/", dir "news" and id
                // 42 give "/news/42.html".
                return this.currentUrlPrefix + (staticDir == "" ? "" : (staticDir + "/")) + (staticFile == "" ? (id + ".html") : staticFile);
            }
            if (html == "1")
            {
                return this.currentUrlPrefix + table + "/detail_" + id + ".html";
            }
            DataTable sublanmu = this.Get_Data("select * from pa_sublanmu where id=" + sublanmuId);
            if (sublanmu.Rows.Count > 0)
            {
                DataRow row = sublanmu.Rows[0];
                // Sublanmu_Url here uses the sublanmu row's site id, so it can reset
                // currentUrlPrefix to that site's prefix.
                return this.Sublanmu_Url(int.Parse(row["site_id"].ToString()), int.Parse(row["lanmu_id"].ToString()), int.Parse(row["id"].ToString()), row["parent_dir"].ToString(), row["lanmu_dir"].ToString(), row["sublanmu_dir"].ToString(), "") + "/index.aspx?id=" + id;
            }
            return this.currentUrlPrefix + "index.aspx?lanmuid=" + lanmuId + "&sublanmuid=" + sublanmuId + "&id=" + id;
        }

        private void Load_SiteUrl(int siteId)
        {
            this.currentUrlPrefix = "/";
            this.currentIsStatic = 0;
            string cmdText = "select [html],[directory],[domain],[html] from pa_site where id=" + siteId;
            OleDbCommand command = new OleDbCommand(cmdText, this.conn);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                this.currentIsStatic = int.Parse(reader["html"].ToString());
                string directory = reader["directory"].ToString();
                string domain = reader["domain"].ToString();
                if (domain != "")
                {
                    this.currentUrlPrefix = "http://" + domain.Replace("http://", "") + "/";
                }
                if (directory != "")
                {
                    if (domain == "")
                    {
                        this.currentUrlPrefix = "/" + directory + "/";
                    }
                    else
                    {
                        this.currentUrlPrefix = this.currentUrlPrefix + directory + "/";
                    }
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Sets the control's own urlPrefix and isStatic from pa_site, using only the directory and
        /// never the domain. This keeps links into the current site relative.
        /// </summary>
        private void Load_Site(int TheSiteId)
        {
            this.urlPrefix = "/";
            this.isStatic = 0;
            string cmdText = "select [html],[directory],[domain],[html] from pa_site where id=" + TheSiteId;
            OleDbCommand command = new OleDbCommand(cmdText, this.conn);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                this.isStatic = int.Parse(reader["html"].ToString());
                string str = reader["directory"].ToString();
                if (str != "")
                {
                    this.urlPrefix = "/" + str + "/";
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Wraps the configured keywords in content with links. Key and link pairs come from
        /// pa_keylink, limited to one site when site_id is above 0. The pattern matches each run of
        /// text between tags that is followed by no closing a or pre tag before the next opening a
        /// or pre tag or the end of the content, so text already inside those elements is not
        /// matched. Each run goes to the replacer, whose key list lasts across all runs of this
        /// content.
        /// </summary>
        protected string Add_KeyLink(string content, int site_id, bool allreplace)
        {
            string cmdText;
            KeyLinkReplacer replacer = new KeyLinkReplacer();
            replacer.allreplace = allreplace;
            if (site_id > 0)
            {
                cmdText = "select id,[key],[link] from pa_keylink where site_id=" + site_id;
            }
            else
            {
                cmdText = "select id,[key],[link] from pa_keylink";
            }
            replacer.keys = new List<string>();
            replacer.links = new List<string>();
            OleDbCommand command = new OleDbCommand(cmdText, this.conn);
            OleDbDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                replacer.keys.Add(reader["key"].ToString());
                replacer.links.Add(reader["link"].ToString());
            }
            reader.Close();
            Regex regex = new Regex("(?in)[^<>]+(?=(<(?!/(pre|a))[^<>]*>[^<>]*)*(<(a|pre)\\b|$))");
            // Resets the replacer's scratch fields before the first match.
            replacer.length = 0;
            replacer.temp = string.Empty;
            return regex.Replace(content, new MatchEvaluator(replacer.Evaluate));
        }

        /// <summary>
        /// Cuts a title to a width budget in which characters matched by the pattern count as 2 and
        /// all others as 1. It appends "..." only when something was cut, and encodes for HTML
        /// after that step. For example, budget 5 and "abcdefg" keep "abcde", stop at "f" (width 6)
        /// and return "abcde...". A budget of 0 returns an empty string.
        /// </summary>
        protected string SubStr(string Title, int Title_Num, bool HtmlEncode)
        {
            if (Title_Num == 0)
            {
                return "";
            }
            Regex regex = new Regex("[一-龥]+", RegexOptions.Compiled);
            char[] chArray = Title.ToCharArray();
            StringBuilder builder = new StringBuilder();
            int num = 0;
            for (int i = 0; i < chArray.Length; i++)
            {
                if (regex.IsMatch(chArray[i].ToString()))
                {
                    num += 2;
                }
                else
                {
                    num++;
                }
                if (num > Title_Num)
                {
                    break;
                }
                builder.Append(chArray[i]);
            }
            if (builder.ToString() != Title)
            {
                builder.Append("...");
            }
            if (HtmlEncode)
            {
                return Server.HtmlEncode(builder.ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Converts CRLF pairs to HTML line breaks and each space to a non-breaking space entity; a
        /// null or empty input gives an empty string. A lone line feed is left as it is.
        /// </summary>
        protected string Ubb(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            str = str.Replace("\r\n", "<br>");
            str = str.Replace(" ", "&nbsp;");
            return str;
        }

        /// <summary>
        /// Prepares text for use inside a quoted SQL string. The URL encode and decode round trip
        /// removes NUL characters, and single quotes are doubled, so "it's" becomes "it''s". For a
        /// LIKE pattern, the wildcard characters are also put in brackets so they match literally,
        /// so "50%" becomes "50[%]".
        /// </summary>
        protected string Sql_Format(string str, bool isFuzzyQuery)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            str = Server.UrlDecode(Server.UrlEncode(str).Replace("%00", ""));
            str = str.Replace("'", "''");
            str = str.Replace("\"", "\"");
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

        /// <summary>
        /// True only for text that int.TryParse accepts. A comma-separated list such as "5,12" is
        /// false, which Get_Data uses to choose between = and in(...).
        /// </summary>
        private bool IsNumeric(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            int number = 0;
            return int.TryParse(value, out number);
        }

        /// <summary>
        /// Holds the key and link lists and scratch text for Add_KeyLink; one instance serves every
        /// text run of one content string.
        /// </summary>
        private sealed class KeyLinkReplacer
        {
            public List<string> keys;
            public List<string> links;
            public int length;
            public string temp;
            public bool allreplace;

            /// <summary>
            /// Links keys inside one text run, trying them from last to first. Each key's pattern
            /// links only its first occurrence that lies outside the links already added to this
            /// run. With key "ASP", "learn ASP now" gets a keylink anchor around "ASP".
            /// </summary>
            public string Evaluate(Match m)
            {
                this.temp = m.Value;
                this.length = this.temp.Length;
                for (int num = this.keys.Count - 1; num >= 0; num--)
                {
                    this.temp = Regex.Replace(this.temp, "(?is)^((?:(?:(?!" + Regex.Escape(this.keys[num]) + "|</?a\\b).)*<a\\b(?:(?!</?a\\b).)*</a>)*(?:(?!" + Regex.Escape(this.keys[num]) + "|</?a\\b).)*)(?<tag>" + Regex.Escape(this.keys[num]) + ")", "$1<a href=\"" + this.links[num] + "\" class=\"keylink\" target=\"_blank\">${tag}</a>");
                    // Adding a link always makes the text longer, so a change in length shows that
                    // a link was added. Without allreplace the key and its link are then dropped,
                    // so later runs of the same content do not link that key again.
                    if (this.length != this.temp.Length && !this.allreplace)
                    {
                        this.keys.Remove(this.keys[num]);
                        this.links.Remove(this.links[num]);
                    }
                    this.length = this.temp.Length;
                }
                return this.temp;
            }
        }
    }
}
