/*
 * Loads a configurable list of records from an OLE DB database for a page and supplies the helpers
 * its markup uses to render them. Page_Load opens one connection, kept in a field until OnUnload
 * closes it. It then either reads the module's settings from pa_module, when ZdyTag is 0 and
 * ModuleId is numeric, or takes the values set through the properties. Either way it builds a
 * SELECT template with {pa:...} placeholders, which Get_Data() later fills, runs, re-reads as full
 * rows and sorts. The link builders share the Current_UrlPrefix and Current_IsStatic fields, which
 * each call resets first, and the remaining helpers truncate, escape and keyword-link text.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ValsaLia;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Data.OleDb;

namespace ValsaLia
{
    /// <summary>
    /// A user control whose markup reads the protected fields and calls the protected helpers;
    /// every helper needs the connection that Page_Load opens.
    /// </summary>
    public class module_zdymodel : System.Web.UI.UserControl
    {
        /// <summary>
        /// Opened in Page_Load and closed in OnUnload; any query method called before Page_Load
        /// runs would find it null.
        /// </summary>
        protected OleDbConnection conn;
        /// <summary>
        /// Comma-separated sort id list produced by SortIds inside Get_Data, e.g. "5,8,9".
        /// </summary>
        protected string Sort_Ids;
        protected string Module_Id;
        /// <summary>
        /// Name of the table the list reads, concatenated into the SQL; the value "pa_alldata"
        /// turns off the sort and topic filters in Get_Data.
        /// </summary>
        protected string Query_Table;
        /// <summary>
        /// Inline CSS built from TitlePic_Width and TitlePic_Height, e.g.
        /// "width:120px;height:90px;", or an empty string when both are "0".
        /// </summary>
        protected string TitlePic_Size;
        protected string Target;
        protected string Module_Title;
        protected string More_Url;
        /// <summary>
        /// After Get_Module_Info it holds "_layout_right", "_layout_left", "" or "-1", mapped from
        /// the stored layout codes 2, 1, 0 and anything else.
        /// </summary>
        protected string Layout;
        protected string Module_Header;
        protected string Module_ClassName;
        /// <summary>
        /// Raw CSS text until Get_Style wraps it, together with the five style fields below, into a
        /// complete style="..." attribute followed by a space.
        /// </summary>
        protected string Module_box_style;
        protected string Module_box_inner;
        protected string Module_titlebox_style;
        protected string Module_title_style;
        protected string Module_more_style;
        protected string Module_content_style;
        protected string Module_StartHtml;
        protected string Module_EndHtml;
        /// <summary>
        /// SELECT template whose {pa:...} placeholders Get_Data replaces in this field itself, so
        /// the template is used up by the first Get_Data call.
        /// </summary>
        protected string Query_Sql;
        /// <summary>
        /// Built by Get_Data from Sort_Id. If it is already non-empty when Get_Data runs, it is
        /// used as given, only gaining a leading "and ".
        /// </summary>
        protected string Sql_Sort;
        /// <summary>
        /// Extra WHERE text from the module row or the SqlCondition property; Get_Data adds a
        /// leading "and " when the text does not start with it.
        /// </summary>
        protected string Sql_Condition;
        /// <summary>
        /// Full "order by ..." clause. Get_Data also strips "order by " from it to sort the fetched
        /// rows in memory, so it must name columns of the queried table.
        /// </summary>
        protected string Sql_Order;
        
        protected int Site_Id;
        protected int Sort_Id;
        /// <summary>
        /// 0 means load the settings from pa_module by ModuleId; any other value means use what the
        /// properties supplied.
        /// </summary>
        protected int Zdy_Tag;
        /// <summary>
        /// Topic id; when positive, Get_Data keeps only rows whose zt_ids list contains it.
        /// </summary>
        protected int Zt_Id;
        /// <summary>
        /// Length limit that markup presumably passes to SubStr; 0 makes SubStr return an empty
        /// string.
        /// </summary>
        protected int Title_Num;
        protected int CleanContainer;

        /// <summary>
        /// URL prefix of the current site, such as "/" or "/cn/"; the link builders copy it when a
        /// record belongs to Site_Id.
        /// </summary>
        private string Site_UrlPrefix;
        /// <summary>
        /// Scratch prefix for the site currently being linked, reset by every link-building call,
        /// either from Site_UrlPrefix or from pa_site through Set_Site_Url.
        /// </summary>
        private string Current_UrlPrefix;
        /// <summary>
        /// Picture width as text; the value "0" means no width is emitted into TitlePic_Size.
        /// </summary>
        private string TitlePic_Width;
        private string TitlePic_Height;
        private string Layout_Width;
        private string Layout_Height;
        /// <summary>
        /// Shared SQL text buffer, overwritten by several query methods.
        /// </summary>
        private string sql;
        /// <summary>
        /// Site filter text such as "and site_id=3", set in Get_Data and also spliced into the
        /// pa_sort query in SortIds, so Get_Data must set it first.
        /// </summary>
        private string Sql_Site;
        private string Sql_Zt;
        private string Language_Value;
        /// <summary>
        /// 1 means the current site publishes static HTML paths; any other value means index.aspx
        /// query-string links.
        /// </summary>
        private int Is_Static;
        private int Current_IsStatic;
        /// <summary>
        /// Row cap, used both as the TOP count in the SQL and as the maximum row count passed to
        /// Fill.
        /// </summary>
        private int Show_Num;
        /// <summary>
        /// Site whose data is listed. Get_Data treats 0 as the current Site_Id, and a negative
        /// value adds no site filter at all.
        /// </summary>
        private int Tag_SiteId;

        public int SiteId
        {
            set
            {
                Site_Id = value;
            }
        }

        public int TagSiteId
        {
            set
            {
                Tag_SiteId = value;
            }
        }

        public string Language
        {
            get
            {
                return Language_Value;
            }
            set
            {
                Language_Value = value;
            }
        }

        public string ModuleId
        {
            set
            {
                Module_Id = value;
            }
        }

        public string UrlPrefix
        {
            set
            {
                Site_UrlPrefix = value;
            }
        }

        /// <summary>
        /// Only honoured on the module path; on the property path Page_Load calls Get_Site_Info,
        /// which overwrites Is_Static and Site_UrlPrefix from pa_site.
        /// </summary>
        public int IsStatic
        {
            set
            {
                Is_Static = value;
            }
        }

        /// <summary>
        /// Any non-zero value makes Page_Load skip pa_module and use the other property values.
        /// </summary>
        public int ZdyTag
        {
            set
            {
                Zdy_Tag = value;
            }
        }

        public int TagSortId
        {
            set
            {
                Sort_Id = value;
            }
        }

        public int TagZtId
        {
            set
            {
                Zt_Id = value;
            }
        }

        public string TagTable
        {
            set
            {
                Query_Table = value;
            }
        }

        public string TitlePicWidth
        {
            set
            {
                TitlePic_Width = value;
            }
        }
        public string TitlePicHeight
        {
            set
            {
                TitlePic_Height = value;
            }
        }
        public int TitleNum
        {
            set
            {
                Title_Num = value;
            }
        }
        public int ShowNum
        {
            set
            {
                Show_Num = value;
            }
        }
        public string TheTarget
        {
            set
            {
                Target = value;
            }
        }
        /// <summary>
        /// If this is exactly "order by" after trimming, Page_Load appends the table's default
        /// sort. On the property path it must not be null, because Page_Load calls Trim on it.
        /// </summary>
        public string SqlOrder
        {
            set
            {
                Sql_Order = value;
            }
        }
        public string SqlCondition
        {
            set
            {
                Sql_Condition = value;
            }
        }

        /// <summary>
        /// Runs the two setup paths. The module path reads everything from the database; the
        /// property path builds the template from Show_Num and resolves the site prefix.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Both branches below run queries, so the connection is created and opened before
            // choosing one.
            conn = new Conn().OleDbConn();
            conn.Open();
            // A non-numeric ModuleId falls to the property path even when ZdyTag is 0, because
            // IsNumber rejects null, empty or non-integer text.
            if (Zdy_Tag == 0 && IsNumber(Module_Id))
            {
                Get_Module_Info();
            }
            else
            {
                // Show_Num is concatenated into the text, so ShowNum 10 gives "select top 10 id
                // from {pa:Sql_Table} where checked=1 ...".
                Query_Sql = "select top " + Show_Num + " id from {pa:Sql_Table} where checked=1 {pa:Sql_Site} {pa:Sql_Sort} {pa:Sql_Condition} {pa:Sql_Zt} {pa:Sql_Order}";

                // Lets callers ask for the table's default order by passing the bare keyword. With
                // table default "id desc", this gives "order by id desc".
                if (Sql_Order.Trim() == "order by")
                {
                    Sql_Order = "order by " + Get_Sort(Query_Table);
                }
                // Width "120" and height "0" give "width:120px;"; both "0" give an empty string.
                TitlePic_Size = (TitlePic_Width == "0" ? "" : "width:" + TitlePic_Width + "px;") + (TitlePic_Height == "0" ? "" : "height:" + TitlePic_Height + "px;");
                // Resets Site_UrlPrefix and Is_Static from pa_site, replacing any values set
                // through UrlPrefix or IsStatic.
                Get_Site_Info(Site_Id);
            }
        }

        /// <summary>
        /// Closes the connection opened in Page_Load; the null check covers a control unloaded
        /// before Page_Load created it.
        /// </summary>
        protected override void OnUnload(EventArgs e)
        {
            if (conn != null)
            {
                conn.Close();
            }
            base.OnUnload(e);
        }

        /// <summary>
        /// Copies one pa_module row into the fields the list and markup use, then resolves layout,
        /// style and the SQL template. It runs only from Page_Load on the module path.
        /// </summary>
        private void Get_Module_Info()
        {
            OleDbCommand cmd;
            OleDbDataReader dr;
            string Style_Id;

            // Module_Id is known to parse here because Page_Load checked it with IsNumber before
            // calling.
            sql = "select name,data_siteid,sort_id,thetable,titlepic_width,titlepic_height,title_num,show_num,zdy_condition,zt_id,zdy_sort,target,tourl,clean_container,zdy_header,zdy_style,layout,width,height,iswrap,starthtml,endhtml from pa_module where id=" + int.Parse(Module_Id);
            cmd = new OleDbCommand(sql, conn);
            dr = cmd.ExecuteReader();
            // When no row matches, none of the fields are set and Query_Sql stays null, so
            // Get_Data has no template to fill.
            if (dr.Read())
            {
                Tag_SiteId = int.Parse(dr["data_siteid"].ToString());
                Sort_Id = int.Parse(dr["sort_id"].ToString());
                Zt_Id = int.Parse(dr["zt_id"].ToString());
                Sql_Condition = dr["zdy_condition"].ToString();
                Query_Table = dr["thetable"].ToString();
                Sql_Order = dr["zdy_sort"].ToString();
                // An empty stored sort falls back to pa_table's default_sort for this table, or to
                // "id desc" when that is empty too.
                if (Sql_Order == "")
                {
                    Sql_Order = "order by " + Get_Sort(Query_Table);
                }
                Show_Num = int.Parse(dr["show_num"].ToString());
                TitlePic_Width = dr["titlepic_width"].ToString();
                TitlePic_Height = dr["titlepic_height"].ToString();
                TitlePic_Size = (TitlePic_Width == "0" ? "" : "width:" + TitlePic_Width + "px;") + (TitlePic_Height == "0" ? "" : "height:" + TitlePic_Height + "px;");
                Title_Num = int.Parse(dr["title_num"].ToString());
                Module_Title = dr["name"].ToString();
                More_Url = dr["tourl"].ToString();
                CleanContainer = int.Parse(dr["clean_container"].ToString());
                Target = dr["target"].ToString();
                Module_Header = dr["zdy_header"].ToString();
                Style_Id = dr["zdy_style"].ToString();
                Layout = dr["layout"].ToString();

                Module_box_style = "";
                Module_content_style = "";
                // Only the left and right layouts (codes 1 and 2) keep a width. Code 0 and unknown
                // codes clear it, and unknown codes also mark Layout as "-1".
                switch (Layout)
                {
                    case "2":
                        Layout = "_layout_right";
                        Layout_Width = dr["width"].ToString();
                        break;
                    case "1":
                        Layout = "_layout_left";
                        Layout_Width = dr["width"].ToString();
                        break;
                    case "0":
                        Layout = "";
                        Layout_Width = "";
                        break;
                    default:
                        Layout = "-1";
                        Layout_Width = "";
                        break;
                }
                Layout_Height = dr["height"].ToString();
                // The width is appended with no unit, so a stored "300px" gives "width:300px;"
                // while a bare "300" gives "width:300;".
                if (Layout_Width != "")
                {
                    Module_box_style = Module_box_style + "width:" + Layout_Width + ";";
                }
                if (Layout_Height != "")
                {
                    Module_content_style += "height:" + Layout_Height + ";";
                }
                Module_StartHtml = dr["starthtml"].ToString();
                Module_EndHtml = dr["endhtml"].ToString();
                // iswrap "1" puts a clearing div ahead of the module's start HTML.
                if (dr["iswrap"].ToString() == "1")
                {
                    Module_StartHtml = "<div class=\"clear\"></div>\r\n" + Module_StartHtml;
                }
                // Must follow the width and height steps above, because Get_Style appends the
                // style row's CSS to these values and then wraps them into attributes.
                Get_Style(Style_Id);
                // Built after show_num has been read so the TOP count is right; this path leaves
                // Site_UrlPrefix and Is_Static as set through the properties.
                Query_Sql = "select top " + Show_Num + " id from {pa:Sql_Table} where checked=1 {pa:Sql_Site} {pa:Sql_Sort} {pa:Sql_Condition} {pa:Sql_Zt} {pa:Sql_Order}";
            }
            dr.Close();
        }

        /// <summary>
        /// Fills the template in four steps: it resolves the site, sort, condition and topic
        /// fragments, then fetches up to Show_Num ids. Get_SortField then re-reads those ids as
        /// full rows, and the rows are sorted in memory by Sql_Order, because the second query's
        /// "id in(...)" does not keep the first query's order.
        /// </summary>
        protected DataTable Get_Data()
        {
            OleDbDataAdapter dlda;
            DataSet ds;

            // 0 means the current site; this has to happen before SortIds runs, since SortIds
            // reads the Sql_Site value built here.
            if (Tag_SiteId == 0)
            {
                Tag_SiteId = Site_Id;
            }
            if (Tag_SiteId > 0)
            {
                Sql_Site = "and site_id=" + Tag_SiteId;
            }
            if (!string.IsNullOrEmpty(Sql_Sort))
            {
                // Adds the conjunction needed after "checked=1". "sort_id=5" becomes "and
                // sort_id=5", while text already starting with "and" is left as it is.
                if (Sql_Sort.Trim().IndexOf("and") != 0)
                {
                    Sql_Sort = "and " + Sql_Sort;
                }
            }
            else if (Query_Table != "pa_alldata")
            {
                if (Sort_Id == 0)
                {
                    Sql_Sort = "";
                }
                else
                {
                    // SortIds returns the sort itself plus its final descendants. Sort 5 alone
                    // gives "5", matched with "sort_id=5"; with descendants 8 and 9 it gives
                    // "5,8,9", matched with "in(5,8,9)".
                    Sort_Ids = SortIds(Sort_Id);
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
            if (Zt_Id > 0 && Query_Table != "pa_alldata")
            {
                // zt_ids is matched with commas on both sides, so topic 7 matches ",3,7," but not
                // ",17,".
                Sql_Zt = " and iszt=1 and zt_ids like '%," + Zt_Id + ",%'";
            }
            // Fragments that were never set are null, and String.Replace with a null replacement
            // removes the placeholder, so unused filters disappear from the query.
            Query_Sql = Query_Sql.Replace("{pa:Sql_Table}", Query_Table).Replace("{pa:Sql_Site}", Sql_Site).Replace("{pa:Sql_Sort}", Sql_Sort).Replace("{pa:Sql_Condition}", Sql_Condition).Replace("{pa:Sql_Zt}", Sql_Zt).Replace("{pa:Sql_Order}", Sql_Order);

            ds = new DataSet();
            dlda = new OleDbDataAdapter(Query_Sql, conn);
            // Loads at most Show_Num rows, starting from the first one, into a table named
            // "default".
            dlda.Fill(ds, 0, Show_Num, "default");

            ds = Get_SortField(ds, Query_Table);
            // "order by id desc" becomes the DataView sort "id desc". ToTable then returns a
            // sorted copy, because the ids were fetched back without any order.
            ds.Tables["default"].DefaultView.Sort = Sql_Order.Replace("order by ", "");
            return ds.Tables["default"].DefaultView.ToTable();
        }

        /// <summary>
        /// Replaces the id-only rows with full rows for the same ids and returns the same DataSet.
        /// </summary>
        private DataSet Get_SortField(DataSet ds, string TheTable)
        {
            OleDbDataAdapter dlda;
            string ids;
            int count;

            count = ds.Tables["default"].Rows.Count;
            // Starting with "0" keeps the IN list valid when there are no rows, giving "id in(0)";
            // rows 4 and 9 give "0,4,9".
            ids = "0";
            for (int i = 0; i < count; i++)
            {
                ids = ids + "," + ds.Tables["default"].Rows[i]["id"].ToString();
            }
            // Clears the rows but keeps the "default" table, so the following Fill adds the
            // remaining columns of select * to it.
            ds.Clear();
            dlda = new OleDbDataAdapter("select * from " + TheTable + " where id in(" + ids + ")", conn);
            dlda.Fill(ds, "default");
            return ds;
        }

        /// <summary>
        /// 获取数据库中的SQL语句，
        /// </summary>
        /// <param name="Sql"></param>
        /// <returns>返回一个“DataTable”的数据值给该SQL语句。</returns>
        protected DataTable Get_Data(string Sql)
        {
            OleDbDataAdapter dlda;
            DataSet ds;
            DataTable dt;
            ds = new DataSet();
            dlda = new OleDbDataAdapter(Sql, conn);
            // Fills the result into a table named "zdy" inside a new DataSet each call.
            dlda.Fill(ds, "zdy");
            dt = ds.Tables["zdy"];
            return dt;
        }

        /// <summary>
        /// 执行SQL语句，
        /// </summary>
        /// <param name="field">字段名</param>
        /// <param name="Sql"></param>
        /// <returns>返回第一条记录中该字段的值，没有记录时返回空字符串。</returns>
        protected string Get_Data(string field, string Sql)
        {
            string tmpstr;
            OleDbCommand cmd;
            OleDbDataReader dr;

            tmpstr = "";
            cmd = new OleDbCommand(Sql, conn);
            dr = cmd.ExecuteReader();
            // Only the first row is read; with no rows the result stays empty.
            if (dr.Read())
            {
                tmpstr = dr[field].ToString();
            }
            dr.Close();
            return tmpstr;
        }
        /// <summary>
        /// 返回字段选项中与该值对应的显示文本，
        /// </summary>
        /// <param name="f_value">字段值</param>
        /// <param name="field">字段名</param>
        /// <param name="table">数据表</param>
        /// <returns>显示文本，没有对应选项时返回空字符串。</returns>
        protected string Get_FiledTxt(string f_value, string field, string table)
        {
            string Field_Values;
            string strSql;
            string[] tmpifeldvalue;
            string[] tmparrvalue;
            int i;
            string retsrt;
            OleDbCommand Field_command;
            OleDbDataReader Field_dr;

            retsrt = "";
            Field_Values = "";
            // OLE DB binds the "?" markers by position, so the two parameters must be added in the
            // same order as they appear in the SQL.
            strSql = "select items from pa_field where [field]=? and thetable=?";
            Field_command = new OleDbCommand(strSql, conn);
            Field_command.Parameters.AddWithValue("@field", field ?? "");
            Field_command.Parameters.AddWithValue("@thetable", table ?? "");
            Field_dr = Field_command.ExecuteReader();
            if (Field_dr.Read())
            {
                Field_Values = Field_dr["items"].ToString();
            }
            Field_dr.Close();
            if (Field_Values != "")
            {
                tmpifeldvalue = new string[2];
                // Treats line breaks and "|" alike as item separators. Items "1,Yes\r\n0,No"
                // become "1,Yes|0,No", and an f_value of "0" returns "No".
                Field_Values = Field_Values.Replace("\r\n", "|");
                tmparrvalue = Field_Values.Split('|');
                for (i = 0; i < tmparrvalue.Length; i++)
                {
                    // Only an item with exactly one comma is split into value and text; any other
                    // item, including one with several commas, is used whole as both.
                    if (tmparrvalue[i].Split(',').Length == 2)
                    {
                        tmpifeldvalue = tmparrvalue[i].Split(',');
                    }
                    else
                    {
                        tmpifeldvalue[0] = tmparrvalue[i];
                        tmpifeldvalue[1] = tmparrvalue[i];
                    }
                    // The first exact, case-sensitive match on the value wins; with no match the
                    // result stays empty.
                    if (tmpifeldvalue[0] == f_value)
                    {
                        retsrt = tmpifeldvalue[1];
                        break;
                    }
                }
            }
            return retsrt;
        }

        /// <summary>
        /// Runs a statement that returns no rows on the shared connection and discards the
        /// affected-row count.
        /// </summary>
        protected void Update_Data(string Sql)
        {
            OleDbCommand cmd;
            cmd = new OleDbCommand(Sql, conn);
            cmd.ExecuteNonQuery();
        }

        protected DataTable Get_File(string Table, string Field, int Id)
        {
            OleDbDataAdapter dlda;
            DataSet ds;

            // Table and field are positional parameters in that order, while Id is an int
            // concatenated into the text; rows are ordered by xuhao.
            sql = "select id,[title],[url],[thumbnail],[point],[downloads],[introduction],[permissions],[filesize],[thedate] from pa_file where thetable=? and field=? and detail_id=" + Id + " order by xuhao";
            ds = new DataSet();
            dlda = new OleDbDataAdapter(sql, conn);
            dlda.SelectCommand.Parameters.AddWithValue("@thetable", Table ?? "");
            dlda.SelectCommand.Parameters.AddWithValue("@field", Field ?? "");
            dlda.Fill(ds, "zdy");
            return ds.Tables["zdy"];
        }

        protected DataTable Get_Reply(string Table, int Id)
        {
            OleDbDataAdapter dlda;
            DataSet ds;

            // Same pattern as Get_File: the table name is bound as a parameter and the record id
            // is concatenated as an integer.
            sql = "select [site_id],[id],[reply],[username],[truename],[department],[thedate] from pa_reply where thetable=? and detail_id=" + Id;
            ds = new DataSet();
            dlda = new OleDbDataAdapter(sql, conn);
            dlda.SelectCommand.Parameters.AddWithValue("@thetable", Table ?? "");
            dlda.Fill(ds, "zdy");
            return ds.Tables["zdy"];
        }

        /// <summary>
        /// Merges a pa_style row into the module CSS, then turns each CSS value into markup-ready
        /// text. Example: box CSS "width:300px;" plus style CSS "border:0" gives box style
        /// "width:300px;border:0" wrapped as style="..." with a trailing space.
        /// </summary>
        private void Get_Style(string Style_Id)
        {
            OleDbCommand cmd;
            OleDbDataReader dr;

            // Style id "0" or empty skips the lookup, but the wrapping steps below still run on
            // the layout CSS.
            if (Style_Id != "0" && Style_Id != "")
            {
                sql = "select classname,module_box_style,module_box_inner,module_titlebox_style,module_title_style,module_more_style,module_content_style from pa_style where id=" + int.Parse(Style_Id);
                cmd = new OleDbCommand(sql, conn);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    Module_ClassName = dr["classname"].ToString();
                    Module_box_style = Module_box_style + dr["module_box_style"].ToString();
                    Module_box_inner = dr["module_box_inner"].ToString();
                    Module_titlebox_style = dr["module_titlebox_style"].ToString();
                    Module_title_style = dr["module_title_style"].ToString();
                    Module_more_style = dr["module_more_style"].ToString();
                    Module_content_style += dr["module_content_style"].ToString();
                }
                dr.Close();
            }
            // A class name gets a leading space so markup can append it after an existing class;
            // an empty one becomes "".
            Module_ClassName = string.IsNullOrEmpty(Module_ClassName) ? "" : " " + Module_ClassName;
            Module_box_style = string.IsNullOrEmpty(Module_box_style) ? "" : "style=\"" + Module_box_style + "\" ";
            Module_box_inner = string.IsNullOrEmpty(Module_box_inner) ? "" : "style=\"" + Module_box_inner + "\" ";
            Module_titlebox_style = string.IsNullOrEmpty(Module_titlebox_style) ? "" : "style=\"" + Module_titlebox_style + "\" ";
            Module_title_style = string.IsNullOrEmpty(Module_title_style) ? "" : "style=\"" + Module_title_style + "\" ";
            Module_more_style = string.IsNullOrEmpty(Module_more_style) ? "" : "style=\"" + Module_more_style + "\" ";
            Module_content_style = string.IsNullOrEmpty(Module_content_style) ? "" : "style=\"" + Module_content_style + "\" ";
        }

        /// <summary>
        /// Returns the given sort id followed by the ids of final sorts whose parent_ids contain
        /// it. Example: 5 with final descendants 8 and 9 gives "5,8,9"; with none it gives "5".
        /// </summary>
        protected string SortIds(int SortId)
        {
            string ids;
            OleDbCommand cmd;
            OleDbDataReader dr;

            ids = SortId.ToString();
            // Sql_Site is spliced into this query, so the site filter built earlier in Get_Data
            // also limits the sorts found here.
            sql = "select id from pa_sort where thetable=? " + Sql_Site + " and final_sort=1 and parent_ids like '%," + SortId + ",%'";
            cmd = new OleDbCommand(sql, conn);
            cmd.Parameters.AddWithValue("@thetable", Query_Table ?? "");
            dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                ids = ids + "," + dr["id"].ToString();
            }
            dr.Close();
            return ids;
        }

        /// <summary> 
        /// 返回指定数据表的默认排序值
        /// </summary> 
        /// <param name="TheTable">表名</param> 
        /// <returns>返回排序语句</returns> 
        private string Get_Sort(string TheTable)
        {
            string x;
            OleDbCommand cmd;
            OleDbDataReader dr;

            x = "";
            sql = "select default_sort from pa_table where thetable=?";
            cmd = new OleDbCommand(sql, conn);
            cmd.Parameters.AddWithValue("@thetable", TheTable ?? "");
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                x = dr["default_sort"].ToString();
            }
            dr.Close();
            // A missing pa_table row and an empty default_sort both give "id desc".
            if (x == "")
            {
                x = "id desc";
            }
            return x;
        }

        /// <summary>
        /// 返回栏目的链接地址
        /// </summary>
        /// <param name="SiteId">站点编号</param>
        /// <param name="Lanmu_Id">栏目编号</param>
        /// <param name="Lanmu_dir">栏目目录</param>
        /// <param name="Lanmu_File">栏目文件</param>
        /// <returns>链接地址</returns>
        protected string Lanmu_Url(int SiteId, int Lanmu_Id, string Lanmu_dir, string Lanmu_File, string zdyurl)
        {
            string tempstr;
            // A non-empty custom URL is returned as it is, and no site lookup is done.
            if (zdyurl != "")
            {
                return (zdyurl);
            }
            // For the current site, the prefix and static flag come from the fields; for another
            // site, Set_Site_Url reads them from pa_site.
            if (Site_Id == SiteId)
            {
                Current_UrlPrefix = Site_UrlPrefix;
                Current_IsStatic = Is_Static;
            }
            else
            {
                Set_Site_Url(SiteId);
            }
            if (Current_IsStatic == 1)
            {
                // Static example: prefix "/cn/", dir "news", file "index.html" gives
                // "/cn/news/index.html"; an empty dir gives "/cn/index.html". Dynamic mode gives
                // "/cn/index.aspx?lanmuid=3".
                tempstr = Current_UrlPrefix + (Lanmu_dir == "" ? "" : Lanmu_dir + "/") + Lanmu_File;
            }
            else
            {
                tempstr = Current_UrlPrefix + "index.aspx?lanmuid=" + Lanmu_Id;
            }
            return (tempstr);
        }

        /// <summary>
        /// 返回栏目的链接地址
        /// </summary>
        /// <param name="SiteId"> 站点ID</param>
        /// <param name="Lanmu_Id">栏目编号</param>
        /// <param name="SubLanmu_Id">子栏目编号</param>
        /// <param name="Parent_Dir">父栏目目录</param>
        /// <param name="Lanmu_dir">栏目目录</param>
        /// <param name="Sublanmu_Dir">子栏目目录</param>
        /// <returns>链接地址</returns>
        protected string Sublanmu_Url(int SiteId, int Lanmu_Id, int SubLanmu_Id, string Parent_Dir, string Lanmu_dir, string Sublanmu_Dir, string zdyurl)
        {
            string tempstr;

            if (zdyurl != "")
            {
                return (zdyurl);
            }
            if (Site_Id == SiteId)
            {
                Current_UrlPrefix = Site_UrlPrefix;
                Current_IsStatic = Is_Static;
            }
            else
            {
                Set_Site_Url(SiteId);
            }
            if (Current_IsStatic == 1)
            {
                // Prefix "/cn/", lanmu dir "news", parent dir "a" and sub dir "/sports" give
                // "/cn/news//a/sports", which the next step reduces to "/cn/news/a/sports".
                tempstr = Current_UrlPrefix + (Lanmu_dir == "" ? "" : Lanmu_dir + "/") + (Parent_Dir == "" ? "" : "/" + Parent_Dir) + Sublanmu_Dir;
                tempstr = Regex.Replace(tempstr, "(?<!:)//", "/");
            }
            else
            {
                tempstr = Current_UrlPrefix + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + SubLanmu_Id;
            }
            return (tempstr);
        }


        /// <summary>
        /// 返回栏目所属的名称
        /// </summary>
        /// <param name="sortid">栏目编号</param>
        /// <returns>栏目名称</returns>
        protected string Sort_Name(int sortid)
        {
            string tempstr;
            OleDbCommand cmd;
            OleDbDataReader dr;

            tempstr = "";
            sql = "select sort_name from pa_sort where id=" + sortid;
            cmd = new OleDbCommand(sql, conn);
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                tempstr = dr["sort_name"].ToString();
            }
            dr.Close();
            return tempstr;
        }
        /// <summary>
        /// 返回栏目或子栏目的链接地址
        /// </summary>
        /// <param name="DataSiteId">数据的站点编号</param>
        /// <param name="TheTable">数据表</param>
        /// <param name="Sort_Id">栏目编号</param>
        /// <returns>返回链接地址</returns>
        protected string Sort_Url(int DataSiteId, string TheTable, int Sort_Id)
        {
            string tempstr;
            string[] tmpSubId;
            OleDbCommand cmd;
            OleDbDataReader dr;
            string tmpstr;
            int i;
            string sortid;

            // Starting with "0" means a missing pa_sort row leaves only the "0" entry, so the
            // ancestor loop skips straight to the catch-all query.
            tmpstr = "0";
            tempstr = "";
            cmd = new OleDbCommand("select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1 and sort_id=" + Sort_Id + " and thetable=?", conn);
            cmd.Parameters.AddWithValue("@thetable", TheTable ?? "");
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                // Passes Site_Id rather than DataSiteId, so the link uses the current site's
                // prefix and static mode.
                tempstr = Sublanmu_Url(Site_Id, int.Parse(dr["lanmu_id"].ToString()), int.Parse(dr["id"].ToString()), dr["parent_dir"].ToString(), dr["lanmu_dir"].ToString(), dr["sublanmu_dir"].ToString(), dr["zdy_url"].ToString());
            }
            dr.Close();
            if (tempstr == "")
            {
                cmd = new OleDbCommand("select parent_ids from pa_sort where id=" + Sort_Id, conn);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    tmpstr = dr["parent_ids"].ToString();
                }
                dr.Close();
                // parent_ids ",0,3,12," splits into "", "0", "3", "12", ""; walking backwards with
                // empty entries and "0" skipped tries 12 and then 3.
                tmpSubId = tmpstr.Split(',');
                for (i = tmpSubId.Length - 1; i >= 0; i = i - 1)
                {
                    sortid = tmpSubId[i];
                    if (sortid != "" && sortid != "0")
                    {
                        cmd = new OleDbCommand("select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1 and sort_id=" + int.Parse(sortid) + " and thetable=?", conn);
                        cmd.Parameters.AddWithValue("@thetable", TheTable ?? "");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            tempstr = Sublanmu_Url(Site_Id, int.Parse(dr["lanmu_id"].ToString()), int.Parse(dr["id"].ToString()), dr["parent_dir"].ToString(), dr["lanmu_dir"].ToString(), dr["sublanmu_dir"].ToString(), dr["zdy_url"].ToString());
                            // The reader is closed before leaving the loop so the connection is
                            // free for later commands.
                            dr.Close();
                            break;
                        }
                        dr.Close();
                    }
                }
                if (tempstr == "")
                {
                    cmd = new OleDbCommand("select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1  and sort_id=0 and thetable=?", conn);
                    cmd.Parameters.AddWithValue("@thetable", TheTable ?? "");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        tempstr = Sublanmu_Url(Site_Id, int.Parse(dr["lanmu_id"].ToString()), int.Parse(dr["id"].ToString()), dr["parent_dir"].ToString(), dr["lanmu_dir"].ToString(), dr["sublanmu_dir"].ToString(), dr["zdy_url"].ToString());
                    }
                    dr.Close();
                }
            }
            return tempstr;
        }
        /// <summary>
        /// 返回详细页的链接地址
        /// </summary>
        /// <param name="dr">数据行</param>
        /// <param name="TheTable">数据表名称</param>
        /// <returns>返回链接地址</returns>
        protected string Detail_Url(DataRow dr, string TheTable)
        {
            string tempstr;

            tempstr = "";
            if (dr["source_id"].ToString() != "0")
            {
                // Rows[0] requires the source row to exist in the same table.
                dr = Get_Data("select * from " + TheTable + " where id=" + int.Parse(dr["source_id"].ToString())).Rows[0];
            }
            if (dr["site_id"].ToString() != Site_Id.ToString())
            {
                tempstr = Sort_Url(int.Parse(dr["site_id"].ToString()), TheTable, int.Parse(dr["sort_id"].ToString()));
                if (tempstr != "")
                {
                    // A link containing "&" is a query-string link, so the id is added as one more
                    // parameter; otherwise the link is a directory path and "/index.aspx?id=" is
                    // appended.
                    if (tempstr.IndexOf("&") > 0)
                    {
                        tempstr = tempstr + "&id=" + dr["id"].ToString();
                    }
                    else
                    {
                        tempstr = tempstr + "/index.aspx?id=" + dr["id"].ToString();
                    }
                }
            }
            if (tempstr == "")
            {
                tempstr = Detail_Url(int.Parse(dr["site_id"].ToString()), TheTable, dr["static_dir"].ToString(), dr["static_file"].ToString(), dr["lanmu_id"].ToString(), dr["sublanmu_id"].ToString(), dr["id"].ToString(), dr["zdy_url"].ToString(), dr["permissions"].ToString(), dr["html"].ToString());
            }
            return tempstr;
        }
        /// <summary>
        /// 返回详细页的链接地址
        /// </summary>
        /// <param name="dr">数据行</param>
        /// <returns>返回链接地址</returns>
        protected string Detail_Url(DataRow dr)
        {
            string tempstr;

            tempstr = "";
            if (dr["source_id"].ToString() != "0")
            {
                dr = Get_Data("select * from " + Query_Table + " where id=" + int.Parse(dr["source_id"].ToString())).Rows[0];
            }
            if (dr["site_id"].ToString() != Site_Id.ToString())
            {
                tempstr = Sort_Url(int.Parse(dr["site_id"].ToString()), Query_Table, int.Parse(dr["sort_id"].ToString()));
                if (tempstr != "")
                {
                    if (tempstr.IndexOf("&") > 0)
                    {
                        tempstr = tempstr + "&id=" + dr["id"].ToString();
                    }
                    else
                    {
                        tempstr = tempstr + "/index.aspx?id=" + dr["id"].ToString();
                    }
                }
            }
            if (tempstr == "")
            {
                tempstr = Detail_Url(int.Parse(dr["site_id"].ToString()), Query_Table, dr["static_dir"].ToString(), dr["static_file"].ToString(), dr["lanmu_id"].ToString(), dr["sublanmu_id"].ToString(), dr["id"].ToString(), dr["zdy_url"].ToString(), dr["permissions"].ToString(), dr["html"].ToString());
            }
            return tempstr;
        }
        /// <summary>
        /// 返回详细页的链接地址
        /// </summary>
        /// <returns>链接地址</returns>
        private string Detail_Url(int DataSiteId, string TheTable, string Static_Dir, string Static_File, string Lanmu_Id, string SubLanmu_Id, string dataid, string zdyurl, string notPermission, string pagetohtml)
        {
            string tempstr;
            DataTable dt;
            DataRow dr;

            // A custom URL wins over every other rule.
            if (zdyurl != "")
            {
                return (zdyurl);
            }
            if (Site_Id == DataSiteId)
            {
                Current_UrlPrefix = Site_UrlPrefix;
                Current_IsStatic = Is_Static;
            }
            else
            {
                Set_Site_Url(DataSiteId);
            }
            // Dynamic sites always get the query-string form, e.g.
            // "/cn/index.aspx?lanmuid=3&sublanmuid=7&id=42".
            if (Current_IsStatic != 1)
            {
                tempstr = Current_UrlPrefix + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + SubLanmu_Id + "&id=" + dataid;
            }
            else if (pagetohtml == "2" && notPermission == "")
            {
                tempstr = Current_UrlPrefix + (Static_Dir == "" ? "" : Static_Dir + "/") + (Static_File == "" ? dataid + ".html" : Static_File);
            }
            else if (pagetohtml == "1")
            {
                // Mode "1" uses a per-table file such as "/cn/article/detail_42.html" for table
                // "article".
                tempstr = Current_UrlPrefix + TheTable + "/detail_" + dataid + ".html";
            }
            else
            {
                // Other static cases link through the record's sub-section directory, ending in
                // "/index.aspx?id=42". SubLanmu_Id must parse as an int, and a missing sub-section
                // falls back to the query-string form.
                dt = Get_Data("select * from pa_sublanmu where id=" + int.Parse(SubLanmu_Id));
                if (dt.Rows.Count > 0)
                {
                    dr = dt.Rows[0];
                    tempstr = Sublanmu_Url(int.Parse(dr["site_id"].ToString()), int.Parse(dr["lanmu_id"].ToString()), int.Parse(dr["id"].ToString()), dr["parent_dir"].ToString(), dr["lanmu_dir"].ToString(), dr["sublanmu_dir"].ToString(), "") + "/index.aspx?id=" + dataid;
                }
                else
                {
                    tempstr = Current_UrlPrefix + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + SubLanmu_Id + "&id=" + dataid;
                }
            }
            return (tempstr);
        }

        /// <summary>
        /// Sets Current_UrlPrefix and Current_IsStatic for another site. The defaults "/" and 0
        /// stay when no pa_site row exists.
        /// </summary>
        private void Set_Site_Url(int SiteId)
        {
            OleDbCommand cmd;
            OleDbDataReader dr;
            string directory;
            string domain;

            Current_UrlPrefix = "/";
            Current_IsStatic = 0;
            cmd = new OleDbCommand("select [html],[directory],[domain],[html] from pa_site where id=" + SiteId, conn);
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                Current_IsStatic = int.Parse(dr["html"].ToString());
                directory = dr["directory"].ToString();
                domain = dr["domain"].ToString();
                if (domain != "")
                {
                    Current_UrlPrefix = "http://" + domain.Replace("http://", "") + "/";
                }
                if (directory != "")
                {
                    if (domain == "")
                    {
                        Current_UrlPrefix = "/" + directory + "/";
                    }
                    else
                    {
                        Current_UrlPrefix = Current_UrlPrefix + directory + "/";
                    }
                }
            }
            dr.Close();
        }

        /// <summary>
        /// Sets Site_UrlPrefix and Is_Static for the current site from pa_site. Unlike Set_Site_Url
        /// it ignores the domain, so the prefix is always root-relative, e.g. "/cn/" or "/".
        /// </summary>
        private void Get_Site_Info(int SiteId)
        {
            OleDbCommand cmd;
            OleDbDataReader dr;
            string directory;

            Site_UrlPrefix = "/";
            Is_Static = 0;
            cmd = new OleDbCommand("select [html],[directory],[domain],[html] from pa_site where id=" + SiteId, conn);
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                Is_Static = int.Parse(dr["html"].ToString());
                directory = dr["directory"].ToString();
                if (directory != "")
                {
                    Site_UrlPrefix = "/" + directory + "/";
                }
            }
            dr.Close();
        }


        #region 格式化字符串
        /// <summary>
        /// 添加超链接
        /// </summary>
        /// <param name="content">文本内容</param>
        /// <returns></returns>
        protected string Add_KeyLink(string content, int site_id, bool allreplace)
        {
            OleDbCommand cmd;
            OleDbDataReader dr;

            //读数据，放入Keys/Links:
            cmd = new OleDbCommand("select id,[key],[link] from pa_keylink", conn);
            // A positive site_id limits the keywords to that site; otherwise all rows are used.
            if (site_id > 0)
            {
                cmd = new OleDbCommand("select id,[key],[link] from pa_keylink where site_id=" + site_id, conn);
            }
            dr = cmd.ExecuteReader();

            var keys = new List<string>();
            var links = new List<string>();
            while (dr.Read())
            {
                keys.Add(dr["key"].ToString());
                links.Add(dr["link"].ToString());
            }
            dr.Close();

            // Matches each run of text between tags that is not inside an a or pre element, i.e.
            // runs followed by an opening a or pre tag or by the end of the content, never by its
            // closing tag first. Each run is processed by the lambda below; (?in) means
            // case-insensitive, explicit-capture only.
            var z = new Regex(@"(?in)[^<>]+(?=(<(?!/(pre|a))[^<>]*>[^<>]*)*(<(a|pre)\b|$))").Replace(content, m =>
            {
                string temp = m.Value;
                int length = temp.Length;
                for (int i = keys.Count - 1; i >= 0; i--)
                {
                    // Anchored at the start, this regex replaces only the first occurrence of the
                    // key that is not inside an existing a element within the run. Regex.Escape
                    // makes the key match literally; the link text is inserted as stored.
                    temp = Regex.Replace(temp, "(?is)^((?:(?:(?!"
                     + Regex.Escape(keys[i]) + "|</?a\\b).)*<a\\b(?:(?!</?a\\b).)*</a>)*(?:(?!"
                     + Regex.Escape(keys[i]) + "|</?a\\b).)*)(?<tag>"
                     + Regex.Escape(keys[i]) + ")", "$1<a href=\"" + links[i] + "\" class=\"keylink\" target=\"_blank\">${tag}</a>");

                    // A change in length shows that a link was inserted; without allreplace the
                    // key and its link are removed, so later runs leave it alone.
                    if (length != temp.Length && !allreplace)
                    {
                        keys.RemoveAt(i);
                        links.RemoveAt(i);
                    }
                    length = temp.Length;
                }
                return temp;
            });

            return z;
        }
        #region 字符串截取，一个汉字2个字符
        /// <summary>
        /// Truncates to Title_Num width units, counting characters in the regex's range as 2 and
        /// all others as 1. Example: "ab中文" with limit 5 counts 1, 2, 4, then 6 for the last
        /// character, which is over the limit, so the result is "ab中...". Any truncated result
        /// gains "...", which is not counted in the limit.
        /// </summary>
        protected string SubStr(string Title, int Title_Num, bool HtmlEncode)
        {
            int realL;
            Regex re;
            char[] mybytes;
            StringBuilder MysbTitle;
            string returnzt;
            if (Title_Num == 0)
            {
                return ("");
            }

            re = new Regex("[一-龥]+", RegexOptions.Compiled);
            mybytes = Title.ToCharArray();
            MysbTitle = new StringBuilder();
            realL = 0;
            for (int int_n = 0; int_n < mybytes.Length; int_n++)
            {
                if (re.IsMatch(mybytes[int_n].ToString()))
                {
                    realL += 2;
                }
                else
                {
                    realL++;
                }
                if (realL > Title_Num)
                {
                    break;
                }
                else
                {
                    MysbTitle.Append(mybytes[int_n]);
                }
            }
            // Shorter titles come back whole, without the ellipsis.
            if (!(MysbTitle.ToString() == Title))
            {
                MysbTitle.Append("...");
            }
            // Encoding happens after truncation, so an entity such as "&amp;" is never cut in
            // half.
            if (HtmlEncode)
            {
                returnzt = Server.HtmlEncode(MysbTitle.ToString());
            }
            else
            {
                returnzt = MysbTitle.ToString();
            }
            return returnzt;

        }
        #endregion
        /// <summary>
        /// 将换行和空格转换为HTML
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected string Ubb(string str)
        {
            string returnstr = "";
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace("\r\n", "<br>");
                // Every space becomes &nbsp;, so runs of spaces are kept in the HTML.
                str = str.Replace(" ", "&nbsp;");
                returnstr = str;
            }
            return returnstr;
        }

        // 转义字符串中的SQL特殊字符

        protected string Sql_Format(string str, bool isFuzzyQuery)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            // URL-encoding turns NUL characters into "%00", removing that sequence deletes them,
            // and decoding restores all other characters.
            str = Server.UrlDecode(Server.UrlEncode(str).Replace("%00", ""));

            str = str.Replace("'", "''");

            if (isFuzzyQuery)
            {
                // Order matters: "%" and "^" are bracketed only after the "[" and "]"
                // replacements, so the brackets they add are not escaped again.
                str = str.Replace("[]", "[[]]");
                str = str.Replace("[", "[[]");
                str = str.Replace("]", "[]]");
                str = str.Replace("_", "[_]");
                str = str.Replace("%", "[%]");
                str = str.Replace("^", "[^]");
            }

            return str;
        }
        #endregion
        /// <summary>
        /// True only for non-empty text that int.TryParse accepts, so "12" passes while "12a", "",
        /// null and numbers beyond the int range fail.
        /// </summary>
        private bool IsNumber(string str)
        {
            int x;
            bool Is = false;

            if (!string.IsNullOrEmpty(str))
            {
                Is = int.TryParse(str, out x);
            }

            return Is;
        }
    }
}
