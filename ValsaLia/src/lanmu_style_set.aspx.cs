/*
 * Loads one pa_style record, picked by the numeric id in the query string, into text boxes for
 * navigation and module styles, then writes the edited values back. Page_Load checks the login,
 * reads the site id cookie and the display type, creates the connection, and fills the form
 * through Getdata only on the first request. On postback Data_Update reopens that connection and
 * either edits the loaded row or, when act is add, inserts a new row for the current site and
 * type. It then logs the action and writes a script reply.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;

namespace ValsaLia {
	//lanmu_style_set类继承Page类
	public class lanmu_style_set : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox Name;
		protected System.Web.UI.WebControls.TextBox ClassName;
		protected System.Web.UI.WebControls.TextBox Nav_box_style;
		protected System.Web.UI.WebControls.TextBox Nav_titlebox_style;
		protected System.Web.UI.WebControls.TextBox Nav_title_style;
		protected System.Web.UI.WebControls.TextBox Nav_more_style;
		protected System.Web.UI.WebControls.TextBox Nav_content_style;
		protected System.Web.UI.WebControls.TextBox Xuhao;
		protected System.Web.UI.WebControls.TextBox T_box_style;
		protected System.Web.UI.WebControls.TextBox T_box_1_style;
		protected System.Web.UI.WebControls.TextBox T_titlebox_style;
		protected System.Web.UI.WebControls.TextBox T_title_style;
		protected System.Web.UI.WebControls.TextBox T_more_style;
		protected System.Web.UI.WebControls.TextBox T_content_style;
		
		protected string Thetype;
		protected string TypeName;
		
		private OleDbConnection Conn;
		private int SiteId;
		private string UserName;//声明用户名变量
		
		//Page_Load消息
		protected void Page_Load(System.Object src, System.EventArgs e) {
			
			Master_Valicate MV = new Master_Valicate();//实例化Master_Valicate类
			MV.Master_Check();//调用Master_Check
			
			UserName = MV._UserName;//传值用户名
			// Throws if the SiteId cookie is missing or not an integer, so every later step can
			// rely on SiteId.
			SiteId = int.Parse(Request.Cookies["SiteId"].Value);
			

			//块显示类型
			if (!string.IsNullOrEmpty(Request.QueryString["type"])) {
				Thetype=Request.QueryString["type"];
			} else {
				Thetype="nav";
			}
			// Only the exact value "nav" gets the navigation label; any other type, such as
			// "module", gets the module label.
			if (Thetype=="nav") {
				TypeName="导航";
			} else {
				TypeName="模块";
			}
			
			// The connection is built on every request, postbacks included, because Data_Update
			// opens this same field.
			Conn CM = new Conn();
			Conn = CM.OleDbConn();
			
		//是否提交查询
			if (this.IsPostBack) {return;}
			
			Conn.Open();
			//以下写查询页的逻辑

			Getdata();
			Conn.Close();
			//查询逻辑结束
		}
		
		//Getdate数据绑定
		private void Getdata() {
			string ssql;
			bool Valid;//布尔型变量
			string act;//字符型变量
			OleDbDataReader RecorderSet;
			int id;//整型
			
			// IsNumeric rejects a missing id, so the int.Parse below only sees digits; an id
			// beyond the Int32 range would still throw.
			Valid = IsNumeric(Request.QueryString["id"]);
			if  (!Valid) {
				Response.Write("<script type='text/javascript'>history.back();</script>");
				Response.End();
			}
			
			act=Request.QueryString["act"];
			id=int.Parse(Request.QueryString["id"]);//since not null id found
			ssql="select * from pa_style where Id=" + id;
			OleDbCommand cmd=new OleDbCommand(ssql,Conn);
			RecorderSet=cmd.ExecuteReader();
			// No matching row leaves the boxes empty. In add mode the source row's values are
			// shown with only the name replaced, so the form starts as a copy.
			if(RecorderSet.Read()){
				//添加判断
				if (act=="add") {
					Name.Text = TypeName + "样式名";
				} else {
					Name.Text = RecorderSet["name"].ToString();
				}
			
				ClassName.Text = RecorderSet["classname"].ToString();
				Nav_box_style.Text=RecorderSet["nav_box_style"].ToString();
				Nav_titlebox_style.Text=RecorderSet["nav_titlebox_style"].ToString();
				Nav_title_style.Text=RecorderSet["nav_title_style"].ToString();
				Nav_more_style.Text=RecorderSet["nav_more_style"].ToString();
				Nav_content_style.Text=RecorderSet["nav_content_style"].ToString();
				
				T_box_style.Text=RecorderSet["module_box_style"].ToString();
				T_box_1_style.Text=RecorderSet["module_box_inner"].ToString();
				T_titlebox_style.Text=RecorderSet["module_titlebox_style"].ToString();
				T_title_style.Text=RecorderSet["module_title_style"].ToString();
				T_more_style.Text=RecorderSet["module_more_style"].ToString();
				T_content_style.Text=RecorderSet["module_content_style"].ToString();
				Xuhao.Text=RecorderSet["xuhao"].ToString();
			}
		}		
		
		//数据更新
		protected void Data_Update(Object src, EventArgs e) { 
			DataSet DS ;
			OleDbDataAdapter OleDataA;
			string ssql;
			DataRow DR;
			string act;
			int id;
			bool Valid;//布尔型变量
			
			act=Request.QueryString["act"];
			id=int.Parse(Request.QueryString["id"]);
			ssql="select * from pa_style where id="+id;
			
			Conn.Open();
			
			DS=new DataSet();
			OleDataA=new OleDbDataAdapter(ssql,Conn);
			// The command builder derives the insert and update commands that OleDataA.Update
			// needs from the select statement.
			OleDbCommandBuilder OleComBuild=new OleDbCommandBuilder(OleDataA);
			OleDataA.Fill(DS,"table1");
			// Valid is true when the id matched nothing, so saving happens only when the row
			// exists. The log entry and reply script still run either way.
			Valid = DS.Tables["table1"].Rows.Count<=0;
			if (!Valid) {
				if (act=="add") {
					DR=DS.Tables["table1"].NewRow();
					DR["site_id"]=SiteId;
					DR["thetype"]=Thetype;
				} else {
					DR=DS.Tables["table1"].Rows[0];
				}

				DR["name"]=Name.Text;
				DR["classname"]=ClassName.Text.Trim();

				DR["nav_box_style"]=NoHtml(Nav_box_style.Text.Trim());
				DR["nav_titlebox_style"]=NoHtml(Nav_titlebox_style.Text.Trim());
				DR["nav_title_style"]=NoHtml(Nav_title_style.Text.Trim());
				DR["nav_more_style"]=NoHtml(Nav_more_style.Text.Trim());
				DR["nav_content_style"]=NoHtml(Nav_content_style.Text.Trim());

				DR["module_box_style"]=NoHtml(T_box_style.Text.Trim());
				// Unlike the other style fields, this one is not trimmed before the length cut.
				DR["module_box_inner"]=NoHtml(T_box_1_style.Text);
				DR["module_titlebox_style"]=NoHtml(T_titlebox_style.Text.Trim());
				DR["module_title_style"]=NoHtml(T_title_style.Text.Trim());
				DR["module_more_style"]=NoHtml(T_more_style.Text.Trim());
				DR["module_content_style"]=NoHtml(T_content_style.Text.Trim());

				Valid = IsNumeric(Xuhao.Text);
				// Only an all-digit order value is stored; for example "12a" or an empty box
				// becomes 0.
				if (Valid) 
					DR["xuhao"]=Xuhao.Text;
				else
					DR["xuhao"]=0;

				// Only a new row is appended; in edit mode the existing row is changed in place,
				// so Update issues an update instead of an insert.
				Valid = act=="add";
				if (Valid) {
					DS.Tables["table1"].Rows.Add(DR);
				}

				OleDataA.Update(DS,"table1");
			}
			Conn.Close();
			
			switch (act) {
				case "add":
					Log MyLog1 = new Log();
					MyLog1.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, UserName, TypeName + "样式复制(" + Request.QueryString["name"] + ")");
					// The type is URL-encoded and then escaped for the JavaScript string literal.
					Response.Write("<script type='text/javascript'>alert('复制成功!');parent.location.href='lanmu_style_list.aspx?type="+ HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(Thetype)) +"'</script>");
					break;
				default:
					Log MyLog2 = new Log();
					MyLog2.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, TypeName + "样式设置(" + Request.QueryString["name"] + ")");
					Response.Write("<script type='text/javascript'>parent.postover('提交成功!');</script>");
					break;
			}
			Response.End();
		
		}
		/// <summary>
		/// Cuts the text to at most 250 characters; a 300-character value keeps its first 250,
		/// while shorter text is returned unchanged.
		/// </summary>
		private string NoHtml(string ContentStr) {
			int DefineLang = 250;
			string tempStr;
			if (ContentStr.Length>DefineLang) {
				tempStr=ContentStr.Substring(0,DefineLang);
			} else {
				tempStr = ContentStr;
			}
			return tempStr;
		}
		
		//布尔型判断是否是数值
		private bool IsNumeric(string sign) {
			if (string.IsNullOrEmpty(sign)) {return false;}
			string s="0123456789";
			int i=0;
			bool recv;
			// Each character must be one of the ten ASCII digits, so signs, spaces and decimal
			// points all return false.
			while(i<sign.Length) {
				recv=s.IndexOf(sign[i])==-1;
				if (recv) {return false;}
				i++;
			}
			return true;
		}
	}
	//End ValsaLia.lanmu_style_set
}
