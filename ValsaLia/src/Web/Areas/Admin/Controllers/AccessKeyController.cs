/*
 * Admin controller for the pa_accessKey table, listed by id ascending. The add view gets a newly
 * generated secret with a key id derived from it, and both the add and edit views get the Web API
 * methods as JSON options.
 */
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// AccessKey管理
    /// </summary>
    public class AccessKeyController : DefaultBaseController
    {
        public AccessKeyController()
            : base("pa_accessKey", "System/Configure/")
        {
            MvcContext.ListOrder = "id asc";
            // Both handlers run when the add view is built, in this order. Edit only needs the API
            // list, since the key pair already exists.
            AddViewExecuting = GetAccessKey;
            AddViewExecuting += GetWebApiList;
            EditViewExecuting = GetWebApiList;
        }

        /// <summary>
        /// 获取Access Key
        /// </summary>
        private void GetAccessKey()
        {
            var secret = CommerHelper.NewGuid();
            ViewBag.AccessKeySecret = secret;
            // The id is "ak" followed by the 16 characters of the secret's MD5 text that start at
            // index 8, so it can always be rebuilt from the secret.
            ViewBag.AccessKeyId = "ak" + EncryptHelper.MD5(secret).Substring(8, 16);
        }

        /// <summary>
        /// 获取系统所有WebApi列表
        /// </summary>
        private void GetWebApiList()
        {
            var bll = new ApiAdminBLL();
            var list = new System.Collections.Generic.List<OptionsDescriptor>();
            foreach (var method in bll.WebApiMethods)
            {
                list.Add(new OptionsDescriptor()
                {
                    value = method.Name,
                    label = string.Format("{0}({1})", method.Name, method.Remark)
                });
            }
            ViewBag.WebApiList = JsonHelper.JsonParse(list);
        }
    }
}
