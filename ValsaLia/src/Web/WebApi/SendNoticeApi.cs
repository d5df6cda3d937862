/*
 * Two POST endpoints pass form fields unchanged to SmsHelper and EmailHelper and return each
 * helper's result serialized as JSON. No field is checked here, so an absent field reaches the
 * helper as null.
 */
namespace ValsaLia.Web.WebApi
{
    using System.Web;
    using ValsaLia.Common;
    using ValsaLia.Utils;
    using EmailHelper = ValsaLia.Common.EmailHelper;
    using SmsHelper = ValsaLia.Common.SmsHelper;

    public class SendNoticeApi
    {
        [WebApi("SendNotice.SendSms", "post", true, "发送手机短信，必传参数：mobiles，templateCode，paramJsonString")]
        public static string SendSms(HttpRequestBase requestBase)
        {
            var form = requestBase.Form;
            string mobiles = form["mobiles"];
            string templateCode = form["templateCode"];
            string paramJsonString = form["paramJsonString"];
            return JsonHelper.JsonParse(SmsHelper.SendSms(mobiles, templateCode, paramJsonString));
        }

        [WebApi("SendNotice.SendMail", "post", true, "发送邮件，必传参数：mailTo，mailSubject，mailBody，可选参数：mailReply，mailCC")]
        public static string SendMail(HttpRequestBase requestBase)
        {
            // The form is read through Unvalidated, so ASP.NET request validation does not reject
            // field values that contain markup, such as an HTML mail body.
            var form = requestBase.Unvalidated.Form;
            string mailTo = form["mailTo"];
            string mailSubject = form["mailSubject"];
            string mailBody = form["mailBody"];
            // mailReply and mailCC are optional and passed on as null when they are not posted.
            string mailReply = form["mailReply"];
            string mailCC = form["mailCC"];
            return JsonHelper.JsonParse(EmailHelper.SendEmail(mailTo, mailSubject, mailBody, mailReply, mailCC, null));
        }

    }
}
