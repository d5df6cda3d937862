/*
 * Installs plugins from the admin area. A GET shows the upload page, Upload stores the package
 * through the inherited upload helper, and a POST hands the submitted form and a database context
 * to the install logic, returning its response as JSON.
 */
namespace ValsaLia.Web.Areas.Admin.Controllers
{
    #region 引用系统命名空间
    using System;
    using System.Web;
    using System.Web.Mvc;
    #endregion

    #region 引用自定义命名空间
    using ValsaLia.BLL;
    using ValsaLia.Utils;
    using ValsaLia.Common;
    #endregion

    /// <summary>
    /// 类名：PluginInstallController
    /// 功能：安装插件
    /// 创建日期：2015-09-06 23:12:39
    /// </summary>
    public class PluginInstallController : BaseController
    {
        #region 初始化
        

        /// <summary>
        /// The base constructor receives "App/", which the inline comment marks as a path.
        /// </summary>
        public PluginInstallController()
            : base("App/")//路径
        {

        }
        #endregion

        #region 首页
        /// <summary>
        /// 上传安装中心安装包
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }
        [HttpPost]
        public ActionResult Index(FormCollection form)
        {
            // The form values are passed through unparsed, and the installer's response is
            // serialized to JSON as-is.
            var response=new AppInstallBLL().Install(form,DbHelper.DbContext());
            return Json(response);
        }

        #endregion

        #region 上传界面
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Upload(FormCollection form)
        {
            return UploadFile(form);
        }
        #endregion
    }
}
