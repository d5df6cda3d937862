/*
 * Checks that the current web request carries a valid member login cookie, and stops the response
 * when it does not. Every Member_Check overload ends in Member_Check(int SiteId). That method
 * builds a login link and checks that the Member cookie exists, holds UID and Valicate values, and
 * has a numeric UID. It then loads the member row through GetMemberByUID and compares the Md5
 * result of the stored login key with the cookie's Valicate value. Any failure expires the cookies
 * through MemberClear, writes a redirecting script and ends the response. The public properties
 * hold values only after a row was found.
 */
using System;
using System.Web;
using System.Data.OleDb;

namespace ValsaLia
{
    /// <summary>
    /// 类名：MemberValidate
    /// 描述：用户信息验证
    /// 时间：2012/9/11 10:46:02
    /// </summary>
    public class MemberValidate
    {
        private string m_UserName;
        /// <summary>
        /// 用户名
        /// </summary>
        public string _UserName
        {
            get { return this.m_UserName; }
        }
        /// <summary>
        /// Holds the login_key column of the loaded member; Member_Check resets it to empty before
        /// each lookup, so a missing row leaves it empty.
        /// </summary>
        private string m_Valicate;
        private int m_UID;
        /// <summary>
        /// 用户Id
        /// </summary>
        public int _UID
        {
            get { return m_UID; }
        }
        private int m_MemberTypeId;
        /// <summary>
        /// 用户类型Id
        /// </summary>
        public int _MemberTypeId
        {
            get { return m_MemberTypeId; }
        }
        private int m_DepartmentId;
        /// <summary>
        /// 部门Id
        /// </summary>
        public int _DepartmentId
        {
            get { return m_DepartmentId; }

        }
        /// <summary>
        /// Set to true by the constructor; the two-argument Member_Check overload overwrites it
        /// before running the check.
        /// </summary>
        private bool m_IsCheckDataBase;
        /// <summary>
        /// 构造函数（需要验证数据库）
        /// </summary>
        public MemberValidate()
        {
            m_IsCheckDataBase = true;
        }
        /// <summary>
        /// 检测（判断登录，不验证设定站点Id的权限）
        /// </summary>
        public void Member_Check()
        {
            // A SiteId of 0 builds a login link without the s parameter.
            Member_Check(0);
        }
        /// <summary>
        /// 检测（判断登录，可指定是否验证数据库信息）
        /// </summary>
        /// <param name="IsCheckDataBase"></param>
        /// <param name="SiteId"></param>
        public void Member_Check(bool IsCheckDataBase, int SiteId)
        {
            m_IsCheckDataBase = IsCheckDataBase;
            Member_Check(SiteId);
        }
        /// <summary>
        /// 检测（判断登录，可指定站点Id）
        /// </summary>
        /// <param name="SiteId"></param>
        public void Member_Check(int SiteId)
        {
            string href;
            #region 不存在Cookie
            // Example: SiteId 5 gives "/e/member/index.aspx?s=5&type=login", and 0 gives
            // "/e/member/index.aspx?type=login".
            if (SiteId != 0)
            {
                href = "/e/member/index.aspx?s=" + SiteId + "&type=login";
            }
            else
            {
                href = "/e/member/index.aspx?type=login";
            }
            if (HttpContext.Current.Request.Cookies["Member"] == null)
            {
                MemberClear();
                HttpContext.Current.Response.Write("<script type='text/javascript' src='/e/js/member.js'></script><script type='text/javascript'>no_permissions('" + href + "')</script>");
                HttpContext.Current.Response.End();
                return;
            }
            #endregion

            #region 不完整信息校检

            // Both values must exist before they are read; this keeps the ToString call on
            // Valicate further down from running on null.
            if (HttpContext.Current.Request.Cookies["Member"].Values["UID"] == null || HttpContext.Current.Request.Cookies["Member"].Values["Valicate"] == null)
            {
                MemberClear();
                HttpContext.Current.Response.Write("<script type='text/javascript' src='/e/js/member.js'></script><script type='text/javascript'>no_permissions('" + href + "')</script>");
                HttpContext.Current.Response.End();
                return;
            }
            #endregion

            #region UID是数值型
            string UID = HttpContext.Current.Request.Cookies["Member"].Values["UID"];
            // Only a parsable UID reaches GetMemberByUID, which calls int.Parse on it. Example:
            // "abc" or an empty value is rejected here.
            if (!TryParseInt(UID))
            {
                MemberClear();
                HttpContext.Current.Response.Write("<script type='text/javascript'>alert('invalid uid!');top.location.href='" + href + "';</script>");
                HttpContext.Current.Response.End();
                return;
            }
            #endregion

            #region 从数据库查询出相关数据
            m_Valicate = "";
            GetMemberByUID(UID);
            #endregion

            #region 验证
            string HTTP_Valicate = HttpContext.Current.Request.Cookies["Member"].Values["Valicate"].ToString();
            Md5 md5 = new Md5();
            // An empty stored key means no row was found or the key column is blank, and it is
            // rejected whatever the cookie holds.
            if (m_Valicate == "" || md5.Get_Md5(m_Valicate) != HTTP_Valicate)
            {
                MemberClear();
                HttpContext.Current.Response.Write("<script type='text/javascript'>alert('invalid verification!');top.location.href='" + href + "';</script>");
                HttpContext.Current.Response.End();
                return;
            }
            #endregion
        }
        /// <summary>
        /// 根据用户Id从数据库查询出用户相关数据
        /// </summary>
        /// <param name="uid"></param>
        private void GetMemberByUID(string uid)
        {
            // The connection is opened before the try block; the finally block closes the reader,
            // if one was created, and then the connection.
            Conn conn = new Conn();
            OleDbConnection objconn = conn.OleDbConn();
            objconn.Open();
            OleDbDataReader odrd = null;
            try
            {
            // OleDb binds parameters by position to each ?, so the name "@id" is only a label.
            string sql = "select username,mtype_id,login_key,department_id from pa_member where id=?";
            OleDbCommand cmd = new OleDbCommand(sql, objconn);
            cmd.Parameters.AddWithValue("@id", int.Parse(uid));
            odrd = cmd.ExecuteReader();
            // Only the first matching row is read; with no row the fields keep their earlier
            // values and m_Valicate stays empty.
            if (odrd.Read())
            {
                m_UID = int.Parse(uid);
                m_UserName = odrd["username"].ToString();
                // These columns must hold integers; a database null turns into an empty string,
                // which makes int.Parse throw.
                m_MemberTypeId = int.Parse(odrd["mtype_id"].ToString());
                m_DepartmentId = int.Parse(odrd["department_id"].ToString());
                m_Valicate = odrd["login_key"].ToString();
            }
            }
            finally
            {
                if (odrd != null) odrd.Close();
                objconn.Close();
            }
        }
        /// <summary>
        /// 清除缓存信息
        /// </summary>
        private void MemberClear()
        {
            // New cookies with the same names and a past expiry tell the browser to delete the
            // Member and order cookies.
            HttpCookie cookieMember = new HttpCookie("Member");
            HttpCookie cookieOrder = new HttpCookie("order");
            cookieMember.Expires = System.DateTime.Now.AddDays(-1);
            cookieOrder.Expires = System.DateTime.Now.AddDays(-1);
            HttpContext.Current.Response.AppendCookie(cookieMember);
            HttpContext.Current.Response.AppendCookie(cookieOrder);
        }
        /// <summary>
        /// 判断是否为整数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool TryParseInt(string str)
        {
            // Null or empty input returns false without parsing.
            if (string.IsNullOrEmpty(str))
                return false;
             int result;
            // Example: "12" gives true, while "abc" or "99999999999" (beyond Int32) gives false.
            return int.TryParse(str, out result);
        }
    }
}
