/*
 * Lets a signed-in back-office user view and edit one slide-show record from pa_slide, chosen by
 * the "id" query value. A first visit fills the form: table list, then the stored record, then the
 * category options and the site options, all on one shared connection. Table_Change re-renders the
 * form when the source table changes. Data_Update writes the form back, regenerates the slide's js
 * output through Build_Html, writes a custom .ascx file when style is 0, and logs the edit. Users
 * other than "admin" can only read or update rows whose username matches theirs.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;	

namespace ValsaLia
{
    public partial class slide_set : System.Web.UI.Page
    {

        protected DropDownList Dl_Style, Dl_Table, Dl_Sort, Dl_list_order, Dl_Effect;
        protected TextBox Tb_width, Tb_height, Pic_title_num, Show_num, Zdy_image, Zdy_link, Zdy_title, Tb_time, zdy_condition, Zdy_Code;

        protected PlaceHolder p_1, p_2;
        protected RadioButton RB_target_1, RB_target_2;


        OleDbConnection Conn;
        /// <summary>
        /// Site_List and Sort_List hold raw option markup built here for the page to render; they
        /// are appended to, so each build starts from null.
        /// </summary>
        protected String TheTable, Site_List, Sort_List, P_Sorts, Sort_Id, Slide_Ztid, Slide_Zttitle, ShareSites;
        protected Int32 Data_SiteId;
        private int Session_SiteId;
        string UserStr;

        protected void Page_Load(Object src, EventArgs e)
        {
            //取得后台登录名
            Master_Valicate Master_Valicate = new Master_Valicate();
            Master_Valicate.Master_Check();
            UserStr = Master_Valicate._UserName;
            //读取数据库配置文件
            Conn MyConn = new Conn();
            Conn = MyConn.OleDbConn();
            // The site id comes from the "SiteId" cookie; a missing or non-numeric cookie throws
            // here.
            Session_SiteId = Int32.Parse((Request.Cookies["SiteId"]).Value);
            if (!this.IsPostBack)
            {
                // Order matters: ReadTable fills Dl_Table so ReadSlide can select the stored
                // table, ChangeTable reads that selection and the Data_SiteId set by ReadSlide,
                // and ReadSite uses Data_SiteId to mark the selected site.
                Conn.Open();
                ReadTable();
                ReadSlide();
                ChangeTable(0);
                ReadSite();
                Conn.Close();
            }
        }

        void ReadSlide()
        {
            int SlideId = Int32.Parse(Request.QueryString["id"]);
            // For "admin" the filter is id only; for anyone else the username placeholder is bound
            // on the next line, so another user's slide gives no row and the form stays empty.
            String Str = "select * from pa_slide where id=" + SlideId + (UserStr == "admin" ? "" : " and username=?");
            OleDbCommand MyCommand = new OleDbCommand(Str, Conn);
            if (UserStr != "admin") { MyCommand.Parameters.AddWithValue("@username", UserStr ?? ""); }
            OleDbDataReader objReader = MyCommand.ExecuteReader();
            if (objReader.Read())
            {
                // A stored data_siteid of 0 means the slide uses the current cookie site, so for
                // example 0 with cookie SiteId 3 shows site 3.
                Data_SiteId = Int32.Parse(objReader["data_siteid"].ToString()); if (Data_SiteId == 0) { Data_SiteId = Session_SiteId; } Dl_Style.SelectedIndex = Dl_Style.Items.IndexOf(Dl_Style.Items.FindByValue(objReader["style"].ToString())); Dl_Table.SelectedIndex = Dl_Table.Items.IndexOf(Dl_Table.Items.FindByValue(objReader["thetable"].ToString())); Sort_Id = objReader["sort_id"].ToString();
                // P_Sorts keeps the stored category's ancestor ids, or "0" when that category is
                // not found.
                P_Sorts = Parent_IdStr(Sort_Id);

                Tb_width.Text = objReader["width"].ToString();
                Tb_height.Text = objReader["height"].ToString();
                TheTable = objReader["thetable"].ToString();
                // The table value "zdy" shows the custom-content panel p_2; any real table shows
                // the category panel p_1.
                switch (TheTable)
                {
                    case "zdy":
                        p_1.Visible = false; p_2.Visible = true;
                        break;
                    default:
                        p_1.Visible = true; p_2.Visible = false;
                        break;
                }
                Slide_Ztid = objReader["zt_id"].ToString();
                zdy_condition.Text = objReader["show_type"].ToString();
                // Any stored target other than "_blank" checks the first radio button.
                if (objReader["target"].ToString() == "_blank") { RB_target_2.Checked = true; } else { RB_target_1.Checked = true; }
                Dl_list_order.SelectedIndex = Dl_list_order.Items.IndexOf(Dl_list_order.Items.FindByValue(objReader["zdy_sort"].ToString()));
                Pic_title_num.Text = objReader["title_num"].ToString();
                Show_num.Text = objReader["show_num"].ToString();
                Zdy_image.Text = objReader["zdy_image"].ToString();
                Zdy_link.Text = objReader["zdy_link"].ToString();
                Zdy_title.Text = objReader["zdy_title"].ToString();

                Dl_Effect.SelectedIndex = Dl_Effect.Items.IndexOf(Dl_Effect.Items.FindByValue(objReader["tf_effect"].ToString()));
                Tb_time.Text = objReader["tf_time"].ToString();

                Zdy_Code.Text = objReader["zdy_code"].ToString();
            }
            objReader.Close();
            // A topic id is looked up only when it is all digits and not "0"; if no topic row with
            // iszt=1 matches, the id falls back to "0" and no title is shown.
            if (Slide_Ztid != "0" && IsNumeric(Slide_Ztid))
            {
                string StrZt = "select name from pa_lanmu where iszt=1 and id=" + Slide_Ztid;
                OleDbCommand MyCommandZt = new OleDbCommand(StrZt, Conn);
                objReader = MyCommandZt.ExecuteReader();
                if (objReader.Read()) { Slide_Zttitle = Server.HtmlEncode(objReader["name"].ToString()); } else { Slide_Ztid = "0"; }
                objReader.Close();
            }
        }

        /// <summary>
        /// Returns the parent_ids column of the given category, or "0" when no row matches.
        /// </summary>
        string Parent_IdStr(String Sort_Id)
        {
            String Parent_Ids = "0";
            String Str = "select parent_ids from pa_sort where id=" + Sort_Id;
            OleDbCommand MyCommand = new OleDbCommand(Str, Conn);
            OleDbDataReader MyReader = MyCommand.ExecuteReader();
            if (MyReader.Read()) { Parent_Ids = MyReader["parent_ids"].ToString(); }
            MyReader.Close();
            return Parent_Ids;
        }

        void ReadTable()
        {

            String Str;

            Str = "select * from pa_table order by xuhao";
            DataSet objDataSet = new DataSet();
            OleDbDataAdapter MyCommand = new OleDbDataAdapter(Str, Conn);
            MyCommand.Fill(objDataSet, "tb");

            Dl_Table.DataSource = objDataSet.Tables["tb"].DefaultView;
            Dl_Table.DataBind();
            // The fixed "zdy" item is added after data binding, so it is always the last choice in
            // the table list.
            Dl_Table.Items.Add(new ListItem("自定义", "zdy"));
        }

        void ReadSite()
        {
            String Str;
            //载入站点树
            ShareSites = "";
            // The current site is always the first option and is pre-selected; its share_sites
            // column, a list of ids placed straight into the IN clause, adds the shared sites.
            Str = "select sitename,share_sites from pa_site where id=" + Session_SiteId;
            OleDbCommand MyCommand = new OleDbCommand(Str, Conn);
            OleDbDataReader MyReader = MyCommand.ExecuteReader();
            if (MyReader.Read()) { ShareSites = MyReader["share_sites"].ToString(); Site_List = Site_List + "<option value='" + Session_SiteId + "' selected>当前站点(" + MyReader["sitename"].ToString() + ")</option>"; }
            if (ShareSites != "")
            {
                Str = "select id,sitename from pa_site where id in(" + ShareSites + ") order by xuhao";
                MyCommand = new OleDbCommand(Str, Conn);
                MyReader = MyCommand.ExecuteReader();
                while (MyReader.Read())
                {
                    // A shared site is marked selected when its id equals Data_SiteId, so a slide
                    // bound to a shared site shows that site after the current one.
                    Site_List = Site_List + "<option value='" + MyReader["id"].ToString() + "'" + (Data_SiteId.ToString() == MyReader["id"].ToString() ? " selected" : "") + ">" + MyReader["sitename"].ToString() + "</option>\r\n";
                }
                MyReader.Close();
            }
            else { Data_SiteId = Session_SiteId; }
        }
        /// <summary>
        /// Builds the category options whose parent is Sort_Id (0 gives the top level), limited to
        /// the selected table and to Data_SiteId, sorted by xuhao and then id.
        /// </summary>
        void ChangeTable(int Sort_Id)
        {

            String Str;
            ////载入栏目
            TheTable = Dl_Table.SelectedItem.Value;
            Str = "select id,sort_name from pa_sort where parent_id=" + Sort_Id + " and thetable='" + zdy_condition_Replace(TheTable) + "' and site_id=" + Data_SiteId + " order by xuhao,id";
            OleDbCommand objCommand = new OleDbCommand(Str, Conn);
            OleDbDataReader objReader = objCommand.ExecuteReader();
            while (objReader.Read())
            {
                Sort_List = Sort_List + "<option value='" + objReader["id"] + "'>" + objReader["sort_name"] + "</option>\r\n";
            }
            objReader.Close();
        }

        protected void Data_Update(Object src, EventArgs e)
        {
            // Width and height default to 200 and the switch time to 5 when their boxes are not
            // all digits.
            int width = 200, height = 200;

            int SlideId = Int32.Parse(Request.QueryString["id"]);
            int style = Int32.Parse(Dl_Style.SelectedItem.Value);
            String theTable = Dl_Table.SelectedItem.Value;
            // A missing or non-numeric site choice stores 0, which ReadSlide later reads as the
            // current cookie site.
            if (IsNumeric(Request.Form["data_site"])) { Data_SiteId = Int32.Parse(Request.Form["data_site"]); } else { Data_SiteId = 0; }
            String zdy_condition = this.zdy_condition.Text;
            int sort = 0;
            if (IsNumeric(Request.Form["sort"])) { sort = Int32.Parse(Request.Form["sort"]); }
            if (IsNumeric(Request.Form["zt_list"])) { Slide_Ztid = Request.Form["zt_list"]; } else { Slide_Ztid = "0"; }
            if (IsNumeric(Tb_width.Text)) { width = Int32.Parse(Tb_width.Text); }
            if (IsNumeric(Tb_height.Text)) { height = Int32.Parse(Tb_height.Text); }
            String Zdy_sort = Dl_list_order.SelectedItem.Value, TargetStr;
            if (RB_target_2.Checked) { TargetStr = "_blank"; } else { TargetStr = "_self"; }
            // The title-length and show-count boxes are parsed without a check, so a blank or
            // non-numeric value throws here.
            int Pic_title_num = Int32.Parse(this.Pic_title_num.Text), Show_num = Int32.Parse(this.Show_num.Text);
            String Zdy_image = (this.Zdy_image.Text).Trim(), Zdy_link = ((this.Zdy_link.Text).Trim()), Zdy_title = (this.Zdy_title.Text).Trim();

            int Effect = Int32.Parse(Dl_Effect.SelectedItem.Value), XTime = 5;
            if (IsNumeric(Tb_time.Text.Trim())) { XTime = Int32.Parse(Tb_time.Text.Trim()); }
            String Zdy_Code = this.Zdy_Code.Text;

            string Str;
            // Each text value goes through zdy_condition_Replace so single quotes are doubled
            // inside the quoted SQL literals; number fields are inserted as parsed integers.
            Str = "update pa_slide set data_siteid=" + Data_SiteId + ",style=" + style
                    + ",thetable='" + zdy_condition_Replace(theTable) + "',sort_id=" + sort + ",show_type='" + zdy_condition_Replace(zdy_condition) + "',zt_id=" + Slide_Ztid
                   + ",zdy_sort='" + zdy_condition_Replace(Zdy_sort) + "',title_num=" + Pic_title_num
                    + ",show_num=" + Show_num + ",width=" + width + ",height=" + height + ",zdy_image='" + zdy_condition_Replace(Zdy_image) + "',zdy_link='" + zdy_condition_Replace(Zdy_link)
                    + "',zdy_title='" + zdy_condition_Replace(Zdy_title) + "',target='" + TargetStr + "',tf_effect=" + Effect + ",tf_time=" + XTime + ",zdy_code='" + zdy_condition_Replace(Zdy_Code) + "' where id=" + SlideId + (UserStr == "admin" ? "" : " and username=?");

            //写入数据库

            Conn.Open();
            OleDbCommand MyCommand = new OleDbCommand(Str, Conn);
            if (UserStr != "admin") { MyCommand.Parameters.AddWithValue("@username", UserStr ?? ""); }
            int updated = MyCommand.ExecuteNonQuery();
            Conn.Close();
            // When a non-admin matches no row, the method stops without writing files, logging or
            // showing a message.
            if (updated == 0 && UserStr != "admin") { return; }

            int flag_js = 1;
            String msg_js = "";
            Build_Html Build_Html;
            // Style 0 uses the custom code: it is wrapped in the shared template and written to
            // /e/d/slide_{id}.ascx.
            if (style == 0)
            {
                string tempath = "/e/d/slide_" + SlideId + ".ascx";
                WriteZdyCodeToFile(tempath, Zdy_Code, "/e/zdytag/template.ascx");
            }
            //写入动态js文件
            try
            {
                Build_Html = new Build_Html();

                // The js file is produced by fetching the slide.aspx output for this id; a failure
                // is not rethrown but flags the log entry and adds a red error note to its text.
                Build_Html.Build_File("/e/aspx/slide.aspx?id=" + SlideId, "/e/d/slide_" + SlideId + ".js");

            }
            catch (Exception Err) { flag_js = 0; msg_js = "<br><span style='color:#ff0000'>生成js文件出错：" + Err.Message + "</span>"; }
            Log Log = new Log();
            Log.Save(Int32.Parse((Request.Cookies["SiteId"]).Value), 1, "edit", flag_js, UserStr, "幻灯片设置(" + Request.QueryString["name"] + ")" + msg_js); 

            // The script shows a success alert and reloads the page; Response.End stops any
            // further page processing.
            Response.Write("<script type='text/javascript'>alert('提交成功!'),location.href=location.href</script>"); Response.End();
        }
        /// <summary>
        /// 更改模板
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="Code">模板字符串</param>
        /// <param name="tempPath">模板路径</param>
        private void WriteZdyCodeToFile(String filePath, String Code, String tempPath)
        {
            // Writes the given code into the template at tempPath, replacing its
            // {pa:ReplaceContent} marker, and saves the result to filePath, creating or
            // overwriting it, in UTF-8.
            String TemplateStr = null;
            Encoding encoding = Encoding.GetEncoding("UTF-8");

            //读取模板
            FileStream fs2 = new FileStream(Server.MapPath(tempPath), FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs2, encoding);
            TemplateStr = sr.ReadToEnd();
            sr.Close();

            // Before insertion, "<%" becomes "&lt;%", any "runat =" becomes "data-runat="
            // regardless of case, and "<!--" followed by optional spaces and "#" becomes "<!-- ";
            // for example "<div runat=server>" is written as "<div data-runat=server>".
            Code = System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(Code.Replace("<%", "&lt;%"), @"runat\s*=", "data-runat=", System.Text.RegularExpressions.RegexOptions.IgnoreCase), @"<!--\s*#", "<!-- ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            TemplateStr = TemplateStr.Replace("{pa:ReplaceContent}", Code);


            //写入文件
            string tempfile = Server.MapPath(filePath);
            FileStream fs = new FileStream(tempfile, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs, encoding);
            sw.Write(TemplateStr);
            sw.Flush();
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// For a real table the site is reset to the cookie site and both option lists are rebuilt
        /// from the top category level; choosing "zdy" only switches panels and does not open the
        /// connection.
        /// </summary>
        protected void Table_Change(Object Src, EventArgs e) { switch (Dl_Table.SelectedItem.Value) { case "zdy": p_1.Visible = false; p_2.Visible = true; break; default: Conn.Open(); Data_SiteId = Session_SiteId; ChangeTable(0); ReadSite(); Conn.Close(); p_1.Visible = true; p_2.Visible = false; break; } }

        string zdy_condition_Replace(String StrNum)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil; null or empty input returns an empty string.
            if (!String.IsNullOrEmpty(StrNum)) { StrNum = StrNum.Replace("'", "''"); } else { StrNum =""; }
            StrNum = StrNum.Replace("\"", "\"");
            return StrNum;
        }

        /// <summary>
        /// True only when the string is non-empty and every character is an ASCII digit, so "12"
        /// passes while "-1", "1.5", " 7", "" and null fail; the length is not checked, so a long
        /// digit string can still overflow a later Int32.Parse.
        /// </summary>
        Boolean IsNumeric(String str)
        {
            String Nstr = "0123456789"; Boolean IsNum = true;

            if (!String.IsNullOrEmpty(str))
            {
                for (int i = 0; i < str.Length; i++)
                {
                    if (Nstr.IndexOf(str[i]) == -1) { IsNum = false; break; }
                }
            }
            else { IsNum = false; }
            return IsNum;
        }
    }
}
