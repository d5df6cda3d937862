/*
 * Saves uploaded files either in one request or as chunks, records each file in an attachment data
 * table, processes images and can push results to remote storage. SplitUpload sends a request to
 * Upload, UploadChunk or Merge. Whole-file and merged uploads follow the same order.
 * UploadExecutingHandle validates the request, inserts the database row and picks SaveFilePath;
 * the bytes are then written, either directly or assembled from
 * /upload/_temp/{FileMd5}/{index}.tmp; UploadExecutedHandle then processes images, pushes remote
 * copies and updates the record. The _AttachmentDataBLL field carries the data-table helper from
 * the first stage to the last and is overwritten on each upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.DAL;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    public class UploadBLL
    {


        /// <summary>
        /// Set by UploadExecutingHandle for the attachment table resolved from the request, and
        /// handed to UploadExecutedHandle later in the same upload; in custom mode it stays unset,
        /// and both handlers return before using it.
        /// </summary>
        private AttachmentDataBLL _AttachmentDataBLL;

        /// <summary>
        /// When true, the upload only writes the file: there is no table validation, database row,
        /// image processing or remote push, and MergeChunk builds SaveFilePath from LimitName or
        /// Name instead of the generated date path.
        /// </summary>
        public bool IsCustomUpload { get; set; }

        /// <summary>
        /// 2^13 = 8192 bytes, the block size for every copy loop in this class.
        /// </summary>
        private int defaultBufferSize = (int)Math.Pow(2, 13);

        /// <summary>
        /// Handles a file sent whole. Empty streams and blocked extensions are rejected before any
        /// database work. The bytes are written only after UploadExecutingHandle succeeds, then
        /// post-processing and the record update follow. The returned TipsInfo is the one from
        /// UploadExecutingHandle, and exceptions from the later steps propagate to the caller.
        /// </summary>
        public TipsInfo Upload(UploadDescriptor uploadDescriptor, Stream stream)
        {
            TipsInfo result = new TipsInfo();
            // Reading Length requires a seekable stream; a null stream and a zero-length one both
            // give the same message.
            if (stream == null || stream.Length == 0)
            {
                result.State = 0;
                result.Msg = "对不起，零字节文件不能上传!";
                return result;
            }


            if (!CommonHelper.IsCanUploadExt(uploadDescriptor.Name))
            {
                result.State = 0;
                result.Msg = "对不起，禁止上传的文件格式！";
                return result;
            }


            result = UploadExecutingHandle(uploadDescriptor);
            if (result.State == 0)
            {
                return result;
            }

            // The remote storage settings decide, in UploadExecutedHandle, whether the file is
            // pushed and to which domain.
            RemoteAttachmentConfig remoteAttachmentConfig = ConfigModelBase<RemoteAttachmentConfig>.Get();

            // This must come after UploadExecutingHandle, because SaveFilePath only exists once
            // that step has inserted the row and built the name.
            SaveLocalFile(uploadDescriptor, stream, remoteAttachmentConfig);

            UploadExecutedHandle(uploadDescriptor, _AttachmentDataBLL, remoteAttachmentConfig);
            return result;
        }




        /// <summary>
        /// 分片上传
        /// </summary>
        /// <param name="FileDescriptor"></param>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        public TipsInfo SplitUpload(UploadDescriptor FileDescriptor, Stream fileStream)
        {
            TipsInfo result = new TipsInfo();

            // Thumbnail and watermark flags are forced off unless the client marks the file type
            // as "images" or "image"; ImageProcessin checks the same two strings.
            if (FileDescriptor.FileType != "images"
                && FileDescriptor.FileType != "image")
            {
                FileDescriptor.BuildThumbnail = false;
                FileDescriptor.BuildWatermark = false;
            }

            // A merge request assembles chunks already on disk, a positive ChunksCount means this
            // request carries one chunk, and any other request is a whole-file upload.
            if (FileDescriptor.IsMerge)
            {
                result = Merge(FileDescriptor);
            }
            else if (FileDescriptor.ChunksCount > 0)
            {
                result = UploadChunk(FileDescriptor, fileStream);
            }
            else
            {
                result = Upload(FileDescriptor, fileStream);
            }


            return result;
        }

        /// <summary>
        /// Copies the stream to the mapped SaveFilePath in 8192-byte blocks and disposes the source
        /// stream. If a file already exists at that path, it returns at once and leaves the file
        /// and Size untouched. Size is stored in kilobytes rounded to two places: 3000 bytes gives
        /// 3000/1024 = 2.9296875, stored as 2.93.
        /// </summary>
        private void SaveLocalFile(UploadDescriptor uploadDescriptor, Stream stream, RemoteAttachmentConfig ftpConfig)
        {
            string savePath = IOHelper.MapPath(uploadDescriptor.SaveFilePath);
            if (IOHelper.FileIsExists(savePath))
            {
                return;
            }

            int fileSize = 0;

            byte[] buffer = new byte[defaultBufferSize];
            int bytesRead;
            // CreateNew throws rather than overwriting if a file appears between the existence
            // check and here.
            using (FileStream fileStream = new FileStream(savePath, FileMode.CreateNew, FileAccess.Write))
            {
                using (stream)
                {
                    bytesRead = stream.Read(buffer, 0, defaultBufferSize);
                    while (bytesRead != 0)
                    {
                        fileSize += bytesRead;
                        fileStream.Write(buffer, 0, bytesRead);
                        bytesRead = stream.Read(buffer, 0, defaultBufferSize);
                    }
                }
            }
            uploadDescriptor.Size = Math.Round(fileSize / ((decimal)1024), 2);
        }



        /// <summary>
        /// 上传一个文件分片
        /// </summary>
        /// <returns></returns>
        private TipsInfo UploadChunk(UploadDescriptor uploadDescriptor, Stream chunkStream)
        {


            TipsInfo result = new TipsInfo();
            // The 32-character FileMd5 names the temp folder shared by all chunks of one file, so
            // it is checked before anything is created.
            if (!StringHelper.IsStr(uploadDescriptor.FileMd5) || uploadDescriptor.FileMd5.Length != 32)
            {

                result.State = 0;
                result.Msg = "对不起，无效的fileMd5参数!";
                return result;
            }
            string temp = "/upload/_temp/" + uploadDescriptor.FileMd5;


            if (!CommonHelper.IsCanUploadExt(uploadDescriptor.Name))
            {
                // Every rejection deletes the whole temp folder, including chunks already received
                // for this file, so those chunks must be sent again.
                DeleteTempDirectory(temp);
                result.State = 0;
                result.Msg = "对不起，禁止上传的文件格式！";
                return result;
            }
            if (chunkStream == null || chunkStream.Length == 0)
            {
                DeleteTempDirectory(temp);
                result.State = 0;
                result.Msg = "对不起，零字节文件不能上传!";
                return result;
            }


            IOHelper.CreateDirectory(temp);
            // Chunk files are named by ChunkIndex, e.g. /upload/_temp/{FileMd5}/3.tmp; MergeChunk
            // reads them back in index order from 0 to ChunksCount-1.
            string chunkPath = IOHelper.MapPath(temp + "/" + uploadDescriptor.ChunkIndex + ".tmp");



            try
            {
                // A chunk already on disk is neither rewritten nor rechecked, so a resent index is
                // accepted without reading the stream.
                if (!IOHelper.FileIsExists(chunkPath))
                {

                    string fileMd5;
                    int bytesRead;
                    int fileSize = 0;

                    byte[] buffer = new byte[defaultBufferSize];

                    using (FileStream fileStream = new FileStream(chunkPath, FileMode.CreateNew, FileAccess.Write))
                    {
                        using (chunkStream)
                        {
                            bytesRead = chunkStream.Read(buffer, 0, defaultBufferSize);
                            while (bytesRead != 0)
                            {
                                fileSize += bytesRead;
                                fileStream.Write(buffer, 0, bytesRead);
                                bytesRead = chunkStream.Read(buffer, 0, defaultBufferSize);
                            }

                            // After the copy loop the stream is rewound and read into one array so
                            // its MD5 can be computed; this relies on the stream being seekable.
                            byte[] bytes = new byte[chunkStream.Length];
                            chunkStream.Position = 0;
                            chunkStream.Read(bytes, 0, (int)chunkStream.Length);

                            fileMd5 = EncryptHelper.MD5(bytes);
                        }
                    }
                    // The hex MD5 is compared with ChunkMd5 ignoring case; on a mismatch the chunk
                    // just written is removed along with the rest of the temp folder.
                    if (!fileMd5.Equals(uploadDescriptor.ChunkMd5, StringComparison.OrdinalIgnoreCase))
                    {
                        DeleteTempDirectory(temp);
                        result.State = 0;
                        result.Msg = "对不起，分片chunkMd5参数错误！";
                        return result;
                    }
                }


                // With ChunksCount 1, the merge runs in this same request instead of waiting for a
                // request with IsMerge set.
                if (uploadDescriptor.ChunksCount == 1)
                {
                    result = Merge(uploadDescriptor);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from writing, hashing or the immediate Merge clear the temp folder
                // and come back as State 0 with the exception message.
                DeleteTempDirectory(temp);
                result.Msg = ex.Message;
                result.State = 0;
            }


            return result;
        }

        /// <summary>
        /// Follows the same three-stage order as Upload, but the bytes come from chunk files. The
        /// record and SaveFilePath must exist before MergeChunk writes, and post-processing runs
        /// only after a successful merge.
        /// </summary>
        private TipsInfo Merge(UploadDescriptor uploadDescriptor)
        {

            TipsInfo result = UploadExecutingHandle(uploadDescriptor);

            if (result.State == 0)
            {
                return result;
            }




            result = MergeChunk(uploadDescriptor);
            if (result.State == 0)
            {
                return result;
            }

            RemoteAttachmentConfig remoteAttachmentConfig = ConfigModelBase<RemoteAttachmentConfig>.Get();
            UploadExecutedHandle(uploadDescriptor, _AttachmentDataBLL, remoteAttachmentConfig);


            return result;
        }




        /// <summary>
        /// Concatenates the chunk files of FileMd5 into SaveFilePath and records the total Size. It
        /// deletes the temp folder on each rejection below and, through the finally block, after
        /// the copy.
        /// </summary>
        private TipsInfo MergeChunk(UploadDescriptor uploadDescriptor)
        {
            TipsInfo tipsInfo = new TipsInfo();
            int chunkCount = uploadDescriptor.ChunksCount;
            // This is the base folder only; fileMd5 is appended at each use, giving the folder
            // UploadChunk wrote to.
            string temp = "/upload/_temp/";
            string fileMd5 = uploadDescriptor.FileMd5;
            if (!StringHelper.IsStr(uploadDescriptor.FileMd5) || uploadDescriptor.FileMd5.Length != 32)
            {
                DeleteTempDirectory(temp + fileMd5);
                tipsInfo.State = 0;
                tipsInfo.Msg = "对不起，无效的fileMd5参数!";
                return tipsInfo;
            }
            if (!CommonHelper.IsCanUploadExt(uploadDescriptor.Name))
            {
                DeleteTempDirectory(temp + fileMd5);
                tipsInfo.State = 0;
                tipsInfo.Msg = "对不起，禁止上传的文件格式！";
                return tipsInfo;
            }

            // In custom mode SaveFilePath arrives as a directory and the file name is added here.
            // LimitName takes the original extension in lower case: LimitName "report" with Name
            // "a.PDF" gives "report.pdf". Without LimitName, Name is used unchanged.
            if (IsCustomUpload)
            {
                string extension = Path.GetExtension(uploadDescriptor.Name).ToLower();
                string customName = !string.IsNullOrEmpty(uploadDescriptor.LimitName) ? uploadDescriptor.LimitName : uploadDescriptor.Name;
                // The name is checked before it is joined to the directory; it must be non-empty,
                // free of invalid file-name characters, and not "." or "..".
                if (!IsPlainFileName(customName))
                {
                    DeleteTempDirectory(temp + fileMd5);
                    tipsInfo.State = 0;
                    tipsInfo.Msg = "对不起，无效的文件名!";
                    return tipsInfo;
                }
                if (!string.IsNullOrEmpty(uploadDescriptor.LimitName))
                {
                    //自定义上传
                    string fileName = uploadDescriptor.LimitName;
                    uploadDescriptor.SaveFilePath = StringHelper.Combine(uploadDescriptor.SaveFilePath, fileName + extension);
                }
                else
                {
                    uploadDescriptor.SaveFilePath = StringHelper.Combine(uploadDescriptor.SaveFilePath, uploadDescriptor.Name);
                }
            }

            string savePath = IOHelper.MapPath(uploadDescriptor.SaveFilePath);

            // An existing target is deleted first only when DelateRepeat is set. This matters
            // because chunks are appended, so a leftover file would be extended rather than
            // replaced.
            if (IOHelper.FileIsExists(savePath))
            {

                if (uploadDescriptor.DelateRepeat)
                {
                    IOHelper.DelFile(savePath);
                }
                else
                {
                    DeleteTempDirectory(temp + fileMd5);
                    tipsInfo.State = 0;
                    tipsInfo.Msg = "对不起，文件已经存在!";
                    return tipsInfo;
                }

            }


            try
            {

                long fileSize = 0;
                //合并分片

                for (int i = 0; i < chunkCount; i++)
                {
                    // Chunk i is opened by its index; a missing chunk makes OpenRead throw, which
                    // lands in the catch below and returns State 0.
                    using (FileStream fileStream = File.OpenRead(
                                                 IOHelper.MapPath(string.Format("{0}{1}/{2}.tmp", temp, fileMd5, i))))
                    {
                        byte[] buffur = new byte[defaultBufferSize];

                        // The output is reopened in Append mode for each chunk, so the byte order
                        // follows the loop index, not the order in which chunks arrived.
                        using (FileStream newFileStream = new FileStream(savePath, FileMode.Append, FileAccess.Write))
                        {

                            using (BinaryWriter writer = new BinaryWriter(newFileStream))
                            {

                                int bytesRead = fileStream.Read(buffur, 0, defaultBufferSize);

                                while (bytesRead != 0)
                                {

                                    fileSize += bytesRead;
                                    // 将读取的字节数写入输出流
                                    writer.Write(buffur, 0, bytesRead);

                                    bytesRead = fileStream.Read(buffur, 0, defaultBufferSize);
                                }

                            }


                        }

                    };
                }

                // Size is in kilobytes from the summed bytes: chunks of 2048 and 1024 bytes give
                // 3072/1024 = 3.00.
                uploadDescriptor.Size = Math.Round(fileSize / ((decimal)1024), 2);
                return tipsInfo;
            }
            catch (Exception ex)
            {
                // Copy errors are logged and returned as State 0; the finally block still clears
                // the temp folder.
                LogHelper.SaveLog(WebLogTypeEnum.Error, ex.Message);
                tipsInfo.Msg = ex.Message;
                tipsInfo.State = 0;

                return tipsInfo;
            }
            finally
            {
                DeleteTempDirectory(temp + fileMd5);
            }


        }




        /// <summary>
        /// Applies compression, watermark and thumbnail in that order, each step working on the
        /// path the previous one returned, then writes the final paths back to the descriptor. It
        /// runs only outside custom mode and when FileType is "images" or "image";
        /// UploadExecutedHandle also requires IsImage, which comes from the extension.
        /// </summary>
        private void ImageProcessin(UploadDescriptor fileDescriptor)
        {
            if (IsCustomUpload)
            {
                return;
            }
            string fileSavePath = fileDescriptor.SaveFilePath;
            string thumbnailPath = "";
            string fileType = fileDescriptor.FileType;
            if (fileType != "images" && fileType != "image")
            {
                return;
            }
            bool buildThumbnail = fileDescriptor.BuildThumbnail;
            int height = fileDescriptor.ThumbnailHeight;
            int width = fileDescriptor.ThumbnailWidth;
            // Only a positive MaxImageWidth triggers Compress; its returned path replaces
            // fileSavePath for the later steps.
            if (fileDescriptor.MaxImageWidth > 0)
            {
                //缩小超大图片
                fileSavePath = ValsaLia.Utils.ImageHelper.Compress(fileSavePath, fileDescriptor.MaxImageWidth, 100, "cm-", true);

            }
            if (fileDescriptor.BuildWatermark)
            {
                //加水印
                fileSavePath = ValsaLia.Common.ImageHelper.BuildWaterMark(fileSavePath);
            }

            // Without a thumbnail, ThumbnailPath points at the main image, so Result still has a
            // preview path for images.
            if (buildThumbnail)
            {
                thumbnailPath = ValsaLia.Utils.ImageHelper.BuildThumbnail(fileSavePath, width, height, false, "th-", 80);
            }
            else
            {
                thumbnailPath = fileSavePath;
            }

            fileDescriptor.ThumbnailPath = thumbnailPath;
            fileDescriptor.SaveFilePath = fileSavePath;
        }


        /// <summary>
        /// Creates the attachment row before the file is written, passing the original name with
        /// empty strings for two of the arguments; UploadExecutedHandle later fills in the paths
        /// and the final Size through UploadedUpdate. An id of 0 counts as failure. The new id
        /// becomes part of the saved file name.
        /// </summary>
        private TipsInfo InsertData(UploadDescriptor fileDescriptor, AttachmentDataBLL attachmentDataBLL)
        {
            TipsInfo result = new TipsInfo();
            if (IsCustomUpload)
            {
                return result;
            }
            int newId = 0;

            string oldFileName = fileDescriptor.Name;
            string thumbnailPath = fileDescriptor.ThumbnailPath;
            string fileSavePath = fileDescriptor.SaveFilePath;
            newId = attachmentDataBLL.Add(oldFileName, "", "", fileDescriptor.FieldName, fileDescriptor.Size, fileDescriptor.Xuhao, fileDescriptor.CurrentUser);

            if (newId == 0)
            {
                result.State = 0;
                result.Msg = "对不起，记录添加失败";
                return result;
            }
            fileDescriptor.AttachmentDataId = newId;

            return result;

        }


        /// <summary>
        /// Prepares an upload before any bytes are written. It flags images by extension, validates
        /// TableName and FieldName, resolves the attachment table, settles the watermark flag,
        /// inserts the data row and builds SaveFilePath. In custom mode it stops after the image
        /// flag and leaves SaveFilePath as the caller set it.
        /// </summary>
        private TipsInfo UploadExecutingHandle(UploadDescriptor uploadDescriptor)
        {
            TipsInfo result = new TipsInfo();
            //图片格式特殊处理
            string extension = Path.GetExtension(uploadDescriptor.Name).ToLower();
            // IsImage depends only on the extension, not on the client's FileType; it decides the
            // images or files folder and whether image processing runs.
            if (new string[] { ".gif", ".jpg", ".jpeg", ".png", ".bmp", ".webp" }.Contains(extension))
            {
                uploadDescriptor.IsImage = true;
            }
            if (IsCustomUpload)
            {
                return result;
            }
            if (!StringHelper.IsStr(uploadDescriptor.TableName))
            {
                result.State = 0;
                result.Msg = "对不起，无效的tableName参数!";
                return result;
            }
            if (!StringHelper.IsStr(uploadDescriptor.FieldName))
            {
                result.State = 0;
                result.Msg = "对不起，无效的fieldName参数!";
                return result;
            }
            DataBaseContext db = DbHelper.DbContext();
            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(db);
            // The attachment table is looked up by the parent TableName; its Name selects the data
            // table for the row, and its Id goes into the file name.
            dynamic dt = attachmentTableBLL.GetDataByParentTable(uploadDescriptor.TableName);
            if (dt == null)
            {
                result.State = 0;
                result.Msg = "对不起，附件表不存在！";
                return result;
            }
            string tableName = dt.Name;
            uploadDescriptor.AttachmentTableId = (int)dt.Id;
            // Editor uploads ignore the request flag and get a watermark only when both
            // UsedInEditor and Open are 1. Other uploads keep a requested watermark only while
            // Open is 1, and never gain one they did not ask for.
            WaterMarkConfig waternark = ConfigModelBase<WaterMarkConfig>.Get();
            //水印配置
            if (uploadDescriptor.IsEditorUpload)
            {
                uploadDescriptor.BuildWatermark = waternark.UsedInEditor == 1 && waternark.Open == 1;
            }
            else
            {
                if (uploadDescriptor.BuildWatermark)
                {
                    uploadDescriptor.BuildWatermark = waternark.Open == 1;
                }
            }

            // Kept in the field so that UploadExecutedHandle updates the same row after the file
            // is saved.
            _AttachmentDataBLL = new AttachmentDataBLL(tableName, db);
            result = InsertData(uploadDescriptor, _AttachmentDataBLL);
            if (result.State == 0)
            {
                return result;
            }


            extension = Path.GetExtension(uploadDescriptor.Name).ToLower();
            DateTime dateTime = DateTime.Now;
            string fileType = "files";
            if (uploadDescriptor.IsImage)
            {
                fileType = "images";
            }
            // The folder follows the pattern /upload/{images|files}/yyyy/MM/dd/ using the current
            // local date.
            string saveDirectory = "/upload/" + fileType + "/" + dateTime.ToString("yyyy") + "/" + dateTime.ToString("MM") + "/" + dateTime.ToString("dd") + "/";

            //修改到插件目录
            if (!string.IsNullOrEmpty(uploadDescriptor.PluginName))
            {
                // The plugin folder is used only if the plugin exists; an unknown PluginName falls
                // back to the default folder without an error.
                if (GetPluginsBLL.IsExists(uploadDescriptor.PluginName))
                {
                    saveDirectory = "/AppPlugins/" + uploadDescriptor.PluginName + "/upload/" + fileType + "/" + dateTime.ToString("yyyy") + "/" + dateTime.ToString("MM") + "/" + dateTime.ToString("dd") + "/";
                }
            }



            // The table id, row id, time and extension run together: table 3, row 42 at 14:05:09
            // with ".jpg" gives "342140509.jpg".
            string fileName = string.Format("{0}{1}{2}{3}", uploadDescriptor.AttachmentTableId, uploadDescriptor.AttachmentDataId, dateTime.ToString("HHmmss"), extension);
            IOHelper.CreateDirectory(saveDirectory);

            uploadDescriptor.SaveFilePath = saveDirectory + fileName;
            return result;


        }


        /// <summary>
        /// Final stage: image processing, an optional remote push, then UploadedUpdate writes the
        /// remote domain, paths, name and Size into the row created by InsertData. With Local
        /// storage or an excluded table.field, RemoteDomain stays empty and the paths stay local.
        /// </summary>
        private void UploadExecutedHandle(UploadDescriptor fileDescriptor, AttachmentDataBLL attachmentDataBLL, RemoteAttachmentConfig remoteConfig)
        {
            if (IsCustomUpload)
            {
                return;
            }
            if (fileDescriptor.IsImage)
            {
                ImageProcessin(fileDescriptor);
            }
            #region
            ICollection<string> pushFile = new List<string>();
            ICollection<string> originaFileName = new List<string>();
            string remoteDomain = "";
            // ExcludeTableAndField is a comma-separated list of Table.Field pairs compared
            // ignoring case, so "News.Cover" excludes field "cover" of table "news"; a null
            // setting excludes nothing.
            string[] excludeTableAndField = (remoteConfig.ExcludeTableAndField ?? "").Split(',');
            if (remoteConfig.Type != RemoteAttachmentTypeEnum.Local && !excludeTableAndField.Contains(fileDescriptor.TableName + "." + fileDescriptor.FieldName, StringComparer.OrdinalIgnoreCase))
            {
                string originalFilePath = fileDescriptor.SaveFilePath;
                string thumbnailPath = fileDescriptor.ThumbnailPath;
                // pushFile and originaFileName are parallel lists: the main file is paired with
                // its original name and the thumbnail with an empty name.
                pushFile.Add(originalFilePath);
                originaFileName.Add(fileDescriptor.Name);
                if (!string.IsNullOrEmpty(thumbnailPath))
                {
                    pushFile.Add(thumbnailPath);
                    originaFileName.Add("");
                }

                //上传到远程服务器
                if (fileDescriptor.IsImage)
                {
                    // Images are pushed before this method returns; other files are pushed on a
                    // background task that is not awaited, so its outcome is not observed here.
                    CommonHelper.PushRemoteFile(remoteConfig, pushFile.ToArray(), originaFileName.ToArray());
                }
                else
                {
                    Task.Run(() =>
                    {
                        return CommonHelper.PushRemoteFile(remoteConfig, pushFile.ToArray(), originaFileName.ToArray());
                    });
                }


                // This is the base URL later used by Result: FtpURL for FTP, BucketURL for
                // S3-protocol and OSS storage; any other type leaves it empty.
                if (remoteConfig.Type == RemoteAttachmentTypeEnum.Ftp)
                {
                    remoteDomain = remoteConfig.FtpURL;
                }
                else if (remoteConfig.Type == RemoteAttachmentTypeEnum.S3Protocol)
                {
                    remoteDomain = remoteConfig.BucketURL;
                }
                else if (remoteConfig.Type == RemoteAttachmentTypeEnum.AliyunOSS)
                {
                    remoteDomain = remoteConfig.BucketURL;
                }



            }

            #endregion
            fileDescriptor.RemoteDomain = remoteDomain;
            attachmentDataBLL.UploadedUpdate(remoteDomain, fileDescriptor.SaveFilePath, fileDescriptor.ThumbnailPath, fileDescriptor.Name, fileDescriptor.Size, fileDescriptor.AttachmentDataId);
        }



        /// <summary>
        /// Used by every chunk path to discard the temp folder of one file.
        /// </summary>
        private void DeleteTempDirectory(string tempDir)
        {
            IOHelper.DelDirectory(tempDir, true);
        }

        /// <summary>
        /// Rejects empty names, names containing any character from Path.GetInvalidFileNameChars,
        /// and the "." and ".." entries, so a custom name cannot be a directory step.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name != "."
                && name != "..";
        }




        /// <summary>
        /// Builds the client response. When RemoteDomain is set, it is prefixed to both paths:
        /// domain D and path /upload/x.jpg give D/upload/x.jpg. An empty thumbnail stays empty.
        /// </summary>
        public Object Result(UploadDescriptor fileDescriptor, TipsInfo tipsInfo)
        {
            string src = fileDescriptor.SaveFilePath;
            string thumbnailSrc = fileDescriptor.ThumbnailPath;
            if (!string.IsNullOrEmpty(fileDescriptor.RemoteDomain))
            {
                src = fileDescriptor.RemoteDomain + src;
                if (!string.IsNullOrEmpty(thumbnailSrc))
                {
                    thumbnailSrc = fileDescriptor.RemoteDomain + thumbnailSrc;
                }
            }
            return new
            {
                State = tipsInfo.State,
                Msg = tipsInfo.Msg,
                Src = src,
                Thumbnail = thumbnailSrc,
                Name = fileDescriptor.Name,
                Id = fileDescriptor.AttachmentDataId
            };
        }
    }
}
