/*
 * Backs an admin page that lists site records from the pa_site table in a paged Repeater and
 * deletes a site together with its data and folders. On the first request, Page_Load builds a
 * WHERE clause from query-string filters and stores the list and count queries in ViewState. It
 * then fills the dropdowns, counts rows and renders one page. Postbacks from the pager buttons or
 * the page dropdown only change ViewState["CurrentPage"] and call Page_Set again on the stored
 * query. Every method that queries expects odbConnection to be open, so each handler opens and
 * closes it around that work.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Xml;
using System.IO;
namespace ValsaLia
{
    public class site_list : System.Web.UI.Page
    {
        protected Repeater List;
        protected TextBox Tb_pagesize;
        protected Label Lblrecordcount;
        protected Label Lblcurrentpage;
        protected Label LblpageCount;
        protected Button LblPrev;
        protected Button LblNext;
        protected DropDownList s_language;
        protected DropDownList D_htmltype;
        protected DropDownList DLpage;
        /// <summary>
        /// Set to an empty string by s_languageBind; nothing in this class fills it further.
        /// </summary>
        protected string LanguageItems;
        /// <summary>
        /// Lower-cased SERVER_NAME of the current request, compared by CkDisabled against each
        /// row's domain.
        /// </summary>
        string domain;
		/// <summary>
		/// Built anew on every request from Conn.OleDbConn() and shared by all query methods, which
		/// assume the caller has opened it.
		/// </summary>
		OleDbConnection odbConnection;
        /// <summary>
        /// Rows per page, read from the query string on every request, including postbacks, so it
        /// is not kept in ViewState.
        /// </summary>
        int pagesize;
        protected void Page_Load(object src, EventArgs e)
        {
            string sqlstr;
            // Falls back to 20 unless pagesize is all digits; "0" passes IsNumeric, so the check
            // below resets it to 20 as well.
            pagesize = 20;
            if (IsNumeric(Request.QueryString["pagesize"]))
            {
                pagesize = int.Parse(Request.QueryString["pagesize"]);
            }
            if (pagesize <= 0)
            {
                pagesize = 20;
            }
            Tb_pagesize.Text = pagesize.ToString();
            domain = Request.ServerVariables["SERVER_NAME"].ToLower();
            Conn myconn = new Conn();
            odbConnection = myconn.OleDbConn();
            Master_Valicate IsCheck = new Master_Valicate();
            // Runs before any data work on every request, postbacks included.
            IsCheck.Master_Check();
            if (!IsPostBack)
            {
                ViewState["CurrentPage"] = 0;
                // Starts with an always-true condition so each filter below can simply append "
                // and ...".
                sqlstr = "id>=1 ";
                if (IsSafeWord(Request.QueryString["language"]))
                {
                    // IsSafeWord admits only letters, digits, underscore and hyphen, so the value
                    // has no quote to break out of the literal.
                    sqlstr += " and [language]='" + Request.QueryString["language"] + "'";
                }
                if (IsNumeric(Request.QueryString["html"]))
                {
                    // IsNumeric admits digits only, so the value is inserted without quotes.
                    sqlstr += " and [html]=" + Request.QueryString["html"];
                }
                if (IsSafeWord(Request.QueryString["field"]))
                {
                    // The field name goes inside square brackets and the keyword is handled by
                    // GetFieldSql.
                    sqlstr = sqlstr + GetFieldSql(Request.QueryString["field"]);
                }
                // Both queries are kept in ViewState so postbacks can page without the query
                // string.
                ViewState["sql"] = "select * from pa_site where " + sqlstr + " order by xuhao";
                ViewState["Calculatesql"] = "select count(id) as co from pa_site where " + sqlstr + " ";
                odbConnection.Open();
                s_languageBind();
                LoadTable();
                // Page_Set1 must run before Page_Set, because it stores ViewState["PageCount"],
                // which Page_Set casts to int.
                Page_Set1();
                Page_Set();
                odbConnection.Close();
            }
        }
        private void Page_Set()
        {
            string strQuery = (string)ViewState["sql"];
			int I_CurrentPage = (int)ViewState["CurrentPage"];
            LblPrev.Enabled = true;
            LblNext.Enabled = true;
            if (I_CurrentPage <= 0)
            {
                LblPrev.Enabled = false;
            }
            // With zero pages PageCount is 0, so 0 >= -1 disables Next while the check above
            // disables Prev.
            if (I_CurrentPage >= (int)ViewState["PageCount"] - 1)
            {
                LblNext.Enabled = false;
            }
            Lblcurrentpage.Text = (I_CurrentPage + 1).ToString();
            // Dropdown values are zero-based page indexes, matching ViewState["CurrentPage"].
            DLpage.SelectedIndex = DLpage.Items.IndexOf(DLpage.Items.FindByValue(I_CurrentPage.ToString()));
            // For example, page index 2 with 20 rows per page starts at row 40.
            int I_Startpoint = I_CurrentPage * pagesize;
            DataSet myDataSet = new DataSet();
            OleDbDataAdapter myDataAdapter = new OleDbDataAdapter(strQuery, odbConnection);
            // This Fill overload skips I_Startpoint rows of the full ordered result and keeps at
            // most pagesize rows, so paging happens on the client side.
            myDataAdapter.Fill(myDataSet, I_Startpoint, pagesize, "tb");
            List.DataSource = myDataSet.Tables["tb"].DefaultView;
            List.DataBind();
        }
        private void s_languageBind()
        {
            XmlDocument xd;
            LanguageItems = "";
            // Without language.xml next to the page, the language dropdown gets no items.
            if (System.IO.File.Exists(Server.MapPath("language.xml")))
            {
                xd = new XmlDocument();
                // External resources referenced by the XML are not resolved while loading.
                xd.XmlResolver = null;
                xd.Load(Server.MapPath("language.xml"));
                XmlNode xn = xd.SelectSingleNode("Language");
                XmlNodeList xnl = xn.ChildNodes;
                foreach (XmlNode x in xnl)
                {
                    // Each child of the Language root gives one item, its name attribute as text
                    // and its value attribute as value.
                    s_language.Items.Add(new ListItem(x.Attributes["name"].Value, x.Attributes["value"].Value));
                }
            }
        }
        private void LoadTable()
        {
            string str;
            OleDbCommand odbCommand;
            OleDbDataReader odbDataReader;
                // Fills D_htmltype with one item per pa_table row in xuhao order, showing
                // table_name and using thetable as the value.
                str = "select thetable,table_name from pa_table order by xuhao";
                odbCommand = new OleDbCommand(str, odbConnection);
                odbDataReader = odbCommand.ExecuteReader();
                while (odbDataReader.Read())
                {
                    D_htmltype.Items.Add(new ListItem(odbDataReader["table_name"].ToString(), odbDataReader["thetable"].ToString()));
                }
                odbDataReader.Close();

        }
        private void Page_Set1()
        {
            string sqlstr = (string)ViewState["Calculatesql"];
            OleDbCommand myOleDbCommand = new OleDbCommand(sqlstr, odbConnection);
            OleDbDataReader myOleDbDataReader = myOleDbCommand.ExecuteReader();
            int i;
            if (myOleDbDataReader.Read())
            {
                i = (int)myOleDbDataReader["co"];
            }
            else
            {
                i = 0;
            }
            Lblrecordcount.Text = i.ToString();
            int x;
            // Ceiling division: 45 rows at 20 per page give 45 / 20 + 1 = 3 pages, 40 rows give
            // exactly 2, and 0 rows give 0.
            if (i % pagesize == 0)
            {
                x = i / pagesize;
            }
            else
            {
                x = i / pagesize + 1;
            }
            // Items show one-based page numbers but carry zero-based indexes as values.
            DLpage.Items.Clear();
            for (int a = 0; a < x; a++)
            {
                DLpage.Items.Add(new ListItem((a + 1).ToString(), a.ToString()));
            }
            ViewState["PageCount"] = x;
            LblpageCount.Text = x.ToString();
        }
        protected void Data_Delete(object sender, CommandEventArgs e)
        {
			string DelName;
            string temp;
            string SQL_Insert;
            OleDbCommand myOleDbCommand;
            string[] arrFile;
            int si;
            string path;
            string bkXmlPath;
            // The Repeater's delete button carries the site id in CommandName and the site's
            // folder name in CommandArgument.
            int siteId = int.Parse(e.CommandName);
            DelName = e.CommandArgument.ToString();
            #region

            odbConnection.Open();
            temp = "select id from pa_lanmu where site_id=" + siteId;
            myOleDbCommand = new OleDbCommand(temp, odbConnection);
            OleDbDataReader myOleDbDataReader = myOleDbCommand.ExecuteReader();
            // A site that still has any pa_lanmu row is refused: the alert reloads the page and
            // Response.End stops processing.
            if (myOleDbDataReader.Read())
            {
                //弹出提示框
                Response.Write("<script type='text/javascript'>alert('此站点下存在栏目数据,不能直接删除!');location.href=location.href;</script>");
                Response.End();
            }
            else
            {
                myOleDbDataReader.Close();
                // Fixed tables holding per-site rows; every table named in pa_table is appended
                // below, and empty names from the split are skipped.
                string tls = "pa_webset,pa_lanmu,pa_sublanmu,pa_sort,pa_loginbox,pa_style,pa_comments,pa_collection,pa_adv,pa_slide,pa_vote,pa_vote_quesions,pa_vote_choices,pa_mood,pa_sign,pa_signdata,pa_link,pa_link_item,pa_reply,pa_replydata,pa_issue,pa_issuedata,pa_favourites,pa_pushdata,pa_alldata,pa_partparameter,pa_member_tgset,pa_adminpermission";
                temp = "select thetable from pa_table";
                myOleDbCommand = new OleDbCommand(temp, odbConnection);
                myOleDbDataReader = myOleDbCommand.ExecuteReader();
                while (myOleDbDataReader.Read())
                {
                    tls += "," + myOleDbDataReader["thetable"].ToString();
                }
                myOleDbDataReader.Read();
                arrFile = tls.Split(',');
                for (si = 0; si < arrFile.Length; si++)
                {
                    if (arrFile[si] != "")
                    {
                        SQL_Insert = "delete from " + arrFile[si] + " where site_id=" + siteId;
                        myOleDbCommand = new OleDbCommand(SQL_Insert, odbConnection);
                        myOleDbCommand.ExecuteNonQuery();
                    }
                }
                // Member files are moved to site 0 first, so the next update, which matches the
                // site id, no longer touches them.
                SQL_Insert = "update pa_file set site_id=0 where thetable='pa_member' and site_id=" + siteId;
                myOleDbCommand = new OleDbCommand(SQL_Insert, odbConnection);
                myOleDbCommand.ExecuteNonQuery();
                // Marks the site's remaining file records with detail_id -1 instead of deleting
                // them.
                SQL_Insert = "update pa_file set detail_id=-1 where site_id=" + siteId;
                myOleDbCommand = new OleDbCommand(SQL_Insert, odbConnection);
                myOleDbCommand.ExecuteNonQuery();
                // The pa_site row goes last, after all rows that refer to its id.
                SQL_Insert = "delete from pa_site where id=" + siteId;
                myOleDbCommand = new OleDbCommand(SQL_Insert, odbConnection);
                myOleDbCommand.ExecuteNonQuery();
                odbConnection.Close();
                //清除站点目录文件
                path = Server.MapPath("/e/upload/s" + siteId.ToString() + "/");
                if (System.IO.Directory.Exists(path))
                {
                    try
                    {
                        System.IO.Directory.Delete(path, true);
                    }
                    catch
                    {

                    }
                }
                //清除站点配置文件
                bkXmlPath = Server.MapPath("/e/incs/site_" + siteId + ".xml");
                if (System.IO.File.Exists(bkXmlPath))
                {
                    System.IO.File.Delete(bkXmlPath);
                }

                // An empty folder name skips this step, so the site root is never targeted through
                // an empty name.
                if (DelName != "")
                {
                    path = Server.MapPath("/" + DelName + "/");
                    if (System.IO.Directory.Exists(path))
                    {
                        try
                        {
                            System.IO.Directory.Delete(path, true);//删除整个目录
                        }
                        catch
                        {
                        }
                    }
                }
                // Reloads the m_head frame of the parent page as well as this page, then ends the
                // response.
                Response.Write("<script type='text/javascript'>parent.frames['m_head'].location.href=parent.frames['m_head'].location.href;location.href=location.href;</script>");
                Response.End();
            }
            #endregion
        }
        /// <summary>
        /// Formats a folder name for display: "abc" becomes "/abc/" and an empty name becomes the
        /// label for the root directory.
        /// </summary>
        protected string GetDir(string Dir)
        {
            if (Dir != "")
            {
                Dir = "/" + Dir + "/";
            }
            else
            {
                Dir = "根目录";
            }
            return Dir;
            
        }
        private void DeleteFile(string fullfilename)
        {
            // Acts only on site-relative paths containing "/e/upload/"; an empty path or one with
            // a colon returns without deleting.
            if (fullfilename == "" || fullfilename.IndexOf(":") >= 0 || fullfilename.IndexOf("/e/upload/") < 0)
            {
                return;
            }
            // Paths containing "/zdy/" are never deleted.
            if (fullfilename.IndexOf("/zdy/") >= 0)
            {
                return;
            }
            fullfilename = Server.MapPath(fullfilename);
            if (System.IO.File.Exists(fullfilename))
            {
                System.IO.File.Delete(fullfilename);
            }
        }       
        /// <summary>
        /// Builds the extra condition for the chosen column: a contains-match when a keyword is
        /// given, or a match on an empty value otherwise.
        /// </summary>
        private string GetFieldSql(string field)
        {
            string keyword = Request.QueryString["keyword"];
            if (keyword == null)
            {
                keyword = "";
            }
            keyword = keyword.Trim();
            if (keyword != "")
            {
                // Quotes in the keyword are doubled, so "O'Neil" becomes like '%O''Neil%'.
                return " and [" + field + "] like '%" + SqlFilter(keyword) + "%'";
            }
            return " and [" + field + "]=''";
        }
        protected void Data_Bound(object sender, RepeaterItemEventArgs e)
        {
            // Only data rows hold the Delete control; header, footer and separator items are
            // skipped.
            if (e.Item.ItemType == ListItemType.AlternatingItem ||
            e.Item.ItemType == ListItemType.Item)
            {
                LinkButton OrderCode = (LinkButton)e.Item.FindControl("Delete");
                // The browser confirmation runs before the postback, and cancelling it stops the
                // Data_Delete command.
                OrderCode.Attributes.Add("onclick", "return confirm('确定删除吗?这将同时删除此站点下相关数据。');");

            }
        }
        protected void Bt_Click(object sender, CommandEventArgs e)
        {
			string commandName;
            commandName = e.CommandName;
            bool IsPager;
            switch (commandName)
            {
                case "Next":
                    // Next moves forward only while the current index is below PageCount - 1, and
                    // Prev only while it is above 0; any other command just re-renders the current
                    // page.
                    IsPager = (int)ViewState["CurrentPage"] >= (int)ViewState["PageCount"] - 1;
                    if (IsPager == false)
                    {
                        ViewState["CurrentPage"] = (int)ViewState["CurrentPage"] + 1;
                    }
                    break;
                case "Prev":
                    IsPager = (int)ViewState["CurrentPage"] <= 0;
                    if (IsPager == false)
                    {
                        ViewState["CurrentPage"] = (int)ViewState["CurrentPage"] - 1;
                    }
                    break;
                default:
                    break;
            }
            odbConnection.Open();
            Page_Set();
            odbConnection.Close();
        }
        protected void Page_Changed(object sender, EventArgs e)
        {
            // The selected value is the zero-based page index set by Page_Set1.
            int xx = int.Parse(DLpage.SelectedItem.Value);
            ViewState["CurrentPage"] = xx;
            odbConnection.Open();
            Page_Set();
            odbConnection.Close();
        }
        /// <summary>
        /// The domain parameter hides the field, so this.domain is the current server name.
        /// </summary>
        protected string CkDisabled(string html, string domain)
        {
            string Disabled = "";
            if (html == "0")
            {
                Disabled = "disabled";
            }
            // A row whose domain, trimmed and lower-cased, is non-empty and differs from the
            // current server name is disabled; for example, "Site.Local " matches site.local. A
            // row with html equal to "0" is disabled either way.
            domain = domain.ToLower().Trim();
            if (domain != "" && domain != this.domain)
            {
                Disabled = "disabled";
            }
            return Disabled;

        }
        #region 防注入代码


        /// <summary>
        /// Doubles single quotes so the text can sit inside a quoted literal; null or empty gives
        /// "".
        /// </summary>
        private string SqlFilter(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            str = str.Replace("'", "''");
            return str;
        }
        private bool IsSafeWord(string sqlInput)
        {
            // Lower-cases the input, then rejects it if any character falls outside digits, a-z,
            // underscore and hyphen; null or empty returns false.
            if (string.IsNullOrEmpty(sqlInput)) { return false; }
            string allowedChars = "0123456789abcdefghijklmnopqrstuvwxyz_-";
            int i;
            string sqlInput_Low = sqlInput.ToLower();
            for (i = 0; i < sqlInput_Low.Length; i++)
            {
                if (allowedChars.IndexOf(sqlInput_Low[i]) == -1)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// True only for a non-empty string of ASCII digits, so signs, spaces and decimal points
        /// are rejected.
        /// </summary>
        private bool IsNumeric(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string allowedChars = "0123456789",
                                       iStr;
                int i;
                for (i = 0; i < value.Length; i++)
                {
                    iStr = value[i].ToString();
                    if (allowedChars.IndexOf(iStr) == -1)
                        return false;
                }
                return true;
            }
            return false;
        }
        #endregion

    }
}
