/*
 * Adds or edits one topic record in pa_zt together with its display settings row in
 * pa_partparameter, then writes a user control file for it and, if the site is flagged for static
 * output, builds HTML. On first load it opens Conn, reads the site, builds the category option
 * HTML, fills the template dropdown and, when the query string carries a numeric id, loads that
 * record into the fields and controls. On postback Data_Update validates the form, saves both rows
 * through adapters, expands {pa:model} tags into control markup through MatchPa and PaReplace,
 * logs the action and ends the response with a script calling parent.postover. ModuleId must hold
 * the topic id before create runs, because PaReplace embeds it, and Conn must be open while create
 * runs.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ValsaLia
{
    /// <summary>
    /// Page for creating or editing a single topic, keyed by the numeric id query parameter; absent
    /// or non-numeric id means a new record.
    /// </summary>
    public class zt_add : System.Web.UI.Page
    {
        protected DropDownList D_csspath;
        protected TextBox Headzdy, Wztopzdy, Lanmuzdy, Banner, Wzbottomzdy, tb_title, tb_keywords, tb_description;
        protected Label Lb_sitedir, Lb_static;
        /// <summary>
        /// Conn is opened and closed by the page methods themselves. Sort_List is only ever
        /// appended to by the recursive sort calls, so it starts as null and grows into the full
        /// option list.
        /// </summary>
        OleDbConnection Conn; protected string Site_Dir, Zt_Dir, Zt_File, Sort_List, SortId, TheTitle, zt_Summary, zt_Content, Comment_Open, Comment_Check, Comment_Anonymous, FieldId;
        string siteHtml, SortIndent, this_username;
        /// <summary>
        /// ModuleId is copied from the saved topic id just before create, and PaReplace writes it
        /// into every generated control tag.
        /// </summary>
        int currentSiteId, ChannelsortNum, ModuleId;
        protected void Page_Load(object sender, EventArgs e)
        {
            Master_Valicate master = new Master_Valicate();
            master.Master_Check();
            // Int32.Parse throws if the SiteId cookie is missing or not a number, so the page
            // depends on it being set.
            currentSiteId = Int32.Parse(Request.Cookies["SiteId"].Value);
            this_username = master._UserName;
            Conn conni = new Conn();
            Conn = new OleDbConnection(conni.Constr());
            if (!this.Page.IsPostBack)
            {
                // BindTemplates has to run before ReadContent, because ReadContent picks the saved
                // template by looking up a dropdown item by its value.
                Conn.Open(); ReadSite(); sort(0); BindTemplates(); ReadContent(); Conn.Close();
            }
            else
            {
                // Data_Update closes the connection itself before it ends the response.
                Conn.Open(); Data_Update(); Conn.Close();
            }
        }
        //读取专题内容   
        private void ReadContent()
        {
            int ztId;
            string fielSql;
            OleDbCommand cmd;
            OleDbDataReader dr;
            // IsNumber accepts any run of digits, so a digit string too long for Int32 still
            // passes and then makes Int32.Parse throw.
            if (IsNumber(Request.QueryString["id"]))
            {
                ztId = Int32.Parse(Request.QueryString["id"]);
            }
            else
            {
                return;
            } fielSql = "select * from pa_zt where id=" + ztId;
            // If no pa_zt row matches, the topic fields stay null.
            cmd = new OleDbCommand(fielSql, Conn); dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                // Text fields are HTML-encoded for display, while SortId and the three comment
                // flags are kept raw.
                SortId = dr["sort_id"].ToString(); TheTitle = Server.HtmlEncode(dr["title"].ToString());
                zt_Summary = Server.HtmlEncode(dr["summary"].ToString()); zt_Content = Server.HtmlEncode(dr["content"].ToString());
                Zt_Dir = Server.HtmlEncode(dr["zt_dir"].ToString());
                Zt_File = Server.HtmlEncode(dr["zt_file"].ToString()); Comment_Open = dr["comment_open"].ToString();
                Comment_Check = dr["comment_check"].ToString(); Comment_Anonymous = dr["comment_anonymous"].ToString();
            }
            // The settings row for a topic is the pa_partparameter row for this site and topic
            // whose lanmu_id and sublanmu_id are both 0.
            dr.Close(); fielSql = "select * from pa_partparameter where site_id=" + currentSiteId + " and zt_id=" + ztId + " and lanmu_id=0 and sublanmu_id=0";
            cmd = new OleDbCommand(fielSql, Conn); dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                FieldId = dr["id"].ToString(); D_csspath.SelectedIndex = D_csspath.Items.IndexOf(D_csspath.Items.FindByValue(dr["zdy_csspath"].ToString()));
                tb_title.Text = dr["zdy_title"].ToString(); tb_keywords.Text = dr["zdy_keywords"].ToString();
                tb_description.Text = dr["zdy_description"].ToString(); Headzdy.Text = dr["zdy_head"].ToString();
                Wztopzdy.Text = dr["zdy_wztop"].ToString(); Lanmuzdy.Text = dr["zdy_lanmu"].ToString();
                Banner.Text = dr["zdy_banner"].ToString(); Wzbottomzdy.Text = dr["zdy_bottom"].ToString();
            }
            else
            {
                // If no settings row exists yet, a default one is inserted with member and search
                // flags set to 0, so a row is present when Data_Update saves.
                fielSql = "insert into pa_partparameter(site_id,lanmu_id,sublanmu_id,zt_id,ismember,issearch) values(" + currentSiteId + ",0,0," + ztId + ",0,0)";
                cmd = new OleDbCommand(fielSql, Conn); cmd.ExecuteNonQuery();
            }
            dr.Close();
        }
        protected void BindTemplates()
        {
            // Only subdirectories of /e/templates/ become items: the folder name is the text and
            // its web path is the value. Plain files are skipped.
            String SiteDir = Server.MapPath("/e/templates/"); foreach (System.IO.FileSystemInfo file in new System.IO.DirectoryInfo(SiteDir).GetFileSystemInfos())
            {
                if (!(file is System.IO.DirectoryInfo)) continue;
                System.IO.DirectoryInfo dir = (System.IO.DirectoryInfo)file; string FolerName = dir.Name;
                D_csspath.Items.Add(new ListItem(FolerName, "/e/templates/" + FolerName));
            }
        }
        //提交数据
        protected void Data_Update()
        {
            int ZtId, FrID;
            string sqlstr;
            // A missing or non-numeric sort field saves the topic under category 0.
            if (IsNumber(Request.Form["sort"]))
            {
                FrID = Int32.Parse(Request.Form["sort"]);
            }
            else
            {
                FrID = 0;
            } Site_Dir = Lb_sitedir.Text;
            // Only an empty title is replaced with "title"; a missing form field leaves TheTitle
            // null.
            TheTitle = Request.Form["zt_title"];
            if (TheTitle == "") TheTitle = "title";
            zt_Summary = Request.Form["zt_summary"]; zt_Content = Request.Form["zt_content"];
            Zt_Dir = Request.Form["zt_dir"];
            // A directory name that fails IsDirName falls back to the current year and month in
            // yyyy-MM form.
            if (!IsDirName(Zt_Dir)) Zt_Dir = System.DateTime.Now.ToString("yyyy-MM");
            Zt_File = Request.Form["zt_file"];
            // For example "index.html" splits into "index" and "html", both allowed, with a
            // 4-character extension, so it is kept. "a.b.html" gives three parts and "page.js" a
            // 2-character extension, so both get a timestamp name. A missing field is null and
            // Split would throw.
            if (!IsFileName(Zt_File)) Zt_File = System.DateTime.Now.ToString("ddHHmmss") + ".html";
            ZtId = 0;
            if (IsNumber(Request.QueryString["id"]))
                ZtId = Int32.Parse(Request.QueryString["id"]);
            // Looks for another topic with the same directory and file; id<>ZtId leaves out the
            // record being edited, and for a new record ZtId is 0.
            sqlstr = "select id from pa_zt where zt_dir='" + SQLStrFilter(Zt_Dir) + "' and zt_file='" + SQLStrFilter(Zt_File) + "' and id<>" + ZtId;
            OleDbCommand command = new OleDbCommand(sqlstr, Conn); OleDbDataReader dr = command.ExecuteReader();
            if (dr.Read())
            {
                // On a clash nothing is saved: the connection is closed, the parent frame gets the
                // message and the response ends.
                Conn.Close(); HttpContext.Current.Response.Write("<script>parent.postover('" + Zt_Dir + "/" + Zt_File + "已经存在,请重新设置生成路径!');</script>"); Response.End();
            }
            // For a new record id=0 matches no row, so the filled table is empty and a new row is
            // built below.
            dr.Close(); sqlstr = "select * from pa_zt where id=" + ZtId; DataSet ds = new DataSet();
            // The command builder gives the adapter the insert and update commands that da.Update
            // uses.
            OleDbDataAdapter da = new OleDbDataAdapter(sqlstr, Conn); OleDbCommandBuilder builder = new OleDbCommandBuilder(da);
            da.Fill(ds, "tb");
            DataRow newRow;
            if (ds.Tables["tb"].Rows.Count > 0)
            {
                newRow = ds.Tables["tb"].Rows[0];
            }
            else
            {
                newRow = ds.Tables["tb"].NewRow();
            } newRow["site_id"] = currentSiteId; newRow["site_dir"] = Site_Dir;
            newRow["sort_id"] = FrID; newRow["title"] = TheTitle;
            // The summary is cut to its first 250 characters; a null summary would throw on
            // Length.
            if (zt_Summary.Length > 250)
            {
                newRow["summary"] = zt_Summary.Substring(0, 250);
            }
            else
            {
                newRow["summary"] = zt_Summary;
            }
            newRow["content"] = zt_Content; newRow["zt_dir"] = Zt_Dir; newRow["zt_file"] = Zt_File;
            // int.Parse throws if comment_open is missing or not numeric. The other two flags
            // become 1 only for the exact value "1" and 0 otherwise.
            newRow["comment_open"] = int.Parse(Request.Form["comment_open"]);
            if (Request.Form["comment_check"] == "1")
            {
                newRow["comment_check"] = 1;
            }
            else
            {
                newRow["comment_check"] = 0;
            }
            if (Request.Form["comment_anonymous"] == "1")
            {
                newRow["comment_anonymous"] = 1;
            }
            else
            {
                newRow["comment_anonymous"] = 0;
            }
            // Counters, author and creation time are set only on a new row, so editing keeps the
            // existing values.
            if (ds.Tables["tb"].Rows.Count <= 0)
            {
                newRow["clicks"] = 0; newRow["comments"] = 0; newRow["comments_check"] = 0; newRow["username"] = this_username; newRow["thedate"] = System.DateTime.Now; ds.Tables["tb"].Rows.Add(newRow);
            }
            da.Update(ds, "tb"); Conn.Close();
            Conn.Open();
            if (ZtId == 0)
            {
                // A new topic's id is taken back as the highest pa_zt id saved under this
                // username; haveId gives 0 if none is found.
                ZtId = haveId();
            }
            sqlstr = "select * from pa_partparameter where site_id=" + currentSiteId + " and lanmu_id=0 and sublanmu_id=0 and zt_id=" + ZtId;
            ds = new DataSet();
            da = new OleDbDataAdapter(sqlstr, Conn); builder = new OleDbCommandBuilder(da); da.Fill(ds, "table1");
            if (ds.Tables["table1"].Rows.Count > 0)
            {
                newRow = ds.Tables["table1"].Rows[0];
            }
            else
            {
                newRow = ds.Tables["table1"].NewRow();
            }
            // BindTemplates runs only on the first load, so on postback the items must come from
            // the control's saved state; a SelectedIndex of -1 would throw here.
            newRow["zdy_csspath"] = D_csspath.Items[D_csspath.SelectedIndex].Value; newRow["zdy_title"] = tb_title.Text;
            newRow["zdy_keywords"] = tb_keywords.Text;
            // The description is cut to 250 characters, the same limit as the summary.
            if (tb_description.Text.Length > 250)
            {
                newRow["zdy_description"] = tb_description.Text.Substring(0, 250);
            }
            else
            {
                newRow["zdy_description"] = tb_description.Text;
            }
            newRow["zdy_head"] = Headzdy.Text; newRow["zdy_wztop"] = Wztopzdy.Text; newRow["zdy_lanmu"] = Lanmuzdy.Text;
            newRow["zdy_banner"] = Banner.Text; newRow["zdy_bottom"] = Wzbottomzdy.Text;
            // Only a new settings row gets its key columns and default flags; an existing row
            // keeps them.
            if (ds.Tables["table1"].Rows.Count == 0)
            {
                newRow["site_id"] = currentSiteId; newRow["zt_id"] = ZtId;
                newRow["lanmu_id"] = 0; newRow["sublanmu_id"] = 0; newRow["ismember"] = 0; newRow["issearch"] = 0;
                ds.Tables["table1"].Rows.Add(newRow);
            }
            // ModuleId is set before create because PaReplace reads it, and Conn is reopened
            // because PaReplace runs queries during create.
            da.Update(ds, "table1"); Conn.Close(); Conn.Open(); ModuleId = ZtId;
            create(zt_Content, ZtId.ToString());
            // Lb_static holds the site's html flag loaded by ReadSite; only the value "1" triggers
            // the static build.
            if (Lb_static.Text == "1")
            {
                Build_Html builHtml = new Build_Html();
                builHtml.Build_Zt(Site_Dir, Zt_Dir, Zt_File, ZtId.ToString());
            }
            Conn.Close();
            // No numeric id in the query means an add: it is logged as "add" and the parent is
            // also given zt_list.aspx. Otherwise it is logged as "edit".
            Log logi = new Log(); if (!IsNumber(Request.QueryString["id"]))
            {
                logi.Save(Int32.Parse(HttpContext.Current.Request.Cookies["SiteId"].Value), 1, "add", 1, this_username, "增加专题(" + TheTitle + ")"); HttpContext.Current.Response.Write("<script type='text/javascript'>parent.postover('提交成功!','zt_list.aspx');</script>");
            }
            else
            {
                logi.Save(Int32.Parse(HttpContext.Current.Request.Cookies["SiteId"].Value), 1, "edit", 1, this_username, "专题修改(" + TheTitle + ")"); HttpContext.Current.Response.Write("<script type='text/javascript'>parent.postover('提交成功!');</script>");
            }
            Response.End();
        }
        private int haveId()
        {
            int rtn = 0;
            // OleDb binds ? placeholders by position, so the parameter name has no effect; a null
            // username is sent as an empty string.
            string sqlst = "select top 1 id from pa_zt where username=? order by id desc";
            OleDbCommand cmd = new OleDbCommand(sqlst, Conn); cmd.Parameters.AddWithValue("@username", this_username ?? ""); OleDbDataReader dr = cmd.ExecuteReader(); if (dr.Read())
            {
                rtn = Int32.Parse(dr["id"].ToString());
            } dr.Close(); return rtn;
        }
        private void create(string Content, string CssID)
        {
            // Reads the shared template, puts the wrapped content in place of {pa:ReplaceContent}
            // and writes /e/zdytag/zt/<id>.ascx, replacing any earlier file.
            string TempletPath; System.Text.Encoding Encoder; System.IO.FileStream aspxFile; string ReadCode; TempletPath = Server.MapPath("/e/zdytag/template.ascx");
            Encoder = System.Text.Encoding.GetEncoding("UTF-8");
            using (System.IO.FileStream sourceFile = new System.IO.FileStream(TempletPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                // A tag carries ten comma-separated fields. For example {pa:model}1,3,0,a=1,id
                // desc,_blank,10,20,100,80{/pa:model} gives siteid 1, modelid 3, sortid 0,
                // sqlcondition "a=1", sqlsort "id desc", target "_blank", shownum 10, titlenum 20
                // and picture size 100 by 80.
                System.IO.StreamReader reader = new System.IO.StreamReader(sourceFile, Encoder); ReadCode = reader.ReadToEnd(); reader.Close(); string PatternStr = @"{pa:model}(?<siteid>\d+),(?<modelid>\d+),(?<sortid>\d+),(?<sqlcondition>[^{}]*),(?<sqlsort>[^{},]*),(?<target>[^{},]*),(?<shownum>\d+),(?<titlenum>\d+),(?<picwidth>\d+),(?<picheight>\d+){/pa:model}";
                // Before the tags are expanded, "<%" becomes "&lt;%", runat= becomes data-runat=
                // and "<!--#" loses its #. This keeps the content from adding server blocks,
                // server controls or include directives, while the markup that PaReplace adds
                // afterwards is left intact.
                Content = Regex.Replace(Regex.Replace(Content.Replace("<%", "&lt;%"), @"runat\s*=", "data-runat=", RegexOptions.IgnoreCase), @"<!--\s*#", "<!-- ", RegexOptions.IgnoreCase);
                Content = MatchPa(Content, PatternStr);
            }
            // The content is wrapped in the ztlanmu_box div before it goes into the template.
            Content = "<div class=\"lanmu_box\" id=\"ztlanmu_box\">\r\n" + Content + "</div>";
            ReadCode = ReadCode.Replace("{pa:ReplaceContent}", Content); TempletPath = Server.MapPath("/e/zdytag/zt/" + CssID + ".ascx");
            using (aspxFile = new System.IO.FileStream(TempletPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(aspxFile, Encoder)) { sw.Write(ReadCode); sw.Flush(); sw.Close(); aspxFile.Close(); }
            }
        }
        private string MatchPa(string Str, string Pattern)
        {
            // Each match becomes a regex of its own text and replaces only the first remaining
            // occurrence, so the i-th tag gets index i and its own control name M_i.
            MatchCollection Matches = Regex.Matches(Str, Pattern, RegexOptions.IgnoreCase); int i = 0; foreach (Match Math in Matches)
            {
                Regex ConClur = new Regex(Math.Value); Str = ConClur.Replace(Str, PaReplace(i.ToString(), Math.Groups["siteid"].Value, Math.Groups["modelid"].Value, Math.Groups["sortid"].Value, Math.Groups["sqlcondition"].Value, Math.Groups["sqlsort"].Value, Math.Groups["target"].Value, Math.Groups["shownum"].Value, Math.Groups["titlenum"].Value, Math.Groups["picwidth"].Value, Math.Groups["picheight"].Value), 1); i++;
            } return Str;
        }
        private string PaReplace(string index, string SiteId, string modelId, string sortId, string sqlCondition, string sqlOrder, string TheTarget, string ShowNum, string TitleNum, string Picwidth, string Picheight)
        {
            string ConBody = "", sqlstr;
            // Returning an empty string removes the tag from the output.
            if (!IsNumber(modelId)) return ConBody;
            // The model's thetable value names the folder of its control,
            // /e/zdymodel/<thetable>/module/<modelId>.ascx, and is also passed as TagTable.
            sqlstr = "select thetable from pa_model where id=" + Int32.Parse(modelId); OleDbCommand cmds = new OleDbCommand(sqlstr, Conn);
            OleDbDataReader drs = cmds.ExecuteReader();
            // An unknown model id also removes the tag.
            if (!drs.Read())
            {
                drs.Close(); return ConBody;
            } ConBody = "<% @ Register TagPrefix=\"ascx\" TagName=\"M_" + index + "\" src=\"/e/zdymodel/" + drs["thetable"].ToString() + "/module/" + modelId + ".ascx\"%>"; if (!IsNumber(sortId)) sortId = "0"; ConBody += "<ascx:M_" + index + " runat=\"server\" SiteId=" + SiteId.ToString() + " ZdyTag=1 ModuleId=\"" + ModuleId + "_" + index + "\"  TagTable=\"" + drs["thetable"].ToString() + "\" TagSortId=" + sortId + " TagZtId=" + ModuleId + "  SqlOrder=\"order by " + sqlOrder + "\" SqlCondition=\"" + ReShow2(sqlCondition) + "\" ShowNum=" + ShowNum + " TitleNum=" + TitleNum + " TitlePicWidth=" + Picwidth + " TitlePicHeight=" + Picheight + " TheTarget=\"" + TheTarget + "\"/>";
            // ConBody holds a Register directive plus a server control tag whose ModuleId is
            // "<topic id>_<index>"; a non-numeric sortId was replaced with "0".
            drs.Close(); return ConBody;
        }
        private string ReShow2(string sostr)
        {
            // Turns the slash-delimited tokens into \ * + ? $ ( ) [ ] { }, so a condition can hold
            // braces even though the tag pattern does not allow them in a field.
            string sstr; sstr = sostr.Replace("/fxg/", "\\").Replace("/xh/", "*").Replace("/jh/", "+").Replace("/wh/", "?").Replace("/my/", "$").Replace("/lykh/", "(").Replace("/rykh/", ")").Replace("/lfkh/", "[").Replace("/rfkh/", "]").Replace("/ldkh/", "{").Replace("/rdkh/", "}"); return sstr;
        }
        private void ReadSite()
        {
            // Reads the site directory and its static html flag; the two labels keep them for the
            // postback.
            Site_Dir = ""; string sqlstrs = "select [directory],[html]  from pa_site where id=" + currentSiteId; OleDbCommand command = new OleDbCommand(sqlstrs, Conn);
            OleDbDataReader dr = command.ExecuteReader();
            if (dr.Read())
            {
                Site_Dir = dr["directory"].ToString(); siteHtml = dr["html"].ToString();
            }
            else
            {
                // An unknown site id shows an alert, reloads the page and ends the response.
                Site_Dir = ""; siteHtml = "0"; HttpContext.Current.Response.Write("<script type='text/javascript'>alert('无效的siteid!');location.href=location.href</script>"); Response.End();
            }
            // Zt_File is given a timestamp default of the form yyyyMMddHHmmss.html.
            dr.Close(); Lb_sitedir.Text = Site_Dir; Lb_static.Text = siteHtml; Zt_File = System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".html";
        }
        private void sort(int ChID)
        {
            // Walks the category tree depth-first for pa_zt entries, children ordered by xuhao
            // then id, calling itself for each row before it reads the next one.
            OleDbDataReader dr; String SqlStr; SqlStr = "select id,sort_level,sort_name,final_sort from pa_sort where parent_id=" + ChID + " and site_id=" + currentSiteId + " and thetable='pa_zt' order by xuhao,id";
            OleDbCommand cmd = new OleDbCommand(SqlStr, Conn); dr = cmd.ExecuteReader(); while (dr.Read())
            {
                SortIndent = ""; ChannelsortNum = int.Parse(dr["sort_level"].ToString());
                // Indent is three &nbsp; per level above 1; for example level 3 gives six.
                for (int i = 0; i < (ChannelsortNum - 1); i++)
                {
                    SortIndent += "&nbsp;&nbsp;&nbsp;";
                }
                // Only final categories become selectable options; others are written as empty
                // optgroup labels.
                if (dr["final_sort"].ToString() == "1")
                {
                    Sort_List += "<option value='" + dr["id"] + "'>" + SortIndent + dr["sort_name"] + "</option>\r\n";
                }
                else
                {
                    Sort_List += "<optgroup Label='" + SortIndent + dr["sort_name"] + "'></optgroup>\r\n";
                } sort(int.Parse(dr["id"].ToString()));
            } dr.Close();
        }
        private string SQLStrFilter(string Str)
        {
            string outstr; if (Str != "" && Str != null)
            {
                // Single quotes are doubled so the value fits inside a quoted SQL string literal.
                outstr = Str.Replace("'", "''"); outstr = outstr.Replace("\"", "\"");
            }
            else
            {
                outstr = "";
            } return outstr;
        }
        private bool IsFileName(string Str)
        {
            // A valid name has exactly one dot, both parts pass IsDirName, and the extension is 3
            // or 4 characters long.
            string[] parts = Str.Split('.');
            if (parts.Length != 2) return false;
            if (!IsDirName(parts[0]) || !IsDirName(parts[1])) return false;
            return parts[1].Length >= 3 && parts[1].Length <= 4;
        }
        private bool IsDirName(string Str)
        {
            // Accepts only ASCII letters in either case, digits, underscore and hyphen; empty,
            // null or dotted strings fail.
            if (Str == null || Str == "") return false;
            string allowed = "0123456789abcdefghijklmnopqrstuvwxyz_-";
            string lower = Str.ToLower();
            for (int i = 0; i < lower.Length; i++)
            {
                if (allowed.IndexOf(lower[i]) == -1) return false;
            }
            return true;
        }
        private bool IsNumber(string Str)
        {
            // Accepts only digits, so signs, spaces and decimals fail, and leading zeros such as
            // "007" pass.
            if (string.IsNullOrEmpty(Str)) return false;
            string allowed = "0123456789";
            string lower = Str.ToLower();
            for (int i = 0; i < lower.Length; i++)
            {
                if (allowed.IndexOf(lower[i]) == -1) return false;
            }
            return true;
        }
        public zt_add()
        {
        }
    }
}
