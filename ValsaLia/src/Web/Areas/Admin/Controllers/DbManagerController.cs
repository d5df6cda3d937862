/*
 * Database maintenance built on FileManageBaseController, rooted at /AppData/DbBackup/. ListData
 * lists the files in that folder, SqlBackup writes a timestamped .bak file there with a SQL Server
 * BACKUP statement, ClearSqlLog shrinks the transaction log, and RunSql executes a submitted
 * script. Each post action opens its own DataBaseContext and catches any exception. It logs the
 * exception as a system runtime error and replies with State 0 and the exception message, or with
 * a default TipsInfo on success.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 系统数据库管理控制器(注：控制器需要继承自FileManageBaseController以支持文件管理)
    /// </summary>
    public class DbManagerController : FileManageBaseController
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public DbManagerController()
            : base("/AppData/DbBackup/", "Tool/")
        {
            // FuncFilter orders a file list by Type. ListData below does not use it and does its
            // own filtering and ordering.
            FuncFilter = List => List.OrderBy(c => c.Type);
        }

        [HttpGet]
        public override ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 文件数据接口
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public override JsonResult ListData()
        {
            // Keeps only entries whose Type is 1 and sorts them by CreationTime, newest first, so
            // the latest backup heads the list.
            var lists = fileManagerbll.List(RootPath).Where(c => c.Type == 1).OrderByDescending(c => c.CreationTime);
            return Json(lists);
        }

        /// <summary>
        /// 备份数据库
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult SqlBackup(FormCollection form)
        {
            TipsInfo tipsInfo = new TipsInfo(); 
            DataBaseContext db = DbHelper.DbContext();
            DataBaseInfo dbinfo = db.DbInfo;
            string savePath = "AppData/DbBackup/";
            // The folder is created from the relative path, and only then is the path mapped to a
            // physical one for the SQL statement.
            IOHelper.CreateDirectory(savePath);
            savePath = IOHelper.MapPath(savePath);
            // The name is a 14-digit timestamp plus .bak, so backups sort by time. Two backups
            // taken in the same second target the same file, and WITH INIT overwrites it.
            savePath += DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
            // BACKUP TO DISK is written by the SQL Server service, so the mapped path must be
            // reachable and writable by it.
            string sql = "use master;backup database [" + dbinfo.DbName + "] to disk='" + savePath + "' WITH INIT;";
            try
            {
                DbDataBasicMethod.Execute(db, sql);
            }
            catch (Exception ex)
            {
                LogHelper.SaveLog(WebLogTypeEnum.系统运行错误日志, ex.Message, null);
                tipsInfo.Msg = ex.Message;
                tipsInfo.State = 0;
            } 
            return Json(tipsInfo); 
        }

        [HttpPost]
        public JsonResult ClearSqlLog(FormCollection form)
        {
            TipsInfo tipsInfo = new TipsInfo();
            DataBaseContext db = DbHelper.DbContext();
            DataBaseInfo dbinfo = db.DbInfo;
            List<string> sqlList = new List<string>();
             // The log is shrunk under simple recovery and full recovery is then restored, so the
             // order of the three statements matters.
             sqlList.Add("ALTER DATABASE " + dbinfo.DbName + " SET RECOVERY SIMPLE;");
            // Assumes the log's logical file name is the database name plus _Log, and shrinks it
            // toward 1 MB.
            sqlList.Add("DBCC SHRINKFILE (" + dbinfo.DbName + "_Log, 1); ");
            sqlList.Add("ALTER DATABASE " + dbinfo.DbName + " SET RECOVERY FULL; ");
            try
            {
                DbDataBasicMethod.Execute(db, sqlList);
            }
            catch (Exception ex)
            {
                LogHelper.SaveLog(WebLogTypeEnum.系统运行错误日志, ex.Message, null);
                tipsInfo.Msg = ex.Message;
                tipsInfo.State = 0;
            }
            return Json(tipsInfo);
        }

        /// <summary>
        /// 执行SQL查询
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult RunSql()
        {
            return View();
        }

        /// <summary>
        /// 执行SQL查询
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult RunSql(FormCollection form)
        {
            TipsInfo tipsInfo = new TipsInfo();
            string content = form["content"];
            DataBaseContext db = DbHelper.DbContext();
            try
            { 
                // The script's output is not returned. Success yields a default TipsInfo, and any
                // error is caught below.
                DbBasicMethod.RunSqlScript(db, content);
            }
            catch (Exception ex)
            {
                LogHelper.SaveLog (WebLogTypeEnum.系统运行错误日志, ex.Message, null);
                tipsInfo.Msg = ex.Message;
                tipsInfo.State = 0;
            }

            return Json(tipsInfo);
        }
    }
}
