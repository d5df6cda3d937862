/*
 * Lists, edits, adds, copies and deletes pa_model rows for one table and type pair taken from the
 * query string, in an ASP.NET Web Forms page backed by OLE DB. Page_Load checks the user through
 * Master_Valicate. On the first request it opens the shared connection, looks up the site's
 * language from the SiteId cookie, fills the language drop-downs and calls BindList, which needs
 * that connection already open. Each event handler opens and closes the connection around its own
 * SQL. Most handlers finish by writing a script that shows an alert and reloads the page, then
 * ending the response.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Xml;
namespace ValsaLia
{
  public class model_list : System.Web.UI.Page
  {
         /// <summary>
         /// Each row of DataList_1 holds controls that the handlers find by ID: Tb_Name,
         /// D_Language, Xuhao, Id, Lb_language, Delete and Copy.
         /// </summary>
         protected System.Web.UI.WebControls.DataList DataList_1;
        /// <summary>
        /// Table and Type are read from the query string in BindList and again in Data_Delete,
        /// because field values do not carry over from one request to the next.
        /// </summary>
        protected string Table;
        protected string Type;
        protected System.Web.UI.WebControls.Label Lb_Type;
        protected System.Web.UI.WebControls.Label Lb_Table;
        protected System.Web.UI.WebControls.Label LblErr;
        protected System.Web.UI.WebControls.TextBox Add_Name;
        protected System.Web.UI.WebControls.TextBox AddXuhao;
        protected System.Web.UI.WebControls.DropDownList Add_Language;
        protected System.Web.UI.WebControls.DropDownList D_Language;
 
        private string _UserName;
private string LC;
private string Domain;
        OleDbConnection Conn;
        private string SiteLanguage;
        private string Language;
        private string BlankAllow;
        private int SiteId;
protected void Page_Load(object src, System.EventArgs e)
        {
 Master_Valicate mymaster = new Master_Valicate();
        mymaster.Master_Check();
        _UserName =mymaster._UserName;
LC = mymaster._LC;
Domain = mymaster._Domain;
// When DbType is "1", BlankAllow becomes "N". It is written straight before the quoted name
// literal in the update and insert SQL, giving N'...'; otherwise the literal is left bare.
if (ConfigurationManager.AppSettings["DbType"].ToString() == "1")
                {
                    BlankAllow = "N";
                }
                else
                {
                    BlankAllow = "";
                }
                Conn cn = new Conn();
                Conn = cn.OleDbConn();
                // Only the first request loads the language lists and the grid. On postback the
                // handlers below do the work, and LblErr is cleared so an old message does not
                // linger.
                if (!Page.IsPostBack)
                {
                    // SiteId comes from a cookie and must parse as an integer.
                    SiteId =int.Parse(Request.Cookies["SiteId"].Value);
                   
                    // The connection stays open across SiteGetLanguage and BindList because
                    // neither of them opens it.
                    Conn.Open();

                    Language= SiteGetLanguage(SiteId); //根据访问者选择的站点，获取默认语言
                   
                    HaveLanguage(Add_Language);
                    HaveLanguage(D_Language);
                
                   // FindByValue returns null when the site's language is not in the list, and
                   // IndexOf then gives -1.
                   Add_Language.SelectedIndex =this.Add_Language.Items.IndexOf(this.Add_Language.Items.FindByValue( Language) );
                   D_Language.SelectedIndex =this.D_Language.Items.IndexOf(this.D_Language.Items.FindByValue(Language));
                
                    BindList();
                    Conn.Close();
                }
                else
                {
                    LblErr.Text = "";
                }

         
        }

        /// <summary>
        /// Filters pa_model by the table and type query values and by the language chosen in
        /// D_Language, binds the rows to DataList_1 and proposes the next sort number for a new
        /// model. The caller must have Conn open.
        /// </summary>
        private void BindList() //绑定分类
        {
            
            
            string strSQL=null;
           
                this.SiteLanguage = this.D_Language.SelectedItem.Value;

                Table= Request.QueryString["table"];
                Type=Request.QueryString["type"];
               
               
                if (Table == "" || Type == "" )
                {
                    Response.Write("<script>alert('参数错误!');history.back()</script>");
                    Response.End();  
                }
                else
                {
                    // The labels keep the encoded values for the add form, and Data_Add decodes
                    // them back to the raw query values.
                    Lb_Type.Text = HttpUtility.HtmlEncode(Type);
                    Lb_Table.Text = HttpUtility.HtmlEncode(Table);
                }
                // An empty language value drops the language filter. Otherwise both rows in the
                // chosen language and rows marked 'all' are listed.
                if (this.SiteLanguage == "")
                {
                    strSQL = "select * from pa_model where thetable=? and [thetype]=? order by xuhao,id";
                }
                else
                {
                    strSQL = "select * from pa_model where thetable=? and [thetype]=? and [language] in(?,'all') order by xuhao,id";
                }
                OleDbDataAdapter ad = new OleDbDataAdapter(strSQL, Conn);
                // OLE DB binds parameters by position, not by name, so they must be added in the
                // same order as the question marks in strSQL.
                ad.SelectCommand.Parameters.AddWithValue("@thetable", Table ?? "");
                ad.SelectCommand.Parameters.AddWithValue("@thetype", Type ?? "");
                if (this.SiteLanguage != "")
                {
                    ad.SelectCommand.Parameters.AddWithValue("@language", this.SiteLanguage);
                }
                DataSet ds = new DataSet();
                ad.Fill(ds, "tb");

                DataList_1.DataSource = ds.Tables["tb"].DefaultView;
                DataList_1.DataBind();
                // Example: three listed rows give 4 as the default sort number in the add form.
                this.AddXuhao.Text = (ds.Tables["tb"].Rows.Count + 1).ToString();
           
        }
        /// <summary>
        /// Reads the language of the pa_site row with the given id. If no row is found it shows an
        /// alert, goes back and ends the response.
        /// </summary>
        private string SiteGetLanguage(int id)
        {

                string rereString="";

                    string strSQL = "select [language] from pa_site where id="+id;
                    
                    OleDbDataReader dr = null;
                    
                    OleDbCommand com = new OleDbCommand(strSQL, Conn);

                    dr = com.ExecuteReader();
                    bool isReader = dr.Read();
                        if (isReader)
                        {
                            rereString = dr["language"].ToString();
                            
                            
                            // Users other than admin cannot change the language of a new model, so
                            // it stays on the site's language.
                            if (_UserName != "admin")
                            {
                                Add_Language.Enabled = false;
                            }
                        }
                        else
                        {
                            Response.Write("<script type='text/javascript'>alert('无效站点id');history.back()</script>");
                            Response.End();
                        }
                        dr.Close();
                        return rereString;
                
        }

        /// <summary>
        /// Walks every row of the DataList, reads its name, language, sort number and id, and
        /// writes them back with one UPDATE per row.
        /// </summary>
        protected void Data_Update(object sender, System.EventArgs e)
        {
            string Name;
            string Language;
            int ModelId;
            int Xuhao;
            bool useXuhao ;
            string strSQL;
            Conn.Open();
            for (int i = 0; i < DataList_1.Items.Count; i++)
            {
                Name = DataType_Check(((TextBox)DataList_1.Items[i].FindControl("Tb_Name")).Text.Trim());
                
                Language = DataType_Check(((DropDownList)DataList_1.Items[i].FindControl("D_Language")).Text);
              
                // When an empty name stops the loop, the rows before this one have already been
                // updated.
                if (Name == "")
                {
                    LblErr.Text = "<font color=#ff0000>错误：</font>请填写所有模型名称";                   
                    return;
                }
                // A sort number that is empty or has any non-digit, such as "-3" or "2a", is
                // stored as 0.
                useXuhao = Number_Check(((TextBox)DataList_1.Items[i].FindControl("Xuhao")).Text);

                if (!useXuhao)
                {

                    Xuhao = 0;
                }
                else
                {
                    Xuhao = int.Parse(((TextBox)DataList_1.Items[i].FindControl("Xuhao")).Text);
                }
                ModelId = int.Parse(((Label)DataList_1.Items[i].FindControl("Id")).Text);                
                // DataType_Check has doubled the single quotes in Name and Language, so each value
                // stays inside its quoted literal.
                strSQL = "update pa_model set name="+BlankAllow+"'"+Name+ "',[language]='" +Language + "',xuhao=" +Xuhao + " where id=" + ModelId;
               
                OleDbCommand com = new OleDbCommand(strSQL, Conn);
                com.ExecuteNonQuery();
                
            }
           
            Conn.Close();
            Response.Write("<script type='text/javascript'>alert('修改成功!');location.href=location.href</script>");
            Response.End();
        }

        /// <summary>
        /// The button's CommandName carries the id of the row to copy. INSERT ... SELECT duplicates
        /// its language, type, table, content and sort number under a fixed new name, with hasfile
        /// set to 0.
        /// </summary>
        protected void Data_Copy(object sender, System.Web.UI.WebControls.CommandEventArgs e)
        {
            int i= int.Parse(e.CommandName);
                        string strSQL ="insert into pa_model([language],[thetype],thetable,name,content,hasfile,xuhao) select [language],[thetype],thetable,'新模型',content,0,xuhao from pa_model where id="+i;
                        Conn.Open();
                        
                        OleDbCommand com = new OleDbCommand(strSQL, Conn);
                        int bl=com.ExecuteNonQuery();                      
        
            Conn.Close();
            Log opLog = new Log();
            // The log entry uses the SiteId cookie, the current user and the tablename query
            // value.
            opLog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add",1, _UserName, "复制模型(所属表："+Request.QueryString["tablename"]+")");
            Response.Write("<script type='text/javascript'>alert('复制成功!');location.href=location.href;</script>");
            Response.End();
        }
        /// <summary>
        /// Rebinds the list with the newly chosen language filter, opening the connection that
        /// BindList relies on.
        /// </summary>
        protected void ChanggeLanguage(object sender, System.EventArgs e)
        {
                Conn.Open();
                BindList();
                Conn.Close();
        }
        /// <summary>
        /// Inserts one pa_model row from the add form, taking type and table from the labels filled
        /// by BindList.
        /// </summary>
        protected void Data_Add(object sender, System.EventArgs e)
        {
                string Language;
                string Name;
                string ModelType;
                string Table;
                Name = DataType_Check((Add_Name.Text).Trim());
               
                Language=Add_Language.SelectedItem.Value;
                // Decoding undoes the HtmlEncode in BindList, so the stored type and table equal
                // the original query values.
                ModelType = HttpUtility.HtmlDecode(Lb_Type.Text);
                Table = HttpUtility.HtmlDecode(Lb_Table.Text);
                    if (Name == "")
                    {
                        LblErr.Text = "<font color=#ff0000>错误：</font>请填写要增加的模型名称";
                        return;
                    }

                    int Xuhao = 0;
                    // Without a numeric sort number the new model gets 0.
                    bool useXuhao = Number_Check(AddXuhao.Text.Trim());
                    if (useXuhao)
                    {
                        Xuhao = int.Parse((AddXuhao.Text).Trim());
                    }
                    
                    // The three question marks take language, type and table from the parameters
                    // below, in that order. The name and sort number are written into the SQL
                    // text.
                    string strSQL = "insert into pa_model([language],[thetype],thetable,name,hasfile,xuhao) values(?,?,?," + BlankAllow + "'" + Name + "',0," + Xuhao + ")";
                    Conn.Open();
                    OleDbCommand com = new OleDbCommand(strSQL, Conn);
                    com.Parameters.AddWithValue("@language", Language);
                    com.Parameters.AddWithValue("@thetype", ModelType);
                    com.Parameters.AddWithValue("@thetable", Table);
                    int blResult = com.ExecuteNonQuery();
                    Conn.Close();
                    Log opLog = new Log();
                    opLog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, _UserName, "增加模型：" + Name + "(所属表：" + Request.QueryString["tablename"] + ")");
                    Response.Write("<script type='text/javascript'>alert('增加成功!');location.href=location.href;</script>");
                    Response.End();             
            
        }
        /// <summary>
        /// Deletes the model row for the clicked DataList item, clears references to it in the
        /// table matching the type, removes its template file and logs the action.
        /// </summary>
        protected void Data_Delete(object sender, DataListCommandEventArgs e)
        {
                int Id = int.Parse(((Label)e.Item.FindControl("Id")).Text);
                string Name = ((TextBox)e.Item.FindControl("Tb_Name")).Text;//获取模型名称
                string strSQL;
                Conn.Open();
                strSQL = "delete from pa_model where id=" + Id;
                OleDbCommand com = new OleDbCommand(strSQL, Conn);
                com.ExecuteNonQuery(); //删除模型

                  Table = Request.QueryString["table"];
                  Type = Request.QueryString["type"];

                // Each type points at a different column. Module, nav and sublanmu clear model_id
                // in their own tables, detail clears detail_model_id in pa_sublanmu, and any other
                // type clears nothing.
                switch (Type)
                {
                    case "module":
                        strSQL = "update pa_module set model_id=0  where model_id=" + Id;
                        com = new OleDbCommand(strSQL, Conn);
                        com.ExecuteNonQuery();
                        break;
                    case "nav":
                        strSQL = "update pa_nav set model_id=0  where model_id=" + Id;
                        com = new OleDbCommand(strSQL, Conn);
                        com.ExecuteNonQuery();                        
                        break;
                    case "sublanmu":
                        strSQL = "update pa_sublanmu set model_id=0  where model_id=" + Id;
                        com = new OleDbCommand(strSQL, Conn);
                        com.ExecuteNonQuery();
                        break;
                    case "detail":             
                        strSQL = "update pa_sublanmu set detail_model_id=0  where detail_model_id=" + Id;
                        com = new OleDbCommand(strSQL, Conn);
                        com.ExecuteNonQuery();
                        break;
                    default:

                        break;
                }
                
                Conn.Close();
                
                bool fileIsExisted;
                string path;
                
                // Example: table "news", type "ajax" and id 7 give /e/zdymodel/news/ajax/7.aspx,
                // while type "nav" would give 7.ascx instead.
                if (Type == "ajax" || Type == "custom")
                {
                   
                     path = Server.MapPath("/e/zdymodel/" + Table + "/" + Type + "/"  + Id + ".aspx");
                }
                else
                {
                    
                    path = Server.MapPath("/e/zdymodel/" + Table + "/" + Type + "/" + Id + ".ascx");
                }
               
                // Both paths are normalized with GetFullPath and the root ends in a separator. So
                // a file is deleted only when its full path lies under the zdymodel folder; a
                // sibling folder such as zdymodel2 does not match.
                string modelRoot = Path.GetFullPath(Server.MapPath("/e/zdymodel/")).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                path = Path.GetFullPath(path);
                fileIsExisted = path.StartsWith(modelRoot, StringComparison.OrdinalIgnoreCase) && File.Exists(path);
                if (fileIsExisted)
                {

                    System.IO.File.Delete(path);//如果文件存在将该文件删除

                }
                Log opLog = new Log();
                opLog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, _UserName, "删除模型：" + Name+  "(所属表："+Request.QueryString["tablename"] + ")");
            // The reload runs the first-request path again, so the list is rebound without the
            // deleted row.
            Response.Write("<script type='text/javascript'>location.href=location.href;</script>");
            Response.End();
            
        }
       
          //绑定支持语言包
        private void HaveLanguage(DropDownList DropListName)
        {
            // Fills the given list from language.xml beside the page: first an 'all' item, then
            // one item per child of the Language root, using its name and value attributes.
            // Without the file the list stays empty. Setting XmlResolver to null stops the load
            // from fetching external resources.
            string strFilePath = "language.xml";
            if (File.Exists(Server.MapPath(strFilePath)))
            {
                DropListName.Items.Add(new ListItem("不限", "all")); //应用于模块
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(Server.MapPath(strFilePath));
                XmlNodeList nodelist = xmldoc.SelectSingleNode("Language").ChildNodes;
                foreach (XmlNode node in nodelist)
                {

                    DropListName.Items.Add(new ListItem(node.Attributes["name"].Value, node.Attributes["value"].Value));
                }
            }
                
        }



        //绑定分类
        protected void Data_Bound(object sender, System.Web.UI.WebControls.DataListItemEventArgs e)
        {
            // Only data rows are handled, not header, footer or separator items. Each row's
            // language list is filled and set to the value held in its Lb_language label.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                LinkButton DeleteButton = (LinkButton)e.Item.FindControl("Delete");
                LinkButton CopyButton = (LinkButton)e.Item.FindControl("Copy");
               
                DeleteButton.Attributes.Add("onclick", "return confirm('确定删除吗?');");
                CopyButton.Attributes.Add("onclick", "return confirm('确定复制吗?');");
                DropDownList D_Language = (DropDownList)e.Item.FindControl("D_Language");
                this.HaveLanguage(D_Language);
                Label lbLanguage = (Label)e.Item.FindControl("Lb_language");
                D_Language.SelectedIndex = D_Language.Items.IndexOf(D_Language.Items.FindByValue(lbLanguage.Text));
                if (_UserName!="admin") //如果不是管理员禁止禁用所属语言
                {
                    D_Language.Enabled = false;
                }

            }

        }

        //自定义函数

        //控制非法字符
        private string DataType_Check(string str)
        {  
            // Returns "" for null or empty input, otherwise the text with each single quote
            // doubled; for example O'Neil becomes O''Neil.
            string strReturn;
            if (!string.IsNullOrEmpty(str))
            {
               
               str = str.Replace("'", "''");
                str = str.Replace("\"", "\"");
                strReturn = str;               
                
            }         
            else
            {
                strReturn = "";
            }
            
            return strReturn;
        }
        //限制非数字输入
        private bool Number_Check(string SN)
        {
            // Returns true only when the text is non-empty and every character is a digit from 0
            // to 9. For example "12" passes, while "", "1.5" and " 3" fail.
            string t = "0123456789";
            int i;
            string SStr=null;
            if (string.IsNullOrEmpty(SN))
            {
                return false;
            }
            else
            {
                SStr = SN.ToLower();
                for (i = 0; i < SStr.Length; i++)
                {
                    if (t.IndexOf(SStr[i]) ==-1)
                    {
                        return false;
                      
                    }
                    else
                    {
                        continue;
                    }
                }
                return true;
            }
        }
    }
}
