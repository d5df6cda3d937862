/*
 * Builds the header values of a site page from an OleDb database and exposes them as protected
 * strings for the control's markup. The hosting page sets the site, section, sub-section, detail
 * and page-type properties before Page_Load runs. Page_Load opens one connection and reads the
 * site row from pa_webset. It then layers overrides on top: section, sub-section, detail, member
 * or search settings from pa_partparameter and the content tables. Finally it builds the menu list
 * unless a custom menu is active. Later steps overwrite values set by earlier ones, so the order
 * of calls decides which title, keywords, style and top code win.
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
	public class web_top : UserControl
	{
		/// <summary>
		/// The connection, command and reader are shared by all helper methods. controlzdy_lanmu
		/// reads whatever row rs is positioned on, so it only works when called from
		/// LoadPartParameters right after a successful rs.Read().
		/// </summary>
		OleDbConnection econn;
		OleDbDataReader rs;
		OleDbCommand cmd;
		string strSql;
		
		protected string Url_Prefix;		//地址前缀
		protected string PLanguage;      //语言标识

		protected string Wz_Top;		//网站顶部代码
		protected string Wz_Logo;		//Logo代码
		protected string Logo_Site;		//Logo状态
		protected string LanmuList;		//栏目列表
		protected string Zdy_Head;		//head部分

		//子页面参数
		protected string Zdy_Lanmu;		//自定义栏目
		protected string Current_MenuId;		//当前栏目ID
		protected string CssPath;		//风格样式
		/// <summary>
		/// Only controlGetPaTitle and controlpageset set this, so it stays null on sub-section
		/// pages, where neither runs.
		/// </summary>
		protected string PageHome;		//是否首页 0=否 1=是
		protected string LanmuType;		//栏目类型
		protected string PaName;		//页面名称
		protected string PaTitle;		//页面标题
		protected string PaKeyWords;		//Meta关键词
		protected string PaDescription;		//Meta描述
		protected string zdy_lanmu_open;  //栏目启用自定义标签状态 0=关闭 1=开启

		private string strSql_All;
		private string strHtml_PLanguage;

        //数字型
		protected int Site_Id;			//站点ID
        protected int Lanmu_Id;			//栏目ID
        protected int Sublanmu_Id;		//子栏目ID
		private int detail_id;     //详情ID
		private int isstatic;   //文章发布静态页面 1=静态 0=动态
		protected int Is_Member;		//会员页面
		protected int Is_Search;		//搜索页面
		private int sortid;          //分类ID
		#region "子页面参数"
		/// <summary> 
		/// 设置语言标识 
		/// </summary>
		public string Language { set { PLanguage = value; } }
        /// <summary> 
        /// 设置地址前缀 
        /// </summary>
		public string UrlPrefix { set { Url_Prefix = value; } }
        /// <summary> 
        /// 设置站点ID 
        /// </summary>
        public int SiteId { set { Site_Id = value; } }
        /// <summary> 
        /// 设置栏目ID 
        /// </summary>
        public int LanmuId { set { Lanmu_Id = value; } }
        /// <summary> 
        /// 设置子栏目ID 
        /// </summary>
        public int SublanmuId { set { Sublanmu_Id = value; } }
        /// <summary> 
        /// 设置内容ID 
        /// </summary>
        public int DetailId { set { detail_id = value; } }
        /// <summary> 
        /// 设置静态状态 
        /// </summary>
        public int IsStatic { set { isstatic = value; } }
        /// <summary> 
        /// 设置会员页面参数 
        /// </summary>
        public int IsMember { set { Is_Member = value; } }
        /// <summary> 
        /// 设置搜索页面参数 
        /// </summary>
        public int IsSearch { set { Is_Search = value; } }

        /// <summary> 
        /// 设置及读取TC值 
        /// </summary>
        public string TC
        {
            get { return strSql_All; }
            set { strSql_All = value; }
        }
		#endregion

		protected void Page_Load(object sender, EventArgs e)
		{
			Conn conn = new Conn();
			econn = conn.OleDbConn();
			econn.Open();
			// Built before GetWebSet because GetWebSet puts this tag at the start of Zdy_Head,
			// ahead of the site and section head code.
			strHtml_PLanguage = "<script src=\"/e/js/" + PLanguage + "/lang.js\" type=\"text/javascript\"></script>";
			// Default page type. GetWebSet replaces it in the priority order member, search,
			// detail, sub-section, so a member page that also has a detail id is still typed
			// memberpage.
			LanmuType = "lanmupage";
			GetWebSet();
			// false marks the pass for the page actually shown; the true pass is only the
			// section-level pre-read done for sub-section pages.
			LoadPartParameters(false);
			// This reads zdy_lanmu_open after LoadPartParameters, because a section or sub-section
			// override can turn the custom menu on. A site value other than "0" or "1" also
			// suppresses the generated list.
			if (zdy_lanmu_open == "0")
			{
				GetLanmuList();
			}
			econn.Close();
		}

		#region "公共函数"
		/// <summary> 
		/// 获取目录 
		/// </summary>
		/// <param name="LanmuId">栏目Id</param>
		/// <param name="thetype">栏目扩展类型</param>
		/// <param name="LanmuDir">栏目目录</param>
		/// <param name="LanmuFile">栏目首页文件名</param>
		/// <param name="ZdyUrl">自定义url</param>
		/// <returns>得到的页面目录</returns>
		protected string Get_Url(string LanmuId, string thetype, string LanmuDir, string LanmuFile, string ZdyUrl)
		{
			string fUrl = "";	//返回页面目录
			// A custom URL wins over everything, even in static mode. With Url_Prefix "/", static
			// mode gives "/news/" for LanmuDir "news" and "/" for an empty dir; dynamic mode gives
			// "/index.aspx" for home and "/index.aspx?lanmuid=7" for section 7.
			if (ZdyUrl != "")
			{
				fUrl = ZdyUrl;
				return fUrl;
			}
			if (isstatic == 1)
			{
				if (LanmuDir == "")
				{
					fUrl = Url_Prefix + "";
				}
				else
				{
					fUrl = Url_Prefix + LanmuDir + "/";
				}
				return fUrl;
			}
			else
			{
				if (thetype == "home")
				{
					fUrl = Url_Prefix + "index.aspx";
				}
				else
				{
                    fUrl = Url_Prefix + "index.aspx?lanmuid=" +LanmuId;
				}
				
				return fUrl;
			}
		}

		/// <summary> 
		/// 获得站点网站名称等参数
		/// </summary>
		private void GetWebSet()
		{
			strSql = "select wzname,wztitle,wzkeyword,wzdescription,csspath,logo,logo_site,wztop,zdy_lanmu,zdy_lanmu_open,zdy_head from pa_webset where site_id=" + Site_Id;
			cmd = new OleDbCommand(strSql, econn);
			rs = cmd.ExecuteReader();
			if (rs.Read())
			{
				PaName = rs["wzname"].ToString();
				PaTitle = rs["wztitle"].ToString();
				PaKeyWords = rs["wzkeyword"].ToString();
				PaDescription = rs["wzdescription"].ToString();
				CssPath = rs["csspath"].ToString();
				Wz_Top = rs["wztop"].ToString();
				Wz_Logo = rs["logo"].ToString();
				Logo_Site = rs["logo_site"].ToString();

				zdy_lanmu_open = rs["zdy_lanmu_open"].ToString();
				Zdy_Head = strHtml_PLanguage + rs["zdy_head"].ToString();

                // The custom menu markup is taken only when the site switch is "1"; a section
                // override can still set it later in LoadPartParameters.
                if (zdy_lanmu_open == "1")
                {	
                    Zdy_Lanmu = rs["zdy_lanmu"].ToString();
                }
                
                if (Is_Member == 1)
				{
					LanmuType = "memberpage";
					PaName = "";
				}
				else if (Is_Search == 1)
				{
					LanmuType = "searchpage";
				}
				else if (detail_id > 0)
				{
					LanmuType = "detailpage";
				}
                else if (Sublanmu_Id > 0)
                {
                    LanmuType = "sublanmupage";
                }
			}
			else
			{
				// With no settings row for this site the page cannot be built, so the response is
				// ended here and the remaining steps of Page_Load do not run.
				Response.End();
			}
			rs.Close();
		}

		/// <summary> 
		/// 获得栏目列表
		/// </summary>
		private void GetLanmuList()
		{
				LanmuList = "<ul>";
				// Only rows with iszt=0 and show=1 become menu items, in xuhao order.
				strSql = "select id,name,thetype,lanmu_dir,lanmu_file,target,zdy_url,zdy_dropmenu from pa_lanmu where iszt=0 and show=1 and site_id=" + Site_Id + " order by xuhao";
					cmd = new OleDbCommand(strSql, econn);
					rs = cmd.ExecuteReader();
					while (rs.Read())
					{
						// Example: a home row with id 3 while Lanmu_Id is 3 gets class
						// "menu_style_homepage menu_current" and id "MenuItem3". zdy_dropmenu is
						// appended as raw markup inside the li, after the link. On pages without a
						// section, Lanmu_Id may already hold the home section's id from
						// controlpageset.
						LanmuList = LanmuList + "\r\n<li class=\"menu_style"
						 + (rs["thetype"].ToString() == "home" ? "_homepage" : "")
						 + (rs["id"].ToString() == Lanmu_Id.ToString() ? " menu_current" : "")
						+ "\" id=\"MenuItem" + rs["id"].ToString() + "\""
						+ " name=\"MenuItem\"><a href=\"" + Get_Url(rs["id"].ToString(), rs["thetype"].ToString(), rs["lanmu_dir"].ToString(), rs["lanmu_file"].ToString(), rs["zdy_url"].ToString())
						 + "\" class=\"menu\""
						 + (rs["target"].ToString() == "_blank" ? " target=\"_blank\"" : "")
						 + ">" + rs["name"].ToString() + "</a>"
						 + rs["zdy_dropmenu"].ToString() + "</li>";
					}
		
					LanmuList += "\r\n</ul>";
					rs.Close();
		}

		/// <summary> 
		/// 获得栏目页面参数设置
		/// </summary>
		private void controlzdy_lanmu(bool isqh)
		{
					// A blank zdy_wztop keeps the site-level top code.
					if (rs["zdy_wztop"].ToString().Trim() != "")
					{
						Wz_Top = rs["zdy_wztop"].ToString();
					}
                    
                    // Appended rather than replaced, so on a sub-section page both the section and
                    // the sub-section head code follow the site head.
                    Zdy_Head += rs["zdy_head"].ToString();
                
					// Title, keywords and description are overridden only on list pages of the
					// page actually shown. Detail pages keep their content's own values, a valid
					// sortid keeps the category name, and the section pre-pass for a sub-section
					// page is skipped. Empty override columns keep the earlier value.
					if (detail_id == 0 && sortid == 0 && isqh == false)
					{					
						if (rs["zdy_title"].ToString() != "")
						{
							PaTitle = rs["zdy_title"].ToString();
							PaName = "";
						}
						PaKeyWords = (rs["zdy_keywords"].ToString() == "") ? PaKeyWords : rs["zdy_keywords"].ToString();
						PaDescription = (rs["zdy_description"].ToString() == "") ? PaDescription : rs["zdy_description"].ToString();
					}
		}
		
		
		/// <summary>
		/// Chooses the pa_partparameter row for the current page and applies it. Section pages
		/// first load the section name as title. Sub-section pages first apply the section row
		/// through a recursive call with isqh true, then load their own titles. Pages with no
		/// section look up the home section, then use the member or search row; any other page
		/// without a section runs no override query.
		/// </summary>
		private void LoadPartParameters(bool isqh)
		{
					string thesql = "";
					if (isqh == true)  //栏目首页参数
					{
                        thesql = "select zdy_title,zdy_keywords,zdy_description,zdy_csspath,zdy_head,zdy_wztop,zdy_lanmu from pa_partparameter where site_id=" + Site_Id + " and lanmu_id=" + Lanmu_Id + " and sublanmu_id=0";
					}
					else if (Lanmu_Id > 0)
					{
						if (Sublanmu_Id == 0)  //如果是栏目首页
						{					
							controlGetPaTitle();
	                        thesql = "select zdy_title,zdy_keywords,zdy_description,zdy_csspath,zdy_head,zdy_wztop,zdy_lanmu from pa_partparameter where site_id=" + Site_Id + " and lanmu_id=" + Lanmu_Id + " and sublanmu_id=0";
						}
						else  //如果是子栏目页
						{					
							// The section row is applied first, so the sub-section row read
							// afterwards can overwrite its CSS path, top code and custom menu.
							LoadPartParameters(true);
							LoadSublanmuTitles();
	                        thesql = "select zdy_title,zdy_keywords,zdy_description,zdy_csspath,zdy_head,zdy_wztop,zdy_lanmu from pa_partparameter where site_id=" + Site_Id + " and lanmu_id=" + Lanmu_Id + " and sublanmu_id=" + Sublanmu_Id;
						}
					}
					else
					{
						// Sets Lanmu_Id to the home section's id, which GetLanmuList later uses to
						// mark the current menu item.
						controlpageset();
						if (Is_Member == 1)
						{
							thesql = "select zdy_title,zdy_keywords,zdy_description,zdy_csspath,zdy_head,zdy_wztop,zdy_lanmu from pa_partparameter where site_id=" + Site_Id + " and ismember=1";
						}
						else if (Is_Search == 1)
						{
							thesql = "select zdy_title,zdy_keywords,zdy_description,zdy_csspath,zdy_head,zdy_wztop,zdy_lanmu from pa_partparameter where site_id=" + Site_Id + " and issearch=1";
						}
					}
			
					if (thesql != "")
					{
						cmd = new OleDbCommand(thesql, econn);
						rs = cmd.ExecuteReader();
						if (rs.Read())
						{					
							if (rs["zdy_csspath"].ToString() != "")
							{
								CssPath = rs["zdy_csspath"].ToString();
							}
   
                            // A non-blank custom menu forces zdy_lanmu_open to "1", which makes
                            // Page_Load skip the generated list.
                            if (rs["zdy_lanmu"].ToString().Trim() != "")
                            {
                                Zdy_Lanmu = rs["zdy_lanmu"].ToString();
                                zdy_lanmu_open = "1";
							}
							controlzdy_lanmu(isqh);

						}
						rs.Close();
					}		
		}
		
		private void LoadSublanmuTitles()
		{
			string thetable;
	            
					// List pages take the sub-section name as title and clear keywords and
					// description. Detail pages read title and meta fields from the table named in
					// pa_sublanmu.thetable.
					if (detail_id <= 0)
					{
					strSql = "select name from pa_sublanmu where id=" + Sublanmu_Id;
					cmd = new OleDbCommand(strSql, econn);
					rs = cmd.ExecuteReader();
					if (rs.Read())
					{
						PaTitle = rs["name"].ToString();
						PaKeyWords = "";
						PaDescription = "";
					}
					rs.Close();

                    sortid = 0;
                    // IsNumber only accepts strings that int.TryParse can read, so int.Parse below
                    // cannot throw. For example "12" passes, while "12a" or a value beyond int
                    // range fails and sortid stays 0.
                    if (IsNumber(Request.QueryString["sortid"]))
                    {
                        sortid = int.Parse(Request.QueryString["sortid"]);
                        strSql = "select sort_name from pa_sort where id=" + sortid;
                        cmd = new OleDbCommand(strSql, econn);
						rs = cmd.ExecuteReader();
						if (rs.Read())
						{
							PaTitle = rs["sort_name"].ToString();
						}
						else
						{
							// An id with no category row is treated as no category, so
							// controlzdy_lanmu may still apply the sub-section's title override.
							sortid = 0;
						}
						rs.Close();
                    }
					}
					else
					{
					strSql = "select thetable from pa_sublanmu where id=" + Sublanmu_Id;
					cmd = new OleDbCommand(strSql, econn);
					rs = cmd.ExecuteReader();
					if (rs.Read())
					{
						thetable = rs["thetable"].ToString();
					}
					else
					{
						thetable = "";
					}
	
					// An empty or "zdy" table name means there is no content table to read, so the
					// titles set so far stay.
					if (thetable != "" && thetable != "zdy")
					{
						strSql = "select title,zdy_title,zdy_keywords,zdy_description from " + thetable + " where id=" + detail_id;
						cmd = new OleDbCommand(strSql, econn);
						rs = cmd.ExecuteReader();
						if (rs.Read())
						{
							// A custom title wins and clears PaName; keywords and description are
							// taken as stored, even when empty.
							if (rs["zdy_title"].ToString() == "")
							{
								PaTitle = rs["title"].ToString();
							}
							else
							{
								PaTitle = rs["zdy_title"].ToString();
								PaName = "";
							}
							PaKeyWords = rs["zdy_keywords"].ToString();
							PaDescription = rs["zdy_description"].ToString();
						}
						rs.Close();
					}
                    }
		}
		
		private void controlpageset()
		{
	                PageHome = "0";

					// Takes the first home-type section by xuhao, then id, and clears the meta
					// fields, which the member or search override may fill again.
					strSql = "select top 1 id from pa_lanmu where thetype='home' and site_id=" + Site_Id + " order by xuhao,id";
					cmd = new OleDbCommand(strSql, econn);
					rs = cmd.ExecuteReader();
					if (rs.Read())
					{
						Lanmu_Id = int.Parse(rs["id"].ToString());
						PaKeyWords = "";
						PaDescription = "";
					}
					rs.Close();
		}
				
		private void controlGetPaTitle()
		{				
			// PageHome becomes "1" only when the section is of home type; other sections put their
			// name in the title and clear the meta fields.
			PageHome = "0";
			strSql = "select thetype,name from pa_lanmu where id=" + Lanmu_Id;
			cmd = new OleDbCommand(strSql, econn);
			rs = cmd.ExecuteReader();
			if (rs.Read())
			{
				if (rs["thetype"].ToString() == "home"){
					PageHome = "1";
					PaName = "";
				}
				else
				{
					PaTitle = rs["name"].ToString();
					PaKeyWords = "";
					PaDescription = "";
				}
			}
			rs.Close();
		}        
        #endregion

        #region 整数处理,字符转为整数

		/// <summary>
		/// Returns false for null, "" or anything int.TryParse rejects. TryParse with default
		/// settings allows a sign and surrounding spaces, so " -5 " counts as a number.
		/// </summary>
		private bool IsNumber(string PassString)
		{
				bool result;
				int number = 0;
						//为null或""返回false
				if (string.IsNullOrEmpty(PassString))
				{
						result = false;
				}
				else
				{
						if (int.TryParse(PassString,out number))
						{
								result = true;
						}
						else
						{
								result = false;
						}
				}
		return result;
		}
	    #endregion	
	}
}
