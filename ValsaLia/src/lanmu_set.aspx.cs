/*
 * Lets an admin edit one lanmu record, chosen by the numeric id in the query string, together with
 * its pa_partparameter row that has sublanmu_id 0. On the first GET, Page_Load checks the admin
 * and site, then Data_Bind copies the pa_lanmu and pa_partparameter values into the form controls.
 * On postback, Data_Update writes the form back to both tables and renames matching pa_sublanmu
 * paths. It then calls Build_Static to regenerate static output when the site's html flag is "1",
 * and logs the edit. All queries share the single myconn connection, which each entry point opens
 * and closes itself.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ValsaLia
{
    /// <summary>
    /// 栏目设置
    /// </summary>
    public class lanmu_set : System.Web.UI.Page
    {
        protected TextBox tb_name, tb_dir, tb_csspath, tb_url, Headzdy, Wztopzdy, Lanmuzdy, Dropmenuzdy, Banner, SmallBanner, Wzbottomzdy, tb_title, tb_keywords, tb_description;
        protected DropDownList D_Html;
        protected Label Lb_OldFile, lb_dir, lb_name;
        /// <summary>
        /// These are protected, so the page class compiled from the .aspx, which derives from this
        /// one, can read them. They hold the values Data_Bind and Data_Update load from the
        /// database or the form.
        /// </summary>
        protected string Is_Static, FieldId, Fdir, IsZt, Location_Style, LanmuType, Lanmu_Show;
        private OleDbConnection myconn;
        private string AdminName, AdminPower, AdminDomain, RecordInfo;
        /// <summary>
        /// AdminRank starts as the SiteId cookie value and serves as the site key in every query.
        /// Page_Load may reset it to 0 on the first request.
        /// </summary>
        private int AdminRank, LanmuId, Log_result;

        #region 取出FormCookies中的用户名,密码进行验证,然后将栏目信息绑定到网页中
        protected void Page_Load(object src, EventArgs e)
        {
            Master_Valicate master = new Master_Valicate();
            master.Master_Check();
            AdminName = master._UserName;
            AdminPower = master._LC;
            AdminDomain = master._Domain;
            // int.Parse throws if the SiteId cookie is absent or not numeric.
            AdminRank = int.Parse(Request.Cookies["SiteId"].Value);
            if (!IsNum(Request.QueryString["id"]))
            {
                Response.Write("参数错误");
                Response.End();
            }
            // IsNum accepts only ASCII digits, so the only way int.Parse can still fail here is
            // overflow, for values above int.MaxValue.
            LanmuId = int.Parse(Request.QueryString["id"]);
            Conn myconnstring = new Conn();
            // The connection is created on every request but opened only where it is used: here
            // for the first request, and inside Data_Update on postback.
            myconn = myconnstring.OleDbConn();
            if (!IsPostBack)//如果不是Post数据
            {
                // The power check runs only when the master_lanmuset cookie exists. A failed check
                // sets AdminRank to 0, so the site lookup and all later queries use site id 0.
                if (Request.Cookies["master_lanmuset"] != null)
                {
                    if (Check_Power() == false)
                    {
                        AdminRank = 0;
                    }
                }
                myconn.Open();
                Get_SiteStatic(AdminRank);
                Data_Bind();
                myconn.Close();
            }
        }

        /// <summary>
        /// Sets Is_Static from the html column of the pa_site row for SiteId. If there is no row,
        /// it closes the reader and connection, alerts the user and ends the response, so callers
        /// never continue without a site.
        /// </summary>
        private void Get_SiteStatic(int SiteId)
        {
            string strcmd;
            strcmd = "select [html] from pa_site where id=" + SiteId;
            OleDbCommand mycomm = new OleDbCommand(strcmd, myconn);
            OleDbDataReader myreader = mycomm.ExecuteReader();
            if (myreader.Read() == false)
            {
                Is_Static = "0";
                myreader.Close();
                myconn.Close();
                Response.Write("<script language=javascript>alert('无效的siteid!');top.location.href='login.aspx'</script>");
                Response.End();
            }
            else
            {
                Is_Static = myreader["html"].ToString();
            }
            myreader.Close();
        }
        #endregion

        #region 绑定栏目信息
        /// <summary>
        /// Data_Bind must run on an open connection and after Get_SiteStatic. The second query uses
        /// AdminRank, which Page_Load may already have changed.
        /// </summary>
        private void Data_Bind()
        {
            string strcmd;
            strcmd = "select site_dir,name,lanmu_dir,[html],zdy_dropmenu,zdy_url,iszt,thetype,location_style,show from pa_lanmu where id=" + LanmuId;
            OleDbCommand mycomm = new OleDbCommand(strcmd, myconn);
            OleDbDataReader myreader = mycomm.ExecuteReader();
            if (myreader.Read())
            {
                LanmuType = myreader["thetype"].ToString();
                Location_Style = myreader["location_style"].ToString();
                IsZt = myreader["iszt"].ToString();
                // Example: site_dir "abc" gives "/abc/", and an empty site_dir gives "/".
                Fdir = (myreader["site_dir"].ToString() == "") ? "/" : "/" + myreader["site_dir"].ToString() + "/";
                tb_name.Text = myreader["name"].ToString();
                lb_name.Text = myreader["lanmu_dir"].ToString();
                tb_dir.Text = myreader["lanmu_dir"].ToString();
                lb_dir.Text = myreader["lanmu_dir"].ToString();
                tb_url.Text = myreader["zdy_url"].ToString();
                Dropmenuzdy.Text = myreader["zdy_dropmenu"].ToString();
                // If no list item has the stored value, FindByValue returns null, IndexOf returns
                // -1 and the selection is cleared.
                D_Html.SelectedIndex = D_Html.Items.IndexOf(D_Html.Items.FindByValue(myreader["html"].ToString()));
                Lanmu_Show = myreader["show"].ToString();
            }
            else
            {
                Response.Write("<script language=javascript>alert('无效的id!');top.location.href='login.aspx'</script>");
                Response.End();
            }
            myreader.Close();
            strcmd = "select * from pa_partparameter where site_id=" + AdminRank + " and lanmu_id=" + LanmuId + " and sublanmu_id=0";
            mycomm = new OleDbCommand(strcmd, myconn);
            myreader = mycomm.ExecuteReader();
            // When no parameter row exists, the text boxes keep their markup defaults and FieldId
            // stays null. Data_Update then inserts a new row.
            if (myreader.Read())
            {
                FieldId = myreader["id"].ToString();
                tb_csspath.Text = myreader["zdy_csspath"].ToString();
                tb_title.Text = myreader["zdy_title"].ToString();
                tb_keywords.Text = myreader["zdy_keywords"].ToString();
                tb_description.Text = myreader["zdy_description"].ToString();
                Headzdy.Text = myreader["zdy_head"].ToString();
                Wztopzdy.Text = myreader["zdy_wztop"].ToString();
                Lanmuzdy.Text = myreader["zdy_lanmu"].ToString();
                Banner.Text = myreader["zdy_banner"].ToString();
                SmallBanner.Text = myreader["zdy_smallbanner"].ToString();
                Wzbottomzdy.Text = myreader["zdy_bottom"].ToString();
            }
            myreader.Close();
        }
        #endregion

        #region 更新数据
        protected void Data_Update(object src, EventArgs e)
        {
            string strcmd, titlestr;
            DataRow myrow;
            myconn.Open();
            // A blank name falls back to the text of lb_name. Data_Bind filled that label from
            // lanmu_dir, not from name.
            if (tb_name.Text.Trim() == "")
            {
                titlestr = lb_name.Text.Trim();
            }
            else
            {
                titlestr = tb_name.Text.Trim();
            }
            string pathstr;
            if ((tb_dir.Text.Trim() != ""))
            {
                pathstr = tb_dir.Text.Trim();
            }
            else
            {
                pathstr = lb_dir.Text.Trim();
            }
            Location_Style = Request.Form["location_style"];
            Lanmu_Show = Request.Form["lanmu_show"];
            OleDbCommand mycomm;
            // The duplicate check and the pa_sublanmu rename run only when a non-blank path
            // differs from the one loaded at bind time.
            if (tb_dir.Text.Trim() != "" && tb_dir.Text.Trim() != lb_dir.Text.Trim())
            {
                // The check looks for other rows of type 'normal' on the same site with the new
                // path. If one is found, the message goes to the parent frame and the response
                // ends before any update.
                strcmd = "select id from pa_lanmu where [thetype]='normal' and lanmu_dir='" + doSqlStr(pathstr) + "' and site_id=" + AdminRank + " and id<>" + LanmuId;
                OleDbDataReader myreader;
                mycomm = new OleDbCommand(strcmd, myconn);
                myreader = mycomm.ExecuteReader();
                if (myreader.Read())
                {
                    Response.Write("<script>parent.postover('" + pathstr + "已经存在,请重新设置栏目路径!');</script>");
                    Response.End();
                }
                myreader.Close();
                // Only sublanmu rows with a non-empty lanmu_dir take the new path. Rows with an
                // empty path are left as they are.
                strcmd = "update pa_sublanmu set lanmu_dir='" + doSqlStr(pathstr) + "' where lanmu_id=" + LanmuId + " and lanmu_dir<>''";
                mycomm = new OleDbCommand(strcmd, myconn);
                mycomm.ExecuteNonQuery();
            }
            // int.Parse throws if the posted location_style field is missing or not numeric, and
            // in that case nothing in pa_lanmu is written.
            strcmd = "update pa_lanmu set name='" + doSqlStr(titlestr) + "',lanmu_dir='" + doSqlStr(pathstr) + "',zdy_url='" + doSqlStr(tb_url.Text) + "',[html]=" + int.Parse(D_Html.SelectedItem.Value) + ",zdy_dropmenu='" + doSqlStr(Dropmenuzdy.Text) + "',location_style=" + int.Parse(Location_Style) + ",show='" + doSqlStr(Lanmu_Show) + "' where id=" + LanmuId;
            mycomm = new OleDbCommand(strcmd, myconn);
            mycomm.ExecuteNonQuery();
            strcmd = "select * from pa_partparameter where site_id=" + AdminRank + " and lanmu_id=" + LanmuId + " and sublanmu_id=0";
            DataSet myds = new DataSet();
            OleDbDataAdapter mydata = new OleDbDataAdapter(strcmd, myconn);
            // The command builder derives the INSERT and UPDATE commands from the select, so
            // mydata.Update can save either a new row or an edited one.
            OleDbCommandBuilder mycmdbuilder = new OleDbCommandBuilder(mydata);
            mydata.Fill(myds, "table1");
            if (myds.Tables["table1"].Rows.Count == 0)
            {
                myrow = myds.Tables["table1"].NewRow();
            }
            else
            {
                myrow = myds.Tables["table1"].Rows[0];
            }
            myrow["zdy_csspath"] = tb_csspath.Text.Trim();
            myrow["zdy_title"] = tb_title.Text;
            myrow["zdy_keywords"] = tb_keywords.Text;
            // Example: a 300-character description is stored as its first 250 characters.
            if (tb_description.Text.Length <= 250)
            {
                myrow["zdy_description"] = tb_description.Text;
            }
            else
            {
                myrow["zdy_description"] = tb_description.Text.Substring(0, 250);
            }
            myrow["zdy_head"] = Headzdy.Text;
            myrow["zdy_wztop"] = Wztopzdy.Text;
            myrow["zdy_lanmu"] = Lanmuzdy.Text;
            myrow["zdy_banner"] = Banner.Text;
            myrow["zdy_smallbanner"] = SmallBanner.Text;
            myrow["zdy_bottom"] = Wzbottomzdy.Text;
            // The table is still empty at this point only when a new row is being created. That
            // row then gets its key columns and zero defaults before it is added.
            if (myds.Tables["table1"].Rows.Count == 0)
            {
                myrow["site_id"] = AdminRank;
                myrow["lanmu_id"] = LanmuId;
                myrow["sublanmu_id"] = 0;
                myrow["zt_id"] = 0;
                myrow["ismember"] = 0;
                myrow["issearch"] = 0;
                myds.Tables["table1"].Rows.Add(myrow);
            }
            mydata.Update(myds, "table1");
            RecordInfo = "";
            Log_result = 1;
            // Build_Static needs the connection still open. Any build error it records in
            // RecordInfo and Log_result goes into the log entry below.
            Build_Static();
            myconn.Close();
            Log mylog = new Log();
            // The log uses the SiteId cookie rather than AdminRank, and takes its label from the
            // lanmu query-string value.
            mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", Log_result, AdminName, "栏目设置(" + Request.QueryString["lanmu"] + ")" + RecordInfo);
            Response.Write("<script type='text/javascript'>parent.postover('提交成功!');</script>");
            Response.End();
        }
        #endregion

        #region 生成静态文件
        /// <summary>
        /// Reloads the site's html flag and returns at once unless it is "1". Otherwise it passes
        /// the current row's html, site, directories and type to Build_Html.Build_Lanmu.
        /// </summary>
        private void Build_Static()
        {
            int LanmuId;
            string strcmd;
            OleDbCommand mycomm;
            Get_SiteStatic(AdminRank);
            if (Is_Static == "1")
            {
                // This local LanmuId hides the field but is parsed from the same query-string id.
                LanmuId = int.Parse(Request.QueryString["id"]);
                strcmd = "select site_id,[html],site_dir,lanmu_dir,thetype from pa_lanmu where id=" + LanmuId;
            }
            else
            {
                return;
            }
            mycomm = new OleDbCommand(strcmd, myconn);
            OleDbDataReader myreader = mycomm.ExecuteReader();
            if (myreader.Read())
            {
                Build_Html build_index = new Build_Html();
                try
                {
                    build_index.Build_Lanmu(int.Parse(myreader["html"].ToString()), myreader["site_id"].ToString(), myreader["site_dir"].ToString(), myreader["lanmu_dir"].ToString(), myreader["thetype"].ToString(), LanmuId.ToString());
                }
                catch (Exception ex)
                {
                    RecordInfo = "<br><span style='color:#ff0000'>生成静态出错：" + ex.Message + "</span>";
                    Log_result = 0;
                }
            }
            myreader.Close();
        }
        #endregion

        #region 权限验证
        /// <summary>
        /// An empty AdminPower passes. Otherwise, the text between the first 'g' and the next 'y'
        /// must equal the length of AdminDomain minus the length of the text between that 'y' and
        /// the next one.
        /// </summary>
        private bool Check_Power()
        {
            if (AdminPower == "")
            {
                return true;
            }
            string[] Rank = AdminPower.Split('g');
            if (Rank.Length < 2)
            {
                return false;
            }
            Rank = Rank[1].Split('y');
            if (Rank.Length < 2)
            {
                return false;
            }
            // Example: AdminPower "ag3y12" gives "3" and "12". An AdminDomain of length 5 gives 5
            // - 2 = 3, which equals "3", so the check returns true.
            return Rank[0] == (AdminDomain.Length - Rank[1].Length).ToString();
        }
        #endregion

        #region 字符串去单引号
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// "O'Neil" becomes "O''Neil". Null or empty input returns an empty string.
        /// </summary>
        private string doSqlStr(string InStr)
        {
            string myStr;
            if ((string.IsNullOrEmpty(InStr)) == true)
            {
                myStr = string.Empty;
            }
            else
            {
                InStr = InStr.Replace("'", "''");
                myStr = InStr;
            }
            return myStr;
        }
        #endregion

        #region 判断字符串为数字
        /// <summary>
        /// Returns true only for a non-empty string made entirely of the characters 0 to 9, so
        /// "007" passes while "-1", "1.5" and " 1" fail.
        /// </summary>
        private bool IsNum(string str)
        {
            bool B;
            if (string.IsNullOrEmpty(str) == false)
            {
                string s1 = "0123456789";
                B = true;
                for (int s2 = 0; s2 < str.Length; s2++)
                {
                    if (s1.IndexOf(str[s2]) == -1)
                    {
                        B = false;
                        break;
                    }
                }
            }
            else
            {
                B = false;
            }
            return B;
        }
        #endregion
    }
}
