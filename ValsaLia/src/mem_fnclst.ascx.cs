/*
 * Shows a paged list of one user's pa_fnc_list records (thetype=1), optionally filtered by an act
 * code, together with that user's four balance fields from pa_member. Page_Load reads the site id
 * and filter, loads the page size from the site XML config on the first request, then counts rows,
 * reads balances and binds one page. Postbacks only reread balances and leave rebinding to the
 * paging and filter handlers, which run after Page_Load. Current page, page count, page size and
 * filter are kept in ViewState to survive postbacks, while _Where and Fnc_Sort are rebuilt on each
 * request.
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
using System.Xml;
namespace ValsaLia
{
   public partial class mem_fnclst : System.Web.UI.UserControl
    {
        /// <summary>
        /// Shared by all query helpers, which assume it is already open; each caller opens it
        /// before the helper calls and closes it after them.
        /// </summary>
        OleDbConnection conn;
        OleDbCommand cmd;
        protected System.Web.UI.WebControls.Repeater P1;
        protected System.Web.UI.WebControls.Literal Lblrecordcount;
        protected System.Web.UI.WebControls.Literal Lblcurrentpage;
        protected System.Web.UI.WebControls.Literal LblpageCount;
        protected System.Web.UI.WebControls.TextBox S_name;
        protected System.Web.UI.WebControls.TextBox S_truename;
        protected System.Web.UI.WebControls.LinkButton First;
        protected System.Web.UI.WebControls.LinkButton Last;
        protected System.Web.UI.WebControls.LinkButton Prev;
        protected System.Web.UI.WebControls.LinkButton Next;
        protected System.Web.UI.WebControls.DropDownList D_fnc_type;
        protected System.Web.UI.WebControls.DropDownList Dp_page;
        protected string SiteId;
        /// <summary>
        /// Filled by GetRateByUserName; they stay null when no member row matches the username.
        /// </summary>
        protected string Fnc_Rk, Fnc_Ky, Fnc_Xf, Fnc_Fk;
        protected string Fnc_Sort;
        private int PageSize;
        string strSql;
        string _ConfigPath;
        string UserName;
        /// <summary>
        /// Either null or " and [act]=?"; when set, AddParameters adds the act value so the
        /// placeholder has a matching parameter.
        /// </summary>
        string _Where;
        public string _UserName{ set { UserName = value; } }//当前登录用户名
        protected void Page_Load(object src, System.EventArgs e)
        {
            SiteId = Request.QueryString["s"];
            _ConfigPath = "/e/incs/site_" + SiteId.ToString() + ".xml";
            Conn i = new Conn();
            conn = i.OleDbConn();
            Fnc_Sort = Request.QueryString["sort"];
            // A sort value of exactly one character enables the filter: "sort=k" filters on act
            // 'k', while "sort=kk" or an empty value gives no filter.
            if (!string.IsNullOrEmpty(Fnc_Sort) && Fnc_Sort.Length == 1)
            {
                _Where = " and [act]=?";
            }
            // On postback, the filter saved by Fnc_type_change takes priority over the query
            // string, and an empty saved value clears it.
            if (IsPostBack && ViewState["act"] != null)
            {
                Fnc_Sort = (string)ViewState["act"];
                _Where = Fnc_Sort != "" ? " and [act]=?" : null;
            }
            if (!IsPostBack)
            {
                // Order matters: the page size must be in ViewState before GetPageCount and
                // GetPageData parse it, and GetPageCount must store PageCount before GetPageData
                // reads it.
                ViewState["CurrentPage"] = 0;
                GetPageSize();
                conn.Open();
                GetPageCount();
                GetRateByUserName();
                GetPageData();
            }
            else
            {
                conn.Open();
                GetRateByUserName();
            }
            conn.Close();
        }
        /// <summary>
        /// 设置查询参数
        /// </summary>
        void AddParameters(OleDbCommand command)
        {
            // OleDb binds ? placeholders by position, not by name, so username must be added
            // before act, matching "username=?" ahead of the "[act]=?" that _Where appends.
            command.Parameters.AddWithValue("@username", UserName ?? "");
            if (!string.IsNullOrEmpty(_Where))
            {
                command.Parameters.AddWithValue("@act", Fnc_Sort);
            }
        }
        /// <summary>
        /// 绑定数据
        /// </summary>
        void GetPageData()
        {
            PageSize = int.Parse(ViewState["PageSzie"].ToString());
            // For example, CurrentPage 2 and PageSize 20 give minRow 40; Fill then skips 40 rows
            // and keeps up to 20 in the "orders" table.
            int minRow = (int)ViewState["CurrentPage"] * PageSize;
            strSql = "select * from pa_fnc_list where thetype=1 and username=?" + _Where + " order by id desc";
            DataSet dsOrder = new DataSet();
            OleDbDataAdapter oaOrder = new OleDbDataAdapter(strSql, conn);
            AddParameters(oaOrder.SelectCommand);
            oaOrder.Fill(dsOrder, minRow, PageSize, "orders");
            P1.DataSource = dsOrder.Tables["orders"].DefaultView;
            P1.DataBind();
            int CurrentPage = (int)ViewState["CurrentPage"];
            int pageCount = (int)ViewState["PageCount"];
            First.Enabled = true;
            Prev.Enabled = true;
            Next.Enabled = true;
            Last.Enabled = true;
            // With pageCount 0, both conditions hold on page 0, so all four buttons are disabled.
            if (CurrentPage >= pageCount - 1)
            {
                Next.Enabled = false;
                Last.Enabled = false;
            }
            if (CurrentPage <= 0)
            {
                First.Enabled = false;
                Prev.Enabled = false;
            }
            Lblcurrentpage.Text = (CurrentPage + 1).ToString();
            Dp_page.Items.Clear();
            // While the current page index is below 100, pages are listed from the start up to
            // 100. Past that, a window of 50 pages on either side is shown, preceded by page 1 and
            // an ellipsis.
            int _ShowPageCount = 100, _OriginShowPageCount = 50;
            int _start, _end;
            if (CurrentPage < _ShowPageCount)
            {
                _start = 0;
                _end = _ShowPageCount;
            }
            else
            {
                _start = CurrentPage - _OriginShowPageCount;
                _end = CurrentPage + _OriginShowPageCount;
                Dp_page.Items.Add(new ListItem("1", "0"));
                Dp_page.Items.Add(new ListItem("...", (_start - 1).ToString()));
            }
            // Example: CurrentPage 150 of 300 pages gives _start 100 and _end 200. The items are
            // then "1", "..." (value 99), pages 101–200, "..." (value 200) and "300" (value 299).
            if (_end >= pageCount) _end = pageCount;
            for (int page = _start; page < _end; page++)
            {
                Dp_page.Items.Add(new ListItem((page + 1).ToString(), page.ToString()));
            }
            if (pageCount > _ShowPageCount && _end < pageCount - 1)
            {
                Dp_page.Items.Add(new ListItem("...", _end.ToString()));
            }
            if (_end < pageCount)
            {
                Dp_page.Items.Add(new ListItem(pageCount.ToString(), (pageCount - 1).ToString()));
            }
            // Item values are zero-based page indexes; if none matches, IndexOf returns -1 and the
            // selection is cleared.
            Dp_page.SelectedIndex = Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(CurrentPage.ToString()));           
        }

        /// <summary>
        /// 分页功能设置
        /// </summary>
        void GetPageCount()
        {
            PageSize = int.Parse(ViewState["PageSzie"].ToString());
            int RecordCount;
            strSql = "select  count(id) as co from pa_fnc_list where thetype=1 and username=?" + _Where;
            cmd = new OleDbCommand(strSql, conn);
            AddParameters(cmd);
            OleDbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                RecordCount = int.Parse(dr["co"].ToString());
            }
            else
            {
                RecordCount = 0;
            }
            dr.Close();
            int pageCount;
            // Ceiling division: for example, 45 records at 20 per page gives 45 % 20 = 5, so 45/20
            // + 1 = 3 pages.
            if (RecordCount % PageSize == 0)
            {
                pageCount = RecordCount / PageSize;
            }
            else
            {
                pageCount = RecordCount / PageSize + 1;
            }

            ViewState["PageCount"] = pageCount;
            ViewState["RecordCount"] = RecordCount;
            Lblrecordcount.Text = RecordCount.ToString();
            // The stored PageCount stays 0 for an empty list; only the label shows at least 1.
            if (pageCount == 0) { pageCount = 1; }
            LblpageCount.Text = pageCount.ToString();
        }
        /// <summary>
        /// 根据用户名读取资金信息
        /// </summary>
        void GetRateByUserName()
        {
            // If several member rows share the username, only the earliest one by id is used.
            strSql = "select top 1 fnc_rk,fnc_ky,fnc_xf,fnc_fk from pa_member where username=? order by id";
            cmd = new OleDbCommand(strSql, conn);
            cmd.Parameters.AddWithValue("@username", UserName ?? "");
            OleDbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                Fnc_Rk = dr["fnc_rk"].ToString();
                Fnc_Ky = dr["fnc_ky"].ToString();
                Fnc_Xf = dr["fnc_xf"].ToString();
                Fnc_Fk = dr["fnc_fk"].ToString();
            }
            dr.Close();
        }
        #region 操作按钮
        /*操作按钮代码*/
        protected void Page_change(object src, System.Web.UI.WebControls.CommandEventArgs e)
        {
            int CurrentPage, pageCount;
            pageCount = (int)ViewState["PageCount"];
            CurrentPage = (int)this.ViewState["CurrentPage"];
            // There are no bounds checks here; GetPageData disables First/Prev on page 0 and
            // Next/Last on the last page, so those commands are not offered there. An unknown
            // command name keeps the current page but still rebinds.
            switch (e.CommandName)
            {
                //单击了首页按钮，那么当前页码就是第0页
                case "First":
                    CurrentPage = 0;
                    break;
                //点击了上一页按钮，那么当前页码就减1
                case "Prev":
                    CurrentPage--;
                    break;
                //点击了下一页按钮，那么当前页码就加1
                case "Next":
                    CurrentPage++;
                    break;
                //单击了尾页按钮，那么当前页码就是总页数-1
                case "Last":
                    CurrentPage = pageCount - 1;
                    break;
                default: break;
            }
            this.ViewState["CurrentPage"] = CurrentPage;
            conn.Open();
            GetPageData();
            conn.Close();
        }
        /// <summary>
        /// 跳页操作
        /// </summary>
        /// <param name="src"></param>
        /// <param name="e"></param>
        protected void Page_select(object src, System.EventArgs e)
        {
            // Dropdown values are zero-based indexes, including those of the "1" and "..."
            // entries, so the chosen value goes straight into CurrentPage.
            int cu = int.Parse(Dp_page.SelectedItem.Value);
            ViewState["CurrentPage"] = cu;
            conn.Open();
            GetPageData();
            conn.Close();
        }
        protected void Fnc_type_change(object sender, System.EventArgs e)
        {
            string type = D_fnc_type.Text;
            if (type != "")
            {
                ViewState["CurrentPage"] = 0;
                ViewState["Calculatesql"] = "select count(*) as co from pa_fnc_list where thetype=1 and act='" + type + "' and username='" + UserName + "'";
                ViewState["sql"] = "select  * from pa_fnc_list where thetype=1 and act='" + type + "' and username='" + UserName + "' order by thedate desc,id desc";
            }
            else
            {
                ViewState["CurrentPage"] = 0;
                ViewState["Calculatesql"] = "select  count(id) as co from pa_fnc_list where thetype=1 and username='" + UserName + "'";
                ViewState["sql"] = "select * from pa_fnc_list where thetype=1 and username='" + UserName + "' order by id desc";
            }
            // The filter is stored in ViewState so that Page_Load can rebuild Fnc_Sort and _Where
            // on later postbacks. The page is reset to 0 and the count recomputed because the row
            // set has changed.
            ViewState["act"] = type;
            Fnc_Sort = type;
            _Where = type != "" ? " and [act]=?" : null;
            conn.Open();
            GetPageCount();
            GetPageData();
            conn.Close();

        }
        private void GetPageSize()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With XmlResolver set to null, Load does not fetch external entities or DTDs
            // referenced by the file.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(GetConfigFilePath());
            XmlNode node = xmlDoc.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
            XmlElement xmlelement;
            xmlelement = (XmlElement)node;
            // Stored as text and parsed with int.Parse by each reader. Only the first request
            // loads it; postbacks reuse the ViewState value.
            ViewState["PageSzie"] = xmlelement.InnerText;
        }
        private string GetConfigFilePath()
        {
            // The trailing separator stops a sibling folder whose name starts with "incs" from
            // passing the prefix test.
            string baseDir = System.IO.Path.GetFullPath(Server.MapPath("/e/incs/")).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(Server.MapPath(_ConfigPath));
            // A site id that resolves outside /e/incs/, such as one containing "..", ends the
            // request with HTTP 400.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new HttpException(400, "Invalid site id.");
            }
            return fullPath;
        }
        #endregion
        #region 前台显示
        /// <summary>
        /// Maps the act codes k, f and c to display labels; any other code yields the text "null".
        /// </summary>
        protected string Get_Type(string fnc_type)
        {
            string riqiString;
            string fnc_type1 = fnc_type;
            if (fnc_type1 == "k")
            {
                riqiString = "扣款</span>";
            }
            else if (fnc_type1 == "f")
            {
                riqiString = "<span style='color:#3399ff'>返款</span>";
            }
            else if (fnc_type1 == "c")
            {
                riqiString = "<span style='color:#ff0000'>入款</span>";
            }
            else
            {
                riqiString = "null";
            }
            return riqiString;
        }
        /// <summary>
        /// Only "k" is shown as a deduction; every other code, null included, gets "+".
        /// </summary>
        protected string Get_Symbol(string fnc_type)
        {
            String riqiString;
            String fnc_type1 = fnc_type;
            if (fnc_type1 == "k")
            {
                riqiString = "-";
            }
            else
            {
                riqiString = "+";
            }
            return riqiString;
        }
        #endregion

        /// <summary>
        /// 取得链接地址
        /// </summary>
        /// <param name="Type"></param>
        /// <returns></returns>
        protected string Get_Url(string Type)
        {
            string p;
            // For example, SiteId "3" and Type "c" give "index.aspx?s=3&type=c".
            p = "index.aspx?s="+SiteId+"&type="+Type;
            return p;
        }
    }
}
