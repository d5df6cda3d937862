/*
 * Builds the HTML for one navigation menu as a user control. On load it opens one OleDb
 * connection, reads the nav record's title, header, link and height, and turns an optional style
 * row into finished style attributes. It then walks the pa_sublanmu tree from parent_id 0
 * downward: SublanmuShow writes the top-level items and ChildMenuText recurses into each non-final
 * item to nest ul blocks, with LanmuUrl choosing every href. The host must set NavId, IsStatic,
 * UrlPrefix and SublanmuId before Page_Load, and the markup renders the protected string fields
 * left behind.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
namespace ValsaLia
{
    public partial class nav_menu : System.Web.UI.UserControl     
    {
        /// <summary>
        /// Shared by every query method; opened and closed only in Page_Load, so the helpers assume
        /// it is already open.
        /// </summary>
        OleDbConnection Conn;

		#region 变量定义
		/// <summary>
		/// Grown with += by SublanmuShow; stays null if the nav has no visible root rows.
		/// </summary>
		protected string NavMenuList;
        /// <summary>
        /// parent_ids of the current sublanmu, filled only when SublanmuId is nonzero; otherwise
        /// null.
        /// </summary>
        protected string ParentSublanmu;//父级

        protected string Nav_title;
		protected string Nav_Header;
		protected string More_Url;
        /// <summary>
        /// After NavStyleShow each of these holds either "" or a complete style="..." attribute
        /// ready to drop into a tag.
        /// </summary>
        protected string Nav_box_style;
        protected string Nav_titlebox_style;
        protected string Nav_title_style;
        protected string Nav_more_style;
        protected string Nav_content_style;		

		protected int Sublanmu_Id;

		protected int Nav_Id;
		/// <summary>
		/// Parsed with int.Parse, so an empty or non-numeric clean_container column throws during
		/// load.
		/// </summary>
		protected int CleanContainer;

		private string UrlPrefix_var;
		private string TargetAttribute;
		/// <summary>
		/// Reused by every query method; each assigns it right before building its command, so it
		/// only holds the latest query.
		/// </summary>
		private string sql;

		/// <summary>
		/// Isfinal is overwritten by recursive ChildMenuText calls, but each row reads it before
		/// recursing, so no row sees another's value.
		/// </summary>
		private int SiteId_var, IsStatic_var, Isfinal;
		#endregion

		#region 参数定义
		/// <summary>
		/// These setters are write-only; the host pushes configuration in and the load methods read
		/// the backing fields.
		/// </summary>
		public string UrlPrefix
		{
			set
			{
				UrlPrefix_var = value;
			}
		}
		public int NavId
		{
			set
			{
                Nav_Id = value;
			}
		}
		public int SiteId
		{
			set
			{
				SiteId_var = value;
			}
		}
		public int IsStatic
		{
			set
			{
				IsStatic_var = value;
			}
		}
		public int SublanmuId
		{
			set
			{
				Sublanmu_Id = value;
			}
		}
		#endregion
		
		#region 产生实例对象
		/// <summary>
		/// NavShow runs first so titles and styles exist; SublanmuShow(0) starts at root rows, and
		/// ParentSublanmuShow runs only when a current sublanmu was set.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			Conn Myconn = new Conn();
			Conn = Myconn.OleDbConn();
            
            Conn.Open();
            NavShow();
            SublanmuShow(0);

            if (Sublanmu_Id != 0)
            {
                ParentSublanmuShow();
            }

            Conn.Close();
		}
		#endregion

		#region 分类菜单栏目
        private void NavShow()
        {
            // Only the first matching row is used; with no match NavStyleShow is never called, so
            // the style fields stay null rather than "".
            sql = "select name,clean_container,zdy_header,zdy_style,height,tourl from pa_nav where id=" + Nav_Id;
            OleDbCommand cmd = new OleDbCommand(sql, Conn);
            OleDbDataReader NavRead = cmd.ExecuteReader();
            if (NavRead.Read())
            {
                Nav_title = NavRead["name"].ToString();
                CleanContainer = int.Parse(NavRead["clean_container"].ToString());
				Nav_Header = NavRead["zdy_header"].ToString();
                More_Url = NavRead["tourl"].ToString();
                string zdy_style = NavRead["zdy_style"].ToString();

                string height = NavRead["height"].ToString();
                // Reset before appending so the height comes first: height "200px" starts the box
                // style as "height:200px;", and the style row's nav_box_style is appended after
                // it.
                Nav_box_style = "";
                if (height != "")
                {
                    Nav_box_style += "height:" + height + ";";
                }
                //导航配色方案
                NavStyleShow(zdy_style);       
            }
            NavRead.Close();
        }
		#endregion

		#region 导航配色方案
        /// <summary>
        /// "0" or "" means no style row; the lookup is skipped but the wrapping below still runs,
        /// so only the height can survive.
        /// </summary>
        private void NavStyleShow(string StyleBig)
        {
            if (StyleBig != "0" && StyleBig != "")
            {
                sql = "select nav_box_style,nav_titlebox_style,nav_title_style,nav_more_style,nav_content_style from pa_style where id=?";
                OleDbCommand StyleCmd = new OleDbCommand(sql, Conn);
                // OleDb binds ? placeholders by position, so only the order of added parameters
                // matters, not the name.
                StyleCmd.Parameters.AddWithValue("?", StyleBig);
                OleDbDataReader StyleRead = StyleCmd.ExecuteReader();

                if (StyleRead.Read())
                {
                    Nav_box_style +=  StyleRead["nav_box_style"].ToString();
                    Nav_titlebox_style = StyleRead["nav_titlebox_style"].ToString();
                    Nav_title_style = StyleRead["nav_title_style"].ToString();
                    Nav_more_style = StyleRead["nav_more_style"].ToString();
                    Nav_content_style = StyleRead["nav_content_style"].ToString();
                }

                StyleRead.Close();
            }
            // Example: "height:200px;color:red" becomes style="height:200px;color:red"; null or
            // empty becomes "" so no empty attribute is emitted.
            Nav_box_style = string.IsNullOrEmpty(Nav_box_style) ? "" : "style=\"" + Nav_box_style + "\"";
            Nav_titlebox_style = string.IsNullOrEmpty(Nav_titlebox_style) ? "" : "style=\"" + Nav_titlebox_style + "\"";
            Nav_title_style = string.IsNullOrEmpty(Nav_title_style) ? "" : "style=\"" + Nav_title_style + "\"";
            Nav_more_style = string.IsNullOrEmpty(Nav_more_style) ? "" : "style=\"" + Nav_more_style + "\"";
            Nav_content_style = string.IsNullOrEmpty(Nav_content_style) ? "" : "style=\"" + Nav_content_style + "\"";
        }
        #endregion

		#region 父级栏目
        private void ParentSublanmuShow()
        {
            // Only the first row is read; if none matches, ParentSublanmu stays null.
            sql = "select parent_ids from pa_sublanmu where id=" + Sublanmu_Id;
            OleDbCommand cmd = new OleDbCommand(sql, Conn);
            OleDbDataReader LanmuRead = cmd.ExecuteReader();
            if (LanmuRead.Read())
            {
                ParentSublanmu = LanmuRead["parent_ids"].ToString();
            }
            LanmuRead.Close();
        }
		#endregion

		#region 得到子栏目
        /// <summary>
        /// Lists the visible (show=1) children of sublanmu_id for this nav, ordered by xuhao then
        /// id; Page_Load calls it with 0 for the root level.
        /// </summary>
        private void SublanmuShow(int sublanmu_id)
        {
            sql = "select id,lanmu_id,name,sublanmu_target,[isfinal],[zdy_url],lanmu_dir,parent_dir,sublanmu_dir,permissions from pa_sublanmu where nav_id=" + Nav_Id + " and show=1 and parent_id=" + sublanmu_id + " order by xuhao,id";
            OleDbCommand cmd = new OleDbCommand(sql, Conn);
            // ChildMenuText runs further queries on the same connection while this reader is still
            // open.
            OleDbDataReader SublanmuRead = cmd.ExecuteReader();

            while (SublanmuRead.Read())
            {
                if (SublanmuRead["sublanmu_target"].ToString() == "_blank")
                {
                    // TargetAttribute is reset on every row so one row's target never carries into the
                    // next.
                    TargetAttribute = " target=\"_blank\" " ;
                }
                else
                {
                    TargetAttribute = " ";
                }

                // isfinal 1 marks a leaf and no child query runs; any other value recurses, and
                // ChildMenuText returns "" when no children exist, so no empty ul is written.
                Isfinal = int.Parse(SublanmuRead["isfinal"].ToString());
                if (Isfinal == 1)
                {
                    // Item id and link class come from the row id: row 12 yields li id="sl12" and
                    // class="sla12".
                    NavMenuList += "<li id=\"sl" + SublanmuRead["id"].ToString() + "\"><a href=\"" + LanmuUrl(SublanmuRead["lanmu_id"].ToString(), SublanmuRead["id"].ToString(), SublanmuRead["zdy_url"].ToString(), SublanmuRead["lanmu_dir"].ToString(), SublanmuRead["parent_dir"].ToString(), SublanmuRead["sublanmu_dir"].ToString(), SublanmuRead["permissions"].ToString()) + "\"" + TargetAttribute + "class=\"sla" + SublanmuRead["id"].ToString() + "\">" + SublanmuRead["name"].ToString() + "</a></li>\r\n";
                }
                else
                {
                    NavMenuList += "<li id=\"sl" + SublanmuRead["id"].ToString() + "\"><a href=\"" + LanmuUrl(SublanmuRead["lanmu_id"].ToString(), SublanmuRead["id"].ToString(), SublanmuRead["zdy_url"].ToString(), SublanmuRead["lanmu_dir"].ToString(), SublanmuRead["parent_dir"].ToString(), SublanmuRead["sublanmu_dir"].ToString(), SublanmuRead["permissions"].ToString()) + "\"" + TargetAttribute + "class=\"sla" + SublanmuRead["id"].ToString() + "\">" + SublanmuRead["name"].ToString() + "</a>" + ChildMenuText(int.Parse(SublanmuRead["id"].ToString()))+ "</li>\r\n";
                }
               
            }

            SublanmuRead.Close();
        }
        #endregion

        #region 子菜单栏目
        /// <summary>
        /// Returns the children of sublanmu_id wrapped in a ul, recursing depth-first for every
        /// non-final child; depth is limited only by the parent_id chains stored in pa_sublanmu.
        /// </summary>
        private string ChildMenuText(int sublanmu_id)
        {
            string DropMenuText="";

            sql = "select id,lanmu_id,name,sublanmu_target,[isfinal],[zdy_url],lanmu_dir,parent_dir,sublanmu_dir,permissions from pa_sublanmu where nav_id=" + Nav_Id + " and show=1 and parent_id=" + sublanmu_id + " order by xuhao,id";
            OleDbCommand cmd = new OleDbCommand(sql, Conn);
            OleDbDataReader SublanmuRead = cmd.ExecuteReader();

            while (SublanmuRead.Read())
            {
                if (SublanmuRead["sublanmu_target"].ToString() == "_blank")
                {
                    TargetAttribute = " target=\"_blank\" ";
                }
                else
                {
                    TargetAttribute = " ";
                }

                Isfinal = int.Parse(SublanmuRead["isfinal"].ToString());
				if (Isfinal == 1)
                {
                    // Leaves get a bare span; branch items below get a span with class node whose
                    // click calls subnav with the item's own li id.
                    DropMenuText += "<li id=\"sl" + SublanmuRead["id"].ToString() + "\"><span></span><a href=\"" + LanmuUrl(SublanmuRead["lanmu_id"].ToString(), SublanmuRead["id"].ToString(), SublanmuRead["zdy_url"].ToString(), SublanmuRead["lanmu_dir"].ToString(), SublanmuRead["parent_dir"].ToString(), SublanmuRead["sublanmu_dir"].ToString(), SublanmuRead["permissions"].ToString()) + "\"" + TargetAttribute + "class=\"sla" + SublanmuRead["id"].ToString() + "\">" + SublanmuRead["name"].ToString() + "</a></li>\r\n";
                }
                else
                {
                    //存在子栏目
                    DropMenuText += "<li id=\"sl" + SublanmuRead["id"].ToString() + "\"><span class=\"node\" onclick=\"subnav('sl" + SublanmuRead["id"].ToString() + "')\"></span><a href=\"" + LanmuUrl(SublanmuRead["lanmu_id"].ToString(), SublanmuRead["id"].ToString(), SublanmuRead["zdy_url"].ToString(), SublanmuRead["lanmu_dir"].ToString(), SublanmuRead["parent_dir"].ToString(), SublanmuRead["sublanmu_dir"].ToString(), SublanmuRead["permissions"].ToString()) + "\"" + TargetAttribute + "class=\"sla" + SublanmuRead["id"].ToString() + "\">" + SublanmuRead["name"].ToString() + "</a>" + ChildMenuText(int.Parse(SublanmuRead["id"].ToString())) + "</li>\r\n";
                   
                }
            }

            SublanmuRead.Close();

            // Wrapping only non-empty output lets callers append the result unconditionally.
            if (DropMenuText != "")
            {
                DropMenuText = "<ul>" + DropMenuText + "</ul>";
            }

            return DropMenuText;
        }
        #endregion

        #region  栏目URL地址
        /// <summary>
        /// A non-empty zdy_url is returned unchanged. Otherwise IsStatic 1 yields a folder path
        /// built from the prefix and directory columns, and any other value links to index.aspx
        /// with both ids.
        /// </summary>
        private string LanmuUrl(string lanmu_id, string sublanmu_id, string getUrl, string lanmu_dir, string parent_dir, string sublanmu_dir, string permissions)
        {
            string UrlHrefEdit, UrlHrefAll;
            //自定义URL
            if (getUrl != "")
            {
                UrlHrefAll = getUrl;
            }
            else
            {
                // Example: prefix "/", lanmu_dir "news", parent_dir "", sublanmu_dir "sports"
                // gives "/news/sports/"; the Replace below collapses "//" left where the joined
                // pieces meet.
                UrlHrefAll = UrlPrefix_var + (lanmu_dir == "" ? "" : lanmu_dir + "/") + (parent_dir == "" ? "" : "/" + parent_dir) + sublanmu_dir + "/";
                UrlHrefAll = UrlHrefAll.Replace("//", "/");
            }

            //针对动态的情况
            if (getUrl == "")
            {
                // The folder path is built even in dynamic mode, where it is discarded.
                if (IsStatic_var == 1)
                {
                    UrlHrefEdit = UrlHrefAll;
                }
                else
                {
                    // Example: prefix "/", lanmu_id 3, sublanmu_id 12 gives
                    // "/index.aspx?lanmuid=3&sublanmuid=12".
                    UrlHrefEdit = UrlPrefix_var + "index.aspx?lanmuid=" + lanmu_id + "&sublanmuid=" + sublanmu_id;
                }
            }
            else
            {
                UrlHrefEdit = UrlHrefAll;
            }
            return UrlHrefEdit;

        }
        #endregion

    }
}
