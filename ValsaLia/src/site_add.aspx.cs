/*
 * Adds and edits rows of the pa_site table, and for each site writes a small index.aspx into that
 * site's folder under the web root. Page_Load checks the master login on every request. On first
 * load it fills the language list and SiteList, and when an act query value is present it loads
 * the row named by the id query value into the form. Data_Add and Data_Update validate the form
 * and check that no other site has the same directory and domain pair. They then write the row and
 * call Send_Single_Site, which reads the Domain field they set. Every helper that queries uses the
 * MyConnection field, so its caller must open it first and close it afterwards.
 */
using System;
using System.Configuration;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Web.UI.WebControls;
using System.Xml;
namespace ValsaLia
{
	public class site_add : System.Web.UI.Page
	{
		protected Label Lb_Directory;
		protected Label Lb1;
		protected Label LblErr;
		protected TextBox Add_Site;
		protected TextBox Add_Directory;
		protected TextBox Add_Domain;
		protected TextBox Add_xuhao;
		protected DropDownList Add_Language;
		protected DropDownList Add_Html;
		protected Button BT1;
		protected Button BT2;

		protected void Page_Load(Object src, EventArgs e)
		{
			Conn MyConn = new Conn();
			// The connection object is created on every request, but it is opened only by the
			// first-load branch below and by the two handlers.
			MyConnection = (OleDbConnection)MyConn.OleDbConn();
			bool MyPostBack = this.Page.IsPostBack;
			Master_Valicate MyValicate = new Master_Valicate();
			// Runs before the postback test, so the login check covers both first loads and button
			// posts.
			MyValicate.Master_Check();
			if(!MyPostBack)
			{
				// Load_language does not query, but load_sites and Update_Get read through
				// MyConnection, so it must be open before they run.
				MyConnection.Open();
				Load_language();
				load_sites();
				if(Request.QueryString["act"]!=null)
				{
					Update_Get();
				}
				MyConnection.Close();
			}
			else
			{
				// Clears the message left by an earlier failed post before a handler may set a new
				// one.
				LblErr.Text = "";
			}
		}
		protected string PostType;
		protected string OldDirectory;
		protected string SiteList;
		protected string ShareSites;
		private OleDbConnection MyConnection;
		/// <summary>
		/// Assigned by Data_Add and Data_Update before they call Send_Single_Site, which reads it
		/// to decide whether to write anything.
		/// </summary>
		private string Domain;
		string License;
		private int id;
		/// <summary>
		/// Builds one option tag per site, ordered by xuhao, skipping the row whose id text equals
		/// the id query value. For example, with id=3 in the query, site 3 is left out. The
		/// comparison is on strings, so a query value of "03" would not match row 3.
		/// </summary>
		private void load_sites()
		{
			string MySql = "select id,sitename from pa_site order by xuhao";
			OleDbCommand MyCommand = new OleDbCommand(MySql, MyConnection);
			OleDbDataReader MyReader = MyCommand.ExecuteReader();
			SiteList = "";
			while(MyReader.Read())
			{
				if (Request.QueryString["id"] != MyReader["id"].ToString())
					SiteList += "<option value='" + MyReader["id"].ToString() + "'>" + MyReader["sitename"].ToString() + "</option>";
			}
			MyReader.Close();
		}

