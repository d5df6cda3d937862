/*
 * Sends email over SMTP and text messages through an HTTP SMS gateway, using per-site settings
 * read from the pa_webset table. Each public method first reloads its settings through getEmail or
 * getSms, which open and close the shared OleDb connection and refill the instance fields. SendSms
 * queries the account balance with a GET, checks it against the number of recipients, then POSTs
 * the message. SmsInfo makes two GETs, for balance and sent count. Results are returned as text;
 * raw gateway codes are translated by getSmsError.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Web;
using ValsaLia;
namespace ValsaLia
{
    /// <summary>
    /// sendMessage 的摘要说明
    /// </summary>
    public partial class SendMessage
    {
        /// <summary>
        /// Settings fields filled by getEmail and getSms on every public call, so they hold
        /// whatever the most recent load read. strSql keeps the last query text.
        /// </summary>
        string emailserver,
         fajianemail,    //发件箱地址
         fajianpass,    //发件箱密码
         fajianuser,
         em_sign, //邮件内容签名
         fajianxinxi,    //发件箱名称
         smsUser, //用户名
         smsPass, //密码
         smsSign, //短信签名
         strSql;
        int site_id;
        /// <summary>
        /// Single connection shared by both loaders; each opens it and closes it again before
        /// returning.
        /// </summary>
        OleDbConnection MyConu5z;
        public SendMessage(Int32 SiteId)
        {
            RYSfcFSo9LdoeunGcqY(this);
            site_id = SiteId;
            Conn MyCon = new Conn();
            // Only built here from Conn's connection string; it is opened later, inside getEmail
            // or getSms.
            MyConu5z = new System.Data.OleDb.OleDbConnection(MyCon.Constr());
        }
        private void getEmail()
        {
            OleDbCommand MyCommd;
            MyConu5z.Open();
            // site_id is an int, so it is concatenated as a bare number; "top 1" keeps only the
            // first matching settings row.
            strSql = "select top 1 emailserver,fajianemail,fajianname,emailpassword,em_sign from pa_webset where site_id=" + site_id + "";
            MyCommd = new OleDbCommand(strSql, MyConu5z);
            OleDbDataReader reader = MyCommd.ExecuteReader();
            if (reader.Read())
            {
                emailserver = reader["emailserver"].ToString();
                fajianemail = reader["fajianemail"].ToString();
                fajianpass = reader["emailpassword"].ToString();
                fajianuser = fajianemail;
                fajianxinxi = reader["fajianname"].ToString();

                em_sign = reader["em_sign"].ToString();
            }
            else
            {
                // With no row for the site, server and sender are emptied so SendEmail's check
                // fails; the password, sender name and signature keep any earlier values.
                emailserver = "";
                fajianemail = "";
            }
            reader.Close();
            MyConu5z.Close();
        }
        private void getSms()
        {
            MyConu5z.Open();
            strSql = "select top 1 sms_user,sms_pass,sms_sign from pa_webset where site_id=" + site_id;
            OleDbCommand MyCommd = new OleDbCommand(strSql, MyConu5z);
            OleDbDataReader reader = MyCommd.ExecuteReader();
            if (reader.Read())
            {
                smsUser = reader["sms_user"].ToString();
                smsPass = reader["sms_pass"].ToString();
                smsSign = reader["sms_sign"].ToString();
            }
            else
            {
                // Empty values make SmsInfo and SendSms report that the account is not set.
                smsUser = smsPass = smsSign = "";
            }
            reader.Close();
            MyConu5z.Close();
        }
        //邮件发送
        public string SendEmail(string em_to, string em_reply, string em_cc
            , string em_subject, string em_body)
        {
            string strReturn;
            // Settings are reloaded on each call, so changes in pa_webset apply to the next send.
            getEmail();
            // Server, sender and subject must be non-empty; the recipient is not checked here but
            // by IsEmail inside sendMail.
            if (emailserver != "" && fajianemail != "" && em_subject != "")
            {

                // The signature goes after the body, and the body is sent as HTML, so the
                // signature may carry markup.
                em_body += em_sign;
                em_to = em_to.Trim();
                strReturn = sendMail(em_to, em_reply, em_cc, em_subject, em_body);
            }
            else
            {
                strReturn = "邮件参数错误";
            }
            return strReturn;
        }
        private string sendMail(string em_to, string em_reply, string em_cc, string em_subject, string em_body)
        {
            string result;
            bool flag = IsEmail(fajianemail) && IsEmail(em_to);
            if (flag)
            {
                try
                {
                    // GB2312 is applied to both subject and body below.
                    Encoding eu = Encoding.GetEncoding("gb2312"); //邮件编码
                    MailMessage mail = new MailMessage();
                    mail.From = new MailAddress(fajianemail, fajianxinxi);
                    MailAddressCollection colEmailAddress = mail.To;
                    colEmailAddress.Add(em_to);
                    // An empty string skips reply-to and CC; CC.Add parses a comma-separated list
                    // of addresses.
                    if (em_reply != "")
                    {
                        mail.ReplyTo = new MailAddress(em_reply, string.Empty);
                    }
                    if (em_cc != "")
                    {
                        mail.CC.Add(em_cc);
                    }
                    mail.Subject = em_subject;
                    mail.Body = em_body;
                    mail.IsBodyHtml = true;
                    mail.SubjectEncoding = eu;
                    mail.BodyEncoding = eu;
                    mail.Priority = MailPriority.High;

                    // Only host, delivery method and credentials are set; port and SSL stay at the
                    // client's defaults.
                    SmtpClient client = new SmtpClient();
                    client.Host = emailserver;
                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                    NetworkCredential basicAuthenticationInfo = new NetworkCredential(fajianemail, fajianpass);
                    client.Credentials = basicAuthenticationInfo;
                    client.Send(mail);
                    // Callers can compare against this literal to detect success.
                    result = "success";
                }
                catch (Exception ex)
                {
                    // Send failures come back as the exception message instead of propagating.
                    result = ex.Message;
                }
            }
            else
            {
                result = "无效的邮箱";
            }
            return result;
        }
        /// <summary>
        /// 获取账户余额
        /// </summary>
        public string SmsInfo()
        {
            Encoding code = Encoding.GetEncoding("gb2312");
            bool flag;
            string result;
            getSms();
            // Both account name and password are required before the gateway is contacted.
            flag = (smsUser != "" && smsPass != "");
            if (flag)
            {
                bool flag3 = false;
                string text = string.Empty;
                int num = 0;
                int num2 = 0;
                try
                {
                    // A successful balance reply has the form "100||<number>".
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("http://api.c123.com/mm/?uid=" + smsUser + "&pwd=" + smsPass);
                    httpWebRequest.Timeout = 10000;
                    HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), code);
                    text = streamReader.ReadToEnd();
                    streamReader.Close();
                    httpWebResponse.Close();
                }
                catch (Exception)
                {
                    text = "短信接口连接失败";
                }
                // The prefix is removed and the rest is parsed, e.g. "100||250" gives num = 250.
                if (text.IndexOf("100||") >= 0)
                {
                    flag3 = true;
                    num = int.Parse(text.Replace("100||", ""));
                }
                // The sent-count query runs only when the balance query succeeded; flag3 and text
                // are reset so a failure here is detected on its own.
                if (flag3)
                {
                    flag3 = false;
                    text = string.Empty;
                    try
                    {
                        // The same URL with cmd=send returns the sent count in the same
                        // "100||<number>" form.
                        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(string.Concat(new string[]
                        {
                            "http://api.c123.com/mm/?uid=",
                            smsUser,
                            "&pwd=",
                            smsPass,
                            "&cmd=send"
                        }));
                        httpWebRequest.Timeout = 10000;
                        HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), code);
                        text = streamReader.ReadToEnd();
                        streamReader.Close();
                        httpWebResponse.Close();
                    }
                    catch (Exception)
                    {
                        text = "短信接口连接失败";
                    }
                    if (text.IndexOf("100||") >= 0)
                    {
                        flag3 = true;
                        num2 = int.Parse(text.Replace("100||", ""));
                    }
                }
                // With num = 250 and num2 = 40 the result is "短信余额：250<br>已发送数：40", with <br> for
                // HTML display.
                if (flag3)
                {
                    text = string.Concat(new object[]
                    {
                        "短信余额：",
                        num,
                        "<br>已发送数：",
                        num2
                    });
                }
                else
                {
                    // On failure the last raw reply or connection message is translated; a bare
                    // code such as "101" becomes its text, and anything else passes through
                    // unchanged.
                    text = getSmsError(text);
                }
                result = text;
            }
            else
            {
                result = "短信账户和密码未设置";
            }
            return result;
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="Mobiles">接收短信的手机号码，多个号码以逗号隔开</param>
        /// <param name="strContent">短信内容</param>
        /// <returns></returns>
        public string SendSms(string Mobiles, string strContent)
        {
            Encoding code;
            string text;
            getSms();
            // Either value missing stops the call before any request is built.
            bool flag = smsUser == "" || smsPass == "";
            if (flag)
            {
                return "短信账户和密码未设置";
            }
            code = Encoding.GetEncoding("gb2312");
            text = string.Empty;
            StringBuilder stringBuilder = new StringBuilder();
            // The signature is appended before encoding, so it is part of the sent content.
            strContent = strContent + smsSign;
            stringBuilder.Append("uid=" + HttpUtility.UrlEncode(smsUser, code)
                + "&pwd=" + HttpUtility.UrlEncode(smsPass, code)
                + "&mobile=" + HttpUtility.UrlEncode(Mobiles, code)
                + "&content=" + HttpUtility.UrlEncode(strContent, code));
            byte[] bytes = code.GetBytes(stringBuilder.ToString());
            string request_url = "http://api.c123.com/tx/";
            // Stays 0 if the balance query fails or does not return the "100||" form, and 0 skips
            // the send.
            int count = 0;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("http://api.c123.com/mm/?uid=" + smsUser + "&pwd=" + smsPass);
                httpWebRequest.Timeout = 10000;
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), code);
                text = streamReader.ReadToEnd();
                streamReader.Close();
                httpWebResponse.Close();
            }
            catch (Exception)
            {
                text = "短信接口连接失败";
            }
            if (text.IndexOf("100||") >= 0)
            {
                count = int.Parse(text.Replace("100||", ""));
                // A zero balance replaces the raw reply with a recharge message.
                if (count == 0)
                {
                    text = "余额不足：短信账户余额为0,请先充值";
                }
            }
            if (count > 0)
            {
                // Recipients are counted by splitting on commas, e.g. balance 2 with "a,b,c" gives
                // 3 and the send is refused; a trailing comma adds an empty entry to the count.
                string[] array = Mobiles.Split(new char[]
                {
                    ','
                });
                if (count < array.Length)
                {
                    text = string.Concat(new object[]
                    {
                        "余额不足：短信账户余额为",
                        count,
                        "条，您此次请求了",
                        array.Length,
                        "条短信,请先充值或减少发送请求"
                    });
                }
                else
                {
                    try
                    {
                        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(request_url);
                        // The send allows 60 seconds, while the balance queries allow 10.
                        httpWebRequest.Timeout = 60000;
                        httpWebRequest.Method = "POST";
                        httpWebRequest.ContentType = "application/x-www-form-urlencoded;";
                        httpWebRequest.ContentLength = bytes.Length;
                        Stream requestStream = httpWebRequest.GetRequestStream();
                        requestStream.Write(bytes, 0, bytes.Length);
                        requestStream.Close();
                        HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), code);
                        text = streamReader.ReadToEnd();
                        streamReader.Close();
                        httpWebResponse.Close();
                    }
                    catch (Exception)
                    {
                        text = "短信接口连接失败";
                    }
                }
            }
            // Every path ends here: a reply of "100" becomes "success", and the built-in Chinese
            // messages pass through because they match no case.
            text = getSmsError(text);
            return text;
        }

        /// <summary>
        /// 根据返回状态返回错误详细信息
        /// </summary>
        private string getSmsError(string str)
        {
            // Only exact matches are translated; a reply with extra text, such as "100||250", is
            // returned unchanged.
            switch (str)
            {
                case "100":
                    str = "success";
                    break;
                case "101":
                    str = "账户验证失败";
                    break;
                case "102":
                    str = "短信账户余额不足";
                    break;
                case "103":
                    str = "操作失败";
                    break;
                case "104":
                    str = "内容中包含非法字符";
                    break;
                case "105":
                    str = "内容过多";
                    break;
                case "106":
                    str = "发送号码过多";
                    break;
                case "107":
                    str = "发送或连接频率过快";
                    break;
                case "108":
                    str = "发送号码内容为空";
                    break;
                case "109":
                    str = "短信账号被冻结";
                    break;
                case "110":
                    str = "禁止频繁单条发送";
                    break;
                case "111":
                    str = "系统暂定发送";
                    break;
                case "112":
                    str = "号码错误";
                    break;
                case "113":
                    str = "定时时间格式不对";
                    break;
                case "114":
                    str = "账号被锁，10分钟后登录";
                    break;
                case "115":
                    str = "连接失败";
                    break;
                case "116":
                    str = "禁止接口发送";
                    break;
                case "120":
                    str = "短信系统升级";
                    break;
            }
            return str;
        }

        /// <summary>
        /// 验证邮箱有效性
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>
        private bool IsEmail(string strIn)
        {
            string pattern = "^([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";
            Regex regex = new Regex(pattern);
            bool result;
            bool flag = regex.IsMatch(strIn);
            if (flag)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 校验字符串是否是数字
        /// </summary>
        /// <param name="inputData"></param>
        /// <returns></returns>
        private bool IsNumber(string inputData)
        {
            bool result;
            bool flag2 = string.IsNullOrEmpty(inputData);
            if (!flag2)
            {
                int num = 0;
                // True only when int.TryParse succeeds: "123" and "-5" pass, while "12.5", a value
                // beyond Int32 range, null and "" fail.
                flag2 = int.TryParse(inputData, out num);
                if (flag2)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }
    }
}
