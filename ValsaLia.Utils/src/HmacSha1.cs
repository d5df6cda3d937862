using System;
using System.Security.Cryptography;
using System.Text;

namespace ValsaLia.Utils
{
    /// <summary>
    /// HMAC-SHA1 签名，结果为 Base64
    /// </summary>
    public class HmacSha1 : ISigner
    {
        public override string SignerName => "HMAC-SHA1";

        public override string SignerVersion => "1.0";

        public override string SignString(string source, string accessSecret)
        {
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(accessSecret ?? "")))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(source ?? "")));
            }
        }
    }
}
