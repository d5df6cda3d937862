/*
 * Lists the current member's own records from a content table picked by the query string, one page
 * at a time, in a Repeater with paging controls. Page_Load reads the site and table ids, opens the
 * shared OleDb connection, loads table and site details, builds a WHERE fragment from category,
 * state and keyword filters, and rebuilds the id and count queries on every request. On the first
 * request it stores the page size and page count in view state and binds. Paging and delete
 * handlers reopen the same connection and rebind. Repeater rows call the protected helpers, and
 * Data_Bound uses the rights that CheckPermission loads.
 */
using System;
using System.Data;
using System.Xml;
using System.Text.RegularExpressions;
using System.Text;
using System.Data.OleDb;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ValsaLia
{
    /// <summary>
    /// 数据列表
    /// </summary>
    public class mem_datalst : System.Web.UI.UserControl
    {
        /// <summary>
        /// Controls declared in the markup. P_Add is made visible only by CheckPermission when
        /// can_add is 1, and Dp_page holds a windowed list whose values are zero-based page
        /// indexes.
        /// </summary>
        protected PlaceHolder P_Add;
        protected Repeater P1;
        protected Literal Lblrecordcount;
        protected Literal Lblcurrentpage;
        protected Literal LblpageCount;
        protected LinkButton First;
        protected LinkButton Prev;
        protected LinkButton Next;
        protected LinkButton Last;
        protected DropDownList Dp_page;

        /// <summary>用户名
        /// </summary>
        public string _UserName { set; private get; }

        /// <summary>会员组ID
        /// </summary>
        public int _MemberTypeId { set; private get; }

        /// <summary>部门ID
        /// </summary>
        public int _DepartmentId { set; private get; }

        /// <summary>
        /// Read by the markup. Sort_List collects the option HTML built by BindSortList, and
        /// SiteName is filled only when IsMultiSite is "1".
        /// </summary>
        protected string SiteName;
        protected string TheTable;
        protected string Sort_List;
        protected string TableName;
        protected string Ck_Show;
        /// <summary>
        /// "1" when a nonzero numeric siteid query value overrides s. The Get_Url overloads then
        /// repeat both raw query values in the links they build.
        /// </summary>
        protected string IsMultiSite;

        /// <summary>
        /// Set from the s query value, then replaced by siteid when that is numeric and nonzero.
        /// </summary>
        private int _siteid = 0;
        /// <summary>
        /// Copied from the ViewState key "PageSzie" before each use, because view state is what
        /// survives postbacks.
        /// </summary>
        private int PageSize;
        /// <summary>
        /// 1 or 0 from the settop column of the permission row. Data_Bound hides the top link
        /// unless it is 1.
        /// </summary>
        private int canSetTop;
        private string siteHtml;
        /// <summary>
        /// Every part begins with " and ", so the fragment can be appended directly after the fixed
        /// site, username and source_id conditions.
        /// </summary>
        private string sqlwhere;
        /// <summary>
        /// Used in the ORDER BY of the id query and again as the DataView sort after the rows are
        /// fetched a second time.
        /// </summary>
        private string Sort_order;
        /// <summary>
        /// Base URL for detail links. It always ends with "/", so paths can be appended directly.
        /// </summary>
        private string myUrl;
        /// <summary>
        /// "0" or "1" strings that CheckPermission sets and that Data_Bound and CanDeleteItem
        /// compare.
        /// </summary>
        private string canDelete;
        private string canEdit;
        /// <summary>
        /// Shared scratch text for several lookups. Each method builds its command from it before
        /// calling anything that overwrites it.
        /// </summary>
        private string Sql;
        private string SiteXml;
        private string DefaultSort;
        /// <summary>
        /// Holds query text, not a reader. The query selects only ids in the display order.
        /// </summary>
        private string SqlDataReader;
        /// <summary>
        /// Uses the same WHERE clause as the id query, so the page count matches the rows listed.
        /// </summary>
        private string SqlCount;
        /// <summary>
        /// One connection per control instance. Page_Load and each event handler open it and close
        /// it again.
        /// </summary>
        OleDbConnection myconn;

        protected void Page_Load(object src, EventArgs e)
        {
            // s is required. int.Parse throws when it is missing or not an integer.
            _siteid = int.Parse(Request.QueryString["s"]);
            IsMultiSite = "0";
            // For example, s=1&siteid=3 gives _siteid 3 and IsMultiSite "1". With siteid=0 the
            // value of s stays.
            if (IsNumeric(Request.QueryString["siteid"]) && Request.QueryString["siteid"] != "0")
            {
                _siteid = int.Parse(Request.QueryString["siteid"]);
                IsMultiSite = "1";
            }

            // For site 3 this gives /e/incs/site_3.xml, which LoadPageSize reads on the first
            // request.
            SiteXml = "/e/incs/site_" + _siteid.ToString() + ".xml";
            Conn myconnect = new Conn();
            myconn = myconnect.OleDbConn();
            // The connection must be open before GetTableInfo, because every lookup below runs a
            // query on it.
            myconn.Open();
            // Must run before anything that uses TheTable or DefaultSort, including GetSortOrder
            // and every permission query.
            GetTableInfo();

            // Ends the response when the site row is missing, so the code below runs only for a
            // known site.
            GetSiteInfo(_siteid);
            // Starts at parent id 0, the top level, and appends option HTML to Sort_List.
            BindSortList(0);
            sqlwhere = "";
            string sortid = "";
            if (IsNumeric(Request.QueryString["sortid"]) && Request.QueryString["sortid"] != "0")
            {
                // Returns the id followed by its leaf descendants, such as "5,12,13". When the
                // result is a single id such as "5", the equality test below is used instead of
                // IN.
                sortid = GetChildSortIds(int.Parse(Request.QueryString["sortid"]));
                if (IsNumeric(sortid))
                {
                    sqlwhere = sqlwhere + " and sort_id=" + sortid + " ";
                }
                else
                {
                    sqlwhere = sqlwhere + " and sort_id in (" + sortid + ") ";
                }
            }
            // Only values made of letters, digits and underscores reach the switch. Any value that
            // matches no case adds no filter.
            if (IsSafeString(Request.QueryString["stype"]))
            {
                switch (Request.QueryString["stype"])
                {
                    case "ishot":
                        sqlwhere = sqlwhere + " and ishot=1";// 特荐
                        break;
                    case "isgood":
                        sqlwhere = sqlwhere + " and isgood=1";// 精选
                        break;
                    case "isnew":
                        sqlwhere = sqlwhere + " and isnew=1";// 最新
                        break;
                    case "unchecked":
                        // Drafts are excluded here, so the pending filter shows only submitted
                        // records that are not yet approved.
                        sqlwhere = sqlwhere + " and checked=0 and iscg=0";// 待审
                        break;
                    case "cg":
                        sqlwhere = sqlwhere + " and iscg=1";// 草稿
                        break;
                    case "istop":
                        sqlwhere = sqlwhere + " and istop=1";// 置顶
                        break;
                    default:
                        break;
                }
            }

            if ((Request.QueryString["keyword"] != null) && (Request.QueryString["keyword"] != ""))
            {
                // The fuzzy flag puts LIKE wildcard characters in brackets, so a keyword such as
                // "50%" matches the percent sign itself.
                sqlwhere = sqlwhere + " and title like '%" + Sql_Format(Request.QueryString["keyword"], true) + "%'";
            }
            //排序
            Sort_order = GetSortOrder(Request.QueryString["order"]);
            // Fetches only ids, and only for this site, this member's username and source_id=0.
            // GetDataSetByIds later loads the full columns for one page of them.
            this.SqlDataReader = "select id from " + TheTable + " where  site_id=" + _siteid + " and username='" + Sql_Format(_UserName, false) + "' and source_id=0" + sqlwhere + " order by " + Sort_order;

            // Leaves out ORDER BY because only the single count row is read.
            this.SqlCount = "select count(id) as co from " + TheTable + " where site_id=" + _siteid + " and username='" + Sql_Format(_UserName, false) + "' and source_id=0" + sqlwhere;

            // On postbacks the page index and page count come from view state, and the event
            // handlers do the binding.
            if (this.Page.IsPostBack != true)
            {
                this.ViewState["CurrentPage"] = 0;
                // Order matters. LoadPageSize must store PageSzie before GetRecordCount and
                // BindData read it.
                LoadPageSize();
                GetRecordCount();
                BindData();
            }
            // Event handlers run after Page_Load, so each one reopens the connection it needs.
            myconn.Close();
        }
        protected void Page_select(Object src, EventArgs e)
        {
            // The selected item's value is the zero-based page index, not the number shown.
            int i = int.Parse(Dp_page.SelectedItem.Value);
            ViewState["CurrentPage"] = i;
            myconn.Open();
            GetSiteInfo(_siteid);
            // Page_Load has already filled Sort_List on this request. Without the reset, every
            // option would appear twice.
            this.Sort_List = "";
            BindSortList(0);
            BindData();
            myconn.Close();
        }
        /// <summary>
        /// Shows pages in a window. Below page index 100 the list holds the first 100 pages. From
        /// 100 on, it holds 50 pages on each side of the current one, plus first and last entries.
        /// For example, index 150 of 300 pages gives "1" (0), "..." (99), labels 101 to 200, "..."
        /// (200) and "300" (299).
        /// </summary>
        private void BindData()//绑定数据
        {
            int page = 0;
            int pagecount = 0;
            int showbegin;
            int showend;
            int pagedb = 50;
            int page_count_show = 100;

            // Loads the delete, edit and top rights that Data_Bound uses while the Repeater binds.
            // It may end the response.
            CheckPermission();
            this.PageSize = int.Parse(this.ViewState["PageSzie"].ToString());
            page = (int)this.ViewState["CurrentPage"];
            pagecount = (int)this.ViewState["PageCount"];
            // With 0 pages the index first becomes -1, and the next line raises it to 0.
            if (page > pagecount - 1) page = pagecount - 1;
            if (page < 0) page = 0;
            Lblcurrentpage.Text = (page + 1).ToString();
            Dp_page.Items.Clear();
            if (page >= page_count_show)
            {
                showbegin = page - pagedb;
                showend = page + pagedb;//显示分页页码结束
                Dp_page.Items.Add(new ListItem("1", "0"));
                Dp_page.Items.Add(new ListItem("...", (showbegin - 1).ToString()));
            }
            else
            {
                showbegin = 0;
                showend = page_count_show;
            }
            // Limits the window to the real page count. With 30 pages the loop stops at index 29.
            if (showend >= pagecount)
            {
                showend = pagecount;
            }
            for (int i = showbegin; i < showend; i++)
            {
                Dp_page.Items.Add(new ListItem((i + 1).ToString(), (i).ToString()));
            }
            // The trailing "..." is added only when pages are skipped between the window and the
            // last page.
            if (pagecount > page_count_show && showend < pagecount - 1)
                Dp_page.Items.Add(new ListItem("...", showend.ToString()));
            if (showend < pagecount) Dp_page.Items.Add(new ListItem(pagecount.ToString(), (pagecount - 1).ToString()));
            Dp_page.SelectedIndex = Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(page.ToString()));

            First.Enabled = true;
            Prev.Enabled = true;
            Next.Enabled = true;
            Last.Enabled = true;
            // With a single page both tests apply, so all four buttons are disabled.
            if (page >= pagecount - 1)
            {
                Next.Enabled = false;
                Last.Enabled = false;
            }
            if (page <= 0)
            {
                First.Enabled = false;
                Prev.Enabled = false;
            }

            // Row offset of the page. For example, index 2 with a page size of 20 starts at row
            // 40.
            int start = page * PageSize;
            System.Data.DataSet ds = new DataSet();//主数据集
            OleDbDataAdapter OleDbDA = new OleDbDataAdapter(this.SqlDataReader, this.myconn);
            // The adapter reads past the earlier rows of the id query and keeps at most PageSize
            // of them in the table "default".
            OleDbDA.Fill(ds, start, PageSize, "default");
            // Swaps the id-only rows for full rows of the same ids. The IN lookup does not keep
            // the page order.
            ds = GetDataSetByIds(ds, TheTable);
            // Sorting the view again restores the order the id query used, so the page displays in
            // that order.
            ds.Tables["default"].DefaultView.Sort = Sort_order;
            P1.DataSource = ds.Tables["default"].DefaultView;
            P1.DataBind();
        }
        /// <summary>
        /// The id list starts with "0" so the IN clause is never empty. For example, ids 7 and 9
        /// give "0,7,9", and an empty page gives "0".
        /// </summary>
        private DataSet GetDataSetByIds(DataSet objds, string thetable)
        {
            string ids = "0";
            string fieldstr = "";
            int i;
            DataRow objdr;
            int thecount = objds.Tables["default"].Rows.Count;
            for (i = 0; i < thecount; i++)
            {
                objdr = objds.Tables["default"].Rows[i];
                ids = ids + "," + objdr["id"].ToString();
            }
            // Clears the rows but keeps the "default" table, which the second Fill then loads
            // again.
            objds.Clear();
            // Columns flagged memberlistitem=1 for this table. Each name is followed by a comma,
            // so the list fits directly before the fixed columns.
            string sqlfield = "select [field] from pa_field where memberlistitem=1 and thetable='" + thetable + "'";
            OleDbCommand cmdfield = new OleDbCommand(sqlfield, this.myconn);
            OleDbDataReader drfield = cmdfield.ExecuteReader();
            while (drfield.Read())
            {
                fieldstr = fieldstr + drfield["field"].ToString() + ",";
            }
            drfield.Close();
            string[] mysqlcmdstr ={ "select id,sort_id,", fieldstr, "actdate,checked,[html],static_dir,static_file,lanmu_id,sublanmu_id,zdy_url,permissions,reply_state,titlepic,istop,isgood,isnew,ishot,username,istg,clicks,downloads,comments,reply_state,iscg from ", thetable, " where id in(", ids, ")" };
            string mysqlcmdstr2 = string.Concat(mysqlcmdstr);
            OleDbDataAdapter DA = new OleDbDataAdapter(mysqlcmdstr2, this.myconn);
            DA.Fill(objds, "default");

            return objds;
        }
        /// <summary>
        /// Rounds the page count up. For example, 45 records at 20 per page give 3 pages, and 40
        /// give 2. A PageSize of 0 throws at the modulo.
        /// </summary>
        private void GetRecordCount()
        {
            int RecordCounter = 0, maxLength = 0;
            PageSize = int.Parse(this.ViewState["PageSzie"].ToString());
            OleDbCommand cmdcount = new OleDbCommand(SqlCount, myconn);
            OleDbDataReader drcount = cmdcount.ExecuteReader();
            if (drcount.Read())
            {
                // The count column is cast straight to int. Any other type in the reader throws
                // here.
                RecordCounter = (int)drcount["co"];
            }
            else
            {
                RecordCounter = 0;
            }
            Lblrecordcount.Text = RecordCounter.ToString();

            if (RecordCounter % PageSize == 0)
            {
                maxLength = RecordCounter / PageSize;
            }
            else
            {
                maxLength = RecordCounter / PageSize + 1;
            }

            // Stored before the display fix below, so 0 records keep a PageCount of 0 while the
            // label shows 1.
            ViewState["PageCount"] = maxLength;

            if (maxLength == 0)
                maxLength = 1;
            LblpageCount.Text = maxLength.ToString();
        }
        protected void Page_change(Object src, CommandEventArgs e)
        {
            // CommandName of the clicked button chooses the move. Next and Prev may step out of
            // range.
            int i = (int)ViewState["CurrentPage"];

            int MyCount = (int)ViewState["PageCount"];
            switch (e.CommandName)
            {
                case "First":
                    i = 0;
                    break;

                case "Next":
                    i++;
                    break;

                case "Prev":
                    i--;
                    break;

                case "Last":
                    i = MyCount - 1;
                    break;
            }

            Dp_page.SelectedIndex = Dp_page.Items.IndexOf(Dp_page.Items.FindByValue((i + 1).ToString()));
            // The stored index is not clamped here. BindData clamps only its own local copy.
            ViewState["CurrentPage"] = i;
            myconn.Open();
            BindData();
            myconn.Close();
        }
        /// <summary>
        /// Header, footer and separator rows are skipped. Each data row runs one pa_issuedata
        /// query, so the connection must stay open during DataBind.
        /// </summary>
        protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                string SQL;
                string issue_id = "0";
                string work_id = "0";
                string work_state = "";

                Label myLb_checked = (Label)e.Item.FindControl("Lb_checked");
                string Lb_checked = myLb_checked.Text;
                LinkButton op_Delete = (LinkButton)e.Item.FindControl("Delete");
                HyperLink op_Edit = (HyperLink)e.Item.FindControl("Edit");
                // Delete is disabled only for an approved row when the member lacks the delete
                // right. This is the same rule CanDeleteItem checks on the server.
                if (canDelete == "0" && Lb_checked == "1")
                {
                    op_Delete.Enabled = false;
                }
                else
                {
                    op_Delete.Attributes.Add("onclick", "return confirm('确定删除吗?');");
                }
                //执笔人不能编辑
                if (canEdit == "0" && Lb_checked == "1") op_Edit.Enabled = false;

                HyperLink position = (HyperLink)e.Item.FindControl("TopAct");
                Label Lb_id = (Label)e.Item.FindControl("Lb_id");
                string Lb_id_text = Lb_id.Text;
                Label Lb_Editstate = (Label)e.Item.FindControl("Lb_iscg");
                Label Lb_istop = (Label)e.Item.FindControl("Lb_istop");

                // The top link is disabled by default. It is enabled only with the top right, on
                // an approved row that is not already on top, and it is hidden without the right.
                position.Enabled = false;
                if (canSetTop == 1)
                {
                    if (Lb_checked == "1" && Lb_istop.Text == "0")
                    {
                        //置顶
                        position.Enabled = true;
                        position.Attributes.Add("onclick", "return settop('" + TheTable + "'," + Lb_id_text + ")");
                    }
                }
                else
                {
                    position.Visible = false;
                }

                //获取流程状态
                SQL = "select id,work_id,work_state from pa_issuedata where detail_id=" + Lb_id_text;
                OleDbCommand odc = new OleDbCommand(SQL, myconn);
                OleDbDataReader dr = odc.ExecuteReader();
                // Only the first matching workflow row is used. With no row, work_id stays "0".
                if (dr.Read())
                {
                    issue_id = dr["id"].ToString();
                    work_id = dr["work_id"].ToString();
                    work_state = dr["work_state"].ToString();
                }
                dr.Close();
                // A work_id of "0" means no workflow, so plain status text is shown. Otherwise the
                // status becomes a link that calls the page script state().
                if (work_id == "0")
                {
                    myLb_checked.Text = GetCheckState(Lb_Editstate.Text, Lb_checked, work_id, work_state);
                }
                else
                {
                    myLb_checked.Text = "<a href=\"javascript:state('" + issue_id + "','" + TheTable + "','" + Lb_id_text + "','" + work_id + "')\">" + GetCheckState(Lb_Editstate.Text, Lb_checked, work_id, work_state) + "</a>";
                }
            }
        }
        /// <summary>
        /// Resets both rights to "0" on each call, then loads them from one permission row. A
        /// positive department id takes precedence over the member type id.
        /// </summary>
        private void CheckPermission() // 判断是否可修改删除
        {
            string sqlmg;
            canDelete = canEdit = "0";
            //所在部门权限
            if (_DepartmentId > 0)
            {
                sqlmg = "select can_delete,can_edit,can_add,settop from pa_member_tgset where site_id=" + _siteid + " and thetable='" + TheTable + "' and department_id=" + _DepartmentId + "";
            }
            else
            {
                sqlmg = "select can_delete,can_edit,can_add,settop from pa_member_tgset where site_id=" + _siteid + " and thetable='" + TheTable + "' and mtype_id=" + _MemberTypeId + "";
            }

            OleDbCommand odc = new OleDbCommand(sqlmg, myconn);
            OleDbDataReader dr = odc.ExecuteReader();
            if (dr.Read())
            {
                if (dr["can_delete"].ToString() == "1")
                {
                    canDelete = "1";
                }
                if (dr["can_edit"].ToString() == "1")
                {
                    canEdit = "1";
                }
                if (dr["can_add"].ToString() == "1")
                {
                    P_Add.Visible = true;
                }

                //置顶权限
                if (dr["settop"].ToString() == "1")
                {
                    canSetTop = 1;
                }
                else canSetTop = 0;
            }
            else
            {
                // Response.End stops the request, so the reader and connection are closed before
                // it is called.
                Response.Write("<script type='text/javascript'>alert('No permission!');history.back()</script>");
                dr.Close();
                myconn.Close();
                Response.End();
            }
            dr.Close();
        }
        /// <summary>
        /// Setting XmlResolver to null stops the loader from resolving external resources. A
        /// missing PageSize node leaves xe null, and the next access throws.
        /// </summary>
        private void LoadPageSize()
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;

            xml.Load(Server.MapPath(SiteXml));

            XmlNode xn = xml.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
            XmlElement xe = (XmlElement)xn;

            // Stored as text. BindData and GetRecordCount parse it with int.Parse.
            this.ViewState["PageSzie"] = xe.InnerText;
        }
        /// <summary>
        /// tid is required and must parse. An unknown id leaves TheTable empty, and an empty
        /// default_sort falls back to "actdate desc".
        /// </summary>
        private void GetTableInfo()//获取数据表名称
        {
            int ttable = int.Parse(Request.QueryString["tid"]);
            string DSql;
            DSql = "select thetable,table_name,default_sort from pa_table where id=" + ttable;

            OleDbCommand DCmd = new OleDbCommand(DSql, myconn);
            OleDbDataReader DDr = DCmd.ExecuteReader();
            if (DDr.Read())
            {
                TableName = DDr["table_name"].ToString();
                TheTable = DDr["thetable"].ToString();
                DefaultSort = DDr["default_sort"].ToString();
                if (DefaultSort == "")
                {
                    DefaultSort = "actdate desc";
                }
            }
            else
            {
                DefaultSort = "";
                TheTable = "";
            }
            DDr.Close();
        }
        private void GetSiteInfo(int tempSiteId)
        {
            OleDbDataReader drg;
            string hdirectory;
            string domain;

            SiteName = "";
            myUrl = "/";
            Sql = "select [sitename],[directory],[domain],[html] from pa_site where id=" + tempSiteId;
            OleDbCommand DCmd = new OleDbCommand(Sql, myconn);
            drg = DCmd.ExecuteReader();
            if (drg.Read())
            {
                if (IsMultiSite == "1")
                {
                    SiteName = drg["sitename"].ToString();
                }
                hdirectory = drg["directory"].ToString();
                domain = drg["domain"].ToString();
                siteHtml = drg["html"].ToString();
                if (domain != "")
                {
                    // Removes an existing scheme first so that it is not doubled.
                    myUrl = "http://" + domain.Replace("http://", "") + "/";
                }
                if (hdirectory != "")
                {
                    if (domain == "")
                    {
                        myUrl = "/" + hdirectory + "/";
                    }
                    else
                    {
                        myUrl = myUrl + hdirectory + "/";
                    }
                }
            }
            else
            {
                myUrl = "/";
                drg.Close();
                myconn.Close();
                Response.Write("<script type='text/javascript'>alert('无效的siteid!');history.back()</script>");
                Response.End();
            }
            drg.Close();
        }
        /// <summary>
        /// Walks the category tree depth-first. Each non-final category recurses right after its
        /// option is added, so children follow their parent. Level n gets n-1 groups of three
        /// spaces, and levels above 1 also get "|-".
        /// </summary>
        private void BindSortList(int pId)//栏目
        {
            string layer_rep = "";
            OleDbCommand dcmd;
            OleDbDataReader drow;
            int i;
            int thelayer;
            string club;
            string constr = "";
            string sortstr = "";

            # region 判断可以管理哪些栏目
            if (_DepartmentId > 0)
            {
                // Department rights take precedence over member type rights, as in
                // CheckPermission. With no row, sortstr stays empty and no restriction applies.
                Sql = "select can_sortids from pa_member_tgset where department_id=" + _DepartmentId + " and thetable='" + TheTable + "'";
            }
            else
            {
                Sql = "select can_sortids from pa_member_tgset where mtype_id=" + _MemberTypeId + " and thetable='" + TheTable + "'";
            }
            dcmd = new OleDbCommand(Sql, myconn);
            drow = dcmd.ExecuteReader();
            if (drow.Read())
            {
                sortstr = drow["can_sortids"].ToString();
            }
            drow.Close();
            // A single id limits the list to that id, and a comma list becomes an IN clause.
            // Because the same limit applies at every level, child categories appear only when
            // they are listed too.
            if (IsNumeric(sortstr) && sortstr != "0")
            {
                constr = " and id=" + sortstr;
            }
            else if (sortstr.IndexOf(",") > 0)
            {
                constr = " and id in(" + sortstr + ")";
            }
            #endregion

            Sql = "select id,sort_level,sort_name,final_sort from pa_sort where parent_id=" + pId + " and thetable='" + TheTable + "' and site_id=" + _siteid + "" + constr + " order by xuhao,id";
            dcmd = new OleDbCommand(Sql, myconn);
            drow = dcmd.ExecuteReader();
            while (drow.Read())
            {
                layer_rep = "";
                thelayer = int.Parse(drow["sort_level"].ToString());
                for (i = 0; i < thelayer - 1; i++)
                {
                    layer_rep = layer_rep + "&nbsp;&nbsp;&nbsp;";
                }
                if (thelayer > 1) layer_rep = layer_rep + "|-";
                if (drow["final_sort"].ToString() == "1")
                {
                    this.Sort_List = this.Sort_List + "<option value='" + drow["id"].ToString() + "'>" + layer_rep + drow["sort_name"].ToString() + "</option>\r\n";
                }
                else
                {
                    if (thelayer == 1) { club = " class='rootnode' "; } else { club = " class='childnode' "; }
                    this.Sort_List = this.Sort_List + "<option " + club + " value='" + drow["id"].ToString() + "'>" + layer_rep + drow["sort_name"].ToString() + "</option>\r\n";
                    // Recurses while this reader is still open. Each level runs its own query on
                    // the shared connection.
                    BindSortList(int.Parse(drow["id"].ToString()));
                }
            }
            drow.Close();
        }
        /// <summary>
        /// Matches parent_ids containing ",pid,", so stored parent lists must have a comma on each
        /// side of each id. The result always begins with the given id, for example "5" or
        /// "5,12,13".
        /// </summary>
        private string GetChildSortIds(int thepid) // 获得该子栏目下所有栏目
        {
            string gargesort;
            OleDbDataReader drow;
            string ssortid;
            ssortid = "";
            Sql = "select id from pa_sort where site_id=" + _siteid + " and thetable='" + TheTable + "' and final_sort=1 and parent_ids like '%," + thepid + ",%'";
            OleDbCommand dcmd = new OleDbCommand(Sql, myconn);

            drow = dcmd.ExecuteReader();
            while (drow.Read())
            {
                ssortid = ssortid + "," + drow["id"].ToString();
            }
            drow.Close();
            gargesort = thepid.ToString() + ssortid;
            return gargesort;
        }
        /// <summary>
        /// Uses only the first comma-separated part, minus " desc" or " asc". Built-in fields are
        /// accepted directly, and other fields only when pa_field marks them sortitem=1. For
        /// example, "clicks desc" gives "clicks desc", an unlisted field gives "actdate desc", and
        /// an empty value gives DefaultSort.
        /// </summary>
        private string GetSortOrder(string thesort)//排序（返回排序字符串）
        {
            string orderby;
            bool jurge;
            string thefield;
            if (thesort != null && thesort != "")
            {
                thefield = thesort.Split(new char[] { ',' })[0].Replace(" desc", "").Replace(" asc", "");
                if (thefield == "id" || thefield == "clicks" || thefield == "comments" || thefield == "downloads" || thefield == "reserves" || thefield == "thedate")
                {
                    if (thesort.IndexOf(" desc") > 0)
                    {
                        orderby = thefield + " desc";
                    }
                    else
                    {
                        orderby = thefield + " asc";
                    }
                }
                else
                {
                    Sql = "select id from pa_field where field='" + Sql_Format(thefield, false) + "' and sortitem=1 and thetable='" + TheTable + "'";
                    OleDbCommand dcmd = new OleDbCommand(Sql, myconn);
                    OleDbDataReader drow = dcmd.ExecuteReader();
                    jurge = false;
                    if (drow.Read()) { jurge = true; }
                    drow.Close();
                    if (jurge)
                    {
                        if (thesort.IndexOf(" desc") > 0)
                        {
                            orderby = thefield + " desc";
                        }
                        else
                        {
                            orderby = thefield + " asc";
                        }
                    }
                    else
                    {
                        orderby = "actdate desc";
                    }
                }
            }
            else
            {
                orderby = DefaultSort;
            }

            return orderby;
        }
        /// <summary>
        /// int.Parse throws for a non-numeric id. The method returns the name in brackets, or ""
        /// when the row is missing.
        /// </summary>
        protected string GetSortName(string sortid)
        {
            string nameCut = "";
            string sql = "select sort_name from pa_sort where id=" + int.Parse(sortid);
            OleDbCommand mdcmd = new OleDbCommand(sql, myconn);
            OleDbDataReader drow = mdcmd.ExecuteReader();
            if (drow.Read())
            {
                nameCut = "[" + drow["sort_name"].ToString() + "]";
            }
            drow.Close();
            return nameCut;
        }
        /// <summary>
        /// Drafts win over every other state. Without a workflow the result is approved or pending.
        /// With a workflow the workflow state text is shown, in red unless checked is "1".
        /// </summary>
        private string GetCheckState(string iscg, string ischeck, string work_id, string theState)
        {
            if (iscg == "1")
            {
                return "<span style='color:#666666'>草稿</span>";
            }
            if (work_id == "0")
            {
                switch (ischeck)
                {
                    case "1":
                        return "已审核";
                    default:
                        return "<span style='color:#ff0000'>待审核</span>";
                }
            }
            else
            {
                switch (ischeck)
                {
                    case "1":
                        return theState;
                    default:
                        return "<span style='color:#ff0000'>" + theState + "</span>";
                }
            }
        }
        /// <summary>
        /// The button's CommandName carries the record id. CheckPermission runs first so that
        /// CanDeleteItem sees current rights, and the count and list are rebuilt because the total
        /// may have changed.
        /// </summary>
        protected void BT_Delete(object sender, CommandEventArgs e)
        {
            int delid;
            delid = int.Parse(e.CommandName);
            myconn.Open();
            CheckPermission();
            if (CanDeleteItem(delid))
            {
                CommMethod delmethod = new CommMethod(_siteid);
                delmethod._conn = myconn;
                delmethod.Delete_Data(TheTable, delid);
            }
            myconn.Close();
            myconn.Open();
            GetRecordCount();
            BindData();
            myconn.Close();
        }
        /// <summary>
        /// OleDb binds ? placeholders by position, so the parameters must be added in this order.
        /// The row must belong to this member, this site and source_id 0. The check then passes
        /// with the delete right or for an unapproved row, and no row returns false.
        /// </summary>
        private bool CanDeleteItem(int delid)
        {
            bool allowed = false;
            OleDbCommand cmd = new OleDbCommand("select checked from " + TheTable + " where id=? and site_id=? and username=? and source_id=0", myconn);
            cmd.Parameters.AddWithValue("@id", delid);
            cmd.Parameters.AddWithValue("@site_id", _siteid);
            cmd.Parameters.AddWithValue("@username", _UserName ?? string.Empty);
            OleDbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                allowed = canDelete == "1" || dr["checked"].ToString() != "1";
            }
            dr.Close();
            return allowed;
        }
        /// <summary>
        /// Only "1" is true. Any other value, including null, is false.
        /// </summary>
        protected bool Get_Bool(string str)
        {
            bool result;
            if (str == "1")
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Options come from pa_field items, split on line breaks or "|". A "value,text" entry maps
        /// value to text, and any other entry maps to itself. For example, items "1,Red|2,Blue"
        /// with str "2" give "Blue", and no match gives "".
        /// </summary>
        private string GetItemText(string str, string fieldname)
        {
            string result;
            result = "";
            string theStr;
            theStr = "";
            string[] aucitems;
            aucitems = new string[] { "", "" };
            string allitems;
            allitems = "select items from pa_field where [field]='" + fieldname + "' and thetable='" + TheTable + "'";
            OleDbCommand dcmd = new OleDbCommand(allitems, myconn);
            OleDbDataReader drow = dcmd.ExecuteReader();
            if (drow.Read())
            {
                theStr = drow["items"].ToString();
            }
            drow.Close();
            if (theStr != "")
            {
                string[] arrItem;
                int i;
                int arrItemLength;
                string isitems;
                arrItem = theStr.Replace("\r\n", "|").Split(new char[] { '|' });
                arrItemLength = arrItem.Length;
                for (i = 0; i < arrItemLength; i++)
                {
                    isitems = arrItem[i];
                    if (isitems.Split(new char[] { ',' }).Length == 2)
                    {
                        aucitems = arrItem[i].Split(new char[] { ',' });
                    }
                    else
                    {
                        aucitems[0] = arrItem[i];
                        aucitems[1] = arrItem[i];
                    }
                    if (str == aucitems[0])
                    {
                        result = aucitems[1];
                        break;
                    }
                }
            }
            return result;
        }
        /*调用查找替换相应的字段*/
        protected string SubStr(string @Title, string Field, string Field_Type, int Title_Num, bool HtmlEncode)
        {
            // Counts CJK characters as width 2 and all others as width 1, and stops before the
            // width would pass Title_Num. For example, Title_Num 5 with "ab中文c" keeps "ab中",
            // because adding 文 would make 6, and then appends "…". Title_Num 0 returns "".
            int lennum = 0, chinalen = 0;
            Regex re;
            char[] arrChar;
            StringBuilder title2 = new StringBuilder();
            string theTitle;
            if (Title_Num == 0)
            {
                theTitle = "";
            }
            else
            {
                # region  字段选择替换
                // Choice fields store option values, so they are turned into option text before
                // the width is measured.
                if (Field_Type == "select" || Field_Type == "radio" || Field_Type == "checkbox")
                {
                    @Title = GetItemText(@Title, Field);
                }
                # endregion
                re = new Regex(@"[\u4e00-\u9fa5]+", RegexOptions.Compiled);
                arrChar = @Title.ToCharArray();
                //截取一定长度的字符串，但不够长时就取实际长度
                while (lennum < arrChar.Length)
                {
                    if (re.IsMatch(arrChar[lennum].ToString()))
                    {
                        chinalen += 2;
                    }
                    else
                    {
                        chinalen += 1;
                    }
                    if (chinalen > Title_Num)
                    {
                        break;
                    }
                    title2.Append(arrChar[lennum]);
                    lennum = lennum + 1;
                }
                // The ellipsis is added only when characters were dropped.
                if (title2.ToString() != @Title)
                    title2.Append("…");
                if (HtmlEncode)
                {
                    theTitle = Server.HtmlEncode(title2.ToString());
                }
                else { theTitle = title2.ToString(); }
            }
            return theTitle;
        }
        /// <summary>
        /// "1" means replied and "2" means closed. Any other value, including null, shows pending
        /// in red.
        /// </summary>
        protected string Get_ReplyState(string str)
        {
            string replyStr;
            if (str == "1")
            {
                replyStr = "已回复";
            }
            else if (str == "2")
            {
                replyStr = "已办结";
            }
            else
            {
                replyStr = "<span style='color:#ff0000'>待回复</span>";
            }
            return replyStr;
        }
        /// <summary>
        /// Null or empty input returns "". Otherwise NUL characters are removed and single quotes
        /// are doubled for a quoted SQL literal. For LIKE, the characters _, % and ^ are put in
        /// brackets, so "a_b" becomes "a[_]b".
        /// </summary>
        protected string Sql_Format(string str, bool isFuzzyQuery)
        {
            if (String.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            else
            {
                // Encoding turns NUL into "%00", so dropping that token before decoding removes
                // NUL characters.
                str = Server.UrlDecode(Server.UrlEncode(str).Replace("%00", ""));
                str = str.Replace("'", "''");
                str = str.Replace("\"", "\"");


                if (isFuzzyQuery)
                {
                    str = str.Replace("[]", "[[]]");
                    str = str.Replace("[", "[[]");
                    str = str.Replace("]", "[]]");

                    str = str.Replace("_", "[_]");
                    str = str.Replace("%", "[%]");
                    str = str.Replace("^", "[^]");
                }

                return str;
            }
        }
        /// <summary>
        /// Builds a relative link, "index.aspx?s=" plus the site id and "&amp;type=" plus Type.
        /// </summary>
        protected string Get_Url(string Type)
        {
            string theUrl;
            object[] Obj;

            Obj = new object[4];
            Obj[0] = "index.aspx?s=";
            Obj[1] = this._siteid;
            Obj[2] = "&type=";
            Obj[3] = Type;

            theUrl = String.Concat(Obj);

            return theUrl;
        }
        /// <summary>
        /// Accepts whatever int.TryParse accepts, so "-3" is true. Null, empty and values outside
        /// the int range are false.
        /// </summary>
        private bool IsNumeric(string odervalues)
        {
            int regvalues;
            bool isnum;
            if (!string.IsNullOrEmpty(odervalues))
            {
                if (int.TryParse(odervalues, out regvalues))
                {
                    isnum = true;
                }
                else { isnum = false; }
            }
            else isnum = false;
            return isnum;
        }
        /// <summary>
        /// Compares in lower case, so upper-case letters pass. Any character outside letters,
        /// digits and underscore fails, and empty or null input fails.
        /// </summary>
        private bool IsSafeString(String zifustr)  //调常量字符表验证字符是否存在非法字符 
        {
            String data, sourcedata;
            int i;
            if (string.IsNullOrEmpty(zifustr))
            {
                return false;
            }
            sourcedata = "0123456789abcdefghijklmnopqrstuvwxyz_";
            data = zifustr.ToLower();
            for (i = 0; i < data.Length; i++)
            {
                if (sourcedata.IndexOf(data[i]) == -1)
                {
                    return false; //一旦出现非法字母即刻验证失败
                }
            }
            return true;
        }
        /// <summary>
        /// A custom URL comes first, and a SubLanmu_Id of "0" gives no link at all. Static pages
        /// are used only when the site's html flag is "1". Html "2" links the static file only for
        /// an approved record without permissions. For example, myUrl "/" and Id 8 with an empty
        /// directory and file give "href='/8.html'".
        /// </summary>
        protected string DetailUrl(string Static_dir, string Static_file, string Lanmu_Id, string SubLanmu_Id, string Id, string ZdyUrl, string Permissions, string Checked, string Html)
        {
            string theUrl;
            if (ZdyUrl != "")
            {
                theUrl = ZdyUrl;
            }
            else if (SubLanmu_Id == "0")
            {
                theUrl = "";
            }
            else if (siteHtml == "1")
            {
                switch (Html)
                {
                    case "1":
                        theUrl = myUrl + TheTable + "/detail_" + Id + ".html";
                        break;
                    case "2":
                        if (Permissions == "" && Checked == "1")
                        {
                            theUrl = myUrl + (Static_dir == "" ? "" : Static_dir + "/") + (Static_file == "" ? Id + ".html" : Static_file);
                        }
                        else
                            theUrl = myUrl + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + SubLanmu_Id + "&id=" + Id;
                        break;
                    default:
                        theUrl = myUrl + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + SubLanmu_Id + "&id=" + Id;
                        break;
                }
            }
            else
            {
                theUrl = myUrl + "index.aspx?lanmuid=" + Lanmu_Id + "&sublanmuid=" + SubLanmu_Id + "&id=" + Id;
            }

            if (theUrl != "")
            {
                theUrl = "href='" + theUrl + "'";
            }
            return theUrl;
        }
        /// <summary>
        /// On multi-site requests the raw s and siteid query values are repeated. Otherwise the
        /// resolved _siteid is used.
        /// </summary>
        protected string Get_Url(string Type, string Tid)
        {
            string theUrl;
            object[] Obj;

            if (IsMultiSite == "1")
            {
                Obj = new object[8];
                Obj[0] = "/e/member/index.aspx?s=";
                Obj[1] = Request.QueryString["s"];
                Obj[2] = "&type=";
                Obj[3] = Type;
                Obj[4] = "&tid=";
                Obj[5] = Tid;
                Obj[6] = "&siteid=";
                Obj[7] = Request.QueryString["siteid"];
            }
            else
            {
                Obj = new object[6];
                Obj[0] = "/e/member/index.aspx?s=";
                Obj[1] = _siteid;
                Obj[2] = "&type=";
                Obj[3] = Type;
                Obj[4] = "&tid=";
                Obj[5] = Tid;
            }
            theUrl = String.Concat(Obj);
            return theUrl;
        }
        /// <summary>
        /// Builds the same link as the two-argument overload, with "&amp;id=" and the record id
        /// added at the end.
        /// </summary>
        protected string Get_Url(string Type, string Tid, string Id)
        {
            string theUrl;
            object[] Obj;

            if (IsMultiSite == "1")
            {
                Obj = new object[10];
                Obj[0] = "/e/member/index.aspx?s=";
                Obj[1] = Request.QueryString["s"];
                Obj[2] = "&type=";
                Obj[3] = Type;
                Obj[4] = "&tid=";
                Obj[5] = Tid;
                Obj[6] = "&siteid=";
                Obj[7] = Request.QueryString["siteid"];
                Obj[8] = "&id=";
                Obj[9] = Id;
            }
            else
            {
                Obj = new object[8];
                Obj[0] = "/e/member/index.aspx?s=";
                Obj[1] = _siteid;
                Obj[2] = "&type=";
                Obj[3] = Type;
                Obj[4] = "&tid=";
                Obj[5] = Tid;
                Obj[6] = "&id=";
                Obj[7] = Id;
            }
            theUrl = String.Concat(Obj);
            return theUrl;
        }
    }


}