		void Update_Get()
		{
			OleDbCommand MyCommand;
			OleDbDataReader MyReader;

			id = 0;
			PostType = "";
			// The id must be a non-empty run of digits. Otherwise the browser is sent back and
			// Response.End stops the request before any query runs.
			if (Is_Num(Request.QueryString["id"]))
			{
				id = int.Parse(Request.QueryString["id"]);
				PostType = "edit";
			}
			else
			{
				Response.Write("<script language=javascript>history.back()</script>");
				Response.End();
			}
			string MySql;
			MySql = "select * from pa_site where id=" + id;
			MyCommand = new OleDbCommand(MySql, MyConnection);
			MyReader = MyCommand.ExecuteReader();
			if (MyReader.Read())
			{
				ShareSites=MyReader["share_sites"].ToString();
				Add_Site.Text = MyReader["sitename"].ToString();
				// If no list item has the stored value, FindByValue gives null and IndexOf gives
				// -1, so no item ends up matched.
				Add_Html.SelectedIndex = Add_Html.Items.IndexOf(Add_Html.Items.FindByValue(MyReader["html"].ToString()));
				Add_Language.SelectedIndex = Add_Language.Items.IndexOf(Add_Language.Items.FindByValue(MyReader["language"].ToString()));
				// Keeps the stored directory in the label, which carries it across the postback.
				// Data_Update compares it against the submitted directory to detect a rename.
				Lb_Directory.Text = MyReader["directory"].ToString();
				Add_Directory.Text = MyReader["directory"].ToString();
				Add_Domain.Text = MyReader["domain"].ToString();
				Add_xuhao.Text=MyReader["xuhao"].ToString();
			}
			MyReader.Close();
			// Only act=edit swaps the add button for the update button. Any other act value still
			// loads the row but leaves the add button showing.
			if (Request.QueryString["act"] == "edit")
			{
				BT1.Visible = false;
				BT2.Visible = true;
				Lb1.Text = "修改站点";
			}
		}

		/// <summary>
		/// Runs its checks in this order: site name required, directory made only of letters,
		/// digits and underscore, then the names e and bin rejected in any letter case. A clash
		/// with an existing site is checked last. An empty directory passes and maps to the web
		/// root.
		/// </summary>
		protected void Data_Add(Object sender, EventArgs e)
		{
			string Site;
			Site = Sql_Filter(Add_Site.Text.Trim());
			string Language;
			Language = Add_Language.SelectedItem.Value;
			string Directory;
			Directory = Sql_Filter(Add_Directory.Text.Trim());
			Domain = Sql_Filter(Add_Domain.Text.Trim().ToLower());
			int Html;
			Html = int.Parse(Add_Html.SelectedItem.Value);
			string SqlInsert = "";
			string ShareSites = Sql_Filter(Request.Form["share_sites"]);
			if (Site == "")
			{
				LblErr.Text = "<font color=#ff0000>错误：</font>请填写站点名称";
			}
			else if ((Directory != "") && !Is_Num_Az(Directory))
			{
				LblErr.Text = "<font color=#ff0000>错误：</font>站点目录只能由数字、字母和下划线组成";
			}
			else if ((Directory.ToLower()!="e") && (Directory.ToLower()!="bin"))
			{
				int _xuhao = 0;
				// The sort number falls back to 0 unless the text is all digits.
				if(Is_Num(Add_xuhao.Text))_xuhao=int.Parse(Add_xuhao.Text);
				if (Domain != "")
					Domain = Domain.ToLower().Replace("http://", "").Replace("/", "");
				OleDbCommand MyCommand;
				OleDbDataReader MyReader;
				// Uniqueness covers the directory and domain pair, so one directory may be reused
				// under a different domain.
				string MySql = "select id from pa_site where [directory]='" + Directory + "' and [domain]='" + Domain + "'";
				MyConnection.Open();
				MyCommand = new OleDbCommand(MySql, MyConnection);
				MyReader = MyCommand.ExecuteReader();
				if (MyReader.Read())
				{
					MyConnection.Close();
					LblErr.Text = "<font color=#ff0000>错误：</font>此目录已经存在,请重新设置站点目录";
				}
				else
				{
					MyReader.Close();
					SqlInsert = "Insert into pa_site(sitename,[language],[directory],[domain],[html],share_sites,xuhao) values('" + Site + "','" + Language + "','" + Directory + "','" + Domain + "'," + Html + ",'" + ShareSites + "'," + _xuhao + ")";
					MyCommand = new OleDbCommand(SqlInsert, MyConnection);
					MyCommand.ExecuteNonQuery();
					// Takes the highest id after the insert as the id of the new row.
					MySql = "select top 1 id from pa_site order by id desc";
					MyCommand = new OleDbCommand(MySql, MyConnection);
					MyReader = MyCommand.ExecuteReader();
					if (MyReader.Read())
					{
						Send_Single_Site(MyReader["id"].ToString(),Directory,Language);
					}
					MyReader.Close();
					MyConnection.Close();
					// Reloads the m_head frame and this page. Response.End then stops the rest of
					// the request.
					Response.Write("<script type=text/javascript>alert('提交成功!');parent.frames['m_head'].location.href=parent.frames['m_head'].location.href;location.href=location.href</script>");
					Response.End();
				}
			}
			else
			{
				LblErr.Text = "<font color=#ff0000>错误：</font>此目录已经存在,请重新设置站点目录";
			}
		}

