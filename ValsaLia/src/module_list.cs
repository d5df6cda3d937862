/*
 * Serves an admin page that lists, adds, edits and deletes the modules attached to a column or
 * sub-column, using OLE DB queries built as strings. Page_Load reads the site id cookie and query
 * values, then binds the list on first load or dispatches on the posted "act" field on post-back.
 * Edits and deletes may regenerate user-control files under /e/zdytag/module, and Build_Module
 * then rebuilds static pages when the site's html flag is "1". The shared Conn is opened and
 * closed by the entry points, so helpers that query it expect it to be open already.
 */
using System;
using System.Data;
using System.Configuration;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.IO;

namespace ValsaLia
{
	public class module_list : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Repeater Modulelist;
		protected System.Web.UI.WebControls.Label LblErr;
		protected System.Web.UI.WebControls.Label LanmuId;
		protected System.Web.UI.WebControls.Label SubLanmuId;
		protected System.Web.UI.WebControls.Label Lb_static;
		protected System.Web.UI.WebControls.TextBox AddXuhao;
		protected System.Web.UI.WebControls.TextBox Add_Name;
		protected System.Web.UI.WebControls.DropDownList Add_Type;
		/// <summary>
		/// Shared connection created in Page_Load. Bind_DataBase, Add_Type_Bind, DModule,
		/// Build_Module and the tag helpers all read through it without opening it.
		/// </summary>
		OleDbConnection Conn;
		protected string Type;
		protected string Sublanmu_Site;
		/// <summary>
		/// Row count from the last Bind_DataBase, exposed to the page markup.
		/// </summary>
		protected int ModuleCounts;
		protected int IsZt;
		int cSiteId;
		int lanmuid;
		int Purview;
		/// <summary>
		/// Site-level "html" value loaded by Get_Site. Build_Module only rebuilds pages when it
		/// equals "1".
		/// </summary>
		string html;
		string Site_Dir;
		string Language;
		string Lb_error;
		string Log_User;
		string UserGroup;
		string UserDomain;
		/// <summary>
		/// Stays null unless DbType is "1". C# concatenates null as an empty string, so the insert
		/// and update SQL then get no prefix before the name's opening quote.
		/// </summary>
		string Modulelist_level;
		protected void Page_Load(object src, System.EventArgs e)
		{
			Master_Valicate Masters=new Master_Valicate();
			Masters.Master_Check();
			Log_User=Masters._UserName;
			UserGroup=Masters._LC;
			UserDomain=Masters._Domain;
			// Needs the SiteId cookie to hold digits. The value scopes the type list and is
			// written into new modules.
			cSiteId=int.Parse(Request.Cookies["SiteId"].Value);
			if(IsNum(Request.QueryString["lanmuid"]))
			{
				lanmuid=int.Parse(Request.QueryString["lanmuid"]);
			}
			else
			{
				lanmuid=0;
			}
			if(Request.QueryString["iszt"]=="1")
			{
				IsZt=1;
			}
			else
			{
				IsZt=0;
			}
			if (ConfigurationManager.AppSettings["DbType"].ToString() == "1")
			{
				Modulelist_level=@"N";
			}
			Conn conn=new Conn();
			Conn=conn.OleDbConn();
			if (! Page.IsPostBack)
			{
				Conn.Open();
				if(Request.Cookies["master_modulelist"] != null)   
				{
					// Runs only when the master_modulelist cookie exists. If the check fails, the
					// site id becomes 0, so Add_Type_Bind looks for ",0," in site_ids.
					if(!Check_LC())
					{
						cSiteId=0;
					}
				}
				Bind_DataBase();
				Add_Type_Bind(Add_Type);
				Conn.Close();
			}
            else
			{
				Lb_error="";
				// Reset on each post-back. Build_Module lowers it to 0 if a page build throws, and
				// the value goes into the log entry.
				Purview=1;
				LblErr.Text="";
				string act=Request.Form["act"];
				switch(act)
				{
					case "update":
						Data_Update();
						break;
					case "del":
						Data_Del();
						break;
					case "pdelete":
						Data_Pdel();
						break;
					default:
						break;
				}
			}
		}
		
		
		/// <summary>
		/// Needs Conn open. A numeric sublanmuid selects the sub-column branch, and lanmuid is only
		/// consulted otherwise. In both branches the add box is prefilled with count+1, so with 3
		/// modules listed it shows 4.
		/// </summary>
		private void Bind_DataBase()
		{
			if(IsNum(Request.QueryString["sublanmuid"]))   
			{
				Type="子栏目";
				SubLanmuId.Text=Request.QueryString["sublanmuid"];
				int ID=int.Parse(Request.QueryString["sublanmuid"]);
				string strsql="select parent_ids from pa_sublanmu where id=" + ID;
				OleDbCommand cmd=new OleDbCommand(strsql,Conn);
				OleDbDataReader dr=cmd.ExecuteReader();
				if(dr.Read())   
				{
					// Passes the stored ancestor chain plus this id, so parent_ids "0,5" and id 12
					// give "0,5,12" for the breadcrumb.
					Bind_Sublanmu_Site(lanmuid, dr["parent_ids"].ToString() + "," + ID);
				}
				dr.Close();
				strsql="select * from pa_module where sublanmu_id=" +ID+ " order by xuhao";
				DataSet ds=new DataSet();
				OleDbDataAdapter adCommand=new OleDbDataAdapter (strsql,Conn);
				
				adCommand.Fill(ds,"tb");
				ModuleCounts=ds.Tables["tb"].Rows.Count;
				Modulelist.DataSource=ds.Tables["tb"].DefaultView;
				Modulelist.DataBind();
				AddXuhao.Text=(ds.Tables["tb"].Rows.Count+1).ToString();
			}
			else
			{
				if(!IsNum(Request.QueryString["lanmuid"]))
				{
					// Response.End stops the request here, so the lines after this branch do not
					// run with an invalid id.
					Response.Write("<script type='text/javascript'>alert('无效lanmuid');history.back()</script>");
					Response.End();
				}
				else
				{
					Type="栏目";
					SubLanmuId.Text="0";
					int ID=int.Parse(Request.QueryString["lanmuid"]);
					string strsql="select * from pa_module where lanmu_id=" + ID + " and sublanmu_id=0 order by xuhao";
					DataSet ds=new DataSet();
					OleDbDataAdapter adCommand=new OleDbDataAdapter (strsql,Conn);
					
					adCommand.Fill(ds,"tb");
					ModuleCounts=ds.Tables["tb"].Rows.Count;
					Modulelist.DataSource=ds.Tables["tb"].DefaultView;
					Modulelist.DataBind();
					AddXuhao.Text=(ds.Tables["tb"].Rows.Count+1).ToString();
				}
			}
		}
		
