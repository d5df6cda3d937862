using System;
using System.IO;
using System.Linq;
using System.Web;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace UEditor
{
    /// <summary>
    /// uploadimage / uploadscrawl / uploadvideo / uploadfile：按编辑器配置检查类型和大小后，
    /// 交给 UploadBLL 按本项目规则保存并登记附件
    /// </summary>
    public class UploadHandler : Handler
    {
        public UploadHandler(HttpContext context, UploadConfig config) : base(context)
        {
            UploadConfig = config;
        }

        public UploadConfig UploadConfig { get; private set; }

        public override void Process()
        {
            string originalName;
            long size;
            Stream stream;
            if (UploadConfig.Base64)
            {
                string base64 = Request[UploadConfig.UploadFieldName];
                if (string.IsNullOrEmpty(base64))
                {
                    WriteState("未找到上传数据");
                    return;
                }
                byte[] bytes;
                try
                {
                    bytes = Convert.FromBase64String(base64);
                }
                catch (FormatException)
                {
                    WriteState("上传数据格式错误");
                    return;
                }
                originalName = UploadConfig.Base64Filename;
                size = bytes.Length;
                stream = new MemoryStream(bytes);
            }
            else
            {
                HttpPostedFile file = Request.Files[UploadConfig.UploadFieldName];
                if (file == null || file.ContentLength == 0)
                {
                    WriteState("未找到上传文件");
                    return;
                }
                originalName = Path.GetFileName(file.FileName.Replace('\\', '/'));
                size = file.ContentLength;
                stream = file.InputStream;
            }

            string extension = Path.GetExtension(originalName).ToLower();
            if (size > UploadConfig.SizeLimit)
            {
                WriteState("文件大小超出网站限制");
                return;
            }
            if (!(UploadConfig.AllowExtensions ?? new string[0]).Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                WriteState("不允许的文件格式");
                return;
            }

            UploadDescriptor descriptor = new UploadDescriptor
            {
                CurrentUser = UploadConfig.CurrentUser,
                Name = originalName,
                TableName = UploadConfig.TableName,
                FieldName = UploadConfig.FieldName,
                PluginName = UploadConfig.PluginName,
                FileType = UploadConfig.FileType,
                MaxImageWidth = UploadConfig.MaxImageWidth,
                IsEditorUpload = true
            };
            TipsInfo tips;
            try
            {
                tips = new UploadBLL().Upload(descriptor, stream);
            }
            catch (Exception ex)
            {
                LogHelper.SaveLog(WebLogTypeEnum.Error, ex.Message, UploadConfig.CurrentUser);
                tips = new TipsInfo { State = 0, Msg = "文件保存失败" };
            }
            if (tips.State == 0)
            {
                WriteState(tips.Msg);
                return;
            }
            WriteJson(new
            {
                state = "SUCCESS",
                url = descriptor.RemoteDomain + descriptor.SaveFilePath,
                title = Path.GetFileName(descriptor.SaveFilePath),
                original = originalName,
                type = extension,
                size = size
            });
        }
    }
}
