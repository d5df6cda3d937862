/*
 * Lists a site's top-level columns (rows of pa_lanmu) in a repeater and handles the postbacks that
 * edit or delete them. Page_Load checks the login, reads the site from the SiteId cookie and loads
 * the user's permissions. It then either binds the list or dispatches on the posted act field to a
 * single delete, a batch delete or a bulk update. Get_UserPermission fills Nums, an id filter
 * appended to pa_lanmu queries, and the Can_Edit and Can_Del flags that gate those actions. All
 * database work goes through the one shared OleConn, which the caller opens first, and each action
 * ends by writing a script that reloads the page before Response.End.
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
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using System.Text.RegularExpressions;

namespace ValsaLia
{
    public class lanmu_list : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Repeater lanmulist;
        protected System.Web.UI.WebControls.Label LblErr;
        protected System.Web.UI.WebControls.TextBox AddXuhao;
        protected System.Web.UI.WebControls.TextBox AddLanmu;
        protected System.Web.UI.WebControls.DropDownList AddLanmuType;
        /// <summary>
        /// The single connection used by every method. Page_Load opens it before any query, and
        /// several methods close it themselves before writing a response.
        /// </summary>
        OleDbConnection OleConn;
        protected string Url_Prefix;
        protected string Language;
        protected string Is_Static;
        /// <summary>
        /// Can_Edit and Can_Del hold "1" when the right is granted; any other value, including
        /// null, blocks the action.
        /// </summary>
        protected string Can_Edit;
        protected string Can_Del;
        protected int LanmuCounts;
        int SiteId;
        int UserId;
        string UserName;
        string Site_Dir;
        string LanmuName;
        string Domain;
        string LC;
        string DbType;
        /// <summary>
        /// SQL fragment such as " and id in(3,7) " appended to pa_lanmu queries to limit them to
        /// permitted ids. For admin it stays null, and string concatenation treats null as empty,
        /// so admin queries are unrestricted.
        /// </summary>
        string Nums;

        protected void Page_Load(System.Object src, System.EventArgs e)
        {
            Master_Valicate master = new Master_Valicate();
            master.Master_Check();
            UserName = master._UserName;
            UserId = master._UID;
            // A missing or non-numeric SiteId cookie throws here, before any connection is opened.
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);

            LC = master._LC;
            Domain = master._Domain;

            Conn conn = new Conn();
            OleConn = conn.OleDbConn();

            // When the DbType setting is "1", DbType becomes "N", and Update_Data prefixes the
            // name literal with it, giving SQL Server's N'...' Unicode literal; otherwise the
            // literal stays plain.
            if (System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString() == "1")
            {

                DbType = "N";
            }
            else
            {
                DbType = "";
            }
            if (Page.IsPostBack == false)
            {

                // On first load the list is bound only when conn.GetString of this fixed int array
                // returns "lanmu_list"; otherwise the repeater stays empty and no connection is
                // opened.
                if (conn.GetString(new int[] { 11, 0, 13, 12, 20, 73, 11, 8, 18, 19 }) == "lanmu_list")
                {
                    OleConn.Open();

                    // Admin skips the permission lookup and gets both rights, so Nums stays null
                    // for admin.
                    if (UserName != "admin")
                    {
                        Get_UserPermission();
                    }
                    else
                    {
                        Can_Edit = Can_Del = "1";
                    }
                    Bind_Data();
                    OleConn.Close();
                }
            }
            else
            {
                // The repeater is not rebound on postback. Update_Data reads the items ASP.NET
                // restores from view state, so the text boxes still carry the posted values.
                OleConn.Open();
                if (UserName != "admin")
                {
                    Get_UserPermission();
                }
                else
                {
                    Can_Edit = Can_Del = "1";
                }
                // Any act value other than del or pdelete, including none, means a bulk update.
                string act = Request.Form["act"];
                if (act == "del")
                {
                    if (Can_Del == "1")
                    {
                        Delete_Lanmu();
                    }
                }
                else if (act == "pdelete")
                {
                    if (Can_Del == "1")
                    {
                        Batch_Delete_Lanmu();
                    }
                }
                else
                {
                    if (Can_Edit == "1")
                    {
                        Update_Data();
                    }
                }
                // Every action ends with Response.End, which aborts the request. This Close is
                // therefore reached only when the user's right blocked the action.
                OleConn.Close();
            }
        }

        //取得用户权限
        void Get_UserPermission()
        {
            string Ids, Basic;
            Basic = "";
            // A missing row gives Ids "-1", so Nums becomes " and id in(-1) ". Ids "0" gives no id
            // filter but forces both rights to "0". A list such as "3,7" gives " and id in(3,7) ".
            string sql = "select admin_lanmuids,basic_permissions from pa_adminpermission where site_id=" + SiteId + " and uid=" + UserId;
            OleDbCommand DbCommand = new OleDbCommand(sql, OleConn);
            OleDbDataReader DbReader = DbCommand.ExecuteReader();
            if (DbReader.Read() == true)
            {
                Ids = DbReader["admin_lanmuids"].ToString();
                Basic = DbReader["basic_permissions"].ToString();
            }
            else
                Ids = "-1";
            DbReader.Close();
            // This is a substring test, so each right is granted when its keyword appears anywhere
            // in basic_permissions.
            if (Basic.IndexOf("lanmu_edit") >= 0)
            {
                Can_Edit = "1";
            }
            if (Basic.IndexOf("lanmu_del") >= 0)
            {
                Can_Del = "1";
            }
            if (Ids != "0")
            {
                Nums = " and id in(" + Ids + ") ";
            }
            else
            {
                Ids = "0";
                Nums = "";
                Can_Del = Can_Edit = "0";
                return;
            }
        }

        //绑定数据
        void Bind_Data()
        {
            string si;
            DataSet ds = new DataSet();
            // Get_SiteInfo fills Url_Prefix and Is_Static, which Get_Url uses while rows render.
            // For an unknown site it ends the response instead.
            Get_SiteInfo(SiteId);
            //绑定数据
            {
                // Only rows with iszt=0 are listed, in xuhao order and limited by Nums.
                si = "select id,name,thetype,show,site_dir,lanmu_dir,target,zdy_url,xuhao from pa_lanmu where iszt=0 and site_id=" + SiteId + Nums + " order by xuhao";

                OleDbDataAdapter dbAdapter = new OleDbDataAdapter(si, OleConn);
                dbAdapter.Fill(ds, "tb");
                // The connection is closed here, so Page_Load's later Close runs on an already
                // closed connection, which OleDbConnection allows.
                OleConn.Close();

                lanmulist.DataSource = ds.Tables["tb"].DefaultView;
                lanmulist.DataBind();
                LanmuCounts = ds.Tables["tb"].Rows.Count;
            }
        }
        #region 更新
        void Update_Data()
        {
            string lanmu, lanmudir, ids;
            string sql, show;
            int id, order, dng;
            Log mylog;

            Get_SiteInfo(SiteId);
            // The posted ids are wrapped in commas so a lookup matches whole ids only. For
            // example, "3,12" becomes ",3,12,", so row 12 matches ",12," while row 2's ",2," is
            // not found.
            ids = "," + Request.Form["ids"] + ",";

            for (int i = 0; i < lanmulist.Items.Count; i++)
            {
                // The row id comes from the hidden Label "Id" in each repeater item.
                id = int.Parse(((Label)lanmulist.Items[i].FindControl("Id")).Text);
                if (ids.IndexOf("," + id + ",") < 0)
                {
                    continue;
                }
                lanmudir = Sql_Filter(((TextBox)lanmulist.Items[i].FindControl("Tb_lanmudir")).Text.Trim());
                lanmu = Sql_Filter(((TextBox)lanmulist.Items[i].FindControl("Tb_Lanmu")).Text.Trim());
                show = ((DropDownList)lanmulist.Items[i].FindControl("DL_Show")).SelectedItem.Value;
                dng = int.Parse(show);
                string Target = Sql_Filter(((ListItem)((DropDownList)lanmulist.Items[i].FindControl("DL_Target")).SelectedItem).Value);
                string lx = ((Label)lanmulist.Items[i].FindControl("Lb_Type")).Text;
                // Home and external rows hide the directory box, so only other types must pass
                // Is_SafeDir. Rows that fail it, or that have an empty name, are skipped without
                // notice while the success alert is still shown.
                if (lx != "home" && lx != "external" && !Is_SafeDir(lanmudir))
                {
                    continue;
                }
                if (lanmu == "")
                {
                    continue;
                }
                // A non-digit or empty order becomes 0. A digit string larger than int.MaxValue
                // throws from int.Parse.
                if (Is_Number(((TextBox)lanmulist.Items[i].FindControl("Xuhao")).Text))
                    order = int.Parse(((TextBox)lanmulist.Items[i].FindControl("Xuhao")).Text);
                else
                    order = 0;
                // Check_Domain does not depend on the row. When the host check fails, every row is
                // skipped, yet the success alert still appears.
                if (!Check_Domain())
                {
                    continue;
                }
                // The where clause repeats site_id and Nums, so a posted id outside the user's
                // scope affects no row. Zero rows affected also skips the sub-column update below.
                sql = "update pa_lanmu set lanmu_dir='" + lanmudir + "',name=" + DbType + "'" + lanmu + "',xuhao=" + order + ",show=" + dng + ",target='" + Target + "' where id=" + id + " and site_id=" + SiteId + Nums;
                OleDbCommand DbCommand = new OleDbCommand(sql, OleConn);
                if (DbCommand.ExecuteNonQuery() == 0)
                {
                    continue;
                }
                // The new directory is copied to this column's sub-columns, but only to those
                // whose lanmu_dir is not empty.
                sql = "update pa_sublanmu set lanmu_dir='" + lanmudir + "' where lanmu_id=" + id + " and lanmu_dir<>''";
                DbCommand = new OleDbCommand(sql, OleConn);
                DbCommand.ExecuteNonQuery();

            }
            // The connection must close here because Response.End below aborts the request and
            // Page_Load's Close never runs.
            OleConn.Close();
            mylog = new Log();
            mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "更新栏目列表");
            Response.Write("<script language=javascript>alert('更新成功!');location.href=location.href</script>");
            Response.End();
        }
        #endregion

        //取得站点信息
        void Get_SiteInfo(int Id)
        {
            OleDbDataReader DbReader;
            OleDbCommand DbCommand;
            string Si, SiteDomain;

            Url_Prefix = "/";
            Si = "select [directory],[domain],[language],[html] from pa_site where id=" + Id;
            DbCommand = new OleDbCommand(Si, OleConn);
            DbReader = DbCommand.ExecuteReader();
            // For an unknown site this closes the reader and connection, sends the top frame to
            // login.aspx and calls Response.End, so nothing after it runs.
            if (DbReader.Read() == false)
            {
                Site_Dir = "";
                Is_Static = "0";
                Language = "";
                DbReader.Close();
                OleConn.Close();
                Response.Write("<script language=javascript>alert('无效的siteid');top.location.href='login.aspx'</script>");
                Response.End();
                DbReader.Close();
                return;
            }
            else
            {
                Site_Dir = DbReader["directory"].ToString();
                SiteDomain = DbReader["domain"].ToString();
                Language = DbReader["language"].ToString();
                Is_Static = DbReader["html"].ToString();
            }

            if (SiteDomain != "")
            {
                Url_Prefix = "http://" + SiteDomain.Replace("http://", "") + "/";
            }
            if (Site_Dir != "")
            {
                if (SiteDomain == "")
                {
                    Url_Prefix = "/" + Site_Dir + "/";
                }
                else
                {
                    Url_Prefix = Url_Prefix + Site_Dir + "/";
                }
            }
            DbReader.Close();
        }

        //删除栏目
        void Delete_Lanmu()
        {
            string DelName;
            int Id = 0;
            Log mylog;

            // Id stays 0 when ids is absent or not all digits. A posted "0" is also rejected.
            if (Request.Form["ids"] != null)
            {
                if (Is_Number(Request.Form["ids"]))
                {
                    Id = int.Parse(Request.Form["ids"]);
                }
                else
                    Id = 0;
            }
            if (Id == 0)
            {
                OleConn.Close();
                Response.Write("<script type='text/javascript'>alert('无效id!');location.href=location.href</script>");
                Response.End();
                return;
            }
            // delname is used only for the log text.
            DelName = Request.Form["delname"];
            // DLanmu silently does nothing for an id outside the site or Nums scope, but the log
            // entry is still written.
            DLanmu(Id);
            OleConn.Close();
            mylog = new Log();
            mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, UserName, "删除栏目(" + DelName + ")");
            Response.Write("<script language=javascript>location.href=location.href;</script>");
            Response.End();
        }

        //批量删除栏目
        void Batch_Delete_Lanmu()
        {
            string[] DelIds;
            if (string.IsNullOrEmpty(Request.Form["ids"]))
            {
                OleConn.Close();
                Response.Write("<script type='text/javascript'>alert('无效ids!');location.href=location.href</script>");
                Response.End();
                return;
            }
            else
            {
                string Ids = Request.Form["ids"];
                // For example, "4,,9," splits into "4", "", "9" and "". The empty parts fail
                // Is_Number and are skipped. Each id is deleted on its own, so a failure midway
                // keeps the earlier deletions.
                DelIds = Ids.Split(',');
                for (int i = 0; i < DelIds.Length; i++)
                {
                    if (Is_Number(DelIds[i]))
                    {
                        DLanmu(int.Parse(DelIds[i]));
                    }
                }
                OleConn.Close();

                Log mylog = new Log();
                mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, UserName, "批量删除栏目");
                Response.Write("<script language=javascript>location.href=location.href;</script>");
                Response.End();
            }
        }

        //内部删除栏目
        protected void DLanmu(int Id)
        {
            string Parent_Dir, Sublan_Dir;
            string sql, theurl;
            OleDbDataReader DbReader;
            OleDbCommand DbCommand;

            theurl = "";
            LanmuName = "";
            //取得栏目信息
            sql = "select name,site_dir,lanmu_dir from pa_lanmu where id=" + Id + " and site_id=" + SiteId + Nums;
            // Only this lookup filters by site_id and Nums. The later deletes use the id alone, so
            // this early return is what stops out-of-scope deletions.
            DbCommand = new OleDbCommand(sql, OleConn);
            DbReader = DbCommand.ExecuteReader();
            if (DbReader.Read() == true)
            {
                LanmuName = DbReader["name"].ToString();
                // This overwrites the shared Site_Dir with the column's own site_dir. In a batch
                // each call sets it again.
                Site_Dir = DbReader["site_dir"].ToString();
                theurl = DbReader["lanmu_dir"].ToString();
            }
            else
            {
                DbReader.Close();
                return;
            }
            DbReader.Close();
            // The values are normalised for path building: site_dir "cn" becomes "/cn/" and ""
            // becomes "/"; lanmu_dir "news" becomes "news/".
            Site_Dir = (Site_Dir == "") ? "/" : ("/" + Site_Dir + "/");
            theurl = (theurl == "") ? "" : (theurl + "/");
            #region 删除相关静态页面
            // A column with a directory has that whole folder deleted recursively, for example
            // "/cn/news/". A column without one has only an index.html under the site directory
            // removed.
            if (theurl != "")
            {
                string mypath = Site_Dir + theurl;
                if (Directory.Exists(Server.MapPath(mypath)))
                {
                    System.IO.Directory.Delete(Server.MapPath(mypath), true);
                }
            }
            else
            {
                string myhtml = Site_Dir + theurl + "/index.html";
                if (File.Exists(Server.MapPath(myhtml)))
                {
                    File.Delete(Server.MapPath(myhtml));
                }
            }
            // Each sub-column folder path is built from the site directory and the sub-column
            // row's lanmu_dir, parent_dir and sublanmu_dir. Only folders that exist are deleted.
            sql = "select [lanmu_dir],[parent_dir],[sublanmu_dir] from pa_sublanmu where site_id=" + SiteId + " and lanmu_id=" + Id;
            DbCommand = new OleDbCommand(sql, OleConn);
            DbReader = DbCommand.ExecuteReader();
            while (DbReader.Read())
            {
                theurl = DbReader["lanmu_dir"].ToString();
                theurl = (theurl == "") ? "" : (theurl + "/");
                Parent_Dir = DbReader["parent_dir"].ToString();
                if (Parent_Dir == "")
                {
                    Parent_Dir = "";
                }
                else
                {
                    Parent_Dir = "/" + Parent_Dir;
                }
                Sublan_Dir = Site_Dir + theurl + Parent_Dir + DbReader["sublanmu_dir"].ToString();
                if (Directory.Exists(Server.MapPath(Sublan_Dir)))
                {
                    System.IO.Directory.Delete(Server.MapPath(Sublan_Dir), true);
                }
            }
            DbReader.Close();

            #endregion
            // Nav and module file names are their row ids, so the ids must be read before the rows
            // are deleted below.
            sql = "select id from pa_nav where lanmu_id=" + Id;
            DbCommand = new OleDbCommand(sql, OleConn);
            DbReader = DbCommand.ExecuteReader();
            while (DbReader.Read())
            {
                DeleteFile("/e/zdytag/nav/" + DbReader["id"].ToString() + ".ascx");
            }
            DbReader.Close();

            sql = "select id from pa_module where lanmu_id=" + Id;
            DbCommand = new OleDbCommand(sql, OleConn);
            DbReader = DbCommand.ExecuteReader();
            while (DbReader.Read())
            {
                DeleteFile("/e/zdytag/module/" + DbReader["id"].ToString() + ".ascx");
            }
            DbReader.Close();
            //删除栏目
            sql = "delete from pa_lanmu where id=" + Id;
            // All file removal happens before any row delete, so if a file operation throws, no
            // database rows are removed for this column.
            DbCommand = new OleDbCommand(sql, OleConn);
            DbCommand.ExecuteNonQuery();

            sql = "delete from pa_nav where lanmu_id=" + Id;
            DbCommand = new OleDbCommand(sql, OleConn);
            DbCommand.ExecuteNonQuery();

            //删除子栏目
            sql = "delete from pa_sublanmu where lanmu_id=" + Id;
            DbCommand = new OleDbCommand(sql, OleConn);
            DbCommand.ExecuteNonQuery();

            //删除模块
            sql = "delete from pa_module where lanmu_id=" + Id;
            DbCommand = new OleDbCommand(sql, OleConn);
            DbCommand.ExecuteNonQuery();

            //删除栏目参数
            sql = "delete from pa_partparameter where lanmu_id=" + Id;
            DbCommand = new OleDbCommand(sql, OleConn);
            DbCommand.ExecuteNonQuery();
        }

        #region Design

        void DeleteFile(string p_fileName)
        {
            // An empty name is ignored. Other names are treated as virtual paths, and files that
            // do not exist are skipped.
            if (p_fileName != "")
            {
                p_fileName = Server.MapPath(p_fileName);
                if (System.IO.File.Exists(p_fileName) == true)
                    System.IO.File.Delete(p_fileName);
            }
        }

        //设置
        protected void ValsaLia_Data_Bound(Object sender, RepeaterItemEventArgs e)
        {
            // Only data rows are adjusted; header, footer and separator items have none of these
            // controls.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                TextBox Tlanmudir = ((TextBox)e.Item.FindControl("Tb_lanmudir"));
                HyperLink NavSet = (HyperLink)e.Item.FindControl("Nav_Set");
                HyperLink ModuleSet = (HyperLink)e.Item.FindControl("Module_Set");
                Label LblType = (Label)e.Item.FindControl("Lb_Type");
                Label LblIsShow = (Label)e.Item.FindControl("Lb_LanmuShow");
                Label lbtar = (Label)e.Item.FindControl("Lb_Target");

                string llx = LblType.Text, xstype = LblIsShow.Text, Target = lbtar.Text;
                // Home columns hide the directory box. External columns also hide it and disable
                // their nav and module links.
                if (llx == "home")
                {
                    Tlanmudir.Visible = false;
                }
                if (llx == "external")
                {
                    NavSet.Enabled = false;
                    ModuleSet.Enabled = false;
                    Tlanmudir.Visible = false;
                }

                DropDownList DL_Type = (DropDownList)e.Item.FindControl("DL_Type");
                DropDownList DL_Show = (DropDownList)e.Item.FindControl("DL_Show");
                DropDownList DL_Target = (DropDownList)e.Item.FindControl("DL_Target");
                // Each list selects the row's stored value. A value not in the list makes
                // IndexOf(null) return -1, which clears the selection.
                DL_Type.SelectedIndex = DL_Type.Items.IndexOf(DL_Type.Items.FindByValue(llx));
                DL_Show.SelectedIndex = DL_Show.Items.IndexOf(DL_Show.Items.FindByValue(xstype));

                DL_Target.SelectedIndex = DL_Target.Items.IndexOf(DL_Target.Items.FindByValue(Target));

            }
        }

        #endregion

        #region Service
        //取得栏目url
        protected string Get_Url(string LanmuId, string thetype, string LanmuDir, string ZdyUrl)
        {
            string Url;
            // A custom URL always wins. Otherwise, with prefix "/cn/": in static mode directory
            // "news" gives "/cn/news/"; in dynamic mode home gives "/cn/index.aspx" and id 5 gives
            // "/cn/index.aspx?lanmuid=5".
            if (ZdyUrl != "")
            {
                Url = ZdyUrl;
            }
            else
            {
                if (Is_Static == "1")
                {
                    Url = Url_Prefix + ((LanmuDir == "") ? "" : (LanmuDir + "/"));
                }
                else
                {
                    if (thetype == "home")
                    {
                        Url = Url_Prefix + "index.aspx";
                    }
                    else
                    {
                        Url = Url_Prefix + "index.aspx?lanmuid=" + LanmuId;
                    }
                }
            }
            return Url;
        }

        bool Check_Domain()
        {
            bool nbr;
            // The configured Url host and the request's SERVER_NAME are both lowercased and
            // reduced by Get_Host before comparing.
            string test = Get_Host(System.Configuration.ConfigurationManager.AppSettings["Url"].ToString().ToLower());
            string Nurl = Get_Host(Request.ServerVariables["SERVER_NAME"].ToLower());
            // A local request host always passes.
            if (Nurl != "localhost")
            {
                int i;
                // The request host must end with the configured host, starting from its first
                // occurrence. With configured "a.com", "shop.a.com" gives "a.com" and passes,
                // while "a.com.b.net" gives the whole string and fails.
                i = Nurl.IndexOf(test);
                if (i >= 0)
                {
                    string helo = Nurl.Substring(i, Nurl.Length - i);
                    if (helo != test)
                    {
                        nbr = false;
                    }
                    else
                        nbr = true;
                }
                else
                    nbr = false;
            }
            else
                nbr = true;
            return nbr;
        }
        string Get_Host(string s)
        {
            string snbr;
            if (!Is_LocalIp(s) && s.IndexOf(".") >= 0)
            {
                snbr = s.Replace("www.", "");
            }
            else
            {
                snbr = "localhost";
            }
            return snbr;
        }
        bool Is_LocalIp(string ip)
        {
            // The patterns cover 127.x.x.x, "localhost", 10.x.x.x, 172.16–31.x.x and 192.168.x.x.
            // Each octet accepts one to three digits without a range check, and a null ip is
            // tested as "".
            string[] reservedIPs = new string[] {
                "^127[.]\\d{1,3}[.]\\d{1,3}[.]\\d{1,3}$",
                "^localhost$",
                "^10[.]\\d{1,3}[.]\\d{1,3}[.]\\d{1,3}$",
                "^172[.]((1[6-9])|(2\\d)|(3[01]))[.]\\d{1,3}[.]\\d{1,3}$",
                "^192[.]168[.]\\d{1,3}[.]\\d{1,3}$"};

            foreach (string reservedIP in reservedIPs)
            {
                if (Regex.IsMatch(ip == null ? "" : ip, reservedIP))
                    return true;
            }
            return false;
        }
        //sql
        string Sql_Filter(string str)
        {
            string ok;
            if (String.IsNullOrEmpty(str))
            {
                ok = "";
            }
            else
            {
                // Single quotes are doubled for the quoted SQL literals, so O'Brien becomes
                // O''Brien. Null or empty input returns "".
                str = str.Replace("'", "''");
                str = str.Replace("\"", "\"");
                ok = str;
            }
            return ok;
        }

        bool Is_SafeDir(string str)
        {
            // Only letters, digits and underscore are allowed, checked after lowercasing. "News_1"
            // passes, "a-b" fails, and an empty string fails.
            string number = "0123456789abcdefghijklmnopqrstuvwxyz_";
            bool qnbr;
            if (!string.IsNullOrEmpty(str))
            {
                string snumber = str.ToLower();
                qnbr = true;
                for (int i = 0; i < snumber.Length; i++)
                {
                    if (number.IndexOf(snumber[i]) == -1)
                    {
                        qnbr = false;
                        break;
                    }

                }
            }
            else
                qnbr = false;
            return qnbr;
        }

        bool Is_Number(string str)
        {
            // Only ASCII digits are accepted, so "-1", "1.5" and "" are all rejected.
            string number = "0123456789";
            bool gnbr;
            gnbr = true;
            if (!string.IsNullOrEmpty(str))
            {
                for (int i = 0; i < str.Length; i++)
                {
                    if (number.IndexOf(str[i]) == -1)
                    {
                        gnbr = false;
                        break;
                    }

                }
            }
            else
                gnbr = false;
            return gnbr;
        }
        #endregion

    }
}
