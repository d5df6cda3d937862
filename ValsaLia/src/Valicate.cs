/*
 * Guards pages with request cookies. Visitor_Check admits a visitor whose "Member" cookie is valid
 * and whose M_type is in a comma-separated allowed list. Member_Check only requires a valid member
 * cookie, and Master_Check checks the "Master" cookie. A member cookie counts as valid when its
 * Valicate value equals Member_Key of its own UserName and M_type, so login code must write
 * Valicate with Member_Key from those same two values. On failure a script alert is written and
 * Response.End stops the request.
 */
using System;
using System.Configuration;
using System.Web;
using ValsaLia;

namespace ValsaLia
{
    public class Valicate
    {
        /// <summary>
        /// 验证登陆网站前台访问权限
        /// </summary>
        public void Visitor_Check(string Visitor, string Tishi1, string Tishi2)
        {
            //如果为网站开放游客则无需验证
            if (Visitor == "" || Visitor == "0")
            {
                // An empty list or "0" means guests may enter, so no cookie is read at all.
                return;
            }
            //若参数为空则定义默认警示信息
            if (Tishi1 == "")
            {
                // Only empty prompts get these defaults; a null prompt is left as it is.
                Tishi1 = "<script language=javascript>alert('对不起,您没有访问权限!');history.back()</script>";
            }
            if (Tishi2 == "")
            {
                Tishi2 = "<script language=javascript>alert('对不起,您所属的会员类别没有访问权限!');history.back()</script>";
            }
            //获取Urlrewrte配置参数
            string UrlRewrite = ConfigurationManager.AppSettings["UrlRewrite"].ToString();
            //如果客户端未登陆（或Cookie与登录时写入的不符）进行提示并结束执行
            if (!Member_Valid(HttpContext.Current.Request.Cookies["Member"]))
            {
                // Response.End ends the request here, so the M_type read below only runs when the
                // cookie passed validation.
                HttpContext.Current.Response.Write(Tishi1);
                HttpContext.Current.Response.End();
            }
            //获取客户端所属会员类别参数，以便与栏目可访问的会员类别进行核对
            string UserGroup = HttpContext.Current.Request.Cookies["Member"].Values["M_type"].ToString();

            // Each entry is compared exactly, without trimming: Visitor "1,2" with M_type "2"
            // matches, but "1, 2" yields " 2" and does not.
            string[] GroupList = Visitor.Split(',');
            bool MksFound = false;
            for (int i = 0; i < GroupList.Length; i++)
            {
                if (GroupList[i] == UserGroup)
                {
                    MksFound = true;
                    break;
                }
            }
            if (MksFound == false)
            {
                HttpContext.Current.Response.Write(Tishi2);
                HttpContext.Current.Response.End();
            }
        }

        /// <summary>
        /// 会员登陆验证
        /// </summary>
        public void Member_Check(string P_Language)
        {
            string Tips;
            // Only "en" selects English; any other value, null included, gives the Chinese prompt.
            if (P_Language == "en")
            { Tips = "Sorry, you do not have a landing Member Center!"; }
            else                   
            { Tips = "对不起,您没有登陆或登陆超时!"; }
            //根据是否静态生成登陆地址
            string UrlRewrite = ConfigurationManager.AppSettings["UrlRewrite"].ToString();
            string PostUrl;
            if (UrlRewrite == "1")
            {
                PostUrl = "/" + P_Language + "/member/login.html";
            }
            else
            {
                PostUrl = "/member/index.aspx?type=login&language=" + P_Language;
            }
            if (!Member_Valid(HttpContext.Current.Request.Cookies["Member"]))
            {
                HttpContext.Current.Response.Write("<script language=javascript>alert('" + Tips + "');history.back();</script>");
                HttpContext.Current.Response.End();
            }
        }

        /// <summary>
        /// 会员Cookie的用户名和会员类别是否与登录时写入的Valicate（加密串）相符
        /// </summary>
        private static bool Member_Valid(HttpCookie member)
        {
            // A null cookie fails. Otherwise the key is recomputed from the cookie's own UserName
            // and M_type, so changing either value without a matching Valicate fails the check.
            return member != null && member.Values["Valicate"] == Member_Key(member.Values["UserName"], member.Values["M_type"]);
        }

        /// <summary>
        /// 登录时写入会员Cookie的Valicate：用户名和会员类别的加密串
        /// </summary>
        public static string Member_Key(string userName, string mType)
        {
            // The values are joined with "|" before Jiami: user "a" with type "3" gives "a|3".
            return new Md5().Jiami(userName + "|" + mType);
        }

        /// <summary>
        /// 管理员身份验证
        /// </summary>
        public void Master_Check()
        {
            // A missing cookie sends the top frame to login.aspx rather than going back in
            // history.
            if (HttpContext.Current.Request.Cookies["Master"] == null)
            {
                HttpContext.Current.Response.Write("<script language=javascript>alert('未登陆或登陆超时!');top.location.href='login.aspx';</script>");
                HttpContext.Current.Response.End();
            }
            else
            {
                //检查Cookies的用户名，与加密串是否匹配
                Md5 md5 = new Md5();
                // The admin key is built from UserName alone, with no type joined in, unlike
                // Member_Key.
                string YL = md5.Jiami(HttpContext.Current.Request.Cookies["Master"].Values["UserName"].ToString());
                string JM = HttpContext.Current.Request.Cookies["Master"].Values["Valicate"].ToString();
                if (YL != JM)
                {
                    HttpContext.Current.Response.Write("<script language=javascript>alert('非法登陆!');top.location.href='login.aspx';</script>");
                    HttpContext.Current.Response.End();
                }
            }
        }
    }
}
