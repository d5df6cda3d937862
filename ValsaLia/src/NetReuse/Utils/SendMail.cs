using System;
using System.Text;
namespace NetReuse.Utils
{
    /// <summary>
    /// 邮件发送工具类
    /// </summary>
    public class SendMail
    {
        /// <summary>
        /// JMail发送邮件
        /// 主机
        /// 问题:只能发html文本,发不出带附件的邮件
        /// 支持系统:win2003,
        /// 方法:regsvr32 jmail.dll 注册组件
        /// </summary>
        /// <param name="MailHost">发送邮件的SMTP服务器</param>
        /// <param name="Email">发送邮件的邮箱</param>
        /// <param name="em_pass">邮箱密码</param>
        /// <param name="em_from">发件人邮箱</param>
        /// <param name="fajian_name">发件人称呼</param>
        /// <param name="em_replay">回复邮箱</param>
        /// <param name="em_to">收件人</param>
        /// <param name="em_cc">抄送</param>
        /// <param name="em_subject">主题</param>
        /// <param name="em_body">内容</param>
        /// <returns></returns>
        public bool SendByJmail(string MailHost, string Email, string em_pass, string em_from, string fajian_name, string em_replay, string em_to, string em_cc, string em_subject, string em_body) //jmail
        {
            // Only the Send call is inside the try, so a failure while building the message (for
            // example an unregistered COM component) throws instead of returning false.
            jmail.Message msg = new jmail.MessageClass();
            msg.MailServerUserName = Email;//邮件用户名,
            msg.MailServerPassWord = em_pass;  //邮件密码
            msg.From = em_from;  //发件人
            msg.FromName = fajian_name;   //发件人称呼
            msg.ReplyTo = em_replay; //回复邮件

            msg.AddRecipient(em_to, "", ""); //邮件接受人
            // A null em_cc is not equal to "", so it is still passed to AddRecipientCC; only the
            // empty string skips the copy recipient.
            if (em_cc != "")
            {
                msg.AddRecipientCC(em_cc, "", "");
            }
            msg.Subject = em_subject; //邮件主题 
            msg.Body = em_body;  //邮件正文

            msg.ContentType = "text/html";
            msg.Charset = "GB2312";

            try
            {
                // The second argument false turns off the component's own error suppression, so a
                // failed send throws and is turned into a false result.
                msg.Send(MailHost, false); //发送邮件
                return true;
            }
            catch (Exception) //发送失败
            {
                return false;
            }
        }

        /// <summary>
        /// .net发送邮件(推荐,如果已安装exchange服务器,可能建议使用mapi方式)
        /// </summary>
        /// <param name="MailHost">发送邮件的SMTP服务器</param>
        /// <param name="Email">发送邮件的邮箱</param>
        /// <param name="em_pass">邮箱密码</param>
        /// <param name="em_from">发件人邮箱</param>
        /// <param name="fajian_name">发件人称呼</param>
        /// <param name="em_replay">回复邮箱</param>
        /// <param name="em_to">收件人</param>
        /// <param name="em_cc">抄送</param>
        /// <param name="em_subject">主题</param>
        /// <param name="em_body">内容</param>
        /// <returns></returns>
        public bool SendByNetMail(string MailHost, string Email, string em_pass, string em_from, string fajian_name, string em_replay, string em_to, string em_cc, string em_subject, string em_body) //net mail
        {
            Encoding encodeType = Encoding.GetEncoding("GB2312"); //解决中文乱码问题

            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
            // The sender address is Email, the login name, not em_from; em_from is not used in
            // this method.
            msg.From = new System.Net.Mail.MailAddress(Email, fajian_name);  //来自
            // To.Add accepts a comma-separated list, so em_to may carry several recipients here,
            // unlike the JMail path.
            msg.To.Add(em_to); //接受者

            // MailAddress throws on an empty or malformed em_replay, and this is outside the try,
            // so the caller gets the exception rather than false.
            msg.ReplyTo = new System.Net.Mail.MailAddress(em_replay, "");

            if (em_cc != "")
            {
                msg.CC.Add(em_cc); //抄送人
            }

            msg.Subject = em_subject; //邮件主题
            msg.Body = em_body;  //邮件正文
            msg.IsBodyHtml = true;  //是否用html格式输出

            msg.SubjectEncoding = encodeType;
            msg.BodyEncoding = encodeType;
            msg.Priority = System.Net.Mail.MailPriority.High;

            // Port and SSL are left at their defaults; only the host and the credentials are set.
            System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
            client.Host = MailHost; //邮件主机
            client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
            client.Credentials = new System.Net.NetworkCredential(Email, em_pass);  //登陆邮箱名,密码
            try
            {
                client.Send(msg);
                return true;
            }
            catch (Exception) //发送失败
            {
                return false;
            }
        }
    }
}
// menm_fbk.cs asks for this tool as global::SendMail.
public class SendMail : NetReuse.Utils.SendMail { }
