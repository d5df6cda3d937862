/*
 * Backs an admin page that edits member-function settings for either a department or a member
 * type, chosen by the "thetype" query value. On a first request it dispatches on the posted
 * "table" field. With no field it loads the record and builds dropdown HTML for the markup. With
 * an empty field it saves the m_set text for one id or a comma list of ids. With a table name it
 * saves or deletes that table's submission permission row. All database work shares the conn
 * field, which Page_Load opens before dispatch, and each save path logs the action and ends the
 * response with a script callback to the parent window.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ValsaLia;

namespace ValsaLia
{
    public partial class member_center_set : System.Web.UI.Page
    {
        /// <summary>
        /// Accumulates option HTML across Get_Sort and every recursive Set_Next_Sort call; Get_Sort
        /// resets it, so each call returns only its own tree.
        /// </summary>
        string Select_Str;
        private OleDbConnection conn;
        /// <summary>
        /// Indent prefix, rebuilt for each row before it is written, so recursion overwriting it
        /// causes no harm.
        /// </summary>
        string Pre_Str;
        string spanstr;
        int floor;
        /// <summary>
        /// Site taken from the SiteId cookie; it scopes category, table and permission-row queries
        /// and the insert of new permission rows.
        /// </summary>
        int SiteId;

        /// <summary>
        /// Name from Master_Valicate, used only as the actor in the log entries the save methods
        /// write.
        /// </summary>
        string UserName;
        /// <summary>
        /// Either "department" or "membertype"; picks pa_department versus pa_member_type and
        /// department_id versus mtype_id in every query.
        /// </summary>
        string thetype;

        /// <summary>
        /// Filled with the record's site_id, and M_Set with its m_set, only when a single record is
        /// loaded.
        /// </summary>
        protected string Act_SiteId;

        protected string M_Set;
        /// <summary>
        /// Prebuilt option lists for the markup: Site_Options starts with a value "0" entry, and
        /// Works_Option lists pa_work rows newest id first.
        /// </summary>
        protected string Site_Options;
        protected string Works_Option;

        //下面为会员组相关设置
        protected string can_sortids;
        /// <summary>
        /// Permission values for one table's pa_member_tgset row. Get_Tgset zeroes and then loads
        /// them for display, and Save_Tgset fills them from the form before writing them back.
        /// </summary>
        protected int can_admin, can_admin_allsite, can_add, add_check, edit_check, tg_workid, add_sendpoint;
        protected int tg_day_maxnum, tg_all_maxnum, tg_exceed_needpoint, settop, settop_needpoint;
        protected int can_edit, can_delete, comments_check, comments_delete, comments_reply, set_sign, set_related, set_permission;
        protected int up_editor_image, up_editor_flash, up_editor_attachment, up_field_image, up_field_file, up_field_images, up_field_files;

        protected void Page_Load(object src, System.EventArgs e)
        {
            // The checker runs before any cookie or form value is read, and its _UserName is kept
            // for logging.
            ValsaLia.Master_Valicate masterchk = new ValsaLia.Master_Valicate();
            masterchk.Master_Check();
            UserName = masterchk._UserName;

            // A missing or non-numeric SiteId cookie throws here, before any dispatch.
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);

            // Any thetype value other than exactly "department", including none, is treated as a
            // member type.
            if (Request.QueryString["thetype"] == "department")
            {
                thetype = "department";
            }
            else
            {
                thetype = "membertype";
            }
            // All loading and saving happens only when IsPostBack is false, so every branch below
            // runs with an open connection.
            if (!this.Page.IsPostBack)
            {
                ValsaLia.Conn myconn = new ValsaLia.Conn();
                conn = myconn.OleDbConn();
                conn.Open();
                // The posted "table" field chooses the branch: absent means show the form, empty
                // means save m_set, and a non-empty value names the table whose permission row is
                // saved.
                if (Request.Form["table"] == null)
                {
                    //调用方法显示数据     
                    TpBindDataGrid();
                }
                else if (Request.Form["table"] == "")
                {
                    // act=pset means the id query value is a comma list and the batch save is
                    // used.
                    if (Request.QueryString["act"] == "pset")
                    {
                        //执行批量修改页
                        Save_PiliangSet();
                    }
                    else
                    {
                        //会员界面的权限修改(非批量修改)
                        Save_Set();
                    }
                }
                else
                {
                    // The same pset switch applies to permission rows; Save_Sys and
                    // Save_Pilian_Set both read can_admin before Save_Tgset uses it.
                    if (Request.QueryString["act"] == "pset")
                    {
                        Save_Pilian_Set();
                    }
                    else
                    {
                        Save_Sys();
                    }
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Loads the display data, then binds the table repeater. Outside pset mode the single
        /// record's m_set and site_id come first; in pset mode they are skipped and M_Set stays
        /// unset.
        /// </summary>
        private void TpBindDataGrid()
        {
            string SqlStr;
            OleDbCommand gMyCommand2;
            OleDbDataReader myreader;
            if (Request.QueryString["act"] != "pset")
            {
                // The id must pass IsNumber, otherwise the response ends with an error text and
                // int.Parse below is never reached.
                if (IsNumber(Request.QueryString["id"]) == false)
                {
                    Response.Write("参数错误!");
                    Response.End();
                }
                int id = int.Parse(Request.QueryString["id"]);
                if (thetype == "department")
                {
                    SqlStr = "select site_id,m_set from pa_department where id=" + id;
                }
                else
                {
                    SqlStr = "select site_id,m_set from pa_member_type where id=" + id;
                }
                gMyCommand2 = new OleDbCommand(SqlStr, conn);
                myreader = gMyCommand2.ExecuteReader();
                // If no row has that id, M_Set and Act_SiteId stay null and the page still
                // renders.
                if (myreader.Read())
                {
                    M_Set = myreader["m_set"].ToString();
                    Act_SiteId = myreader["site_id"].ToString();
                }
                myreader.Close();
            }
            SqlStr = "select sitename,id from pa_site order by xuhao";
            gMyCommand2 = new OleDbCommand(SqlStr, conn);
            myreader = gMyCommand2.ExecuteReader();
            // The value "0" entry comes first, and each pa_site row follows in xuhao order.
            Site_Options = "<option value=\"0\">不限</option>";
            while (myreader.Read())
            {
                Site_Options += "<option value=\"" + myreader["id"].ToString() + "\">" + myreader["sitename"].ToString() + "</option>";
            }
            myreader.Close();
            Works_Option = "";
            SqlStr = "select id,[name] from pa_work order by id desc";
            gMyCommand2 = new OleDbCommand(SqlStr, conn);
            myreader = gMyCommand2.ExecuteReader();
            while (myreader.Read())
            {
                Works_Option = Works_Option + "<option value='" + myreader["id"].ToString() + "'>" + myreader["name"].ToString() + "</option>";
            }
            myreader.Close();
            // Binding runs while conn is still open, so any Get_Sort or Get_Tgset call made during
            // DataBind can query; the connection is closed right after.
            TpdeBindDataGrid();
            conn.Close();
        }

        /// <summary>
        /// 递归地归档、排序栏目
        /// </summary>
        /// <param name="TheTable"></param>
        protected string Get_Sort(string TheTable)
        {
            // Builds the option list for a table's category tree by reading top-level rows
            // (parent_id=0) and recursing through Set_Next_Sort for every non-final row. Children
            // are appended directly after their parent, giving depth-first order. For example,
            // root A (level 1, not final) with final child B (level 2) yields a rootnode option
            // for A and then an option "&nbsp;&nbsp;&nbsp;|-B".
            string SqlStr;
            Select_Str = "";
            SqlStr = "select id,parent_id,parent_ids,sort_level,sort_name,final_sort from pa_sort where site_id=" + SiteId + " and parent_id=0 and thetable='" + TheTable + "' order by xuhao,id";
            OleDbCommand myCommand = new OleDbCommand(SqlStr, conn);
            OleDbDataReader dr = myCommand.ExecuteReader();
            while (dr.Read())
            {
                // Top-level rows get no indent whatever their sort_level; only Set_Next_Sort adds
                // indentation.
                Pre_Str = "";
                floor = int.Parse(dr["sort_level"].ToString());
                // A final_sort of "1" marks a leaf, written without a class and never recursed
                // into.
                if (dr["final_sort"].ToString() == "1")
                {
                    Select_Str = Select_Str + "<option value='" + dr["id"].ToString() + "'>" + Pre_Str + dr["sort_name"].ToString() + "</option>\r\n";
                }
                else
                {
                    if (floor == 1)
                    {
                        spanstr = " class='rootnode' ";
                    }
                    else
                    {
                        spanstr = " class='childnode' ";
                    }
                    Select_Str = Select_Str + "<option " + spanstr + " value='" + dr["id"].ToString() + "'>" + Pre_Str + dr["sort_name"].ToString() + "</option>\r\n";
                    // Recursion appends the whole subtree to Select_Str before the next sibling is
                    // read from this reader.
                    Set_Next_Sort(TheTable, int.Parse(dr["id"].ToString()));
                }
            }
            dr.Close();
            return Select_Str;
        }

        /// <summary>
        /// Same row handling as Get_Sort for the children of one parent id, recursing until a row
        /// is final or has no children. Depth is bounded only by the parent_id chain stored in
        /// pa_sort.
        /// </summary>
        private void Set_Next_Sort(string TheTable, int Id)
        {
            OleDbDataReader dr;
            string SqlStr;
            SqlStr = "select id,parent_id,parent_ids,sort_level,sort_name,final_sort from pa_sort where site_id=" + SiteId + " and parent_id=" + Id + " and thetable='" + TheTable + "' order by xuhao,id";
            OleDbCommand myCommand = new OleDbCommand(SqlStr, conn);
            dr = myCommand.ExecuteReader();
            while (dr.Read())
            {
                Pre_Str = "";
                floor = int.Parse(dr["sort_level"].ToString());
                // Indents by level. For sort_level 3 this gives two groups of three &nbsp;
                // followed by "|-". Level 1 gets no prefix.
                for (int k = 0; k < floor - 1; k++)
                {
                    Pre_Str = Pre_Str + "&nbsp;&nbsp;&nbsp;";
                }
                if (floor > 1)
                {
                    Pre_Str = Pre_Str + "|-";
                }

                // Leaf rows keep the indent but get no class; only rows that have children are
                // tagged rootnode or childnode.
                if (dr["final_sort"].ToString() == "1")
                {
                    Select_Str = Select_Str + "<option value='" + dr["id"].ToString() + "'>" + Pre_Str + dr["sort_name"].ToString() + "</option>\r\n";
                }
                else
                {
                    if (floor == 1)
                    {
                        spanstr = " class='rootnode' ";
                    }
                    else
                    {
                        spanstr = " class='childnode' ";
                    }
                    Select_Str = Select_Str + "<option  " + spanstr + " value='" + dr["id"].ToString() + "'>" + Pre_Str + dr["sort_name"].ToString() + "</option>\r\n";
                    Set_Next_Sort(TheTable, int.Parse(dr["id"].ToString()));

                }
            }
            dr.Close();
        }


        /// <summary>
        /// 用指定的数据 Dataset 型 绑定数据 Datagrid
        /// </summary>
        private void TpdeBindDataGrid()
        {
            string Sql;
            // site_ids is matched as a comma-wrapped list. With SiteId 3 the pattern ",3," matches
            // ",1,3,5," but not ",13,", so only exact ids count.
            Sql = "select * from pa_table where site_ids like '%," + SiteId + ",%' order by xuhao";
            System.Data.OleDb.OleDbDataAdapter ds = new System.Data.OleDb.OleDbDataAdapter(Sql, conn);
            DataSet dr = new DataSet();
            ds.Fill(dr, "tb");
            // The repeater shows one item per table row for this site; each row's table name can
            // then be passed to Get_Sort and Get_Tgset.
            P_zdyform.DataSource = dr.Tables["tb"].DefaultView;
            P_zdyform.DataBind();
        }

        /// <summary>
        /// Fills the permission fields for one table and the current id, then returns an empty
        /// string. Its only effect is on those fields, so it must run before markup that reads
        /// them. In pset mode it returns at once and the fields keep their last values.
        /// </summary>
        protected string Get_Tgset(string thetable)
        {
            string SqlStr;
            int id;
            //会员组相关设置
            if (Request.QueryString["act"] == "pset")
            {
                return "";
            }

            // Zeroing first means a table with no stored row shows every permission off and every
            // limit as 0.
            can_admin = can_admin_allsite = can_add = add_check = edit_check = tg_workid = add_sendpoint = 0;
            tg_day_maxnum = tg_all_maxnum = tg_exceed_needpoint = settop = settop_needpoint = 0;
            can_edit = can_delete = comments_check = comments_delete = comments_reply = set_sign = set_related = set_permission = 0;
            up_editor_image = up_editor_flash = up_editor_attachment = up_field_image = up_field_file = up_field_images = up_field_files = 0;
            can_sortids = "";

            SqlStr = "select * from pa_member_tgset";
            // No IsNumber check here; a non-numeric id throws, though TpBindDataGrid has already
            // ended such requests before binding.
            id = int.Parse(Request.QueryString["id"]);
            if (thetype == "department")
            {
                SqlStr = SqlStr + " where site_id=" + SiteId + " and thetable='" + thetable + "' and department_id=" + id;
            }
            else
            {
                SqlStr = SqlStr + " where site_id=" + SiteId + " and thetable='" + thetable + "' and mtype_id=" + id;
            }
            OleDbCommand myCommand = new OleDbCommand(SqlStr, conn);
            OleDbDataReader dr = myCommand.ExecuteReader();
            // Only the first matching row is read; every numeric column must hold an integer or
            // int.Parse throws.
            if (dr.Read())
            {
                can_admin = int.Parse(dr["can_admin"].ToString());
                can_admin_allsite = int.Parse(dr["can_admin_allsite"].ToString());
                can_add = int.Parse(dr["can_add"].ToString());
                can_sortids = dr["can_sortids"].ToString();
                add_check = int.Parse(dr["add_check"].ToString());
                edit_check = int.Parse(dr["edit_check"].ToString());
                tg_workid = int.Parse(dr["tg_workid"].ToString());
                add_sendpoint = int.Parse(dr["add_sendpoint"].ToString());
                tg_day_maxnum = int.Parse(dr["tg_day_maxnum"].ToString());
                tg_all_maxnum = int.Parse(dr["tg_all_maxnum"].ToString());
                tg_exceed_needpoint = int.Parse(dr["tg_exceed_needpoint"].ToString());
                settop = int.Parse(dr["settop"].ToString());
                settop_needpoint = int.Parse(dr["settop_needpoint"].ToString());
                can_edit = int.Parse(dr["can_edit"].ToString());
                can_delete = int.Parse(dr["can_delete"].ToString());
                comments_check = int.Parse(dr["comments_check"].ToString());
                comments_delete = int.Parse(dr["comments_delete"].ToString());
                comments_reply = int.Parse(dr["comments_reply"].ToString());
                set_sign = int.Parse(dr["set_sign"].ToString());
                set_related = int.Parse(dr["set_related"].ToString());
                set_permission = int.Parse(dr["set_permission"].ToString());
                up_editor_image = int.Parse(dr["up_editor_image"].ToString());
                up_editor_flash = int.Parse(dr["up_editor_flash"].ToString());
                up_editor_attachment = int.Parse(dr["up_editor_attachment"].ToString());
                up_field_image = int.Parse(dr["up_field_image"].ToString());
                up_field_file = int.Parse(dr["up_field_file"].ToString());
                up_field_images = int.Parse(dr["up_field_images"].ToString());
                up_field_files = int.Parse(dr["up_field_files"].ToString());
            }
            dr.Close();

            return "";
        }

        /// <summary>
        /// Repeater item handler; only Item and AlternatingItem rows pass the type check, and
        /// nothing is done with them.
        /// </summary>
        protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
        {
            ListItemType itemType = e.Item.ItemType;
            if (itemType == ListItemType.Item || itemType == ListItemType.AlternatingItem)
            {

            }
        }

        //更新设置
        private void Save_SingleSet(int site_id, int id, string m_set)
        {
            // Writes m_set and site_id onto one department or member-type row; an id with no row
            // updates nothing and raises no error.
            string SqlStr;
            if (thetype == "department")
            {
                SqlStr = "update pa_department set m_set='" + Sql_Str(m_set) + "',site_id=" + site_id + " where id=" + id;
            }
            else
            {
                SqlStr = "update pa_member_type set m_set='" + Sql_Str(m_set) + "',site_id=" + site_id + " where id=" + id;
            }
            OleDbCommand dgMyCommand = new OleDbCommand(SqlStr, conn);
            dgMyCommand.ExecuteNonQuery();
        }

        //更新投稿设置
        private void Save_Tgset(int id, string thetable)
        {
            string SqlStr;
            OleDbCommand cmd;
            // can_admin, set by the caller from the form, decides between upserting the row (1)
            // and deleting it (any other value).
            if (can_admin == 1)
            {
                if (thetype == "department")
                {
                    SqlStr = "select id from pa_member_tgset where site_id=" + SiteId + " and thetable='" + Sql_Str(thetable) + "' and department_id=" + id;
                }
                else
                {
                    SqlStr = "select id from pa_member_tgset where site_id=" + SiteId + " and thetable='" + Sql_Str(thetable) + "' and mtype_id=" + id;
                }
                cmd = new OleDbCommand(SqlStr, conn);
                OleDbDataReader dr = cmd.ExecuteReader();
                // Checks for an existing row first so the update below always has a target; in a
                // batch each id is checked separately.
                int needadd = 1;
                if (dr.Read())
                {
                    needadd = 0;
                }
                dr.Close();
                if (needadd == 1)
                {
                    // Only the column that matches thetype gets the id, and the other is stored as
                    // 0, matching the WHERE clause used afterwards.
                    int _department_id, _mtype_id;
                    if (thetype == "department")
                    {
                        _department_id = id;
                        _mtype_id = 0;
                    }
                    else
                    {
                        _department_id = 0;
                        _mtype_id = id;
                    }
                    SqlStr = "insert into pa_member_tgset(site_id,thetable,mtype_id,department_id) values(" + SiteId + ",'" + Sql_Str(thetable) + "'," + _mtype_id + "," + _department_id + ")";
                    cmd = new OleDbCommand(SqlStr, conn);
                    cmd.ExecuteNonQuery();
                }
                // Checkboxes count as on only when the form value is exactly "1", so an unchecked,
                // absent box saves 0.
                can_admin_allsite = 0;
                if (Request.Form["can_admin_allsite"] == "1") { can_admin_allsite = 1; }
                // These dropdown-style fields are parsed without a check, so a missing or
                // non-numeric value throws before the update runs.
                can_add = int.Parse(Request.Form["can_add"]);
                can_sortids = Request.Form["can_sortids"];
                add_check = int.Parse(Request.Form["add_check"]);
                edit_check = int.Parse(Request.Form["edit_check"]);
                tg_workid = int.Parse(Request.Form["tg_workid"]);
                add_sendpoint = 0;
                // Free-text numbers pass through IsNumber first; an empty or non-numeric entry
                // saves as 0.
                if (IsNumber(Request.Form["add_sendpoint"])) { add_sendpoint = int.Parse(Request.Form["add_sendpoint"]); }
                tg_day_maxnum = 0;
                if (IsNumber(Request.Form["tg_day_maxnum"])) { tg_day_maxnum = int.Parse(Request.Form["tg_day_maxnum"]); }
                tg_all_maxnum = 0;
                if (IsNumber(Request.Form["tg_all_maxnum"])) { tg_all_maxnum = int.Parse(Request.Form["tg_all_maxnum"]); }
                tg_exceed_needpoint = 0;
                if (IsNumber(Request.Form["tg_exceed_needpoint"])) { tg_exceed_needpoint = int.Parse(Request.Form["tg_exceed_needpoint"]); }
                settop = int.Parse(Request.Form["settop"]);
                settop_needpoint = 0;
                if (IsNumber(Request.Form["settop_needpoint"])) { settop_needpoint = int.Parse(Request.Form["settop_needpoint"]); }
                can_edit = 0;
                if (Request.Form["can_edit"] == "1") { can_edit = 1; }
                can_delete = 0;
                if (Request.Form["can_delete"] == "1") { can_delete = 1; }
                comments_check = 0;
                if (Request.Form["comments_check"] == "1") { comments_check = 1; }
                comments_delete = 0;
                if (Request.Form["comments_delete"] == "1") { comments_delete = 1; }
                comments_reply = 0;
                if (Request.Form["comments_reply"] == "1") { comments_reply = 1; }
                set_sign = 0;
                if (Request.Form["set_sign"] == "1") { set_sign = 1; }
                set_related = 0;
                if (Request.Form["set_related"] == "1") { set_related = 1; }
                set_permission = 0;
                if (Request.Form["set_permission"] == "1") { set_permission = 1; }
                up_editor_image = 0;
                up_editor_flash = 0;
                up_editor_attachment = 0;
                up_field_image = 0;
                up_field_file = 0;
                up_field_images = 0;
                up_field_files = 0;
                if (Request.Form["up_editor_image"] == "1") { up_editor_image = 1; }
                if (Request.Form["up_editor_flash"] == "1") { up_editor_flash = 1; }
                if (Request.Form["up_editor_attachment"] == "1") { up_editor_attachment = 1; }
                if (Request.Form["up_field_image"] == "1") { up_field_image = 1; }
                if (Request.Form["up_field_images"] == "1") { up_field_images = 1; }
                if (Request.Form["up_field_file"] == "1") { up_field_file = 1; }
                if (Request.Form["up_field_files"] == "1") { up_field_files = 1; }
                // uid is always written as 0. can_sortids is quote-escaped, and a missing value
                // becomes an empty string through Sql_Str.
                SqlStr = "update pa_member_tgset set uid=0,can_admin=" + can_admin + ",can_admin_allsite=" + can_admin_allsite + ",can_add=" + can_add + ",can_sortids='" + Sql_Str(can_sortids) + "',add_check=" + add_check
                      + ",edit_check=" + edit_check + ",tg_workid=" + tg_workid
                      + ",add_sendpoint=" + add_sendpoint + ",tg_day_maxnum=" + tg_day_maxnum
                      + ",tg_all_maxnum=" + tg_all_maxnum + ",tg_exceed_needpoint=" + tg_exceed_needpoint
                      + ",settop=" + settop + ",settop_needpoint=" + settop_needpoint
                      + ",can_edit=" + can_edit + ",can_delete=" + can_delete
                      + ",comments_check=" + comments_check + ",comments_delete=" + comments_delete
                      + ",comments_reply=" + comments_reply
                      + ",set_sign=" + set_sign + ",set_related=" + set_related + ",set_permission=" + set_permission
                      + ",up_editor_image=" + up_editor_image + ",up_editor_flash=" + up_editor_flash + ",up_editor_attachment=" + up_editor_attachment
                      + ",up_field_image=" + up_field_image + ",up_field_images=" + up_field_images + ",up_field_file=" + up_field_file + ",up_field_files=" + up_field_files;
            }
            else
            {
                // Turning can_admin off removes the table's row entirely instead of storing zeros.
                SqlStr = "delete from pa_member_tgset";
            }
            // Both the update and the delete get the same site, table and id filter, appended here
            // so the two branches share it.
            if (thetype == "department")
            {
                SqlStr += " where site_id=" + SiteId + " and thetable='" + Sql_Str(thetable) + "' and department_id=" + id;
            }
            else
            {
                SqlStr += " where site_id=" + SiteId + " and thetable='" + Sql_Str(thetable) + "' and mtype_id=" + id;
            }
            cmd = new OleDbCommand(SqlStr, conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 保存单个修改
        /// </summary>
        private void Save_Set()
        {
            // site_id comes from the form and id from the query; both must be integers or
            // int.Parse throws before anything is saved.
            int site_id, id;
            string m_set;
            site_id = int.Parse(Request.Form["site_id"]);
            id = int.Parse(Request.QueryString["id"]);
            m_set = Request.Form["m_set"];
            Save_SingleSet(site_id, id, m_set);
            // The connection is closed before logging, since no later step here uses conn.
            conn.Close();
            ValsaLia.Log userlog = new ValsaLia.Log();
            if (thetype == "department")
            {
                userlog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "会员功能设置(部门管理界面)");
            }
            else
            {
                userlog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "会员功能设置(会员类别管理界面)");
            }
            // Calls postover on the parent window, and Response.End stops the request so no page
            // markup follows the script.
            Response.Write("<script type='text/javascript'>parent.postover('提交成功!');</script>");
            Response.End();
        }
        /// <summary>
        /// 保存批量菜单设置
        /// </summary>
        private void Save_PiliangSet()
        {
            // One site_id and one m_set are applied to every id in the list.
            int site_id = int.Parse(Request.Form["site_id"]);
            string idArray = Request.QueryString["id"];
            string m_set = Request.Form["m_set"];
            // The query id must be present; Split on a null value throws.
            string[] id = idArray.Split(',');
            for (int i = 0; i < id.Length; i++)
            {
                // Entries failing IsNumber are skipped, so "3,,x,7" saves only ids 3 and 7.
                if (IsNumber(id[i]))
                {
                    Save_SingleSet(site_id, int.Parse(id[i]), m_set);
                }
            }
            conn.Close();
            ValsaLia.Log userlog = new ValsaLia.Log();

            if (thetype == "department")
            {
                userlog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "会员功能批设置(部门管理界面)");
            }
            else
            {
                userlog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "会员功能批设置(会员类别管理界面)");
            }
            Response.Write("<script type='text/javascript'>parent.postover('提交成功!');</script>");
            Response.End();
        }
        //投稿设置保存
        private void Save_Sys()
        {
            int id;
            string thetable;
            // can_admin has to be set before Save_Tgset, which reads the field to choose between
            // update and delete.
            can_admin = int.Parse(Request.Form["can_admin"]);
            id = int.Parse(Request.QueryString["id"]);
            // The table name is the non-empty value that routed the request here; it is
            // quote-escaped in the SQL and included in the log text.
            thetable = Request.Form["table"];
            Save_Tgset(id, thetable);
            conn.Close();
            ValsaLia.Log userlog = new ValsaLia.Log();
            if (thetype == "department")
            {
                userlog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "会员投稿设置(部门管理界面,操作表：" + thetable + ")");
            }
            else
            {
                userlog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "会员投稿设置(会员类别管理界面,操作表：" + thetable + ")");
            }
            // The table name is JavaScript-encoded before it is placed inside the single-quoted
            // callback argument.
            Response.Write("<script type='text/javascript'>parent.tg_postover('" + HttpUtility.JavaScriptStringEncode(thetable) + "');</script>");
            Response.End();
        }

        //批量保存
        private void Save_Pilian_Set()
        {
            // One can_admin value and one set of form fields apply to every listed id; Save_Tgset
            // reparses the form on each pass.
            can_admin = int.Parse(Request.Form["can_admin"]);
            string idArray = Request.QueryString["id"];
            string thetable = Request.Form["table"];
            string[] id = idArray.Split(',');
            for (int i = 0; i < id.Length; i++)
            {
                // Invalid list entries are skipped as in Save_PiliangSet, and each valid id gets
                // its own upsert or delete.
                if (IsNumber(id[i]))
                {
                    Save_Tgset(int.Parse(id[i]), thetable);
                }
            }
            conn.Close();
            ValsaLia.Log userlog = new ValsaLia.Log();
            if (thetype == "department")
            {
                userlog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "会员投稿批设置(部门管理界面,操作表：" + thetable + ")");
            }
            else
            {
                userlog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "会员投稿批设置(会员类别管理界面,操作表：" + thetable + ")");
            }
            Response.Write("<script type='text/javascript'>parent.tg_postover('" + HttpUtility.JavaScriptStringEncode(thetable) + "');</script>");
            Response.End();
        }

        /// <summary>
        /// Accepts an optional leading minus followed only by ASCII digits: "-12" and "7" pass,
        /// while "1a", null and "" fail.
        /// </summary>
        private bool IsNumber(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            // When the string starts with a minus, every minus is removed, so later characters are
            // checked as digits only.
            if (str.IndexOf("-") == 0)
            {
                str = str.Replace("-", "");
            }
            string numbers = "0123456789";
            string s = str.ToLower();
            for (int i = 0; i < s.Length; i++)
            {
                if (numbers.IndexOf(s[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, turning "a'b" into
        /// "a''b"; null becomes an empty string.
        /// </summary>
        private static string Sql_Str(string str)
        {
            if (str == null)
            {
                return "";
            }
            return str.Replace("'", "''");
        }
    }
}
