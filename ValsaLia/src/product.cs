/*
 * Lists the products of one third-level column, the lanmu3 row named by the lanmuid query value,
 * one page at a time, with first/previous/next/last links and a page drop-down. Page_Load opens
 * one connection that Get_Lanmu, Tongji and Data_Bind all share, and closes it when they finish.
 * Get_Lanmu reads the column's settings: page size, sort order, columns, layout, image size and
 * link target. It then calls Tongji to count rows and build page numbers before Data_Bind fetches
 * the current page, because the paging links need PageCount. The remaining public methods format
 * values and build URLs for the markup, with labels in Chinese or English chosen by the language
 * query value or the Language app setting.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Configuration;

namespace ValsaLia
{
	public class product : System.Web.UI.UserControl
	{
		public System.Web.UI.WebControls.DataList DL_Style_2;
		public System.Web.UI.WebControls.DataList DL_Style_1;
		public System.Web.UI.WebControls.PlaceHolder Page_panel;
		public System.Web.UI.WebControls.DropDownList Dp_page;
		public System.Web.UI.WebControls.HyperLink First;
		public System.Web.UI.WebControls.HyperLink Prev;
		public System.Web.UI.WebControls.HyperLink Next;
		public System.Web.UI.WebControls.HyperLink Last;
		public string Lanmu_site;
		public string Lanmu_3;
		public string Lanmu_Header;
		public string ImageStyle;
		public string Target;
		public string Site_Tag;
		public string Page_Tag1;
		public string Page_Tag2;
		public string Page_Tag3;
		public string Page_Tag4;
		public string Page_Tag5;
		/// <summary>
		/// Rows per page, taken from the column's prod_show_num in Get_Lanmu.
		/// </summary>
		public int PageSize;
		public int RecordCount;
		public int PageCount;
		/// <summary>
		/// 1-based page number, set from the page query value in Data_Bind.
		/// </summary>
		public int CurrentPage;
		string P_Language;
		OleDbConnection conn;
		/// <summary>
		/// The lanmuid query value when it is all digits, otherwise 0.
		/// </summary>
		int _Id;
		public void Page_Load(object sender, System.EventArgs e)
		{
			// The query value wins; the Language app setting is only the fallback.
			if(Request.QueryString["language"]==null)
			{
				P_Language = ConfigurationManager.AppSettings["Language"].ToString();
			}
			else
			{
				P_Language = Request.QueryString["language"];
			}
			Conn conn = new Conn();
			string newConstr =conn.Constr();
			this.conn = new OleDbConnection(newConstr);
			this.conn.Open();
			// Must run before Get_Lanmu, which reads _Id.
			Get_Lanmu3Id();    //获取3级栏目的ID
			GetTags();    //语言标签
			Get_Lanmu();
			this.conn.Close();
		}
		
		//数据绑定函数
		public void  Get_Lanmu()
		{
			int Id =  _Id;//参数转数值类型
			string sql = "select * from lanmu3 where id="+Id;
			OleDbCommand cmd = new OleDbCommand(sql,conn);
			OleDbDataReader myr = cmd.ExecuteReader();
			if (myr.Read())
			{
				//{lanmu3}
				if(myr["lanmu3"].ToString()==myr["lanmu2"].ToString())
				{
					Lanmu_site =  myr["lanmu3"].ToString(); //无2级
				}
				else
				{
					Lanmu_site =  myr["lanmu2"].ToString()+" &gt "+ myr["lanmu3"].ToString();
				}
				Lanmu_3 = myr["lanmu3"].ToString();
				// The page title is the column name followed by the site name kept in
				// Session["wzname"].
				Session["title"] = Lanmu_3+Session["wzname"].ToString();

				int Prod1Id = int.Parse(myr["prod1id"].ToString());
				int Prod2Id;
				// A numeric categoryid query value overrides the column's own second-level
				// category.
				if(!IsNum(Request.QueryString["categoryid"]))
				{
					Prod2Id = int.Parse(myr["prod2id"].ToString());
				}
				else
				{
					Prod2Id = int.Parse(Request.QueryString["categoryid"]);
				}
				PageSize = int.Parse(myr["prod_show_num"].ToString());
				// The title length limit is kept in ViewState for Get_title_num, which runs during
				// binding after this reader is gone.
				ViewState["name_Num"] = myr["prod_name_num"].ToString();
				string Show_Style = myr["prod_show_style"].ToString();
				string List_Order;
				// A list_order of "0" sorts newest first; any other value sorts oldest first.
				if(myr["list_order"].ToString()=="0")
				{
					List_Order = " order by thedate desc,id desc";
				}
				else
				{
					List_Order = " order by thedate,id";
				}
				int Prod_Columns = int.Parse(myr["prod_columns"].ToString());
				Lanmu_Header = Lanmu_Header = myr["content"].ToString();
				//图片大小切换
				if(myr["width"].ToString()!="0"&&myr["height"].ToString()!="0")
				{
					// Example: width 120 and height 90 give "width:120px;height:90px". When one of
					// them is 0, only the other is used.
					ImageStyle = "width:"+myr["width"].ToString()+"px;height:"+myr["height"].ToString()+"px";
				}
				else
				{
					if(myr["width"].ToString()=="0")
					{
						ImageStyle = "height:"+myr["height"].ToString()+"px";
					}
					else
					{
						ImageStyle = "width:"+myr["width"].ToString()+"px";
					}
				}
				//打开方式
				if(myr["target"].ToString()=="0")
				{
					// A target of "0" opens links in the same window; anything else opens a new
					// one.
					Target = "_self";
				}
				else
				{
					Target = "_blank";
				}
				// Tongji must run first, because Data_Bind reads PageCount for the Last link and
				// the button states.
				Tongji(Prod1Id,Prod2Id);
				Data_Bind(Prod1Id,Prod2Id,List_Order,Prod_Columns,Show_Style);
			}		

		}
		//统计
		public void Tongji(int Prod1Id,int Prod2Id)
		{
			string  sql;
			// A Prod2Id of 0 means there is no second-level filter, so counting falls back to the
			// first level; Data_Bind applies the same rule, so the count and the rows agree.
			if(Prod2Id==0)
			{
				sql = "select count(*) as co from product where prod1id="+Prod1Id;
			}
			else
			{
				sql = "select count(*) as co from product where prod2id="+Prod2Id;
			}
			OleDbCommand cmd = new OleDbCommand(sql,conn);
			OleDbDataReader myr = cmd.ExecuteReader();
			//统计
			if(myr.Read())
			{
				RecordCount = int.Parse(myr["co"].ToString());
			}
			else
			{
				RecordCount = 0;
			}
			//计算页面
			if(RecordCount%PageSize==0)
			{
				// Rounds up: 23 records at 10 per page give 23/10+1 = 3 pages, while 20 records
				// give exactly 2.
				PageCount = RecordCount/PageSize;
			}
			else
			{
				PageCount = RecordCount/PageSize+1;
			}
			//页面下拉框
			Dp_page.Items.Clear();
			// Drop-down values are the text "1" to PageCount, which Data_Bind later matches with
			// FindByValue.
			for (int i=1;i<=PageCount;i++)
			{
				Dp_page.Items.Add(i.ToString()); //为下拉框赋值
			}
			if(PageCount<=1)
			{
				// A single page, or no pages, needs no pager.
				Page_panel.Visible = false;
			}
		}
		//数据绑定
		public void Data_Bind(int Prod1Id,int Prod2Id,string List_Order,int Prod_Columns,string Show_Style)
		{
			//计算当前页数
			if(Request.QueryString["page"]==null)
			{
				// The page defaults to 1 when it is missing or not all digits.
				CurrentPage = 1;
			}
			else
			{
				//是否数字
				if(IsNum(Request.QueryString["page"]))
				{
					CurrentPage = int.Parse(Request.QueryString["page"]);
				}
				else
				{
					CurrentPage = 1;
				}
			}
			string sql;
			if(Prod2Id==0)
			{
				sql = "select * from product where prod1id="+Prod1Id+List_Order;
			}
			else
			{
				sql = "select * from product where prod2id="+Prod2Id+List_Order;
			}
			// Rows skipped before the page starts: page 3 at 10 per page skips 20, and Fill keeps
			// at most the next 10.
			int StartCount = (CurrentPage-1)*PageSize;

			DataSet myds = new DataSet();
			OleDbDataAdapter myda = new OleDbDataAdapter(sql,conn);
			myda.Fill(myds,StartCount,PageSize,"product");
			//判断显示形式
			if(Show_Style=="0")
			{
				// Style "0" uses a multi-column grid with prod_columns; any other style uses the
				// second list, which gets no column setting.
				DL_Style_1.Visible = true;
				DL_Style_2.Visible = false;
				DL_Style_1.RepeatColumns = Prod_Columns;
				DL_Style_1.DataSource = myds.Tables["product"].DefaultView;
				DL_Style_1.DataBind();
			}
			else
			{
				
				DL_Style_2.Visible = true;
				DL_Style_1.Visible = false;
				DL_Style_2.DataSource = myds.Tables["product"].DefaultView;
				DL_Style_2.DataBind();
			}
			if(Request.QueryString["categoryid"]!=null&&myds.Tables["product"].Rows.Count>0)
			{
				// With a category filter, the heading shows the category name taken from the first
				// row.
				Lanmu_3 = myds.Tables["product"].Rows[0]["prod2"].ToString();
			}
			First.NavigateUrl = Get_PageUrl(1);
			// Prev and Next are built even at the ends, as page 0 or PageCount+1, and are disabled
			// below when out of range.
			Prev.NavigateUrl = Get_PageUrl(CurrentPage-1);
			Next.NavigateUrl = Get_PageUrl(CurrentPage+1);
			Last.NavigateUrl = Get_PageUrl(PageCount);
			// Selects the drop-down entry whose value equals CurrentPage.
			Dp_page.SelectedIndex =Dp_page.Items.IndexOf (Dp_page.Items.FindByValue(CurrentPage.ToString()));	//值互动
			//控制连接状态
			if(CurrentPage>=PageCount)
			{
				// A page number past the end, or a PageCount of 0, also disables Next and Last.
				Next.Enabled = false;
				Last.Enabled = false;
			}
			if(CurrentPage<=1)
			{
				First.Enabled = false;
				Prev.Enabled = false;
			}
		}
		
		//下拉列表切换
		public void Page_select(Object src, System.EventArgs e)
		{
			// Redirects so the chosen page arrives as a page query value, the same way the link
			// buttons deliver it.
			int page = int.Parse(Dp_page.SelectedItem.Value);
			Response.Redirect(Get_PageUrl(page));
			Response.End() ;
		}
		//图片格式化
		public string Get_Upload(string Upload)
		{
			if(Upload=="")
			{
				// An empty upload path is replaced by the placeholder image.
				return "/images/noimage.gif";
			}
			else
			{
				return Upload;
			}
		}
		//显示图标选项
		public string Images_Exists(string Upload)
		{
			if(Upload=="")
			{
				// Returned as a CSS display value, hiding the image icon when there is no upload.
				return "none";
			}
			else
			{
				return "";
			}
		}
		//内容长度
		public string Get_title_num(string Title)
		{
			// The limit is in GB2312 bytes from prod_name_num; a Chinese character takes two bytes
			// and an ASCII character one.
			int num = int.Parse(ViewState["name_Num"].ToString());
			System.Text.Encoding theGBEncoding=System.Text.Encoding.GetEncoding("GB2312") ;	//准备汉字编码
			byte[] tempBuffer =theGBEncoding.GetBytes(Title) ;	//处理的字符串.
			byte[] MyBuffer = new  byte[num];
			int theRealLen =tempBuffer.Length;//字符串的长度
			if(theRealLen>num)
			{//循环复制统计数组
				// Example: with a limit of 10, an eight-character Chinese title (16 bytes) keeps
				// its first 10 bytes, five characters, plus "...". An odd limit splits a
				// character, and its lone byte decodes as '?', which the Replace turns into '.'
				// along with any real '?'.
				for(int i=0;i<num;i++)
				{
					MyBuffer[i]=tempBuffer[i];//取得统计数组
				}
				return theGBEncoding.GetString(MyBuffer).Replace("?",".")+"...";//转换回去成为字符串。
			}
			else
			{
				return Title;
			}
		}
		//真实的URl
		public string GetUrl(string MenuId,string Lanmu3Id,string Id)
		{
			string UrlRewrite = ConfigurationManager.AppSettings["UrlRewrite"].ToString();
			
			switch(UrlRewrite)
			{
				case "1":
					// Example: language "en", menu 5, column 7 and product 30 give
					// /en/productinfo/detail_5_7_30.html.
					return "/"+P_Language+"/productinfo/detail_"+MenuId+"_"+Lanmu3Id+"_"+Id+".html";
				default:
					return "/index.aspx?menuid="+MenuId+"&type=productinfo&lanmuid="+Lanmu3Id+"&infoid="+Id+"&language="+P_Language;
			}
		}
		//页面地址
		public string Get_PageUrl(int IPage)
		{
			// Example: with rewriting on, language "en", menuid 5, lanmuid 7, no category and page
			// 2 give /en/product/lanmu_5_7_2.html.
			string UrlRewrite = ConfigurationManager.AppSettings["UrlRewrite"].ToString();
			string ccpage = IPage.ToString();
			string menuid = Request.QueryString["menuid"];
			string Lanmu3Id = Request.QueryString["lanmuid"];
			string Cateid = Request.QueryString["categoryid"];
			switch(UrlRewrite)
			{
				case "1":
					// The category segment is added only when categoryid is all digits, so paging
					// through a filtered list stays inside that category.
					if(IsNum(Request.QueryString["categoryid"]))
					{
						return "/"+P_Language+"/product/lanmu_"+menuid+"_"+Lanmu3Id+"/category_"+Cateid+"_"+ccpage+".html";
					}
					return "/"+P_Language+"/product/lanmu_"+menuid+"_"+Lanmu3Id+"_"+ccpage+".html";
				default:
					if(IsNum(Request.QueryString["categoryid"]))
					{
						return "/index.aspx?menuid="+menuid+"&type=product&lanmuid="+Lanmu3Id+"&categoryid="+Cateid+"&page="+ccpage+"&language="+P_Language;
					}
					else
					{
						return "/index.aspx?menuid="+menuid+"&type=product&lanmuid="+Lanmu3Id+"&page="+ccpage+"&language="+P_Language;
					}
			}
		}
		//输出字符
		public void GetTags()
		{
			switch(P_Language)
			{
				// "en" gets English labels; any other language, including null, gets the Chinese
				// ones.
				case "en":
					Site_Tag = "Home";
					Page_Tag1 = "Total ";
                    Page_Tag2 = " Records";
                    Page_Tag3 = "Current Page:";
					First.Text = "First";
                    Prev.Text = "Previous";
                    Next.Text = "Next";
                    Last.Text = "Last";
                    Page_Tag4 = "Go TO Page ";
                    Page_Tag5 = "";
					break;
				default:
					Site_Tag = "当前位置：首页";
					Page_Tag1 = "共";
					Page_Tag2 = "条记录";
					Page_Tag3 = "当前页次：";
					First.Text = "首页";
					Prev.Text = "上一页";
					Next.Text = "下一页";
					Last.Text = "尾页";
					Page_Tag4 = "转到：";
					Page_Tag5 = "页";
					break;
			}
		}
		public bool GetBool(string Str)
		{
			// Only "0" gives false; null, empty and any other text give true.
			if(Str=="0")
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		//获取参数
		void Get_Lanmu3Id()
		{
			// A missing or non-numeric lanmuid gives 0, which Get_Lanmu then uses as the id in its
			// query.
			if(IsNum(Request.QueryString["lanmuid"]))
			{
				_Id = int.Parse(Request.QueryString["lanmuid"]);
			}
			else
			{
				_Id = 0;
			}
		}
		//是否数字
		public bool IsNum(string str)
		{
			string mynumber ="0123456789";
			if(str==""||str==null)//判断空/null
			{
				return false;
			}
			//检索未数字
			for(int i=0;i<str.Length;i++)
			{
				if(mynumber.IndexOf(str[i])==-1)
				{
					return false;
				}
			}
			return true;
		}

	}
}
