/*
 * Builds the module area of a page for one lanmu/sublanmu. It reads the visible pa_module rows
 * into the List repeater and loads a child user control into each row's placeholder. It also
 * builds an HTML breadcrumb in Current_Location and a title in Current_Name, and it may stop the
 * response with a permission script. When there are no modules, it can send a 301 redirect to the
 * first matching sublanmu. Page_Load opens one OleDbConnection that every helper queries through
 * the shared conn, myCommand and strItem fields. The setter-only properties fill the fields those
 * queries read, so they must be set before Page_Load runs.
 */
namespace ValsaLia
{
    using System;
    using System.Data;
    using System.Data.OleDb;
    using System.Web.UI.WebControls;

    public class module : System.Web.UI.UserControl
    {
        protected Repeater List;
        /// <summary>
        /// The single connection opened in Page_Load and closed after Get_Nav; each helper runs its
        /// readers on it one at a time and closes each reader before the next query.
        /// </summary>
        private OleDbConnection conn;
        private OleDbCommand myCommand;
        /// <summary>
        /// Base URL that LanmuPath, Path and nav_link prepend to generated links.
        /// </summary>
        private string _UrlPrefix;
        private string user_ctr;
        private string language;
        /// <summary>
        /// Holds the SQL text of the most recent query; each helper overwrites it before building
        /// its command.
        /// </summary>
        private string strItem;
        private int _SiteId;
        private int _LanmuId;
        private int _SublanmuId;
        private int _IsStatic;
        /// <summary>
        /// Set only by LoadFirstSublanmuNavId; 0 means no navigation entry was found for the lanmu.
        /// </summary>
        private int _NavId;
        /// <summary>
        /// Breadcrumb HTML assembled by GetPosition: the site's location_prefix followed by "
        /// &amp;gt; " separated links.
        /// </summary>
        protected string Current_Location;
        protected string Current_Name;
        protected string ShowSite;
        public string UrlPrefix
        {
            get
            {
                return this._UrlPrefix;
            }
            set
            {
                this._UrlPrefix = value;
            }
        }
        public int SiteId
        {
            set
            {
                this._SiteId = value;
            }
        }
        public int LanmuId
        {
            set
            {
                this._LanmuId = value;
            }
        }
        public int SublanmuId
        {
            set
            {
                this._SublanmuId = value;
            }
        }
        public int IsStatic
        {
            set
            {
              this._IsStatic = value;
            }
        }
        public string Language
        {
            set
            {
              this.language = value;
            }
        }

