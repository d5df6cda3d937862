using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 文件管理基类：管理 RootPath 目录下的文件与文件夹
    /// 请求参数：path 为相对 RootPath 的当前目录，name 为当前目录下的文件或文件夹名称
    /// </summary>
    public abstract class FileManageBaseController : BaseController
    {
        /// 根目录（站点虚拟路径，如 /Templates/）

        protected string RootPath;

        /// 目录列表过滤（排序等）

        protected Func<IEnumerable<DirectoryItemInfo>, IEnumerable<DirectoryItemInfo>> FuncFilter;

        /// 业务逻辑层

        protected FileManagerBLL fileManagerbll = new FileManagerBLL();

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="rootPath">根目录</param>
        /// <param name="directory">视图目录地址</param>
        protected FileManageBaseController(string rootPath, string directory = "")
            : base(directory)
        {
            RootPath = rootPath;
        }

        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            ViewBag.RootPath = RootPath;
            base.OnActionExecuting(context);
        }

        #region Index

        /// 显示首页

        [HttpGet]
        public virtual ActionResult Index()
        {
            string path = StringHelper.Format<string>(Request.QueryString["path"], "");
            CheckPath(path, "");
            ViewBag.CurrentPath = path;
            return View();
        }

        #endregion Index

        #region ListData

        /// 目录列表数据

        [HttpGet]
        [NotCheckMenuItemPermissions]
        public virtual JsonResult ListData()
        {
            string path = StringHelper.Format<string>(Request.QueryString["path"], "");
            string keyWord = StringHelper.Format<string>(Request.QueryString["searchKeyword"], "");
            CheckPath(path, "");
            var list = fileManagerbll.List(RootPath, path, keyWord, FuncFilter);
            return Json(list);
        }

        #endregion ListData

        #region PageListData

        /// 目录分页列表数据（page、pagesize）

        [HttpGet]
        [NotCheckMenuItemPermissions]
        public virtual JsonResult PageListData()
        {
            string path = StringHelper.Format<string>(Request.QueryString["path"], "");
            CheckPath(path, "");
            PageInfo pageInfo = new PageInfo();
            var list = fileManagerbll.PageList(Request.QueryString, RootPath, path, pageInfo, FuncFilter);
            return Json(list, pageInfo);
        }

        #endregion PageListData

        #region Edit

        /// 显示文件编辑页面，视图模型为文件内容

        [HttpGet]
        public virtual ActionResult Edit()
        {
            string path = StringHelper.Format<string>(Request.QueryString["path"], "");
            string name = StringHelper.Format<string>(Request.QueryString["name"], "");
            string fullName = CheckPath(path, name);
            if (string.IsNullOrEmpty(name) || !System.IO.File.Exists(fullName))
            {
                throw new Exception("当前文件不存在，或已被删除！");
            }
            ViewBag.CurrentPath = path;
            ViewBag.FileName = name;
            string content = IOHelper.ReadFile(fullName);
            return View((object)content);
        }

        /// 保存文件

        [HttpPost]
        [ValidateInput(false)]
        public virtual JsonResult Edit(FormCollection form)
        {
            string path = StringHelper.Format<string>(form["path"], "");
            string name = StringHelper.Format<string>(form["name"], "");
            string content = form["content"] ?? "";
            string fullName = CheckPath(path, name);
            if (string.IsNullOrEmpty(name) || !System.IO.File.Exists(fullName))
            {
                return Json(new TipsInfo { State = 0, Msg = "当前文件不存在，或已被删除！" });
            }
            TipsInfo tipsInfo = fileManagerbll.UpdateFile(RootPath, path, name, content);
            return Json(tipsInfo);
        }

        #endregion Edit

        #region AddFile

        /// 新建文件

        [HttpPost]
        public virtual JsonResult AddFile(FormCollection form)
        {
            string path = StringHelper.Format<string>(form["path"], "");
            string name = StringHelper.Format<string>(form["name"], "");
            CheckPath(path, name);
            TipsInfo tipsInfo = fileManagerbll.AddFile(RootPath, path, name);
            return Json(tipsInfo);
        }

        #endregion AddFile

        #region AddDirectory

        /// 新建文件夹

        [HttpPost]
        public virtual JsonResult AddDirectory(FormCollection form)
        {
            string path = StringHelper.Format<string>(form["path"], "");
            string name = StringHelper.Format<string>(form["name"], "");
            CheckPath(path, name);
            TipsInfo tipsInfo = fileManagerbll.AddDirectory(RootPath, path, name);
            return Json(tipsInfo);
        }

        #endregion AddDirectory

        #region Rename

        /// 重命名文件或文件夹（type：0 文件夹，1 文件）

        [HttpPost]
        public virtual JsonResult Rename(FormCollection form)
        {
            string path = StringHelper.Format<string>(form["path"], "");
            string oldName = StringHelper.Format<string>(form["oldName"], "");
            string newName = StringHelper.Format<string>(form["newName"], "");
            int type = StringHelper.Format<int>(form["type"], "");
            CheckPath(path, oldName);
            CheckPath(path, newName);
            TipsInfo tipsInfo;
            if (type == 1)
            {
                tipsInfo = fileManagerbll.MoveFile(RootPath, path, oldName, newName);
            }
            else
            {
                tipsInfo = fileManagerbll.MoveDirectory(RootPath, path, oldName, newName);
            }
            return Json(tipsInfo);
        }

        #endregion Rename

        #region Delete

        /// 删除文件或文件夹（type：0 文件夹，1 文件）

        [HttpPost]
        public virtual JsonResult Delete(FormCollection form)
        {
            string path = StringHelper.Format<string>(form["path"], "");
            string name = StringHelper.Format<string>(form["name"], "");
            int type = StringHelper.Format<int>(form["type"], "");
            if (string.IsNullOrEmpty(name))
            {
                return Json(new TipsInfo { State = 0, Msg = "请选择要删除的文件或文件夹！" });
            }
            CheckPath(path, name);
            TipsInfo tipsInfo = fileManagerbll.Delete(RootPath, path, name, type != 1);
            return Json(tipsInfo);
        }

        #endregion Delete

        /// <summary>
        /// 检查 RootPath 下 path/name 指向的位置不超出 RootPath，返回其物理路径
        /// </summary>
        private string CheckPath(string path, string name)
        {
            string root = Path.GetFullPath(IOHelper.MapPath(RootPath))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(IOHelper.MapPath(StringHelper.Combine(StringHelper.Combine(RootPath, path), name)));
            if (!(full + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("无效的路径！");
            }
            return full;
        }
    }
}
