using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 阿里云短信（SendSms 接口，HMAC-SHA1 签名）。接口地址取 web.config 的 appSettings SmsApiUrl，
    /// 没有时为阿里云的地址。
    /// </summary>
    public class SmsHelper
    {
        public static TipsInfo Send(AliYunSmsSetting setting, string mobiles, string templateCode, string paramJson)
        {
            var tipsInfo = new TipsInfo();
            var query = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "AccessKeyId", setting.AccessKeyId ?? "" },
                { "Action", "SendSms" },
                { "Format", "JSON" },
                { "PhoneNumbers", mobiles },
                { "RegionId", "cn-hangzhou" },
                { "SignName", setting.SignName ?? "" },
                { "SignatureMethod", "HMAC-SHA1" },
                { "SignatureNonce", Guid.NewGuid().ToString() },
                { "SignatureVersion", "1.0" },
                { "TemplateCode", templateCode },
                { "TemplateParam", paramJson ?? "" },
                { "Timestamp", DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) },
                { "Version", "2017-05-25" }
            };
            var queryString = string.Join("&", query.Select(c => PercentEncode(c.Key) + "=" + PercentEncode(c.Value)));
            var signature = new HmacSha1().SignString("GET&%2F&" + PercentEncode(queryString), (setting.AccessKeySecret ?? "") + "&");
            var api = ConfigurationManager.AppSettings["SmsApiUrl"];
            if (string.IsNullOrEmpty(api)) api = "https://dysmsapi.aliyuncs.com/";
            try
            {
                var result = JsonHelper.DeserializeObject<Dictionary<string, string>>(new HttpRequestHelper().Get(api + "?Signature=" + PercentEncode(signature) + "&" + queryString));
                if (result == null || !"OK".Equals(result["Code"], StringComparison.OrdinalIgnoreCase))
                {
                    tipsInfo.State = 0;
                    tipsInfo.Msg = result != null && result.ContainsKey("Message") ? result["Message"] : "短信发送失败";
                }
            }
            catch (WebException ex)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = ex.Message;
            }
            return tipsInfo;
        }

        private static string PercentEncode(string value)
        {
            return Uri.EscapeDataString(value ?? "").Replace("+", "%20").Replace("*", "%2A").Replace("%7E", "~");
        }
    }
}
