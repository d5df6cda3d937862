using System;
using System.IO;
using System.Net;
using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// FTP 上传和删除（FtpWebRequest）；远程路径为 根目录 + 站点路径
    /// </summary>
    public class FtpHelper : IDisposable
    {
        private readonly string _Server;
        private readonly string _RootPath;
        private readonly NetworkCredential _Credential;
        private readonly bool _UsePassive;
        private readonly int _Timeout;

        public FtpHelper(string server, string username, string password, string rootPath, bool usePassive, int timeout)
        {
            _Server = server.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase) ? server.TrimEnd('/') : "ftp://" + server.TrimEnd('/');
            _RootPath = (rootPath ?? "").Trim('/');
            _Credential = new NetworkCredential(username, password);
            _UsePassive = usePassive;
            _Timeout = timeout > 0 ? timeout * 1000 : 30000;
        }

        public FtpHelper(FtpConfig ftpConfig)
            : this(ftpConfig.FtpServer, ftpConfig.Username, ftpConfig.Password, ftpConfig.RootPath, ftpConfig.UsePassive, ftpConfig.Timeout)
        {
        }

        /// <summary>
        /// 上传站点文件到同名远程路径
        /// </summary>
        public void Upload(string path)
        {
            Push(path, path, false);
        }

        /// <summary>
        /// 上传本地文件（站点路径）到远程路径，逐级建立远程目录
        /// </summary>
        public void Push(string localPath, string remotePath, bool removeLocal)
        {
            var segments = RemotePath(remotePath).Split('/');
            var dir = "";
            for (var i = 0; i < segments.Length - 1; i++)
            {
                dir += "/" + segments[i];
                try
                {
                    Send(dir, WebRequestMethods.Ftp.MakeDirectory);
                }
                catch (WebException)
                {
                    // 目录已存在
                }
            }
            var request = CreateRequest(RemotePath(remotePath), WebRequestMethods.Ftp.UploadFile);
            using (var stream = request.GetRequestStream())
            using (var file = File.OpenRead(IOHelper.MapPath(localPath)))
            {
                file.CopyTo(stream);
            }
            request.GetResponse().Dispose();
            if (removeLocal) IOHelper.DelFile(localPath);
        }

        public bool IsFileExist(string remotePath)
        {
            try
            {
                Send(RemotePath(remotePath), WebRequestMethods.Ftp.GetFileSize);
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        public void DeleteFile(string remotePath)
        {
            Send(RemotePath(remotePath), WebRequestMethods.Ftp.DeleteFile);
        }

        public void Dispose()
        {
        }

        private string RemotePath(string path)
        {
            return (_RootPath.Length > 0 ? _RootPath + "/" : "") + path.Replace('\\', '/').TrimStart('/');
        }

        private FtpWebRequest CreateRequest(string path, string method)
        {
            var request = (FtpWebRequest)WebRequest.Create(_Server + "/" + path.TrimStart('/'));
            request.Method = method;
            request.Credentials = _Credential;
            request.UsePassive = _UsePassive;
            request.Timeout = _Timeout;
            return request;
        }

        private void Send(string path, string method)
        {
            CreateRequest(path, method).GetResponse().Dispose();
        }
    }
}
