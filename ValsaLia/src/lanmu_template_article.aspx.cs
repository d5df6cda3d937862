/*
 * Admin page for editing the article-list settings of one template row, chosen by the id query
 * value. Page_Load checks the administrator login and takes the language from the Language cookie,
 * defaulting to "cn". On the first request only, it fills the category and column lists for that
 * language, and then Data_Bind selects the stored values in them. That order matters because
 * selection looks items up in lists that must already be bound. Changing the category calls
 * Infor2_Bind to refill the subcategory list, and Data_Update writes every field back with one
 * UPDATE and then reloads the page.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;


namespace ValsaLia
{
	public class lanmu_template_article : System.Web.UI.Page
	{
		public DropDownList Dl_infor1;
		public DropDownList Dl_infor2;
		public DropDownList Article_show_style;
		public DropDownList Article_show_type;
		public DropDownList Article_show_tj;
		public DropDownList Article_date_show;
		public DropDownList Dl_Menuid;
		public DropDownList Dl_target;
		
		public Label LbTishi1;
		public TextBox Article_title_num;
		public TextBox Article_show_num;
		public TextBox Tb_article_tj;
		public TextBox Tb_width;
		public TextBox Tb_height;
		public TextBox Tb_content_1;
		public TextBox Template_Width;
		public RadioButton Layout_1;
		public RadioButton Layout_2;
		public RadioButton Layout_3;
		
		string P_Language;
		string constr;
		public CompareValidator cv1;
		public CompareValidator cv2;
		public CompareValidator cv3;		
			
		public void Page_Load(Object src,EventArgs e)
		{						
			// The connection string is read on every request, so postback handlers can open their
			// own connections.
			constr=new Conn().Constr();
			//确认用户是否合法登陆
			Valicate chkuser=new Valicate();
			chkuser.Master_Check();
			if(HttpContext.Current.Request.Cookies["Language"]!=null)
			{
				P_Language =HttpContext.Current.Request.Cookies["Language"].Value ;
			}else{
				P_Language="cn";
			}
			// The lists are filled only on the first request, so on a postback they keep the
			// values the user picked.
			if(!Page.IsPostBack)
			{
				Conn myconn=new Conn();						

				Article_Type_Bind();
				Article_Menuid_Bind();
				Data_Bind();

				// cv1 and cv2 are switched to a greater-than comparison here.
				cv1.Operator=ValidationCompareOperator.GreaterThan;
				cv2.Operator=ValidationCompareOperator.GreaterThan;
			}			
		}
				
		//绑定文章类别
		public void Article_Type_Bind()
		{
			// OleDb binds the ? marker by position, so the parameter name added below plays no
			// part in matching.
			string str="select * from infor1 where planguage=? order by xuhao";
			OleDbConnection Conn=new OleDbConnection(constr);
			OleDbDataAdapter myda=new OleDbDataAdapter(str,Conn);
			myda.SelectCommand.Parameters.AddWithValue("@planguage",P_Language);
			DataSet myds=new DataSet();
			myda.Fill(myds,"infor1");

			Dl_infor1.DataSource=myds.Tables["infor1"].DefaultView;
			Dl_infor1.DataBind();
			// The placeholder is inserted after DataBind so that binding does not discard it. Its
			// value "0" stands for no choice.
			ListItem myitem=new ListItem("----请选择文章类别----","0");
			Dl_infor1.Items.Insert(0,myitem);
		}
			
						
		//绑定所对应的栏目
		public void Article_Menuid_Bind()
		{
			string str="select * from lanmu1  where planguage=? and thetype='normal' order by xuhao";
			OleDbConnection Conn=new OleDbConnection(constr);
			OleDbDataAdapter myda=new OleDbDataAdapter(str,Conn);
			myda.SelectCommand.Parameters.AddWithValue("@planguage",P_Language);
			DataSet myds=new DataSet();
			myda.Fill(myds,"lanmu1");

			Dl_Menuid.DataSource=myds.Tables["lanmu1"].DefaultView;
			Dl_Menuid.DataBind();
			ListItem myitem=new ListItem("----请选择对应的栏目----","0");
			Dl_Menuid.Items.Insert(0,myitem);
		}
		public void Data_Bind()
		{
			int Template_Id=int.Parse(Request.QueryString["id"]);			
			string sqlstr="select * from template where id="+Template_Id;
			OleDbConnection Conn=new OleDbConnection(constr);
			Conn.Open();
			OleDbCommand mycomm=new OleDbCommand(sqlstr,Conn);
			OleDbDataReader myread=mycomm.ExecuteReader();
			if(myread.Read())
			{
				// FindByValue gives null for a stored value that is missing from the list, and
				// IndexOf then gives -1, which leaves no item explicitly selected.
				Dl_Menuid.SelectedIndex=Dl_Menuid.Items.IndexOf(Dl_Menuid.Items.FindByValue(myread["menuid"].ToString()));
				Dl_target.SelectedIndex=Dl_target.Items.IndexOf(Dl_target.Items.FindByValue(myread["target"].ToString()));
				Dl_infor1.SelectedIndex=Dl_infor1.Items.IndexOf(Dl_infor1.Items.FindByValue(myread["infor1id"].ToString()));
				// This must run after Dl_infor1 is selected, because Infor2_Bind fills the
				// subcategory list from that selection.
				Infor2_Bind();
				Dl_infor2.SelectedIndex=Dl_infor2.Items.IndexOf(Dl_infor2.Items.FindByValue(myread["infor2id"].ToString()));
				
				Article_show_type.SelectedIndex=Article_show_type.Items.IndexOf(Article_show_type.Items.FindByValue(myread["show_type"].ToString()));
				Article_show_tj.SelectedIndex=Article_show_tj.Items.IndexOf(Article_show_tj.Items.FindByValue(myread["show_tj"].ToString()));
				
				Tb_width.Text=myread["width"].ToString();
				Tb_height.Text=myread["height"].ToString();
				Article_title_num.Text=myread["title_num"].ToString();
				Article_show_num.Text=myread["show_num"].ToString();
				
				//文章发布时间的显示与否
				Article_date_show.SelectedIndex=Article_date_show.Items.IndexOf(Article_date_show.Items.FindByValue(myread["article_date_show"].ToString()));
				
				Tb_content_1.Text=myread["article_content"].ToString();
				string LayoutStr=myread["layout"].ToString();				
				// "2" checks the third layout button and "1" the second. Anything else, including
				// empty, checks the first.
				switch(LayoutStr)
				{
					case "2":
						Layout_3.Checked=true;
						break;

					case "1":
						Layout_2.Checked=true;
						break;

					default:
						Layout_1.Checked=true;
						break;
				}
				Template_Width.Text=myread["template_width"].ToString();
			}
			Conn.Close();
		}
			
		//数据更新
		public void Data_Update(Object src,EventArgs e)
		{
			int Template_Id=int.Parse(Request.QueryString["id"]);
			int Infor1=int.Parse(Dl_infor1.SelectedItem.Value);
			int Infor2=0;
			// A hidden subcategory list means there is no subcategory, which is stored as 0.
			if(Dl_infor2.Visible)
			{
				 Infor2=int.Parse(Dl_infor2.SelectedItem.Value);
			}
			int Menuid=int.Parse(Dl_Menuid.SelectedItem.Value);
			int Target=int.Parse(Dl_target.SelectedItem.Value);
				
			int Show_type=int.Parse(Article_show_type.SelectedItem.Value);
			int Show_tj=int.Parse(Article_show_tj.SelectedItem.Value);	
				
			// Every numeric box must hold integer text, or int.Parse throws before anything is
			// written.
			int template_width=int.Parse(Tb_width.Text);
			int template_height=int.Parse(Tb_height.Text);
			
			int title_num=int.Parse(Article_title_num.Text);
			int show_num=int.Parse(Article_show_num.Text);
			int article_date_show=int.Parse(Article_date_show.SelectedItem.Value);
			
			string Content=Tb_content_1.Text;
			// The first layout always stores width 100, while the other two take the width box.
			// For example, choosing the second layout with 80 typed stores layout=1 and
			// template_width=80.
			int templateWidth=100;
			int Layout=0;
			if(Layout_3.Checked){
				Layout=2;
				templateWidth=int.Parse(Template_Width.Text);
			}
			if(Layout_2.Checked){
				Layout=1;
				templateWidth=int.Parse(Template_Width.Text);
			}
			
			// Only the article text goes in as a parameter, through the single ? marker. All the
			// other values are integers already parsed above.
			string sqlstr="update template "+
			" set menuid="+Menuid+",target="+Target+",infor1id="+Infor1+",infor2id="+Infor2+",show_type="+Show_type+",show_tj="+Show_tj+",title_num="+title_num+",show_num="+show_num+",article_date_show="+article_date_show+",article_content=?,width="+template_width+",height="+template_height+",layout="+Layout+",template_width="+templateWidth+
			" where id="+Template_Id;
			
			OleDbConnection Conn=new OleDbConnection(constr);
			Conn.Open();
			OleDbCommand mycomm=new OleDbCommand(sqlstr,Conn);
			mycomm.Parameters.AddWithValue("@article_content",Content);
			mycomm.ExecuteNonQuery();
			Conn.Close();
			
			// Response.End stops the request right after the alert script, which reloads the same
			// URL.
			Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
			Response.End();
		}
			
			//从数据库中读取二级分类导航的数据
		public void Infor2_Bind()
		{
			// The list is cleared first so that repeated calls do not pile up items.
			Dl_infor2.Items.Clear();
			int Infor1Id=int.Parse(Dl_infor1.SelectedItem.Value);
			// The placeholder value "0" hides the subcategory list and its label.
			if(Infor1Id>0)
			{
				OleDbConnection Conn=new OleDbConnection(constr);
				DataSet myds=new DataSet();
				string str="select * from infor2 where infor1id="+Infor1Id+" order by xuhao,id";
				OleDbDataAdapter myda=new OleDbDataAdapter(str,Conn);
				myda.Fill(myds,"infor2");
				// A category without subcategories also hides them, so Data_Update then stores 0.
				if(myds.Tables["infor2"].Rows.Count>0)
				{
					Dl_infor2.DataSource=myds.Tables["infor2"].DefaultView;
					Dl_infor2.DataBind();
					Dl_infor2.Items.Insert(0,new ListItem("--请选择文章小类--","0"));
					LbTishi1.Visible=true;
					Dl_infor2.Visible=true;
				}else{
					LbTishi1.Visible=false;
					Dl_infor2.Visible=false;
				}
			}
			else
			{
				LbTishi1.Visible=false;
				Dl_infor2.Visible=false;
			}						
		}
		public void Infor1_Change(Object Src,EventArgs e)
		{
			Infor2_Bind();
		}			
		//判断字符串是不是数字组成
		public bool IsNum(String str)
		{
			if(str==""||str==null){return false;}
			String str1="0123456789";
			// Lowercasing leaves digits unchanged, so the result is the same as testing str
			// directly.
			String str2=str.ToLower();
			for(int i=0;i<str2.Length;i++)
			{
				if(str1.IndexOf(str2[i])==-1)
				{
					return false;
				}
			}
			return true;
		}
			
	}
}
