using System;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Filter
{
    /// <summary>
    /// 检查请求的 table 参数是指定类型（信息表、分类表、子表、附件表）中存在的表；NoCheck 时不检查
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class CheckTableAttribute : ActionFilterAttribute
    {
        public TableTypeEnum TableType { get; set; }

        public bool NoCheck { get; set; }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (NoCheck)
            {
                return;
            }
            var request = filterContext.HttpContext.Request;
            string table = StringHelper.Format<string>(request.QueryString["table"] ?? request.Form["table"]);
            var dbContext = DbHelper.DbContext();
            bool exists;
            switch (TableType)
            {
                case TableTypeEnum.CustomInfoTable:
                    var infoTableBLL = new InfoTableBLL(dbContext);
                    exists = infoTableBLL.IsExists(table);
                    filterContext.Controller.ViewBag.TableRemark = infoTableBLL.GetRemark(table);
                    // The member InfoData controller and its permission filter read the table and its id from here.
                    filterContext.Controller.ViewBag.TableId = infoTableBLL.GetTableId(table);
                    break;
                case TableTypeEnum.CustomCategoryTable:
                    exists = new CategoryTableBLL(dbContext).IsExists(table);
                    break;
                case TableTypeEnum.CustomSubTable:
                    exists = new SubTableBLL(dbContext).IsExists(table);
                    break;
                case TableTypeEnum.CustomAttachmentTable:
                    exists = new AttachmentTableBLL(dbContext).IsExists(table);
                    break;
                default:
                    exists = StringHelper.IsStr(table);
                    break;
            }
            filterContext.Controller.ViewBag.Table = table;
            if (!exists)
            {
                filterContext.Result = new JsonResult
                {
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = new TipsInfo { State = 0, HttpCode = HttpCodeEnum.NotAcceptable, Msg = "无效的table参数！" }
                };
            }
        }
    }
}
