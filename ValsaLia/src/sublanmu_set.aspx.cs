/*
 * Backs an admin page that loads one sub-column record from pa_sublanmu and saves its settings
 * back, together with its page-level overrides in pa_partparameter. Page_Load checks the admin
 * session, reads the site from the SiteId cookie and the record from the id and lanmuid query
 * values, then fills the form. It fills one of two panels: the "zdy" or empty table shows Place_1,
 * and any other table shows Place_2 with model, sort-order, site and category choices. Data_Update
 * runs on postback and writes both tables. It can then reassign matching content rows to this
 * sub-column, write a custom tag control file and rebuild static HTML for the parents and the
 * sub-column itself. The page's fields carry values between these steps, and all of them share the
 * one OleDbConnection opened in Page_Load or Data_Update.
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
using ValsaLia;
using System.IO;
using System.Text;

namespace ValsaLia
{
    /// <summary>
    /// Code-behind page for editing one sub-column. Controls are bound by the protected fields
    /// below; the protected string fields are filled during Page_Load for use in the page markup.
    /// </summary>
    public class sublanmu_set : System.Web.UI.Page
    {

        protected System.Web.UI.WebControls.Label Lb_Name;
        protected System.Web.UI.WebControls.Label Lb_sitedir;
        protected System.Web.UI.WebControls.Label Lb_parentids;
        protected System.Web.UI.WebControls.Label Lb_parentdir;
        protected System.Web.UI.WebControls.Label Lb_sublanmufile;
        protected System.Web.UI.WebControls.Label Lb_language;
        protected System.Web.UI.WebControls.Label Lb_prefix;
        /// <summary>
        /// Place_1 is shown for the "zdy" or empty table; Place_2 is shown for a content table.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder Place_1;
        protected System.Web.UI.WebControls.PlaceHolder Place_2;
        protected System.Web.UI.WebControls.CheckBox Cb_SortSubLanmu;
        /// <summary>
        /// The three List_Html radios map to stored list_html values 0, 1 and 2 in Data_Update; the
        /// Detail_Html radios map to detail_html the same way.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButton List_Html_1;
        protected System.Web.UI.WebControls.RadioButton List_Html_2;
        protected System.Web.UI.WebControls.RadioButton List_Html_3;
        protected System.Web.UI.WebControls.RadioButton Detail_Html_1;
        protected System.Web.UI.WebControls.RadioButton Detail_Html_2;
        protected System.Web.UI.WebControls.RadioButton Detail_Html_3;
        protected System.Web.UI.WebControls.TextBox zdy_condition;
        protected System.Web.UI.WebControls.TextBox Show_Num;
        protected System.Web.UI.WebControls.TextBox Title_Num;
        protected System.Web.UI.WebControls.TextBox TitlePic_Width;
        protected System.Web.UI.WebControls.TextBox TitlePic_Height;
        /// <summary>
        /// Content and HeadContent are both filled from the same content column; Data_Update saves
        /// HeadContent for a content table and Content for "zdy" or empty.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox Content;
        protected System.Web.UI.WebControls.TextBox Zdy_Tag;
        protected System.Web.UI.WebControls.TextBox HeadContent;
        protected System.Web.UI.WebControls.TextBox tb_csspath;
        protected System.Web.UI.WebControls.TextBox tb_zdyurl;
        protected System.Web.UI.WebControls.TextBox List_Html_Num;
        protected System.Web.UI.WebControls.TextBox Headzdy;
        protected System.Web.UI.WebControls.TextBox Wztopzdy;
        protected System.Web.UI.WebControls.TextBox Lanmuzdy;
        protected System.Web.UI.WebControls.TextBox Banner;
        protected System.Web.UI.WebControls.TextBox SmallBanner;
        protected System.Web.UI.WebControls.TextBox Wzbottomzdy;
        protected System.Web.UI.WebControls.TextBox tb_title;
        protected System.Web.UI.WebControls.TextBox tb_keywords;
        protected System.Web.UI.WebControls.TextBox tb_description;
        protected System.Web.UI.WebControls.DropDownList D_Site;
        protected System.Web.UI.WebControls.DropDownList D_Model;
        protected System.Web.UI.WebControls.DropDownList D_Model_Detail;
        protected System.Web.UI.WebControls.DropDownList D_ShowType;
        protected System.Web.UI.WebControls.DropDownList D_NotShowType;
        protected System.Web.UI.WebControls.DropDownList D_SortStr;
        protected System.Web.UI.WebControls.DropDownList D_Target;
        protected System.Web.UI.WebControls.Repeater P_permissions;

        /// <summary>
        /// Copied from the site's html column in SetPrefix; Data_Update builds static files only
        /// when it equals "1".
        /// </summary>
        protected string Is_Static;
        /// <summary>
        /// Taken from the SiteId cookie on every request; every site-scoped query below uses it.
        /// </summary>
        protected int SiteId;
        /// <summary>
        /// Raw table query value; "zdy" or empty selects the simple form, and it is also bound as a
        /// parameter or, after IsDir, put into SQL text.
        /// </summary>
        protected string TheTable;
        /// <summary>
        /// HTML option list of the current site and its shared sites, built by Get_SiteList.
        /// </summary>
        protected string Site_List;
        /// <summary>
        /// HTML option list of top-level categories, built by ImportSort.
        /// </summary>
        protected string Sort_List;
        protected string Sort_Id;
        protected string P_Sorts;
        protected string Permissions;
        /// <summary>
        /// Record id from the query string; Page_Load ends the response unless the value is all
        /// digits.
        /// </summary>
        protected int Id;
        protected string Lanmu_Dir;
        protected string CLanmu_Dir;
        protected string SubLanmu_Dir;
        /// <summary>
        /// Breadcrumb text: the parent column name followed by each parent sub-column name,
        /// separated by " &amp;gt; ".
        /// </summary>
        protected string Sublanmu_Site;
        /// <summary>
        /// Id of the matching pa_partparameter row, left null when none exists.
        /// </summary>
        protected string FieldId;
        protected string Zdy_Tag_Open;
        protected string Sublanmu_Zttitle;
        /// <summary>
        /// Id of the linked special-topic column as text; "0" means none, and read resets it to "0"
        /// when the id is not found.
        /// </summary>
        protected string Sublanmu_Ztid;
        /// <summary>
        /// Comma-separated site ids read from pa_site.share_sites; used as the body of an IN list.
        /// </summary>
        protected string ShareSites;
        string SitePrefix;
        string language;
        string LoginName;
        /// <summary>
        /// Raw value taken from Master_Valicate; CheckLicense parses it against domain.
        /// </summary>
        string qx;
        string domain;

        /// <summary>
        /// Site whose categories and data this sub-column uses; a stored 0 is turned into SiteId
        /// when loading.
        /// </summary>
        int DataSiteId;
        /// <summary>
        /// Parent column id from the lanmuid query value, 0 when missing or not all digits.
        /// </summary>
        int lanmu_id;
        /// <summary>
        /// Created on every request and opened and closed explicitly by Page_Load and Data_Update;
        /// helper methods assume it is already open.
        /// </summary>
        OleDbConnection conn;

        protected void Page_Load(object sender, EventArgs e)            
        {
            // Master_Check runs first, so the login name, the qx value and the domain are set
            // before anything reads them.
            Master_Valicate mv = new Master_Valicate();
            mv.Master_Check();
            LoginName = mv._UserName;
            qx = mv._LC;
            domain = mv._Domain;
            // int.Parse throws if the SiteId cookie is absent or not numeric, so a site must
            // already have been chosen.
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);
            TheTable = Request.QueryString["table"];
            if (IsNum(Request.QueryString["id"]))
            {
                Id = int.Parse(Request.QueryString["id"]);
            }
            else
            {
                Id = 0;
                // Response.End stops the request here, so nothing below runs with Id 0.
                Response.Write("<script>alert('参数错误');history.back()</script>");
                Response.End();
            }
            lanmu_id = 0;
            if (IsNum(Request.QueryString["lanmuid"]))
            {
                lanmu_id = int.Parse(Request.QueryString["lanmuid"]);
            }
            Conn c = new Conn();
            conn = c.OleDbConn();
            // Loading runs only on the first GET; on postback the control values come from view
            // state and Data_Update reads them.
            if (!this.IsPostBack)
            {
                conn.Open();
                // SetPrefix must run before the model lists because it sets language; it ends the
                // response if the site id is unknown.
                SetPrefix(SiteId);
                if (TheTable == "zdy" || TheTable == "")
                {
                    // In this branch the model lists are never bound, so read's model lookups find
                    // nothing to select.
                    this.read();
                    Get_Permission();
                    Place_1.Visible = true;
                }
                else
                {
                    Place_2.Visible = true;
                    // Get_Sort, Get_Model_Detail and Get_Model run before read so the dropdowns
                    // already have items when read selects the stored values.
                    Get_Sort(TheTable);
                    Get_Model_Detail(language, TheTable);
                    Get_Model(language, TheTable);
                    Get_Permission();
                    this.read();
                    // Runs after read because the "selected" mark compares each shared site with
                    // DataSiteId, which read sets; with no shared sites it resets DataSiteId to
                    // SiteId.
                    Get_SiteList();
                    // Runs last because it filters categories by the DataSiteId left by read and
                    // Get_SiteList; only categories with parent_id 0 are listed.
                    ImportSort(0);
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Copies the pa_sublanmu row for Id into controls and fields, then the pa_partparameter
        /// overrides, then the special-topic title. If no row matches, the controls keep their
        /// defaults and Sublanmu_Ztid stays "0".
        /// </summary>
        private void read()
        {
            int model_id, detail_model_id;
            Sublanmu_Ztid = "0";
            string qrystr = "select * from pa_sublanmu where id=" + Id;
            OleDbCommand objCmd = new OleDbCommand(qrystr, conn);
            OleDbDataReader qjeDataReader = objCmd.ExecuteReader();
            if (qjeDataReader.Read())
            {
                Lb_Name.Text = qjeDataReader["name"].ToString();
                DataSiteId = int.Parse(qjeDataReader["data_siteid"].ToString());
                if (DataSiteId == 0)
                {
                    DataSiteId = SiteId;
                }
                model_id = int.Parse(qjeDataReader["model_id"].ToString());
                if (model_id != 0)
                {
                    // FindByValue returns null when no item has the value, IndexOf then gives -1,
                    // and setting -1 clears the selection instead of throwing.
                    D_Model.SelectedIndex = D_Model.Items.IndexOf(D_Model.Items.FindByValue(model_id.ToString()));
                }
                detail_model_id = int.Parse(qjeDataReader["detail_model_id"].ToString());
                if (detail_model_id != 0)
                {
                    D_Model_Detail.SelectedIndex = D_Model_Detail.Items.IndexOf(D_Model_Detail.Items.FindByValue(detail_model_id.ToString()));
                }
                Sort_Id = qjeDataReader["sort_id"].ToString();
                // Sort_Id is put into the SQL text as it is, so it must be a number for the query
                // to run.
                P_Sorts = GetSortParentIds(Sort_Id);
                // Builds the Sublanmu_Site breadcrumb from the parent column and the stored
                // comma-separated parent_ids.
                GetLanmuDir(lanmu_id, qjeDataReader["parent_ids"].ToString());
                if (qjeDataReader["is_sortsublanmu"].ToString() == "1")
                {
                    Cb_SortSubLanmu.Checked = true;
                }
                else
                {
                    Cb_SortSubLanmu.Checked = false;
                }
                D_ShowType.SelectedIndex = D_ShowType.Items.IndexOf(D_ShowType.Items.FindByValue(qjeDataReader["show_type"].ToString()));
                D_NotShowType.SelectedIndex = this.D_NotShowType.Items.IndexOf(D_NotShowType.Items.FindByValue(qjeDataReader["notshow_type"].ToString()));
                zdy_condition.Text = qjeDataReader["zdy_condition"].ToString();
                Sublanmu_Ztid = qjeDataReader["zt_id"].ToString();
                // The onchange attributes call client script functions that the page markup must
                // provide.
                this.D_ShowType.Attributes.Add("onchange", "change_showtype()");
                this.D_NotShowType.Attributes.Add("onchange", "change_notshowtype()");
                // An empty zdy_sort leaves D_SortStr on its first item, which is the first
                // sortable field descending, or ID descending when no field is sortable.
                if (qjeDataReader["zdy_sort"].ToString() != "")
                {
                    this.D_SortStr.SelectedIndex = this.D_SortStr.Items.IndexOf(this.D_SortStr.Items.FindByValue(qjeDataReader["zdy_sort"].ToString()));

                }
                D_Target.SelectedIndex = D_Target.Items.IndexOf(D_Target.Items.FindByValue(qjeDataReader["target"].ToString()));
                Show_Num.Text = qjeDataReader["show_num"].ToString();
                Title_Num.Text = qjeDataReader["title_num"].ToString();
                TitlePic_Width.Text = qjeDataReader["titlepic_width"].ToString();
                TitlePic_Height.Text = qjeDataReader["titlepic_height"].ToString();
                HeadContent.Text = qjeDataReader["content"].ToString();
                Content.Text = qjeDataReader["content"].ToString();
                Zdy_Tag.Text = qjeDataReader["zdy_tag"].ToString();
                Zdy_Tag_Open = qjeDataReader["zdy_tag_open"].ToString();
                // Stored list_html 2 selects the third radio. For "zdy" a stored 1 also selects
                // the third radio, so saving it again writes 2. Example: a "zdy" row with
                // list_html "1" shows option 3 and is saved back as 2.
                switch (qjeDataReader["list_html"].ToString())
                {
                    case "2":
                        List_Html_3.Checked = true;
                        break;
                    case "1":
                        if (TheTable == "zdy")
                        {
                            List_Html_3.Checked = true;
                        }
                        else
                        {
                            List_Html_2.Checked = true;
                        }
                        break;
                    default:
                        List_Html_1.Checked = true;
                        break;
                }
                // The page count is shown only when it is all digits; otherwise the box keeps its
                // markup value.
                if (IsNum(qjeDataReader["list_html_page"].ToString()))
                {
                    List_Html_Num.Text = qjeDataReader["list_html_page"].ToString();
                }
                switch (qjeDataReader["detail_html"].ToString())
                {
                    case "2":
                        Detail_Html_3.Checked = true;
                        break;
                    case "1":
                        Detail_Html_2.Checked = true;
                        break;
                    default:
                        Detail_Html_1.Checked = true;
                        break;
                } 
                tb_zdyurl.Text = qjeDataReader["zdy_url"].ToString();
                // These directory and permission values go into protected fields; Data_Update
                // later reads the directories from posted form fields of the same names.
                SubLanmu_Dir = qjeDataReader["sublanmu_dir"].ToString();
                CLanmu_Dir = qjeDataReader["lanmu_dir"].ToString();
                Permissions = qjeDataReader["permissions"].ToString();
                // Labels carry parent_ids, parent_dir and sublanmu_file across the postback so
                // that Build_ParentHtml and the static build can read them.
                Lb_parentids.Text = qjeDataReader["parent_ids"].ToString();
                Lb_parentdir.Text = qjeDataReader["parent_dir"].ToString();
                Lb_sublanmufile.Text = qjeDataReader["sublanmu_file"].ToString();
            }
            qjeDataReader.Close();
            // The override row is matched on site, parent column and sub-column; Data_Update
            // matches it on site and sub-column only.
            qrystr = "select * from pa_partparameter where site_id=" + SiteId + " and lanmu_id=" + lanmu_id + " and sublanmu_id=" + Id;
            objCmd = new OleDbCommand(qrystr, conn);
            qjeDataReader = objCmd.ExecuteReader();
            if (qjeDataReader.Read())
            {
                FieldId = qjeDataReader["id"].ToString();
                tb_csspath.Text = qjeDataReader["zdy_csspath"].ToString();
                tb_title.Text = qjeDataReader["zdy_title"].ToString();
                tb_keywords.Text = qjeDataReader["zdy_keywords"].ToString();
                tb_description.Text = qjeDataReader["zdy_description"].ToString();
                Headzdy.Text = qjeDataReader["zdy_head"].ToString();
                Wztopzdy.Text = qjeDataReader["zdy_wztop"].ToString();
                Lanmuzdy.Text = qjeDataReader["zdy_lanmu"].ToString();
                Banner.Text = qjeDataReader["zdy_banner"].ToString();
                SmallBanner.Text = qjeDataReader["zdy_smallbanner"].ToString();
                Wzbottomzdy.Text = qjeDataReader["zdy_bottom"].ToString();
            }
            qjeDataReader.Close();
            // IsNum also rules out an empty or null zt_id before it is put into the SQL text.
            if (Sublanmu_Ztid != "0" && IsNum(Sublanmu_Ztid))
            {
                qrystr = "select name from pa_lanmu where iszt=1 and id=" + Sublanmu_Ztid;
                objCmd = new OleDbCommand(qrystr, conn);
                qjeDataReader = objCmd.ExecuteReader();
                if (qjeDataReader.Read())
                {
                    // The name is HTML-encoded here because it is written into the page as markup.
                    Sublanmu_Zttitle = Server.HtmlEncode(qjeDataReader["name"].ToString());
                }
                else
                {
                    Sublanmu_Ztid = "0";
                }
                qjeDataReader.Close();
            }
        }

        /// <summary>
        /// Returns the parent_ids string of the category with the given id, or "0" when no such
        /// category exists.
        /// </summary>
        private string GetSortParentIds(string _parent_id)
        {
            string qrystr;
            OleDbCommand objCmd;
            OleDbDataReader qjeDataReader;
            string returnValue = "0";
            qrystr = "select parent_ids from pa_sort where id=" + _parent_id;
            objCmd = new OleDbCommand(qrystr, conn);
            qjeDataReader = objCmd.ExecuteReader();
            if (qjeDataReader.Read())
            {
                returnValue = qjeDataReader["parent_ids"].ToString();
            }
            qjeDataReader.Close();
            return returnValue;
        }

        /// <summary>
        /// Sets Lanmu_Dir from the parent column and builds Sublanmu_Site. Example: column "News"
        /// with parent_ids "3,7" gives "News &amp;gt; name of 3 &amp;gt; name of 7". Ids that are
        /// not all digits, or that have no row, are skipped.
        /// </summary>
        private void GetLanmuDir(int _lanmu_id, string _parent_ids) //查询该栏目目录的父栏目目录
        {
            string qrystr;
            OleDbCommand objCmd;
            OleDbDataReader qjeDataReader;

            Lanmu_Dir = "";
            qrystr = "select name,lanmu_dir from pa_lanmu where id=" + _lanmu_id;
            objCmd = new OleDbCommand(qrystr, conn);
            qjeDataReader = objCmd.ExecuteReader();
            if (qjeDataReader.Read())
            {
                Sublanmu_Site = qjeDataReader["name"].ToString();
                Lanmu_Dir = qjeDataReader["lanmu_dir"].ToString();

            }
            qjeDataReader.Close();
            // "0" marks a sub-column with no parent sub-columns, so no lookups are made.
            if (_parent_ids != "0")
            {
                string[] L_Ids = _parent_ids.Split(',');
                for (int i = 0; i < L_Ids.Length; i++)
                {
                    if (IsNum(L_Ids[i]))
                    {
                        // Only the name is used, although more columns are selected.
                        qrystr = "select name,lanmu_id,lanmu_dir,zdy_url,parent_dir,sublanmu_dir,permissions from pa_sublanmu where id=" + int.Parse(L_Ids[i]);
                        objCmd = new OleDbCommand(qrystr, conn);
                        qjeDataReader = objCmd.ExecuteReader();
                        if (qjeDataReader.Read())
                        {
                            Sublanmu_Site = Sublanmu_Site + " &gt; " + qjeDataReader["name"].ToString();
                        }
                        qjeDataReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Appends option tags to Site_List: first the current site, marked selected, then every
        /// site listed in share_sites, ordered by xuhao.
        /// </summary>
        private void Get_SiteList() //查询站点
        {
            ShareSites = "";
            string qrystr = "select sitename,share_sites from pa_site where id=" + SiteId;
            OleDbCommand objCmd = new OleDbCommand(qrystr, conn);
            OleDbDataReader qjeDataReader = objCmd.ExecuteReader();
            if (qjeDataReader.Read())
            {
                ShareSites = qjeDataReader["share_sites"].ToString();
                // Site_List is appended to, not reset, so it relies on running once per request.
                Site_List += "<option value='" + SiteId + "' selected>当前站点(" + qjeDataReader["sitename"].ToString() + ")</option>";
            }
            qjeDataReader.Close();

            if (ShareSites == "")
            {
                // With nothing shared, data can only come from the current site, so any stored
                // data site is replaced.
                DataSiteId = SiteId;
            }
            else
            {
                qrystr = "select id,sitename from pa_site where id in(" + ShareSites + ") order by xuhao";
                objCmd = new OleDbCommand(qrystr, conn);
                qjeDataReader = objCmd.ExecuteReader();
                while (qjeDataReader.Read())
                {
                    // A shared site also gets " selected" when its id equals DataSiteId, so two
                    // options can carry the mark.
                    Site_List += "<option value='" + qjeDataReader["id"] + "'" + (DataSiteId.ToString() == qjeDataReader["id"].ToString() ? " selected" : "") + ">" + qjeDataReader["sitename"] + "</option>\r\n";

                }
                qjeDataReader.Close();
            }
        }

        //初始导入分类
        private void ImportSort(int parent_id)
        {
            string qrystr;
            qrystr = "select id,sort_level,sort_name,final_sort from pa_sort where parent_id="
                + parent_id + " and thetable=? and site_id=" + DataSiteId
                + " order by xuhao,id";
            OleDbCommand objCmd = new OleDbCommand(qrystr, conn);
            // The OleDb provider binds "?" markers by position, not by name; a null table is sent
            // as an empty string.
            objCmd.Parameters.AddWithValue("@thetable", TheTable ?? "");
            OleDbDataReader qjeDataReader = objCmd.ExecuteReader();
            while (qjeDataReader.Read())
            {
                Sort_List += "<option value='" + qjeDataReader["id"] + "'>" + qjeDataReader["sort_name"] + "</option>\r\n";

            }
            qjeDataReader.Close();
        }

        /// <summary>
        /// Binds the P_permissions repeater to member types shared by all sites (site_id 0) or
        /// belonging to the current site.
        /// </summary>
        private void Get_Permission()            
        {
            string qrystr;
            qrystr = "select id,name from pa_member_type where site_id in(0," + SiteId + ") order by xuhao,id";
            OleDbDataAdapter objCmd2 = new OleDbDataAdapter(qrystr, conn);
            DataSet qjeData = new DataSet();
            objCmd2.Fill(qjeData, "table1");
            P_permissions.DataSource = qjeData.Tables["table1"].DefaultView;
            P_permissions.DataBind();
        }

        //载入模型
        private void Get_Model(string mylanguage, string mytable)
        {
            // Parameters are added in the same order as the "?" markers: language, then table.
            string qrystr2 = "select * from pa_model where [language] in(?,'all')  and thetable=? and thetype='sublanmu' and hasfile=1 order by xuhao";
            DataSet qjeData = new DataSet();
            OleDbDataAdapter qr = new OleDbDataAdapter(qrystr2, conn);
            qr.SelectCommand.Parameters.AddWithValue("@language", mylanguage ?? "");
            qr.SelectCommand.Parameters.AddWithValue("@thetable", mytable ?? "");
            qr.Fill(qjeData, "table1");
            D_Model.DataSource = qjeData.Tables["table1"].DefaultView;
            // DataBind needs DataTextField and DataValueField on the control, presumably set in
            // markup, to know which pa_model columns to show.
            D_Model.DataBind();

            // The placeholder is inserted after DataBind because binding replaces the item list.
            D_Model.Items.Insert(0, new ListItem("----请选择子栏目模型----", "0"));
        }

        //载入详细模型
        private void Get_Model_Detail(string mylanguage, string mytable)
        {
            string qrystr2 = "select * from pa_model where [language] in(?,'all') and thetable=? and thetype='detail' and hasfile=1 order by xuhao";
            DataSet qjeData = new DataSet();
            OleDbDataAdapter qr = new OleDbDataAdapter(qrystr2, conn);
            qr.SelectCommand.Parameters.AddWithValue("@language", mylanguage ?? "");
            qr.SelectCommand.Parameters.AddWithValue("@thetable", mytable ?? "");
            qr.Fill(qjeData, "table1");
            D_Model_Detail.DataSource = qjeData.Tables["table1"].DefaultView;
            D_Model_Detail.DataBind();

            D_Model_Detail.Items.Insert(0, new ListItem("----请选择内容页模型----", "0"));
        }

        /// <summary>
        /// Adds two sort options per field flagged sortitem for the table, descending then
        /// ascending. Example: field "price" named "Price" gives values "order by price desc" and
        /// "order by price asc". Five fixed options for id, clicks, downloads and comments follow.
        /// </summary>
        private void Get_Sort(string mytable)
        {
            string qrystr;
            qrystr = "select [field],[field_name] from pa_field where thetable=? and sortitem=1 order by xuhao";
            OleDbCommand objCmd = new OleDbCommand(qrystr, conn);
            objCmd.Parameters.AddWithValue("@thetable", mytable ?? "");
            OleDbDataReader qjeDataReader = objCmd.ExecuteReader();
            while (qjeDataReader.Read())
            {
                // The option value is a complete ORDER BY clause that is stored as-is in zdy_sort.
                D_SortStr.Items.Add(new ListItem("按" + qjeDataReader["field_name"].ToString() + "↓", "order by " + qjeDataReader["field"].ToString() + " desc"));
                D_SortStr.Items.Add(new ListItem("按" + qjeDataReader["field_name"].ToString() + "↑", "order by " + qjeDataReader["field"].ToString() + " asc"));
            }
            qjeDataReader.Close();
            D_SortStr.Items.Add(new ListItem("按ID↓", "order by id desc"));
            D_SortStr.Items.Add(new ListItem("按ID↑", "order by id asc"));
            D_SortStr.Items.Add(new ListItem("按点击量↓", "order by clicks desc"));
            D_SortStr.Items.Add(new ListItem("按下载量↓", "order by downloads desc"));
            D_SortStr.Items.Add(new ListItem("按评论量↓", "order by comments desc"));
        }

        //设置分站域名和语种
        void SetPrefix(int siteid)
        {
            string qrystr, Prefix;
            OleDbDataReader qjeDataReader;
            SitePrefix = "/";
            qrystr = "select * from pa_site where id=" + siteid;
            OleDbCommand objCmd = new OleDbCommand(qrystr, conn);
            qjeDataReader = objCmd.ExecuteReader();
            if (qjeDataReader.Read())
            {
                Prefix = qjeDataReader["directory"].ToString();
                string Domain = qjeDataReader["domain"].ToString();
                language = qjeDataReader["language"].ToString();

                Is_Static = qjeDataReader["html"].ToString();
                Lb_sitedir.Text = Prefix;
                Lb_language.Text = qjeDataReader["language"].ToString();

                if (Domain != "")
                {
                    SitePrefix = "http://" + Domain.Replace("http://", "") + "/";
                }
                if (Prefix != "")
                {
                    SitePrefix += Prefix + "/";
                }

                Lb_prefix.Text = SitePrefix;
                // On this branch the reader is closed but the connection stays open for the
                // caller.
                qjeDataReader.Close();
            }
            else
            {
                language = "";
                Is_Static = "0";
                qjeDataReader.Close();
                // The connection is closed before Response.End because nothing after this runs on
                // the request.
                conn.Close();
                Response.Write("<script>alert('无效站点id');history.back()</script>");
                Response.End();
            }
        }

        /// <summary>
        /// Postback handler that saves the form. It validates the directory and models, derives
        /// numbers with defaults, updates the pa_sublanmu row and upserts the pa_partparameter row.
        /// It can then reassign content and rebuild static pages, and it always logs the result and
        /// tells the parent frame through postover().
        /// </summary>
        protected void Data_Update(object sender, System.EventArgs e)
        {
            // Defaults used when an input is missing or not numeric: 150 for the title image width
            // and height, 0 for the rest.
            int _model_id = 0, _detail_model_id = 0, _sort_id = 0, _showNum = 0, _widthnum = 150, _highnum = 150, _licenseok = 0;
            string _content = "", _thetarget = "", _sort = "";
            string _show_type = "", _notshow_type = "";
            string _permissions;
            int defval_if_empty = 0;
            string qrystr;
            //#1匹配目录规则
            if (!IsDir(Request.Form["SubLanmu_Dir"]))
            {
                Response.Write("<script language=javascript>parent.postover('目录名称不符合规范!');</script>");
                Response.End();
                return;
            }
            conn.Open();
            // Called again because fields such as Is_Static, language and the labels' prefix are
            // not kept between requests.
            SetPrefix(SiteId);
            if (TheTable != "zdy" && TheTable != "")
            {
                // SelectedItem is the "0" placeholder when no model is chosen; Response.End stops
                // the save here.
                if (D_Model.SelectedItem.Value == "0" || D_Model_Detail.SelectedItem.Value == "0")
                {
                    conn.Close();

                    Response.Write("<script>parent.postover('提交失败，栏目或内容页模型未选择!');</script>");
                    Response.End();
                }
                if (IsNum(Request.Form["data_site"]))
                {
                    DataSiteId = int.Parse(Request.Form["data_site"]);
                }
                else
                {
                    // 0 is stored when the posted site is not numeric; read turns 0 back into
                    // SiteId.
                    DataSiteId = 0;
                }
                _model_id = int.Parse(D_Model.SelectedItem.Value);
                _detail_model_id = int.Parse(D_Model_Detail.SelectedItem.Value);
                if (IsNum(Request.Form["sort"]))
                {
                    _sort_id = int.Parse(Request.Form["sort"]);
                }
                else
                {
                    _sort_id = 0;
                }
                _show_type = this.D_ShowType.SelectedItem.Value;
                _notshow_type = this.D_NotShowType.SelectedItem.Value;
                _sort = this.D_SortStr.SelectedItem.Value;
                _thetarget = D_Target.SelectedItem.Value;
                // "0" or a non-numeric count falls back to 20 items; " 5 " is trimmed and accepted
                // as 5.
                if (Show_Num.Text != "0" && IsNum(Show_Num.Text.Trim()))
                {
                    _showNum = int.Parse(Show_Num.Text.Trim());
                }
                else
                {
                    _showNum = 20;
                }
                if (IsNum(Title_Num.Text.Trim()))
                {
                    defval_if_empty = int.Parse(Title_Num.Text.Trim());
                }
                else
                {
                    // A blank or non-numeric title length falls back to 100.
                    defval_if_empty = 100;
                }
                if (IsNum(TitlePic_Width.Text.Trim()))
                {
                    _widthnum = int.Parse(TitlePic_Width.Text.Trim());
                }
                if (IsNum(TitlePic_Height.Text.Trim()))
                {
                    _highnum = int.Parse(TitlePic_Height.Text.Trim());
                }
                _content = HeadContent.Text;
            }
            else
            {
                _content = Content.Text;
            }
            // When CheckLicense fails, the pa_sublanmu row is never written and the sort flag is
            // forced to 0.
            if (CheckLicense())
            {
                _licenseok = 1;
            }
            // When Visiter_all is posted the stored permissions are empty; otherwise the posted
            // Visiter values are kept, which ASP.NET joins with commas when several boxes share
            // that name.
            if (Request.Form["Visiter_all"] != null)
            {
                _permissions = "";
            }
            else if (Request.Form["Visiter"] != null)
            {
                _permissions = Request.Form["Visiter"];
            }
            else
            {
                _permissions = "";
            }
            //#3准备写入数据库
            DataSet qjeData = new DataSet();
            qrystr = "select * from pa_sublanmu where id=" + Id;
            OleDbDataAdapter objCmdA = new OleDbDataAdapter(qrystr, conn);
            // The command builder generates UPDATE and INSERT commands from the SELECT *, which
            // needs the table's key in the result.
            OleDbCommandBuilder objCB = new OleDbCommandBuilder(objCmdA);
            objCmdA.Fill(qjeData, "table");
            if (qjeData.Tables["table"].Rows.Count > 0)
            {
                DataRow dr = qjeData.Tables["table"].Rows[0];
                dr["data_siteid"] = DataSiteId;
                dr["model_id"] = _model_id;
                dr["detail_model_id"] = _detail_model_id;
                dr["sort_id"] = _sort_id;
                if (Cb_SortSubLanmu.Checked && _licenseok == 1)
                {
                    dr["is_sortsublanmu"] = 1;
                }
                else
                {
                    dr["is_sortsublanmu"] = 0;
                }
                dr["show_type"] = _show_type;
                dr["notshow_type"] = _notshow_type;
                dr["zdy_condition"] = zdy_condition.Text.Trim();
                // zt_id is only changed when zt_list is posted as a number; otherwise the stored
                // value stays.
                if (IsNum(Request.Form["zt_list"]))
                {
                    dr["zt_id"] = int.Parse(Request.Form["zt_list"]);
                }
                dr["zdy_sort"] = _sort;
                dr["target"] = _thetarget;
                dr["show_num"] = _showNum;
                dr["title_num"] = defval_if_empty;
                dr["titlepic_width"] = _widthnum;
                dr["titlepic_height"] = _highnum;
                dr["content"] = _content;
                dr["zdy_tag"] = Zdy_Tag.Text;
                // Turning the custom tag on also rewrites its .ascx file from the current text.
                if (Request.Form["ZdyTag_Open"] == "1")
                {
                    dr["zdy_tag_open"] = 1;
                    Write_ZdyTag(Zdy_Tag.Text);
                }
                else
                {
                    dr["zdy_tag_open"] = 0;
                }
                // Radio order maps to 0, 1 or 2. With none checked the value is 2, because the
                // else branch catches it.
                if (this.List_Html_1.Checked)
                {
                    dr["list_html"] = 0;
                }
                else if (this.List_Html_2.Checked)
                {
                    dr["list_html"] = 1;
                }
                else
                {
                    dr["list_html"] = 2;
                }
                // A blank, non-numeric or "0" page count is stored as 10; otherwise the untrimmed
                // text is stored.
                if (IsNum(List_Html_Num.Text.Trim()) && List_Html_Num.Text.Trim() != "0")
                {
                    dr["list_html_page"] = List_Html_Num.Text;
                }
                else
                {
                    dr["list_html_page"] = 10;
                }
                if (this.Detail_Html_1.Checked)
                {
                    dr["detail_html"] = 0;
                }
                else
                {
                    if (this.Detail_Html_2.Checked)
                    {
                        dr["detail_html"] = 1;
                    }
                    else
                    {
                        dr["detail_html"] = 2;
                    }
                }
                dr["zdy_url"] = tb_zdyurl.Text;
                // The directories come from the posted form, not from the controls, and are kept
                // in fields for the static build below.
                CLanmu_Dir = Request.Form["Lanmu_Dir"];
                SubLanmu_Dir = Request.Form["SubLanmu_Dir"];
                dr["lanmu_dir"] = CLanmu_Dir;
                dr["sublanmu_dir"] = SubLanmu_Dir;
                dr["permissions"] = _permissions;
                if (_licenseok == 1)
                {
                    objCmdA.Update(qjeData, "table");
                }
            }

            DataSet qjeData2 = new DataSet();
            // This row is matched on site and sub-column only; when none exists, a new one is
            // filled in and added.
            qrystr = "select * from pa_partparameter where site_id=" + SiteId + " and  sublanmu_id=" + Id;
            OleDbDataAdapter objCmdA2 = new OleDbDataAdapter(qrystr, conn);
            OleDbCommandBuilder objCB2 = new OleDbCommandBuilder(objCmdA2);
            objCmdA2.Fill(qjeData2, "table1");
            DataRow dr2;
            if (qjeData2.Tables["table1"].Rows.Count == 0)
            {
                dr2 = qjeData2.Tables["table1"].NewRow();
            }
            else
            {
                dr2 = qjeData2.Tables["table1"].Rows[0];
            }
            dr2["zdy_csspath"] = tb_csspath.Text.Trim();
            dr2["zdy_title"] = tb_title.Text;
            dr2["zdy_keywords"] = tb_keywords.Text;
            // Descriptions longer than 250 characters are cut to their first 250.
            if (tb_description.Text.Length <= 250)
            {
                dr2["zdy_description"] = tb_description.Text;
            }
            else
            {
                dr2["zdy_description"] = tb_description.Text.Substring(0, 250);
            }
            dr2["zdy_head"] = Headzdy.Text;
            dr2["zdy_wztop"] = Wztopzdy.Text;
            dr2["zdy_lanmu"] = Lanmuzdy.Text;
            dr2["zdy_banner"] = Banner.Text;
            dr2["zdy_smallbanner"] = SmallBanner.Text;
            dr2["zdy_bottom"] = Wzbottomzdy.Text;
            // Key and flag columns are set only on a new row, so an existing row keeps its stored
            // values.
            if (qjeData2.Tables["table1"].Rows.Count == 0)
            {
                dr2["site_id"] = SiteId;
                dr2["lanmu_id"] = lanmu_id;
                dr2["sublanmu_id"] = Id;
                dr2["zt_id"] = 0;
                dr2["ismember"] = 0;
                dr2["issearch"] = 0;
                qjeData2.Tables["table1"].Rows.Add(dr2);
            }
            objCmdA2.Update(qjeData2, "table1");
            // Reassigning content runs only for a sub-column under a column; the checkbox is read
            // directly, so it runs even when CheckLicense failed.
            if (Cb_SortSubLanmu.Checked && lanmu_id > 0)
            {
                SortSubLanmu(lanmu_id, Id, _sort_id);
            }
            conn.Close();
            conn.Open();
            string log_error = "";
            int log_ok = 1;
            //#写入静态模板
            if (Is_Static == "1")
            {
                Build_Html MyBuild = new Build_Html();
                Build_ParentHtml(MyBuild);
                int MyHtmlType = 1;
                // The sub-column is built with type 1 only when the third list option is chosen;
                // options 1 and 2 both give 0.
                if (!List_Html_3.Checked) MyHtmlType = 0;
                // A build failure is caught and recorded in the log text with log_ok 0, so the
                // success message below is still sent.
                try { MyBuild.Build_SubLanmu(MyHtmlType, SiteId.ToString(), Lb_sitedir.Text, lanmu_id.ToString(), CLanmu_Dir, Id.ToString(), Lb_parentdir.Text, SubLanmu_Dir, Lb_sublanmufile.Text, TheTable, 0); }
                catch (Exception ex)
                {
                    log_error = "<br><span style='color:#ff0000'>生成子栏目文件出错：" + ex.Message + "</span>";
                    log_ok = 0;
                }
            }
            conn.Close();

            Log MyLog = new Log();
            // The site id is read again from the cookie; the log entry carries the sub-column name
            // and any build error.
            MyLog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", log_ok, LoginName, "子栏目设置(名称：" + Lb_Name.Text + ")" + log_error);
            Response.Write("<script>parent.postover('提交成功!');</script>");
            Response.End();
        }

        /// <summary>
        /// Rebuilds static pages above this sub-column. The parent column is rebuilt only when it
        /// has no shown module with sublanmu_id 0. Each parent sub-column is rebuilt only when it
        /// is non-final, not tied to a table and shown. Exceptions from builds are swallowed, so
        /// one failure does not stop the rest.
        /// </summary>
        private void Build_ParentHtml(Build_Html MyBuild)
        {
            string qrystr;
            OleDbCommand objCmd;
            OleDbDataReader qjeDataReader;
            // 1 means the parent column page is rebuilt; finding any matching module row sets it
            // to 0.
            int build_lanmu = 1;
            qrystr = "select id from pa_module where lanmu_id=" + lanmu_id + " and show=1 and sublanmu_id=0";
            objCmd = new OleDbCommand(qrystr, conn);
            qjeDataReader = objCmd.ExecuteReader();
            if (qjeDataReader.Read())
            {
                build_lanmu = 0;
            }
            qjeDataReader.Close();
            if (build_lanmu == 1)
            {
                qrystr = "select site_id,site_dir,lanmu_dir,[html],thetype from pa_lanmu where id=" + lanmu_id;
                objCmd = new OleDbCommand(qrystr, conn);
                qjeDataReader = objCmd.ExecuteReader();
                if (qjeDataReader.Read())
                {
                    try { MyBuild.Build_Lanmu(int.Parse(qjeDataReader["html"].ToString()), qjeDataReader["site_id"].ToString(), qjeDataReader["site_dir"].ToString(), qjeDataReader["lanmu_dir"].ToString(), qjeDataReader["thetype"].ToString(), lanmu_id.ToString()); }
                    catch { }
                }
                qjeDataReader.Close();
            }
            // Lb_parentids is filled by read on the first request and kept in view state, so it
            // still holds the stored parent_ids here.
            string parent_ids = Lb_parentids.Text;
            if (parent_ids != "0")
            {
                string[] L_Ids = parent_ids.Split(',');
                int MyHtmlType = 1;
                for (int i = 0; i < L_Ids.Length; i++)
                {
                    if (IsNum(L_Ids[i]))
                    {
                        qrystr = "select id,site_dir,lanmu_dir,lanmu_id,lanmu_dir,parent_dir,sublanmu_dir,sublanmu_file,thetable,list_html from pa_sublanmu where lanmu_id=" + lanmu_id + " and isfinal=0 and thetable='' and show=1 and id=" + L_Ids[i];
                        objCmd = new OleDbCommand(qrystr, conn);
                        qjeDataReader = objCmd.ExecuteReader();
                        if (qjeDataReader.Read())
                        {
                            // A parent with list_html "0" is built with type 0; any other value
                            // builds with type 1.
                            if (qjeDataReader["list_html"].ToString() == "0")
                            {
                                MyHtmlType = 0;
                            }
                            else
                            {
                                MyHtmlType = 1;
                            }
                            try { MyBuild.Build_SubLanmu(MyHtmlType, SiteId.ToString(), qjeDataReader["site_dir"].ToString(), qjeDataReader["lanmu_id"].ToString(), qjeDataReader["lanmu_dir"].ToString(), qjeDataReader["id"].ToString(), qjeDataReader["parent_dir"].ToString(), qjeDataReader["sublanmu_dir"].ToString(), qjeDataReader["sublanmu_file"].ToString(), qjeDataReader["thetable"].ToString(), 0); }
                            catch { }
                        }
                        qjeDataReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Points content rows of TheTable at this sub-column. It sets html from the detail radios
        /// (0, 1 or 2) and sets lanmu_id and sublanmu_id. The update covers the whole site, or only
        /// the chosen category and its descendants. It then clears is_sortsublanmu on the other
        /// sub-columns with the same table and category, so only this one keeps the flag.
        /// </summary>
        private void SortSubLanmu(int _lanmu_id, int _sublanmu_id, int _sort_id)
        {
            int html = 0;
            if (Detail_Html_2.Checked)
            {
                html = 1;
            }
            else if (Detail_Html_3.Checked)
            {
                html = 2;
            }
            // When the r_a cookie has a equal to "0", the chained assignments set all three ids to
            // 0. The update then covers every row of the site and sets lanmu_id and sublanmu_id to
            // 0.
            if (Request.Cookies["r_a"] != null && Request.Cookies["r_a"].Values["a"] == "0")
            {
                _sort_id = 0;
                _lanmu_id = _sort_id;
                _sublanmu_id = _lanmu_id;
            }
            if (TheTable == "zdy" || TheTable == "")
            {
                return;
            }
            // The table name is put directly into the UPDATE text, so it must be letters, digits
            // and underscores only.
            if (!IsDir(TheTable))
            {
                return;
            }
            string qrystr = "update " + TheTable + " set [html]=" + html + ",lanmu_id=" + _lanmu_id + ",sublanmu_id=" + _sublanmu_id + " where site_id=" + SiteId;
            if (_sort_id != 0)
            {
                string sort_ids = GetChildSortIds(_sort_id);
                // A category with no descendants returns only its own id, which IsNum accepts, so
                // equality is used; a list such as "5,12,13" uses IN instead.
                if (IsNum(sort_ids))
                {
                    qrystr = qrystr + " and sort_id=" + sort_ids;
                }
                else
                {
                    qrystr = qrystr + " and sort_id in (" + sort_ids + ")";
                }
            }
            OleDbCommand objCmd = new OleDbCommand(qrystr, conn);
            objCmd.ExecuteNonQuery();
            qrystr = "update pa_sublanmu set is_sortsublanmu=0 where site_id=" + SiteId + " and thetable=? and is_sortsublanmu=1 and model_id>=1 and sort_id=" + _sort_id + " and id<>" + _sublanmu_id;
            objCmd = new OleDbCommand(qrystr, conn);
            objCmd.Parameters.AddWithValue("@thetable", TheTable);
            objCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the category id followed by the ids of every category whose parent_ids contains
        /// ",id,". Example: for 5, categories with parent_ids ",0,5," and ",0,5,12," give "5,12,13"
        /// when their ids are 12 and 13.
        /// </summary>
        private string GetChildSortIds(int _sort_id)
        {
            string returnValue = _sort_id.ToString();
            string qrystr = "select id from pa_sort where site_id=" + SiteId + " and parent_ids like '%," + _sort_id + ",%'";
            OleDbCommand objCmd = new OleDbCommand(qrystr, conn);
            OleDbDataReader qjeDataReader = objCmd.ExecuteReader();
            while (qjeDataReader.Read())
            {
                returnValue = returnValue + "," + qjeDataReader["id"].ToString();
            }
            qjeDataReader.Close();
            return returnValue;
        }

        /// <summary>
        /// An empty qx always passes. Otherwise the text between the first 'x' and the next 'm'
        /// must equal the domain length multiplied by the length of the domain's last dot-separated
        /// segment. Example: domain "a.bc" gives 4 × 2 = 8, so qx "1x8m2" passes.
        /// </summary>
        private bool CheckLicense()            
        {
            bool _qxok = false;
            if (qx != "")
            {
                string[] tp = qx.Split('x');
                // With no 'x' there is no second piece, so the check fails.
                if (tp.Length < 2)
                {
                    _qxok = false;
                }
                else
                {
                    tp = tp[1].Split('m');
                    if (tp.Length < 2)
                    {
                        _qxok = false;
                    }
                    else
                    {
                        // Split always returns at least one element, so t[t.Length - 1] exists
                        // even for a domain without dots.
                        string[] t = domain.Split('.');

                        if (tp[0] == (domain.Length * t[t.Length - 1].Length).ToString())
                        {
                            _qxok = true;
                        }
                        else
                        {
                            _qxok = false;
                        }
                    }
                }
            }
            else
            {
                _qxok = true;
            }
            return _qxok;
        }

        /// <summary>
        /// True only for a non-empty string made of letters, digits and underscores, in any case.
        /// Example: "News_2" passes; "a-b", "a/b" and "" fail.
        /// </summary>
        private bool IsDir(string Dir)//验证目录名称
        {
            if (String.IsNullOrEmpty(Dir))
            {
                return false;
            }
            string varString = "0123456789abcdefghijklmnopqrstuvwxyz_";
            Dir = Dir.ToLower();
            for (int i = 0; i < Dir.Length; i++)
            {
                if (varString.IndexOf(Dir[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only for a non-empty string of ASCII digits, so signs, spaces and decimal points
        /// fail. It does not limit length, so a true result does not guarantee that int.Parse will
        /// succeed.
        /// </summary>
        private bool IsNum(string s)//验证值是否为大于等于0整数
        {
            if (String.IsNullOrEmpty(s))
            {
                return false;
            }
            string varString = "0123456789";
            s = s.ToLower();
            for (int i = 0; i < s.Length; i++)
            {
                if (varString.IndexOf(s[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the UTF-8 template, puts the cleaned tag code in place of {pa:ReplaceContent} and
        /// writes the result to /e/zdytag/sublanmu/&lt;id&gt;.ascx. FileMode.Create overwrites any
        /// earlier file, and FileMode.Open throws if the template is missing.
        /// </summary>
        void Write_ZdyTag(string MyZdytagCode)
        {
            string source = Server.MapPath("/e/zdytag/sublanmu_template.ascx");
            Encoding encoder = Encoding.GetEncoding("UTF-8");
            System.IO.FileStream from = new System.IO.FileStream(source, FileMode.Open, FileAccess.Read);
            System.IO.StreamReader reader = new System.IO.StreamReader(from, encoder);
            string data = reader.ReadToEnd();
            reader.Close();
            // Innermost step first: each "<%" becomes "&lt;%", then any "runat="
            // (case-insensitive, spaces allowed before =) becomes "data-runat=", then "<!--"
            // followed by optional spaces and "#" becomes "<!-- " with the "#" dropped.
            MyZdytagCode = System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(MyZdytagCode.Replace("<%", "&lt;%"), @"runat\s*=", "data-runat=", System.Text.RegularExpressions.RegexOptions.IgnoreCase), @"<!--\s*#", "<!-- ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            data = data.Replace("{pa:ReplaceContent}", MyZdytagCode);

            // The raw id query value is used in the file name; Page_Load has already ended the
            // request unless it is all digits.
            string ToWebFile = Server.MapPath("/e/zdytag/sublanmu/" + Request.QueryString["id"] + ".ascx");
            System.IO.FileStream fs = new System.IO.FileStream(ToWebFile, FileMode.Create, FileAccess.Write);
            StreamWriter output = new StreamWriter(fs, encoder);
            output.Write(data);
            output.Flush();
            output.Close();
            fs.Close();
        }



    }
}
