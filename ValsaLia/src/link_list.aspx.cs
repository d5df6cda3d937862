/*
 * Serves a page that lists, adds, edits and deletes rows of the pa_link table for the site whose
 * number is in the SiteId cookie. Page_Load checks the login, reads the user name, picks a string
 * prefix from the DbType setting and opens a connection. On the first request it binds the list;
 * on a postback it dispatches on the posted act field to update, single delete or batch delete.
 * The user "admin" reaches every row of the site, while any other user is limited by a username
 * condition. Each write that runs ends by saving a log entry and sending a script that reloads the
 * page.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace ValsaLia
{
    public class link_list : System.Web.UI.Page
    {
        protected Repeater DL_1;
        protected Label LblErr;
        protected TextBox Add_Name;
        protected TextBox Add_xuhao;
        protected DropDownList Add_type;
        protected DropDownList Add_target;
        /// <summary>
        /// Row count of the last bound list, used to propose the next xuhao for a new entry.
        /// </summary>
        protected int ListCounts;
        OleDbConnection myConnection;   //å£°æ˜Žè¿žæŽ¥å¯¹è±¡
        int LCi_SiteId; 
        string LCs_UserName;
        /// <summary>
        /// Either "N" or null; a null concatenates as nothing, so name literals become N'...' only
        /// when DbType is "1".
        /// </summary>
        string yinhao;

        protected void Page_Load(Object src, EventArgs e)
        {
            //åˆ¤æ–­æ‚¨æ˜¯å¦å·²ç™»å½•
            Master_Valicate ValiObj = new Master_Valicate();
            ValiObj.Master_Check();
            LCs_UserName = ValiObj._UserName;
            // The site number scopes every query and delete below.
            LCi_SiteId = int.Parse(Request.Cookies["SiteId"].Value);
            if (ConfigurationManager.AppSettings["DbType"].ToString() == "1")
            {
                yinhao = "N";
            }
            Conn myconn = new Conn();
            myConnection = myconn.OleDbConn();
            // A first request only shows the list and returns before any act is read.
            if (!IsPostBack)
            {
                myConnection.Open();            //æ‰“å¼€æ•°æ®åº“
                Return_list();
                myConnection.Close();
                return;
            }
            LblErr.Text = "";
            string act;
            myConnection.Open();            //æ‰“å¼€æ•°æ®åº“
            // The act form field chooses the operation on postback; any other value only reopens
            // and closes the connection.
            act = Request.Form["act"];
            if ((act == "delete"))
            {
                Data_Delete();
            }
            else if (act == "pdelete")
            {
                Data_PDelete();
            }
            else if ((act == "update"))
            {
                Data_Update();
            }
            myConnection.Close();
        }

        private void Return_list() //æ˜¾ç¤ºè®°å½•
        {
            DataSet RepairData = new DataSet();
            string SQLStr;

            // Admin sees all rows of the site; other users only see their own rows, bound through
            // the ? placeholder.
            if (LCs_UserName == "admin")
            {
                SQLStr = "select * from pa_link where site_id=" + LCi_SiteId + " order by xuhao";
            }
            else
            {
                SQLStr = "select * from pa_link where site_id=" + LCi_SiteId + " and username=? order by xuhao";
            }
            OleDbDataAdapter myCommand = new OleDbDataAdapter(SQLStr, myConnection);
            if (LCs_UserName != "admin")
            {
                // OleDb binds ? placeholders by position, so the parameter name is not used for
                // matching.
                myCommand.SelectCommand.Parameters.AddWithValue("@username", LCs_UserName ?? "");
            }
            myCommand.Fill(RepairData, "tb");
            myConnection.Close();
            DL_1.DataSource = RepairData.Tables["tb"].DefaultView;
            DL_1.DataBind();
            ListCounts = RepairData.Tables["tb"].Rows.Count;
            // Suggests the next sort number: with 3 rows bound, the add box shows "4".
            Add_xuhao.Text = (ListCounts + 1).ToString();
        }
        protected void Data_Update()  //æ›´æ–°
        {
            string thetype, target, name;
            int theid, xuhaos;
            Build_Html BuildObj;
            //èŽ·å¾—éœ€è¦æ›´æ–°ID
            string ids = "," + Request.Form["ids"] + ",";

            // Walks the repeater rows present on postback, since Return_list is not rerun before
            // this method.
            for (int i = 0; i < DL_1.Items.Count; i++)
            {
                theid = int.Parse(((Label)DL_1.Items[i].FindControl("Lb_id")).Text);
                
                // The posted ids are wrapped in commas so matching is exact: "1,12" becomes
                // ",1,12," and ",1," matches row 1 without row 12 matching ",2,".
                if ((ids.IndexOf("," + theid + ",") >= 0))
                {
                    thetype = ((DropDownList)DL_1.Items[i].FindControl("Dl_type")).SelectedItem.Value;
                    target = ((DropDownList)DL_1.Items[i].FindControl("Dl_target")).SelectedItem.Value;
                    string zj_xuhao = ((TextBox)DL_1.Items[i].FindControl("Tb_xuhao")).Text.Trim();
                    // A sort number with any non-digit, or an empty one, is stored as 0.
                    if (IsInteger(zj_xuhao))
                    {
                        xuhaos = int.Parse(zj_xuhao);
                    }
                    else
                    {
                        xuhaos = 0;
                    }
                    name = UrlEncode(((TextBox)DL_1.Items[i].FindControl("Tb_name")).Text.Trim());
                    // The name goes into the SQL text with its single quotes doubled, while
                    // thetype and target go through parameters in the order of their ? marks.
                    string updatesql = "update pa_link set [name]=" + yinhao + "'" + name + "',[thetype]=?,[target]=?,xuhao=" + xuhaos + " where id=" + theid + " and site_id=" + LCi_SiteId;
                    if (LCs_UserName != "admin")
                    {
                        updatesql += " and username=?";
                    }
                    OleDbCommand myCommand = new OleDbCommand(updatesql, myConnection);
                    myCommand.Parameters.AddWithValue("@thetype", thetype);
                    myCommand.Parameters.AddWithValue("@target", target);
                    if (LCs_UserName != "admin")
                    {
                        myCommand.Parameters.AddWithValue("@username", LCs_UserName ?? "");
                    }
                    // The output file is rebuilt only when the update changed a row, so rows of
                    // other users are skipped for non-admins.
                    if (myCommand.ExecuteNonQuery() > 0)
                    {
                        //è°ƒç”¨ç”Ÿæˆå‘å¸ƒ
                        BuildObj = new Build_Html();
                        BuildObj.Build_File("/e/aspx/link.aspx?id=" + theid + "&thetype=" + thetype + "&target=" + target + "&name=" + name + "", "/e/d/link_" + theid + ".js");
                    }
                }
            }
            myConnection.Close();
            Log Logobj = new Log();
            // One log entry is written for the whole batch, not one per row.
            Logobj.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, LCs_UserName, "更新链接调用列表");
            Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
            Response.End();
        }
        protected void Data_Add(object sender, EventArgs e)      //å¢žåŠ 
        {
            string title;
            string thetype, target;
            int xuhaoi;
            
            title = UrlEncode(Add_Name.Text.Trim());
            // UrlEncode turns a blank or whitespace-only name into "", which shows an error and
            // stores nothing.
            if (title != "")
            {
                thetype = Add_type.SelectedItem.Value;
                target = Add_target.SelectedItem.Value;
                // A non-numeric sort number falls back to 0, as in Data_Update.
                if (IsInteger(Add_xuhao.Text.Trim()))
                {
                    xuhaoi = int.Parse(Add_xuhao.Text.Trim());
                }
                else
                {
                    xuhaoi = 0;
                }
                // The parameters below are added as target, thetype, username to match the order
                // of the three ? marks.
                string insertstr = "insert into pa_link(site_id,[name],[target],[thetype],username,xuhao) values(" + LCi_SiteId + "," + yinhao + "'" + title + "',?,?,?," + xuhaoi + ")";
                myConnection.Open();
                OleDbCommand myCommand = new OleDbCommand(insertstr, myConnection);
                myCommand.Parameters.AddWithValue("@target", target);
                myCommand.Parameters.AddWithValue("@thetype", thetype);
                myCommand.Parameters.AddWithValue("@username", LCs_UserName ?? "");
                myCommand.ExecuteNonQuery();
                myConnection.Close();
                Log Logobj = new Log();
                Logobj.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, LCs_UserName, "增加链接调用(" + title + ")");
                Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
                Response.End();
            }
            else
            {
                LblErr.Text = "<font color=#ff0000>错误：</font>请填写名称";
            }
        }
        /// <summary>
        /// Deletes one link, and only when that row is removed goes on to its item rows and its
        /// generated script file under /e/d.
        /// </summary>
        private void Data_Del(int theid) //åˆ é™¤
        {
            string delstr = "delete from pa_link where id=" + theid + " and site_id=" + LCi_SiteId;
            if (LCs_UserName != "admin")
            {
                delstr += " and username=?";
            }
            OleDbCommand myCommand = new OleDbCommand(delstr, myConnection);
            if (LCs_UserName != "admin")
            {
                myCommand.Parameters.AddWithValue("@username", LCs_UserName ?? "");
            }
            // No row removed, because the id is missing, belongs to another site or to another
            // user, means its items and file are left in place.
            if (myCommand.ExecuteNonQuery() == 0)
            {
                return;
            }

            // Item rows are removed by link_id alone, since the parent row was already confirmed
            // deleted.
            delstr = "delete from pa_link_item where link_id=" + theid;
            OleDbCommand myCommanddels = new OleDbCommand(delstr, myConnection);
            myCommanddels.ExecuteNonQuery();

            string FilePath = Server.MapPath("/e/d/link_" + theid + ".js");
            // The file check lets links with no generated file be deleted without error.
            if (System.IO.File.Exists(FilePath))
            {
                System.IO.File.Delete(FilePath);
            }
        }
        private void Data_Delete()  //åˆ é™¤
        {
            string delname;
            int theid = 0;
            // "ids" must be all digits; "abc", "" or "0" leave theid at 0.
            if (IsInteger(Request.Form["ids"]))
            {
                theid = int.Parse(Request.Form["ids"]);
            }
            // For an invalid id the connection is closed and Response.End stops the request, so
            // the delete below does not run.
            if (theid == 0)
            {
                myConnection.Close();
                Response.Write("<script type='text/javascript'>alert('无效id!');location.href=location.href</script>");
                Response.End();
            }
            // delname is only used in the log text.
            delname = Request.Form["delname"];
            Data_Del(theid);
            myConnection.Close();
            Log Logobj = new Log();
            Logobj.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, LCs_UserName, "删除链接调用(" + delname + ")");
            Response.Write("<script language=javascript>location.href=location.href;</script>");
            Response.End();
        }
        private void Data_PDelete()  //æ‰¹é‡åˆ é™¤
        {
            // A missing or empty ids field ends the request with an alert before any delete.
            if (!String.IsNullOrEmpty(Request.Form["ids"]))
            {
            }
            else
            {
                myConnection.Close();
                Response.Write("<script type='text/javascript'>alert('无效ids!');location.href=location.href</script>");
                Response.End();
            }
            string ids = Request.Form["ids"];
            // Each piece is checked separately: "3,,x,7" deletes 3 and 7 and skips the empty and
            // non-numeric parts.
            string[] arrayStrId = ids.Split(',');
            for (int i = 0; i < arrayStrId.Length; i++)
            {
                if (IsInteger(arrayStrId[i]))
                {
                    Data_Del(int.Parse(arrayStrId[i]));
                }
            }
            myConnection.Close();
            Log Logobj = new Log();
            Logobj.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, LCs_UserName, "删除链接调用");
            Response.Write("<script language=javascript>location.href=location.href;</script>");
            Response.End();
        }

        /// <summary>
        /// Sets each row's two dropdowns to the values held in the row's hidden labels; header and
        /// footer items are skipped.
        /// </summary>
        protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
        {
            if ((e.Item.ItemType == ListItemType.Item | e.Item.ItemType == ListItemType.AlternatingItem))
            {
                DropDownList DL_Property;
                DL_Property = (DropDownList)e.Item.FindControl("Dl_target");
                DropDownList DL;
                DL = (DropDownList)e.Item.FindControl("Dl_type");
                string theshuxing = ((Label)e.Item.FindControl("Lb_target")).Text;
                string thetype = ((Label)e.Item.FindControl("Lb_type")).Text;
                // If a value is not in the list, FindByValue returns null, IndexOf gives -1 and
                // the selection is cleared.
                DL_Property.SelectedIndex = DL_Property.Items.IndexOf(DL_Property.Items.FindByValue(theshuxing));
                DL.SelectedIndex = DL.Items.IndexOf(DL.Items.FindByValue(thetype));
            }
        }
        /// <summary>
        /// Doubles single quotes so the text can sit inside a quoted SQL literal; null or empty
        /// input returns "".
        /// </summary>
        private string UrlEncode(string temp)
        {
            string t;
            if (!String.IsNullOrEmpty(temp))
            {
                temp = temp.Replace("'", "''");
                temp = temp.Replace("\"", "\"");
                t = temp;
            }
            else
            {
                t = "";
            }
            return t;
        } 
        /// <summary>
        /// True only for a non-empty string of the digits 0 to 9: "42" passes, "-4", "4.0" and " 4"
        /// fail.
        /// </summary>
        private bool IsInteger(string StrNum)
        {
            string jihe = "0123456789";
            int len;
            if (String.IsNullOrEmpty(StrNum))
            {
                return false;
            }
            else
            {
                len = StrNum.Length;
                for (int i = 0; i < len; i++)
                {
                    if ((jihe.IndexOf(StrNum[i]) == -1))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
