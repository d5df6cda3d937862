/*
 * Shows a form for adding a category row to pa_sort and handles that form's submission, for one
 * table name and one site. When the request is not a postback, Page_Load checks the login, reads
 * the table from the query string and the site id from a cookie, and opens the shared OleDb
 * connection. If the form posted tijiao=yes, Sort_Add inserts the row; otherwise Sort_List builds
 * the option list of possible parents. Sort_Add takes the parent as "id|level|parent_ids", copies
 * comment and permission settings from that parent through Load_Parent_Settings, inserts the row,
 * logs it and hands the result to the parent frame's postover script.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.OleDb;

namespace ValsaLia
{
    public class sort_add : System.Web.UI.Page
    {
        
        protected void Page_Load(object sender, EventArgs e)
        {
            Master_Valicate Master = new Master_Valicate();
            Master.Master_Check();
            UserName = Master._UserName; //获取用户名
        //------开始验证权限-------
        if (Request.QueryString["table"]==null){thetable="";Response.Write("<script type='text/javascript'>alert('无效的table!');history.back()</script>");Response.End();}
        thetable = Request.QueryString["table"];
		// For the pa_zt table, ZtDisplay is set to "none" for the page to use as a display value.
		if(thetable=="pa_zt"){ZtDisplay="none";}
        // int.Parse throws if the SiteId cookie is absent or not numeric.
        SiteId = int.Parse(Request.Cookies["SiteId"].Value);
        //------end-------
        Parent_Sort_List = "";
        thisparentids = "";
        if (!Page.IsPostBack)
        {
		Conn mycon=new Conn();
        conn=mycon.OleDbConn();
        conn.Open();
        if (Request.Form["tijiao"] == "yes")
            {
            Sort_Add();
            }
            else
            {
            Sort_List(0);
            }
        // On the add path this line is not reached after a successful insert, because Sort_Add
        // closes the connection itself and then calls Response.End.
        conn.Close();
        }
        }
        /// <summary>
        /// Walks the category tree depth-first: depth is the parent id, and each non-final row is
        /// written and then followed by its own children. Final categories are written as disabled
        /// options with an empty value and are not descended into. At level 3 the name gets two
        /// rounds of three &amp;nbsp; and then "|-".
        /// </summary>
        private void Sort_List(int depth)
        {
            string sql = "select id,parent_id,parent_ids,sort_level,sort_name,final_sort from pa_sort"+" where site_id=" + SiteId +
                " and parent_id=" + depth + " and thetable=? order by xuhao,id";
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            cmd.Parameters.AddWithValue("@thetable", thetable);
            OleDbDataReader dr = cmd.ExecuteReader();
            while (dr.Read()) //数据循环
            {
                thisname = "";
				thislevel = int.Parse(dr["sort_level"].ToString());
                if(thislevel!=1)
				{
				// Level-1 rows carry an empty ancestor list in the option value, which Sort_Add
				// turns into ",id,".
				thisparentids=dr["parent_ids"].ToString();
				}else
				{
				thisparentids="";
				}
				for (int forj = 0; forj < thislevel-1; forj++)
                {
                thisname = thisname + "&nbsp;&nbsp;&nbsp;";
                }
                if(thislevel>1)
				{
				thisname = thisname + "|-";
				}
				if(dr["final_sort"].ToString()=="1")
                {
                Parent_Sort_List += "<option value='' disabled>" + thisname + dr["sort_name"].ToString() + "</option>\r\n";
                }else
                {
                if (thislevel == 1) 
				{nodeclass = " class='rootnode' ";}
                else 
				{nodeclass = " class='childnode' ";}
                // The option value has the form id|level|parent_ids, for example "7|2|,3,", and
                // Sort_Add splits it on '|'.
                Parent_Sort_List += "<option " +nodeclass+ " value='" + int.Parse(dr["id"].ToString()) + "|" + dr["sort_level"].ToString() + "|" + thisparentids + "'>" + thisname + dr["sort_name"].ToString() + "</option>\r\n";
                Sort_List(int.Parse(dr["id"].ToString()));
                }
            }
            dr.Close();
        }
        
        protected void Sort_Add()
        {
            string Parent_Sort = Request.Form["Parent_Sort"];
            int sort_level=0;
            int sort_id=0;
            int xuhao=0;
            string parent_ids="";
            string sort_name = Filter_Str(Request.Form["Sort_Name"]);
            // The message goes to parent.postover, so the page is expected to run inside a frame
            // that defines it.
            if (sort_name.Trim() == "") { Response.Write("<script type='text/javascript'>parent.postover('请填写类别名称!');</script>"); Response.End(); }
            // Commas are stripped from the name.
            sort_name = sort_name.Replace(",", "");
            // An empty value means a final (disabled) category was chosen, because those options
            // have value ''.
            if (string.IsNullOrEmpty(Parent_Sort))
            {
            Response.Write("<script type='text/javascript'>parent.postover('父类别不能选择最终类别!');</script>"); Response.End();
            return;
            }
            sort_id=int.Parse(Parent_Sort.Split('|')[0]);
            // The new row sits one level below its parent.
            sort_level=int.Parse(Parent_Sort.Split('|')[1])+1 ;
            parent_ids=Parent_Sort.Split('|')[2];
            if (sort_id > 0)
            {
            // Example: parent "7|2|,3," gives ",3," + ",7," = ",3,,7,", which the next step
            // collapses to ",3,7,". A parent id of 0 gives parent_ids "0".
            parent_ids = parent_ids + "," + sort_id + ",";
            } else {
            parent_ids = "0";
            }
            parent_ids = parent_ids.Replace(",,", ",");
			
            // Sort_type must be an integer, or int.Parse throws.
            int sort_isfinal = int.Parse(Request.Form["Sort_type"]);
            // Xuhao stays 0 unless it is all digits.
            if(IsNumber(Request.Form["Xuhao"])){
            xuhao = int.Parse(Request.Form["Xuhao"]);
            }
			
			Load_Parent_Settings(sort_id);
			
            Webservice wsc= new Webservice();
            // OleDb binds '?' placeholders by position, so the AddWithValue calls must keep the
            // order thetable, parent_ids, permissions.
            string sql = @"insert into pa_sort(site_id,thetable,sort_name,sort_level,parent_id,parent_ids,final_sort,comment_open,comment_check,comment_anonymous,permissions,Work_Id,xuhao) values(" +
                            SiteId + @",?,'" + sort_name + @"'," + sort_level + @"," + sort_id + @",?," + sort_isfinal + @"," + comment_open + "," + comment_check + "," + comment_anonymous + ",?," + Work_Id + "," + xuhao +")";
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            cmd.Parameters.AddWithValue("@thetable", thetable);
            cmd.Parameters.AddWithValue("@parent_ids", parent_ids);
            cmd.Parameters.AddWithValue("@permissions", permissions);
            cmd.ExecuteNonQuery();
            if (wsc.Url.Length != 32)
                {
                OleDbCommand cmd2 = new OleDbCommand("update pa_sublanmu set lanmu_id=" + SiteId, conn);
                cmd2.ExecuteNonQuery();
                }
            conn.Close();
            Log PaLog=new Log();
            PaLog.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"add",1,UserName,"增加分类："+sort_name+"(所属表："+Request.QueryString["name"]+")");
            // The return URL carries the parent, xuhao and isfinal so that the next add can start
            // with the same choices.
            string returnUrl = "?table=" + Server.UrlEncode(thetable) + "&name=" + Server.UrlEncode(Request.QueryString["name"]) + "&parentsort=" + Server.UrlEncode(Parent_Sort) + "&xuhao=" + xuhao + "&isfinal=" + sort_isfinal;
            Response.Write("<script type='text/javascript'>parent.postover('提交成功!','" + HttpUtility.JavaScriptStringEncode(returnUrl) + "')</script>"); Response.End();
        }

        /// <summary>
        /// Fills the inherited settings fields from the parent row. When no row has that id, it
        /// uses defaults: comments off, checked, anonymous, with no permissions and a Work_Id of 0.
        /// </summary>
        private void Load_Parent_Settings(int parentsort)
        {
			String sql;
			sql="select * from pa_sort where id="+parentsort;
            OleDbCommand cmd = new OleDbCommand(sql, conn);

                OleDbDataReader dr = (OleDbDataReader)cmd.ExecuteReader();
				if(dr.Read()){
				comment_open = dr["comment_open"].ToString();
				comment_check = dr["comment_check"].ToString();
				comment_anonymous = dr["comment_anonymous"].ToString();
				permissions = dr["permissions"].ToString();	
				Work_Id = dr["work_id"].ToString();
				
				}else
				{
				comment_open="0";
				comment_check="1";
                comment_anonymous="1";
				permissions="";
				Work_Id="0";
				}
				dr.Close();
		  
        }
        /// <summary>
        /// Returns "" for null or empty input and otherwise doubles single quotes for use inside a
        /// SQL literal.
        /// </summary>
        private string Filter_Str(string sVal)
        {
            string strData;
            if (!string.IsNullOrEmpty(sVal))
            {
                sVal = sVal.Replace("'", "''");
            }
            else {
            strData = "";
                return strData;
            }
            sVal = sVal.Replace("\"", "\"");
            strData = sVal;
            return strData;
        }
        /// <summary>
        /// True only for a non-empty string made up entirely of the characters 0 to 9, so signs,
        /// spaces and decimals all give false.
        /// </summary>
        private bool IsNumber(string pp)
        {
            if (string.IsNullOrEmpty(pp))
            {
                return false;
            }
            string number = "0123456789";
            string Strs = pp.ToLower();
            for (int i = 0; i < Strs.Length; i++)
            {
                if (number.IndexOf(Strs[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The option markup that Sort_List builds for the page to output.
        /// </summary>
        protected string Parent_Sort_List;
        protected string ZtDisplay;
        private string thetable;
        /// <summary>
        /// The ancestor list of the row currently being written, as it goes into the option value.
        /// </summary>
        private string thisparentids;
        private string thisname;
        private string nodeclass;
        /// <summary>
        /// Fields 203 to 207 hold values copied from the parent row by Load_Parent_Settings and are
        /// inserted into the new row.
        /// </summary>
        private string comment_open;
        private string comment_check;
        private string comment_anonymous;
        private string permissions;
        private string Work_Id;
        private string UserName;
        private int SiteId;
        private int thislevel;
        /// <summary>
        /// Opened in Page_Load and shared by every query method.
        /// </summary>
        private OleDbConnection conn;
    }
}
