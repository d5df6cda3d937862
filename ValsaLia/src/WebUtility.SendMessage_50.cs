/*
 * Sends e-mail over SMTP and text messages through an HTTP gateway for one site, and reports the
 * text-message account balance. Each public call first reloads its settings into instance fields.
 * Get_EmailSet reads the site's pa_webset row. Get_SmsSet reads the account from that table, then
 * reads gateway URL templates from site.xml and fills their [User] and [Pass] placeholders.
 * SendEmail checks the settings and hands off to SendByNetMail, while SmsInfo and SendSms call the
 * gateway, look for a reply starting with "100||" followed by a count, and turn other replies into
 * messages with Sms_State. The loaders and senders share only these fields, so a loader must run
 * before any sender reads them.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Mail;
using System.IO;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Xml;

namespace ValsaLia
{
    /// <summary>
    /// 邮件短信发送和参数获取类
    /// </summary>
    public class SendMessage
    {

        #region 参数变量声明

        /// <summary>
        /// 邮箱参数:邮件服务地址
        /// </summary>
        private string MailHost;
        /// <summary>
        /// 邮箱地址
        /// </summary>
        private string Email;
        /// <summary>
        /// 邮箱登录密码
        /// </summary>
        private string em_pass;
        /// <summary>
        /// 发件人地址
        /// </summary>
        private string em_from;
        /// <summary>
        /// 邮箱签名
        /// </summary>
        private string em_sign;
        /// <summary>
        /// 发件人昵称
        /// </summary>
        private string fajian_name;
        /// <summary>
        /// 短信参数:PA账户
        /// </summary>
        private string Sms_User;
        /// <summary>
        /// 短信参数:PA密码
        /// </summary>
        private string Sms_Pass;
        /// <summary>
        /// 短信参数:短信签名
        /// </summary>
        private string Sms_Sign;
        /// <summary>
        /// 短信参数:短信发送接口POST地址
        /// </summary>
        private string SmsApi_PostUrl;
        /// <summary>
        /// 短信参数:短信发送接口POST参数
        /// </summary>
        private string SmsApi_PostParameters;
        /// <summary>
        /// 短信参数:查询短信剩余条数接口地址
        /// </summary>
        private string SmsApi_KyNums;
        /// <summary>
        /// 短信参数:查询短信已发送条数接口地址
        /// </summary>
        private string SmsApi_SendedNums;
        /// <summary>
        /// 数据连接和Sql语句
        /// </summary>
        private string sql;
        /// <summary>
        /// 站点Id
        /// </summary>
        private int Site_Id;
        /// <summary>
        /// 数据连接
        /// </summary>
        private OleDbConnection conn;
        #endregion
        #region 构造

        /// <summary>
        /// 邮件短信发送和参数获取类
        /// </summary>
        /// <param name="SiteId">站点SiteID</param>
        public SendMessage(int SiteId)
        {
            // One connection object is kept for the instance's lifetime; each loader opens it
            // before its query and closes it after, so it is never left open between calls.
            Conn MyConn = new Conn();
            conn = MyConn.OleDbConn();
            Site_Id = SiteId;
        }
        #endregion

        #region 获取当前站点邮箱参数
        /// <summary>
        /// 获取当前站点邮箱参数
        /// </summary>
        ///
        private void Get_EmailSet()
        {
            //读取参数
            conn.Open();
            // The site id is an int and is concatenated into the query as digits; "top 1" means
            // only the first matching settings row is used if a site has several.
            sql = "select top 1 emailserver,fajianemail,fajianname,emailpassword,em_sign from pa_webset where site_id=" + Site_Id;
            OleDbCommand cmmd = new OleDbCommand(sql, conn);
            OleDbDataReader rd = cmmd.ExecuteReader();
            if (rd.Read())
            {
                MailHost = rd["emailserver"].ToString();
                Email = rd["fajianemail"].ToString();
                em_pass = rd["emailpassword"].ToString();
                // The sender address is always the same as the login mailbox; there is no separate
                // column for it.
                em_from = Email;

                fajian_name = rd["fajianname"].ToString();
                em_sign = rd["em_sign"].ToString();

            }
            else
            {
                // Only the host, mailbox and signature are cleared when no row is found; the
                // password and sender name keep any earlier values, but SendEmail rejects the
                // empty host before they are used.
                MailHost = "";
                Email = "";
                em_sign = "";
            }
            rd.Close();
            conn.Close();
        }

        #endregion

        #region 获取当前站点短信参数

        /// <summary>
        /// 获取当前站点短信参数
        /// </summary>
        ///
        private void Get_SmsSet()
        {
            //读取参数
            conn.Open();
            // This reads the same pa_webset row as the mail settings, but only the three SMS
            // columns.
            sql = "select top 1 sms_user,sms_pass,sms_sign from pa_webset where site_id=" + Site_Id;
            OleDbCommand cmmd = new OleDbCommand(sql, conn);
            OleDbDataReader rd = cmmd.ExecuteReader();
            if (rd.Read())
            {
                Sms_User = rd["sms_user"].ToString();
                Sms_Pass = rd["sms_pass"].ToString();
                Sms_Sign = rd["sms_sign"].ToString();
            }
            else
            {
                Sms_Sign = Sms_Pass = Sms_User = "";
            }
            rd.Close();
            conn.Close();
            // The gateway endpoints are not per site: every site shares the SmsApi section of this
            // XML file, resolved through the current HTTP request's server path, so this only
            // works inside a web request.
            string file = "/e/incs/site.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(System.Web.HttpContext.Current.Server.MapPath(file));
            // SelectSingleNode returns null when the ValsaLiaConfig/SmsApi node is absent, and
            // reading ChildNodes then throws.
            XmlNodeList NodeList = xmlDoc.SelectSingleNode("ValsaLiaConfig/SmsApi").ChildNodes;
            foreach (XmlNode node in NodeList)
            {
                // The cast assumes every child of SmsApi is an element; children with other names
                // are skipped by the switch.
                XmlElement unit = (XmlElement)node;
                switch (unit.Name)
                {
                    case "PostUrl":
                        SmsApi_PostUrl = unit.InnerText;
                        break;
                    case "PostParameters":
                        SmsApi_PostParameters = unit.InnerText;
                        break;
                    case "KyNums":
                        SmsApi_KyNums = unit.InnerText;
                        break;
                    case "SendedNums":
                        SmsApi_SendedNums = unit.InnerText;
                        break;
                }
            }
            // Credentials go into the GET URLs as they are, but into the POST body URL-encoded as
            // UTF-8, because the body is sent as form data. For example, a template
            // "u=[User]&p=[Pass]" with user "ab" becomes "u=ab&p=" followed by the encoded
            // password.
            SmsApi_PostUrl = SmsApi_PostUrl.Replace("[User]", Sms_User).Replace("[Pass]", Sms_Pass);
            SmsApi_PostParameters = SmsApi_PostParameters.Replace("[User]", System.Web.HttpUtility.UrlEncode(Sms_User, System.Text.Encoding.UTF8)).Replace("[Pass]", System.Web.HttpUtility.UrlEncode(Sms_Pass, System.Text.Encoding.UTF8));
            SmsApi_KyNums = SmsApi_KyNums.Replace("[User]", Sms_User).Replace("[Pass]", Sms_Pass);
            // Only the SendedNums template falls back to an empty string when its element is
            // missing from the XML.
            SmsApi_SendedNums = (SmsApi_SendedNums ?? "").Replace("[User]", Sms_User).Replace("[Pass]", Sms_Pass);
        }

        #endregion

        #region 发送邮件

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="em_to">邮件收件人地址</param>
        /// <param name="em_reply">邮件回件人地址</param>
        /// <param name="em_cc">邮件抄送地址</param>
        /// <param name="em_subject">邮件主题</param>
        /// <param name="em_body">邮件内容</param>
        /// <returns>发送服务器返回的消息</returns>
        public string SendEmail(string em_to, string em_reply, string em_cc, string em_subject, string em_body)
        {
            // Settings are reloaded from the database on every send, so changes to pa_webset take
            // effect without rebuilding the object.
            Get_EmailSet();
            // An empty subject is treated as a settings error and returns the same message as a
            // missing host or mailbox.
            if (MailHost != "" && Email != "" && em_subject != "")
            {
                return SendByNetMail(em_to, em_reply, em_cc, em_subject, em_body);
            }
            return "邮件参数错误";

        }

        #endregion
        #region 调用.Net类发送邮件
        /// <summary>
        /// 调用.Net类发送邮件
        /// </summary>
        /// <param name="em_to">收件人地址</param>
        /// <param name="em_reply">邮件回件人地址</param>
        /// <param name="em_cc">邮件抄送地址</param>
        /// <param name="em_subject">邮箱主题</param>
        /// <param name="em_body">邮箱内容</param>
        /// <returns>发送服务器返回的消息</returns>
        private string SendByNetMail(string em_to, string em_reply, string em_cc, string em_subject, string em_body)
        {
            // Both the sender mailbox and the recipient must pass IsEmail. The pattern does not
            // allow commas, so em_to must be a single address, while em_cc goes to CC.Add without
            // that check.
            if (IsEmail(Email) && IsEmail(em_to))
            {
                try
                {
                    // The subject and body are both encoded as GB2312.
                    System.Text.Encoding Enc = System.Text.Encoding.GetEncoding("gb2312");
                    MailMessage Mail = new MailMessage();
                    Mail.From = new MailAddress(Email, fajian_name);
                    Mail.To.Add(em_to);
                    if (em_reply != "")
                    {
                        Mail.ReplyTo = new MailAddress(em_reply, "");
                    }
                    if (em_cc != "")
                    {
                        Mail.CC.Add(em_cc);
                    }
                    Mail.Subject = em_subject;
                    // The signature is appended straight after the body with no separator, and
                    // because IsBodyHtml is set, any markup in the signature is rendered.
                    Mail.Body = em_body + em_sign;
                    Mail.IsBodyHtml = true;
                    //设置发送邮件编码
                    Mail.SubjectEncoding = Enc;
                    Mail.BodyEncoding = Enc;
                    Mail.Priority = System.Net.Mail.MailPriority.High;//邮件优先级        

                    System.Net.Mail.SmtpClient MailSender = new SmtpClient();
                    MailSender.Host = MailHost;
                    MailSender.DeliveryMethod = SmtpDeliveryMethod.Network;
                    // Setting UseDefaultCredentials and then assigning Credentials leaves the
                    // explicit mailbox and password as the ones sent to the server.
                    MailSender.UseDefaultCredentials = true;
                    MailSender.Credentials = new NetworkCredential(Email, em_pass);
                    MailSender.Send(Mail);//邮件发送
                    return "success";
                }
                catch (Exception err)
                {
                    // Any SMTP or address-format failure is returned as the exception message
                    // instead of being thrown, so callers must compare the result with "success".
                    return err.Message;
                }
            }
            return "无效的邮箱";
        }

        #endregion

        #region 查询短信状态

        /// <summary>
        /// Returns the balance and sent count as an HTML fragment with a &lt;br&gt; break. The
        /// second gateway query runs only if the first one succeeded.
        /// </summary>
        public string SmsInfo()
        {
            Get_SmsSet();
            if (Sms_User == "" || Sms_Pass == "")
            {
                return "短信账户和密码未设置";
            }
            // Gateway replies here are decoded as GB2312, whereas SendSms decodes its replies as
            // UTF-8.
            System.Text.Encoding Enc = System.Text.Encoding.GetEncoding("gb2312");
            bool flag = false;
            string result = string.Empty;
            int KyNums = 0;
            int SendedNums = 0;
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(SmsApi_KyNums);
                webRequest.Timeout = 10000;
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), Enc);
                result = streamReader.ReadToEnd();
                streamReader.Close();
                webResponse.Close();

            }
            catch (Exception err)
            {
                // A network failure or timeout of more than 10 seconds is turned into a readable
                // message, which Sms_State then returns unchanged because it is not a numeric
                // code.
                result = "短信接口连接失败";
            }
            if (result.IndexOf("100||") >= 0)
            {
                flag = true;
                // A successful reply has the form "100||" followed by a count. For example,
                // "100||25" becomes "25" after the prefix is removed and is parsed as 25.
                KyNums = int.Parse(result.Replace("100||", ""));
            }
            if (flag)
            {
                // The flag is reset so that it only stays true if the sent-count query also
                // returns the "100||" form.
                flag = false;
                result = string.Empty;
                try
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(SmsApi_SendedNums);
                    webRequest.Timeout = 10000;
                    HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                    StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), Enc);
                    result = streamReader.ReadToEnd();
                    streamReader.Close();
                    webResponse.Close();

                }
                catch (Exception err)
                {
                    result = "短信接口连接失败";
                }
                if (result.IndexOf("100||") >= 0)
                {
                    flag = true;
                    SendedNums = int.Parse(result.Replace("100||", ""));
                }
            }
            if (flag)
            {
                result = "短信余额："+KyNums+"<br>已发送数："+SendedNums;
            }
            else
            {
                // A failed query returns a bare status code such as "101", which Sms_State turns
                // into text; any other reply is passed through as it is.
                result = Sms_State(result);
            }
            return result;
        }

        #endregion

        #region 批量发送短信

        /// <summary>
        /// 批量发送短信
        /// </summary>
        /// <param name="Mobile">收件人电话，多个电话使用半角逗号分开</param>
        /// <param name="strContent">短信内容</param>
        /// <returns>发送服务器返回的消息</returns>
        public string SendSms(string Mobiles, string strContent)
        {
            // Reloading also restores the [Mobiles] and [Content] placeholders in
            // SmsApi_PostParameters, which this method overwrites below.
            Get_SmsSet();
            if (Sms_User == "" || Sms_Pass == "")
            {
                return "短信账户和密码未设置";
            }
            
            // UTF-8 is used both to URL-encode the fields and to turn the form body into bytes, so
            // the gateway must expect UTF-8 form data.
            System.Text.Encoding Enc = System.Text.Encoding.GetEncoding("utf-8");
            #region 发送短信
            String strResult = string.Empty;

            System.Text.StringBuilder sbParameter = new System.Text.StringBuilder();
            // The site's SMS signature is appended to every message before encoding, so it counts
            // towards the content sent.
            strContent += Sms_Sign;
            SmsApi_PostParameters = SmsApi_PostParameters.Replace("[Mobiles]", System.Web.HttpUtility.UrlEncode(Mobiles, Enc)).Replace("[Content]", System.Web.HttpUtility.UrlEncode(strContent, Enc));
            sbParameter.Append(SmsApi_PostParameters);
            // The numbers and content are URL-encoded before they go into the body, so an '&' or
            // '=' in them does not change how the form fields split.
            byte[] bytes = Enc.GetBytes(sbParameter.ToString());
            string sContent = SmsApi_PostUrl;
            int num = 0;
            try
            {
                // Before posting, the balance is fetched from the KyNums endpoint so the send can
                // be refused if there are fewer messages left than numbers requested.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(SmsApi_KyNums);
                webRequest.Timeout = 10000;
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), Enc);
                strResult = streamReader.ReadToEnd();
                streamReader.Close();
                webResponse.Close();

            }
            catch (Exception err)
            {
                strResult = "短信接口连接失败";
            }
            if (strResult.IndexOf("100||") >= 0)
            {
                // num stays 0 unless the reply has the "100||" form, so a failed or non-numeric
                // balance reply skips the POST and goes straight to Sms_State.
                num = int.Parse(strResult.Replace("100||", ""));
                if (num == 0)
                {
                    strResult = "余额不足：短信账户余额为0,请先充值";
                }
            }
            if (num > 0)
            {
                string[] arrMobile = Mobiles.Split(',');
                // Each comma-separated entry counts as one message. For example, a balance of 3
                // and "a,b,c,d" gives 4 entries, so the request is refused with both counts in the
                // message. An empty entry from a trailing comma still counts.
                if (num < arrMobile.Length)
                {
                    strResult = "余额不足：短信账户余额为" + num + "条，您此次请求了" + arrMobile.Length + "条短信,请先充值或减少发送请求";
                }
                else
                {
                    try
                    {
                        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(sContent);
                        // The send has a 60-second timeout, longer than the 10 seconds allowed for
                        // the balance queries.
                        webRequest.Timeout = 60000;
                        webRequest.Method = "POST";
                        webRequest.ContentType = "application/x-www-form-urlencoded;";
                        webRequest.ContentLength = bytes.Length;
                        Stream ReqStream = webRequest.GetRequestStream();
                        ReqStream.Write(bytes, 0, bytes.Length);
                        ReqStream.Close();
                        HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                        StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), Enc);
                        strResult = streamReader.ReadToEnd();
                        streamReader.Close();
                        webResponse.Close();


                    }
                    catch (Exception err)
                    {
                        strResult = "短信接口连接失败";
                    }
                }
            }
            // Every outcome, including the refusal messages built above, goes through Sms_State,
            // which changes only exact numeric codes.
            strResult = Sms_State(strResult);
            return strResult;


            #endregion
        }

        #endregion

        #region 状态转换函数

        /// <summary>
        /// </summary>短信服务器返回信息转换
        /// <param name="strResult"></param>
        /// <returns></returns>
        private string Sms_State(string strResult)
        {
            // Only exact matches are translated; "100" becomes "success", and any other string,
            // such as "100||5" or a message already built, is returned unchanged.
            switch (strResult)
            {
                case "100":
                    strResult = "success";
                    break;
                case "101":
                    strResult = "账户验证失败";
                    break;
                case "102":
                    strResult = "短信账户余额不足";
                    break;
                case "103":
                    strResult = "操作失败";
                    break;
                case "104":
                    strResult = "内容中包含非法字符";
                    break;
                case "105":
                    strResult = "内容过多";
                    break;
                case "106":
                    strResult = "发送号码过多";
                    break;
                case "107":
                    strResult = "发送或连接频率过快";
                    break;
                case "108":
                    strResult = "发送号码内容为空";
                    break;
                case "109":
                    strResult = "短信账号被冻结";
                    break;
                case "110":
                    strResult = "禁止频繁单条发送";
                    break;
                case "111":
                    strResult = "系统暂定发送";
                    break;
                case "112":
                    strResult = "号码错误";
                    break;
                case "113":
                    strResult = "定时时间格式不对";
                    break;
                case "114":
                    strResult = "账号被锁，10分钟后登录";
                    break;
                case "115":
                    strResult = "连接失败";
                    break;
                case "116":
                    strResult = "禁止接口发送";
                    break;
                case "120":
                    strResult = "短信系统升级";
                    break;
            }
            return strResult;
        }

        #endregion

        #region 判断是否是邮箱

        /// <summary>
        /// 判断是否是邮箱
        /// </summary>
        /// <param name="Email"></param>
        /// <returns></returns>
        private bool IsEmail(string Email)
        {
            string str = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
            Regex re = new Regex(str);
            if (re.IsMatch(Email))
                return true;
            return false;
        }

        #endregion

        #region 判断是否是数字

        /// <summary>
        /// 判断是否为数字
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool IsNum(string str)
        {
            // Null and empty input return false before parsing. Otherwise the result depends only
            // on whether Int32.TryParse succeeds, so values outside the int range also return
            // false.
            if (String.IsNullOrEmpty(str)) return false;
            int n = 0;//用于承载转换后的整数值
            if (Int32.TryParse(str, out n))
                return true;
            return false;
        }

        #endregion
    }
}
