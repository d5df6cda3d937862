/*
 * Builds the option lists for a tag-generation page from an OleDb database, after calling
 * Master_Valicate's check. On first load it binds only the table list, filtered to the cookie's
 * site, and the site list. On postback the chosen table and site drive, in order, the site's
 * language, the matching models, the categories (collected as option markup in Sort_List) and the
 * sort choices. Each request opens one connection in TheCommand, runs its helpers, then closes it,
 * and the helpers rely on it being open.
 */
using System;
                            

namespace ValsaLia
{
	/// <summary>
	/// 标签生成 的摘要说明。
	/// </summary>
	public class get_tag : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox Show_Num;
		protected System.Web.UI.WebControls.TextBox Title_Num;
		protected System.Web.UI.WebControls.DropDownList D_Table;
		protected System.Web.UI.WebControls.DropDownList D_Model;
		protected System.Web.UI.WebControls.DropDownList D_Site;
		protected System.Web.UI.WebControls.DropDownList D_ShowType;
		protected System.Web.UI.WebControls.DropDownList D_NotShowType;
		protected System.Web.UI.WebControls.DropDownList D_SortStr;
		protected System.Web.UI.WebControls.DropDownList D_Style;

		/// <summary>
		/// Shared by every helper below; Page_Load opens it before calling them and closes it
		/// afterwards, so a helper called outside that window would find it closed.
		/// </summary>
		private System.Data.OleDb.OleDbConnection TheCommand;

		#region "参数声明"
		protected string TheTable;
		/// <summary>
		/// Built up by init_layout through concatenation; it starts null, which concatenation
		/// treats as an empty string.
		/// </summary>
		protected string Sort_List;
		protected string Sort_Id;
		protected string Zdy_Module_Open;
		protected int SiteId;
		string Theconstr ;
		#endregion

		protected void Page_Load(object src, System.EventArgs e)
		{
			Master_Valicate Master_Check =new Master_Valicate();
			Master_Check.Master_Check();
			// Read before the branch so first-load queries can filter by site; a missing SiteId
			// cookie or a non-numeric value throws here.
			SiteId= Int32.Parse(Request.Cookies["SiteId"].Value);
			if (!IsPostBack)
			{
				// The connection string is read from Conn on the server each time the connection
				// is opened.
				TheCommand=new System.Data.OleDb.OleDbConnection(new Conn().Constr());
				TheCommand.Open ();
				InitDatabind();
				init_site();
				TheCommand.Close ();
				
			}
			else
			{
				TheCommand=new System.Data.OleDb.OleDbConnection(new Conn().Constr());
				TheCommand.Open ();
				TheTable=(string)D_Table.SelectedItem.Value;
				// On postback the site dropdown replaces the cookie value, so language, categories
				// and models follow the chosen site.
				SiteId= Int32.Parse(D_Site.SelectedItem.Value);
				// Must run before init_module_relation, which filters models by this language.
				Theconstr=get_language(SiteId);
				init_module_relation(Theconstr,TheTable);
				// Passing 0 loads only categories whose parent_id is 0.
				init_layout((int)0);
				init_sortid(TheTable);
				TheCommand.Close ();
			}
		}

		#region "部分1"
		private void InitDatabind()
		{
			string qry_str;
			System.Data.DataSet my_ds;
			// site_ids is matched with commas on both sides, so site 5 matches ",5," but not
			// ",15," or ",51,".
			qry_str = "select thetable,table_name from pa_table where inlanmu=1 and site_ids like '%," + SiteId.ToString() + ",%' order by xuhao";
			my_ds = new System.Data.DataSet();
			System.Data.OleDb.OleDbDataAdapter my_copy =new System.Data.OleDb.OleDbDataAdapter(qry_str,TheCommand);
			my_copy.Fill(my_ds,"table1");
			D_Table.DataSource = my_ds.Tables["table1"].DefaultView;
			D_Table.DataBind(); 
			// Placeholder with value "0", the same value init_module_relation uses for its
			// placeholder.
			D_Table.Items.Insert(0,new System.Web.UI.WebControls.ListItem ("---请选择模型对应表---","0"));
		}

		private void init_site()
		{

			string qry_str;
			qry_str = "select sitename,id from pa_site where id<>" + SiteId + " order by xuhao";
			System.Data.DataSet my_ds =new System.Data.DataSet();
			System.Data.OleDb.OleDbDataAdapter my_copy =new System.Data.OleDb.OleDbDataAdapter(qry_str,TheCommand);
			my_copy.Fill(my_ds,"tb");
			D_Site.DataSource=my_ds.Tables["tb"].DefaultView; 
			D_Site.DataBind();
			// The query leaves out the current site, so it is put back at index 0 under its own id
			// and becomes the default choice.
			D_Site.Items.Insert(0,new System.Web.UI.WebControls.ListItem ("当前站点",SiteId.ToString()));
		}
		#endregion

