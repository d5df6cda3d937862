/*
 * Receives chunked uploads as POSTs that return JSON. It validates fileType, applies the
 * uploader-level rule from FileSecurityConfig, copies the posted chunk and file parameters into an
 * UploadDescriptor, and hands it with the chunk stream to UploadBLL.SplitUpload. A request is
 * either a chunk, which must carry a positive chunksCount and a file part named data, or a merge
 * request with isMerge true, which passes no stream. Every outcome, rejections included, is
 * serialised through bll.Result, so the client always receives the same response shape.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers {
    /// <summary>
    /// 分片上传文件类
    /// </summary>
    public class UploadApiController : BaseController {
        /// <summary>
        /// 通用分片上传
        /// </summary>
        [HttpPost]
        public JsonResult Index(FormCollection form) {
            UploadBLL bll = new UploadBLL();
            TipsInfo info = new TipsInfo();
            UploadDescriptor descriptor = new UploadDescriptor();
            string fileType = form["fileType"]; //上传类型
            // Only these four values, singular and plural, are accepted; the check runs before the
            // user is set, so a rejected descriptor carries no user.
            if(!new string[] {
                "image",
                "file",
                "images",
                "files",
            }.Contains(fileType)) {
                info.State = 0;
                info.Msg = "对不起，无效的fileType参数!";
                return Json(bll.Result(descriptor, info));
            }

            descriptor.CurrentUser = this.CurrentUser; //用户

            FileSecurityConfig bean = ConfigModelBase<FileSecurityConfig>.Get();
            int uploadUserLevel = bean.UploadUserLevel; //上传者用户类型
            if(uploadUserLevel == 1) //限制游客
            {
                // Unlike the editor controller, any Uid at or below zero counts as a guest here.
                if(CurrentUser == null || CurrentUser.Uid <= 0) {
                    info.State = 0;
                    info.Msg = "对不起，禁止游客上传文件！";
                    return Json(bll.Result(descriptor, info));
                }
            }
            if(uploadUserLevel == 2) //限制普通会员
            {
                if(CurrentUser == null || CurrentUser.IsAdministrator == false) {
                    info.State = 0;
                    info.Msg = "对不起，禁止普通用户上传文件！";
                    return Json(bll.Result(descriptor, info));
                }
            }
            // The remaining fields are read from the form without range checks and passed on to
            // SplitUpload; xuhao is shifted by one, so a posted 0 is stored as 1.
            descriptor.MaxImageWidth = StringHelper.Format<int>(form["maxImageWidth"], ""); //大图缩放宽度

            //序号
            descriptor.Xuhao = StringHelper.Format<int>(form["xuhao"], "") + 1;
            //文件MD5
            descriptor.FileMd5 = StringHelper.Format<string>(form["fileMd5"], "");
            //分片MD5
            descriptor.ChunkMd5 = StringHelper.Format<string>(form["chunkMd5"], "");
            ///文件上传总分片数量
            descriptor.ChunksCount = StringHelper.Format<int>(form["chunksCount"], "");
            ///分片下标
            descriptor.ChunkIndex = StringHelper.Format<int>(form["chunkIdx"], "");
            ///是否合并
            descriptor.IsMerge = StringHelper.Format<bool>(form["isMerge"], "");
            ///表名（前端)
            descriptor.TableName = StringHelper.Format<string>(form["tableName"], "");
            ///字段名（前端)
            descriptor.FieldName = StringHelper.Format<string>(form["fieldName"], "");
            ///插件名（前端)
            descriptor.PluginName = StringHelper.Format<string>(form["pluginName"], "");
            ///文件类型
            descriptor.FileType = fileType;
            ///生成大图缩略图
            descriptor.BuildThumbnail = StringHelper.Format<bool>(form["thumbnail"], "");
            ///缩略图的高度(如果指定)
            descriptor.ThumbnailHeight = StringHelper.Format<int>(form["thumbnailHeight"], "");
            ///缩略图的宽度(如果指定)
            descriptor.ThumbnailWidth = StringHelper.Format<int>(form["thumbnailWidth"], "");
            ///是否添加水印(如果有设置)
            descriptor.BuildWatermark = StringHelper.Format<bool>(form["watermark"], "");
            //文件名
            descriptor.Name = StringHelper.Format<string>(form["fileName"], "");

            // Stays null for merge requests, which need no data part and go straight to
            // SplitUpload.
            System.IO.Stream stream = null;
            HttpPostedFileBase fileData = null;
            if(!descriptor.IsMerge) {
                // A non-merge request with chunksCount of zero or below is refused, so a whole
                // file cannot be posted in one piece.
                if(descriptor.ChunksCount > 0) {
                    fileData = Request.Files["data"];
                    if(fileData != null) {
                        stream = fileData.InputStream;
                    }
                    else {
                        info.State = 0;
                        info.Msg = "对不起，data属性不能为空!";
                        return Json(bll.Result(descriptor, info));
                    }
                }
                else {
                    info.State = 0;
                    info.Msg = "对不起，请采用分片上传!";
                    return Json(bll.Result(descriptor, info));
                }
            }
            // The TipsInfo returned by SplitUpload replaces the one built here, and Result pairs
            // it with the descriptor for the JSON reply.
            info = bll.SplitUpload(descriptor, stream);
            return Json(bll.Result(descriptor, info));
        }
    }
}
