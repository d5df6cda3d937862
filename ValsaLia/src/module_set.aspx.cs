/*
 * Edits one row of pa_module through a web form. The first request fills the controls from that
 * row, and a postback to Data_Update writes them back, can regenerate a custom-tag .ascx file,
 * rebuilds static pages and logs the change. On the first request Page_Load opens the connection
 * and calls Get_Site, Get_Model, Get_SortStr, Get_Data, Set_Site and Get_Sort in that order,
 * because Languages, the dropdown items and Site_Id must exist before the later calls read them.
 * Every helper shares the single OleDbConnection field and expects its caller to have opened it,
 * and site state such as IsHtml lives in plain fields that each request must reload.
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
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace ValsaLia
{
    public class module_set : System.Web.UI.Page
    {
        /// <summary>
        /// These placeholders are only shown or hidden here; on the first request their visibility
        /// follows the table query value, and Data_Update reads P2.Visible to decide whether the
        /// list-output settings are validated and saved.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder P1, P2;
        protected System.Web.UI.WebControls.RadioButton Layout_1, Layout_2, Layout_3, Wrap_1, Wrap_2, CleanContainer_0, CleanContainer_1, CleanContainer_2;
        protected System.Web.UI.WebControls.TextBox Content, Zdy_Tag, zdy_condition, Show_Num, Title_Num, TitlePic_Width, TitlePic_Height, Module_Width, Module_Height, Url, HeadContent, StartHtml, EndHtml;
        protected System.Web.UI.WebControls.DropDownList D_Model, D_ShowType, D_NotShowType, D_SortStr, D_Target, D_Style;
        protected System.Web.UI.WebControls.Label LblErr;

        /// <summary>
        /// Created anew in every Page_Load but opened only by the first-request branch there and by
        /// Data_Update; every helper below runs its commands on it and assumes it is open.
        /// </summary>
        System.Data.OleDb.OleDbConnection myconn;
        /// <summary>
        /// Site_List and Sort_List gather raw option markup by string concatenation, so they begin
        /// null on each request and must be rebuilt before the page is rendered again.
        /// </summary>
        protected string TheTable, Site_List, Sort_List, P_Sorts, Sort_Id, Zdy_Tag_Open, ModuleName, Module_Zttitle, Module_Ztid, LayoutStyle;
        protected string ShareSites;
        /// <summary>
        /// IsHtml, Languages and Site_Url are filled by Get_Site; Build_Msg and LogState carry the
        /// result of Build_Page into the log entry that Data_Update writes.
        /// </summary>
        string IsHtml, Site_Url, Languages, Module_Id, UserName, Build_Msg, LC, Domain;
        /// <summary>
        /// SiteId is the site from the request cookie, while Site_Id is the site the module takes
        /// its data from, which can differ when other sites are shared with the current one.
        /// </summary>
        int SiteId, Site_Id, LogState;

        /// <summary>
        /// Calls Master_Check before reading anything else, then takes the site from the SiteId
        /// cookie, which int.Parse requires to hold an integer.
        /// </summary>
        protected void Page_Load(object src, EventArgs e)
        {
            ValsaLia.Master_Valicate Master_ck = new ValsaLia.Master_Valicate();
            string type;
            Master_ck.Master_Check();
            UserName = Master_ck._UserName;
            LC = Master_ck._LC;
            Domain = Master_ck._Domain;
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);
            TheTable = Request.QueryString["table"];

            Conn myconn1 = new Conn();
            myconn = myconn1.OleDbConn();
            // On postbacks the controls keep their posted values, so only the first request loads
            // data, with the connection opened and closed around the whole load sequence.
            if (!Page.IsPostBack)
            {
                myconn.Open();
                Get_Site(SiteId);
                type = TheTable;

                // With no table value both placeholders stay hidden; "zdy" shows only P1 and any
                // other table value shows only P2.
                if (type == null)
                {
                    P1.Visible = false;
                    P2.Visible = false;
                }
                else if (type == "zdy")
                {
                    P1.Visible = true;
                }
                else
                {
                    P2.Visible = true;
                }

                // Get_Model and Get_SortStr must run before Get_Data, which selects stored values
                // in D_Model and D_SortStr with FindByValue and would find no items without them.
                Get_Model(Languages, TheTable);
                Get_SortStr(TheTable);
                Get_Data();
                // Set_Site runs after Get_Data so that the data site read from the row decides
                // which shared-site option is marked selected, and Get_Sort runs last because
                // Set_Site may reset Site_Id.
                Set_Site();
                Get_Sort(0);

                myconn.Close();
            }
            else
            {
                LblErr.Text = "";

            }
        }

        /// <summary>
        /// Loads the module named by the id query value into the form; a missing or non-numeric id
        /// becomes 0, and if no row has that Id the controls keep their defaults and Module_Ztid
        /// stays "0".
        /// </summary>
        void Get_Data()
        {
            int int_Id = 0;
            String str_Sql;
            OleDbCommand mycmd;
            OleDbDataReader myreader;

            if (IsNum(Request.QueryString["id"]))
            {
                int_Id = int.Parse(Request.QueryString["id"]);
            }
            Module_Ztid = "0";
            str_Sql = "select * from pa_module where Id=" + int_Id;
            mycmd = new OleDbCommand(str_Sql, myconn);
            myreader = mycmd.ExecuteReader();
            if (myreader.Read())
            {
                // A stored data site of 0 means the current cookie site.
                Site_Id = int.Parse(myreader["data_siteid"].ToString());
                if (Site_Id == 0)
                {
                    Site_Id = SiteId;
                }
                ModuleName = myreader["name"].ToString();
                Content.Text = myreader["content"].ToString();
                Zdy_Tag.Text = myreader["zdy_tag"].ToString();
                Zdy_Tag_Open = myreader["zdy_tag_open"].ToString();
                int modelid = int.Parse(myreader["model_id"].ToString());
                if (modelid != 0)
                {
                    // A model id of 0 leaves selected the placeholder item that Get_Model inserted
                    // at index 0.
                    D_Model.SelectedIndex = D_Model.Items.IndexOf(D_Model.Items.FindByValue(modelid.ToString()));
                }
                Sort_Id = myreader["sort_id"].ToString();
                // P_Sorts receives the comma-separated parent chain of the stored sort, or "0"
                // when that sort row is not found.
                P_Sorts = Get_ParentIds(Sort_Id);

                // FindByValue returns null when nothing matches and IndexOf(null) gives -1, so an
                // unknown stored value clears the selection and does not throw.
                D_ShowType.SelectedIndex = D_ShowType.Items.IndexOf(D_ShowType.Items.FindByValue(myreader["show_type"].ToString()));
                D_NotShowType.SelectedIndex = D_NotShowType.Items.IndexOf(D_NotShowType.Items.FindByValue(myreader["notshow_type"].ToString()));
                zdy_condition.Text = myreader["zdy_condition"].ToString();
                Module_Ztid = myreader["zt_id"].ToString();

                D_ShowType.Attributes.Add("onchange", "change_showtype()");
                D_NotShowType.Attributes.Add("onchange", "change_notshowtype()");
                if (myreader["zdy_sort"].ToString() != "")
                {
                    D_SortStr.SelectedIndex = D_SortStr.Items.IndexOf(D_SortStr.Items.FindByValue(myreader["zdy_sort"].ToString()));
                }
                D_Target.SelectedIndex
                    = D_Target.Items.IndexOf(D_Target.Items.FindByValue(myreader["target"].ToString()));
                Show_Num.Text = myreader["show_num"].ToString();
                Title_Num.Text = myreader["title_num"].ToString();
                //图片标题
                TitlePic_Width.Text = myreader["titlepic_width"].ToString();
                TitlePic_Height.Text = myreader["titlepic_height"].ToString();

                // Stored layout "2" checks Layout_3 and "1" checks Layout_2; anything else,
                // including the -1 that Data_Update writes for the show-box option, checks
                // Layout_1.
                LayoutStyle = myreader["layout"].ToString();
                switch (LayoutStyle)
                {
                    case "2":
                        Layout_3.Checked = true;
                        break;
                    case "1":
                        Layout_2.Checked = true;
                        break;
                    default:
                        Layout_1.Checked = true;
                        break;
                }
                // Data_Update stores sizes with a px suffix, so stripping it shows a bare number:
                // "300px" becomes "300", while "50%" is shown unchanged.
                Module_Width.Text = myreader["width"].ToString().Replace("px", "");
                String mh = myreader["height"].ToString().Replace("px", "");
                // An empty stored height, which Data_Update writes for "auto" or any non-numeric
                // entry, is shown back as "auto", so the value survives a save unchanged.
                if (mh != "")
                    Module_Height.Text = mh;
                else
                    Module_Height.Text = "auto";

                switch (myreader["iswrap"].ToString())
                {
                    case "1":
                        Wrap_2.Checked = true;
                        break;
                    default:
                        Wrap_1.Checked = true;
                        break;
                }
                switch (myreader["clean_container"].ToString())
                {
                    case "2":
                        CleanContainer_2.Checked = true;
                        break;
                    case "1":
                        CleanContainer_1.Checked = true;
                        break;
                    default:
                        CleanContainer_0.Checked = true;
                        break;
                }
                Url.Text = myreader["tourl"].ToString();
                HeadContent.Text = myreader["zdy_header"].ToString();
                Get_Style(myreader["zdy_style"].ToString());
                StartHtml.Text = myreader["starthtml"].ToString();
                EndHtml.Text = myreader["endhtml"].ToString();
            }
            myreader.Close();

            // The topic name is looked up only for a numeric id; if no pa_lanmu row with iszt=1
            // has that id, Module_Ztid is reset to "0" and Module_Zttitle stays null.
            if (Module_Ztid != "0" && IsNum(Module_Ztid))
            {
                str_Sql = "select name from pa_lanmu where iszt=1 and id=" + Module_Ztid;
                mycmd = new OleDbCommand(str_Sql, myconn);
                myreader = mycmd.ExecuteReader();
                if (myreader.Read())
                {
                    Module_Zttitle = Server.HtmlEncode(myreader["name"].ToString());
                }
                else
                {
                    Module_Ztid = "0";
                }
                myreader.Close();
            }
        }
        /// <summary>
        /// Returns the parent_ids text of one pa_sort row, or "0" when no row matches; sortid is
        /// placed into the SQL as given, so callers pass a numeric id.
        /// </summary>
        string Get_ParentIds(String sortid)
        {
            String join_parentids;
            String str_Sql;
            OleDbCommand mycmd;
            OleDbDataReader myreader;
            join_parentids = "0";
            str_Sql = "select parent_ids from pa_sort where id=" + sortid;
            mycmd = new OleDbCommand(str_Sql, myconn);
            myreader = mycmd.ExecuteReader();
            if (myreader.Read())
            {
                join_parentids = myreader["parent_ids"].ToString();
            }
            myreader.Close();
            return join_parentids;
        }

        /// <summary>
        /// Builds the data-site option markup: the current site first, always marked selected, then
        /// each site named in its share_sites column, ordered by xuhao, with the one equal to
        /// Site_Id also marked selected.
        /// </summary>
        void Set_Site()
        {
            OleDbDataReader myreader;
            String myconstr;
            ShareSites = "";
            myconstr = "select sitename,share_sites from pa_site where id=" + SiteId;
            OleDbCommand mycmd = new OleDbCommand(myconstr, myconn);
            myreader = mycmd.ExecuteReader();
            if (myreader.Read())
            {
                ShareSites = myreader["share_sites"].ToString();
                Site_List += "<option value='" + SiteId + "' selected>当前站点(" + myreader["sitename"].ToString() + ")</option>";
            }
            myreader.Close();
            // With no shared sites the module can only draw on the current site, so Site_Id is set
            // back to SiteId before Get_Sort uses it.
            if (ShareSites == "")
            {
                Site_Id = SiteId;
                return;
            }
            String str_Sql;
            // share_sites is inserted into the IN list as it stands, so it has to be a
            // comma-separated list of ids such as "2,5".
            str_Sql = "select id,sitename from pa_site where id in(" + ShareSites + ") order by xuhao";
            OleDbCommand mycmd1 = new OleDbCommand(str_Sql, myconn);
            myreader = mycmd1.ExecuteReader();
            while (myreader.Read())
            {
                Site_List += "<option value='" + myreader["id"].ToString() + "'" + (Site_Id.ToString() == myreader["id"].ToString() ? " selected" : "") + ">" + myreader["sitename"].ToString() + "</option>\r\n";
            }
            myreader.Close();
        }

        /// <summary>
        /// Appends one option for each sort whose parent is parent_id and that belongs to TheTable
        /// and Site_Id; both callers pass 0, giving only the top level.
        /// </summary>
        void Get_Sort(int parent_id)
        {
            String str_Sql;
            OleDbCommand mycmd;
            OleDbDataReader myreader;

            str_Sql = "select id,sort_level,sort_name,final_sort from pa_sort where parent_id=" +
                parent_id + " and thetable=? and site_id=" + Site_Id + " order by xuhao";
            mycmd = new OleDbCommand(str_Sql, myconn);
            // OleDb binds ? placeholders by position and ignores the parameter name; a null table
            // is sent as an empty string.
            mycmd.Parameters.AddWithValue("@thetable", TheTable ?? "");
            myreader = mycmd.ExecuteReader();
            while (myreader.Read())
            {
                Sort_List += "<option value='" + myreader["id"].ToString() + "'>" + myreader["sort_name"].ToString() + "</option>" + "\r\n";
            }
            myreader.Close();


        }
        /// <summary>
        /// Saves the posted form into the module row, then rebuilds pages, writes a log entry and
        /// answers with a script. It runs on a postback, so it opens the connection itself and
        /// closes it on each exit path before the response ends.
        /// </summary>
        protected void Data_Update(object src, EventArgs e)
        {
            int model_id = 0, sort_id = 0, show_num = 0, title_num = 0, titlepic_width = 150, titlepic_height = 150;
            string show_type = "", notshow_type = "", zdy_sort = "", target = "";
            int int_Id, layout, iswrap, cleancontainer;
            string width, height;

            myconn.Open();
            //列表输出设置
            if (P2.Visible)
            {
                // List settings are read only when P2 was shown. An unchosen model aborts the
                // save, and Get_Sort first refills Sort_List, because that markup is not kept
                // between requests and the re-rendered page would otherwise have an empty sort
                // list.
                if (D_Model.SelectedItem.Value == "0")
                {
                    Response.Write("<script type='text/javascript'>parent.postover('提交失败,请选择要调用的模块模型!');</script>");
                    Get_Sort(0);
                    myconn.Close();
                    return;
                }
                model_id = int.Parse(D_Model.SelectedItem.Value);

                // data_site and sort come from raw form fields rather than server controls, and a
                // missing or non-numeric value falls back to 0.
                if (IsNum(Request.Form["data_site"]))
                {
                    Site_Id = int.Parse(Request.Form["data_site"]);
                }
                else
                {
                    Site_Id = 0;
                }
                if (IsNum(Request.Form["sort"]))
                {
                    sort_id = int.Parse(Request.Form["sort"]);
                }
                else
                {
                    sort_id = 0;
                }
                show_type = D_ShowType.SelectedItem.Value;
                notshow_type = D_NotShowType.SelectedItem.Value;
                zdy_sort = D_SortStr.SelectedItem.Value;
                target = D_Target.SelectedItem.Value;
                // Blank or non-numeric entries fall back to show_num 5 and title_num 50, and the
                // picture size keeps the 150 by 150 declared above.
                if (IsNum(Show_Num.Text.Trim()))
                    show_num = int.Parse(Show_Num.Text.Trim());
                else
                    show_num = 5;
                if (IsNum(Title_Num.Text.Trim()))
                    title_num = int.Parse(Title_Num.Text.Trim());
                else
                    title_num = 50;
                if (IsNum(TitlePic_Width.Text.Trim()))
                    titlepic_width = int.Parse(TitlePic_Width.Text.Trim());
                if (IsNum(TitlePic_Height.Text.Trim()))
                    titlepic_height = int.Parse(TitlePic_Height.Text.Trim());
            }
            // The id query value must be an integer here; unlike Get_Data there is no fallback to
            // 0.
            int_Id = int.Parse(Request.QueryString["id"]);

            //显示设置
            layout = 0;
            Sort_Id = Request.Form["sort"];
            // Layout_3 maps to 2, Layout_2 to 1 and anything else to 0; a ck_showbox form value of
            // "1" then overrides all of these with -1.
            if (Layout_3.Checked)
            {
                layout = 2;
            }
            else if (Layout_2.Checked)
            {
                layout = 1;
            }
            if (Request.Form["ck_showbox"] == "1")
            {
                layout = -1;
            }
            // Width is used only for layouts 1 and 2, so layouts 0 and -1 always store 100%. For
            // those layouts "300" becomes "300px", "50%" stays "50%", "50%px" passes the numeric
            // test but holds both units and falls back to "100%", and "abc" or "0" keeps "100%".
            width = "100%";
            height = "";
            if (layout > 0)
            {
                if (IsNum(Module_Width.Text.Trim().Replace("%", "").Replace("px", "")) && Module_Width.Text != "0")
                {
                    width = Module_Width.Text.Trim();
                }
                if (!(width.IndexOf("%") >= 1 || width.IndexOf("px") >= 1))
                {
                    width += "px";
                }
                if (width.IndexOf("%") > 0 && width.IndexOf("px") > 0)
                {
                    width = "100%";
                }
            }
            // Height applies to every layout: "200" becomes "200px", "40%" stays as it is, and
            // "auto" or any non-numeric entry is stored as an empty string.
            if (IsNum(Module_Height.Text.Trim().Replace("%", "").Replace("px", "")))
            {
                height = Module_Height.Text.Trim();
            }
            if (height != "" && !(height.IndexOf("%") >= 1 || height.IndexOf("px") >= 1))
            {
                height += "px";
            }
            if (height.IndexOf("%") > 0 && height.IndexOf("px") > 0)
            {
                height = "";
            }
            // These radio mappings are the inverse of the switches in Get_Data, so a change to one
            // side needs the same change on the other.
            iswrap = 0;
            if (Wrap_2.Checked)
            {
                iswrap = 1;
            }
            cleancontainer = 0;
            if (CleanContainer_2.Checked)
            {
                cleancontainer = 2;
            }
            else if (CleanContainer_1.Checked)
            {
                cleancontainer = 1;
            }

            String str_Sql;
            DataSet myds;
            OleDbDataAdapter myda;
            DataRow myrow;
            // OleDbCommandBuilder derives the UPDATE for the adapter from this select *, which
            // requires the table's primary key to be among the returned columns.
            str_Sql = "select * from pa_module  where id=" + int_Id;
            myds = new DataSet();
            myda = new OleDbDataAdapter(str_Sql, myconn);
            OleDbCommandBuilder mycb = new OleDbCommandBuilder(myda);

            myda.Fill(myds, "table1");
            if (myds.Tables["table1"].Rows.Count > 0)
            {
                myrow = myds.Tables["table1"].Rows[0];

                myrow["content"] = Content.Text;
                myrow["zdy_tag"] = Zdy_Tag.Text;
                // When the custom tag is switched on, the .ascx file is regenerated from the
                // posted tag text at once, before the row update below and independently of it.
                if (Request.Form["ZdyTag_Open"] == "1")
                {
                    myrow["zdy_tag_open"] = 1;
                    Get_Content(Zdy_Tag.Text);
                }
                else
                {
                    myrow["zdy_tag_open"] = 0;
                }

                if (P2.Visible)
                {
                    myrow["data_siteid"] = Site_Id;
                    myrow["model_id"] = model_id;
                    myrow["sort_id"] = sort_id;
                    myrow["show_type"] = show_type;
                    myrow["notshow_type"] = notshow_type;
                    myrow["zdy_condition"] = zdy_condition.Text.Trim();

                    // zt_id changes only when zt_list is numeric; otherwise the stored topic is
                    // kept.
                    if (IsNum(Request.Form["zt_list"]))
                    {
                        myrow["zt_id"] = int.Parse(Request.Form["zt_list"]);
                    }
                    myrow["zdy_sort"] = zdy_sort;
                    myrow["target"] = target;
                    myrow["show_num"] = show_num;
                    myrow["title_num"] = title_num;
                    myrow["titlepic_width"] = titlepic_width;
                    myrow["titlepic_height"] = titlepic_height;
                }
                myrow["layout"] = layout;
                myrow["width"] = width;
                myrow["height"] = height;
                myrow["iswrap"] = iswrap;
                myrow["clean_container"] = cleancontainer;
                myrow["tourl"] = Cut_Str(Url.Text.Trim());
                myrow["zdy_style"] = D_Style.SelectedItem.Value;
                myrow["zdy_header"] = HeadContent.Text;
                myrow["starthtml"] = StartHtml.Text;
                myrow["endhtml"] = EndHtml.Text;

                // The row is written only when Check_LC passes; the page rebuild, log entry and
                // success script below run in either case, and also when no row with this id
                // exists.
                if (Check_LC())
                    myda.Update(myds, "table1");
            }
            // Get_Site is called again because IsHtml and the other site fields are plain fields
            // that start empty on a postback, and Build_Page returns at once unless IsHtml is "1".
            Get_Site(SiteId);
            Build_Msg = "";
            // LogState starts at 1 and Build_Page lowers it to 0 on a failed build, whose message
            // it also appends to Build_Msg for the log text.
            LogState = 1;
            Build_Page();
            myconn.Close();
            Log Log_Class = new Log();
            Log_Class.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", LogState, UserName,
           "模块设置(名称：" + Request.Form["ModuleName"] + ")" + Build_Msg);
            Response.Write("<script type='text/javascript'>parent.postover('提交成功!');</script>");
            // Response.End stops the request after the script, so the normal page output does not
            // follow it.
            Response.End();
        }
        /// <summary>
        /// Writes a per-module user control: it reads the template .ascx, puts the processed tag
        /// text in place of {pa:ReplaceContent} and saves the result as
        /// /e/zdytag/module/&lt;id&gt;.ascx, replacing any earlier file.
        /// </summary>
        void Get_Content(string zdytag)
        {
            string tempPath = Server.MapPath("/e/zdytag/template.ascx");
            Encoding encoding = Encoding.GetEncoding("UTF-8");

            FileStream fs1 = new FileStream(tempPath, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs1, encoding);
            string Str = sr.ReadToEnd();
            sr.Close();

            string modelRegText = "{pa:model}(?<siteid>\\d+),(?<modelid>\\d+),(?<sortid>\\d+),(?<sqlcondition>[^{}]*),(?<ztid>\\d+),(?<sqlsort>[^{},]*),(?<target>[^{},]*),(?<shownum>\\d+),(?<titlenum>\\d+),(?<picwidth>\\d+),(?<picheight>\\d+){/pa:model}";
            //替换内容中的列表样式标签
            zdytag = Regex.Replace(Regex.Replace(zdytag.Replace("<%", "&lt;%"), @"runat\s*=", "data-runat=", RegexOptions.IgnoreCase), @"<!--\s*#", "<!-- ", RegexOptions.IgnoreCase);
            // The line above turns "<%" into "&lt;%", "runat=" into "data-runat=" and "<!--#" into
            // a plain comment, so the posted text is not compiled as code blocks, server controls
            // or include directives. Model tags are expanded only after that, so the directives
            // and runat attributes they generate stay intact.
            zdytag = ReplaceModelTag(zdytag, modelRegText);
            Str = Str.Replace("{pa:ReplaceContent}", zdytag);

            // The file name is taken from the id query value, the same value Data_Update parsed as
            // an integer before calling this.
            string filepath = Server.MapPath("/e/zdytag/module/" + Request.QueryString["id"] + ".ascx");
            FileStream filehandle = new FileStream(filepath, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(filehandle, encoding);
            sw.Write(Str);
            sw.Flush();
            sw.Close();
            filehandle.Close();
        }
        /// <summary>
        /// Expands every {pa:model}…{/pa:model} tag, case-insensitively. For example,
        /// {pa:model}1,3,0,,0,id desc,_blank,10,30,150,150{/pa:model} gives site 1, model 3, sort
        /// 0, an empty condition, topic 0, order "id desc", target _blank, 10 items, title 30 and a
        /// 150 by 150 picture.
        /// </summary>
        string ReplaceModelTag(string Template, string modelRegText)
        {
            Module_Id = Request.QueryString["id"];
            MatchCollection mc = Regex.Matches(Template, modelRegText, RegexOptions.IgnoreCase);
            int i = 0;
            foreach (Match EveryMatch in mc)
            {
                // The text of each match becomes its own pattern, and Replace is limited to one
                // occurrence, so the first remaining copy is swapped out; two identical tags are
                // therefore replaced in turn. The counter i gives each generated control a
                // distinct tag name: M_0, M_1 and so on.
                Regex regMatch = new Regex(EveryMatch.Value);
                Template = regMatch.Replace(Template, Get_ModelData(i++.ToString(), EveryMatch.Groups["siteid"].Value, EveryMatch.Groups["modelid"].Value, EveryMatch.Groups["sortid"].Value, EveryMatch.Groups["sqlcondition"].Value, EveryMatch.Groups["ztid"].Value, EveryMatch.Groups["sqlsort"].Value, EveryMatch.Groups["target"].Value, EveryMatch.Groups["shownum"].Value, EveryMatch.Groups["titlenum"].Value, EveryMatch.Groups["picwidth"].Value, EveryMatch.Groups["picheight"].Value), 1);
            }
            return Template;
        }
        /// <summary>
        /// Looks up the model's table and returns a Register directive plus one control tag; a
        /// non-numeric ModelId or an unknown model returns an empty string, which removes the tag
        /// from the output.
        /// </summary>
        string Get_ModelData(string num, String TagSiteId, String ModelId, String SortId, String SqlCondition, String TagZtId, String SqlOrder, String Target, String ShowNum, String TitleNum, String TitlePicWidth, String TitlePicHeight)
        {
            OleDbCommand mycmd;
            OleDbDataReader myreader;
            string result_ascx = "";
            if (IsNum(ModelId))
            {
                string myconstr = "select thetable from pa_model where id=" + int.Parse(ModelId);
                mycmd = new OleDbCommand(myconstr, myconn);
                myreader = mycmd.ExecuteReader();
                if (myreader.Read())
                {
                    // The control source is built from the model's table and ModelId, so table
                    // news with model 3 gives /e/zdymodel/news/module/3.ascx, registered under the
                    // tag name M_<num>.
                    result_ascx = "<% @ Register TagPrefix=\"ascx\" TagName=\"M_" + num + "\" src=\"/e/zdymodel/" + myreader["thetable"].ToString() + "/module/" + ModelId + ".ascx\"%>";
                    if (!IsNum(SortId))
                    {
                        SortId = "0";
                    }
                    // ModuleId joins the module id and the tag position, such as "12_0". SqlOrder
                    // gets its order by prefix here, the condition is passed through Decode_Str,
                    // and a non-numeric sort id was set to "0" above.
                    result_ascx += "<ascx:M_" + num + " runat=\"server\" TagSiteId=" + TagSiteId + " SiteId=" + SiteId.ToString() + " ZdyTag=1 ModuleId=\"" + Module_Id.ToString() + "_" + num + "\" TagTable=\"" + myreader["thetable"].ToString() + "\" TagSortId=" + SortId + " SqlOrder=\"order by " + SqlOrder + "\" SqlCondition=\"" + Decode_Str(SqlCondition) + "\" ShowNum=" + ShowNum + " TagZtId=" + TagZtId + " TitleNum=" + TitleNum + " TitlePicWidth=" + TitlePicWidth + " TitlePicHeight=" + TitlePicHeight + " TheTarget=\"" + Target + "\"/>";
                }
                myreader.Close();
            }
            return result_ascx;
        }
        /// <summary>
        /// Turns slash-delimited tokens in a tag condition back into backslash, *, +, ?, $,
        /// parentheses, brackets and braces, which the tag text cannot carry raw because the
        /// condition group excludes braces and each tag's text is reused as a regex pattern.
        /// </summary>
        string Decode_Str(string str)
        {
            str = str.Replace("/fxg/", "\\");
            str = str.Replace("/xh/", "*");
            str = str.Replace("/jh/", "+");
            str = str.Replace("/wh/", "?");
            str = str.Replace("/my/", "$");
            str = str.Replace("/lykh/", "(");
            str = str.Replace("/rykh/", ")");
            str = str.Replace("/lfkh/", "[");
            str = str.Replace("/rfkh/", "]");
            str = str.Replace("/ldkh/", "{");
            str = str.Replace("/rdkh/", "}");
            return str;
        }
        /// <summary>
        /// Fills D_Model with module models that have files, match the given table and use the site
        /// language or 'all', then inserts a "0" placeholder at the top, which Data_Update rejects.
        /// Parameters are added in the same order as the ? marks.
        /// </summary>
        void Get_Model(string languages, string thetable)
        {
            String constr;
            DataSet ds;

            OleDbDataAdapter myda;
            constr = "select * from pa_model where [language] in(?,'all') and thetable=? and thetype='module' and hasfile=1 order by xuhao";
            ds = new DataSet();
            myda = new OleDbDataAdapter(constr, myconn);
            myda.SelectCommand.Parameters.AddWithValue("@language", languages ?? "");
            myda.SelectCommand.Parameters.AddWithValue("@thetable", thetable ?? "");
            myda.Fill(ds, "table1");
            D_Model.DataSource = ds.Tables["table1"].DefaultView;
            D_Model.DataBind();
            D_Model.Items.Insert(0, new ListItem("----请选择模块模型----", "0"));
        }
        /// <summary>
        /// Each item's value is a complete order by clause, the same text Get_Data looks up from
        /// zdy_sort. Every sortable field of the table gives a descending and an ascending item,
        /// followed by five fixed orders on id, clicks, downloads and comments.
        /// </summary>
        void Get_SortStr(string thetable)
        {
            String str_Sql;
            OleDbCommand mycmd;
            OleDbDataReader myreader;
            str_Sql = "select [field],[field_name] from pa_field where thetable=? and sortitem=1 order by xuhao";
            mycmd = new OleDbCommand(str_Sql, myconn);
            mycmd.Parameters.AddWithValue("@thetable", thetable ?? "");
            myreader = mycmd.ExecuteReader();
            while (myreader.Read())
            {
                D_SortStr.Items.Add(new ListItem("按" + myreader["field_name"].ToString() + "↓", "order by " + myreader["field"].ToString() + " desc"));
                D_SortStr.Items.Add(new ListItem("按" + myreader["field_name"].ToString() + "↑", "order by " + myreader["field"].ToString() + " asc"));
            }
            D_SortStr.Items.Add(new ListItem("按ID↓", "order by id desc"));
            D_SortStr.Items.Add(new ListItem("按ID↑", "order by id"));
            D_SortStr.Items.Add(new ListItem("按点击量↓", "order by clicks desc"));
            D_SortStr.Items.Add(new ListItem("按下载量↓", "order by downloads desc"));
            D_SortStr.Items.Add(new ListItem("按评论量↓", "order by comments desc"));
            myreader.Close();
        }
        /// <summary>
        /// Lists the module styles of the cookie site SiteId, not of the data site, adds a default
        /// item with value "0", then selects the stored value; an unmatched value clears the
        /// selection.
        /// </summary>
        void Get_Style(string zdy_style)
        {
            String constr;
            DataSet ds;
            OleDbDataAdapter myda;
            constr = "select * from pa_style where site_id=" + SiteId + " and thetype='module' order by xuhao";
            ds = new DataSet();
            myda = new OleDbDataAdapter(constr, myconn);
            myda.Fill(ds, "table1");
            D_Style.DataSource = ds.Tables["table1"].DefaultView;
            D_Style.DataBind();
            D_Style.Items.Insert(0, new ListItem("默认风格", "0"));
            D_Style.SelectedIndex = D_Style.Items.IndexOf(D_Style.Items.FindByValue(zdy_style));
        }
        /// <summary>
        /// Regenerates static files only when the site's html flag is "1". A numeric sublanmuid
        /// rebuilds that sub-column and then its parents through Build_Parents; otherwise the
        /// lanmuid query value, which must then be an integer, selects a column to rebuild.
        /// </summary>
        void Build_Page()
        {
            string parent_ids;
            int id, list_html;
            String str_Sql;
            OleDbCommand mycmd;
            OleDbDataReader myreader;
            Build_Html Build_Class;
            if (IsHtml != "1")
            {
                return;
            }
            parent_ids = "0";
            list_html = 1;
            Build_Class = new Build_Html();
            if (IsNum(Request.QueryString["sublanmuid"]))
            {
                id = int.Parse(Request.QueryString["sublanmuid"]);
                str_Sql = "select id,site_dir,lanmu_dir,lanmu_id,lanmu_dir,parent_ids,parent_dir,sublanmu_dir,sublanmu_file,thetable,list_html from pa_sublanmu where id=" + id;
                mycmd = new OleDbCommand(str_Sql, myconn);
                myreader = mycmd.ExecuteReader();
                if (myreader.Read())
                {
                    parent_ids = myreader["parent_ids"].ToString();
                    // A list_html of "0" passes 0 to the builder and any other value passes 1.
                    if (myreader["list_html"].ToString() == "0")
                    {
                        list_html = 0;
                    }
                    try
                    {
                        Build_Class.Build_SubLanmu(list_html, SiteId.ToString(), myreader["site_dir"].ToString(), myreader["lanmu_id"].ToString(), myreader["lanmu_dir"].ToString(), myreader["id"].ToString(), myreader["parent_dir"].ToString(), myreader["sublanmu_dir"].ToString(), myreader["sublanmu_file"].ToString(), myreader["thetable"].ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        // A failed build does not abort the save: its message goes into Build_Msg
                        // and LogState drops to 0, so the user still sees success while the log
                        // records the failure.
                        Build_Msg = "<br><span style='color:#ff0000'>生成子栏目文件失败：" + ex.Message + "</span>";
                        LogState = 0;
                    }
                }
                myreader.Close();
                // Parents are processed even when the sub-column row was not found, in which case
                // parent_ids stays "0" and only the column check runs.
                Build_Parents(Build_Class, parent_ids);
            }
            else
            {
                id = int.Parse(Request.QueryString["lanmuid"]);
                str_Sql = "select site_id,site_dir,lanmu_dir,[html],thetype from pa_lanmu where id=" + id;
                mycmd = new OleDbCommand(str_Sql, myconn);
                myreader = mycmd.ExecuteReader();
                if (myreader.Read())
                {
                    try
                    {
                        Build_Class.Build_Lanmu(int.Parse(myreader["html"].ToString()), myreader["site_id"].ToString(), myreader["site_dir"].ToString(), myreader["lanmu_dir"].ToString(), myreader["thetype"].ToString(), id.ToString());
                    }
                    catch (Exception ex)
                    {
                        Build_Msg = "<br><span style='color:#ff0000'>生成栏目文件失败：" + ex.Message + "</span>";
                        LogState = 0;
                    }
                }
                myreader.Close();
            }
        }
        /// <summary>
        /// Rebuilds the column page and each ancestor sub-column listed in parent_ids, skipping any
        /// page that has a visible module of its own attached at that level. Build errors here are
        /// swallowed and leave Build_Msg and LogState unchanged.
        /// </summary>
        void Build_Parents(Build_Html Build_Class, string parent_ids)
        {
            int build_lanmu = 1, lanmu_id = 0, list_html;
            String str_Sql;
            OleDbCommand mycmd;
            OleDbDataReader myreader, myreader1;
            string[] sublanmu_ids;
            // A missing or non-numeric lanmuid gives column 0.
            if (IsNum(Request.QueryString["lanmuid"]))
            {
                lanmu_id = int.Parse(Request.QueryString["lanmuid"]);
            }
            str_Sql = "select id from pa_module where lanmu_id=" + lanmu_id + " and show=1 and sublanmu_id=0";
            mycmd = new OleDbCommand(str_Sql, myconn);
            myreader = mycmd.ExecuteReader();
            // Any visible module placed directly on the column (sublanmu_id=0) suppresses the
            // column rebuild.
            if (myreader.Read())
            {
                build_lanmu = 0;
            }
            myreader.Close();
            if (build_lanmu == 1)
            {
                str_Sql = "select site_id,site_dir,lanmu_dir,[html],thetype from pa_lanmu where id=" + lanmu_id;
                mycmd = new OleDbCommand(str_Sql, myconn);
                myreader = mycmd.ExecuteReader();
                if (myreader.Read())
                {
                    try
                    {
                        Build_Class.Build_Lanmu(int.Parse(myreader["html"].ToString()), myreader["site_id"].ToString(), myreader["site_dir"].ToString(), myreader["lanmu_dir"].ToString(), myreader["thetype"].ToString(), lanmu_id.ToString());
                    }
                    catch
                    {
                    }
                }
                myreader.Close();
            }
            // parent_ids is a comma list in which "0" means no parents; non-numeric pieces such as
            // empty entries are skipped, and only non-final sub-columns of this column with an
            // empty table and show=1 qualify.
            if (parent_ids != "0")
            {
                sublanmu_ids = parent_ids.Split(',');
                for (int k = 0; k < sublanmu_ids.Length; k++)
                {
                    if (!IsNum(sublanmu_ids[k]))
                    {
                        continue;
                    }
                    str_Sql = "select id,site_dir,lanmu_dir,lanmu_id,lanmu_dir,parent_dir,sublanmu_dir,sublanmu_file,thetable,list_html from pa_sublanmu where lanmu_id=" + lanmu_id + " and isfinal=0 and thetable='' and show=1 and id=" + sublanmu_ids[k];
                    mycmd = new OleDbCommand(str_Sql, myconn);
                    myreader = mycmd.ExecuteReader();
                    if (myreader.Read())
                    {
                        str_Sql = "select id from pa_module where lanmu_id=" + lanmu_id + " and show=1 and sublanmu_id=" + sublanmu_ids[k];
                        mycmd = new OleDbCommand(str_Sql, myconn);
                        myreader1 = mycmd.ExecuteReader();
                        // A second reader is opened while the first is still open, and the
                        // sub-column is rebuilt only when it has no visible module of its own.
                        if (!myreader1.Read())
                        {
                            if (myreader["list_html"].ToString() == "0")
                                list_html = 0;
                            else
                                list_html = 1;
                            try
                            {
                                Build_Class.Build_SubLanmu(list_html, SiteId.ToString(), myreader["site_dir"].ToString(), myreader["lanmu_id"].ToString(), myreader["lanmu_dir"].ToString(), myreader["id"].ToString(), myreader["parent_dir"].ToString(), myreader["sublanmu_dir"].ToString(), myreader["sublanmu_file"].ToString(), myreader["thetable"].ToString(), 0);
                            }
                            catch
                            {
                            }
                        }
                        myreader1.Close();
                    }
                    myreader.Close();
                }
            }
        }
        void Get_Site(int siteid)
        {
            String str_Sql;
            OleDbCommand mycmd;
            OleDbDataReader myreader;
            string directory, domain;
            Site_Url = "";
            str_Sql = "select [directory],[domain],[language],[html] from pa_site where id=" + siteid;
            mycmd = new OleDbCommand(str_Sql, myconn);
            myreader = mycmd.ExecuteReader();
            if (myreader.Read())
            {
                directory = myreader["directory"].ToString();
                domain = myreader["domain"].ToString();
                Languages = myreader["language"].ToString();
                IsHtml = myreader["html"].ToString();
                if (domain != "")
                {
                    Site_Url = "http://" + domain.Replace("http://", "") + "/";
                }
                if (directory != "")
                {
                    if (domain == "")
                        Site_Url = "/" + directory + "/";
                    else
                        Site_Url = Site_Url + directory + "/";
                }
                myreader.Close();
            }
            else
            {
                // An unknown site id ends the request: defaults are set, the connection is closed,
                // and a script shows an alert and reloads the page before Response.End stops
                // further processing.
                Site_Url = "/";
                Languages = "";
                IsHtml = "0";
                myreader.Close();
                myconn.Close();
                Response.Write("<script language=javascript>alert('无效的siteid!');location.href=location.href</script>");
                Response.End();
            }
        }
        /// <summary>
        /// Returns true when LC is empty. Otherwise it takes the text between the first and second
        /// 'm' in LC, cuts it at its first 'h' and compares it with Domain's length times the
        /// length of Domain's first dot-separated label; a 7-character Domain whose first label has
        /// 3 characters needs 21, so "xm21hy" passes. Without an 'm' followed later by an 'h' it
        /// returns false.
        /// </summary>
        bool Check_LC()
        {
            string[] lc_parts, domain_parts;
            if (LC == "")
            {
                return true;
            }
            lc_parts = LC.Split('m');
            if (lc_parts.Length < 2)
            {
                return false;
            }
            lc_parts = lc_parts[1].Split('h');
            if (lc_parts.Length < 2)
            {
                return false;
            }
            domain_parts = Domain.Split('.');
            if (lc_parts[0] == (Domain.Length * domain_parts[0].Length).ToString())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Accepts only non-empty strings made entirely of the ASCII digits 0 to 9, so signs,
        /// spaces and decimal points are rejected; null and empty give false.
        /// </summary>
        bool IsNum(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            string nums = "0123456789";
            string s = str.ToLower();
            for (int k = 0; k < s.Length; k++)
            {
                if (nums.IndexOf(s[k]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Keeps at most the first 250 characters, so a 300-character URL is stored as its first
        /// 250.
        /// </summary>
        string Cut_Str(string str)
        {
            int len = 250;
            if (str.Length <= len)
            {
                return str;
            }
            return str.Substring(0, len);
        }
    }
}
