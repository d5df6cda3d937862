/*
 * Sends HTML email using the mail settings stored in the webset table for one language. The
 * language constructor reads the server, sender address, display name, password, send mode and
 * signature into private fields. Send then appends the signature and hands the message to either
 * the jmail component or System.Net.Mail, depending on the send mode. The parameterless
 * constructor loads nothing, so Send on such an instance returns false.
 */
using System;
using System.Data.OleDb;
using ValsaLia;
using jmail;
using System.Net.Mail;
using System.Text;
namespace ValsaLia
{
    public class SendMail : NetReuse.Utils.SendMail
    {
        private string MailHost;
        private string Email;
        private string em_pass;
        private string em_from;
        private string em_sign;
        private string fajian_name;
        private string SendWay;
        public SendMail() { }
        public SendMail(string P_Language)
        {
            Conn PublicConn = new Conn();
            string constr = PublicConn.Constr();
            OleDbConnection conn = new OleDbConnection(constr);
            conn.Open();
            string mySqlSelect = "select top 1 emailserver,fajianemail,fajianname,emailpassword,sendway,em_sign from webset where planguage=?";
            OleDbCommand cmd = new OleDbCommand(mySqlSelect, conn);
            // OleDb binds parameters by position to the ? marker, so the parameter name here is
            // not used. If no row matches, every setting stays null.
            cmd.Parameters.AddWithValue("@planguage", (object)P_Language ?? DBNull.Value);
            OleDbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                MailHost = dr["emailserver"].ToString();
                Email = dr["fajianemail"].ToString();
                em_pass = dr["emailpassword"].ToString();
                em_from = Email;
                fajian_name = dr["fajianname"].ToString();
                // The signature is converted to HTML once here, so each send can append it as it
                // is.
                em_sign = ubb(dr["em_sign"].ToString());
                SendWay = dr["sendway"].ToString();
            }
            conn.Close();
        }
        /// <summary>
        /// Returns false when the host, sender or subject is empty, or when SendWay is neither "0"
        /// (jmail) nor "1" (SmtpClient). The body always gets two line breaks before the signature,
        /// even when the signature is empty.
        /// </summary>
        public bool Send(string em_to, string em_replay, string em_cc, string em_subject, string em_body)
        {
            em_body = em_body + "<br><br>" + em_sign;
            if (MailHost != "" && Email != "" && em_subject != "")
            {
                switch (SendWay)
                {
                    case "0":
                        return SendByJmail(em_to, em_replay, em_cc, em_subject, em_body);
                    case "1":
                        return SendByNetMail(em_to, em_replay, em_cc, em_subject, em_body);
                }
                return false;
            }
            else
            {
                return false;
            }
        }
        private bool SendByJmail(string em_to, string em_replay, string em_cc, string em_subject, string em_body)
        {
            Message msg = new MessageClass();
            msg.MailServerUserName = Email;
            msg.MailServerPassWord = em_pass;
            msg.From = em_from;
            msg.FromName = fajian_name;
            // Reply-to is assigned here even when it is empty, while the SmtpClient path skips an
            // empty one.
            msg.ReplyTo = em_replay;
            msg.AddRecipient(em_to, "", "");
            if (em_cc != "")
            {
                msg.AddRecipientCC(em_cc, "", "");
            }
            msg.Subject = em_subject;
            msg.Body = em_body;
            msg.ContentType = "text/html";
            msg.Charset = "UTF8";
            // Any exception during delivery becomes false, so the caller cannot see why it failed.
            try
            {
                msg.Send(MailHost, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private bool SendByNetMail(string em_to, string em_replay, string em_cc, string em_subject, string em_body)
        {
            Encoding enc = Encoding.UTF8;
            MailMessage message = new MailMessage();
            message.From = new MailAddress(Email, fajian_name);
            message.To.Add(em_to);
            if (em_replay != "")
            {
                message.ReplyTo = new MailAddress(em_replay, "");
            }
            if (em_cc != "")
            {
                message.CC.Add(em_cc);
            }
            message.Subject = em_subject;
            message.Body = em_body;
            message.IsBodyHtml = true;
            message.SubjectEncoding = enc; //主题编码
            message.BodyEncoding = enc;  //正文编码
            message.Priority = System.Net.Mail.MailPriority.High;//优先级
            // Port and SSL are not set, so SmtpClient uses its configured defaults, otherwise port
            // 25 without SSL.
            SmtpClient smtpClient = new System.Net.Mail.SmtpClient();
            smtpClient.Host = MailHost;
            smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network; //指定电子邮件发送方式
            smtpClient.Credentials = new System.Net.NetworkCredential(Email, em_pass);
            try
            {
                smtpClient.Send(message);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Turns a plain-text signature into HTML by replacing CRLF with &lt;br&gt; and each space
        /// with &amp;nbsp;. For example, "Hi there\r\nBob" becomes
        /// "Hi&amp;nbsp;there&lt;br&gt;Bob". A lone \n is left unchanged.
        /// </summary>
        private string ubb(string str)
        {
            if (str == "")
            {
                return str;
            }
            str = str.Replace("\r\n", "<br>");
            str = str.Replace(" ", "&nbsp;");
            return str;
        }
    }
}
