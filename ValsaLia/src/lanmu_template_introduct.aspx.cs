/*
 * Admin page for the introduction text and layout of one template row, chosen by the id query
 * value. After the login check, the first request loads the row into the text box, the layout
 * buttons and the width box. Data_Update reads the row into a DataSet and changes three columns.
 * An OleDbCommandBuilder then writes those columns back, after which the page alerts and reloads.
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
	public class lanmu_template_introduct : System.Web.UI.Page
	{
		public RadioButton Layout_1;
		public RadioButton Layout_2;
		public RadioButton Layout_3;
		public TextBox Content;
		public TextBox Template_Width;
		private string constr;
		public void Page_Load(Object src,EventArgs e)
		{
			//确认用户是否合法登陆
			Valicate chkuser=new Valicate();
			chkuser.Master_Check();
			if(!Page.IsPostBack)
			{
				Conn myconn=new Conn();						
				// constr is assigned only here, on the first request, so a postback handler cannot
				// rely on it.
				constr=myconn.Constr();

				Data_Bind();
			}
		}	
		public void Data_Bind()
		{
			int Template_Id=int.Parse(Request.QueryString["id"]);			
			string sqlstr="select * from template where Id="+Template_Id;
			OleDbConnection Conn=new OleDbConnection(constr);
			Conn.Open();
			OleDbCommand mycomm=new OleDbCommand(sqlstr,Conn);
			OleDbDataReader myread=mycomm.ExecuteReader();
			if(myread.Read()){				
				Content.Text=myread["introduct_content"].ToString();
				string LayoutStr=myread["layout"].ToString();				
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
			string ContentStr=Content.Text;
			int templateWidth=100;
			int Layout=0;
			// The first layout stores width 100, while the other two take the value in the width
			// box.
			if(Layout_3.Checked){
				Layout=2;
				templateWidth=int.Parse(Template_Width.Text);
			}
			if(Layout_2.Checked){
				Layout=1;
				templateWidth=int.Parse(Template_Width.Text);
			}
			
			string mysql="select * from  template  where id="+Template_Id;			
			// This builds its own connection string because constr is not set on a postback.
			OleDbConnection myconn=new OleDbConnection(new Conn().Constr());
			myconn.Open();
			
			DataSet myds=new DataSet();
			OleDbDataAdapter myda=new OleDbDataAdapter(mysql,myconn);			
			// The builder generates the UPDATE command that myda.Update runs for the changed row.
			OleDbCommandBuilder mycb=new OleDbCommandBuilder(myda);
			myda.Fill(myds,"table1");
			// If the row is missing, nothing is written, yet the success alert still appears.
			if(myds.Tables["table1"].Rows.Count>0)
			{
				DataRow myrow=myds.Tables["table1"].Rows[0];
				myrow["introduct_content"]=ContentStr;
				myrow["layout"]=Layout;
				myrow["template_width"]=templateWidth;
				myda.Update(myds,"table1");
			}
			myconn.Close();
			
			Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
			Response.End();
		}
			
		//判断字符串是不是数字组成
		public bool IsNum(String str)
		{
			if(str==""||str==null){return false;}
			String str1="0123456789";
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
