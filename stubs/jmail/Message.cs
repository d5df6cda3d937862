// Stand-in for the jmail COM component (Dimac w3 JMail, interop namespace "jmail"): there is no COM
// on Mono. Only the members the project calls, doing the work with System.Net.Mail.
using System.Net;
using System.Net.Mail;
using System.Text;

namespace jmail
{
    public interface Message
    {
        string MailServerUserName { get; set; }
        string MailServerPassWord { get; set; }
        string From { get; set; }
        string FromName { get; set; }
        string ReplyTo { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        string ContentType { get; set; }
        string Charset { get; set; }
        void AddRecipient(string emailAddress, string recipientName, string pgpKey);
        void AddRecipientCC(string emailAddress, string recipientName, string pgpKey);
        bool Send(string mailServer, bool enque);
    }

    public class MessageClass : Message
    {
        private readonly MailAddressCollection to = new MailAddressCollection();
        private readonly MailAddressCollection cc = new MailAddressCollection();

        public string MailServerUserName { get; set; }
        public string MailServerPassWord { get; set; }
        public string From { get; set; }
        public string FromName { get; set; }
        public string ReplyTo { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string ContentType { get; set; }
        public string Charset { get; set; }

        public void AddRecipient(string emailAddress, string recipientName, string pgpKey)
        {
            to.Add(new MailAddress(emailAddress, recipientName ?? ""));
        }

        public void AddRecipientCC(string emailAddress, string recipientName, string pgpKey)
        {
            cc.Add(new MailAddress(emailAddress, recipientName ?? ""));
        }

        // mailServer is "host" or "host:port"; the mail goes out at once (enque is not used) and a
        // failure throws, as jmail does when its error suppression is off.
        public bool Send(string mailServer, bool enque)
        {
            Encoding enc = Encoding.UTF8;
            // jmail takes any charset name ("UTF8" too); a name .NET does not know stays UTF-8.
            try { if (!string.IsNullOrEmpty(Charset)) enc = Encoding.GetEncoding(Charset); } catch (System.ArgumentException) { }
            using (MailMessage msg = new MailMessage())
            {
                msg.From = new MailAddress(From, FromName ?? "");
                foreach (MailAddress a in to) msg.To.Add(a);
                foreach (MailAddress a in cc) msg.CC.Add(a);
                if (!string.IsNullOrEmpty(ReplyTo)) msg.ReplyToList.Add(ReplyTo);
                msg.Subject = Subject ?? "";
                msg.Body = Body ?? "";
                msg.IsBodyHtml = ContentType == "text/html";
                msg.SubjectEncoding = enc;
                msg.BodyEncoding = enc;
                string[] hostPort = (mailServer ?? "").Split(':');
                using (SmtpClient client = new SmtpClient(hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : 25))
                {
                    if (!string.IsNullOrEmpty(MailServerUserName))
                        client.Credentials = new NetworkCredential(MailServerUserName, MailServerPassWord);
                    client.Send(msg);
                }
            }
            return true;
        }
    }
}
