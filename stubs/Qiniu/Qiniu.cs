// Stand-in for the Qiniu cloud storage SDK (not served here): only the members that
// ValsaLia.Common.CommonHelper calls. Objects are kept in a local folder instead of a bucket:
// {VALSALIA_REMOTE_STORAGE or the temp folder}/qiniu/{bucket}/{key}.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Qiniu.Util
{
    public class Mac
    {
        public Mac(string accessKey, string secretKey)
        {
            AccessKey = accessKey;
            SecretKey = secretKey;
        }

        public string AccessKey { get; private set; }
        public string SecretKey { get; private set; }
    }

    public static class Auth
    {
        /// <summary>accessKey:HMAC-SHA1(policy):policy, the policy and signature in URL-safe Base64.</summary>
        public static string CreateUploadToken(Mac mac, string putPolicy)
        {
            var policy = Storage.LocalStore.Base64(Encoding.UTF8.GetBytes(putPolicy));
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(mac.SecretKey ?? "")))
            {
                return mac.AccessKey + ":" + Storage.LocalStore.Base64(hmac.ComputeHash(Encoding.UTF8.GetBytes(policy))) + ":" + policy;
            }
        }
    }
}

namespace Qiniu.Http
{
    public class HttpResult
    {
        public int Code { get; set; }
        public string Text { get; set; }
    }
}

namespace Qiniu.Storage
{
    using Qiniu.Http;
    using Qiniu.Util;

    public enum ChunkUnit { U512K }

    public class Zone
    {
        public static readonly Zone ZONE_CN_East = new Zone(), ZONE_CN_North = new Zone(), ZONE_CN_South = new Zone(), ZONE_AS_Singapore = new Zone(), ZONE_US_North = new Zone();
    }

    public class Config
    {
        public Zone Zone { get; set; }
        public bool UseHttps { get; set; }
        public bool UseCdnDomains { get; set; }
        public ChunkUnit ChunkSize { get; set; }
    }

    public class PutPolicy
    {
        public string Scope { get; set; }
        public long Deadline { get; private set; }

        public void SetExpires(int seconds)
        {
            Deadline = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + seconds;
        }

        public string ToJsonString()
        {
            return "{\"scope\":\"" + Scope + "\",\"deadline\":" + Deadline + "}";
        }
    }

    public class FormUploader
    {
        public FormUploader(Config config) { }

        /// <summary>Copies the file into the bucket named by the token's policy.</summary>
        public HttpResult UploadFile(string localFile, string key, string token, object extra)
        {
            // The config is ignored and the file is copied to a local folder. Only the token's
            // three colon-separated parts are checked, not its signature or deadline, whereas the
            // Qiniu service rejects a forged or expired token.
            var parts = (token ?? "").Split(':');
            if (parts.Length != 3) return new HttpResult { Code = 401, Text = "bad token" };
            var policy = Encoding.UTF8.GetString(Convert.FromBase64String(parts[2].Replace('-', '+').Replace('_', '/')));
            var scope = Regex.Match(policy, "\"scope\":\"([^\"]*)\"").Groups[1].Value;
            var target = LocalStore.PathOf(scope, key);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(localFile, target, true);
            return new HttpResult { Code = 200, Text = "{\"key\":\"" + key + "\"}" };
        }
    }

    public class BucketManager
    {
        /// <summary>
        /// The credentials and config are ignored, and Delete needs no valid key, unlike Qiniu,
        /// which signs and checks each management request.
        /// </summary>
        public BucketManager(Mac mac, Config config) { }

        public HttpResult Delete(string bucket, string key)
        {
            var path = LocalStore.PathOf(bucket, key);
            if (!File.Exists(path)) return new HttpResult { Code = 612, Text = "no such file or directory" };
            File.Delete(path);
            return new HttpResult { Code = 200, Text = "" };
        }
    }

    internal static class LocalStore
    {
        public static string PathOf(string bucket, string key)
        {
            var root = Environment.GetEnvironmentVariable("VALSALIA_REMOTE_STORAGE");
            if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "valsalia-remote-storage");
            return Path.Combine(root, "qiniu", bucket, key);
        }

        public static string Base64(byte[] data)
        {
            return Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_');
        }
    }
}
