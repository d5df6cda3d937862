/*
 * Shows a single exchange record that belongs to the logged-in member and lets them edit its
 * contact details. Page_Load checks the member and opens the shared connection. On the first
 * request it validates the detail id and calls MyData, which fills the protected string fields
 * that the markup reads. While doing so it builds a link to the exchanged item through GetUrl,
 * CheckSitedir and GetDetailLink, and looks up the member's points. On postback, Update_Data
 * writes the five contact fields back on its own connection and reloads the page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace ValsaLia
{
    public class mem_exdtl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Hidden when the record's send state is "1", so a shipped record cannot be edited from
        /// this control.
        /// </summary>
        protected Button bt;
        /// <summary>
        /// These display fields are set only by MyData on the first request; on postback they stay
        /// null unless Update_Data assigns them.
        /// </summary>
        protected string Title;
        protected string Num;
        protected string PayPoint;
        protected string TheDate;
        protected string Name;
        protected string Tel;
        protected string Email;
        protected string Address;
        protected string PostCode;
        protected string Url;
        protected string Replay;
        protected string SendState;
        protected string ChargeName;
        protected string Point_Ky;
        private OleDbConnection cn;
        /// <summary>
        /// The incoming "s" query value is kept so that Get_Url can carry it into redirect links.
        /// </summary>
        private string s;
        /// <summary>
        /// Base site address set by CheckSitedir and then used as the prefix in GetDetailLink.
        /// </summary>
        private string C_H;
        private string html;
        string OrderId;
        string UserName;
        protected void Page_Load(object sender, EventArgs e)
        {
            // 只能查看和修改自己的兑换记录（与兑换列表页相同）
            MemberValidate member = new MemberValidate();
            // UserName from the member check becomes the owner filter in both the select and the
            // update.
            member.Member_Check();
            UserName = member._UserName;
            Conn conn = new Conn();           
            cn = conn.OleDbConn();
            s = Request.QueryString["s"];
            OrderId = Request.QueryString["detailid"];
            // Postbacks skip loading, which is why Update_Data opens and closes the connection
            // itself.
            if (!this.IsPostBack)
            {
                // Checking the id first means int.Parse in MyData and Update_Data receives a valid
                // integer.
                if (IsParmas(OrderId)==true)
                {
                    // MyData, GetUrl, CheckSitedir and GetPoint_ky all reuse cn, so it must be
                    // open before MyData runs.
                    cn.Open();
                    MyData();
                }
                else
                {
                    Response.Redirect(Get_Url("mem_exlst"));
                    
                }
                cn.Close();
            }
            
        }

        private void MyData()
        {
            // The parsed id is concatenated into the SQL, while the username is bound to the
            // positional "?" placeholder; OleDb matches parameters by order, not by name.
            string StrSql = "select * from pa_exchange where id=" + int.Parse(OrderId) + " and username=?";
            OleDbCommand com = new OleDbCommand(StrSql, cn);
            // A null UserName is sent as an empty string rather than as a null parameter.
            com.Parameters.AddWithValue("@username", UserName ?? "");
            OleDbDataReader dr = com.ExecuteReader();
            if (dr.Read())
            {
                Title = dr["title"].ToString();
                Num = dr["num"].ToString();
                PayPoint = dr["paypoint"].ToString();
                TheDate = dr["thedate"].ToString();
                Name = dr["name"].ToString();
                Tel = dr["tel"].ToString();
                Email = dr["email"].ToString();
                Address = dr["address"].ToString();
                PostCode = dr["postcode"].ToString();
                // The "thetable" and "detail_id" columns name the source table and row of the
                // exchanged item; GetUrl turns them into a link.
                Url = GetUrl(dr["thetable"].ToString(), dr["detail_id"].ToString());
                Replay = dr["replay"].ToString();
                // "1" shows as "已发货" and hides bt; any other value shows "待处理".
                if (dr["sendstate"].ToString() == "1")
                {
                    bt.Visible = false;
                    SendState = "已发货";
                }
                else
                {
                    SendState = "待处理";
                }
                ChargeName = dr["operator"].ToString();
                Point_Ky = GetPoint_ky(dr["username"].ToString());
            }
            else
            {
                // If no row matches both the id and the owner, for example an id belonging to
                // another member, the user is sent back to the list.
                Response.Redirect(Get_Url("mem_exlst"));
            }
            dr.Close();
        }
        /// <summary>
        /// Returns the member's point_ky as text, or "" when no member row matches.
        /// </summary>
        private string GetPoint_ky(string username)
        {
            string StrSql = "select point_ky from pa_member where username=?";
            OleDbDataReader dr = null;
            string str ;
            OleDbCommand com = new OleDbCommand(StrSql, cn);
            com.Parameters.AddWithValue("@username", username);
            dr = (OleDbDataReader)com.ExecuteReader();
            if (dr.Read())
            {
                str = dr["point_ky"].ToString();
            }
            else
            {
                str = "";
            }
            return str;
        }
        /// <summary>
        /// Postback handler for bt. The values come from the posted form, not from the database.
        /// </summary>
        protected void Update_Data(object src, EventArgs e)
        {
            // Sqlstr doubles single quotes because the values are placed inside quoted SQL
            // literals, so O'Neil becomes O''Neil.
            Name = Sqlstr(Request.Form["name"]);
            Tel = Sqlstr(Request.Form["tel"]);
            Email = Sqlstr(Request.Form["email"]);
            Address = Sqlstr(Request.Form["address"]);
            PostCode = Sqlstr(Request.Form["postcode"]);

            // The "and username=?" condition limits the update to a row owned by the current
            // member.
            string StrSql = "update pa_exchange set name='" + Name + "',tel='" + Tel + "',email='" + Email + "',address='" + Address + "',postcode='" + PostCode + "' where id=" + int.Parse(OrderId) + " and username=?";
            cn.Open();
            OleDbCommand com = new OleDbCommand(StrSql, cn);
            com.Parameters.AddWithValue("@username", UserName ?? "");
            com.ExecuteNonQuery();
            cn.Close();
            // The script alerts and then reloads the same address, which triggers a fresh
            // first-request load; Response.End stops any further rendering.
            Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
            Response.End();
        }
        
        /// <summary>
        /// Returns "" unless Type is listed in pa_table and the row with that id exists in that
        /// table.
        /// </summary>
        private string GetUrl(string Type, string id)
        {
            string result = "";
            string StrSql = "select id from pa_table where thetable=?";
            OleDbCommand com = new OleDbCommand(StrSql, cn);
            com.Parameters.AddWithValue("@thetable", Type);
            OleDbDataReader dr = com.ExecuteReader();
            int v_t;//判断是不是从内容表（pa_table中查出来的）
            string lanmuid;
            if (dr.Read())//如果从pa_table表中查到数据，进入if
            {
                v_t = 1;
            }
            else
            {
                v_t = 0;
            }
            // The reader is closed before the next command runs on the same connection.
            dr.Close();

            //如果所查询的表在pa_table中查到数据，同时进入下面语句块
            if (v_t == 1)
            {
                // Type is used as the table name and id as its key; only the site and column ids
                // are read from the row.
                StrSql="select top 1 id,site_id,lanmu_id,sublanmu_id from "+Type+" where id="+id;
                com=new OleDbCommand(StrSql,cn);
                dr=com.ExecuteReader();                   
                if (dr.Read())
                {
                    // CheckSitedir has to run before GetDetailLink because it sets C_H.
                    CheckSitedir(int.Parse(dr["site_id"].ToString()));
                    lanmuid = dr["lanmu_id"].ToString();

                    result = GetDetailLink(C_H, lanmuid, dr["sublanmu_id"].ToString(), dr["id"].ToString());
                }
                dr.Close();
            }
            return result;
        }
        /// <summary>
        /// 获取内容详情页地址
        /// </summary>
        /// <param name="urlindex">首页网址</param>
        /// <param name="lanmuid">栏目id</param>
        /// <param name="sublanmuid">次栏目id</param>
        /// <param name="id">内容详情id</param>
        /// <returns>内容详情页地址</returns>
        private string GetDetailLink(string urlindex, string lanmuid, string sublanmuid, string id)
        {
            return urlindex + "index.aspx?lanmuid=" + lanmuid + "&sublanmuid=" + sublanmuid + "&id=" + id;
        }
        private void CheckSitedir(int sid)
        {
            C_H = "/";
            string sql = "select [directory],[domain],[html] from pa_site where id=" + sid;

            OleDbCommand com = new OleDbCommand(sql, cn);
            OleDbDataReader dr = com.ExecuteReader();
            if (dr.Read())
            {
                string sitedirectory = dr["directory"].ToString();
                string sitedomain = dr["domain"].ToString();
                //网站状态{0：静态;1：动态}
                html = dr["html"].ToString();

                if (sitedomain != "")
                {
                    C_H = "http://" + sitedomain.Replace("http://", "") + "/";
                }

                if (sitedirectory != "")
                {
                    C_H = C_H + sitedirectory + "/";
                }
            }
            else
            {
                // For an unknown site id, C_H is cleared, the browser alerts and goes back, and
                // Response.End stops the request.
                html = "0";

                C_H = "";
                Response.Write("<script type='text/javascript'>alert('无效的siteid!');history.back();</script>");
                Response.End();
            }

            dr.Close();
        }

        protected string Get_Url(string Type)
        {
            // For example, s "3" and Type "mem_exlst" give "index.aspx?s=3&type=mem_exlst".
            string url = "index.aspx?s=" + s + "&type=" + Type;
            return url;
        }

        private string Sqlstr(string ss)
        {
            string str;
            bool ishk;

            // A missing form field becomes "" so the concatenated update stores an empty string.
            if (ss == null)
            {
                str = "";
            }
            else
            {
                ss = ss.Replace("'", "''");
                ishk = string.IsNullOrEmpty(ss);
                if (ishk == false)
                {
                    ss = ss.Replace("\"", "\"");
                }
                str = ss;
            }
            return str;
        }

        /// <summary>
        /// Returns true only for a non-empty string that int.TryParse accepts: "12" passes, while
        /// "", "1a" and values beyond the int range fail.
        /// </summary>
        private bool IsParmas(string id)
        {
            bool result;
            bool IsNum;
            int v;
            IsNum = !string.IsNullOrEmpty(id);
            if (IsNum == false)
            {
                result = false;
                return result;
            }

            IsNum = int.TryParse(id, out v);
            if (IsNum == false)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }
    }
}