        /// <summary>
        /// Get_Nav must run while the connection is open, because the repeater binding it triggers
        /// also runs queries on conn.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Conn myconn = new Conn();
            this.conn = myconn.OleDbConn();
            this.conn.Open();
            Get_Nav();
            this.conn.Close();
        }
        private void Get_Nav()
        {
            DataSet myDs;
            OleDbDataAdapter myda;
            // Only modules with show=1 are listed, in xuhao order; a SublanmuId of 0 selects
            // modules attached to the lanmu itself.
            this.strItem = @"select id,thetable,model_id from pa_module where lanmu_id=" + this._LanmuId + " and sublanmu_id=" + this._SublanmuId + " and show=1 order by xuhao";
            myDs = new System.Data.DataSet();
            myda = new System.Data.OleDb.OleDbDataAdapter(this.strItem, this.conn);
            myda.Fill(myDs, "tb");
            if (myDs.Tables["tb"].Rows.Count > 0)
            {
                // DataBind raises the item events handled by Data_Bound, which runs while conn is
                // still open so WriteHolder can query pa_model.
                this.List.DataSource = myDs.Tables["tb"].DefaultView;
                this.List.DataBind();
                if (this._SublanmuId == 0)
                {
                    // Passing "0" makes GetPosition skip the sublanmu loop, so the breadcrumb ends
                    // at the lanmu link.
                    this.GetPosition(this._LanmuId, "0");
                }
                else
                {
                    this.RsParameter();
                }
            }
            else
            {
                // With no modules, control goes to nav_link; an empty result means no redirect,
                // and the empty repeater is left as it is.
                string StrResult = nav_link();
                if (StrResult != "")
                {
                    this.conn.Close();
                    this.Response.Clear();
                    // Sets a permanent redirect status and a Location header to the first sublanmu
                    // URL that nav_link found.
                    this.Response.Status = "301 Moved Permanently";
                    this.Response.AddHeader("Location", StrResult);
                }
            }
        }
        protected void Data_Bound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {
            string type;
            int id;
            int ModelId;
            // Header, footer and separator items are skipped, so only data rows reach the label
            // lookups and the int.Parse calls below.
            if ((e.Item.ItemType != System.Web.UI.WebControls.ListItemType.Item) && (e.Item.ItemType != System.Web.UI.WebControls.ListItemType.AlternatingItem))
            {
                return;
            }
            Label Lb_type2 = (Label)e.Item.FindControl("Lb_type");
            type = Lb_type2.Text;
            Label Lb_id = (Label)e.Item.FindControl("Lb_id");
            id = int.Parse(Lb_id.Text);
            Label Lb_ModelId = (Label)e.Item.FindControl("Lb_ModelId");
            ModelId = int.Parse(Lb_ModelId.Text);
            System.Web.UI.WebControls.PlaceHolder Pholder;
            Pholder = (System.Web.UI.WebControls.PlaceHolder)e.Item.FindControl("Holder");
            System.Web.UI.UserControl myControl = new System.Web.UI.UserControl();
            // Rows of type "zdy", or rows with no model (ModelId 0), get the built-in introduction
            // control keyed by the module id. Every other row goes through WriteHolder.
            if (type == "zdy" || ModelId == 0)
            {
                myControl = (System.Web.UI.UserControl)this.Page.LoadControl("~/e/usercontrol/module_introduct.ascx");
                ((module_introduct)myControl).SiteId = _SiteId;
                ((module_introduct)myControl).ModuleId = id;
                Pholder.Controls.Add(myControl);
            }
            else
            {
                WriteHolder(Pholder, myControl, id, ModelId);
            }
        }

