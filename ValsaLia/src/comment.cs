/*
 * A user control that, when its page loads, reads from pa_webset the comment time limit and
 * maximum length configured for one site. Page_Load opens an OLE DB connection from Conn, runs the
 * lookup and closes it again. The lookup filters on Site_Id, so the host must set SiteId before
 * the load event.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ValsaLia
{
	public class comment : System.Web.UI.UserControl
	{
		System.Data.OleDb.OleDbConnection conn;
		protected string Site_Id;
		protected string Thetable;
		protected string Detail_Id;
		protected string Comment_Anonymous;
		protected string Comment_Checked;
		protected string Comment_TimeLimit;
		protected string Comment_MaxLength;
		string TheLanguage;
		public string SiteId
		{
			set
			{
				this.Site_Id = value;
			}
		}
		public string Language
		{
			get
			{
				return TheLanguage;
			}
			set
			{
				this.TheLanguage = value;
			}
		}
		public string CommentTable
		{
			set
			{
				this.Thetable = value;
			}
		}
		public string CommentDetailId
		{
			set
			{
				this.Detail_Id = value;
			}
		}
		public string CommentAnonymous
		{
			set
			{
				this.Comment_Anonymous = value;
			}
		}
		public string CommentChecked
		{
			set
			{
				this.Comment_Checked = value;
			}
		}
		protected void Page_Load(Object src, System.EventArgs e)
		{
			Conn TheConn = new Conn();
			this.conn = TheConn.OleDbConn();
			this.conn.Open();
			this.LoadCommentSettings();
			this.conn.Close();
		}
		private void LoadCommentSettings()
		{
			string Sql = "select comment_timelimit,comment_maxlength from pa_webset where site_id=?";
			System.Data.OleDb.OleDbCommand Command = new System.Data.OleDb.OleDbCommand(Sql, this.conn);
			Command.Parameters.AddWithValue("@site_id", this.Site_Id);
			System.Data.OleDb.OleDbDataReader Reader = Command.ExecuteReader();
			// Only the first matching row is read. When the site has no row, both settings fall
			// back to the string "0".
			if (Reader.Read())
			{
				// A database null becomes an empty string through DBNull.ToString, not "0".
				this.Comment_TimeLimit = Reader["comment_timelimit"].ToString();
				this.Comment_MaxLength = Reader["comment_maxlength"].ToString();
			}
			else
			{
				this.Comment_TimeLimit = "0";
				this.Comment_MaxLength = "0";
			}
			Reader.Close();
		}
		public comment()
		{
		}
	}
}
