/*
 * Shows one product's detail page: the product named by the infoid query value, its column
 * breadcrumb from the lanmu3 row named by lanmuid, and Chinese or English labels. Page_Load opens
 * one connection shared by Get_Lanmu and Get_info. Get_Lanmu closes its reader so the next command
 * can run on that same connection. GetTags runs before Get_info and sets the Lb_Danwei text that
 * Get_info may then make visible. A non-numeric or unknown product id sends the browser back one
 * page and ends the response.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Configuration;

namespace ValsaLia
{
	public class productinfo : System.Web.UI.UserControl
	{
		//前台输出
		public string Lanmu_site;
		public string Lanmu_3;
		public string Name;
		public string Xinghao;
		public string Upload;
		public string Introduct;
		public string Price;
		public string Content;
		public string Pd_Order;
		public string Details_Title_Show;
		public string Tags_1;
		public string Tags_2;
		public string Tags_3;
		public string Tags_4;
		public string Tags_5;
		public string Tags_6;
		public string Tags_7;
		public string Tags_8;
		public string Tags_9;
		public string Tags_10;
		public string Tags_11;
		public System.Web.UI.WebControls.Label Lb_Danwei;

		OleDbConnection conn;
		public System.Web.UI.WebControls.PlaceHolder Holder_1;
		public System.Web.UI.WebControls.PlaceHolder Holder_detail;
		int _Id;
		public void Page_Load(object sender, System.EventArgs e)
		{
			Conn conn = new Conn();
			string newConstr =conn.Constr();
			this.conn = new OleDbConnection(newConstr);
			this.conn.Open();
			Get_Lanmu3Id();    //获取3级栏目的ID
			Get_Lanmu();
			GetTags();    //语言标签
			Get_info();
			this.conn.Close();
		}
		//读取内容
		public void Get_info()
		{
			//判断id是否存在
			if(!IsNum(Request.QueryString["infoid"]))
			{
				// A missing or non-digit infoid makes the browser go back, and nothing else is
				// rendered.
				Response.Write("<script>history.back()</script>");
				Response.End() ;
			}
			else
			{
				int Id = int.Parse(Request.QueryString["infoid"]);
				string sql = "select * from product where id="+Id;
				OleDbCommand cmd = new OleDbCommand(sql,conn);
				OleDbDataReader myr = cmd.ExecuteReader();
				if(myr.Read())
				{
					// The heading uses the second-level category name unless prod2id is "0".
					if(myr["prod2id"].ToString()=="0")
					{
						Lanmu_3 = myr["prod1"].ToString();
					}
					else
					{
						Lanmu_3 = myr["prod2"].ToString();
					}
					Name = myr["name"].ToString();
					// The page title is the product name followed by the site name kept in the
					// session.
					Session["title"] = Name+Session["wzname"].ToString();
					Session["keywords"] = Name;
					Xinghao =  myr["xinghao"].ToString();
					Upload =  myr["upload"].ToString();
					if(Upload=="")
					{
						Upload = "/images/noimage.gif";
					}
					Introduct =  myr["introduct"].ToString();
					Price =  myr["price"].ToString(); ;
					// A price of exactly "0" keeps the unit label hidden; any other text,
					// including empty, shows it.
					if(Price!="0")
					{
						Lb_Danwei.Visible = true;
					}
					
					Pd_Order = myr["prod_order"].ToString();
					// Becomes a CSS display value that hides the order button when prod_order is
					// "0".
					if(Pd_Order=="0")
					{
						Pd_Order = "none";
					}
					else
					{
						Pd_Order = "inline";
					}
					Content = myr["content"].ToString();
					if(Content.Length < 1)
					{
						// Empty content hides the whole detail section.
						Holder_detail.Visible = false;
					}
					//判断是否是文字样式
					string Show_Style = myr["show_style"].ToString();
					if(Show_Style=="1")
					{
						// A text-style product hides Holder_1 and the details title.
						Holder_1.Visible = false;
						Details_Title_Show = "none";
					}
				}
				else
				{
					//没有此信息返回
					Response.Write("<script>history.back()</script>");
					Response.End() ;
				}
			}
		}
        //读取栏目
        public void Get_Lanmu()
        {
			int Id =  _Id;//参数转数值类型
			string sql = "select top 1 * from lanmu3 where id="+Id+" order by id";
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
			}		
			// The reader is closed here because Get_info runs its own command on the same
			// connection afterwards.
			myr.Close();
        }
		//是否显示
		public string Get_Display(string Str)
		{
			// "0" or empty yields "none" to hide the element; any other value leaves the display
			// unchanged.
			if(Str=="0"||Str=="")
			{
				return "none";
			}
			else
			{
				return "";
			}
		}
		//输出字符
		public void GetTags()
		{
			string P_Language;
			if(Request.QueryString["language"]==null)
			{
				P_Language = ConfigurationManager.AppSettings["Language"].ToString();
			}
			else
			{
				P_Language = Request.QueryString["language"];
			}
			switch(P_Language)
			{
				case "en":
					Tags_1 = "Home";
					Tags_2 = "/images/public/en_zoom.gif";
					Tags_3 = "/images/public/en_ordercar.gif";
					// The English layout leaves the name label blank.
					Tags_4 = "";
					Tags_5 = "Model:";
					Tags_6 = "Price:";
					Lb_Danwei.Text = " RMB";
					Tags_7 = "Details";
					break;
				default:
					Tags_1 = "当前位置：首页";
					Tags_2 = "/images/public/zoom.gif";
					Tags_3 = "/images/public/ordercar.gif";
					Tags_4 = "名称：";
					Tags_5 = "型 号：";
					Tags_6 = "价 格：";
					Lb_Danwei.Text = "元";
					Tags_7 = "详细介绍";
					break;
			}
		}
		//获取参数
		void Get_Lanmu3Id()
		{
			if(IsNum(Request.QueryString["lanmuid"]))
			{
				_Id = int.Parse(Request.QueryString["lanmuid"]);
			}
			else
			{
				// 0 is then used as the column id in Get_Lanmu.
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
