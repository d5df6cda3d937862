/*
 * Serves admin-area AJAX actions shared across tables: reordering rows, moving items under another
 * parent, bulk-setting a field, listing rows, and building a QR code for an item's URL. Before
 * each action, OnActionExecuting builds a per-request MvcControllerContext holding the current
 * user, the database context opened in the constructor, and the table named by the "table" request
 * value. Transfer and SetField put the posted values into its Data and read TipsInfo to validate
 * before any database work. They then run the BLL call in a transaction that is committed only
 * when State is 1. After a POST, OnActionExecuted drops the cache for that table.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Areas.Admin.Controllers;
using ValsaLia.Web.Filter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class CommonMethodController : BaseController
    {
        /// <summary>
        /// Opened in the constructor and shared through _MvcContext.DbContext; Transfer and
        /// SetField dispose it at the end of their using blocks.
        /// </summary>
        private DataBaseContext _DbContext;
        private MvcControllerContext _MvcContext;

        public CommonMethodController()
        {
            _DbContext = DbHelper.DbContext();
        }

        /// <summary>
        /// Runs before each action of this controller and throws when StringHelper.IsStr rejects
        /// the "table" value.
        /// </summary>
        protected override void OnActionExecuting(ActionExecutingContext context)
        {
            _MvcContext = new MvcControllerContext(null);
            _MvcContext.IncludeCustomField = true;
            _MvcContext.IncludeAttachments = true;
            // Copied from ViewBag before base.OnActionExecuting runs; an unset ViewBag entry gives
            // null.
            _MvcContext.CurrentUser = ViewBag.CurrentUser;
            _MvcContext.DbContext = _DbContext;

            // Request[...] looks in the query string, form, cookies and server variables, so GET
            // and POST can both supply the table.
            string tableName = context.HttpContext.Request["table"];
            if (!StringHelper.IsStr(tableName)) {
                throw new Exception("无效的table参数");
            }
            _MvcContext.Table = tableName;

            context.Controller.ViewBag.Table = tableName;

            base.OnActionExecuting(context);
        }
        /// <summary>
        /// Only POST requests clear caches. For example, table=pa_field clears the FieldModel cache
        /// and "pa_field", while table=pa_column clears only "pa_column".
        /// </summary>
        protected override void OnActionExecuted(ActionExecutedContext context)
        {
            if (context.RequestContext.HttpContext.Request.HttpMethod == "POST") {
                string tableName = _MvcContext.Table;
                //如果操作的是字段表，则清空所有字段缓存
                if (tableName == "pa_field") {
                    DbCacheHelper.Remove<FieldModel>();
                }
                DbCacheHelper.Remove(tableName);
            }
        }

        //修改多表单排序序号
        [HttpPost]
        public JsonResult UpdataListXuhao(string data)
        {
            var info = new TipsInfo();
            // Expects a JSON array such as [{"Id":5,"Xuhao":2}].
            IEnumerable<object> list = JsonHelper.DeserializeObject<IEnumerable<object>>(data);

            string table = _MvcContext.Table;
            if (!StringHelper.IsStr(table)) {
                return null;
            }
            foreach (dynamic item in list) {
                // Items whose Xuhao or Id are not integers are skipped. Each valid item is a
                // separate update with no transaction, so {"Id":5,"Xuhao":2} sets xuhao=2 where
                // id=5.
                if (StringHelper.IsInt(item.Xuhao.ToString()) && StringHelper.IsInt(item.Id.ToString())) {
                    DataBaseContext dbContext = _DbContext;
                    string tempTable = table;
                    string field = "xuhao";
                    object newValue = (int)item.Xuhao;
                    // Id is cast to int before concatenation, so only a number goes into the where
                    // text.
                    string where = "id=" + ((int)item.Id).ToString();
                    DbDataBasicMethod.Update(dbContext, tempTable, field, newValue, where);
                }
            }
            return Json(info);
        }

        /// <summary>
        /// 转移，用于栏目转移等
        /// </summary>
        /// <returns></returns>
        [CheckTable(NoCheck = true)]
        [HttpGet]
        public ActionResult Transfer()
        {
            return View();
        }

        [HttpPost]
        public JsonResult Transfer(string[] ids,string targetId)
        {
            _MvcContext.IsMultilevelTable = true;
            var data = new NameValueCollection();
            // The ids are joined with commas, so ["3","7"] becomes "3,7". A null array makes
            // String.Join throw ArgumentNullException.
            data.Add("ids", String.Join(",", ids));
            data.Add("targetId", targetId);
            _MvcContext.Data = data;

            // TipsInfo is read after Data is set; State 0 returns the validation message before
            // any database work.
            TipsInfo result = _MvcContext.TipsInfo;
            if (result.State == 0) {
                return Json(result);
            }

            using (var DbContext = _MvcContext.DbContext) {
                var transferBLL = new TransferBLL(DbContext);

                // Any State other than 1 rolls back every change made by the transfer.
                DbContext.TransactionBegin();
                result = transferBLL.Transfer(_MvcContext);
                if (result.State == 1) {
                    DbContext.TransactionCommit();
                } else {
                    DbContext.TransactionRollback();
                }
            }
            return Json(result);
        }

        /// <summary>
        /// (批量)设置指定字段值，常用于将信息审核，索引等
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="setField"></param>
        /// <param name="setValue"></param>
        [HttpPost]
        public virtual JsonResult SetField(string ids, string setField,int setValue) {

            var data = new NameValueCollection();
            data.Add("ids", ids);
            data.Add("setField", setField);
            // The int arrives from model binding and is stored as text, because
            // NameValueCollection holds strings.
            data.Add("setValue", setValue.ToString());
            _MvcContext.Data = data;

            TipsInfo result = _MvcContext.TipsInfo;
            if (result.State == 0) {
                return Json(result);
            }

            var setFieldBLL = new SetFieldBLL();
            // Disposes the shared context once the transaction finishes.
            using (_DbContext) {
                _DbContext.TransactionBegin();
                result = setFieldBLL.SetField(_MvcContext);
                if (result.State == 1) {
                    _DbContext.TransactionCommit();
                } else {
                    _DbContext.TransactionRollback();
                }
            }
            
            return Json(result);
        }

        [HttpGet]
        [NotCheckMenuItemPermissions]
        public virtual JsonResult ListData()
        {
            // Reads the table from the query string only, falling back to an empty string.
            string tableName = StringHelper.Format<string>(Request.QueryString["table"], "");
            // A fresh context is built here instead of _MvcContext, and rows are ordered by xuhao
            // ascending.
            var mvcContext = new MvcControllerContext(null);
            mvcContext.Table = tableName;
            mvcContext.IsMultilevelTable = true;
            mvcContext.ListOrder = "xuhao asc";

            int tableType= StringHelper.Format<int>(Request.QueryString["tableType"], "");
            // Only the Category value changes the table type; any other number keeps the default.
            if (tableType == (int)TableTypeEnum.Category) {
                mvcContext.TableType = TableTypeEnum.Category;
                mvcContext.IncludeCustomField = true;//获取树型获取父级名称时候需要
            }

            //获取指定站点下的所有栏目列表（用于链接列表等内容页面）
            int siteId = StringHelper.Format<int>(Request.QueryString["siteId"], "");
            // The site filter applies only to pa_column (case-insensitive) with a positive siteId,
            // so siteId=3 gives "siteId=3".
            if (siteId > 0 && tableName.Equals("pa_column", StringComparison.OrdinalIgnoreCase)) {
                mvcContext.SqlCondition = string.Format("siteId={0}", siteId);
            }

            IListBLL listBLL= new ListBLL();
            // All query-string values go into Data before TipsInfo is evaluated.
            mvcContext.Data.Add(Request.QueryString);
            if (mvcContext.TipsInfo.State == 0) {
                // A failed validation returns null rather than a TipsInfo.
                return null;
            }
            mvcContext.PageInfo = null;//++只获取级联表数据再下行pagerInfo被赋值错误，从而导致返回数据过少
            IEnumerable<object> list = listBLL.List(mvcContext);
            return Json(list);
        }
        /// <summary>
        /// 获取二维码
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult GetQrCode()
        {
            string strData = "";
            string url;
            // A short-lived context of its own, disposed before the image is built.
            using (DataBaseContext DbContext = DbHelper.DbContext()) {
                url = InfoDataUrlBLL.GetInfoUrl(base.Request,DbContext);
            }
            TipsInfo tipsInfo = new TipsInfo();
            // A null or empty URL means no column uses the item, so the response has State 0 and a
            // message instead of an image.
            if (!string.IsNullOrEmpty(url)) {
                url += "?from=qrcode";
                string color = Request.QueryString["color"];
                string backcolor = Request.QueryString["backcolor"];
                // The color and backcolor query values are passed through as given, and are null
                // when absent.
                Bitmap bitMap = QRCoderHelper.GetPTQRCode(url, 10, color, backcolor);
                //将二维码图片转换成base64字符串
                using (MemoryStream ms = new MemoryStream()) {
                    // The PNG is encoded in memory, and its base64 text becomes the Data field of
                    // the JSON reply.
                    bitMap.Save(ms, ImageFormat.Png);
                    strData =Convert.ToBase64String(ms.ToArray());
                }
                tipsInfo.Data = strData;
            } else {
                tipsInfo.State = 0;
                tipsInfo.Msg = "信息未被任何栏目调用，不能生成二维码";
            }
            return Json(tipsInfo);
        }
    }
}
