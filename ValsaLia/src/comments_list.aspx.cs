/*
 * Lists the comments attached to one content table of the site named by the SiteId cookie, one
 * page at a time, and lets an admin check, uncheck, delete and reply to them. On first load
 * Page_Load builds a list query and a count query from query-string filters and stores them in
 * ViewState with the zero-based current page, so postbacks reuse them instead of rebuilding them.
 * CalculatePage turns the count into PageCount. BindData fetches one page of ids, reloads the full
 * rows through get_detail and binds them to the repeater. Each handler opens the shared
 * connection, writes its change, then re-runs CalculatePage where it calls it, followed by
 * BindData.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ValsaLia
{
    public class comments_list : Page
    {
        protected Repeater List;
        protected Label Lblrecordcount;
        protected Label Lblcurrentpage;
        protected Label LblpageCount;
        protected Button LblPrev;
        protected Button LblNext;
        protected TextBox Tb_pagesize;
        protected TextBox Sname;
        protected DropDownList DLpage;
        protected DropDownList DLtype;

        /// <summary>
        /// Created per request in Page_Load. Callers open it around CalculatePage, BindData and
        /// Run, and the helpers that run during binding, such as Get_Title, expect it to be open
        /// already.
        /// </summary>
        private OleDbConnection conn;
        protected string Table_Name;
        int SiteId;
        int Recordcount;
        int pagesize;
        string theClassName;
        /// <summary>
        /// theurlpath and html are filled by get_domain at the start of every BindData, because
        /// plain fields do not survive a postback.
        /// </summary>
        string theurlpath;
        string html;
        string theadminuser;
        //-------------------------------
        protected void Page_Load(Object src, EventArgs e)
        {
            Master_Valicate pagevaliate = new Master_Valicate();
            pagevaliate.Master_Check();
            theadminuser = pagevaliate._UserName;
            // Throws if the SiteId cookie is missing or is not a whole number, so the page needs
            // that cookie set before it is requested.
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);
            theClassName = Request.QueryString["table"];
            // The table name is pasted straight into SQL text, both as a value here and as a table
            // name in Calculateorders and Get_Title, so it is limited to letters, digits and
            // underscores. Response.End stops the request when it fails.
            if (!IsSafeStr(theClassName))
            {
                Response.Write("<script>alert('无效table');history.back()</script>");
                Response.End();
            }
            // A missing or non-numeric pagesize falls back to 15. This runs on postbacks too, so
            // the size always comes from the current query string.
            if (!IsNum(Request.QueryString["pagesize"]))
            {
                pagesize = 15;

            }
            else
            {
                pagesize = int.Parse(Request.QueryString["pagesize"]);

            }
            Tb_pagesize.Text = pagesize.ToString();
            conn = new Conn().OleDbConn();


            // On postback the SQL and page index come from ViewState. Run does nothing unless the
            // form posted a non-empty "ids" field, which leaves button and dropdown events to
            // their own handlers.
            if (IsPostBack)
            {
                conn.Open();
                Run(Request.Form["act"]);
                conn.Close();

            }
            else
            {
                // Holds extra " and ..." conditions that are appended to both the list query and
                // the count query, so the two always describe the same rows.
                string str = "";
                if (IsNum(Request.QueryString["detailid"]))
                    str = str + " and detail_id=" + int.Parse(Request.QueryString["detailid"]);
                //验证审核状态
                if (IsSafeStr(Request.QueryString["type"]))
                {
                    string atype;
                    atype = Request.QueryString["type"];
                    // Only "unchecked" and "checked" add a condition. Any other safe value shows
                    // comments in both states.
                    switch (atype)
                    {
                        case "unchecked":
                            str += " and checked=0";

                            break;
                        case "checked":
                            str += " and checked=1";
                            break;
                    }
                }
                //得到搜索字段
                if (Request.QueryString["keyword"] != "")
                {
                    // Quotes are doubled and the wildcards are bracketed so they match literally.
                    // For example, a keyword of 5%_a becomes 5[%][_]a inside the pattern.
                    str += " and content like '%" + MakeSqlString(Request.QueryString["keyword"]) + "%'";
                }
                //设置排序条件
                string Order = "id desc";
                // The sort text may contain only letters, digits, underscores, spaces and commas.
                // "checked asc,id desc" passes, but anything with parentheses or quotes falls back
                // to "id desc".
                if (Request.QueryString["order"] != "" && Request.QueryString["order"] != null && IsSafeOrder(Request.QueryString["order"]))
                {
                    Order = Request.QueryString["order"];
                }
                // Kept separately because get_detail has to sort again. Its id IN (...) query does
                // not return rows in the paged order by itself.
                this.ViewState["order_str"] = Order;

                // Only ids are selected here. BindData skips to the wanted page in these rows and
                // loads the full rows afterwards.
                this.ViewState["sql"] = "select id from pa_comments where thetable='" + theClassName + "' and site_id=" + SiteId + str + " order by " + Order;
                //设置总记录数
                this.ViewState["Calculatesql"] = "select count(id) as co from pa_comments where thetable='" + theClassName + "' and site_id=" + SiteId + str;
                //设置当前页从零开始      
                this.ViewState["CurrentPage"] = 0;
                //连接数据库       
                conn.Open();
                CalculatePage();
                BindData();
                conn.Close();
            }
        }
        //-------------------------------
        void CalculatePage()
        {
            //执行SQL得到总记录数
            string calculateSql = ViewState["Calculatesql"].ToString();
            OleDbCommand mycalcommand = new OleDbCommand(calculateSql, conn);
            OleDbDataReader dr = mycalcommand.ExecuteReader();
            if (dr.Read())
            {
                // The cast expects the count to come back as a 32-bit integer.
                Recordcount = (int)dr["co"];
            }
            else
            {
                Recordcount = 0;

            }
            Lblrecordcount.Text = Recordcount.ToString();
            //设置总页数
            if (Recordcount % pagesize != 0)
            {
                ViewState["PageCount"] = Recordcount / pagesize + 1;
            }
            else
            {
                ViewState["PageCount"] = Recordcount / pagesize;
            }
            // With no records PageCount stays 0 in ViewState, which the paging code relies on, but
            // the label still shows 1.
            if ((int)ViewState["PageCount"] == 0)
                LblpageCount.Text = "1";
            else
                LblpageCount.Text = ((int)ViewState["PageCount"]).ToString();
        }

        //-------------------------------
        public void BindData()
        {
            // Must run before binding, because the URL helpers used by the repeater read html and
            // theurlpath.
            get_domain(SiteId);
            // When a detailid is given, the item's comments column is set to the filtered
            // comment count.
            Calculateorders();
            string sql = (string)ViewState["sql"];
            int currentpage = (int)ViewState["CurrentPage"];
            int pagecount = (int)ViewState["PageCount"];
            LblPrev.Enabled = true;
            LblNext.Enabled = true;

            if (currentpage <= 0)
                LblPrev.Enabled = false;



            // With PageCount 0, currentpage 0 is at least -1, so Next is disabled as well as Prev.
            if (currentpage >= pagecount - 1)
                LblNext.Enabled = false;



            //清除页下拉框
            DLpage.Items.Clear();
            //设置若过多页自动简化中间显示项 start

            int startPage;
            int endPage;
            // Below page 200 the dropdown lists pages 1 to 200. From page 200 on it lists 100
            // pages on each side of the current one, plus the first page and "..." markers. Each
            // item's value is a zero-based page index.
            int limit2 = 200;//从第几页开始简化
            if (currentpage >= limit2)
            {
                int delta = 100;//当前页与最开始保留简化列的间距
                startPage = currentpage - delta;
                endPage = currentpage + delta;

                DLpage.Items.Add(new ListItem("1", "0"));//手动添加第一项
                // This "..." item jumps to the page just before the window. For example, at
                // currentpage 250 the window starts at 150, so the item's value is 149.
                DLpage.Items.Add(new ListItem("...", (startPage - 1).ToString()));
            }
            else
            {
                startPage = 0;
                endPage = limit2;
            }
            // Trims the window at the last page. With pagecount 0 no numbered items are added.
            if (endPage >= pagecount)
            {
                endPage = pagecount;
            }

            for (int i = startPage; i < endPage; i++)
            {
                DLpage.Items.Add(new ListItem((i + 1).ToString(), i.ToString()));

            }
            // Example: currentpage 250 with 1000 pages gives endPage 350, so "..." jumps to index
            // 350 and the final item shows 1000 with value 999. With 351 pages, endPage 350 equals
            // pagecount-1, so no "..." is added and only the last page is appended.
            if (pagecount > limit2 && endPage < pagecount - 1)
            {
                DLpage.Items.Add(new ListItem("...", endPage.ToString()));
            }
            if (endPage < pagecount)
            {
                DLpage.Items.Add(new ListItem(pagecount.ToString(), (pagecount - 1).ToString()));
            }

            //设置若过多页自动简化中间显示项 end

            //触发页下拉框       
            DLpage.SelectedIndex = DLpage.Items.IndexOf(DLpage.Items.FindByValue(currentpage.ToString()));
            //显示当前页
            Lblcurrentpage.Text = ((int)ViewState["CurrentPage"] + 1).ToString();

            int startIndex = currentpage * pagesize;
            OleDbDataAdapter da = new OleDbDataAdapter(sql, conn);
            DataSet ds = new DataSet();
            // The adapter reads and throws away the rows before startIndex. For example, page
            // index 2 at 15 per page keeps rows 30 to 44.
            da.Fill(ds, startIndex, pagesize, "default");
            // Swaps the id-only rows for full comment rows, keeping the same table name so the
            // repeater binds to "default".
            ds = get_detail(ds, "pa_comments", (string)ViewState["order_str"]);
            List.DataSource = ds.Tables["default"].DefaultView;
            List.DataBind();
        }

        DataSet get_detail(DataSet ds, string tablename, string order_str)
        {
            int num = ds.Tables["default"].Rows.Count;
            // Starting with "0" keeps the IN list valid when the page is empty. For example, ids 7
            // and 9 give in(0,7,9).
            string id_str = "0";
            if (num > 0)
            {

                for (int i = 0; i < num; i++)
                {
                    DataRow myrow = ds.Tables["default"].Rows[i];
                    id_str = id_str + "," + myrow["id"].ToString();

                }

            }
            // Removes the id-only rows so the next Fill puts the full rows into the same "default"
            // table.
            ds.Clear();
            string detail_sql = "select * from " + tablename + " where id in(" + id_str + ") order by " + order_str;


            OleDbDataAdapter da = new OleDbDataAdapter(detail_sql, conn);
            da.Fill(ds, "default");
            DataSet ds1 = ds;
            return ds1;
        }




        /// <summary>
        /// Reuses the count query, so the stored count follows the same check-state and keyword
        /// filters as the list.
        /// </summary>
        void Calculateorders()
        {
            if (IsNum(Request.QueryString["detailid"]))
            {
                OleDbCommand mycountcommand = new OleDbCommand(ViewState["Calculatesql"].ToString(), conn);
                int count = Convert.ToInt32(mycountcommand.ExecuteScalar());
                string strSql = "update " + theClassName + " set comments=" + count + " where id=" + Request.QueryString["detailid"];
                OleDbCommand mycommandt = new OleDbCommand(strSql, conn);
                mycommandt.ExecuteNonQuery();
            }
        }
        //-------------------------------
        protected void Bt_Click(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "Prev":
                    // Bounds are checked against the stored PageCount. Paging does not re-run
                    // CalculatePage, so the count from the last recount is reused.
                    if ((int)ViewState["CurrentPage"] > 0)
                        ViewState["CurrentPage"] =
                               (int)ViewState["CurrentPage"] - 1;
                    break;
                case "Next":
                    if ((int)ViewState["CurrentPage"] < (int)ViewState["PageCount"] - 1)
                        ViewState["CurrentPage"] =
                               (int)ViewState["CurrentPage"] + 1;
                    break;
            }
            conn.Open();
            BindData();
            conn.Close();
        }
        //-------------------------------
        protected void Page_Changed(Object sender, System.EventArgs e)
        {
            // The "..." items carry real page indexes, so choosing one jumps straight to that
            // page.
            int NewPage = int.Parse(DLpage.SelectedItem.Value);
            if (NewPage != (int)ViewState["CurrentPage"])
                ViewState["CurrentPage"] = NewPage;
            conn.Open();
            BindData();
            conn.Close();
        }
        //-------------------------------
        protected void Data_Bound(Object src, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType ==
                    ListItemType.AlternatingItem)
            {
                LinkButton MyLinkButton; ;
                MyLinkButton = (LinkButton)e.Item.FindControl("Delete");
                Label LabelChecked = (Label)e.Item.FindControl("Lb_checked");
                // Each row's delete link asks for confirmation in the browser before it posts
                // back.
                MyLinkButton.Attributes.Add("onclick", "return confirm('确定删除吗？');");
            }
        }

        protected void Data_Reply(Object src, CommandEventArgs e)
        {

            // The reply button carries the comment id in CommandName and the repeater item index
            // in CommandArgument. The index is used to find that row's reply textbox.
            int id = int.Parse(e.CommandName);
            string re_content;
            int j = int.Parse(e.CommandArgument.ToString());
            re_content = ((TextBox)List.Items[j].FindControl("tb_reply")).Text;

            conn.Open();
            // The reply text is passed as an OleDb parameter. OleDb matches "?" placeholders by
            // position, so the "@reply" name does not affect the binding.
            string strSql = "update pa_comments set reply=? where id=" + id;
            OleDbCommand mycommand = new OleDbCommand(strSql, conn);
            mycommand.Parameters.AddWithValue("@reply", re_content);
            mycommand.ExecuteNonQuery();
            conn.Close();
            // The connection is closed before logging and reopened for the rebind, so it is never
            // left open across the Log call.
            Log mylog = new Log();
            mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, theadminuser, "评论回复");
            conn.Open();
            BindData();
            conn.Close();

        }

        //-------------------------------
        protected void Data_Checked(Object sender, CommandEventArgs e)
        {
            int num = int.Parse(e.CommandName);
            conn.Open();
            string strSql = "update pa_comments set checked=1 where id=" + num;
            OleDbCommand mycommand = new OleDbCommand(strSql, conn);
            mycommand.ExecuteNonQuery();
            conn.Close();
            Log mylog = new Log();
            mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, theadminuser, "评论审核");
            conn.Open();
            // Recounted because, under a "type" filter, a newly checked comment can drop out of
            // the list and change the page count.
            CalculatePage();
            BindData();
            conn.Close();
        }
        //-------------------------------
        protected void Data_Delete(Object sender, CommandEventArgs e)
        {
            int num = int.Parse(e.CommandName);
            conn.Open();
            string strSql = "delete from pa_comments  where id=" + num;
            OleDbCommand mycommand = new OleDbCommand(strSql, conn);
            mycommand.ExecuteNonQuery();
            conn.Close();

            Log mylog = new Log();
            mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, theadminuser, "评论删除");

            conn.Open();
            // Recounted because a deletion can shrink the page count. CurrentPage is not moved
            // back, so an emptied last page shows no rows.
            CalculatePage();
            BindData();
            conn.Close();
        }
        //-------------------------------
        void Run(string flag)
        {
            string id_str;
            id_str = Request.Form["ids"];
            // Postbacks without selected ids, such as the paging buttons, return here and leave
            // the work to their own handlers.
            if (string.IsNullOrEmpty(id_str))
            {
                return;
            }
            string[] id_arr;
            // The ids come as a comma-separated list, and int.Parse throws on any entry that is
            // not a whole number.
            id_arr = id_str.Split(',');
            switch (flag)
            {
                case "checked":
                    for (int i = 0; i < id_arr.Length; i++)
                    {
                        string strSql;
                        strSql = "update pa_comments set checked=1 where id=" + int.Parse(id_arr[i]);
                        OleDbCommand mycommand = new OleDbCommand(strSql, conn);
                        mycommand.ExecuteNonQuery();
                    }
                    break;

                case "unchecked":
                    for (int i = 0; i < id_arr.Length; i++)
                    {
                        string strSql;
                        strSql = "update pa_comments set checked=0 where id=" + int.Parse(id_arr[i]);
                        OleDbCommand mycommand = new OleDbCommand(strSql, conn);
                        mycommand.ExecuteNonQuery();
                    }
                    break;
                case "delete":
                    for (int i = 0; i < id_arr.Length; i++)
                    {
                        string strSql;
                        strSql = "delete from pa_comments where id=" + int.Parse(id_arr[i]);
                        OleDbCommand mycommand = new OleDbCommand(strSql, conn);
                        mycommand.ExecuteNonQuery();
                    }
                    break;

            }
            conn.Close();
            conn.Open();
            // Only a bulk delete recounts pages before rebinding. An unknown flag changes nothing
            // but still rebinds.
            if (flag != "delete")
            {
                BindData();
            }
            else
            {
                CalculatePage();
                BindData();
            }
            conn.Close();

        }
 
        protected string Get_state(string str)
        {
            string text = "";
            // Only "0" counts as unchecked and is shown in red. Any other value shows as checked.
            if (str.Trim() == "0")
            {
                text = "<font color=#ff0000>未审核</font>";
            }
            else
            {
                text = "已审核";
            }
            return text;
        }

        protected string GetUserName(string username, string ismember)
        {
            string str = "";

            // Guests (ismember "0") get their name as encoded text. Members get it as a link whose
            // query value is URL-encoded and whose visible text is HTML-encoded.
            if (ismember == "0")
            {
                str = Server.HtmlEncode(username);
            }
            else
            {
                str += "<a href='member_info.aspx?username=" + Server.UrlEncode(username) + "'>";
                str += Server.HtmlEncode(username) + "</a>";
            }

            return str;

        }

        //-------------------------------
        protected string Get_Title(string Id)
        {


            string text = "";

            // Runs on the shared connection, so it works only while BindData holds it open.
            string TitleSql = "select * from " + theClassName + " where id=" + Id;


            int new_id = int.Parse(Id);

            OleDbCommand mycommand = new OleDbCommand(TitleSql, conn);
            OleDbDataReader MyDataReader = mycommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                // The "pa_zt" table has its own directory and file columns. Every other table is
                // expected to have static_dir, static_file, lanmu_id, sublanmu_id and zdy_url
                // columns. No matching row gives an empty string.
                if (theClassName == "pa_zt")
                {
                    text = "<a href='" + ZtUrl(MyDataReader["zt_dir"].ToString(), MyDataReader["zt_file"].ToString(), Id) + "' target='the_view'>" + Server.HtmlEncode(MyDataReader["title"].ToString()) + "</a>";

                }
                else
                {

                    text = "<a href='" + GetHtmlFile(MyDataReader["static_dir"].ToString(), MyDataReader["static_file"].ToString(), MyDataReader["lanmu_id"].ToString(), MyDataReader["sublanmu_id"].ToString(), Id, MyDataReader["zdy_url"].ToString()) + "'  target='the_view'>" + Server.HtmlEncode(MyDataReader["title"].ToString()) + "</a>";

                }


            }
            else
            {
                text = "";
            }

            return text;
        }

        //-------------------------------
        protected string ZtUrl(string Zt_Dir, string Zt_File, string Id)
        {
            string text;
            // With the site's html flag "1" the link points to the static file under the site
            // path. Otherwise it points to the dynamic page with the id.
            if (html == "1")
            {
                text = theurlpath + Zt_Dir + "/" + Zt_File;
            }
            else
            {
                text = "/e/zt/index.aspx?id=" + Id;

            }
            return text;
        }
        //-------------------------------
        private string GetHtmlFile(string static_dir, string static_file, string lanmu_id, string sublanmu_id, string id, string zdy_url)
        {
            string text;
            // A non-empty zdy_url always wins. Next comes the static file when html is "1", then
            // the dynamic index page. For example, theurlpath "/news/", static_dir "sports", id
            // "12" and an empty static_file give "/news/sports/12.html".
            if (zdy_url != "")
            {
                text = zdy_url;
            }
            else if (html == "1")
            {
                text = theurlpath + static_dir + "/" + (static_file == "" ? id + ".html" : static_file);
            }
            else
            {
                text = theurlpath + "index.aspx?lanmuid=" + lanmu_id + "&sublanmuid=" + sublanmu_id + "&id=" + id;
            }

            return text;

        }



        //-------------------------------
        void get_domain(int id)
        {
            string text = "select * from pa_site where id=" + id;
            OleDbCommand mycommand = new OleDbCommand(text, conn);
            OleDbDataReader MyDataReader = mycommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                string directory = MyDataReader["directory"].ToString();
                string domain = MyDataReader["domain"].ToString();
                html = MyDataReader["html"].ToString();
                // A domain gives domain + "/". Without one, directory "site2" gives "/site2/", and
                // an empty directory gives "/".
                if (domain != "")
                {
                    theurlpath = domain + "/";
                }
                else if (directory == "")
                {
                    theurlpath = "/";
                }
                else
                {
                    theurlpath = "/" + directory + "/";
                }
            }
            else
            {
                theurlpath = "";
                // An unknown site id sends the whole window to login.aspx and ends the request.
                Response.Write("<script type='text/javascript'>alert('无效的siteid');top.location.href='login.aspx'</script>");
                Response.End();
            }
            MyDataReader.Close();
        }
        //-------------------------------
        bool IsSafeStr(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            string allowed = "0123456789abcdefghijklmnopqrstuvwxyz_";
            // Lowercasing first lets uppercase letters pass too.
            string lower = str.ToLower();
            for (int i = 0; i < lower.Length; i++)
            {
                if (allowed.IndexOf(lower[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        bool IsSafeOrder(string str)
        {
            // Unlike IsSafeStr, an empty string passes here. Page_Load rejects null and empty
            // before calling it.
            string allowed = "0123456789abcdefghijklmnopqrstuvwxyz_ ,";
            string lower = str.ToLower();
            for (int i = 0; i < lower.Length; i++)
            {
                if (allowed.IndexOf(lower[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        bool IsNum(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            string digits = "0123456789";
            // Accepts ASCII digits only, so signs, spaces and decimal points fail.
            for (int i = 0; i < str.Length; i++)
            {
                if (digits.IndexOf(str[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        string MakeSqlString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            str = str.Replace("'", "''");
            str = str.Replace("\"", "\"");
            str = str.Replace("_", "[_]");
            str = str.Replace("%", "[%]");
            return str;
        }

        //-------------------------------
        protected string ubb(string str)
        {
            // Angle brackets are escaped before line breaks become <br>, so the inserted tags are
            // not escaped themselves.
            str = str.Replace("<", "&lt;");
            str = str.Replace(">", "&gt;");
            str = str.Replace("\r\n", "<br>");
            str = str.Replace(" ", "&nbsp;");
            string text = str;
            return text;
        }
    }
}
