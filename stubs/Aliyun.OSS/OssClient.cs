// Stand-in for the Aliyun OSS SDK (not served here): only the members that
// ValsaLia.Common.CommonHelper calls. Objects are kept in a local folder instead of a bucket:
// {VALSALIA_REMOTE_STORAGE or the temp folder}/aliyun/{bucket}/{key}, with the metadata beside
// the object in {key}.meta.
using System;
using System.IO;

namespace Aliyun.OSS
{
    public class ObjectMetadata
    {
        public string ContentType { get; set; }
        public string ContentDisposition { get; set; }
    }

    public class OssClient
    {
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            if (string.IsNullOrEmpty(accessKeyId) || string.IsNullOrEmpty(accessKeySecret)) throw new ArgumentException("AccessKeyId and AccessKeySecret are required");
        }

        public void PutObject(string bucketName, string key, string fileToUpload, ObjectMetadata metadata)
        {
            var target = PathOf(bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(fileToUpload, target, true);
            File.WriteAllText(target + ".meta", "Content-Type: " + metadata?.ContentType + "\nContent-Disposition: " + metadata?.ContentDisposition + "\n");
        }

        public void DeleteObject(string bucketName, string key)
        {
            var path = PathOf(bucketName, key);
            if (File.Exists(path)) File.Delete(path);
            if (File.Exists(path + ".meta")) File.Delete(path + ".meta");
        }

        private static string PathOf(string bucketName, string key)
        {
            var root = Environment.GetEnvironmentVariable("VALSALIA_REMOTE_STORAGE");
            if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "valsalia-remote-storage");
            return Path.Combine(root, "aliyun", bucketName, key);
        }
    }
}