		/// <summary>
		/// Unlike Data_Add, this handler does the duplicate check before the character check and
		/// the reserved-name check. It excludes its own row from the duplicate check. It writes the
		/// stub page before updating the row.
		/// </summary>
		protected void Data_Update(Object sender, EventArgs e)
		{
			int SiteId;
			string Site;
			string Language;
			string Directory;
			string Share_Site_Dir="";
			string ShareSites;
			int Html;
			int _xuhao=0;
			if(Is_Num(Request.QueryString["id"]))
			{
				SiteId = int.Parse(Request.QueryString["id"]);
			}
			else
			{
				SiteId = 0;
				Response.Write("<script type=text/javascript>alert('无效的id!');location.href='site_list.aspx';</script>");
				Response.End();
			}
			Site = Sql_Filter(Add_Site.Text.Trim());
			Language = Add_Language.SelectedItem.Value;
			// Left unfiltered here. Sql_Filter is applied where the value goes into the pa_site
			// statements.
			Directory = Add_Directory.Text.Trim();
			Domain = Sql_Filter(Add_Domain.Text.Trim().ToLower());
			ShareSites = Sql_Filter(Request.Form["share_sites"]);
			if (Domain != "")
			{
				Domain = Domain.ToLower().Replace("http://", "").Replace("/", "");
			}
			Html = Int32.Parse(Add_Html.SelectedItem.Value);
			if (Site == "")
			{
				LblErr.Text = "<font color=#ff0000>错误：</font>请填写站点名称";
				return;
			}
			OleDbCommand MyCommand;
			OleDbDataReader MyReader;
			string MySql;
			string SqlInsert;
			MyConnection.Open();
			MySql = "select id from pa_site where [directory]='" + Sql_Filter(Directory) + "' and [domain]='" + Domain + "' and id<>" + SiteId;
			MyCommand = new OleDbCommand(MySql, MyConnection);
			MyReader = MyCommand.ExecuteReader();
			if (MyReader.Read())
			{
				MyConnection.Close();
				LblErr.Text = "<font color=#ff0000>错误：</font>此目录已经存在,请重新设置站点目录";
				return;
			}
			MyReader.Close();
			if(Is_Num(Add_xuhao.Text))_xuhao=int.Parse(Add_xuhao.Text);
			if (Directory != "" && !Is_Num_Az(Directory))
			{
				LblErr.Text = "<font color=#ff0000>错误：</font>站点目录只能由数字、字母和下划线组成";
				return;
			}
			if (Directory.ToLower() == "e" || Directory.ToLower() == "bin")
			{
				MyConnection.Close();
				LblErr.Text = "<font color=#ff0000>错误：</font>此目录已经存在,请重新设置站点目录";
				return;
			}
			Send_Single_Site(SiteId.ToString(),Directory,Language);
			SqlInsert = "update  pa_site  set [sitename]='" + Site + "',[directory]='" + Sql_Filter(Directory) + "',[language]='" + Language + "',[domain]='" + Domain + "',[html]=" + Html + ",share_sites='" + ShareSites + "',xuhao=" + _xuhao + " where id=" + SiteId;
			MyCommand = new OleDbCommand(SqlInsert, MyConnection);
			MyCommand.ExecuteNonQuery();
			// A rename rewrites site_dir in pa_lanmu, in pa_sublanmu, and in every table named in
			// pa_table's thetable column.
			if (Lb_Directory.Text != Directory)
			{
				SqlInsert="update pa_lanmu set [site_dir]='" + Directory + "' where site_id="+SiteId;
				MyCommand = new OleDbCommand(SqlInsert, MyConnection);
				MyCommand.ExecuteNonQuery();

				SqlInsert="update pa_sublanmu set [site_dir]='" + Directory + "' where site_id="+SiteId;
				MyCommand = new OleDbCommand(SqlInsert, MyConnection);
				MyCommand.ExecuteNonQuery();

				Share_Site_Dir="";
				// Joins the table names into one comma-separated string, which is then split back
				// into a list.
				MySql="select thetable from pa_table";
				MyCommand = new OleDbCommand(MySql, MyConnection);
				MyReader = MyCommand.ExecuteReader();
				while(MyReader.Read())
				{
					if (Share_Site_Dir == "")
					{
						Share_Site_Dir+=MyReader["thetable"].ToString();
					}
					else
					{
						Share_Site_Dir+=","+MyReader["thetable"].ToString();
					}
				}
				string[] table;
				table=Share_Site_Dir.Split(',');
				for (int i = 0; i <table.Length; i++)
				{
					SqlInsert="update "+table[i]+" set [site_dir]='" + Directory + "' where site_id="+SiteId;
					MyCommand = new OleDbCommand(SqlInsert, MyConnection);
					MyCommand.ExecuteNonQuery();
				}
			}
			MyConnection.Close();

			// Reads the SiteId cookie. When html is 0 and the edited site is the one named there,
			// the site's static index.html is deleted if it exists.
			if(Html==0 && SiteId==int.Parse(Request.Cookies["SiteId"].Value))
			{
				string strPath;
				if (Directory != "")
				{
					strPath = "/" + Directory + "/index.html";
				}
				else
				{
					strPath = "/index.html";
				}
				strPath=Server.MapPath(strPath);
				if (System.IO.File.Exists(strPath) == true)
				{
					System.IO.File.Delete(strPath);
				}
			}

			string SName=Request.ServerVariables["SERVER_NAME"].ToLower();
			// parent.reset is called only when the domain is empty or equals the host serving this
			// request.
			if (Domain != "" && Domain != SName)
			{
				Response.Write("<script type=text/javascript>alert('提交成功!');location.href=location.href</script>");
			}
			else
			{
				Response.Write("<script type=text/javascript>alert('提交成功!');parent.reset(" + SiteId + "," + Html + ");location.href=location.href</script>");
			}
			Response.End();
		}
		/// <summary>
		/// Returns without writing when the Domain field is set and differs from the current host
		/// name. Otherwise it overwrites index.aspx in the site folder with a page that inherits
		/// ValsaLia.lanmu and calls Load_ValsaLia(siteId,0,0) in OnInit. The site folder is created
		/// first if it is missing.
		/// </summary>
		void Send_Single_Site(string SiteId,string Site_Dir,string Language)
		{
			string PageVaule;
			StreamWriter MyStreamWriter;
			FileStream MyFileStream;

			if(Domain!="" && Request.ServerVariables["SERVER_NAME"].ToLower()!=Domain.ToLower())
			{
				return;
			}
			PageVaule = "<% @ Page language=\"c#\" Inherits=\"ValsaLia.lanmu\"%>" + "\r\n";
			PageVaule = PageVaule + "<script Language=\"C#\" Runat=\"server\">" + "\r\n";
			PageVaule = PageVaule + "override protected void OnInit(EventArgs e)" + "\r\n" + "{" + "\r\n" + "Load_ValsaLia(" + SiteId + ",0,0);" + "\r\n";
			PageVaule = PageVaule + "}" + "\r\n" + "</script>";

			if(Site_Dir!="")
			{
				if(Directory.Exists(Server.MapPath("/"+Site_Dir))==false)
				{
					Directory.CreateDirectory(Server.MapPath("/" + Site_Dir));
				}
				Site_Dir="/"+Site_Dir+"/index.aspx";
			}
			else
			{
				Site_Dir="/index.aspx";
			}
			Site_Dir = Server.MapPath(Site_Dir);
			Encoding code = Encoding.GetEncoding("UTF-8");
			MyFileStream = new FileStream(Site_Dir, FileMode.Create, FileAccess.Write);
			MyStreamWriter = new StreamWriter(MyFileStream, code);
			// When Lic returns false the file is still created, but it is left empty.
			if(Lic())
			{
				MyStreamWriter.Write(PageVaule);
			}
			MyStreamWriter.Flush();
			MyStreamWriter.Close();
			MyFileStream.Close();

			// For any language other than zh-cn, the first call creates /e/js/<language>/ and
			// copies the top-level files of /e/js/zh-cn/ into it. Subfolders are not copied. Once
			// the folder exists, later calls copy nothing.
			if(Language!="zh-cn")
			{
				string OutTo;
				OutTo=Server.MapPath("/e/js/"+Language+"/");
				if(!Directory.Exists(OutTo))
				{
					Directory.CreateDirectory(OutTo);
					DirectoryInfo Into = new DirectoryInfo(Server.MapPath("/e/js/zh-cn/"));
					FileSystemInfo[] FilesInfo = Into.GetFileSystemInfos();
					for (int i = 0; i < FilesInfo.Length; i++)
					{
						FileSystemInfo MyInfo;
						MyInfo = FilesInfo[i];
						if(MyInfo is FileInfo)
						{
							File.Copy(MyInfo.FullName, System.IO.Path.Combine(OutTo,MyInfo.Name), false);
						}
					}
				}
			}
		}

