/*
 * Base class for admin-area controllers that applies the AdminPermission and AdminLog filters to
 * every subclass. Its UploadFile helper copies chunk metadata from the posted form into an
 * UploadDescriptor. Unless the request is a merge, it also takes the chunk body from the "data"
 * file part. It then passes both to UploadBLL.SplitUpload. Every exit path, including rejections,
 * builds its JSON reply through UploadBLL.Result from the descriptor and a TipsInfo.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Areas.Controllers;
using ValsaLia.Web.Filter;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// controller基类
    /// </summary>
    [AdminPermission, AdminLog]
    public class BaseController : AreasBaseController
    {
        public BaseController()
        {
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="classifyViewDirectory">分类视图目录</param>
        public BaseController(string classifyViewDirectory) : base(classifyViewDirectory)
        {
        }

        /// <summary>
        ///文件上传
        /// </summary>
        [NonAction]
        protected JsonResult UploadFile(FormCollection form)
        {
            var _upLoadbll = new UploadBLL();
            _upLoadbll.IsCustomUpload = true;
            var _TipsInfo = new TipsInfo();
            var _Descriptor = new UploadDescriptor();
            // The descriptor carries the controller's CurrentUser along with the upload fields.
            _Descriptor.CurrentUser = CurrentUser;
            _Descriptor.SaveFilePath = form["SavePath"].Format<string>("");
            _Descriptor.LimitName = form["LimitName"].Format<string>("");
            _Descriptor.DelateRepeat = form["deleteRepeat"].Format<bool>("");
            _Descriptor.FileMd5 = form["fileMd5"].Format<string>("");
            _Descriptor.ChunkMd5 = form["chunkMd5"].Format<string>("");
            _Descriptor.ChunksCount = form["chunksCount"].Format<int>("");
            _Descriptor.ChunkIndex = form["chunkIdx"].Format<int>("");
            _Descriptor.IsMerge = form["isMerge"].Format<bool>("");
            _Descriptor.Name = form["fileName"].Format<string>("");
            Stream _Stream = null;
            // A merge request reads no file part, so SplitUpload is called with a null stream.
            if (!_Descriptor.IsMerge)
            {
                // A non-merge request must declare at least one chunk; a count of zero or less is
                // refused with the message asking for chunked upload.
                if (_Descriptor.ChunksCount > 0)
                {
                    var _PostFile = Request.Files["data"] as HttpPostedFileBase;
                    if (_PostFile != null)
                    {
                        _Stream = _PostFile.InputStream;
                    }
                    else
                    {
                        // State 0 marks failure, and the reply is still built by Result from the
                        // descriptor.
                        _TipsInfo.State = 0;
                        _TipsInfo.Msg = "对不起，data属性不能为空!";
                        return Json(_upLoadbll.Result(_Descriptor, _TipsInfo));
                    }
                }
                else
                {
                    _TipsInfo.State = 0;
                    _TipsInfo.Msg = "对不起，请采用分片上传!";
                    return Json(_upLoadbll.Result(_Descriptor, _TipsInfo));
                }
            }
            _TipsInfo = _upLoadbll.SplitUpload(_Descriptor, _Stream);
            return Json(_upLoadbll.Result(_Descriptor, _TipsInfo));
        }
    }
}