		private void Add_Type_Bind(DropDownList DL_Type)
		{
			// Matches site ids stored as a comma-wrapped list. Wrapping the id in commas means
			// site 1 does not match ",11,".
			string strsql="select thetable,table_name from pa_table where inlanmu=1 and site_ids like '%," + cSiteId + ",%' order by xuhao";
			OleDbCommand cmd=new OleDbCommand(strsql,Conn);
			OleDbDataReader dr=cmd.ExecuteReader();
			while(dr.Read())
			{
				DL_Type.Items.Add(new ListItem(dr["table_name"].ToString(),dr["thetable"].ToString()));
			}
			dr.Close();
		}
		
		/// <summary>
		/// Appends " &amp;gt; name" to Sublanmu_Site for each numeric id in the list that has a
		/// pa_sublanmu row, in list order. Non-numeric pieces and ids with no row add nothing.
		/// </summary>
		private void Bind_Sublanmu_Site(int LanmuId,string SubId)
		{
			if(SubId!="0")
			{
				string[] arr_SubId=SubId.Split(',');
				for(int i=0;i<arr_SubId.Length;i++)
				{
					if(IsNum(arr_SubId[i]))
					{
						string strsql="select name,lanmu_id,lanmu_dir,zdy_url,parent_dir,sublanmu_dir,permissions from pa_sublanmu where id=" + int.Parse(arr_SubId[i]);
						OleDbCommand cmd=new OleDbCommand(strsql,Conn);
						OleDbDataReader dr=cmd.ExecuteReader();
						if(dr.Read())
						{
							Sublanmu_Site += " &gt; " + dr["name"].ToString();
						}
						dr.Close();
					}
				}
			}
		}
		
		
		/// <summary>
		/// Has an event-handler signature, unlike the other actions, which are reached through the
		/// "act" switch. It uses SubLanmuId.Text, which binding set to the sub-column id or "0".
		/// </summary>
		protected void Data_Add(object sender,System.EventArgs e)
		{
			LblErr.Text="";
			int Sublanmu_Id=int.Parse(SubLanmuId.Text);
			int Zt_Id=0;
			// make_sqlsafe doubles single quotes because the name goes inside a quoted SQL
			// literal.
			string Name=make_sqlsafe(Add_Name.Text.Trim());
			string Thetable=make_sqlsafe(Add_Type.SelectedItem.Value);
			if(Name == "")
			{
				LblErr.Text="<font color=#ff0000>错误:</font>请填写模块名称";
			}
			else
			{
				int Xuhao;
				if(!IsNum(AddXuhao.Text))
				{
					Xuhao=0;
				}
				else
				{
					Xuhao=int.Parse(AddXuhao.Text);
				}
				if(IsZt == 1)
				{
					// For a topic (iszt=1), the lanmuid query value is stored as zt_id, and
					// lanmu_id also receives it.
					Zt_Id=lanmuid;
				}
				string strsql="insert into pa_module(data_siteid,zt_id,lanmu_id,sublanmu_id,name,thetable,xuhao,show,clean_container,title_num,show_num,layout,width,height) values(" + cSiteId +"," + Zt_Id + "," + lanmuid + "," + Sublanmu_Id + "," + Modulelist_level + "'" + Name + "','" +Thetable+"'," +Xuhao+",1,0,50,5,0,'100%','')";
				Conn.Open();
				OleDbCommand cmd=new OleDbCommand(strsql,Conn);
				cmd.ExecuteNonQuery();
				Conn.Close();
				
				Log SaveLog=new Log();
				SaveLog.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"add",Purview,Log_User,@"增加模块：" + Name + @"(所属栏目：" + Request.QueryString["lanmuname"] + @")"+Lb_error);
				
				Add_Name.Text="";
				LblErr.Text=@"<font color=green>模块“" + Name + @"”增加成功!</font>";
				Conn.Open();
				Bind_DataBase();
				Conn.Close();
			}
		}
		
		/// <summary>
		/// Walks the repeater rows kept from the earlier binding and updates only those whose id is
		/// in the posted "ids" list.
		/// </summary>
		protected void Data_Update()
		{
			string Strsql;
			OleDbCommand cmd;
			OleDbDataReader dr;
			int Id;
			int Xuhao;
			string Name="";
			string Thetable="";
			int Show;
			Conn.Open();
			// Wrapping in commas lets IndexOf match whole ids. "5,15" becomes ",5,15,", so ",5,"
			// matches and ",1," does not.
			string Request_Ids=","+Request.Form["ids"] + ",";
			for(int i=0;i<=Modulelist.Items.Count-1;i++)
			{
				Id=int.Parse(((Label)Modulelist.Items[i].FindControl("Id")).Text);
				if(Request_Ids.IndexOf(","+Id+"," )>=0)   
				{
					TextBox tb_name=(TextBox)Modulelist.Items[i].FindControl("tb_name");
					Name=make_sqlsafe(tb_name.Text.Trim());
					ListItem Thetable_Item=((DropDownList)Modulelist.Items[i].FindControl("DL_Type")).SelectedItem;
					Thetable=make_sqlsafe(Thetable_Item.Value);
					Show=int.Parse(((DropDownList)Modulelist.Items[i].FindControl("DL_Show")).SelectedItem.Value);
					if(Name=="")
					{
						LblErr.Text="<font color=#ff0000>错误：</font>请填写名称";
						// An empty name stops the loop here. Rows processed earlier have already
						// been written.
						return;
					}
					else
					{
						TextBox tb_xuhao=(TextBox)Modulelist.Items[i].FindControl("tb_xuhao");
						if(!IsNum(tb_xuhao.Text))
						{
							Xuhao=0;
						}
						else
						{
							Xuhao=int.Parse(tb_xuhao.Text);
						}
						
						Strsql="update pa_module set name=" + Modulelist_level + "'" + Name + @"',thetable='" + Thetable + @"',xuhao="+ Xuhao +",show=" + Show+" where id="+Id;
						cmd=new OleDbCommand(Strsql,Conn);
						cmd.ExecuteNonQuery();
						// When a module has custom-tag output enabled, its .ascx file is
						// regenerated right after its row changes.
						Strsql="select zdy_tag from pa_module where zdy_tag_open=1 and id=" + Id;
						
						cmd=new OleDbCommand(Strsql,Conn);
						dr=cmd.ExecuteReader();
						if(dr.Read())
						{
							CreateZdyTagFile(dr["zdy_tag"].ToString(),Id.ToString());
						}
						dr.Close();
					}
				}
			}
			Build_Module();
			Conn.Close();
			
			Log SaveLog=new Log();
			SaveLog.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"edit",Purview,Log_User,@"更新模块列表(所属栏目：" + Request.QueryString["lanmuname"]+ @")"+Lb_error);
			// Reloads the page through script. Response.End then stops the page lifecycle.
			Response.Write("<script type='text/javascript'>alert('更新成功!');location.href=location.href</script>");
			Response.End();
		}
		
		/// <summary>
		/// Reads template.ascx, puts the processed tag content in place of {pa:ReplaceContent}, and
		/// writes the result to module/{id}.ascx with UTF-8, overwriting any existing file.
		/// </summary>
		private void CreateZdyTagFile(string filecontent,string Moduleid)
		{
			string filepath;
			System.Text.Encoding code = System.Text.Encoding.GetEncoding("UTF-8");	
			//读取
			filepath=Server.MapPath("/e/zdytag/template.ascx");
			System.IO.FileStream fs=new System.IO.FileStream(filepath, FileMode.Open, FileAccess.Read);
			System.IO.StreamReader sr=new System.IO.StreamReader(fs,code);
			string strLine=sr.ReadToEnd();
			sr.Close();
			//模块替换
			string pattern=@"{pa:model}(?<siteid>\d+),(?<modelid>\d+),(?<sortid>\d+),(?<sqlcondition>[^{}]*),(?<ztid>\d+),(?<sqlsort>[^{},]*),(?<target>[^{},]*),(?<shownum>\d+),(?<titlenum>\d+),(?<picwidth>\d+),(?<picheight>\d+){/pa:model}";
			// The escapes run before the {pa:model} tags are expanded. The "<%" and runat in the
			// controls Get_M_Content emits therefore stay intact, while those typed directly into
			// the content are turned into "&lt;%", "data-runat=" and a plain comment.
			filecontent = Regex.Replace(Regex.Replace(filecontent.Replace("<%", "&lt;%"), @"runat\s*=", "data-runat=", RegexOptions.IgnoreCase), @"<!--\s*#", "<!-- ", RegexOptions.IgnoreCase);
			filecontent=Parse_Moudule(filecontent,pattern,Moduleid);
			
			//生成文件
			strLine=strLine.Replace("{pa:ReplaceContent}",filecontent);
			filepath=Server.MapPath("/e/zdytag/module/" + Moduleid + ".ascx");
			fs=new System.IO.FileStream(filepath, FileMode.Create, FileAccess.Write);		
			System.IO.StreamWriter sw = new System.IO.StreamWriter(fs,code);
			sw.Write(strLine);
			sw.Flush();
			sw.Close();
			fs.Close();
		}
		
		/// <summary>
		/// Each pass builds a regex from the matched tag text and replaces only its first
		/// occurrence. The counter i numbers the generated controls, so three tags yield M_0, M_1
		/// and M_2.
		/// </summary>
		private string Parse_Moudule(string filecontent,string pattern,string Moduleid)
		{
			MatchCollection MMatches=Regex.Matches(filecontent,pattern,RegexOptions.IgnoreCase);
			int i=0;
			foreach(Match match_m in MMatches)
			{
				Regex re=new Regex ( match_m.Value );
				filecontent=re.Replace(filecontent,Get_M_Content(Moduleid,i.ToString(),match_m.Groups["siteid"].Value,match_m.Groups["modelid"].Value,match_m.Groups["sortid"].Value,match_m.Groups["sqlcondition"].Value,match_m.Groups["ztid"].Value,match_m.Groups["sqlsort"].Value,match_m.Groups["target"].Value,match_m.Groups["shownum"].Value,match_m.Groups["titlenum"].Value,match_m.Groups["picwidth"].Value,match_m.Groups["picheight"].Value),1);
				i++;
			}
			return filecontent;
		}
		
		/// <summary>
		/// Returns "" when modelid is not numeric or has no pa_model row, which removes that tag
		/// from the output. Otherwise it returns a Register directive plus a control element. With
		/// module 7 and index 1, the element gets TagName M_1 and ModuleId "7_1".
		/// </summary>
		private string Get_M_Content(string Moduleid,string Index,string siteid,string modelid,string sortid,string sqlcondition,string ztid,string sqlsort,string target,string shownum,string titlenum,string picwidth,string picheight)
		{
			string strResult="";
			if(IsNum(modelid))
			{
				string strsql="select thetable from pa_model where id=" + int.Parse(modelid);
				OleDbCommand cmd=new OleDbCommand(strsql,Conn);
				OleDbDataReader dr=cmd.ExecuteReader();
				if (dr.Read())
				{
					strResult="<% @ Register TagPrefix=\"ascx\" TagName=\"M_" + Index + "\" src=\"/e/zdymodel/" + dr["thetable"].ToString() + "/module/" + modelid + ".ascx\"%>";
					if(!IsNum(sortid))
					{
						sortid="0";
					}
					// Numeric fields such as shownum need no check here because the tag pattern
					// only captured digits for them. sqlcondition and sqlsort are inserted as
					// captured.
					strResult+="<ascx:M_"+Index+" runat=\"server\" TagSiteId="+siteid+" SiteId="+cSiteId.ToString()+" ZdyTag=1 ModuleId=\""+Moduleid+"_"+Index+"\" TagTable=\""+dr["thetable"].ToString()+"\" TagSortId="+ sortid +" SqlOrder=\"order by "+sqlsort+"\" SqlCondition=\""+Replace_Symbol(sqlcondition)+"\" ShowNum="+shownum+" TagZtId="+ztid+" TitleNum="+titlenum+" TitlePicWidth="+picwidth+" TitlePicHeight="+ picheight +" TheTarget=\""+target+"\"/>";
				}
				dr.Close();
			}
			
			return strResult;
		}
		
		/// <summary>
		/// The tag pattern forbids braces in sqlcondition, so special characters arrive as
		/// slash-delimited tokens. Each Replace maps one token back to its character, in the order
		/// listed.
		/// </summary>
		private string Replace_Symbol(string str)
		{
			str=str.Replace("/fxg/","\\");
			str=str.Replace("/xh/","*");
			str=str.Replace("/jh/","+");
			str=str.Replace("/wh/","?");
			str=str.Replace("/my/","$");
			str=str.Replace("/lykh/","(");
			str=str.Replace("/rykh/",")");
			str=str.Replace("/lfkh/","[");
			str=str.Replace("/rfkh/","]");
			str=str.Replace("/ldkh/","{");
			str=str.Replace("/rdkh/","}");
			return str;
		}
		
		/// <summary>
		/// Needs Conn open. Removes the row, then the module's generated tag file if there is one.
		/// </summary>
		protected void DModule(int Id)
		{
			string Strsql="delete from pa_module where id=" +Id;
			OleDbCommand cmd=new OleDbCommand(Strsql,Conn);
			cmd.ExecuteNonQuery();
			string filepath=Server.MapPath("/e/zdytag/module/" + Id.ToString()+".ascx");
			bool FileExists=System.IO.File.Exists(filepath);
			if(FileExists)
			{
				System.IO.File.Delete(filepath);
			}
		}
		
		private void Data_Del()
		{
			int Id=0;
			// IsNum accepts only digit strings, so a single id is expected here. Anything else
			// leaves Id at 0 and triggers the alert.
			if(IsNum(Request.Form["ids"]))
			{
				Id=int.Parse(Request.Form["ids"]);
			}
			if(Id == 0)
			{
				Conn.Close();
				Response.Write("<script type='text/javascript'>alert('无效id!');location.href=location.href</script>");
				Response.End();
			}
			string DelName=Request.Form["delname"];
			Conn.Open();
			DModule(Id);
			Build_Module();
			Conn.Close();
			Log SaveLog=new Log();
			SaveLog.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,Log_User,@"删除模块：" + DelName + @"(所属栏目：" + Request.QueryString["lanmuname"]+ @")");
			Response.Write("<script language=javascript>location.href=location.href;</script>");
			Response.End();
		}
		
		private void Data_Pdel()
		{
			// Only an empty string is caught here. Non-numeric pieces in the list are skipped one
			// by one in the loop below.
			if(Request.Form["ids"] =="")
			{
				Conn.Close();
				Response.Write("<script type='text/javascript'>alert('无效ids!');location.href=location.href</script>");
				Response.End();
			}
			string Request_Ids=Request.Form["ids"];
			string[] Ids=Request_Ids.Split(',');
			Conn.Open();
			for(int i=0;i<Ids.Length;i++)
			{
				if(IsNum(Ids[i]))
				{
					DModule(int.Parse(Ids[i]));
				}
			}
			Build_Module();
			Conn.Close();
			
			Log SaveLog=new Log();
			SaveLog.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,Log_User,@"批量删除模块(所属栏目：" + Request.QueryString["lanmuname"] + @")");
			Response.Write("<script language=javascript>location.href=location.href;</script>");
			Response.End();
		}
		
		/// <summary>
		/// Runs for each data row while Bind_DataBase calls DataBind, which is why Add_Type_Bind
		/// can use the already open connection. Hidden labels supply the stored values, and a value
		/// not in the list gives index -1, leaving nothing selected.
		/// </summary>
		protected void Data_Bound(Object sender,RepeaterItemEventArgs e)
		{
			if((e.Item.ItemType==ListItemType.Item || e.Item.ItemType==ListItemType.AlternatingItem))
			{
				Label Lb_type=(Label)e.Item.FindControl("Lb_type");
				Label Lb_show=(Label)e.Item.FindControl("Lb_show");
				string Str_Type=Lb_type.Text;
				string Str_Show=Lb_show.Text;
				DropDownList DL_Type=(DropDownList)e.Item.FindControl("DL_Type");
				DropDownList DL_Show=(DropDownList)e.Item.FindControl("DL_Show");
				Add_Type_Bind(DL_Type);
				DL_Type.SelectedIndex=DL_Type.Items.IndexOf(DL_Type.Items.FindByValue(Str_Type));
				DL_Show.SelectedIndex=DL_Show.Items.IndexOf(DL_Show.Items.FindByValue(Str_Show));
			}
		}
		
		/// <summary>
		/// Calls Get_Site first to load html. For a sub-column it rebuilds that sub-column and then
		/// its ancestors. Otherwise it rebuilds the column from pa_lanmu. Build failures are not
		/// thrown: they go into Lb_error and set Purview to 0.
		/// </summary>
		private void Build_Module()
		{
			string strsql;
			OleDbCommand cmd;
			OleDbDataReader dr;
			Get_Site(cSiteId);
			if(html!="1")
			{
				return;
			}
			string Parent_Ids="0";
			int List_Html=1;
			Build_Html Builder=new Build_Html();
			if(IsNum(Request.QueryString["sublanmuid"]))
			{
				int Id=int.Parse(Request.QueryString["sublanmuid"]);
				strsql="select id,site_dir,lanmu_dir,lanmu_id,lanmu_dir,parent_ids,parent_dir,sublanmu_dir,sublanmu_file,thetable,list_html from pa_sublanmu where id=" + Id;
				cmd=new OleDbCommand(strsql,Conn);
				dr=cmd.ExecuteReader();
				if(dr.Read())
				{
					Parent_Ids=dr["parent_ids"].ToString();
					if(dr["list_html"].ToString()=="0")
					{
						List_Html=0;
					}
					try
					{
						Builder.Build_SubLanmu(List_Html,cSiteId.ToString(),dr["site_dir"].ToString(),dr["lanmu_id"].ToString(),dr["lanmu_dir"].ToString(),dr["id"].ToString(),dr["parent_dir"].ToString(),dr["sublanmu_dir"].ToString(),dr["sublanmu_file"].ToString(),dr["thetable"].ToString(),0);
					}
					catch(Exception ex)
					{
						Lb_error="<br><span style='color:#ff0000'>生成子栏目文件失败：" + ex.Message + "</span>";
						Purview=0;
					}
				}
				dr.Close();
				Build_ParentSubLanmu_Module(Builder,Parent_Ids);
			}
			else
			{
				// On this branch lanmuid must be numeric, or int.Parse throws.
				int Lanmu_Id=int.Parse(Request.QueryString["lanmuid"]);
				strsql="select site_id,[html],site_dir,lanmu_dir,thetype from pa_lanmu where id=" + Lanmu_Id;
				cmd=new OleDbCommand(strsql,Conn);
				dr=cmd.ExecuteReader();
				if(dr.Read())
				{
					try
					{
						Builder.Build_Lanmu(int.Parse(dr["html"].ToString()),dr["site_id"].ToString(),dr["site_dir"].ToString(),dr["lanmu_dir"].ToString(),dr["thetype"].ToString(),Lanmu_Id.ToString());
					}
					catch(Exception ex)
					{
						Lb_error="<br><span style='color:#ff0000'>生成栏目文件失败：" + ex.Message + "</span>";
						Purview=0;
					}
				}
				dr.Close();
			}
		}
		
		/// <summary>
		/// Rebuilds the column page only when it has no visible column-level module. It then
		/// rebuilds each ancestor sub-column that passes the filters and has no visible module of
		/// its own. Exceptions here are ignored without a message.
		/// </summary>
		private void Build_ParentSubLanmu_Module(Build_Html Builder,string Sublanmuid)
		{
			string strsql;
			OleDbCommand cmd;
			OleDbDataReader dr;
			OleDbDataReader dr_module;
			int NoModule=1;
			int Lanmu_Id=0;
			if(IsNum(Request.QueryString["lanmuid"]))
			{
				Lanmu_Id=int.Parse(Request.QueryString["lanmuid"]);
			}
			strsql="select id from pa_module where lanmu_id=" + Lanmu_Id + " and show=1 and sublanmu_id=0";
			cmd=new OleDbCommand(strsql,Conn);
			dr=cmd.ExecuteReader();
			if(dr.Read())
			{
				NoModule=0;
			}
			dr.Close();
			if(NoModule == 1)
			{
				strsql="select site_id,site_dir,lanmu_dir,[html],thetype from pa_lanmu where id=" + Lanmu_Id;
				cmd=new OleDbCommand(strsql,Conn);
				dr=cmd.ExecuteReader();
				if(dr.Read())
				{
					try
					{
						Builder.Build_Lanmu(int.Parse(dr["html"].ToString()),dr["site_id"].ToString(),dr["site_dir"].ToString(),dr["lanmu_dir"].ToString(),dr["thetype"].ToString(),Lanmu_Id.ToString());
					}
					catch
					{
					}
				}
				dr.Close();
			}
			if(Sublanmuid=="0")
			{
				return;
			}
			// With parent_ids "0,5,9", ids 0, 5 and 9 are each tried. Only rows matching lanmu_id,
			// isfinal=0, empty thetable and show=1 are rebuilt.
			string[] Str_Result=Sublanmuid.Split(',');
			for(int i=0;i<Str_Result.Length;i++)
			{
				if(IsNum(Str_Result[i]))
				{
					strsql="select id,site_dir,lanmu_dir,lanmu_id,lanmu_dir,parent_dir,sublanmu_dir,sublanmu_file,thetable,list_html from pa_sublanmu where lanmu_id=" + Lanmu_Id + " and isfinal=0 and thetable='' and show=1 and id=" + Str_Result[i];
					cmd=new OleDbCommand(strsql,Conn);
					dr=cmd.ExecuteReader();
					if(dr.Read())
					{
						strsql="select id from pa_module where lanmu_id=" + Lanmu_Id + " and show=1 and sublanmu_id=" + Str_Result[i];
						cmd=new OleDbCommand(strsql,Conn);
						dr_module=cmd.ExecuteReader();
						if(!dr_module.Read())
						{
							int List_Html=1;
							if(dr["list_html"].ToString()=="0")
							{
								List_Html=0;
							}
							try
							{
								Builder.Build_SubLanmu(List_Html,cSiteId.ToString(),dr["site_dir"].ToString(),dr["lanmu_id"].ToString(),dr["lanmu_dir"].ToString(),dr["id"].ToString(),dr["parent_dir"].ToString(),dr["sublanmu_dir"].ToString(),dr["sublanmu_file"].ToString(),dr["thetable"].ToString(),0);
							}
							catch
							{
							}
						}
						dr_module.Close();
					}
					dr.Close();
				}
			}
		}
		
		private void Get_Site(int SiteId)
		{
			Site_Dir="/";
			string strsql="select [directory],[domain],[language],[html] from pa_site where id=" + SiteId;
			OleDbCommand cmd=new OleDbCommand(strsql,Conn);
			OleDbDataReader dr=cmd.ExecuteReader();
			if (dr.Read())
			{
				string Directory=dr["directory"].ToString();
				string Domain=dr["domain"].ToString();
				Language=dr["language"].ToString();
				html=dr["html"].ToString();
				if(Domain!="")
				{
					Site_Dir="http://"+Domain.Replace("http://","")+@"/";
				}
				if(Directory!="")
				{
					if(Domain=="")
					{
						Site_Dir=@"/" + Directory+@"/";
					}
					else
					{
						Site_Dir=Site_Dir+Directory+@"/";
					}
				}
				dr.Close();
			}
			else
			{
				Language="";
				html="0";
				dr.Close();
				Conn.Close();
				Response.Write("<script language=javascript>alert('无效的siteid!');location.href=location.href</script>");
				Response.End();
			}
		}
		
		/// <summary>
		/// An empty group passes. Otherwise the text after the first 'g' is split on 'u', and its
		/// first piece must equal the domain length minus that piece's length. For "xg3uy" the
		/// piece is "3", so it passes when UserDomain is 4 characters long.
		/// </summary>
		private bool Check_LC()
		{
			if(UserGroup=="")
			{
				return true;
			}
			string[] Arr_LC=UserGroup.Split('g');
			if(Arr_LC.Length<2)
			{
				return false;
			}
			Arr_LC=Arr_LC[1].Split('u');
			if(Arr_LC.Length<2)
			{
				return false;
			}
			if(Arr_LC[0]==(UserDomain.Length-Arr_LC[0].Length).ToString())
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns "" for null or empty input. Otherwise each single quote is doubled, so O'Neil
		/// becomes O''Neil.
		/// </summary>
		private string make_sqlsafe(string str)
		{
			if(string.IsNullOrEmpty(str))
			{
				return "";
			}
			str=str.Replace("'","''");
			return str;
		}
		
		/// <summary>
		/// Accepts only ASCII digits, with no sign, and rejects null or empty strings. Length is
		/// not limited, so a digit string larger than int passes here and the caller's int.Parse
		/// then throws OverflowException.
		/// </summary>
		private bool IsNum(string str)
		{
			if(string.IsNullOrEmpty(str))
			{
				return false;
			}
			string Nums="0123456789";
			for(int i=0;i<str.Length;i++)
			{
				if(Nums.IndexOf(str[i])==-1)
				{
					return false;
				}
			}
			return true;
		}
	}
}
