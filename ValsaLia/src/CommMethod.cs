/*
 * Deletes content records and members from an OLE DB database, along with their dependent rows and
 * files on disk, and stores replies. Each instance keeps one connection, made in the constructor
 * or set through _conn, plus the site id and HTTP context captured at construction. The data
 * methods never open or close that connection, so callers call Open first and Close afterward.
 * Delete_Data removes a record's static page and title picture through Del_Html before deleting
 * the row and its related rows. Delete_Member removes or reassigns a user's rows, calls
 * Delete_Data for each row they own in tables flagged in pa_table, and deletes the member last.
 */
using System.Data.OleDb;
using System;
using System.Data;
using System.Web;
using System.IO;

namespace ValsaLia
{
	public class CommMethod
	{
		 /// <summary>
		 /// Used only by Add_Reply, as the site_id of the new reply row.
		 /// </summary>
		 private int Site_Id;
		 private OleDbConnection conn;
		 private HttpContext HttpContext;
		 
		 public CommMethod(int SiteId) 
		 {
		   Conn Conn = new Conn();
		   conn = Conn.OleDbConn() ;
		   Site_Id = SiteId;
		   // Captured once for the MapPath calls in Del_Html, Del_File and Delete_Member, so the
		   // instance must be built while a request is running.
		   HttpContext = HttpContext.Current;
		 }

		 /// <summary>
		 /// Write-only, and it replaces the connection made in the constructor without closing that
		 /// one.
		 /// </summary>
		 public OleDbConnection _conn
		 {
			 set 
			 {
				 conn = value;
			 }
		 }

		 public void Open()
		 {
			 conn.Open();
		 }

		 public void Close()
		 {
			 conn.Close();
		 }

		 public  void Delete_Data(string TheTable,int Detail_Id)
		 {
			 // Runs before the delete because Del_Html reads the file paths from the row that is
			 // about to go.
			 Del_Html(TheTable,Detail_Id);
			 
			 // The table name is quoted because it cannot be passed as a parameter, and Detail_Id
			 // is an int, so it is concatenated as a plain number.
			 string QuotedTable = Quote_Table(TheTable);
			 string SQLStr = "delete from " + QuotedTable + " where id=" + Detail_Id;
			 OleDbCommand cmd = new OleDbCommand(SQLStr,conn);
			 cmd.ExecuteNonQuery();
			 
			 // Rows in the same table that point to this one through source_id are removed too.
			 SQLStr = "delete from " + QuotedTable + " where source_id=" + Detail_Id;
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.ExecuteNonQuery();
			 
			 // Attached files are kept, and setting detail_id to -1 detaches them from the deleted
			 // record.
			 SQLStr = "update pa_file set detail_id=-1 where detail_id=" + Detail_Id + " and thetable=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@thetable", TheTable);
			 cmd.ExecuteNonQuery();
			 
			 // Each listed table is matched on both detail_id and thetable, so rows with the same
			 // id that belong to another content table stay.
			 string AllTable = "pa_comments,pa_mood,pa_sign,pa_reply,pa_issue,pa_favourites,pa_issuedata,pa_signdata,pa_replydata,pa_pushdata,pa_alldata";
			 string[] ERP_split = AllTable.Split(',');
			 int i;
			 for(i=0;i<ERP_split.Length;i++)
			 {
			   if(ERP_split[i] != "")
			   {
				 SQLStr = "delete from " + ERP_split[i] + " where detail_id=" + Detail_Id + " and thetable=?";
				 cmd = new OleDbCommand(SQLStr,conn);
				 cmd.Parameters.AddWithValue("@thetable", TheTable);
				 cmd.ExecuteNonQuery();
			   }
			 }
		 }

		 private string Quote_Table(string TheTable)
		 {
			 OleDbCommandBuilder builder = new OleDbCommandBuilder();
			 return builder.QuoteIdentifier(TheTable, conn);
		 }

		 private void Del_Html(string TheTable,int Id)
		 {
		     string SQLStr = "select site_dir,static_dir,static_file,titlepic from " + Quote_Table(TheTable) + " where id=" + Id;
			 OleDbCommand cmd = new OleDbCommand(SQLStr,conn);
			 OleDbDataReader dr = cmd.ExecuteReader();
			 if(dr.Read())
			 {
				string FilePath = dr["static_file"].ToString();
			    // For example, site_dir "a", static_dir "news", an empty static_file and Id 7 give
			    // "/a/news/7.html".
			    FilePath = "/" + dr["site_dir"].ToString() + "/" + dr["static_dir"].ToString() + "/" + (FilePath == "" ? Id+".html" : FilePath);
				FilePath   =   HttpContext.Server.MapPath(FilePath);
			    if (System.IO.File.Exists(FilePath))
			    {
					System.IO.File.Delete(FilePath);
			    }
				// The title picture goes through Del_File, which applies its own path checks.
				Del_File(dr["titlepic"].ToString());
			 }
			 dr.Close();
		 }

		 private void Del_File(string FilePath)
		 {
			 // Only deletes a non-empty path that starts with /e/upload/ and contains neither a
			 // colon nor "..". For example, "/e/upload/a.jpg" qualifies but "c:/e/upload/a.jpg"
			 // does not.
			 if(FilePath != "" && FilePath.IndexOf(":") < 0 && FilePath.IndexOf("/e/upload/") == 0 && FilePath.IndexOf("..") < 0)
			 {
				// Paths containing /zdy/ are left on disk.
				if(FilePath.IndexOf("/zdy/") < 0)
				{
					FilePath   =   HttpContext.Server.MapPath(FilePath);
					if (System.IO.File.Exists(FilePath))
					{
					   System.IO.File.Delete(FilePath);
					}
				}
			 }
		 }

