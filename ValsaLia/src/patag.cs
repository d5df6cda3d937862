/*
 * A base web user control that opens an OleDb connection on page load, reads the current site's
 * URL prefix, its static-html flag and its paging link texts, and then gives derived controls
 * helpers for queries, paged fetching, URL building, keyword linking, title truncation and text
 * escaping. Page_Load sets CurrentPage from the "page" query string, and the paged Get_Data clamps
 * it once count has filled RecordCount and PageCount. The URL builders share the currentUrlPrefix
 * and currentIsStatic fields, which each builder refills before use, either from the site defaults
 * or from Load_SiteUrl for another site. Page_Load closes the connection when it finishes, so any
 * query helper called after that must be wrapped in Start and End.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Text;
using System.Web.Services;

namespace ValsaLia
{
    public class patag : UserControl
    {

        /// <summary>
        /// Created and opened in Page_Load; every query helper here runs on it and needs it open.
        /// </summary>
        private OleDbConnection MyConn;
        /// <summary>
        /// Holds exactly four paging link texts, filled by PageLinkDat; unused slots hold "".
        /// </summary>
        protected string[] APage_LinkText;
        protected int Site_Id;
        protected int UID;
        protected int MemberTypeId;
        protected int DepartmentId;
        /// <summary>
        /// PageSize is set by the paged Get_Data; RecordCount and PageCount are set by count;
        /// CurrentPage comes from the query string and is clamped only by the paged Get_Data.
        /// </summary>
        protected int PageSize;
        protected int RecordCount;
        protected int PageCount;
        protected int CurrentPage;
        protected string UserName;
        protected string Page_LinkInfo;
        /// <summary>
        /// Prefix and html flag for Site_Id, computed once by Load_Site and copied into the current
        /// fields whenever a URL for this site is built.
        /// </summary>
        private string siteUrlPrefix;
        /// <summary>
        /// Scratch values for whichever site the URL being built belongs to; every URL builder
        /// overwrites them.
        /// </summary>
        private string currentUrlPrefix;
        /// <summary>
        /// Overwritten by every Sort_Name call.
        /// </summary>
        private string Sort_Sql;
        private int siteIsStatic;
        private int currentIsStatic;

        /// <summary>
        /// Site_Id is read during Page_Load by Load_Site and PageLinkDat, so a value set after that
        /// point is not reflected in siteUrlPrefix or the link texts.
        /// </summary>
        public int SiteId
        {
            set
            {
                Site_Id = value;
            }

        }

        public int _UID
        {
            set
            {
                UID = value;
            }
        }

        public string _UserName
        {
            set
            {
                UserName = value;
            }
        }

        public int _MemberTypeId
        {
            set
            {
                MemberTypeId = value;
            }
        }

        public int _DepartmentId
        {
            set
            {
                DepartmentId = value;
            }
        }

        protected void Page_Load(object src, EventArgs e)
        {
            // The connection must be open before Load_Site and PageLinkDat run their queries.
            Conn TheConn = new Conn();
            this.MyConn = TheConn.OleDbConn();
            this.MyConn.Open();
            Load_Site();
            // A missing or non-numeric value gives page 1, e.g. "?page=abc"; "0" or "-3" parse and
            // are kept as they are until the paged Get_Data clamps them.
            if (IsPageNum(Request.QueryString["page"]))
            {
                CurrentPage = int.Parse(Request.QueryString["page"]);
            }
            else
            {
                CurrentPage = 1;
            }
            PageLinkDat();
            this.MyConn.Close();
        }

        /// <summary>
        /// Returns the named column of the first row as a string, or "" when the query returns no
        /// row; any further rows are ignored.
        /// </summary>
        protected string Get_Data(string field, string Sql)
        {
            string Rt;
            OleDbCommand MyCommand = new OleDbCommand(Sql, this.MyConn);
            OleDbDataReader MyReader = MyCommand.ExecuteReader();
            if (MyReader.Read())
            {
                Rt = MyReader[field].ToString();
            }
            else
            {
                Rt = "";
            }
            MyReader.Close();
            return Rt;
        }

        protected void Update_Data(string Sql)
        {
            OleDbCommand MyCommand = new OleDbCommand(Sql, this.MyConn);
            MyCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Fills every row of the result into a DataTable named "table".
        /// </summary>
        protected DataTable Get_Data(string Sql)
        {
            DataSet RtDataSet = new DataSet();
            OleDbDataAdapter MyCommand = new OleDbDataAdapter(Sql, this.MyConn);
            MyCommand.Fill(RtDataSet, "table");
            return RtDataSet.Tables["table"];
        }

        /// <summary>
        /// Counts first so the page can be clamped, then fetches one page. Example: 23 records and
        /// a page size of 10 give 3 pages; a requested page 5 becomes 3, so 20 rows are skipped and
        /// rows 21 to 23 are returned.
        /// </summary>
        protected DataTable Get_Data(string Query_Sql, string Count_Sql, int ThePageSize)
        {
            PageSize = ThePageSize;
            count(Count_Sql);
            // The upper clamp comes first: with no records PageCount is 0, CurrentPage drops to 0,
            // and the lower clamp then lifts it back to 1.
            if (CurrentPage > PageCount)
            {
                CurrentPage = PageCount;
            }
            if (CurrentPage < 1)
            {
                CurrentPage = 1;
            }
            DataSet RtDataSet = new DataSet();
            OleDbDataAdapter MyCommand = new OleDbDataAdapter(Query_Sql, this.MyConn);
            // The adapter skips the first (CurrentPage - 1) * PageSize rows of the full Query_Sql
            // result and keeps at most PageSize rows.
            MyCommand.Fill(RtDataSet, (CurrentPage - 1) * PageSize, PageSize, "default");
            return RtDataSet.Tables["default"];
        }

        /// <summary>
        /// Count_Sql must return a column named "co". A PageSize of 0 throws at the modulo.
        /// </summary>
        private void count(string Count_Sql)
        {
            OleDbCommand MyCommand;
            MyCommand = new OleDbCommand(Count_Sql, this.MyConn);
            OleDbDataReader MyReader = MyCommand.ExecuteReader();
            if (MyReader.Read())
            {
                RecordCount = int.Parse(MyReader["co"].ToString());
            }
            else
            {
                RecordCount = 0;
            }
            MyReader.Close();
            // This is ceiling division: 20 records with a size of 10 give 2 pages, and 21 records
            // give 3.
            if (RecordCount % PageSize == 0)
            {
                PageCount = RecordCount / PageSize;
            }
            else
            {
                PageCount = (RecordCount) / PageSize + 1;
            }
        }

        /// <summary>
        /// Returns "" when no pa_sort row has this id.
        /// </summary>
        protected string Sort_Name(int sortid)
        {
            string tempSort_Name;
            OleDbCommand MyCommand;
            Sort_Sql = "select sort_name from pa_sort where id=" + sortid;
            MyCommand = new OleDbCommand(Sort_Sql, this.MyConn);
            OleDbDataReader MyReader = MyCommand.ExecuteReader();
            if (MyReader.Read())
            {
                tempSort_Name = MyReader["sort_name"].ToString();
            }
            else
            {
                tempSort_Name = "";
            }
            MyReader.Close();
            return tempSort_Name;
        }

        /// <summary>
        /// Finds the URL of the sort-bound sub-column that lists a sort, in three stages: a
        /// sub-column bound to the sort itself, then one bound to any id in the sort's parent_ids,
        /// then one bound to sort_id 0 for the same table. Returns "" when none of these matches.
        /// </summary>
        protected string Sort_Url(int DataSiteId, string TheTable, int Sort_Id)
        {
            // The "0" default means that when no pa_sort row exists the split yields only "0",
            // which is skipped, and the search goes straight to the sort_id 0 stage.
            string tempparentids = "0", returnvalue = "";
            OleDbCommand MyCommand;
            OleDbDataReader MyReader;
            string[] ArrayIds;
            int i;
            string temp;
            string MySql = "select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1 and sort_id=" + Sort_Id + " and thetable=?";
            MyCommand = new OleDbCommand(MySql, this.MyConn);
            // OleDb binds ? placeholders by position, so the parameter name has no effect.
            MyCommand.Parameters.AddWithValue("@thetable", TheTable);
            MyReader = MyCommand.ExecuteReader();
            if (MyReader.Read())
            {
                returnvalue = Sublanmu_Url(Site_Id, int.Parse(MyReader["lanmu_id"].ToString()), int.Parse(MyReader["id"].ToString()), MyReader["parent_dir"].ToString(), MyReader["lanmu_dir"].ToString(), MyReader["sublanmu_dir"].ToString(), MyReader["zdy_url"].ToString());
            }
            MyReader.Close();
            if (returnvalue == "")
            {
                MySql = "select parent_ids from pa_sort where id=" + Sort_Id;
                MyCommand = new OleDbCommand(MySql, this.MyConn);
                MyReader = MyCommand.ExecuteReader();
                if (MyReader.Read())
                {
                    tempparentids = MyReader["parent_ids"].ToString();
                }
                MyReader.Close();
                ArrayIds = tempparentids.Split(',');
                // Walks parent_ids from its last entry to its first and stops at the first one
                // that has a sub-column. For example, "0,3,7" tries 7 and then 3.
                for (i = ArrayIds.Length - 1; i >= 0; i--)
                {
                    temp = ArrayIds[i];
                    if (temp != "" && temp != "0")
                    {
                        MySql = "select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1 and sort_id=" + int.Parse(temp) + " and thetable=?";
                        MyCommand = new OleDbCommand(MySql, this.MyConn);
                        MyCommand.Parameters.AddWithValue("@thetable", TheTable);
                        MyReader = MyCommand.ExecuteReader();
                        if (MyReader.Read())
                        {
                            returnvalue = Sublanmu_Url(Site_Id, int.Parse(MyReader["lanmu_id"].ToString()), int.Parse(MyReader["id"].ToString()), MyReader["parent_dir"].ToString(), MyReader["lanmu_dir"].ToString(), MyReader["sublanmu_dir"].ToString(), MyReader["zdy_url"].ToString());
                            // The reader is closed here because the break skips the Close call
                            // below it.
                            MyReader.Close();
                            break;
                        }
                        MyReader.Close();
                    }
                }
                if (returnvalue == "")
                {
                    MySql = "select parent_dir,lanmu_id,lanmu_dir,sublanmu_dir,zdy_url,id from pa_sublanmu where site_id=" + Site_Id + " and data_siteid=" + DataSiteId + " and is_sortsublanmu=1  and sort_id=0 and thetable=?";
                    MyCommand = new OleDbCommand(MySql, this.MyConn);
                    MyCommand.Parameters.AddWithValue("@thetable", TheTable);
                    MyReader = MyCommand.ExecuteReader();
                    if (MyReader.Read())
                    {
                        returnvalue = Sublanmu_Url(Site_Id, int.Parse(MyReader["lanmu_id"].ToString()), int.Parse(MyReader["id"].ToString()), (MyReader["parent_dir"].ToString()), (MyReader["lanmu_dir"].ToString()), (MyReader["sublanmu_dir"].ToString()), (MyReader["zdy_url"].ToString()));
                    }
                    MyReader.Close();
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// A non-empty zdyurl is returned as it is. Otherwise, in static mode with prefix "/",
        /// directory "news" and file "index.html" the result is "/news/index.html"; in dynamic mode
        /// it is prefix + "index.aspx?lanmuid=" + id.
        /// </summary>
        protected string Lanmu_Url(int SiteId, int Lanmu_Id, string Lanmu_dir, string Lanmu_File, string zdyurl)
        {
            string tempLanmu_Url;
            if (zdyurl != "")
            {
                tempLanmu_Url = zdyurl;
            }
            else
            {
                // Another site's URL prefix and html mode are loaded into the shared currentUrlPrefix
                // and currentIsStatic fields, so they must be reset from siteUrlPrefix and
                // siteIsStatic when the site is the current one.
                if (Site_Id != SiteId)
                {
                    Load_SiteUrl(SiteId);
                }
                else
                {
                    currentUrlPrefix = siteUrlPrefix;
                    currentIsStatic = siteIsStatic;
                }
                if (currentIsStatic == 1)
                {
                    tempLanmu_Url = currentUrlPrefix + (Lanmu_dir == "" ? "" : (Lanmu_dir + "/")) + Lanmu_File;
                }
                else
                {
                    tempLanmu_Url = currentUrlPrefix + "index.aspx?lanmuid=" + Lanmu_Id;
                }
            }
            return tempLanmu_Url;
        }

        /// <summary>
        /// Builds a sub-column URL the same way as Lanmu_Url, except that the dynamic form also
        /// carries sublanmuid. Static example: prefix "/", Lanmu_dir "news", empty Parent_Dir and
        /// Sublanmu_Dir "sports" give "/news/sports".
        /// </summary>
        protected string Sublanmu_Url(int SiteId, int Lanmu_Id, int SubLanmu_Id, string Parent_Dir, string Lanmu_dir, string Sublanmu_Dir, string zdyurl)
        {

            string temp;
            if (zdyurl != "")
            {
                temp = zdyurl;
            }
            else
            {
                if (Site_Id != SiteId)
                {
                    Load_SiteUrl(SiteId);
                }
                else
                {
                    currentUrlPrefix = siteUrlPrefix;
                    currentIsStatic = siteIsStatic;
                }
                if (currentIsStatic == 1)
                {
                    temp = currentUrlPrefix + (Lanmu_dir == "" ? "" : (Lanmu_dir + "/")) + (Parent_Dir == "" ? "" : "/" + Parent_Dir) + Sublanmu_Dir;
                    // Joining the directory parts can produce a double slash, for example "news/"
                    // followed by "/2024"; the replace collapses these, and the "//" after http:
                    // in a domain header is put back afterwards.
                    temp = temp.Replace("//", "/");
                    if (currentUrlPrefix.StartsWith("http://"))
                    {
                        temp = "http://" + temp.Substring("http:/".Length);
                    }
                }
                else
                {
                    temp = currentUrlPrefix + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + SubLanmu_Id;
                }
            }
            return temp;

        }

        /// <summary>
        /// If source_id is not "0", the row is swapped for the source record with that id in the
        /// same table before the URL is built; Rows[0] throws if that record is missing. The row
        /// must carry source_id, site_id, sort_id, static_dir, static_file, lanmu_id, sublanmu_id,
        /// id, zdy_url, permissions and html.
        /// </summary>
        protected string Detail_Url(DataRow dr, string TheTable)
        {
            string OutstrDetail_Url = "";
            if (dr["source_id"].ToString() != "0")
            {
                dr = Get_Data("select * from " + TheTable + " where id=" + dr["source_id"].ToString()).Rows[0];
            }
            // For a record from another site the URL comes from that site's sort-bound sub-column,
            // and Static_Url is used only when none is found.
            if (dr["site_id"].ToString() != Site_Id.ToString())
            {
                OutstrDetail_Url = Sort_Url(int.Parse(dr["site_id"].ToString()), TheTable, int.Parse(dr["sort_id"].ToString()));
                if (OutstrDetail_Url != "")
                {
                    // A URL with no "&" gets "/index.aspx?id=", e.g. "/news/sports" becomes
                    // "/news/sports/index.aspx?id=5". A dynamic URL such as
                    // "index.aspx?lanmuid=2&sublanmuid=4" gets "&id=5" instead.
                    if (OutstrDetail_Url.IndexOf("&") <= 0)
                    {
                        OutstrDetail_Url += "/index.aspx?id=" + dr["id"].ToString();
                    }
                    else
                    {
                        OutstrDetail_Url += "&id=" + dr["id"].ToString();
                    }
                }
            }
            if (OutstrDetail_Url == "")
            {
                OutstrDetail_Url = Static_Url(int.Parse(dr["site_id"].ToString()), TheTable, dr["static_dir"].ToString(), dr["static_file"].ToString(), dr["lanmu_id"].ToString(), dr["sublanmu_id"].ToString(), dr["id"].ToString(), dr["zdy_url"].ToString(), dr["permissions"].ToString(), dr["html"].ToString());
            }
            return OutstrDetail_Url;
        }

        /// <summary>
        /// A non-empty zdyurl is returned as it is. Sites that are not static always get the
        /// dynamic query form.
        /// </summary>
        private string Static_Url(int site_id, string table, string static_dir, string static_file, string lanmu_id, string sublanmu_id, string id, string zdyurl, string permissions, string pagehtml)
        {
            string temp;
            if (zdyurl != "")
            {
                temp = zdyurl;
            }
            else
            {
                if (Site_Id != site_id)
                {
                    Load_SiteUrl(site_id);
                }
                else
                {
                    currentUrlPrefix = siteUrlPrefix;
                    currentIsStatic = siteIsStatic;
                }
                if (currentIsStatic == 1)
                {
                    // A generated page (html "2") is linked directly only when permissions is
                    // empty. With an empty static_dir and static_file and id 42, the result is
                    // prefix + "42.html".
                    if (pagehtml == "2" && permissions == "")
                    {
                        temp = currentUrlPrefix + (static_dir == "" ? "" : (static_dir + "/")) + (static_file == "" ? (id + ".html") : static_file);
                    }
                    else if (pagehtml == "1")
                    {
                        // html "1" points to a detail page named after the table and the id.
                        temp = currentUrlPrefix + table + "/detail_" + id + ".html";
                    }
                    else
                    {
                        // In any other case the record is shown through its sub-column's page.
                        // Sublanmu_Url receives the sub-column's own site_id and so reloads the
                        // current prefix for that site.
                        DataTable otherurl = Get_Data("select * from pa_sublanmu where id=" + sublanmu_id);
                        if (otherurl.Rows.Count > 0)
                        {
                            DataRow rw_otherurl = otherurl.Rows[0];
                            temp = Sublanmu_Url(int.Parse(rw_otherurl["site_id"].ToString()), int.Parse(rw_otherurl["lanmu_id"].ToString()), int.Parse(rw_otherurl["id"].ToString()), rw_otherurl["parent_dir"].ToString(), rw_otherurl["lanmu_dir"].ToString(), rw_otherurl["sublanmu_dir"].ToString(), "") + "/index.aspx?id=" + id;
                        }
                        else
                        {
                            temp = currentUrlPrefix + "index.aspx?lanmuid=" + lanmu_id + "&sublanmuid=" + sublanmu_id + "&id=" + id;
                        }
                    }
                }
                else
                {
                    temp = currentUrlPrefix + "index.aspx?lanmuid=" + lanmu_id + "&sublanmuid=" + sublanmu_id + "&id=" + id;
                }
            }
            return temp;
        }

        /// <summary>
        /// Wraps configured keywords in content with links. A site_id of 0 or less loads the
        /// keywords of every site; otherwise only that site's keywords are loaded.
        /// </summary>
        protected string Add_KeyLink(string content, int site_id, bool allreplace)
        {
            string tempSql;

            if (site_id <= 0)
            {
                tempSql = "select id,[key],[link] from pa_keylink";
            }
            else
            {
                tempSql = "select id,[key],[link] from pa_keylink where site_id=" + site_id;
            }

            var data = new KeyLinkData();
            data.allreplace = allreplace;
            data.keys = new List<string>();
            data.links = new List<string>();
            var MyCommand = new OleDbCommand(tempSql, this.MyConn);
            var MyReader = MyCommand.ExecuteReader();

            while (true)
            {
                var Rt = MyReader.Read();
                if (Rt == false)
                {
                    break;
                }
                data.keys.Add(MyReader["key"].ToString());
                data.links.Add(MyReader["link"].ToString());
            }
            MyReader.Close();

            // Matches each run of text between tags whose path forward, skipping any tags other
            // than closing a or pre tags, reaches an opening <a or <pre or the end of the content.
            // Text inside an a or pre element meets its closing tag first, so it is not matched.
            // (?in) makes matching case-insensitive and capture explicit.
            Regex reg2 = new Regex(@"(?in)[^<>]+(?=(<(?!/(pre|a))[^<>]*>[^<>]*)*(<(a|pre)\b|$))");
            data.length = 0;
            data.temp = string.Empty;
            // One KeyLinkData instance serves every match. When allreplace is false, a key removed
            // after its first link stays removed for every later text run, so each key is linked
            // at most once in the whole content.
            return reg2.Replace(content, data.Replace_Key);
        }

        /// <summary>
        /// Cuts Title to a width budget where characters in the [一-龥] range count as 2 and every
        /// other character counts as 1, stopping before the character that would exceed the budget.
        /// Example: "ab中文" with 4 gives a=1, b=2, 中=4, then 文=6 breaks, so the result is "ab中...".
        /// The "..." is added beyond the budget, and encoding happens after it is added.
        /// </summary>
        protected string SubStr(string Title, int Title_Num, bool HtmlEncode)
        {
            string temp;
            // A budget of 0 returns "". A negative budget breaks at the first character, so a
            // non-empty title becomes "..." alone.
            if (Title_Num == 0)
            {
                temp = "";
            }
            else
            {
                Regex TheRegex = new Regex("[一-龥]+", RegexOptions.Compiled);
                char[] TheChars = Title.ToCharArray();
                StringBuilder Tempstr = new StringBuilder();
                int i = 0, j = 0;
                for (; j < TheChars.Length; j++)
                {
                    if (TheRegex.IsMatch(TheChars[j].ToString()))
                    {
                        i += 2;
                    }
                    else
                    {
                        i++;
                    }

                    if (i > Title_Num)
                    {
                        break;
                    }
                    Tempstr.Append(TheChars[j]);
                }

                if (Tempstr.ToString() != Title)
                {
                    Tempstr.Append("...");
                }

                if (HtmlEncode)
                {
                    temp = Server.HtmlEncode(Tempstr.ToString());
                }
                else
                {
                    temp = Tempstr.ToString();
                }
            }
            return temp;
        }

        /// <summary>
        /// Turns each CRLF pair into &lt;br&gt; and each space into &amp;nbsp;. A lone \n and every
        /// other character pass through unchanged; empty or null input returns "".
        /// </summary>
        protected string Ubb(string str)
        {
            string ReturnValue;
            if (string.IsNullOrEmpty(str))
            {
                ReturnValue = string.Empty;
            }
            else
            {
                str = str.Replace("\r\n", "<br>");
                str = str.Replace(" ", "&nbsp;");
                ReturnValue = str;
            }
            return ReturnValue;
        }

        /// <summary>
        /// Prepares text for an Access SQL string literal. Encoding and then decoding with "%00"
        /// dropped removes NUL characters while other characters round-trip; single quotes are then
        /// doubled.
        /// </summary>
        protected string Sql_Format(string str, bool isFuzzyQuery)
        {
            string ReturnValue;
            if (string.IsNullOrEmpty(str))
            {
                ReturnValue = string.Empty;
            }
            else
            {
                str = Server.UrlDecode(HttpContext.Current.Server.UrlEncode(str).Replace("%00", ""));
                str = str.Replace("'", "''");
                str = str.Replace("\"", "\"");
                // For LIKE patterns, wildcard characters are wrapped in brackets so they match
                // literally, e.g. "50%" becomes "50[%]" and "a_b" becomes "a[_]b".
                if (isFuzzyQuery)
                {
                    str = str.Replace("[]", "[[]]");
                    str = str.Replace("[", "[[]");
                    str = str.Replace("]", "[]]");
                    str = str.Replace("_", "[_]");
                    str = str.Replace("%", "[%]");
                    str = str.Replace("^", "[^]");
                }
                ReturnValue = str;
            }
            return ReturnValue;
        }

        private void Load_Site()
        {
            OleDbDataReader MyReader;
            string mylanmu_dir;
            string domain;
            siteUrlPrefix = "/";
            siteIsStatic = 0;
            // Sets the defaults for the current site; with no site row the prefix stays "/" and
            // html mode stays 0.
            string Sql = "select [html],[directory],[domain],[html] from pa_site where id=" + Site_Id;
            OleDbCommand MyCommand = new OleDbCommand(Sql, this.MyConn);
            MyReader = MyCommand.ExecuteReader();
            if (MyReader.Read())
            {
                siteIsStatic = int.Parse(MyReader["html"].ToString());
                mylanmu_dir = MyReader["directory"].ToString();
                domain = MyReader["domain"].ToString();
                if (domain != "")
                {
                    siteUrlPrefix = "http://" + domain.Replace("http://", "") + "/";
                }
                if (mylanmu_dir != "")
                {
                    if (domain == "")
                    {
                        siteUrlPrefix = "/" + mylanmu_dir + "/";
                    }
                    else
                    {
                        siteUrlPrefix += mylanmu_dir + "/";
                    }
                }
            }
            MyReader.Close();
        }

        /// <summary>
        /// Applies the same rules as Load_Site but writes the current fields. It resets them first
        /// so that a missing site row gives "/" and 0 instead of leaving the previous site's
        /// values.
        /// </summary>
        private void Load_SiteUrl(int SiteId)
        {
            OleDbDataReader MyReader;
            string mylanmu_dir;
            string domain;
            currentUrlPrefix = "/";
            currentIsStatic = 0;
            string Sql = "select [html],[directory],[domain],[html] from pa_site where id=" + SiteId;
            OleDbCommand MyCommand = new OleDbCommand(Sql, this.MyConn);
            MyReader = MyCommand.ExecuteReader();
            if (MyReader.Read())
            {
                currentIsStatic = int.Parse(MyReader["html"].ToString());
                mylanmu_dir = MyReader["directory"].ToString();
                domain = MyReader["domain"].ToString();
                if (domain != "")
                {
                    currentUrlPrefix = "http://" + domain.Replace("http://", "") + "/";
                }
                if (mylanmu_dir != "")
                {
                    if (domain == "")
                    {
                        currentUrlPrefix = "/" + mylanmu_dir + "/";
                    }
                    else
                    {
                        currentUrlPrefix += mylanmu_dir + "/";
                    }
                }
            }
            MyReader.Close();
        }

        /// <summary>
        /// Splits page_linktext on commas into the four slots. "First,Prev,Next,Last" fills all
        /// four, while "A,B" fills two and leaves the rest "". Page_LinkInfo stays "" when the site
        /// has no pa_webset row.
        /// </summary>
        private void PageLinkDat()
        {
            string[] LinkText;
            string Sql;

            // Four empty texts are the default; the copy loop below ignores stored items past the
            // fourth.
            APage_LinkText = new string[] { "", "", "", "" };
            // LinkText starts as the same array as APage_LinkText, so when there is no row the
            // loop copies the defaults onto themselves.
            LinkText = APage_LinkText;
            Page_LinkInfo = "";
            Sql = "select location_prefix,page_linktext,page_linkinfo from pa_webset where site_id=" + Site_Id;
            OleDbCommand MyCommand = new OleDbCommand(Sql, this.MyConn);
            OleDbDataReader MyReader = MyCommand.ExecuteReader();
            if (MyReader.Read())
            {
                LinkText = MyReader["page_linktext"].ToString().Split(',');
                Page_LinkInfo = MyReader["page_linkinfo"].ToString();
            }
            MyReader.Close();
            for (int i = 0; i < LinkText.Length && i < APage_LinkText.Length; i++)
            {
                APage_LinkText[i] = LinkText[i];
            }
        }

        /// <summary>
        /// Rewrites the current raw URL to point at a given page. "/list.aspx?x=1" with Page 3
        /// first gains "&amp;page=1" and then becomes "/list.aspx?x=1&amp;page=3"; an existing
        /// "page=2" is replaced in place.
        /// </summary>
        protected string GoPage(int Page)
        {
            string href, returnvalue;
            href = Request.RawUrl;

            if (href.IndexOf("page=") < 0)
            {
                if (href.IndexOf("?") >= 0)
                {
                    href += "&page=1";
                }
                else
                {
                    href += "?page=1";
                }
            }
            returnvalue = Regex.Replace(href, "page=\\d+", "page=" + Page, RegexOptions.IgnoreCase);
            return returnvalue;
        }


        public patag()
        {
        }

        /// <summary>
        /// Reopens the connection that Page_Load closed. Calling Open on an already open
        /// OleDbConnection throws InvalidOperationException.
        /// </summary>
        protected void Start()
        {
            this.MyConn.Open();
        }

        protected void End()
        {
            this.MyConn.Close();
        }

        /// <summary>
        /// Returns false for null or empty input and otherwise whether the text parses as an int,
        /// so "0" and "-2" are accepted.
        /// </summary>
        private bool IsPageNum(string PageStr)
        {
            bool ReturnValue;
            if (string.IsNullOrEmpty(PageStr))
            {
                ReturnValue = false;
            }
            else
            {
                int num1;
                ReturnValue = int.TryParse(PageStr, out num1);
            }
            return ReturnValue;
        }

        /// <summary>
        /// Carries the keyword and link lists and the scratch state across the match callbacks of
        /// one Add_KeyLink call.
        /// </summary>
        private sealed class KeyLinkData
        {
            public List<string> keys;
            public List<string> links;
            public int length;
            public string temp;
            public bool allreplace;

            /// <summary>
            /// Links the first eligible occurrence of each key within one text run. Keys are
            /// visited from last to first, so removing index i does not shift the indexes still to
            /// be visited.
            /// </summary>
            public string Replace_Key(Match m)
            {
                this.temp = m.Value;
                this.length = this.temp.Length;
                for (var i = this.keys.Count - 1; i >= 0; i--)
                {
                    // The anchored pattern first consumes text that contains neither the key nor
                    // an a tag, plus whole <a>…</a> elements, so the key is never linked inside a
                    // link, including one added here by an earlier key. Because ^ anchors the
                    // pattern, each call replaces at most one occurrence. Keys are escaped and so
                    // match literally.
                    this.temp = Regex.Replace(this.temp, "(?is)^((?:(?:(?!" + Regex.Escape(this.keys[i]) + "|</?a\\b).)*<a\\b(?:(?!</?a\\b).)*</a>)*(?:(?!" + Regex.Escape(this.keys[i]) + "|</?a\\b).)*)(?<tag>" + Regex.Escape(this.keys[i]) + ")", "$1<a href=\"" + this.links[i] + "\" target=\"keylink\">${tag}</a>");
                    // A change in length shows that a link was inserted. When allreplace is false
                    // the key is then dropped, which makes later runs skip it.
                    if (this.length != this.temp.Length && !this.allreplace)
                    {
                        this.keys.Remove(this.keys[i]);
                        this.links.Remove(this.links[i]);
                    }
                    // The length is reset so that the next key is compared against the text as it
                    // now stands.
                    this.length = this.temp.Length;
                }
                return this.temp;
            }
        }
    }
}
