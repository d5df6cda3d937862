/*
 * Serves the per-table data-permission settings of a single admin user. GetSet and index read uid
 * from the query string and throw an exception when it is 0, so bad links fail before any lookup.
 * index also checks that the admin exists. SaveSet passes the whole posted form to
 * AdminInfoPermissionsBLL.Set.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Web;
using System.Web.Mvc;
namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 管理员列表权限设置
    /// </summary>
    public class AdminInfoPermissionsController : BaseController
    {
        public AdminInfoPermissionsController()
            : base("User/Admin/")
        { }

        /// <summary>
        /// 获取实体
        /// </summary>
        [HttpGet]
        public JsonResult GetSet()
        {
            int Uid = StringHelper.Format<int>(Request.QueryString["uid"], "");
            int tableId = StringHelper.Format<int>(Request.QueryString["tableId"], "");
            if (Uid == 0)
            {
                throw new Exception("无效的uid参数！");
            }
            if (tableId == 0)
            {
                throw new Exception("无效的tableid参数！");
            }
            // Both ids are non-zero at this point, and the BLL result is returned directly as JSON
            // to the GET caller.
            var Data = new AdminInfoPermissionsBLL().GetData(Uid, tableId);
            return Json(Data);
        }

        [HttpGet]
        public ActionResult index()
        {
            int Uid = StringHelper.Format<int>(Request.QueryString["uid"], "");
            if (Uid == 0)
            {
                throw new Exception("无效的uid参数！");
            }
            // A uid that parses but matches no admin fails here, with a different message from the
            // zero case.
            if (!new AdminBLL().IsExists(Uid))
            {
                throw new Exception("uid值错误！");
            }
            return this.View();
        }

        /// <summary>
        /// 保存权限设置
        /// </summary>
        [HttpPost]
        public JsonResult SaveSet(FormCollection form)
        {
            new AdminInfoPermissionsBLL().Set(form);
            // A new default TipsInfo is returned, and any failure inside Set surfaces as an
            // exception.
            return Json(new TipsInfo());
        }
    }
}
