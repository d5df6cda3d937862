/*
 * Accepts chunked file uploads from a form post and returns a JSON result built by UploadBLL. The
 * method validates fileType, applies the guest/administrator upload restriction from
 * FileSecurityConfig and copies the form fields into an UploadDescriptor. It then either takes the
 * posted chunk stream or, for a merge request, passes no stream to SplitUpload. Every early exit
 * still goes through op.Result with State set to 0 and a message, so the client receives the same
 * JSON shape.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    /// <summary>
    /// 文件上传API
    /// </summary>
    public class UploadApiController : BaseController
    {
        /// <summary>
        /// 文件上传API
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Index(FormCollection form)
        {
            var op = new UploadBLL();
            var tipInfo = new TipsInfo();
            //上传描述信息
            var uploadDescriptor = new UploadDescriptor();
            var fileType = form["fileType"];
            //检查参数
            string[] array = { "image", "file","images","files" };
            if (!array.Contains(fileType))
            {
                tipInfo.State = 0;
                tipInfo.Msg = "对不起，无效的fileType参数!";
                return Json(op.Result(uploadDescriptor, tipInfo));
            }
            // Set before the permission checks, so the descriptor passed to op.Result on a
            // permission rejection already holds the user.
            uploadDescriptor.CurrentUser = CurrentUser;
            //上传用户权限控制
            var fileSafeConfig = ConfigModelBase<FileSecurityConfig>.Get();
            var uploadUserLevel = fileSafeConfig.UploadUserLevel;
            // Level 1 requires a user with a positive Uid, level 2 requires an administrator, and
            // any other level lets every caller through.
            if (uploadUserLevel == 1)
            {
                //不是管理员也不是当前用户
                if (CurrentUser==null||CurrentUser.Uid<=0)
                {
                    tipInfo.State = 0;
                    tipInfo.Msg = "对不起，禁止游客上传文件！";
                    return Json(op.Result(uploadDescriptor, tipInfo));
                }
            }
            if (uploadUserLevel == 2)
            {
                //不是管理员
                if (CurrentUser == null || !CurrentUser.IsAdministrator)
                {
                    tipInfo.State = 0;
                    tipInfo.Msg = "对不起，禁止普通用户上传文件！";
                    return Json(op.Result(uploadDescriptor, tipInfo));
                }
            }
            uploadDescriptor.MaxImageWidth = StringHelper.Format<int>(form["maxImageWidth"], "");
            // The sequence number is stored one higher than sent: a form value of 0 becomes 1.
            uploadDescriptor.Xuhao = StringHelper.Format<int>(form["xuhao"], "")+1;
            uploadDescriptor.FileMd5 = StringHelper.Format<string>(form["fileMd5"], "");
            uploadDescriptor.ChunkMd5 = StringHelper.Format<string>(form["chunkMd5"], "");
            uploadDescriptor.ChunksCount = StringHelper.Format<int>(form["chunksCount"], "");
            uploadDescriptor.ChunkIndex = StringHelper.Format<int>(form["chunkIdx"], "");
            uploadDescriptor.IsMerge = StringHelper.Format<bool>(form["isMerge"], "");
            uploadDescriptor.TableName = StringHelper.Format<string>(form["tableName"],"");
            uploadDescriptor.FieldName = StringHelper.Format<string>(form["fieldName"], "");
            uploadDescriptor.PluginName = StringHelper.Format<string>(form["pluginName"], "");
            uploadDescriptor.FileType = fileType;
            uploadDescriptor.BuildThumbnail = StringHelper.Format<bool>(form["thumbnail"], "");
            uploadDescriptor.ThumbnailHeight = StringHelper.Format<int>(form["thumbnailHeight"], "");
            uploadDescriptor.ThumbnailWidth = StringHelper.Format<int>(form["thumbnailWidth"], "");
            uploadDescriptor.BuildWatermark = StringHelper.Format<bool>(form["watermark"], "");
            uploadDescriptor.Name = StringHelper.Format<string>(form["fileName"], "");

            Stream stream = null;
            HttpPostedFileBase file = null;
            // A non-merge request must be one chunk of a chunked upload. ChunksCount must be above
            // 0 and the chunk must be posted as the file field named data, otherwise the request
            // is rejected.
            if (!uploadDescriptor.IsMerge)
            {
                //非分块上传，暂时不考虑
                if (uploadDescriptor.ChunksCount > 0)
                {
                    file = Request.Files["data"];
                    if (file != null)
                    {
                        stream = file.InputStream;
                    }
                    else
                    {
                        tipInfo.State = 0;
                        tipInfo.Msg = "对不起，data属性不能为空!";
                        return Json(op.Result(uploadDescriptor, tipInfo));
                    }
                }
                else
                {
                    tipInfo.State = 0;
                    tipInfo.Msg = "对不起，请采用分片上传!";
                    return Json(op.Result(uploadDescriptor, tipInfo));
                }
            }
            // For a merge request no file is read and stream stays null, so SplitUpload receives a
            // null stream along with the descriptor fields parsed above.
            tipInfo = op.SplitUpload(uploadDescriptor, stream);


            return Json(op.Result(uploadDescriptor, tipInfo));
        }

    }
}
