/*
 * Admin controller for access keys stored in the pa_accessKey table, listed in ascending id order.
 * The add view gets a newly generated key pair followed by the list of selectable Web API methods,
 * while the edit view gets only the method list. ApiList pages over Web API descriptors using the
 * query string placed in MvcContext.Data. AccessKeyList delegates to the base PageListData.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// WebApi权限管理
    /// </summary>
    public class WebApiAdminController : DefaultBaseController
	{
        /// <summary>
        /// 构造函数
        /// </summary>
        public WebApiAdminController()
            : base("pa_accessKey", "System/Configure/")
        {
            MvcContext.ListOrder = "id asc";
            AddViewExecuting = GetAccessKey;
            // += chains a second handler, so the add view runs GetAccessKey first and then
            // GetWebApiList.
            AddViewExecuting += GetWebApiList;
            EditViewExecuting = GetWebApiList;
        }

        private void GetAccessKey()
        {
            string accessKeySecret = CommonHelper.NewGuid();
            // The id is derived from the secret: "ak" followed by the 16 characters starting at
            // index 8 of the secret's MD5 string, giving an 18-character id.
            string accessKeyId = "ak" + EncryptHelper.MD5(accessKeySecret).Substring(8, 16);
            ViewBag.AccessKeySecret = accessKeySecret;
            ViewBag.AccessKeyId = accessKeyId;
        }

        /// <summary>
        /// 访问密钥列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public virtual ViewResult AccessKey()
        {
            return View();
        }

        /// <summary>
        /// WebAPI列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public virtual JsonResult ApiList()
        {
            ApiAdminBLL methodBLL = new ApiAdminBLL();

            // Query-string values are added to the context data before PageInfo is read and
            // PageList is called, so both see the request's filters.
            MvcContext.Data.Add(Request.QueryString);
            PageInfo pageInfo = MvcContext.PageInfo;
            IEnumerable<WebApiDescriptor> entitys = methodBLL.PageList(MvcContext);

            return Json(entitys, pageInfo);
        }

        /// <summary>
        /// 访问密钥列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public virtual JsonResult AccessKeyList()
        {
            return PageListData();
        }

        /// <summary>
        /// 方法列表
        /// </summary>
        private void GetWebApiList()
        {
            ApiAdminBLL methodBLL = new ApiAdminBLL();
            List<OptionsDescriptor> methods = new List<OptionsDescriptor>();

            // Only public methods are considered, and only those with CheckSignature set become
            // options. Each option uses the method name as both value and label.
            var webApiMethods = methodBLL.WebApiMethods.Where(c => c.IsPublic);

            foreach (var entity in webApiMethods)
            {
                if (entity.CheckSignature)
                {
                    methods.Add(new OptionsDescriptor()
                    {
                        value = entity.Name,
                        label = entity.Name
                    });
                }
            }
            // The options are serialized to a JSON string for the view.
            ViewBag.WebApiList = JsonHelper.JsonParse(methods);
        }
    }
}
