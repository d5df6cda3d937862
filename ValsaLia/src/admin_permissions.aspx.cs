/*
 * Lets an administrator view and change one user's admin permissions on the site whose id is held
 * in the SiteId cookie; the user id comes from the uid query value. Page_Load runs
 * Master_Valicate's check, opens one OleDb connection kept in conn for every other method, and
 * closes it in a finally block. A post with tijiao=yes saves site-level permissions to
 * pa_adminpermission, and a post carrying a table field saves or deletes that user's
 * pa_member_tgset row for one model. Both posts end the response with a script call to the parent
 * frame. Otherwise the lists are bound and preselected from the stored row, while Get_Tgset and
 * Get_Sort load per-model settings and category options into shared fields for the page to use.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace ValsaLia
{
    public class admin_permissions : System.Web.UI.Page
    {
        #region 变量

        /// <summary>
        /// Shared connection opened in Page_Load and closed in its finally block; every query
        /// method here expects it to be open already.
        /// </summary>
        OleDbConnection conn;
        protected global::System.Web.UI.WebControls.Repeater P_zdyform;
        protected global::System.Web.UI.WebControls.ListBox P_LanmuList;
        protected global::System.Web.UI.WebControls.ListBox P_MtypeList;

        /// <summary>
        /// Site id parsed from the SiteId cookie; it is placed straight into the SQL text of most
        /// queries.
        /// </summary>
        protected int SiteId = 0;
        protected string Act_SiteId = "";
        protected string M_Set = "";
        protected string Site_Options = "";
        protected string can_sortids = "";
        /// <summary>
        /// The permission fields from here down to sort_admin are reset and filled by Get_Tgset, or
        /// set from the form by Set_TablePermission, and act as 0/1 flags except can_admin (0, 1 or
        /// 2) and tg_workid.
        /// </summary>
        protected int can_admin = 0;
        protected int can_admin_allsite = 0;
        protected int can_add = 0;
        protected int add_check = 0;
        protected int edit_check = 0;
        protected int tg_workid = 0;
        protected int can_edit = 0;
        protected int can_delete = 0;
        protected int can_check = 0;
        protected int comments_admin = 0;
        protected int sort_admin = 0;
        protected string Site_Name = "";
        /// <summary>
        /// Holds "1" when the user has a pa_adminpermission row for this site, otherwise "0".
        /// </summary>
        protected string CSiteAdmin = "";
        protected string Permissions = "";
        /// <summary>
        /// Stored id lists wrapped in leading and trailing commas by Show_Permissions so that whole
        /// ids can be matched.
        /// </summary>
        protected string Admin_Lanmuids = "";
        protected string Admin_Mtypeids = "";
        /// <summary>
        /// Accumulates HTML option tags, one per pa_work row.
        /// </summary>
        protected string Works_Option = "";//显示工作流程的选项
        string UserName = "";
        string LC = "";
        string Domain = "";
        int Uid = 0;

        #endregion

        #region 显示管理员的权限

        protected void Page_Load(object sender, EventArgs e)
        {
            // Master_Check runs before any cookie, query or database access, and supplies the user
            // name that is later written to the log.
            Master_Valicate mstr = new Master_Valicate();
            mstr.Master_Check();
            UserName = mstr._UserName;

            LC = mstr._LC;
            Domain = mstr._Domain;
            // A missing SiteId cookie or uid value, or a non-numeric one, throws here, before the
            // connection is opened, so nothing is left open.
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);
            Uid = int.Parse(Request.QueryString["uid"]);
            Conn ConnStr = new Conn();
            conn = ConnStr.OleDbConn();
            conn.Open();
            try
            {

            // The checks run in this order: a permission submit ends the response inside
            // Submit_Permissions, so a submitted form never reaches the table or display branches.
            // The finally block still closes the connection when the response ends.
            if (Request.Form["tijiao"] == "yes")
            {
                Submit_Permissions();//提交权限设置
            }

            // A posted table field marks a single-model save; only when it is absent is the full
            // page bound and shown.
            if (Request.Form["table"] != null)
            {
                Set_TablePermission();//设置单个模型的权限
            }
            else
            {
                Bind_Options();//取出栏目和模型选项
                Show_Permissions();//栏目权限设置
            }
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Reads the site name, builds the workflow options and marks the list items that are
        /// stored for this user. It must run after Bind_Options, because it selects items in lists
        /// that Bind_Options fills.
        /// </summary>
        void Show_Permissions()//栏目权限设置
        {
            string SQLString = "select sitename from pa_site where id=" + SiteId;
            OleDbCommand cmd = new OleDbCommand(SQLString, conn);
            OleDbDataReader m = cmd.ExecuteReader();
            if (m.Read())
            {
                Site_Name = m["sitename"].ToString();//网站名称
            }
            m.Close();

            //流程选项
            this.Works_Option = "";
            SQLString = "select id,[name] from pa_work order by id desc";
            cmd = new OleDbCommand(SQLString, conn);
            m = cmd.ExecuteReader();
            while (m.Read())
            {
                this.Works_Option += "<option value='" + m["id"].ToString() + "'>" + m["name"].ToString() + "</option>";
            }
            m.Close();

            // At most one row is read; its presence alone decides whether the user counts as a
            // site admin.
            SQLString = "select basic_permissions,admin_lanmuids,admin_mtypeids from pa_adminpermission where site_id=" + SiteId + " and uid=" + Uid;
            cmd = new OleDbCommand(SQLString, conn);
            m = cmd.ExecuteReader();
            if (m.Read())
            {
                CSiteAdmin = "1";//是管理员
                Permissions = m["basic_permissions"].ToString();
                // Wrapping in commas lets a whole id be matched: the stored "0,12,5" becomes
                // ",0,12,5,", so item 2 looks for ",2," and is not matched by the 12.
                Admin_Lanmuids = String.Concat(",", m["admin_lanmuids"].ToString(), ",");

                //栏目选中状态
                for (int i = 0; i < P_LanmuList.Items.Count; i++)
                {
                    if (Admin_Lanmuids.IndexOf(String.Concat(",", P_LanmuList.Items[i].Value, ",")) >= 0)
                    {
                        P_LanmuList.Items[i].Selected = true;
                    }
                }

                //模型选中状态
                Admin_Mtypeids = String.Concat(",", m["admin_mtypeids"].ToString(), ",");
                for (int i = 0; i < P_MtypeList.Items.Count; i++)
                {
                    if (Admin_Mtypeids.IndexOf(String.Concat(",", P_MtypeList.Items[i].Value, ",")) >= 0)
                    {
                        P_MtypeList.Items[i].Selected = true;
                    }
                }
            }
            else
            {
                CSiteAdmin = "0";//是普通会员
            }
            m.Close();
        }

        /// <summary>
        /// Binds the model repeater, the category list and the member-type list. The list item
        /// values are the id columns, which Show_Permissions and Submit_Permissions compare and
        /// join.
        /// </summary>
        void Bind_Options()//取出模型和栏目选项
        {
            string SQLString;
            DataSet ds;
            OleDbDataAdapter sda;

            //基本模型选项卡
            SQLString = "select * from pa_table where site_ids like '%," + SiteId + ",%' order by xuhao";
            ds = new DataSet();
            sda = new OleDbDataAdapter(SQLString, conn);
            sda.Fill(ds, "tb");
            P_zdyform.DataSource = ds.Tables["tb"].DefaultView;
            P_zdyform.DataBind();

            //栏目选项卡
            SQLString = "select id,name from pa_lanmu where site_id=" + SiteId + " order by xuhao";
            ds = new DataSet();
            sda = new OleDbDataAdapter(SQLString, conn);
            sda.Fill(ds, "tb");
            P_LanmuList.DataSource = ds.Tables["tb"].DefaultView;
            P_LanmuList.DataBind();

            // Member types are not filtered by site, so every site sees the same list.
            SQLString = "select id,name from pa_member_type order by xuhao";
            ds = new DataSet();
            sda = new OleDbDataAdapter(SQLString, conn);
            sda.Fill(ds, "tb");
            P_MtypeList.DataSource = ds.Tables["tb"].DefaultView;
            P_MtypeList.DataBind();
        }

        #endregion

        #region 取得管理员对表的管理权限

        /// <summary>
        /// Loads this user's settings for one model into the shared permission fields. The returned
        /// string is always empty, so its result lives only in those fields.
        /// </summary>
        protected string Get_Tgset(string thetable)
        {
            // Every field is reset first, so a model with no stored row reads as all zeros and an
            // empty can_sortids.
            can_admin = can_admin_allsite = can_add = add_check = edit_check = tg_workid = can_edit = can_delete = can_check = sort_admin = comments_admin = 0;
            can_sortids = "";
            string SQLString = String.Concat(new object[] { 
                "select * from pa_member_tgset  where site_id=",
                SiteId, " and thetable=? and uid=", Uid 
            });
            OleDbCommand cmd = new OleDbCommand(SQLString, conn);
            // A null table name is sent as an empty string, which matches no stored row unless one
            // has an empty thetable.
            cmd.Parameters.AddWithValue("?", thetable ?? "");
            OleDbDataReader m = cmd.ExecuteReader();
            if (m.Read())
            {
                // Each of these columns must hold integer text, because int.Parse throws on
                // anything else.
                can_admin = int.Parse(m["can_admin"].ToString());
                can_add = int.Parse(m["can_add"].ToString());
                can_sortids = m["can_sortids"].ToString();
                add_check = int.Parse(m["add_check"].ToString());
                edit_check = int.Parse(m["edit_check"].ToString());
                tg_workid = int.Parse(m["tg_workid"].ToString());
                can_edit = int.Parse(m["can_edit"].ToString());
                can_delete = int.Parse(m["can_delete"].ToString());
                can_check = int.Parse(m["can_check"].ToString());
                sort_admin = int.Parse(m["sort_admin"].ToString());
                comments_admin = int.Parse(m["comments_admin"].ToString());
            }
            m.Close();
            string Ret = "";
            return Ret;
        }

        #endregion

        #region 设置单个模型权限

        /// <summary>
        /// Saves or removes one model's permissions for the user, depending on the posted can_admin
        /// value, then notifies the parent frame and ends the response.
        /// </summary>
        void Set_TablePermission()//设置单个模型权限
        {
            // Only the value 1 keeps permissions; any other integer deletes the row in the else
            // branch, and a missing or non-numeric value throws.
            can_admin = int.Parse(Request.Form["can_admin"]);
            string thetable = Request.Form["table"];

            string SQLString;
            OleDbCommand cmd;
            if (can_admin == 1)
            {
                int yourenum = 0;
                // The existence check and the conditional insert make sure that the later update
                // always finds exactly the row it changes.
                SQLString = String.Concat(new object[] { "select id from pa_member_tgset where site_id=", SiteId, " and thetable=? and uid=", Uid });
                cmd = new OleDbCommand(SQLString, conn);
                cmd.Parameters.AddWithValue("?", thetable);
                OleDbDataReader m = cmd.ExecuteReader();
                if (m.Read())
                {
                    yourenum = 1;
                }
                m.Close();
                if (yourenum == 0)
                {
                    SQLString = String.Concat(new object[] { 
                        "insert into pa_member_tgset(site_id,thetable,uid,mtype_id,department_id) values(", SiteId, 
                        ",?,", Uid, ",0,0)"
                    });
                    cmd = new OleDbCommand(SQLString, conn);
                    cmd.Parameters.AddWithValue("?", thetable);
                    cmd.ExecuteNonQuery();
                }

                // can_admin is reused as the stored level: 1 when only the checkbox value "1" is
                // posted, otherwise 2 for every other case, including an absent checkbox.
                if (Request.Form["can_admin_onlyself"] == "1")
                {
                    can_admin = 1;//管理员只浏览自己增的内容
                }
                else
                {
                    can_admin = 2;
                }
                // These posted values must be integers; a missing field throws, unlike the
                // checkbox flags below.
                can_add = int.Parse(Request.Form["can_add"]); //新增权限
                can_sortids = Request.Form["can_sortids"];
                add_check = int.Parse(Request.Form["add_check"]);
                edit_check = int.Parse(Request.Form["edit_check"]);
                tg_workid = int.Parse(Request.Form["tg_workid"]);

                // Each flag starts at 0 and becomes 1 only on the exact posted value "1", so an
                // unticked checkbox, which is not posted, saves 0.
                can_edit = 0;
                if (Request.Form["can_edit"] == "1")
                {
                    can_edit = 1;
                }
                can_delete = 0;
                if (Request.Form["can_delete"] == "1")
                {
                    can_delete = 1;
                }
                can_check = 0;
                if (Request.Form["can_check"] == "1")
                {
                    can_check = 1;
                }
                comments_admin = 0;
                if (Request.Form["comments_admin"] == "1")
                {
                    comments_admin = 1;
                }
                sort_admin = 0;
                if (Request.Form["sort_admin"] == "1")
                {
                    sort_admin = 1;
                }

                // The SQL holds two ? markers, can_sortids first and thetable second; OleDb binds
                // parameters by position, so the AddWithValue calls must keep that order.
                SQLString = String.Concat(new object[] {
                    "update pa_member_tgset set can_admin=", can_admin, ",can_add=", can_add, 
                    ",can_sortids=?,add_check=",
                    add_check, ",", "edit_check=", edit_check, ",tg_workid=", tg_workid, ",",
                    "can_edit=", can_edit, ",can_delete=", can_delete, ",comments_admin=",
                    comments_admin, ",sort_admin=", sort_admin, ",can_check=", can_check,
                    " where site_id=",  SiteId, " and thetable=? and uid=", Uid
                });

                cmd = new OleDbCommand(SQLString, conn);//保存权限设置
                cmd.Parameters.AddWithValue("?", can_sortids ?? "");
                cmd.Parameters.AddWithValue("?", thetable);
                cmd.ExecuteNonQuery();
            }
            else
            {
                SQLString = String.Concat(new object[] { "delete from pa_member_tgset where site_id=", SiteId, " and thetable=? and uid=", Uid });
                cmd = new OleDbCommand(SQLString, conn);
                cmd.Parameters.AddWithValue("?", thetable);
                cmd.ExecuteNonQuery();
            }

            // JavaScriptStringEncode escapes the table name for use inside the single-quoted
            // script string.
            Response.Write("<script type='text/javascript'>parent.tg_postover('" + HttpUtility.JavaScriptStringEncode(thetable) + "');</script>");
            Response.End();

        }

        #endregion

        #region 取得栏目的下拉列表

        /// <summary>
        /// Returns option tags for every category of one model on this site, in depth-first order,
        /// so that each parent is followed by its descendants.
        /// </summary>
        protected string Get_Sort(string TheTable)
        {
            // The shared buffer is cleared per call; Get_ChildSort appends to the same field
            // during the recursion.
            sort_options = "";

            #region 取得顶层栏目

            string SQLString = String.Concat(new object[] { "select id,parent_id,parent_ids,sort_level,sort_name,final_sort from pa_sort where site_id=", SiteId, " and parent_id=0 and thetable=? order by xuhao,id" });
            OleDbCommand cmd = new OleDbCommand(SQLString, conn);
            cmd.Parameters.AddWithValue("?", TheTable ?? "");
            OleDbDataReader objReader1 = cmd.ExecuteReader();
            while (objReader1.Read())
            {
                sort_prefix = "";
                sort_level = int.Parse(objReader1["sort_level"].ToString());
                // A final_sort of "1" is written without a class and its children are not read;
                // any other value gets a class and triggers the recursive child walk.
                if (objReader1["final_sort"].ToString() == "1")
                {
                    this.sort_options = this.sort_options + "<option value='" + objReader1["id"].ToString() + "'>" + sort_prefix + objReader1["sort_name"].ToString() + "</option>\r\n";
                }
                else
                {
                    if (sort_level == 1)
                    {
                        sort_class = " class='rootnode' ";
                    }
                    else
                    {
                        sort_class = " class='childnode' ";
                    }
                    this.sort_options = this.sort_options + "<option " + sort_class + " value='" + objReader1["id"].ToString() + "'>" + sort_prefix + objReader1["sort_name"].ToString() + "</option>\r\n";
                    // The child options are appended immediately after this parent's option,
                    // before the next top-level row is read.
                    Get_ChildSort(TheTable, int.Parse(objReader1["id"].ToString()));
                }
            }

            #endregion
            objReader1.Close();
            return sort_options;
        }

        /// <summary>
        /// Appends the children of sortid, with their indent prefix, and recurses into each
        /// non-final child. It shares the sort_* fields with Get_Sort and its own deeper calls,
        /// which is safe because each row resets the prefix and level before using them.
        /// </summary>
        void Get_ChildSort(string TheTable, int sortid)//递归取得子栏目
        {

            string SQLString;
            OleDbCommand cmd;
            OleDbDataReader objReader;

            SQLString = String.Concat(new object[] { "select id,parent_id,parent_ids,sort_level,sort_name,final_sort from pa_sort where site_id=", SiteId, " and parent_id=", sortid, " and thetable=? order by xuhao,id" });

            cmd = new OleDbCommand(SQLString, conn);
            cmd.Parameters.AddWithValue("?", TheTable ?? "");
            objReader = cmd.ExecuteReader();

            while (objReader.Read())
            {
                sort_prefix = "";
                sort_level = int.Parse(objReader["sort_level"].ToString());
                // The indent is three non-breaking spaces for each level below the first, then
                // "|-". For example, level 3 gives six &nbsp; followed by "|-".
                for (int i = 0; i < sort_level - 1; i++)
                {
                    sort_prefix += "&nbsp;&nbsp;&nbsp;";
                }
                if (sort_level > 1)
                {
                    sort_prefix += "|-";
                }

                if (objReader["final_sort"].ToString() == "1")
                {
                    this.sort_options = this.sort_options + "<option value='" + objReader["id"].ToString() + "'>" + sort_prefix + objReader["sort_name"].ToString() + "</option>\r\n";
                }
                else
                {
                    // The class comes from sort_level, not from the depth of the recursion, so a
                    // child row whose stored level is 1 is marked rootnode.
                    if (sort_level == 1)
                    {
                        sort_class = " class='rootnode' ";
                    }
                    else
                    {
                        sort_class = " class='childnode' ";
                    }
                    this.sort_options = this.sort_options + "<option  " + sort_class + " value='" + objReader["id"].ToString() + "'>" + sort_prefix + objReader["sort_name"].ToString() + "</option>\r\n";
                    Get_ChildSort(TheTable, int.Parse(objReader["id"].ToString()));//下一级
                }

            }//while

            objReader.Close();
        }

        #endregion

        #region 提交权限设置

        /// <summary>
        /// Saves the site-level permissions, or deletes them when the site checkbox is unticked,
        /// then writes a log entry and ends the response.
        /// </summary>
        void Submit_Permissions()
        {
            CSiteAdmin = "0";
            // The checkbox name carries the site id, so for site 3 the field read is "site_3", and
            // only the value "1" counts as ticked.
            if (Request.Form["site_" + SiteId] == "1")
            {
                CSiteAdmin = "1";
            }

            string SQLString;
            if (CSiteAdmin == "0")
            {
                SQLString = "delete from pa_adminpermission where site_id=" + SiteId + " and uid=" + Uid;
                OleDbCommand cmd = new OleDbCommand(SQLString, conn);
                cmd.ExecuteNonQuery();
            }
            else
            {
                // The nine posted groups are joined in a fixed order with commas, and a missing
                // field leaves an empty slot, for example "a,,c,..." when member is absent.
                string basic_permissions = String.Concat(new string[] {
                    Request.Form["basic"], ",",
                    Request.Form["member"], ",",
                    Request.Form["business"], ",",
                    Request.Form["lanmu"], ",",
                    Request.Form["zt"], ",",
                    Request.Form["zdytable"], ",",
                    Request.Form["datas"], ",",
                    Request.Form["collection"], ",",
                    Request.Form["js"]
                });
                // Both id lists start with "0", so they are never empty; choosing categories 5 and
                // 9 stores "0,5,9", which Show_Permissions later wraps as ",0,5,9,".
                string lanmuids = "0";
                Admin_Mtypeids = "0";

                for (int i = 0; i < P_LanmuList.Items.Count; i++) //设置栏目权限
                {
                    // Selection is read from the list controls, which are not rebound on this path
                    // because Page_Load skips Bind_Options when the response ends here.
                    if (P_LanmuList.Items[i].Selected)
                    {
                        lanmuids = String.Concat(lanmuids, ",", P_LanmuList.Items[i].Value);
                    }
                }

                for (int i = 0; i < P_MtypeList.Items.Count; i++) //设置会员模型权限
                {
                    if (P_MtypeList.Items[i].Selected)
                    {
                        Admin_Mtypeids = String.Concat(Admin_Mtypeids, ",", P_MtypeList.Items[i].Value);
                    }
                }

                SQLString = "select * from pa_adminpermission where site_id=" + SiteId + " and uid=" + Uid;
                DataSet ds = new DataSet();
                OleDbDataAdapter da = new OleDbDataAdapter(SQLString, conn);
                // The command builder derives the insert and update statements from the select *
                // query, which lets da.Update either insert the new row or change the existing
                // one.
                OleDbCommandBuilder cb = new OleDbCommandBuilder(da);
                da.Fill(ds, "default");
                DataRow dr;
                if (ds.Tables["default"].Rows.Count == 0)
                {
                    dr = ds.Tables["default"].NewRow();
                }
                else
                {
                    dr = ds.Tables["default"].Rows[0];
                }
                dr["basic_permissions"] = basic_permissions;
                dr["admin_mtypeids"] = this.Admin_Mtypeids;
                dr["admin_lanmuids"] = lanmuids;
                // A new row also needs its key columns filled and has to be added to the table
                // before the Update call can insert it.
                if (ds.Tables["default"].Rows.Count == 0)
                {
                    dr["uid"] = Uid;
                    dr["site_id"] = SiteId;
                    ds.Tables["default"].Rows.Add(dr);
                }
                da.Update(ds, "default");
            }

            Log LogCls = new Log();
            // The site id is parsed from the cookie again for the log entry and matches the SiteId
            // already read in Page_Load.
            LogCls.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "管理员权限设置");

            Response.Write("<script type='text/javascript'>parent.postover('提交成功!');</script>");
            Response.End();
        }

        #endregion
        /// <summary>
        /// Working fields for Get_Sort and Get_ChildSort: sort_options collects the output across
        /// the whole recursion, and the other three hold per-row values.
        /// </summary>
        string sort_prefix;
        string sort_class;
        string sort_options;
        int sort_level;

        /// <summary>
        /// Doubles each single quote, so "O'Neil" becomes "O''Neil"; null or empty input returns an
        /// empty string.
        /// </summary>
        string Replace_Quote(string ss)//处理含有单引号的字符
        {
            if (string.IsNullOrEmpty(ss))
            {
                return "";
            }
            ss = ss.Replace("'", "''");
            ss = ss.Replace("\"", "\"");
            return ss;
        }

    }
}
