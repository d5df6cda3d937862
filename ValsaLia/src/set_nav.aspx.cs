/*
 * Edits one navigation record from pa_nav, chosen by the navid query string, for the site given in
 * the SiteId cookie. On first load, Page_Load opens the OleDb connection, fills the model and
 * sort-order lists, loads the record, then builds the site and category option HTML, and closes
 * the connection. Data_Update handles the postback: it reads the controls and raw form fields and
 * writes them back into the same row through a command builder. It can also turn the custom tag
 * text into a generated .ascx file via createLabel and ReplaceZdyLabel, then logs the edit and
 * answers with a script calling parent.postover. String fields such as Site_List, Sort_List,
 * Lanmu_Options and P_Sorts hold values or option HTML that the page markup renders.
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
using System.Text.RegularExpressions;
using System.IO;
using System.Text;

namespace ValsaLia
{
    public class nav_set : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.PlaceHolder P1;
        protected System.Web.UI.WebControls.PlaceHolder P2;
        protected System.Web.UI.WebControls.RadioButton CleanContainer_0;
        protected System.Web.UI.WebControls.RadioButton CleanContainer_1;
        protected System.Web.UI.WebControls.RadioButton CleanContainer_2;
        protected System.Web.UI.WebControls.TextBox zdy_condition;
        protected System.Web.UI.WebControls.TextBox Content;
        protected System.Web.UI.WebControls.TextBox Zdy_Tag;
        protected System.Web.UI.WebControls.TextBox Show_Num;
        protected System.Web.UI.WebControls.TextBox Title_Num;
        protected System.Web.UI.WebControls.TextBox TitlePic_Width;
        protected System.Web.UI.WebControls.TextBox TitlePic_Height;
        protected System.Web.UI.WebControls.TextBox Url;
        protected System.Web.UI.WebControls.TextBox Nav_Height;
        protected System.Web.UI.WebControls.TextBox HeadContent;
        protected System.Web.UI.WebControls.DropDownList D_Model;
        protected System.Web.UI.WebControls.DropDownList D_ShowType;
        protected System.Web.UI.WebControls.DropDownList D_NotShowType;
        protected System.Web.UI.WebControls.DropDownList D_SortStr;
        protected System.Web.UI.WebControls.DropDownList D_Target;
        protected System.Web.UI.WebControls.DropDownList D_Style;
        protected System.Web.UI.WebControls.DropDownList D_Nav_used_module;
        protected System.Web.UI.WebControls.DropDownList D_Nav_used_sublanmu;
        protected System.Web.UI.WebControls.DropDownList D_Nav_used_detail;
        protected System.Web.UI.WebControls.Label LblErr;

        /// <summary>
        /// Created on every request, but opened only inside the first-load branch of Page_Load and
        /// at the start of Data_Update.
        /// </summary>
        OleDbConnection conn;
        /// <summary>
        /// Holds the parent_ids path of the record's sort, or "0" when GetSortLayers finds no such
        /// sort.
        /// </summary>
        protected string P_Sorts = "";
        protected string Sort_Id = "", Site_List, Sort_List;
        protected string TheTable;
        protected string Zdy_Tag_Open = "";
        protected string Nav_Share;
        protected string Lanmu_Options = "";
        protected string NavName;
        protected string Nav_Zttitle = "";
        /// <summary>
        /// "0" means no topic; ShowData resets it to "0" when the stored topic id has no matching
        /// topic row.
        /// </summary>
        protected string Nav_Ztid = "0";
        protected string ShareSites = "";

        /// <summary>
        /// Set from the navid query string in ReplaceZdyLabel and combined with a per-tag index in
        /// GetModelCode to build each NavId.
        /// </summary>
        string TagNavId;
        string SiteHtml;
        string SiteUrl;
        string SiteLanguage;
        string Lang;
        string UserName;
        string LicenseCode;
        string DomainName;
        /// <summary>
        /// Current site id from the SiteId cookie; set to 0 on first load when Check_License fails.
        /// </summary>
        int siteid;
        /// <summary>
        /// Site whose data the navigation shows; a stored 0 means the current site, so ShowData
        /// maps 0 to siteid.
        /// </summary>
        int UseSite;//指定站点

        protected void Page_Load(object src, System.EventArgs e)
        {

            Master_Valicate MasterValicate = new Master_Valicate();
            MasterValicate.Master_Check();
            UserName = MasterValicate._UserName;
            LicenseCode = MasterValicate._LC;
            DomainName = MasterValicate._Domain;

            // The SiteId cookie must exist and hold an integer, otherwise this throws before any
            // other work.
            siteid = int.Parse(Request.Cookies["SiteId"].Value);

            // Read on every request, including postbacks, because RptBind_Sort also runs from
            // Data_Update and filters by it.
            TheTable = Request.QueryString["table"];

            Conn C = new Conn();
            conn = C.OleDbConn();

            // The list binding below happens only on first load, so Data_Update works with control
            // contents set up on that first request.
            if (!this.Page.IsPostBack)
            {
                conn.Open();
                // The license check runs only when the master_navset cookie is present; on failure
                // siteid becomes 0 and all later site lookups on this request use id 0.
                if (Request.Cookies["master_navset"] != null)
                {
                    if (!Check_License())
                    {
                        siteid = 0;
                    }
                }

                // GetSiteLanguage ends the response when no site row matches, so nothing below
                // runs in that case.
                Lang = GetSiteLanguage(siteid);

                // For "sublanmu" both panels are hidden, for "zdy" P1 is shown, and for any other
                // table P2 is shown; Data_Update checks P2.Visible to decide whether the model
                // fields are saved.
                if (TheTable == "sublanmu")
                {
                    P1.Visible = false;
                    P2.Visible = false;
                }
                else if (TheTable != "zdy")
                {
                    P2.Visible = true;
                }
                else
                {
                    P1.Visible = true;
                }

                // Order matters: the model and sort lists must be filled before ShowData selects
                // items in them, and ShowData sets UseSite before ShareOptions and RptBind_Sort
                // read it.
                Bind_Used_Module(Lang, TheTable);//导航模型
                Bind_SortStr(TheTable);//排序
                ShowData();
                ShareOptions();//站点
                RptBind_Sort(0);//栏目
                conn.Close();
            }
            LblErr.Text = "";

        }





        /// <summary>
        /// 绑定数据
        /// </summary>
        void ShowData()
        {
            string StrSql;
            int L_LanmuId = 0;
            OleDbDataReader Dr;

            // navid must be an integer string or Parse throws; the parsed int is what goes into
            // the query.
            int L_NavId = int.Parse(Request.QueryString["navid"]);
            StrSql = "select * from pa_nav where id=" + L_NavId;
            OleDbCommand cmd = new OleDbCommand(StrSql, conn);
            Dr = cmd.ExecuteReader();
            // When no row matches, the controls keep their defaults and L_LanmuId stays 0, so no
            // category is left out of Lanmu_Options below.
            if (Dr.Read())
            {
                L_LanmuId = int.Parse(Dr["lanmu_id"].ToString());
                NavName = Dr["name"].ToString();
                Nav_Share = Dr["nav_share"].ToString();
                Content.Text = Dr["content"].ToString();
                Zdy_Tag.Text = Dr["zdy_tag"].ToString();
                Zdy_Tag_Open = Dr["zdy_tag_open"].ToString();
                int L_Model = int.Parse(Dr["model_id"].ToString());
                if (L_Model != 0)
                    D_Model.SelectedIndex = D_Model.Items.IndexOf(D_Model.Items.FindByValue(L_Model.ToString()));

                // Stored 0 means "current site", e.g. data_siteid 0 with siteid 3 gives UseSite 3;
                // ShareOptions may still override this.
                UseSite = int.Parse(Dr["data_siteid"].ToString());
                if (UseSite == 0)
                    UseSite = siteid;

                Sort_Id = Dr["sort_id"].ToString();
                P_Sorts = GetSortLayers(Sort_Id);
                D_ShowType.SelectedIndex = D_ShowType.Items.IndexOf(D_ShowType.Items.FindByValue(Dr["show_type"].ToString()));
                D_NotShowType.SelectedIndex = D_NotShowType.Items.IndexOf(D_NotShowType.Items.FindByValue(Dr["notshow_type"].ToString()));
                zdy_condition.Text = Dr["zdy_condition"].ToString();
                Nav_Ztid = Dr["zt_id"].ToString();

                #region 导航模型
                // Adds client-side onchange handlers named change_showtype and change_notshowtype
                // to the two type lists.
                D_ShowType.Attributes.Add("onchange", "change_showtype()");
                D_NotShowType.Attributes.Add("onchange", "change_notshowtype()");
                // An empty zdy_sort keeps the list's default item, because the stored value is a
                // whole "order by ..." clause built by Bind_SortStr.
                if (Dr["zdy_sort"].ToString() != "")
                {
                    D_SortStr.SelectedIndex = D_SortStr.Items.IndexOf(D_SortStr.Items.FindByValue(Dr["zdy_sort"].ToString()));
                }

                D_Target.SelectedIndex = D_Target.Items.IndexOf(D_Target.Items.FindByValue(Dr["target"].ToString()));
                Show_Num.Text = Dr["show_num"].ToString();
                Title_Num.Text = Dr["title_num"].ToString();
                TitlePic_Width.Text = Dr["titlepic_width"].ToString();
                TitlePic_Height.Text = Dr["titlepic_height"].ToString();
                #endregion

                string cleanContainer = Dr["clean_container"].ToString();
                // "1" and "2" pick their matching radio button; any other value, including empty,
                // checks CleanContainer_0.
                switch (cleanContainer)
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

                Url.Text = Dr["tourl"].ToString();
                HeadContent.Text = Dr["zdy_header"].ToString();

                Bind_Style(Dr["zdy_style"].ToString());

                // Heights are stored with a unit, so "120px" is shown as "120" while "50%" stays
                // "50%"; an empty stored height is shown as "auto".
                string L_Height = Dr["height"].ToString().Replace("px", "");
                if (L_Height == "")
                {
                    L_Height = "auto";
                }
                Nav_Height.Text = L_Height;

                D_Nav_used_module.SelectedIndex = D_Nav_used_module.Items.IndexOf(D_Nav_used_module.Items.FindByValue(Dr["Nav_used_module"].ToString()));
                D_Nav_used_sublanmu.SelectedIndex = D_Nav_used_sublanmu.Items.IndexOf(D_Nav_used_sublanmu.Items.FindByValue(Dr["Nav_used_sublanmu"].ToString()));
                D_Nav_used_detail.SelectedIndex = D_Nav_used_detail.Items.IndexOf(D_Nav_used_detail.Items.FindByValue(Dr["Nav_used_detail"].ToString()));
            }
            Dr.Close();

            //栏目列表
            Lanmu_Options = "";
            // Lists non-topic categories of the current site (siteid, not UseSite) in xuhao order,
            // leaving out the record's own lanmu_id, e.g. category 7 is omitted when lanmu_id is
            // 7.
            StrSql = "select id,name from pa_lanmu where iszt=0 and site_id=" + siteid + " order by xuhao";
            cmd = new OleDbCommand(StrSql, conn);
            Dr = cmd.ExecuteReader();
            while (Dr.Read())
            {
                if (Dr["id"].ToString() != L_LanmuId.ToString())
                {
                    Lanmu_Options += "<option value=\"" + Dr["id"].ToString() + "\">" + Dr["name"].ToString() + "</option>";
                }
            }
            Dr.Close();

            // The IsNumber check means only a digit string is concatenated into the query; an id
            // with no topic row falls back to "0".
            if (Nav_Ztid != "0" && IsNumber(Nav_Ztid))
            {
                //专题名称
                StrSql = "select name from pa_lanmu where iszt=1 and id=" + Nav_Ztid;
                cmd = new OleDbCommand(StrSql, conn);
                Dr = cmd.ExecuteReader();
                if (Dr.Read())
                {
                    Nav_Zttitle = Server.HtmlEncode(Dr["name"].ToString());
                }
                else
                {
                    Nav_Ztid = "0";
                }
                Dr.Close();
            }
        }

        //站点列表
        void ShareOptions()
        {
            string StrSql;
            OleDbDataReader Dr;
            ShareSites = "";
            // The current site is always the first option and is marked selected.
            StrSql = "select sitename,share_sites from pa_site where id=" + siteid;
            Dr = new OleDbCommand(StrSql, conn).ExecuteReader();
            if (Dr.Read())
            {
                ShareSites = Dr["share_sites"].ToString();
                Site_List = Site_List + "<option value='" + siteid + "' selected>当前站点(" + Dr["sitename"].ToString() + ")</option>";
            }
            Dr.Close();

            // With no share_sites, UseSite is forced to the current site, overriding any
            // data_siteid loaded by ShowData.
            if (ShareSites == "")
            {
                UseSite = siteid;
            }
            else
            {
                // share_sites is used as a comma-separated id list inside in(...), e.g. "3,5"
                // gives in(3,5); the option matching UseSite is marked selected.
                StrSql = "select id,sitename from pa_site where id in(" + ShareSites + ") order by xuhao";
                Dr = new OleDbCommand(StrSql, conn).ExecuteReader();
                while (Dr.Read())
                {
                    Site_List = Site_List + "<option value='" + Dr["id"].ToString() + "'" + (UseSite.ToString() == Dr["id"].ToString() ? " selected" : "") + ">" + Dr["sitename"].ToString() + "</option>\r\n";
                }
                Dr.Close();
            }
        }

        //栏目数组
        void RptBind_Sort(int SortId)
        {
            // Appends the children of SortId to Sort_List without clearing it first; called with 0
            // it lists top-level sorts of UseSite for the current table. OleDb parameters are
            // positional, so the single ? takes the one added value.
            string StrSql = "select id,sort_level,sort_name,final_sort from pa_sort where parent_id=" + SortId + " and thetable=? and site_id=" + UseSite + " order by xuhao";
            OleDbCommand Cmd = new OleDbCommand(StrSql, conn);
            Cmd.Parameters.AddWithValue("@thetable", TheTable ?? "");
            OleDbDataReader Dr = Cmd.ExecuteReader();
            while (Dr.Read())
            {
                Sort_List = Sort_List + "<option value='" + Dr["id"].ToString() + "'>" + Dr["sort_name"].ToString() + "</option>\r\n";
            }
            Dr.Close();
        }



        /// <summary>
        /// 绑定排序信息
        /// </summary>
        void Bind_SortStr(string table)
        {
            // The table parameter is not read; the query filters by TheTable instead.
            string StrSql = "select [field],[field_name] from pa_field where thetable=? and sortitem=1 order by xuhao";

            OleDbCommand Cmd = new OleDbCommand(StrSql, conn);
            Cmd.Parameters.AddWithValue("@thetable", TheTable ?? "");
            OleDbDataReader Dr = Cmd.ExecuteReader();
            while (Dr.Read())
            {
                // Each sortable field adds two items whose values are complete clauses, e.g. field
                // "price" gives "order by price desc" and then "order by price asc"; this value is
                // what Data_Update saves as zdy_sort.
                D_SortStr.Items.Add(new ListItem("按" + Dr["field_name"].ToString() + "↓", "order by " + Dr["field"].ToString() + " desc"));
                D_SortStr.Items.Add(new ListItem("按" + Dr["field_name"].ToString() + "↑", "order by " + Dr["field"].ToString() + " asc"));
            }

            // Five fixed orderings are always added after the field-based ones.
            D_SortStr.Items.Add(new ListItem("按ID↓", "order by id desc"));
            D_SortStr.Items.Add(new ListItem("按ID↑", "order by id"));
            D_SortStr.Items.Add(new ListItem("按点击量↓", "order by clicks desc"));
            D_SortStr.Items.Add(new ListItem("按下载量↓", "order by downloads desc"));
            D_SortStr.Items.Add(new ListItem("按评论量↓", "order by comments desc"));
            Dr.Close();

        }



        //生成标签
        void createLabel(string id)
        {
            string filename;
            Encoding code = System.Text.Encoding.GetEncoding("UTF-8");
            filename = Server.MapPath("/e/zdytag/template.ascx"); ;
            // Reads the shared template, whose {pa:ReplaceContent} marker is replaced by the
            // processed tag text.
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);  //模板内容
            StreamReader sr = new StreamReader(fs, code);
            string strLine1 = sr.ReadToEnd();
            sr.Close();
            // A tag holds eleven comma-separated fields. For example "{pa:model}1,4,0,,0,id
            // desc,_blank,10,30,150,150{/pa:model}" gives siteid 1, modelid 4, sortid 0, empty
            // sqlcondition, ztid 0, sqlsort "id desc", target "_blank", shownum 10, titlenum 30
            // and a 150 by 150 picture. Only sqlcondition may contain commas, because the groups
            // after it exclude them.
            string p = "{pa:model}(?<siteid>\\d+),(?<modelid>\\d+),(?<sortid>\\d+),(?<sqlcondition>[^{}]*),(?<ztid>\\d+),(?<sqlsort>[^{},]*),(?<target>[^{},]*),(?<shownum>\\d+),(?<titlenum>\\d+),(?<picwidth>\\d+),(?<picheight>\\d+){/pa:model}";

            // User text is neutralised before model tags are expanded: "<%", "runat=" and "<!--#"
            // are rewritten, and only then does ReplaceZdyLabel insert its own Register directive
            // and runat attributes, which therefore survive.
            id = id.Replace("<%", "&lt;%");
            id = Regex.Replace(id, @"runat(\s*=)", "run&#97;t$1", RegexOptions.IgnoreCase);
            id = Regex.Replace(id, @"(<!--\s*)#", "$1&#35;");
            id = ReplaceZdyLabel(id, p);

            strLine1 = strLine1.Replace("{pa:ReplaceContent}", id);
            // One file per navigation id; FileMode.Create overwrites the previous file on every
            // save with the tag enabled.
            filename = Server.MapPath("/e/zdytag/nav/" + Request.QueryString["navid"] + ".ascx"); ;

            FileStream fs1 = new FileStream(filename, FileMode.Create, FileAccess.Write);//创建可写入的文件
            StreamWriter sw = new StreamWriter(fs1, code);
            sw.Write(strLine1);
            sw.Flush();
            sw.Close();
            fs1.Close();
        }

        //替换{pa:model}标签
        string ReplaceZdyLabel(string strHtml, string p)
        {
            int i = 0;
            // Matches are collected once from the original text; each is then replaced in turn,
            // and i gives each tag a unique name, M_0, M_1 and so on.
            TagNavId = Request.QueryString["navid"];
            MatchCollection mc = Regex.Matches(strHtml, p, RegexOptions.IgnoreCase);
            foreach (Match m in mc)
            {
                // The matched text itself becomes the pattern, and only the first occurrence is
                // replaced (count 1), so two identical tags get separate indexes. Condition
                // characters written as tokens (see Recover_ZdyLebal) keep characters such as ( [
                // * + ? $ out of this pattern.
                Regex re = new Regex(m.Value);
                strHtml = re.Replace(strHtml, GetModelCode((i++).ToString(), m.Groups["siteid"].Value, m.Groups["modelid"].Value, m.Groups["sortid"].Value, m.Groups["sqlcondition"].Value, m.Groups["ztid"].Value, m.Groups["sqlsort"].Value, m.Groups["target"].Value, m.Groups["shownum"].Value, m.Groups["titlenum"].Value, m.Groups["picwidth"].Value, m.Groups["picheight"].Value), 1);
            }
            return strHtml;
        }

        //获取{pa:model}调用的导航码
        string GetModelCode(string id, string siteid, string modelid, string sortid, string sqlcondition, string ztid, string sqlsort, string target, string shownum, string titlenum, string picwidth, string picheight)
        {
            string StrSql;
            string StrTag = "";
            OleDbDataReader dr;
            OleDbCommand cmd;
            // Returns an empty string when modelid has no pa_model row, so that tag is removed
            // from the output.
            if (IsNumber(modelid))
            {
                StrSql = "select thetable from pa_model where id=" + int.Parse(modelid);
                cmd = new OleDbCommand(StrSql, conn);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    StrTag = "<% @ Register TagPrefix=\"ascx\" TagName=\"M_" + id + "\" src=\"/e/zdymodel/" + dr["thetable"].ToString() + "/nav/" + modelid + ".ascx\"%>";
                    // A non-numeric sortid is written as 0.
                    if (!IsNumber(sortid))
                        sortid = "0";

                    // TagSiteId comes from the tag while SiteId is the page's current site; NavId
                    // joins navid and the tag index, e.g. "12_0". sqlsort is prefixed with "order
                    // by", so a tag holds just "id desc".
                    StrTag += "<ascx:M_" + id +
                         " runat=\"server\" TagSiteId=" + siteid.ToString() +
                         " SiteId=" + this.siteid.ToString() +
                         " NavId=\"" + TagNavId.ToString() + "_" + id + "\" ZdyTag=1" +
                         " TagTable=\"" + dr["thetable"].ToString() + "\"" +
                         " TagSortId=" + sortid +
                         " SqlOrder=\"order by " + sqlsort + "\"" +
                         " SqlCondition=\"" + Recover_ZdyLebal(sqlcondition) + "\"" +
                         " TagZtId=" + ztid +
                         " ShowNum=" + shownum +
                         " TitleNum=" + titlenum +
                         " TitlePicWidth=" + picwidth +
                         " TitlePicHeight=" + picheight +
                         " TheTarget=\"" + target + "\"" +
                         "/>";
                }
                dr.Close();
            }
            return (StrTag);

        }

        /// <summary>
        /// 恢复sqlcondition标签为模型字符，用于sql查询
        /// </summary>
        string Recover_ZdyLebal(string Str)
        {
            // [，(，{，&，=，\，？，$，)，+，}，*，]
            Str = Str.Replace("/lfkh/", "[");
            Str = Str.Replace("/rfkh/", "]");

            Str = Str.Replace("/fxg/", "\\");
            Str = Str.Replace("/xh/", "*");

            Str = Str.Replace("/ldkh/", "{");
            Str = Str.Replace("/rdkh/", "}");

            Str = Str.Replace("/jh/", "+");
            Str = Str.Replace("/wh/", "?");
            Str = Str.Replace("/my/", "$");
            Str = Str.Replace("/lykh/", "(");
            Str = Str.Replace("/rykh/", ")");

            return Str;
        }


        /// <summary>
        /// 绑定风格列表
        /// </summary>
        void Bind_Style(string Sid)
        {
            // Lists the current site's nav styles in xuhao order; the default style is inserted
            // afterwards as value "0" so it sits first.
            string StrSql = "select * from pa_style where site_id=" + siteid + " and thetype='nav' order by xuhao";

            DataSet Ds = new DataSet();
            OleDbDataAdapter Da = new OleDbDataAdapter(StrSql, conn);
            Da.Fill(Ds, "table1");
            D_Style.DataSource = Ds.Tables["table1"].DefaultView;
            D_Style.DataBind();
            D_Style.Items.Insert(0, new ListItem("默认风格", "0"));
            // Sid is the stored zdy_style; an unknown value clears the selection.
            D_Style.SelectedIndex = D_Style.Items.IndexOf(D_Style.Items.FindByValue(Sid));
        }


        /// <summary>
        /// 绑定导航模型
        /// </summary>
        void Bind_Used_Module(string language, string table)
        {
            string StrSql;

            // Picks models in the site language or 'all', for this table, of type nav and with a
            // file present. The two values below must be added in the same order as the ? marks:
            // language first, then table.
            StrSql = "select * from pa_model where [language] in(?,'all') and thetable=? and thetype='nav' and hasfile=1 order by xuhao";

            DataSet Ds = new DataSet();
            OleDbDataAdapter Da = new OleDbDataAdapter(StrSql, conn);
            Da.SelectCommand.Parameters.AddWithValue("@language", language ?? "");
            Da.SelectCommand.Parameters.AddWithValue("@thetable", table ?? "");
            Da.Fill(Ds, "table1");
            D_Model.DataSource = Ds.Tables["table1"].DefaultView;
            D_Model.DataBind();
            // The "0" placeholder is what Data_Update rejects as "no model chosen".
            D_Model.Items.Insert(0, new ListItem("----请选择导航模型----", "0"));
        }


        /// <summary>
        /// 获取栏目的上级栏目路径
        /// </summary>
        string GetSortLayers(string SortId)
        {
            string SortLayers = "0";

            // SortId is the stored sort_id text, placed into the query as it is.
            string StrSql = "select parent_ids from pa_sort where id=" + SortId;
            OleDbCommand Cmd = new OleDbCommand(StrSql, conn);
            OleDbDataReader Dr = Cmd.ExecuteReader();

            if (Dr.Read())
            {
                SortLayers = Dr["parent_ids"].ToString();
            }
            Dr.Close();
            return (SortLayers);
        }


        /// <summary>
        /// 获取站点语言
        /// </summary>
        string GetSiteLanguage(int siteid)
        {
            string Language = "";
            string StrSql = "select [language] from pa_site where id=" + siteid;
            OleDbCommand Cmd = new OleDbCommand(StrSql, conn);
            OleDbDataReader Dr = Cmd.ExecuteReader();
            if (Dr.Read())
            {
                Language = Dr["language"].ToString();
            }
            else
            {
                // A missing site shows an alert, goes back in history and ends the response, so
                // the caller never gets a return value in that case.
                Response.Write("<script>alert('无效站点id');history.back()</script>");
                Response.End();
            }
            Dr.Close();
            return (Language);
        }


        protected void Data_Update(object src, System.EventArgs e)
        {
            int L_NavId = int.Parse(Request.QueryString["navid"]);
            // Picture size defaults to 150 and stays so unless a digit-only value is entered;
            // shown and title counts fall back to 5 and 50 below.
            int L_Sort = 0, L_Model = 0, L_Show_Num = 0, L_Title_Num = 0, L_TitlePic_Width = 150, L_TitlePic_Height = 150;
            string Show_Type = "", NotShow_Type = "", Sort_Str = "", Zdy_Target = "";

            // Page_Load opens the connection only on first load, so the postback opens it here.
            conn.Open();

            if (P2.Visible)
            {
                // The "0" placeholder means no model was chosen. Sort_List is rebuilt before
                // returning because it is only filled on first load.
                if (D_Model.SelectedItem.Value == "0")
                {
                    Response.Write("<script type='text/javascript'>parent.postover('提交失败,请选择要调用的导航模型!');</script>");
                    RptBind_Sort(0);
                    conn.Close();
                    return;
                }

                L_Model = int.Parse(D_Model.SelectedItem.Value);//导航模型
                // data_site and sort come from raw form fields rendered from Site_List and
                // Sort_List, not from server controls; a non-numeric value becomes 0, and a stored
                // 0 site means the current site.
                if (IsNumber(Request.Form["data_site"]))
                    UseSite = int.Parse(Request.Form["data_site"]);
                else
                    UseSite = 0;

                if (IsNumber(Request.Form["sort"]))
                    L_Sort = int.Parse(Request.Form["sort"]);
                else
                    L_Sort = 0;

                Show_Type = D_ShowType.SelectedItem.Value;
                NotShow_Type = D_NotShowType.SelectedItem.Value;
                Sort_Str = D_SortStr.SelectedItem.Value;
                Zdy_Target = D_Target.SelectedItem.Value;

                // IsNumber accepts digits only, so "-5" or "5.0" fall back to the default; a digit
                // string too large for int still makes Parse throw.
                if (IsNumber(Show_Num.Text.Trim()))
                    L_Show_Num = int.Parse(Show_Num.Text.Trim());
                else
                    L_Show_Num = 5;

                if (IsNumber(Title_Num.Text.Trim()))
                    L_Title_Num = int.Parse(Title_Num.Text.Trim());
                else
                    L_Title_Num = 50;

                if (IsNumber(TitlePic_Width.Text.Trim()))
                    L_TitlePic_Width = int.Parse(TitlePic_Width.Text.Trim());

                if (IsNumber(TitlePic_Height.Text.Trim()))
                    L_TitlePic_Height = int.Parse(TitlePic_Height.Text.Trim());
            }

            // Radio 2 is checked before radio 1; when neither is checked the value stays 0.
            int clean_container = 0;
            if (CleanContainer_2.Checked)
            {
                clean_container = 2;
            }
            else if (CleanContainer_1.Checked)
            {
                clean_container = 1;
            }

            string L_Url = Url.Text.Trim();
            string L_HeadContent = HeadContent.Text;

            DataSet oDS = new DataSet();
            string StrSql;
            StrSql = "select * from pa_nav  where id=" + L_NavId;
            OleDbDataAdapter oDR = new OleDbDataAdapter(StrSql, conn);

            // The builder generates the update command from this single-table select;
            // OleDbCommandBuilder needs the key column to be present in the selected columns.
            OleDbCommandBuilder fulei = new OleDbCommandBuilder(oDR);
            oDR.Fill(oDS, "table1");

            if (0 < oDS.Tables["table1"].Rows.Count)
            {

                DataRow oRow = oDS.Tables["table1"].Rows[0];

                oRow["content"] = Content.Text;

                oRow["zdy_tag"] = Zdy_Tag.Text;
                // The raw tag text is stored in the row, while the generated file gets the
                // neutralised and expanded version; with the box unchecked no file is written.
                if (Request.Form["ZdyTag_Open"] == "1")
                {
                    oRow["zdy_tag_open"] = 1;
                    //生成自定义标签调用文件
                    createLabel(Zdy_Tag.Text);
                }
                else
                {
                    oRow["zdy_tag_open"] = 0;
                }

                if (P2.Visible)
                {
                    oRow["data_siteid"] = UseSite;
                    oRow["model_id"] = L_Model;//调用导航模型

                    oRow["sort_id"] = L_Sort;
                    oRow["show_type"] = Show_Type;
                    oRow["notshow_type"] = NotShow_Type;
                    oRow["zdy_condition"] = zdy_condition.Text.Trim();
                    // A missing or non-numeric zt_list keeps the previously stored topic.
                    if (IsNumber(Request.Form["zt_list"]))
                        oRow["zt_id"] = int.Parse(Request.Form["zt_list"]);//专题ID

                    oRow["zdy_sort"] = Sort_Str;
                    oRow["show_num"] = L_Show_Num;
                    oRow["title_num"] = L_Title_Num;
                    oRow["titlepic_width"] = L_TitlePic_Width;
                    oRow["titlepic_height"] = L_TitlePic_Height;
                    oRow["target"] = Zdy_Target;
                }

                // A non-empty value is wrapped in commas, e.g. "3,5" becomes ",3,5,". A missing
                // field is null, which is not equal to "", so it is stored as ",,".
                if (Request.Form["Nav_Share"] == "")
                {
                    oRow["nav_share"] = "";
                }
                else
                {
                    oRow["nav_share"] = "," + Request.Form["Nav_Share"] + ",";
                }

                oRow["clean_container"] = clean_container;

                // The link is cut to its first 250 characters.
                oRow["tourl"] = SubString_Fun(L_Url); // 链接地址
                oRow["zdy_style"] = int.Parse(D_Style.SelectedItem.Value);

                // Examples: "120" gives "120px", "50%" stays "50%", "120px" stays, "auto" gives ""
                // because it is not numeric once units are removed, and "50%px" is cleared by the
                // second check.
                string T_Height = "";
                if (IsNumber(Nav_Height.Text.Trim().Replace("%", "").Replace("px", "")))
                {
                    T_Height = Nav_Height.Text.Trim();
                }
                if (T_Height != "")
                {
                    if (T_Height.IndexOf("%") < 1 && T_Height.IndexOf("px") < 1)
                    {
                        T_Height += "px";
                    }
                }
                if (T_Height.IndexOf("%") > 0 && T_Height.IndexOf("px") > 0)
                {
                    T_Height = "";
                }

                oRow["height"] = T_Height; // 导航高度
                oRow["zdy_header"] = L_HeadContent; // 页头内容
                // The three list values are parsed as integers, so the markup must give them
                // numeric values.
                oRow["nav_used_module"] = int.Parse(D_Nav_used_module.SelectedItem.Value);
                oRow["nav_used_sublanmu"] = int.Parse(D_Nav_used_sublanmu.SelectedItem.Value);
                oRow["nav_used_detail"] = int.Parse(D_Nav_used_detail.SelectedItem.Value);

                oDR.Update(oDS, "table1");//更新表记录
            }

            // Ends the response with an alert when the site row is missing, in which case no log
            // entry is saved.
            Get_SiteInfo(siteid);
            conn.Close();

            Log log = new Log();
            // Logs against the SiteId cookie and the NavName form field.
            log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "导航设置(名称：" + Request.Form["NavName"] + ")");

            Response.Write("<script type='text/javascript'>parent.postover('提交成功!');</script>");
            // Ending here means the page itself is not rendered; only the script result reaches
            // the parent frame.
            Response.End();
        }


        /// <summary>
        /// 读取站点信息
        /// </summary>
        void Get_SiteInfo(int Sid)
        {
            string L_Directory, L_Domain;
            SiteUrl = "/";
            string StrSql = "select [directory],[domain],[language],[html] from pa_site where id=" + Sid;
            OleDbCommand Cmd = new OleDbCommand(StrSql, conn);
            OleDbDataReader Dr = Cmd.ExecuteReader();
            if (Dr.Read())
            {
                L_Directory = Dr["directory"].ToString();
                L_Domain = Dr["domain"].ToString();
                SiteLanguage = Dr["language"].ToString();
                SiteHtml = Dr["html"].ToString();
                if (L_Domain != "")
                {
                    SiteUrl = "http://" + L_Domain.Replace("http://", "") + "/";
                }
                if (L_Directory != "")
                {
                    if (L_Domain == "")
                    {
                        SiteUrl = "/" + L_Directory + "/";
                    }
                    else
                    {
                        SiteUrl = SiteUrl + L_Directory + "/";
                    }
                }
            }
            else
            {
                SiteLanguage = "";
                SiteHtml = "0";
                // The reader and connection are closed before Response.End, because the code after
                // the if/else does not run once the response ends.
                Dr.Close();
                conn.Close();
                Response.Write("<script language=javascript>alert('无效的siteid!');location.href=location.href</script>");
                Response.End();
            }
            Dr.Close();
        }


        /// <summary>
        /// 校验授权码
        /// </summary>
        bool Check_License()
        {
            // An empty code passes. Otherwise the text between the first 'g' and the next 'n' must
            // equal twice the domain length minus one; e.g. domain "abc.com" (7 characters) needs
            // 13, so "xg13nyy" passes.
            if (LicenseCode == "")
            {
                return true;
            }
            string[] Arr = LicenseCode.Split('g');
            if (Arr.Length < 2)
            {
                return false;
            }
            Arr = Arr[1].Split('n');
            if (Arr.Length < 2)
            {
                return false;
            }
            return Arr[0] == (DomainName.Length * 2 - 1).ToString();
        }


        /// <summary>
        /// 是否为非空的数字串
        /// </summary>
        bool IsNumber(string Str)
        {
            // Null or empty is false; only ASCII digits count, so "007" is true and "12a" or "-1"
            // are false.
            if (string.IsNullOrEmpty(Str))
            {
                return false;
            }
            string Numbers = "0123456789";
            string L_Str = Str.ToLower();
            for (int i = 0; i < L_Str.Length; i++)
            {
                if (Numbers.IndexOf(L_Str[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// 截取前250个字符
        /// </summary>
        string SubString_Fun(string Str)
        {
            // Strings of 250 characters or fewer are returned unchanged.
            int L_Length = 250;
            if (Str.Length > L_Length)
            {
                return Str.Substring(0, L_Length);
            }
            return Str;
        }
    }
}