        private void WriteHolder(System.Web.UI.WebControls.PlaceHolder Pholder, System.Web.UI.UserControl myControl, int id, int ModelId)
        {
            // Only models with hasfile=1 produce a control. If no such row exists, nothing is
            // added and the placeholder stays empty.
            strItem = @"select thetable from pa_model where  id=" + ModelId + " and hasfile=1";
            myCommand = new System.Data.OleDb.OleDbCommand(this.strItem, this.conn);
            OleDbDataReader myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                // The control path comes from the model's table name and id. For example, thetable
                // "news" with ModelId 5 gives "~/e/zdymodel/news/module/5.ascx".
                user_ctr = "~/e/zdymodel/" + myReader["thetable"].ToString() + "/module/" + ModelId.ToString() + ".ascx";
                myControl = (System.Web.UI.UserControl)this.Page.LoadControl(user_ctr);
                ((module_zdymodel)myControl).ModuleId = id.ToString();
                ((module_zdymodel)myControl).SiteId = _SiteId;
                ((module_zdymodel)myControl).Language = this.language;
                ((module_zdymodel)myControl).UrlPrefix = this._UrlPrefix;
                ((module_zdymodel)myControl).IsStatic = this._IsStatic;
                Pholder.Controls.Add(myControl);
            }
            myReader.Close();
        }
        /// <summary>
        /// Loads the current sublanmu, runs the permission check first, and then builds the
        /// breadcrumb from its ancestor ids plus its own id.
        /// </summary>
        private void RsParameter()
        {
            OleDbDataReader myReader;
            strItem = "select [name],parent_ids,permissions from pa_sublanmu where id=" + this._SublanmuId;
            myCommand = new System.Data.OleDb.OleDbCommand(this.strItem, conn);
            myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                // Member_Permission may end the response, in which case the name and breadcrumb
                // below are never set.
                Member_Permission(myReader["permissions"].ToString());
                Current_Name = myReader["name"].ToString();
                // The ancestor list and the current id are joined with a comma. GetPosition drops
                // any piece that is not an integer, so empty pieces from leading or doubled commas
                // are ignored.
                GetPosition(this._LanmuId, myReader["parent_ids"].ToString() + "," + this._SublanmuId);
            }
            myReader.Close();
        }
        /// <summary>
        /// Permission is a comma-separated list of member type ids; "0" or an empty string means
        /// anyone may view.
        /// </summary>
        private void Member_Permission(string Permission)
        {	      
            string type = "";
            string[] strArray;
            bool isPermitted = false;
            OleDbDataReader myReader;
            if (Permission != "0")
            {
                if (Permission != "")
                {
                    // With no Member cookie, the page writes a script that loads the language file
                    // and calls Check_Permission with 'not_login', then ends the response.
                    if (this.Request.Cookies["Member"] == null)
                    {
                        conn.Close();
                        this.Response.Write("<script type='text/javascript' src='/e/js/lang/" + this.language + ".js'></script><script type='text/javascript'>Check_Permission('" + this._SiteId + "','not_login');</script>");
                        this.Response.End();
                        return;
                    }
                    else
                    {
                        ValsaLia.Member_Valicate myMemberValicate = new ValsaLia.Member_Valicate();
                        myMemberValicate.Member_Check(this._SiteId);
                        type = Request.Cookies["Member"].Values["Type_Id"].ToString();
                    }
                    // Match is by exact string. For example, Permission "2,5" with a cookie
                    // Type_Id of "5" is permitted, while " 5" or "05" would not be.
                    strArray = Permission.Split(new Char[] { ',' });
                    for (int i = 0; i < strArray.Length; i++)
                    {
                        if (strArray[i] == type)
                        {
                            isPermitted = true;
                        }
                    }
                    if (!isPermitted)
                    {
                        int typeId;
                        // If Type_Id is not numeric, TryParse leaves typeId at 0, and the lookup
                        // then finds whatever row has id 0, if any.
                        int.TryParse(type, out typeId);
                        strItem = @"select m_type from pa_member_type where id=" + typeId;
                        myCommand = new System.Data.OleDb.OleDbCommand(strItem, conn);
                        myReader = myCommand.ExecuteReader();
                        if (myReader.Read())
                        {
                            // The member type's name replaces the numeric id, so the script
                            // receives a readable type. If the lookup finds no row, the raw cookie
                            // value is passed instead.
                            type = myReader["m_type"].ToString();
                        }
                        myReader.Close();
                        conn.Close();
                        this.Response.Write("<script type='text/javascript' src='/e/js/lang/" + this.language + ".js'></script><script type='text/javascript'>Check_Permission('" + this._SiteId + "','no_permissions','" + System.Web.HttpUtility.JavaScriptStringEncode(type) + "');</script>");
                        this.Response.End();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the breadcrumb in three steps: the site's prefix, a link for the lanmu when its
        /// thetype is "normal", and one link for each integer id in sublanmuIds, in list order.
        /// </summary>
        private void GetPosition(int lanmuId, string sublanmuIds)
        {
            string[] Arraylanmu;
            string sublanmu;
            bool isNormalLanmu;
            strItem = "select location_prefix from pa_webset where site_id=" + _SiteId;
            myCommand = new System.Data.OleDb.OleDbCommand(strItem, conn);
            OleDbDataReader myReader;
            myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                // If pa_webset has no row for the site, Current_Location keeps its earlier value,
                // which can be null on a fresh request.
                Current_Location = myReader["location_prefix"].ToString();
            }
            myReader.Close();
            string thetype = "";
            strItem = @"select name,lanmu_dir,lanmu_file,zdy_url,thetype,location_style from pa_lanmu where id=" + lanmuId;
            myCommand = new System.Data.OleDb.OleDbCommand(strItem, this.conn);
            myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                thetype = myReader["thetype"].ToString();
                if (thetype == "normal")
                {
                    isNormalLanmu = true;
                }
                else
                {
                    isNormalLanmu = false;
                }                    
                if (isNormalLanmu)
                {
                    Current_Location = Current_Location + " &gt; <a href=\"" + LanmuPath(_SiteId, lanmuId, myReader["lanmu_dir"].ToString(), myReader["lanmu_file"].ToString(), myReader["zdy_url"].ToString()) + "\">" + myReader["name"].ToString() + "</a>";
                }
                // For a lanmu page the title is the lanmu name; for a sublanmu page RsParameter
                // sets the title from the sublanmu row instead.
                if (this._SublanmuId == 0 && isNormalLanmu)
                {
                    Current_Name = myReader["name"].ToString();
                }
            }
            myReader.Close();
            // The sublanmu links all use the lanmuId passed in, not the lanmu_id stored on each
            // pa_sublanmu row.
            if (sublanmuIds != "0")
            {
                Arraylanmu = sublanmuIds.Split(new Char[] { ',' });
                for (int i = 0; i < Arraylanmu.Length; i++)
                {
                    if (IsInt(Arraylanmu[i]))
                    {
                        sublanmu = Arraylanmu[i];
                        this.strItem = @"select name,lanmu_id,lanmu_dir,zdy_url,parent_dir,sublanmu_dir,permissions from pa_sublanmu where id=" + int.Parse(sublanmu);
                        myCommand = new System.Data.OleDb.OleDbCommand(this.strItem, this.conn);
                        myReader = myCommand.ExecuteReader();
                        if (myReader.Read())
                        {
                            Current_Location = Current_Location + " &gt; <a href=\"" + Path(_SiteId, lanmuId, int.Parse(sublanmu), myReader["parent_dir"].ToString(), myReader["lanmu_dir"].ToString(), myReader["sublanmu_dir"].ToString(), myReader["zdy_url"].ToString()) + "\">" + myReader["name"].ToString() + "</a>";
                        }
                        myReader.Close();
                    }
                }
            }
            // On a "home" lanmu no lanmu link is added, so a doubled separator can appear; this
            // collapses "&gt; &gt;" into one. The ?? covers a breadcrumb that is still null.
            if (thetype == "home")
            {
                Current_Location = (Current_Location ?? "").Replace("&gt; &gt;", "&gt;");
            }
        }
        /// <summary>
        /// A non-empty zdy_url is used as is. Otherwise a static site (IsStatic 1) gets UrlPrefix
        /// "/s/", dir "news", file "list.html" giving "/s/news/list.html", and a dynamic site gets
        /// "/s/index.aspx?lanmuid=4".
        /// </summary>
        private string LanmuPath(int siteId, int LanmuId, string lanmu_dir, string lanmu_file, string zdy_url)
        {
            string result;
            if (zdy_url == "")
            {
                if (this._IsStatic == 1)
                {
                    result = UrlPrefix + (lanmu_dir == "" ? "" : lanmu_dir + "/") + lanmu_file;
                }
                else
                {
                    result = UrlPrefix + "index.aspx?lanmuid=" + LanmuId;
                }
            }
            else
            {
                result = zdy_url;
            }
            return result;
        }
        private string Path(int siteId, int LanmuId, int SublanmuId, string parent_dir, string lanmu_dir, string sublanmu_dir, string zdy_url)
        {
            string result;
            if (zdy_url == "")
            {
                if (this._IsStatic == 1)
                {
                    // For example, UrlPrefix "/", lanmu_dir "news", parent_dir "a/" and
                    // sublanmu_dir "b/" give "/news//a/b/". Replacing "//" then turns this into
                    // "/news/a/b/".
                    result = UrlPrefix + (lanmu_dir == "" ? "" : lanmu_dir + "/") + (parent_dir == "" ? "" : "/" + parent_dir) + sublanmu_dir;
                    result = result.Replace("//", "/");
                }
                else
                {
                    // Dynamic form, for example "/s/index.aspx?lanmuid=4&sublanmuid=12".
                    result = UrlPrefix + "index.aspx?lanmuid=" + LanmuId + "&sublanmuid=" + SublanmuId;
                }
            }
            else
            {
                result = zdy_url;
            }
            return result;
        }
        /// <summary>
        /// Returns the URL of the first visible sublanmu to redirect to, or an empty string when
        /// there is none.
        /// </summary>
        private string nav_link()
        {
            string result;
            result = "";
            if (this._SublanmuId == 0)
            {
                // On a lanmu page the target comes from the lanmu's first 'sublanmu' navigation
                // entry. If there is no such entry, there is nothing to redirect to.
                LoadFirstSublanmuNavId();
                if (this._NavId == 0)
                {
                    return result;
                }
                this.strItem = @"select id,lanmu_id,parent_dir,lanmu_dir,sublanmu_dir from pa_sublanmu where show=1 and nav_id=" + this._NavId + "  order by [level],xuhao";
            }
            else
            {
                // On a sublanmu page the target is the first visible descendant, matched by ",id,"
                // inside parent_ids, ordered by level and then xuhao.
                this.strItem = @"select id,lanmu_id,parent_dir,lanmu_dir,sublanmu_dir from pa_sublanmu where show=1 and lanmu_id=" + this._LanmuId + " and parent_ids like '%," + this._SublanmuId + ",%' order by [level],xuhao";
            }
            myCommand = new System.Data.OleDb.OleDbCommand(this.strItem, this.conn);
            OleDbDataReader myReader;
            myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            { 
                // When an integer buildhtml parameter is present, the redirect always uses the
                // dynamic URL with &buildhtml=1, whatever IsStatic is.
                if (IsInt(Request.QueryString["buildhtml"]))
                {
                    string[] strArray = new string[] { UrlPrefix, "index.aspx?lanmuid=", "", "&sublanmuid=", "", "&buildhtml=1" };
                    strArray[2] = myReader["lanmu_id"].ToString();
                    strArray[4] = myReader["id"].ToString();
                    result = string.Concat(strArray);
                }
                else
                {
                    // An empty zdy_url is passed, so the redirect target is always built from
                    // directory or query parameters and never from a custom URL.
                    result = Path(_SiteId, int.Parse(myReader["lanmu_id"].ToString()), int.Parse(myReader["id"].ToString()), myReader["parent_dir"].ToString(), myReader["lanmu_dir"].ToString(), myReader["sublanmu_dir"].ToString(), "");
                }
            }
            myReader.Close();
            return result;
        }
        /// <summary>
        /// Picks the nav entry with the lowest xuhao for the current lanmu, and resets _NavId to 0
        /// when none exists, so nav_link never sees a stale value.
        /// </summary>
        private void LoadFirstSublanmuNavId()
        {
            OleDbDataReader myReader;
            this.strItem = @"select top 1 id from pa_nav where lanmu_id=" + this._LanmuId + " and thetable='sublanmu' order by xuhao";
            myCommand = new System.Data.OleDb.OleDbCommand(this.strItem, this.conn);
            myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                this._NavId = int.Parse(myReader["id"].ToString());
            }
            else
            {
                this._NavId = 0;
            }
            myReader.Close();
        }

        /// <summary>
        /// Returns false for null, empty or non-numeric input. Text that int.TryParse accepts, such
        /// as "-3" or values with surrounding spaces, returns true.
        /// </summary>
        private bool IsInt(string str)
        {
            bool result;
            result = false;
            if (!string.IsNullOrEmpty(str))
            {
                int value;
                if (int.TryParse(str, out value))
                {
                    result = true;
                }
            }
            return result;
        }
    }
}