		#region "自定义过程"
		private string get_language(int language)
		{
			string sqlquery="select [language] from pa_site where id="+language;
			System.Data.OleDb.OleDbCommand mysqlquery =new System.Data.OleDb.OleDbCommand(sqlquery,TheCommand);
			System.Data.OleDb.OleDbDataReader mydata_reader=mysqlquery.ExecuteReader();
			string the_language;
            // With no matching site, an alert script is written and the response is ended instead
            // of returning a language.
            if (mydata_reader.Read())
            {
                the_language = mydata_reader["language"].ToString();
            }
            else
            {
                Response.Write("<script>alert('无效站点id');history.back()</script>");
                Response.End();
                the_language = "";
            }
			mydata_reader.Close ();
			return the_language;
		}
		private void init_layout(int p_id)
		{
			string sqlstr;
			// OleDb binds ? placeholders by position, so the single ? gets the value added below
			// whatever its name; parent_id and site_id are joined into the text directly.
			sqlstr="select id,sort_level,sort_name,final_sort from pa_sort where parent_id=" + p_id + " and thetable=? and site_id=" + SiteId + " order by xuhao,id";
			System.Data.OleDb.OleDbCommand mysqlcommand =new System.Data.OleDb.OleDbCommand (sqlstr,TheCommand);
			mysqlcommand.Parameters.AddWithValue("@thetable",(object)TheTable ?? "");
			System.Data.OleDb.OleDbDataReader mydata_reader=mysqlcommand.ExecuteReader();
			while(mydata_reader.Read()) 
			{
				// Each row adds one option line with the id as value and sort_name as the shown
				// text, both inserted into the markup as they are.
				this.Sort_List  = this.Sort_List  + "<option value='" + mydata_reader["id"].ToString() + "'>" +mydata_reader["sort_name"].ToString()+ "</option>\r\n";
			}
			mydata_reader.Close ();
		}
		private void init_module_relation(string language,string thetable)
		{
			 string sqlstr,the_value,the_name;
			System.Data.DataSet mydata_set=new System.Data.DataSet();
			// The nav query is the default; the type query string chooses the model type, and a
			// missing or unknown type returns without binding D_Model.
			sqlstr="select * from pa_model where [language] in(?,'all') and thetable=? and thetype='nav' and hasfile=1 order by xuhao";
			the_value=Request.QueryString["type"];
			if(the_value==null)
			{
				return;
			}
			if(the_value=="sublanmu")
			{
				the_name="---请选择子栏目模型---";
				sqlstr="select * from pa_model where [language] in(?,'all') and thetable=? and thetype='sublanmu' and hasfile=1 order by xuhao";
			}
			else if(the_value=="nav")
			{
				the_name="---请选择导航模型---";
			}
			else if(the_value=="module")
			{
				the_name="---请选择模块模型---";
				sqlstr="select * from pa_model where [language] in(?,'all') and thetable=? and thetype='module' and hasfile=1 order by xuhao";
			}
			else
			{
				return;
			}

			System.Data.OleDb.OleDbDataAdapter mycommand=new System.Data.OleDb.OleDbDataAdapter(sqlstr,TheCommand);
			// The two values must be added in the order of the ? marks: language first, then
			// thetable.
			mycommand.SelectCommand.Parameters.AddWithValue("@language",(object)language ?? "");
			mycommand.SelectCommand.Parameters.AddWithValue("@thetable",(object)thetable ?? "");
			mycommand.Fill(mydata_set,"table1");
			D_Model.DataSource=mydata_set.Tables["table1"].DefaultView;
			D_Model.DataBind();
			D_Model.Items.Insert(0,new System.Web.UI.WebControls.ListItem  (the_name,"0"));
		}
		private void init_sortid(string thetable)
		{
			string sql;
			System.Data.OleDb.OleDbCommand mysqlcommand;
			System.Data.OleDb.OleDbDataReader mydata_reader;
			sql="select [field],[field_name] from pa_field where thetable=? and sortitem=1 order by xuhao";
			mysqlcommand =new System.Data.OleDb.OleDbCommand(sql,TheCommand);
			mysqlcommand.Parameters.AddWithValue("@thetable",(object)thetable ?? "");
			mydata_reader=mysqlcommand.ExecuteReader();
			// Cleared first so that rebuilding the list on each postback does not add duplicates.
			D_SortStr.Items.Clear ();
			D_SortStr.Items.Add(new System.Web.UI.WebControls.ListItem("默认排序",""));
			while(mydata_reader.Read()) 
			{
				// Each sortable field gives two entries, a descending one and an ascending one,
				// whose values are the field name followed by " desc" or " asc".
				D_SortStr.Items.Add(new System.Web.UI.WebControls.ListItem("按"+mydata_reader["field_name"].ToString() + "↓",mydata_reader["field"].ToString() + " desc"));
				D_SortStr.Items.Add(new System.Web.UI.WebControls.ListItem("按"+mydata_reader["field_name"].ToString() + "↑",mydata_reader["field"].ToString() + " asc"));
			}
			// Fixed sort choices come after the table-specific fields.
			D_SortStr.Items.Add(new System.Web.UI.WebControls.ListItem("按ID↓","id desc"));
			D_SortStr.Items.Add(new System.Web.UI.WebControls.ListItem("按ID↑","id asc"));
			D_SortStr.Items.Add(new System.Web.UI.WebControls.ListItem("按点击量↓","clicks desc"));
			D_SortStr.Items.Add(new System.Web.UI.WebControls.ListItem("按下载量↓","downloads desc"));
			D_SortStr.Items.Add(new System.Web.UI.WebControls.ListItem("按评论量↓","comments desc"));
			mydata_reader.Close ();
		}
		/// <summary>
		/// Returns true only for a non-empty string made entirely of the characters 0 to 9; "123"
		/// gives true, while "-1" and "1.5" give false.
		/// </summary>
		bool check_str_number(string number)
		{
			if (number == null || number == "")
				return false;

			string str;
			int i;
			string str_ok;

			str_ok="0123456789";
			str = number.ToLower();   //转换为小写


			for (i=0;i<str.Length ;i++) 
			{
				if (str_ok.IndexOf(str.Substring(i,1))==-1) 
					return false;
			}

			return true;

		}
		/// <summary>
		/// Cuts the string to at most 250 characters, so a 300-character input returns its first
		/// 250; a null input throws.
		/// </summary>
		private string canting(string str) 
		{
			int num ;
			string str1;
			num=250;
			if (str.Length>num)
				str1 = str.Substring(0,num);
			else
				str1 = str;

			return str1 ;
		}
		#endregion
	}
}