		/// <summary>
		/// An empty License setting passes. Otherwise the check passes only when splitting on 'x'
		/// gives exactly two parts: "abcxdef" passes, while "axbxc" and "abc" fail.
		/// </summary>
		bool Lic()
		{
			License = ConfigurationManager.AppSettings["License"].ToString().Trim();
			if (License == "")
			{
				return true;
			}
			string[] Parts = License.Split('x');
			return Parts.Length == 2;
		}

		/// <summary>
		/// Expects a root element named Language whose child elements each carry name and value
		/// attributes. If the file is absent, the list stays empty. Setting XmlResolver to null
		/// stops external resources from being resolved while loading.
		/// </summary>
		void Load_language()
		{
			string XMLPath = "language.xml";
			XMLPath = Server.MapPath(XMLPath);
			if (File.Exists(XMLPath))
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(XMLPath);
				System.Xml.XmlNodeList stuList = doc.SelectSingleNode("Language").ChildNodes;
				foreach(XmlNode xn in stuList)
				{
					Add_Language.Items.Add(new ListItem(xn.Attributes["name"].Value,xn.Attributes["value"].Value));
				}
			}
		}
		/// <summary>
		/// Doubles each single quote, so O'Brien becomes O''Brien. Null or empty input returns "".
		/// </summary>
		string Sql_Filter(string str) {
			string result;
			if(!string.IsNullOrEmpty(str))
			{
				str=str.Replace("'","''");
				str=str.Replace("\"","\"");
				result=str;
			}
			else
			{
				result="";
			}
			return result;
		}
		/// <summary>
		/// True only for a non-empty string of ASCII digits: "42" passes, while "4a", "", "-1" and
		/// null fail.
		/// </summary>
		bool Is_Num(string str) {
			bool result;
			result=false;
			if(!string.IsNullOrEmpty(str))
			{
				String chars="0123456789";
				for(int i=0;i <str.Length;i++)
				{
					if(chars.IndexOf(str[i])==-1)
					{
						result=false;
						break;
					}
					result=true;
				}
			}
			return result;
		}
		/// <summary>
		/// Lowercases the input, then allows only ASCII letters, digits and underscore: "My_Site2"
		/// passes and "my-site" fails. Empty or null input returns false.
		/// </summary>
		bool Is_Num_Az(string str) {
			bool result;
			result=false;
			string chars;
			if(!string.IsNullOrEmpty(str))
			{
				chars="0123456789abcdefghijklmnopqrstuvwxyz_";
				string lower=str.ToLower();
				for(int i=0;i <lower.Length;i++)
				{
					if(chars.IndexOf(lower[i])==-1)
					{
						result=false;
						break;
					}
					result=true;
				}
			}
			return result;
		}
	}
}
