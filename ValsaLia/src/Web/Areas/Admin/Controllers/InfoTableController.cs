/*
 * Manages the registry of content tables in pa_info_table on top of the base list/add/edit
 * pipeline. Add and edit both reject a urlSymbol that IsExists reports for the same site, and a
 * successful add passes the whole request to InfoTableBLL.Add. Further actions delete several
 * entries in one transaction, bring out-of-range state values in a named table back into range,
 * and copy a table definition. Others serve lookups: a remark by name or id, option lists, and the
 * empty model of a form table as JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Filter;
using ValsaLia.Web.Filter;
using System.Text.RegularExpressions;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 网站上内容管理中左边的菜单表格模型 资讯、商品、文章 
    /// </summary>
    [UpdateTableFieldCacheFilter]
    [CheckAddTable]
    [CurrentSite(AllowAnonymous = true)]
    public class InfoTableController : DefaultBaseController
    {
        public InfoTableController()
            : base("pa_info_table", "System/Table/")
        {
            ListDataExecuting = OnListData;
            AddExecuted = OnAddActioned;
            // Set in the constructor, so every request to this controller starts with xuhao
            // ascending as its list order.
            MvcContext.ListOrder = "xuhao asc";

            AddExecuting = this.CheckParam;
            EditExecuting = this.CheckParam;
        }
        /// <summary>
        /// 添加或修改的时候先判断是否重复
        /// </summary>
        private void CheckParam()
        {
            NameValueCollection nvc = MvcContext.Data;
            int siteId = nvc["siteId"].Format<int>();
            string urlSymbol = nvc["urlSymbol"].Format<string>();
            int id = nvc["id"].Format<int>();

            InfoTableBLL bll = new InfoTableBLL(MvcContext.DbContext);
            // A duplicate is reported by marking TipsInfo as an error with a message; no exception
            // is thrown.
            if (bll.IsExists(siteId, urlSymbol, id))
            {
                MvcContext.TipsInfo.State = (int)TipsState.Error;
                MvcContext.TipsInfo.Msg = "Url标识重复，请重新设置!";
            }
        }

        private void OnListData()
        {
            string loadType = Request.QueryString["_isload"];
            // Any other value of _isload leaves the default column list.
            if (loadType == "1")//权限分配选择子表
            {
                //只要ID和名称，备注
                MvcContext.Fields = "id,name,remark";

            }
        }
        /// <summary>
        /// 添加成功时，新建子表
        /// </summary>
        private void OnAddActioned()
        {
            var bll = new InfoTableBLL(MvcContext.DbContext);
            bll.Add(MvcContext);
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        public override JsonResult Delete(FormCollection form)
        {
            DataBaseContext context = MvcContext.DbContext;
            TipsInfo tips = new TipsInfo();
            // The using block disposes the context on every exit, including the early return
            // inside the loop.
            using (MvcContext.DbContext)
            {
                InfoTableBLL dal = new InfoTableBLL(context);
                // Deletions share one transaction; the commit is reached only if no id reports an
                // error, and the first error is returned as is.
                context.TransactionBegin();
                string ids = form["ids"].Format<string>();
                int _id = 0;
                if (!string.IsNullOrEmpty(ids))
                {
                    // Repeated ids are collapsed, so "3,5,3" deletes 3 and 5 once each.
                    ids = ids.Unique<int>();//去掉重复的id
                    string[] idStrArray = ids.Split(',');

                    for (int i = 0; i < idStrArray.Length; i++)
                    {
                        // tips is overwritten on each pass, so a fully successful batch reports
                        // the result of the last id.
                        tips = dal.Delete(int.Parse(idStrArray[i]));
                        if (tips.State == (int)TipsState.Error)
                        {
                            return Json(tips);
                        }
                    }
                }
                else
                {
                    // Without an ids list a single id field is used, and the commit follows
                    // whatever state its delete reports.
                    _id = form["id"].Format<int>();
                    tips = dal.Delete(_id);
                }
                context.TransactionCommit();
            }
            return Json(tips);
        }

        /// <summary>
        /// 清空无效的数据，状态值大于1 和 小于-3 的数据
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult ClearInvalidData(FormCollection form)
        {
            TipsInfo tips = MvcContext.TipsInfo;
            string table = form["table"];
            // table becomes a table name in the UPDATE statements, so only letters, digits and
            // underscores are accepted.
            if (string.IsNullOrEmpty(table) || !Regex.IsMatch(table, "^[A-Za-z0-9_]+$"))
            {
                tips.State = (int)TipsState.Error;
                tips.Msg = "无效的table参数";
            }
            else
            {
                using (DataBaseContext context = MvcContext.DbContext)
                {
                    context.TransactionBegin();
                    // Values above 1 become 0 and values below -3 become -3, both in one
                    // transaction; 5 turns into 0, -7 into -3, and anything from -3 to 1 is left
                    // alone.
                    DbDataBasicMethod.Update(context, table, "state", "0", "state>1");
                    DbDataBasicMethod.Update(context, table, "state", "-3", "state<-3");
                    context.TransactionCommit();
                }
            }
            return Json(tips);
        }
        [HttpGet]
        public string GetRemark()
        {
            InfoTableBLL bll = new InfoTableBLL(MvcContext.DbContext);
            string name = Request.QueryString["name"].Format<string>();

            // Returned as a plain string, not JSON.
            return bll.GetRemark(name);
        }

        /// <summary>
        /// 返回在线设计的主表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [CheckTable(TableType = TableTypeEnum.表单软件)]
        public ActionResult FormHtml()
        {
            string table = Request.QueryString["table"].Format<string>();
            //获取主表section中的设计的结果

            EditDetailData = new DetailBLL().GetEmptyModel(table, MvcContext.DbContext);
            string result = JsonHelper.JsonParse(EditDetailData);
            // Writing </script> as <\/script> keeps the JSON from closing an inline script block
            // in the view; JSON readers treat \/ as /.
            result = Regex.Replace(result, "</script>", @"<\/script>", RegexOptions.IgnoreCase);
            // The cast selects the View(object model) overload; a bare string would be taken as a
            // view name.
            return View((object)result);
        }
        [NotCheckMenuItemPermissionsAttribute]
        [HttpGet]
        public ActionResult Select()
        {
            return View();
        }
        [NotCheckMenuItemPermissionsAttribute]
        [HttpGet]
        public JsonResult GetOptions()
        {
            int siteId = Request.QueryString["siteId"].Format<int>();
            InfoTableBLL bll = new InfoTableBLL(MvcContext.DbContext);
            // Sorted by Xuhao first; a siteId of 0 or less leaves the tables of every site in the
            // list.
            IEnumerable<dynamic> lst = bll.GetList().OrderBy(c => c.Xuhao);
            if (siteId > 0)
            {
                lst = lst.Where(c => c.SiteId == siteId);
            }
            // Each option carries the table's remark as its text and its id as its value.
            var result = lst.Select(c => new { Text = c.Remark, Value = c.Id });

            return Json(result);
        }
        [HttpGet]
        [NotCheckMenuItemPermissionsAttribute]
        /// <summary>
        /// 根据id，获取表名
        /// </summary>
        public virtual JsonResult GetName(int id)
        {
            // An id of 0 returns a null result instead of a JSON body.
            if (id == 0)
            {
                return null;
            }
            MvcContext.Data = Request.QueryString;

            //获取表名称
            string table = MvcContext.Table;
            DataBaseContext context = MvcContext.DbContext;
            string condition = "id=" + id;
            // A missing remark is sent as an empty text, not null.
            string name = (string)DbDataBasicMethod.GetField(context, table, "remark", condition) ?? "";


            return Json(new { text = name });
        }
        [HttpGet]
        public ActionResult Copy(int id)
        {

            InfoTableBLL bll = new InfoTableBLL(MvcContext.DbContext);
            var data= bll.GetData(id);
            // An unknown id gets a plain text message instead of the view.
            if (data == null)
            {
                return Content("无效的Id参数！");
            }
            object result = JsonHelper.JsonParse(data);
 
            // The existing table's data, as JSON, is used as the model of the add view so the copy
            // starts pre-filled.
            return View("add", result);
        }

        /// <summary>
        /// Lets the posted form carry markup without ASP.NET request validation rejecting it.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        /// <summary>
        /// 复制表结构
        /// </summary>
        public JsonResult Copy(FormCollection form)
        {


            MvcContext.Data = form;
            TipsInfo tip = MvcContext.TipsInfo;
            using (MvcContext.DbContext)
            {

                MvcContext.DbContext.TransactionBegin();
                InfoTableBLL bll = new InfoTableBLL(MvcContext.DbContext);
                tip = bll.CopyTable(MvcContext);
                // Commit only on Success; any other state rolls back, so a failed copy leaves no
                // partial changes.
                if (tip.State == (int)TipsState.Success)
                {
                    MvcContext.DbContext.TransactionCommit();
                }
                else
                {
                    MvcContext.DbContext.TransactionRollback();
                }
            }
            return Json(tip);
        }
    }

}