		 public void Delete_Member(string D_UserName)
		 {
		   // "admin" in any letter case is never deleted. For other users, replies and work
		   // records are reassigned to admin rather than removed.
		   if(D_UserName.ToLower() != "admin")
		   {
		     string SQLStr = "delete from pa_msg_inbox where receiver=?";
			 OleDbCommand cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
			 
			 SQLStr = "delete from pa_msg_outbox where sender=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
			 
			 SQLStr = "delete from pa_friends where owner=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
			 
			 SQLStr = "delete from pa_friends where friend_username=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
			 
			 SQLStr = "delete from pa_friends_sort where owner=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
			 
			 SQLStr = "delete from pa_spcfbk where space_owner=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
			 
			 SQLStr = "update pa_reply set username='admin' where username=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
			 
			 SQLStr = "update pa_replydata set reply_username='admin' where reply_username=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
			 
			 SQLStr = "delete from pa_favourites where username=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
			 
			 SQLStr = "delete from pa_sign where username=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
			 
			 SQLStr = "update pa_work_node set work_username='admin' where work_username=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
			 
			 SQLStr = "update pa_issuedata set work_username='admin' where work_username=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
			 
			 // Removes the user's upload folder and everything inside it.
			 string mpath   =   HttpContext.Server.MapPath("/e/space/upload/"+D_UserName+"/");
			 if(System.IO.Directory.Exists(mpath))
			 {
				System.IO.Directory.Delete(mpath,true);
			 }
			 
			 // Mid stays 0 when no member row matches, and then the permission, tgset and file
			 // steps are skipped.
			 int Mid=0;
		     SQLStr = "select id from pa_member where username=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 OleDbDataReader dr = cmd.ExecuteReader();
			 if(dr.Read())
			 {
				Mid = int.Parse(dr["id"].ToString());
			 }
			 dr.Close();
		     if(Mid != 0)
			 {
				SQLStr = "delete from pa_adminpermission where uid=" + Mid;
				cmd = new OleDbCommand(SQLStr,conn);
				cmd.ExecuteNonQuery();
			 
				SQLStr = "delete from pa_member_tgset where uid=" + Mid + " and mtype_id=0 and department_id=0";
				cmd = new OleDbCommand(SQLStr,conn);
				cmd.ExecuteNonQuery();
			 
				SQLStr = "update pa_file set detail_id=-1 where detail_id=" + Mid + " and thetable='pa_member'";
				cmd = new OleDbCommand(SQLStr,conn);
				cmd.ExecuteNonQuery();
			 }
			 // Built with a leading comma, so ",news,photo" splits into "", "news" and "photo",
			 // and the empty entry is skipped below.
			 string AllTable = "";
		     SQLStr = "select thetable from pa_table where user_delete_same=1";
			 cmd = new OleDbCommand(SQLStr,conn);
			 dr = cmd.ExecuteReader();
			 while(dr.Read())
			 {
				AllTable = AllTable + "," + dr["thetable"].ToString();
			 }
			 dr.Close();
			 string[] AT = AllTable.Split(',');
			 int i;
			 for(i=0;i<AT.Length;i++)
			 {
				if(AT[i] != "")
				{
		           // Each flagged table must have username and id columns, and every matching row
		           // is then deleted through Delete_Data.
		           SQLStr = "select id from " + Quote_Table(AT[i]) + " where username=?";
			       cmd = new OleDbCommand(SQLStr,conn);
			       cmd.Parameters.AddWithValue("@username", D_UserName);
			       dr = cmd.ExecuteReader();
			       while(dr.Read())
			       {
				     Delete_Data(AT[i],int.Parse(dr["id"].ToString()));
			       }
			       dr.Close();
				}
			 }
			 // The member row goes last, after the lookup of its id.
			 SQLStr = "delete from pa_member where username=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@username", D_UserName);
			 cmd.ExecuteNonQuery();
		   }
		 }
		 
		 public void Add_Reply(string TheTable,int Detail_Id,string Content,string UserName)
		 {
			 DateTime nowTime = DateTime.Now;
			 // Clears reply_state on the feedback row with this id and on the matching
			 // pa_replydata rows before the reply is added.
			 string SQLStr = "update feedback set reply_state=0 where id=" + Detail_Id;
			 OleDbCommand cmd = new OleDbCommand(SQLStr,conn);
			 cmd.ExecuteNonQuery();
			 
			 SQLStr = "update pa_replydata set reply_state=0 where detail_id=" + Detail_Id + " and thetable=?";
			 cmd = new OleDbCommand(SQLStr,conn);
			 cmd.Parameters.AddWithValue("@thetable", TheTable);
			 cmd.ExecuteNonQuery();
			 
			 DataSet ds;
             OleDbDataAdapter adapter;
             OleDbCommandBuilder builder;
			 DataRow myrow;
			 
			 // Fetches at most one row to give the adapter the table's schema, so the command
			 // builder can generate the INSERT. Update then writes only the new row.
			 SQLStr = "select top 1 * from pa_reply";
             ds = new DataSet();
             adapter = new OleDbDataAdapter(SQLStr, conn);
             builder = new OleDbCommandBuilder(adapter);
			 adapter.Fill(ds, "reply");
			 myrow = ds.Tables["reply"].NewRow();
			 myrow["site_id"] = Site_Id;
			 myrow["detail_id"] = Detail_Id;
			 myrow["thetable"] = TheTable;
			 myrow["reply"] = Content;
			 myrow["username"] = UserName;
			 myrow["thedate"] = nowTime;
			 ds.Tables["reply"].Rows.Add(myrow);
			 adapter.Update(ds, "reply");
		 }
		 
	}
}
