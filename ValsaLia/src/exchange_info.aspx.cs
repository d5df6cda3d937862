/*
 * Shows one record from pa_exchange, picked by the id query string, and lets the user save its
 * send state, operator and reply. Page_Load checks access, opens the connection that every method
 * shares, and on the first request copies the row into fields and controls. While reading it,
 * GetUrl runs further queries on that connection; it calls LoadSite, which sets sitePath, and then
 * BuildUrl, which reads it. Update_Data writes the edits back, logs them and reloads the page.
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
	public class exchange_info : System.Web.UI.Page
	{
		protected DropDownList SendState;
		protected TextBox TbChargeName;
		protected TextBox TBizhu;
		protected string TheTitle, Num, PayPoint, TheDate, Name, Tel, Email, Address,PostCode,Url;
		OleDbConnection conn;
		
		private string
			sitePath,
			siteHtml,
			exchangeId,
			userName;
		
		
		/// <summary>
		/// Runs on every request, including postbacks, so exchangeId, userName and conn are ready
		/// before Update_Data. Controls are filled only on the first load, so posted values are not
		/// overwritten.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			Master_Valicate master = new Master_Valicate();
			master.Master_Check();
			exchangeId=(string)Request.QueryString["id"];
			userName=master._UserName;
			Conn connFactory = new Conn();
			conn = connFactory.OleDbConn();
			if (!Page.IsPostBack)
			{
				
				// A missing or non-numeric id leaves the fields null and the controls empty.
				if (IsNumber(exchangeId))
				{
					
					conn.Open();
					
					#region
					string sql = "select * from pa_exchange where id=" + int.Parse(exchangeId) +
					                     "";
					OleDbCommand cmd = new OleDbCommand(sql, conn);
					OleDbDataReader reader = cmd.ExecuteReader();
					if(reader.Read())
					{
						TheDate = reader["thedate"].ToString();
						Name = reader["name"].ToString();
						Tel = reader["tel"].ToString();
						Email = reader["email"].ToString();
						Address = reader["address"].ToString();
						PostCode = reader["postcode"].ToString();
						PayPoint = reader["paypoint"].ToString();
						TBizhu.Text = reader["replay"].ToString();
						// If no item has the stored sendstate value, FindByValue returns null,
						// IndexOf gives -1 and the selection is cleared.
						SendState.SelectedIndex=SendState.Items.IndexOf(SendState.Items.FindByValue(reader["sendstate"].ToString()));
						// A record with no operator yet shows the current user's name.
						if(reader["operator"].ToString()=="")
						{
							TbChargeName.Text =userName;
						}
						else
						{
							TbChargeName.Text =reader["operator"].ToString();
						}
						TheTitle = reader["title"].ToString();
						// The outer reader is still open on conn while GetUrl runs its own
						// queries.
						Url = GetUrl(reader["thetable"].ToString(),reader["detail_id"].ToString());
						Num = reader["num"].ToString();
					}
					#endregion
					conn.Close();
				}
				
			}
		}
		
		
		/// <summary>
		/// OleDb placeholders are positional, so the operator and reply parameters must be added in
		/// the order of the two ? marks.
		/// </summary>
		protected void Update_Data(Object src, EventArgs e)
		{
			
   
			string pp = TbChargeName.Text.Trim();
			string bz = TBizhu.Text;
			int sendstate=int.Parse(SendState.SelectedItem.Value);
			
			#region 
			string sql = "update pa_exchange set sendstate=" + sendstate + ",operator=?,replay=?" +
				" where id=" + int.Parse(exchangeId) + "";
			conn.Open();
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			cmd.Parameters.AddWithValue("@operator", pp ?? "");
			cmd.Parameters.AddWithValue("@replay", bz ?? "");
			cmd.ExecuteNonQuery();
			conn.Close();
			#endregion
			
			Log log = new Log();
			
			// The site id comes from the SiteId cookie.
			log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, userName, "兑换信息修改");
			// After the alert the script reloads the current URL, and Response.End stops any
			// further page output.
			Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
			Response.End();
			
		}
		
		/// <summary>
		/// Returns "" unless the table name is listed in pa_table and that table has a row with id
		/// cid.
		/// </summary>
		private string GetUrl(string table,string cid)
		{
			string url = "";
			int a=0;
			string sql="select id from pa_table where thetable=?";
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			cmd.Parameters.AddWithValue("@thetable", table ?? "");
			OleDbDataReader reader = cmd.ExecuteReader();
			if(reader .Read())
			{
				a=1;
			}
			reader.Close();
			if(a==1)
			{
				sql="select top 1 id,site_id,lanmu_id,sublanmu_id from "+table+" where id="+cid+"";
				cmd = new OleDbCommand(sql, conn);
				reader = cmd.ExecuteReader();
				if(reader .Read())
				{
					LoadSite(Int32.Parse(reader["site_id"].ToString()));
					url=BuildUrl(sitePath,reader["lanmu_id"].ToString(),reader["sublanmu_id"].ToString(),reader["id"].ToString());
				}
				reader.Close();
			}
			return url;
		}
		private string BuildUrl(string dostpath,string lanmu_id,string sublanmu_id,string proid)
		{
			string urlstring="";
			string getMenuId;
			// With sitePath "/shop/", lanmu 3, sublanmu 7 and id 12, this gives
			// "/shop/index.aspx?lanmuid=3&sublanmuid=7&id=12".
			getMenuId = dostpath+"index.aspx?lanmuid=" +lanmu_id + "&sublanmuid=" + sublanmu_id + "&id=" + proid + "";
			urlstring = getMenuId;
			return urlstring;
		}
		
		
		private void LoadSite(int siteId)   
		{
			sitePath = "/";
			string sql = "select [directory],[domain],[html] from pa_site where id=" +siteId + "";
			
			OleDbCommand db = new OleDbCommand(sql, conn);
			OleDbDataReader reader = (OleDbDataReader)db.ExecuteReader();
			if(reader.Read())
			{
				string directory = reader["directory"].ToString();
				string domain = reader["domain"].ToString();
				if(domain=="")
				{
					if(directory=="")
					{
						sitePath = "/";
					}
					else
					{
						sitePath = "/" + directory + "/";
					}
				}
				else
				{
					sitePath = "http://"+domain.Replace("http://","")+"/";
					if(directory!="")
					{
						sitePath = sitePath + directory + "/";
					}
				}
				siteHtml = reader["html"].ToString();    
			}
			else
			{
				siteHtml="0";
				sitePath="";
				Response.Write("<script type='text/javascript'>alert('无效的siteid!');history.back();</script>");
				Response.End();
			}
			reader.Close();
		}
		
		/// <summary>
		/// Accepts only the ASCII digits 0 to 9, so null, "", "-5" and "12a" all return false.
		/// </summary>
		private bool IsNumber(string intVal)
		{
			string intstr = "0123456789";
			if(string.IsNullOrEmpty(intVal))
			{
				return false;  
			}
			else
			{
				for(int i=0; i< intVal.Length; i++)
				{
					if ( intstr.IndexOf(intVal.ToLower()[i]) == -1 )
					{
						return false;    
					}
				}

				return true;    
			}
		}
		}
}
