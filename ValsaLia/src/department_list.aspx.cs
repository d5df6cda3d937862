/*
 * Lists and edits a department tree stored in pa_department, where each row keeps its parent_id,
 * its depth in list_level and its ancestor chain in parent_ids as comma-wrapped ids such as
 * ",1,5,". A first GET walks the tree depth-first from parent 0 and builds an option list and
 * editable table rows as strings for the page markup. Postbacks dispatch on the form field act to
 * save names and order, delete, bulk delete or move departments, and the add button runs Data_Add.
 * After writing, these close the connection, log the action and end the response with a script
 * that reloads the page, which rebuilds the tree.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace ValsaLia
{
	public class department_list : System.Web.UI.Page
	{
		protected TextBox Add_Name;
		protected TextBox Add_Xuhao;
		protected Label LblErr;

		/// <summary>
		/// layer, Wr and prefix are shared by every recursive _show_department call; each row
		/// resets them before use and recurses only after its HTML is emitted, so nested calls
		/// overwriting them do no harm.
		/// </summary>
		Int32 layer;

		string user;
		string str1;
		string prefix;
		string Wr;
		string fprefix;
		string domain;

		/// <summary>
		/// Page_Load and Data_Add open and close this; the helper methods expect it already open.
		/// </summary>
		OleDbConnection conn;

		/// <summary>
		/// Option list for the parent and target pickers; Str_DepartmentList holds the table rows.
		/// Both are built only on a first, non-postback load.
		/// </summary>
		protected string DepartmentList;
		protected string Str_DepartmentList;
		protected void Page_Load( object src , EventArgs e )
		{
			Master_Valicate mastercheck = new Master_Valicate();
			mastercheck.Master_Check();
			user = mastercheck._UserName;
			str1 = mastercheck._LC;
			domain = ( string )mastercheck._Domain;
			Conn dataconn = new Conn();
			conn = dataconn.OleDbConn();
			// A DbType of 1 makes name literals in the UPDATE and INSERT statements carry an N
			// prefix (N'...'), SQL Server's form for a Unicode string literal.
			if ( ConfigurationManager.AppSettings ["DbType"].ToString () == "1" )
			{
				fprefix = "N";
			}
			if ( this.Page.IsPostBack )
			{
				conn.Open();
				string action = Request.Form ["act"];
				if ( action != null )
				{
					switch ( action )
					{
						case "transfer" :
							_transfer();
							break;
						case "del" :
							departmentdelete();
							break;
						case "pdelete" :
							pdelete();
							break;
					}
				}
				// update is tested outside the switch. It and the other handlers end the response
				// themselves, so the Close below runs only when act is missing or unknown, or
				// update found no ids.
				if ( action == "update" )
				{
					_update();
				}
				conn.Close();
			}
			else
			{
				DepartmentList = "";
				Str_DepartmentList = "";
				conn.Open();
				// Parent 0 selects the top-level departments; recursion writes each subtree
				// directly after its parent row.
				_show_department( 0 );
				conn.Close();
			}
		}

		private void _show_department( int parent_id )
		{
			string onclick = "";
			string childIds = "" , hasChild = "" , imgFolder = "folder_2" , dStyle = "" , isfinal = "0";
			string sql = "select id,parent_id,name,xuhao,list_level from pa_department where parent_id=" + parent_id + " order by xuhao,id";
			OleDbCommand cmd = new OleDbCommand( sql , conn );
			OleDbDataReader dr = cmd.ExecuteReader();

			while ( dr.Read() )
			{
				// got_child returns every descendant for the client-side ShowObjs toggle;
				// get_final returns only direct children, and a non-empty result is what makes the
				// row a folder.
				childIds = this.got_child( dr["id"].ToString() );
				hasChild = this.get_final( dr["id"].ToString() );
				onclick = "onclick=\"ShowObjs('" + childIds + "','" + hasChild + "')\"";
				if ( hasChild != "" )
				{
					isfinal = "1";
					imgFolder = "folder_2";
				}
				else
				{
					imgFolder = "file";
					onclick = "";
					isfinal = "0";
				}
				Wr = "";
				prefix = "";
				// list_level 3 gives Wr of six &nbsp; (two steps) and prefix Wr plus "|-". Rows at
				// level 2 or deeper start hidden, so only top-level rows show until a folder is
				// clicked.
				layer = int.Parse( dr["list_level"].ToString() );
				for ( int i = 0; i < layer - 1; i++ )
				{
					Wr = Wr + "&nbsp;&nbsp;&nbsp;";
				}
				prefix = Wr;
				if ( layer >= 2 )
				{
					prefix = prefix + "|-";
					dStyle = " style='display:none' ";
				}
				else
				{
					dStyle = "";
				}
				DepartmentList = DepartmentList + "<option  value='" + dr["id"].ToString() +  "'>" + prefix + HttpContext.Current.Server.HtmlEncode(dr["name"].ToString()) + "</option>\r\n";
				// The Name$id and xuhao$id fields carry the row id in their names; _update reads
				// them back using the posted ids list.
				this.Str_DepartmentList = this.Str_DepartmentList + "<tr class='listitem'  id='tr_" + dr["id"].ToString() + "'" + dStyle + "><td class='tdstyle'><input type='hidden' value='" + isfinal + "' id='ck_" + dr["id"].ToString() + "'>" + ("<input type='checkbox' value='" + dr["id"].ToString() + "' id='CK' Name='CK'>" + dr["id"].ToString() + "</td><td class='tdstyle'>" + Wr + "<span id='span_" + dr["id"].ToString() + "' class='" + imgFolder + "' ") + ("" + onclick + ">&nbsp;</span><input type=textbox value=\"" + HttpContext.Current.Server.HtmlEncode(dr["name"].ToString()) + "\" size=30 maxlength='50' name='Name$" + dr["id"].ToString() + "' onblur=\"if(this.value=='')execCommand('undo')\"></td><td align=center class='tdstyle'><input type=textbox value=" + dr["xuhao"].ToString() + " size=3 name='xuhao$" + dr["id"].ToString() + "'><input type=hidden value=" + dr["id"].ToString() + " name=id></td>");
				// The name in the Set link sits in a JavaScript string inside an HTML attribute,
				// so it is JavaScript-escaped first and then HTML-encoded.
				this.Str_DepartmentList = this.Str_DepartmentList + "<td class='tdstyle' align='center'>" + ("<a href=\"javascript:Set('" + HttpContext.Current.Server.HtmlEncode(HttpUtility.JavaScriptStringEncode(dr["name"].ToString())) + "','" + dr["id"].ToString() + "')\">会员功能设置</a> ") + ("<a href=\"javascript:Del('" + dr["id"].ToString() + "')\">删除</a>" + "<input type='hidden' value='0' id='isfinal_" + dr["id"].ToString() + "'>") + "</td></tr>";
				if (hasChild != "")
				{
					// Recursion happens while this reader is still open, so children are emitted
					// right after their parent.
					this._show_department(int.Parse(dr["id"].ToString()));
				}
			}
			dr.Close();
		}

		private string got_child( string parentid )
		{
			string childid = "" , sql;
			OleDbCommand cmd;
			OleDbDataReader dr;
			// parent_ids wraps every ancestor in commas, so '%,5,%' matches rows that have 5
			// anywhere in their chain but not 15 or 51. Result is like "7,8,", or empty.
			sql = "select id from pa_department where [parent_ids] like '%," + parentid + ",%'";
			cmd = new OleDbCommand( sql , conn );
			dr = cmd.ExecuteReader();
			while ( dr.Read() )
			{
				childid = childid + dr["id"].ToString() + ",";
			}
			dr.Close();
			return childid;
		}

		private string get_final( string parentid )
		{
			string cid = "" , sql;
			OleDbCommand cmd;
			OleDbDataReader dr;
			sql = "select id from pa_department where [parent_id]=" + parentid + "";
			cmd = new OleDbCommand( sql , conn );
			dr = cmd.ExecuteReader();
			while ( dr.Read() )
			{
				cid = cid + dr["id"].ToString() + ",";
			}
			dr.Close();
			return cid;
		}

		private void _update()
		{
			string ids = Request.Form["ids"];
			if ( ids == null )
			{
				return;
			}
			OleDbCommand cmd;
			string sql;
			Log tg;
			// Entries whose id or order value is not all digits are skipped; commas are removed
			// from names and single quotes doubled before they enter the SQL literal.
			string [ ] array = ids.Split( new char[] { ',' } );
			for ( int i = 0; i < array.Length; i++ )
			{
				if ( !this.checkNum( array[ i ] ) || !this.checkNum( Request.Form[ "xuhao$" + array[i] ] ) )
				{
					continue;
				}
				sql = "update pa_department set name=" + fprefix + "'" + this.StrFormat( Request.Form[ "Name$" + array[i] ].Replace( "," , "" ) ) + ( "',xuhao=" + this.StrFormat( Request.Form[ "xuhao$" + array[i] ] ) + " where id=" + this.StrFormat( array[ i ] ) ) + "";
				cmd = new OleDbCommand( sql , conn );
				cmd.ExecuteNonQuery();
			}
			// Closed here because Response.End stops the request before Page_Load reaches its own
			// Close.
			conn.Close();
			tg = new Log();
			tg.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, user, "更新部门列表");
			Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
			Response.End();
		}

		protected void Data_Add( object sender , EventArgs e )
		{
			string depname;
			int depxuhao, pid , cnew;
			string parentids;
			depname = this.StrFormat( Add_Name.Text.Trim() );
			if ( depname == "" )
			{
				depname = "未设置";
			}
			depxuhao = 0;
			if ( this.checkNum( Add_Xuhao.Text.Trim() ) )
			{
				depxuhao = int.Parse( Add_Xuhao.Text.Trim() );
			}
			// Add_ParentId must parse as an integer; 0 or less adds a top-level department at
			// level 1 with empty parent_ids.
			pid = int.Parse( Request.Form [ "Add_ParentId" ] );
			cnew = 1;
			parentids = "";
			conn.Open();
			if ( pid > 0 )
			{
				OleDbCommand oldcomm;
				OleDbDataReader dr;
				string parentidd;
				parentidd = "select list_level,parent_ids from pa_department where id=" + pid + "";
				oldcomm = new OleDbCommand( parentidd , conn );
				dr = oldcomm.ExecuteReader();
				if ( dr.Read() )
				{
					cnew = int.Parse( dr["list_level"].ToString() ) + 1;
					// A parent 5 at level 2 with parent_ids ",1," gives level 3 and ",1,,5,",
					// which the Replace below turns into ",1,5,". If the parent row is missing,
					// level 1 and an empty chain remain.
					parentids = dr [ "parent_ids" ].ToString () + "," + pid + ",";
				}
				dr.Close();
			}
			parentids = parentids.Replace (",,", ",");
			string pidss;
			OleDbCommand comm;
			Log tg;
			// site_id is always inserted as 0.
			pidss = "Insert into pa_department(site_id,parent_id,name,xuhao,list_level,parent_ids) values(0," + pid + "," + fprefix + "'" + depname +"'," + depxuhao + "," + cnew + ",'" + parentids + "')";
			comm = new OleDbCommand( pidss , conn );
			comm.ExecuteNonQuery();
			conn.Close();
			tg = new Log();
			tg.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, user, "增加部门(" + depname + ")");
			Response.Write("<script type='text/javascript'>alert('增加成功!');location.href=location.href</script>");
			Response.End();
		}

		/// <summary>
		/// Removes one department but keeps its subtree: its members move to department 0, its
		/// descendants are detached by rebasing onto ",", then its row and its pa_member_tgset rows
		/// are deleted.
		/// </summary>
		private void adelete( int id )
		{
			string sql = "update pa_member set department_id=0 where department_id=" + id + "";
			OleDbCommand cmd;
			cmd = new OleDbCommand( sql , conn );
			cmd.ExecuteNonQuery();
			this._rebase_descendants( id , "," );
			sql = "delete from pa_department where id=" + id + "";
			cmd = new OleDbCommand( sql , conn );
			cmd.ExecuteNonQuery();
			sql = "delete from pa_member_tgset where department_id=" + id + "";
			cmd = new OleDbCommand( sql , conn );
			cmd.ExecuteNonQuery();
		}

		private void departmentdelete()
		{
			// A non-numeric delid falls back to 0.
			int delid = 0;
			if ( this.checkNum( Request.Form [ "delid" ] ) )
			{
				delid = int.Parse( Request.Form [ "delid" ] );
			}
			// The name logged is the one posted in that row's edit field.
			string delname = Request.Form [ "Name$" + delid + "" ];
			this.adelete( delid );
			conn.Close();
			Log tg = new Log();
			tg.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, user, "删除部门(" + delname + ")");
			Response.Write("<script type='text/javascript'>location.href=location.href</script>");
			Response.End();
		}

		private void pdelete()
		{
			string [ ] did;
			bool chkdel;
			// An empty ids value alerts and ends the response before anything is deleted.
			if ( Request.Form [ "ids" ] == "" )
			{
				Response.Write( "<script type='text/javascript'>alert('请选择要删除的部门!');location.href=location.href</script>" );
				Response.End();
			}
			did = Request.Form [ "ids" ].Split( new char[] { ',' } );
			for ( int i = 0; i < did.Length; i++ )
			{
				// Non-numeric entries are skipped; the rest are deleted one by one.
				chkdel = this.checkNum( did [ i ] );
				if ( chkdel )
				{
					this.adelete( int.Parse( did [ i ] ) );
				}
			}
			conn.Close();
			Log tg = new Log();
			tg.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, user, "批量删除部门");
			Response.Write("<script type='text/javascript'>location.href=location.href</script>");
			Response.End();
		}

		private void _transfer()
		{
			string listids , parentids;
			int tid , departmentlv;
			bool chkids;
			if ( Request.Form [ "todepartmentid" ] == "" )
			{
				chkids = false;
			}
			else
			{
				// Both the target and the selection must be non-empty.
				chkids = !(Request.Form["ids"] == "");
			}
			if ( !chkids )
			{
				Response.Write( "<script type='text/javascript'>alert('请选择要转移的部门!');location.href=location.href</script>" );
				Response.End();
			}
			tid = int.Parse( Request.Form [ "todepartmentid" ] );
			listids = Request.Form [ "ids" ];
			string[] array = listids.Split( new char[] { ',' } );
			string pidss;
			OleDbCommand comm;
			OleDbDataReader dr;
			pidss = "select  [parent_ids],[list_level] from pa_department where id=" + tid + "";
			comm = new OleDbCommand( pidss , conn );
			dr = comm.ExecuteReader();
			// Target 3 at level 2 with ",1," gives chain ",1,3," and level 3. A target with no
			// row, such as 0 for the top level, gives chain "0" and level 1.
			if ( dr.Read() )
			{
				parentids = dr [ "parent_ids" ].ToString() + "," + tid + ",";
				departmentlv = int.Parse( dr [ "list_level" ].ToString () ) + 1;
			}
			else
			{
				parentids = "0";
				departmentlv = 1;
			}
			dr.Close();
			parentids = parentids.Replace (",,",",");
			for ( int varlen = 0; varlen < array.Length; varlen++ )
			{
				// The level is written as a quoted literal.
				string sqlch = "update pa_department set [parent_id]=" + tid + ",[parent_ids]='" + parentids + "',[list_level]='" + departmentlv + "' where id=" + int.Parse( array[varlen] );
				comm = new OleDbCommand( sqlch , conn );
				comm.ExecuteNonQuery();
				// Moving 7 under 3 above gives descendants the prefix ",1,3,7,"; a chain "0"
				// contributes nothing, giving ",7,".
				this._rebase_descendants( int.Parse( array[varlen] ) , ( ( parentids == "0" ? "" : parentids ) + "," + int.Parse( array[varlen] ) + "," ).Replace( ",," , "," ) );
			}
			conn.Close();
			Log tg = new Log();
			tg.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, user, "部门转移");
			Response.Write("<script type='text/javascript'>alert('转移成功!');location.href=location.href</script>");
			Response.End();
		}

		/// <summary>
		/// Rewrites the chain of every row below id: everything up to and including ",id," is
		/// replaced by newPrefix, which ends with ",id," for a move or is "," to detach.
		/// </summary>
		private void _rebase_descendants( int id , string newPrefix )
		{
			string sql = "select id,[parent_ids] from pa_department where [parent_ids] like '%," + id + ",%'";
			DataTable dt = new DataTable();
			OleDbDataAdapter da = new OleDbDataAdapter( sql , conn );
			da.Fill( dt );
			foreach ( DataRow row in dt.Rows )
			{
				string pids = row["parent_ids"].ToString();
				// With id 7 and prefix ",1,3,7,", ",1,5,7,8," keeps "8," and becomes ",1,3,7,8,".
				// With prefix ",", a direct child's ",1,5," becomes ",", then empty.
				pids = ( newPrefix + pids.Substring( pids.IndexOf( "," + id + "," ) + ( "," + id + "," ).Length ) ).Replace( ",," , "," );
				if ( pids == "," )
				{
					pids = "";
				}
				// Level equals the number of ids in the chain plus one: ",1,3,7,8," splits into 6
				// parts, giving 5.
				int lv = pids == "" ? 1 : pids.Split( ',' ).Length - 1;
				// Only rows whose chain became empty, the former direct children when detaching,
				// are made top-level with parent_id 0; others keep their parent_id.
				sql = "update pa_department set " + ( pids == "" ? "parent_id=0," : "" ) + "list_level=" + lv + ",[parent_ids]='" + pids + "' where id=" + row["id"].ToString();
				OleDbCommand cmd = new OleDbCommand( sql , conn );
				cmd.ExecuteNonQuery();
			}
		}

		private string StrFormat( string strExpression )
		{
			if ( string.IsNullOrEmpty( strExpression ) )
			{
				return "";
			}
			// Single quotes are doubled so the value stays inside a SQL string literal; null or
			// empty input returns "".
			strExpression = strExpression.Replace( "'" , "''" );
			strExpression = strExpression.Replace("\"" , "\"");
			return strExpression;
		}

		/// <summary>
		/// True only for a non-empty string of ASCII digits 0-9; signs, spaces and decimal points
		/// give false.
		/// </summary>
		private bool checkNum( string str )
		{
			string charstr = "0123456789";
			if ( string.IsNullOrEmpty( str ) )
			{
				return false;
			}
			for ( int i = 0; i < str.Length; i++ )
			{
				if ( charstr.IndexOf( str [ i ] ) == -1 )
				{
					return false;
				}
			}
			return true;
		}
	}
}
