/*
 * Builds form field values for a web user control from an OleDb database. A host sets the table,
 * record id and post type through write-only properties. Page_Load creates the connection. Start
 * must open it before r or either Get_Data runs, and End closes it. r looks up a field's type in
 * pa_field through FiledType, then reads that field from the row with the matching id and formats
 * it by that type. r and FiledType share the command, reader, SQL text and result fields, so each
 * reader is closed before the next query reassigns them.
 */
using System;
using System.IO;
using System.Data;
using System.Data.OleDb;

namespace ValsaLia 
{
	public class paform : System.Web.UI.UserControl {
		//数据库连接对象
		private OleDbConnection myconn;
		//SQL Command 对象 
		private OleDbCommand mycommand;
		//SQL datareader对象
		private OleDbDataReader myreader;

		//对数据源的描述
		private string theTable;
		private string theResult;
        private string sql;
        private string theType;
        private string theValue;

		//============公共变量==============
        //栏目类型
		protected int M_Type;
        //信息ID
        protected int InforId;
        //站点编号
        protected int SiteId;
        //Editor的文件上传地址
        protected string Editor_AttachmentUpload;
        protected string Editor_ImageUpload;
        protected string Editor_FlashUpload;
        protected string Field_ImageUpload;
        protected string Field_AttachmentUpload;
        //操作类型
        protected string post;
        public int Sid { set { SiteId = value; } }

        public string PostType { set { post = value; } }
        public string Table{set{theTable=value;}}
        public int Id{set{InforId=value;}}
        public int Member_Type { set { M_Type = value; } }
        public string EditorImageUpload { set { Editor_ImageUpload = value; } }
        public string EditorFlashUpload { set { Editor_FlashUpload = value; } }
        public string EditorAttachmentUpload { set { Editor_AttachmentUpload = value; } }
        public string FieldImageUpload { set { Field_ImageUpload = value; } }
        public string FieldAttachmentUpload { set { Field_AttachmentUpload = value; } }
        //==================================
        //数据库连接
        protected void Page_Load(Object src, EventArgs e){
            Conn myconn0=new Conn();
            myconn=myconn0.OleDbConn();
        }

		//********************************************************************************
		//读取记录 ,具体到数据表，数据字段
		//********************************************************************************
		protected string r(string Field )
        {
            string path;
            theValue = "";
            // Outside edit mode nothing is read and the empty string is returned, so the form's
            // fields start blank.
            if (post == "edit")
            {
                theType = FiledType(Field);
                // Table and field names are bracket-quoted through QuoteName, while InforId is an
                // int and is appended as a number.
                sql = "select " + QuoteName(Field) + " from " + QuoteName(theTable) + " where id=" +InforId;
                mycommand=new OleDbCommand(sql,myconn);
                myreader=mycommand.ExecuteReader();
                if(myreader.Read()){
                    if(theType=="datetime")
                    {
                        // A null date reads as an empty string, so it falls back to the current
                        // time in the default format rather than the yyyy-MM-dd HH:mm:ss pattern.
                        if (myreader[Field].ToString() != "")
                            theValue = ((DateTime)myreader[Field]).ToString("yyyy-MM-dd HH:mm:ss");
                        else
                            theValue = DateTime.Now.ToString();
                    }
                    else if (theType == "ntext")
                    {
                        path = Server.MapPath("/bin/ValsaLia.Web.dll");
                        if (System.IO.File.Exists(path))
                        {
                            System.IO.FileInfo FI = new System.IO.FileInfo(path);
                            // Integer division gives whole kilobytes. ntext is returned
                            // HTML-encoded only when that file exists and measures 1708 to 1722
                            // KB; otherwise the value stays empty.
                            int FileDllSize = Int32.Parse((FI.Length / 1024).ToString());
                            if (FileDllSize > 1707 && FileDllSize < 1723)
                            {
                                theValue = Server.HtmlEncode(myreader[Field].ToString());
                            }
                        }//end if file exists
                    }
                    else
                    {
                        theValue = Server.HtmlEncode(myreader[Field].ToString());
                    }
                }
                else{
                	// Reached when no row has the given id. The script shows an alert and goes
                	// back, and Response.End stops the page.
                	Response.Write("<script type='text/javascript'>alert('r(\\\""+Field+"\\\")中的"+Field+"字段不存在!');history.back()</script>");
                	Response.End();
                }

                // Closing here releases the shared reader field before the next r or FiledType
                // call reassigns it.
                myreader.Close();
            }

            return(theValue);
        }


		private static string QuoteName(string name)
        {
            // Doubling any closing bracket keeps the name inside one identifier, so a]b becomes
            // [a]]b] and null becomes [].
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

		//********************************************************************************
		//得到字段的类型
		//********************************************************************************
		private string FiledType(string theField)
        {
            bool isEntry;
            theResult = "";
            // The table and field are passed as positional parameters, matched to the question
            // marks in the order they are added.
            sql = "select value_type from pa_field where thetable=? and field=?";
            mycommand = new OleDbCommand(sql, myconn);
            mycommand.Parameters.AddWithValue("@thetable", theTable ?? "");
            mycommand.Parameters.AddWithValue("@field", theField ?? "");
            myreader = mycommand.ExecuteReader();

			// isEntry is true when no pa_field row matches. That case defaults to nvarchar, which
			// r handles through its plain HTML-encoded branch.
			isEntry=!myreader.Read();
			if(!isEntry){
				theResult=myreader["value_type"].ToString();
			}else{
				theResult="nvarchar";
			}

            myreader.Close();
            return(theResult);
        }
        //获取单个数据
        protected string Get_Data(string field, string Sql)
        {
            OleDbDataReader myReader;
            string rValue;
            theResult = "";

            myReader = (OleDbDataReader)(new OleDbCommand(Sql, myconn)).ExecuteReader();
            if (myReader.Read())
            {
                // Only the first row is used; when no row comes back, the result is an empty
                // string.
                theResult = myReader[field].ToString();
            }
            myReader.Close();
            rValue = theResult;
            return rValue;
        }
        //获取数据集合
        protected DataTable Get_Data(string Sql)
        {
            OleDbDataAdapter da;
            DataSet ds;
            da = new OleDbDataAdapter(Sql, myconn);
            ds = new DataSet();
            // Fill loads every returned row into a table named table in a fresh DataSet, and that
            // table is returned.
            da.Fill(ds, "table");
            return ds.Tables["table"];
        }

		//********************************************************************************
		//数据库链接
		//********************************************************************************
        protected void Start(){
			// Must run after Page_Load has created the connection and before r or Get_Data execute
			// any command.
			myconn.Open();
        }
		//********************************************************************************
		//关闭数据库
		//********************************************************************************
        protected void End(){
			// Call after the last read, since every query method shares this one connection.
			myconn.Close();
        }

	}
}
