/*
 * Shows one sub-column's introduction page. The host sets the write-only options, then Page_Load
 * opens the shared OLE DB connection Conn, runs myinit and closes it. myinit reads the sub-column
 * row, runs the member permission check, builds breadcrumb HTML into Current_Location, and either
 * puts the stored text in TheContent or loads a custom control into P_Zdy. The helper queries all
 * reuse Conn, so they only work between the Open and Close in Page_Load. A failed permission check
 * writes a script and ends the response.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using Label = System.Web.UI.WebControls.Label;
using TextBox = System.Web.UI.WebControls.TextBox;

namespace ValsaLia
{
    public class sublanmu_introduct : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.PlaceHolder P_Zdy;
        OleDbConnection Conn;

        protected string Url_Prefix, Current_Location, Current_Name;//网站前缀
        protected string TheContent, Site_Tag;    //网址简介，调用标记
        protected int Sublanmu_Id;
        
        /// <summary>
        /// myrequest holds the SQL text and is overwritten by each query in every method, so it has
        /// no meaning after a call returns.
        /// </summary>
        string language, Permissions, myrequest;//访问语言，权限
        /// <summary>
        /// An is_static of 1 builds directory-style links, and any other value builds index.aspx
        /// query links.
        /// </summary>
        int Site_Id, is_static; 

        //选项赋值    
        public int SiteId
        {
            // These setters must run before Page_Load, because myinit and the URL helpers read the
            // values while the page loads.
            set { this.Site_Id = value; }
        }
        public string Language
        {
            set { this.language = value; }
        }

        public int SublanmuId
        {
            set { this.Sublanmu_Id = value; }
        }
        
        public string UrlPrefix
        {
            get { return this.Url_Prefix; }
            set { this.Url_Prefix = value; }
        }

        public int IsStatic
        {
            set { this.is_static = value; }
        }

        //----------------打开数据库-------------
        protected void Page_Load(object sender, EventArgs e)
        {
            // 连接数据库
            Conn O_Conn = new Conn();
            Conn = O_Conn.OleDbConn();
            // When a permission check fails, Response.End stops the page and this Close is never
            // reached, so I_Member_Check closes Conn itself before ending.
            Conn.Open();
            myinit();
            Conn.Close();
        }
        private void myinit()
        {
            OleDbDataReader myread;
            Control NavControl;
            bool showContent;

            //获取自定义标记
            myrequest = "select name,content,lanmu_id,parent_ids,permissions,zdy_tag_open from pa_sublanmu where id=" + Sublanmu_Id;
            OleDbCommand myCommand = new OleDbCommand(myrequest, Conn);
            myread = myCommand.ExecuteReader();
            // If no row matches, nothing is set: TheContent and Current_Location stay null and
            // P_Zdy stays empty.
            if (myread.Read())
            {
                Permissions = myread["permissions"].ToString();
                // The check runs before anything else is built, so a refused visitor gets only the
                // script output.
                I_Member_Check(Permissions);    //权限检查

                Current_Name = myread["name"].ToString();
                // The id path is parent_ids plus this sub-column's own id. For example, "0,5" and
                // 9 give "0,5,9", and i_Location adds one breadcrumb link for each id in that
                // order.
                i_Location(int.Parse(myread["lanmu_id"].ToString()), myread["parent_ids"].ToString() + "," + Sublanmu_Id);
                // A zdy_tag_open of "0" shows the stored content. Any other value loads
                // ~/e/zdytag/sublanmu/{id}.ascx instead, and the cast below requires that control
                // to be a patag so it can receive SiteId.
                showContent = (myread["zdy_tag_open"].ToString() == "0" ? true : false);
                if (showContent) TheContent = myread["content"].ToString();
                else
                {
                    NavControl = (UserControl)Page.LoadControl("~/e/zdytag/sublanmu/" + Sublanmu_Id + ".ascx");
                    ((patag)NavControl).SiteId = Site_Id;
                    P_Zdy.Controls.Add(NavControl);
                }
            }
            myread.Close();
        }

        //----------------------------会员检查----------------------
        private void I_Member_Check(string SPermissions)
        {
            bool isPermitted;

            // Permissions of "0" or empty mean the page is open to everyone.
            if (SPermissions == "0" || SPermissions == "") return;

            // A visitor without the Member cookie is sent the not_login script before any
            // membership lookup.
            if (Request.Cookies["Member"] == null)
            {
                Conn.Close();
                Response.Write("<script type='text/javascript' src='/e/js/" + language + "/lang.js'></script><script type='text/javascript'>Check_Permission('" + Site_Id + "','not_login');</script>");
                Response.End();
                return;
            }

            Member_Valicate ME_Check = new Member_Valicate();
            ME_Check.Member_Check(Site_Id);
            string Member_Type_Name = ME_Check._MemberTypeId.ToString();

            // Permissions are comma-separated member type ids, compared as exact strings. For
            // example, "2,3" admits type 3.
            string[] MemberType = SPermissions.Split(',');
            isPermitted = false;
            for (int i = 0; i < MemberType.Length; i++)
            {
                if (MemberType[i] == Member_Type_Name)
                {
                    isPermitted = true;
                    break;
                }
            }
            if (!isPermitted)
            {
                // The type name is looked up only to show it in the refusal message. If no row
                // exists, the numeric id is shown instead.
                myrequest = "select name from pa_member_type where id=" + Member_Type_Name;
                OleDbCommand myCommand = new OleDbCommand(myrequest, Conn);
                OleDbDataReader myread = myCommand.ExecuteReader();
                if (myread.Read())
                    Member_Type_Name = myread["name"].ToString();
                myread.Close();
                Conn.Close();
                Response.Write("<script type='text/javascript' src='/e/js/" + language + "/lang.js'></script><script type='text/javascript'>Check_Permission('" + Site_Id + "','no_permissions','" + Member_Type_Name + "');</script>");
                Response.End();
                return;
            }
        }

        //----------------------------导航数组----------------------
        private void i_Location(int Parent_Id, string myrequest_id)
        {
            string[] Ids;
            bool isNumber;
            OleDbDataReader myread;

            // The breadcrumb starts from the site's location_prefix, or empty when the site has no
            // webset row.
            Current_Location = "";
            myrequest = "select location_prefix from pa_webset where site_id=" + Site_Id;
            OleDbCommand myCommand = new OleDbCommand(myrequest, Conn);
            myread = myCommand.ExecuteReader();
            if (myread.Read())
                Current_Location = myread["location_prefix"].ToString();
            myread.Close();

            myrequest = "select name,lanmu_dir,lanmu_file,zdy_url,thetype,location_style from pa_lanmu where id=" + Parent_Id;

            //----------------查询上级栏目-----------------
            myCommand = new OleDbCommand(myrequest, Conn);
            myread = myCommand.ExecuteReader();
            if (myread.Read())
            {
                // The parent column gets a link only when thetype is "normal" and location_style
                // is "0".
                if (myread["thetype"].ToString() == "normal" && myread["location_style"].ToString() == "0")
                {
                    Current_Location = Current_Location + " &gt; <a href=\"" + Get_Url_Str(Parent_Id, myread["lanmu_dir"].ToString(), myread["lanmu_file"].ToString(), myread["zdy_url"].ToString()) + "\">" + myread["name"].ToString() + "</a>";
                }
            }
            myread.Close();

            if (myrequest_id != "0")
            {
                Ids = myrequest_id.Split(',');
                for (int ising_id = 0; ising_id < Ids.Length; ising_id++)
                {
                    isNumber = Is_Number(Ids[ising_id]);
                    // Non-numeric parts are skipped, which keeps the int.Parse below from
                    // throwing.
                    if (!isNumber) continue;
                    myrequest = "select name,lanmu_id,lanmu_dir,zdy_url,parent_dir,sublanmu_dir,permissions from pa_sublanmu where id=" + int.Parse(Ids[ising_id]);
                    myCommand = new OleDbCommand(myrequest, Conn);
                    myread = myCommand.ExecuteReader();
                    if (myread.Read())
                    {
                        Current_Location = Current_Location + " &gt; <a href=\"" + Get_Sub_Url_Str(Parent_Id.ToString(), Ids[ising_id], myread["lanmu_dir"].ToString(), myread["parent_dir"].ToString(), myread["sublanmu_dir"].ToString(), myread["zdy_url"].ToString()) + "\">" + myread["name"].ToString() + "</a>";
                    }
                }
            }
            // Collapses a doubled separator that appears when the prefix already ends with "&gt;".
            Current_Location = Current_Location.Replace("&gt; &gt;", "&gt;");
        }
        private string Get_Url_Str(int Lanmu_Id, string Lanmu_Dir, string Lanmu_File, string Zdy_Url)
        {//生成整个URL地址
            string Final_Url;
            // A custom URL always wins. In static mode, prefix "/", dir "news" and file
            // "index.html" give "/news/index.html". Otherwise the result is
            // "/index.aspx?lanmuid=5".
            if (Zdy_Url != "") Final_Url = Zdy_Url;
            else if (is_static == 1) Final_Url = Url_Prefix + (Lanmu_Dir == "" ? "" : Lanmu_Dir + "/") + Lanmu_File;
            else Final_Url = Url_Prefix + "index.aspx?lanmuid=" + Lanmu_Id;
            return Final_Url;
        }
        private string Get_Sub_Url_Str(string Lanmu_Id, string Sub_Id, string lanmu_dir, string parent_dir, string Sublanmu_Dir, string Zdy_Url)
        {//生成整个URL地址
            string Final_Url;
            if (Zdy_Url != "") Final_Url = Zdy_Url;
            else if (is_static != 1) Final_Url = Url_Prefix + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + Sub_Id;
            else
            {
                // Joining the parts can produce doubled slashes. For example, "news", "a" and "/b"
                // give "news//a/b", and the Replace below collapses this to "news/a/b". The
                // Replace runs before Url_Prefix is added, so slashes inside the prefix are left
                // unchanged.
                Final_Url = (lanmu_dir == "" ? "" : lanmu_dir + "/") + (parent_dir == "" ? "" : "/" + parent_dir) + Sublanmu_Dir;
                Final_Url = Url_Prefix + Final_Url.Replace("//", "/");
            }
            return Final_Url;
        }
        //-------------判断是否纯数字------------
        bool Is_Number(string got_string)
        {
            bool flag;
            // Null or empty input returns false without parsing. Anything int.TryParse accepts
            // counts as a number, which matches what int.Parse in i_Location will accept.
            if (got_string == null || got_string == "")
                flag = false;
            else
            {
                int result_id;
                flag = int.TryParse(got_string, out result_id);
            }
            return flag;
        }
    }
}
