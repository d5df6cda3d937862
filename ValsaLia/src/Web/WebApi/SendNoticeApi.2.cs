/*
 * Relays notification requests from posted form fields to SmsHelper and EmailHelper and returns
 * their TipsInfo as JSON. No field is checked here, so a missing field reaches the helper as null.
 */
using System.Web;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public class SendNoticeApi
    {
        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApiAttribute("SendNotice.SendSms", "post", true, "发送手机短信，必传参数：mobiles，templateCode，paramJsonString")]
        public static string SendSms(HttpRequestBase requestBase)
        {
            var form = requestBase.Form;
            var mobiles = form["mobiles"];
            var templateCode = form["templateCode"];
            var paramJsonString = form["paramJsonString"];
            TipsInfo info = SmsHelper.SendSms(mobiles, templateCode, paramJsonString);
            return JsonHelper.JsonParse(info);
        }


        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApiAttribute("SendNotice.SendMail", "post", true, "发送邮件，必传参数：mailTo，mailSubject，mailBody，可选参数：mailReply，mailCC")]
        public static string SendMail(HttpRequestBase requestBase)
        {
            // Reading Unvalidated.Form skips ASP.NET request validation, so a mailBody holding
            // HTML markup is not rejected before it reaches EmailHelper.
            var form = requestBase.Unvalidated.Form;
            var mailTo = form["mailTo"];
            var mailSubject = form["mailSubject"];
            var mailBody = form["mailBody"];
            // mailReply and mailCC are optional and are forwarded as null when absent.
            var mailReply = form["mailReply"];
            var mailCC = form["mailCC"];


            TipsInfo info = EmailHelper.SendEmail(mailTo, mailSubject, mailBody, mailReply, mailCC);
            return JsonHelper.JsonParse(info);
        }
    }
}
