/*
 * Renders one second-level navigation box as a user control. Page_Load picks the language, opens a
 * single OleDb connection, loads the lanmu2 row named by Lanmu2Id into title, header and style
 * strings, and binds its visible lanmu3 entries to DL_menu. Binding DL_menu raises Data_Bound for
 * each item, and that handler runs further queries on the same connection to fill a nested product
 * or article sub-menu. All binding therefore has to finish before Page_Load closes the connection.
 * The remaining public methods turn row values into link URLs and link targets.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Configuration;

namespace ValsaLia
{
	public class lanmu_sub_menu : System.Web.UI.UserControl
	{
		/// <summary>
		/// Every query in this control uses this connection, and it is open only between the Open
		/// and Close calls in Page_Load.
		/// </summary>
		OleDbConnection conn;
			
		//二级标签
		public PlaceHolder P_Title;
		public string Lanmu_title;
			
		//公用的导航管理
		public PlaceHolder P_Header;
		public string Nav_Header;
			
		//栏目公用变量		
		public string Nav_box_style;//栏目容器大小
		public string Nav_title_style;//栏目标题
		public string Nav_content_style;//栏目内容
		public string Nav_list_style;//栏目列表

		//栏目文章列表的样式		
		public string Nav_articletitle_style;//文章标题
		public string Nav_pic_style;//图片样式
			
		string P_Language;
			
		public Repeater DL_menu;
		/// <summary>
		/// Defaults to 0. The host page must assign Lanmu2Id before Page_Load runs, because every
		/// query here filters on it.
		/// </summary>
		public int _Lanmu2Id=0;
		public int Lanmu2Id
		{
			set{_Lanmu2Id=value;}
		}		
			
		public void Page_Load(Object sender,EventArgs e)
		{
			
			// A language given in the query string overrides the configured default.
			if(Request.QueryString["language"]==null){
				P_Language=ConfigurationManager.AppSettings["Language"].ToString();
			}else{
				P_Language=Request.QueryString["language"];
			}
			
			Conn myconn=new Conn();
			string constr=myconn.Constr();
			conn=new OleDbConnection(constr);
			conn.Open();
				
			Get_Data();
			menu_Bind();
			
			conn.Close();
		}
			
		public void Get_Data()
		{
			// When no row matches, the title, header and style strings stay null and both
			// placeholders keep their markup visibility.
			string sqlstr="select * from lanmu2 where id="+_Lanmu2Id;
			OleDbCommand mycomm=new OleDbCommand(sqlstr,conn);
			OleDbDataReader myread=mycomm.ExecuteReader();
			if(myread.Read())
			{
				Lanmu_title=myread["lanmu2"].ToString();
				if(myread["title_show"].ToString()=="0")
				{
					P_Title.Visible=false;
				}
				
				Nav_Header=myread["nav_header"].ToString();
				// The header is only ever switched on here, never off, so an empty value leaves
				// the markup setting in place.
				if(Nav_Header!="")
				{
					P_Header.Visible=true;
				}
				
				string str1=myread["nav_style"].ToString();
				// "0" and empty both mean no style row. Any other value must parse as an integer
				// or int.Parse throws.
				if(str1!="0"&&str1!="")
				{
					Get_Nav_Style(int.Parse(str1));
				}
			}			
		}
		private void Get_Nav_Style(int Id)
		{
			string sqlstr="select * from style where id="+Id;
			OleDbCommand mycomm=new OleDbCommand(sqlstr,conn);
			OleDbDataReader myread=mycomm.ExecuteReader();
			if(myread.Read())
			{
				// Each value becomes a ready-to-insert attribute with a leading space, so
				// width:200px becomes style="width:200px".
				Nav_box_style=" style=\""+myread["nav_box_style"].ToString()+"\"";
				Nav_title_style=" style=\""+myread["nav_title_style"].ToString()+"\"";
				Nav_content_style=" style=\""+myread["nav_content_style"].ToString()+"\"";
				Nav_list_style=" style=\""+myread["nav_list_style"].ToString()+"\"";
			}				
		}
			
		//一级导航菜单
		public void menu_Bind()
		{
			// Only entries with show=1 are listed, ordered by xuhao and then id. The DataSet table
			// name "lanmu2" is only a label.
			string str="select * from lanmu3 where lanmu2id="+_Lanmu2Id+" and show=1 order by xuhao,id";			
			DataSet myds=new DataSet();
			OleDbDataAdapter myda=new OleDbDataAdapter(str,conn);
			myda.Fill(myds,"lanmu2");
		
			DL_menu.DataSource=myds.Tables["lanmu2"].DefaultView;
			DL_menu.DataBind();
		}
			
			
					
		public string Get_Url(string TheType,string Lanmu1id,string lanmu3id,string Url)
		{
			// Any non-empty Url is returned unchanged, and a zdyurl entry without one gets "#".
			// Only the other entries get a built link. For example, with language en, type article
			// and ids 3 and 7, UrlRewrite "1" gives /en/article/lanmu_3_7.html, and any other
			// setting gives /index.aspx?menuid=3&type=article&lanmuid=7&language=en.
			if(Url==""&&TheType!="zdyurl")
			{						
				string ShowType=ConfigurationManager.AppSettings["UrlRewrite"].ToString();
				// The language is percent-encoded because it lands in a path segment or a query
				// value.
				string Lang=Uri.EscapeDataString(P_Language);
				switch(ShowType)
				{
					case "1":						
						return "/"+Lang+"/"+TheType+"/lanmu_"+Lanmu1id+"_"+lanmu3id+".html";
						
					default:
						return "/index.aspx?menuid="+Lanmu1id+"&type="+TheType+"&lanmuid="+lanmu3id+"&language="+Lang;
				}				
			}else{
				if(TheType=="zdyurl"&&Url=="")
				{
					return "#";
				}else{
					return Url;
				}				
			}			
		}
			
		/// <summary>
		/// Uses the same two schemes as Get_Url with a category part added, so ids 3, 7 and 12
		/// under rewriting give /en/product/lanmu_3_7/category_12.html.
		/// </summary>
		public string Get_Sub_Url(string TheType,string Lanmu1id,string lanmu3id,string Prod2Id)
		{
			string ShowType=ConfigurationManager.AppSettings["UrlRewrite"].ToString();
			string Lang=Uri.EscapeDataString(P_Language);
			switch(ShowType)
			{
				case "1":					
					return "/"+Lang+"/"+TheType+"/lanmu_"+Lanmu1id+"_"+lanmu3id+"/category_"+Prod2Id+".html";
				default:					
					return "/index.aspx?menuid="+Lanmu1id+"&type="+TheType+"&lanmuid="+lanmu3id+"&categoryid="+Prod2Id+"&language="+Lang;
			}					
		}
			
		//目标窗口
		public string Get_Target(string target)
		{
			// Only "0" opens the link in the same window. Any other value, including null, opens a
			// new window.
			if(target=="0")
			{
				return "_self";
			}else{
				return "_blank";
			}
		}
			
		//绑定小类导航
		public void Data_Bound(Object Sender,RepeaterItemEventArgs e)
		{
			//信息类型
			string TheType=Request.QueryString["type"];
			
			// Product pages get product sub-menus and article pages get article sub-menus. Pages
			// of any other type bind nothing nested.
			if(TheType=="product"||TheType=="productinfo"){
				// Header, footer and separator items carry no id labels, so they are skipped.
				if(e.Item.ItemType== ListItemType.Item|e.Item.ItemType== ListItemType.AlternatingItem)
				{
					//从项目中读取标识栏目ID的标签
					Label Lb_L1id=(Label)e.Item.FindControl("Lb_lanmu1Id");
					Label Lb_L3id=(Label)e.Item.FindControl("Lb_lanmu3Id");
						
					//将一二类别ID转为整数
					int Lanmu1id=int.Parse(Lb_L1id.Text);
					// Both labels must hold integer text, or int.Parse throws.
					int Lanmu3id=int.Parse(Lb_L3id.Text);
					int Categoryid=Get_Lanmu_Prod1(Lanmu3id,conn);
						
					//绑定产品小导航
					Repeater P1=(Repeater)e.Item.FindControl("Sub_Prod_menu");				
					if(Categoryid>0)
					{
						// The sub-menu is filled only under the entry currently requested. The
						// comparison is on text, so "07" would not match "7".
						if(Lb_L3id.Text==Request.QueryString["lanmuid"]){
							Sub_menu_Bind(P1,Categoryid,Lanmu1id,Lanmu3id,"product",conn);
						}
					}					
				}
			}
			
			if(TheType=="article"||TheType=="articleinfo"){
				if(e.Item.ItemType== ListItemType.Item|e.Item.ItemType== ListItemType.AlternatingItem)
				{
					//从项目中读取标识栏目ID的标签
					Label Lb_L1id=(Label)e.Item.FindControl("Lb_lanmu1Id");
					Label Lb_L3id=(Label)e.Item.FindControl("Lb_lanmu3Id");
						
					//将一二类别ID转为整数
					int Lanmu1id=int.Parse(Lb_L1id.Text);
					int Lanmu3id=int.Parse(Lb_L3id.Text);
					// This follows the same flow as the product branch, but uses the infor columns
					// and the Sub_Infor_menu repeater.
					int Categoryid=Get_Lanmu_Infor1(Lanmu3id,conn);
						
					//绑定文章小导航
					Repeater P1=(Repeater)e.Item.FindControl("Sub_Infor_menu");				
					if(Categoryid>0)
					{
							if(Lb_L3id.Text==Request.QueryString["lanmuid"])
							{
								Sub_menu_Bind(P1,Categoryid,Lanmu1id,Lanmu3id,"article",conn);
							}					
					}					
				}
			}
		}
			
		public int Get_Lanmu_Prod1(int Lanmu3Id,OleDbConnection Conn)
		{
			string sqlstr="select * from lanmu3 where id="+Lanmu3Id;
			OleDbCommand mycomm=new OleDbCommand(sqlstr,conn);
			OleDbDataReader myread=mycomm.ExecuteReader();
			if(myread.Read())
			{
				string Prod1Id=myread["prod1id"].ToString();
				string Prod2Id=myread["prod2id"].ToString();
				// A non-zero prod2id means the entry points at a subcategory, which has no
				// sub-menu, so 0 is returned. A missing row also gives 0.
				if(Prod2Id=="0")
				{
					return int.Parse(Prod1Id);
				}else{
					return 0;
				}
			}else{
				return 0;
			}	
		}
			
		public int Get_Lanmu_Infor1(int Lanmu3Id,OleDbConnection Conn)
		{
			string sqlstr="select * from lanmu3 where id="+Lanmu3Id;
			OleDbCommand mycomm=new OleDbCommand(sqlstr,conn);
			OleDbDataReader myread=mycomm.ExecuteReader();
			if(myread.Read())
			{
				string Infor1Id=myread["Infor1id"].ToString();
				string Infor2Id=myread["Infor2id"].ToString();
				// The same rule applies here, using the infor columns.
				if(Infor2Id=="0")
				{
					return int.Parse(Infor1Id);
				}else{
					return 0;
				}
			}else{
				return 0;
			}	
		}
			
			
			
		//二级分类导航
		public void Sub_menu_Bind(Repeater P1,int Categoryid,int Lanmu1Id,int Lanmu3Id,string Lammu3Type,OleDbConnection Conn)
		{
			string sqlstr;
				
			switch(Lammu3Type)
			{
				// Any type other than "product" reads the article subcategory table.
				case "product":
					sqlstr="select * from prod2 where prod1id="+Categoryid+" order by xuhao";
					break;
				default:
					sqlstr="select * from infor2 where infor1id="+Categoryid+" order by xuhao";
					break;
			}
					
			OleDbDataAdapter myda=new OleDbDataAdapter(sqlstr,Conn);
			DataSet myds=new DataSet();
			myda.Fill(myds,"table1");
			// With no rows, the nested repeater is left exactly as it was.
			if(myds.Tables["table1"].Rows.Count>0)
			{				
				// Three read-only constant columns copy the parent ids and the type onto every
				// row, so the nested template can build its links from each row alone.
				DataColumn dcs=new DataColumn();
				dcs.DataType=System.Type.GetType("System.String");
				dcs.ColumnName="lanmu1id";
				dcs.ReadOnly=true;
				dcs.DefaultValue=Lanmu1Id.ToString();
				myds.Tables["table1"].Columns.Add(dcs);
				
				dcs=new DataColumn();
				dcs.DataType=System.Type.GetType("System.String");
				dcs.ColumnName="lanmu3id";
				dcs.ReadOnly=true;
				dcs.DefaultValue=Lanmu3Id.ToString();
				myds.Tables["table1"].Columns.Add(dcs);
				
				dcs=new DataColumn();
				dcs.DataType=System.Type.GetType("System.String");
				dcs.ColumnName="thetype";
				dcs.ReadOnly=true;
				dcs.DefaultValue=Lammu3Type;
				myds.Tables["table1"].Columns.Add(dcs);				

				P1.Visible=true;
				P1.DataSource=myds.Tables["table1"].DefaultView;
				P1.DataBind();				
			}
		}
															
		//判断字符串是不是数字组成
		public bool IsNum(String str)
		{
			// Returns true only for a non-empty string made solely of the ASCII digits 0 to 9.
			// Signs, spaces and decimal points all give false.
			if(str=="" || str==null){return false;}
			String str1="0123456789";
			for(int i=0;i<str.Length;i++)
			{
				if(str1.IndexOf(str[i])==-1)
				{
					return false;
				}
			}
			return true;
		}
	}
}
