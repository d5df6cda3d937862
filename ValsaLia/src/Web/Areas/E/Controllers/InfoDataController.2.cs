/*
 * Serves click counters and record submission for dynamic info tables. AddClicks and GetClicks
 * both need a table name and a positive id, and the table must pass InfoTableBLL.IsExists;
 * otherwise they return "0". AddClicks increments the clicks column and then reads it back, while
 * GetClicks only reads it. Add builds an MvcControllerContext from the current user and the posted
 * form, hands it to AddBLL, and clears the verification code when the result reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Areas.E.Controllers.InfoData;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class InfoDataController : BaseController
    {
        public InfoDataController()
        {
        }

        [HttpPost]
        public string AddClicks(FormCollection form)
        {
            var clicks = 0;
            var tableName = form["table"];
            // A positive columnId overrides the posted table name with the column's info table. A
            // missing or non-numeric value is only usable here if StringHelper.Format yields zero
            // or less.
            var columnId = StringHelper.Format<int>(form["columnId"]);
            var dbc = DbHelper.DbContext();
            if (columnId > 0)
            {
                var columnBll = new ColumnBLL(dbc);
                tableName = columnBll.GetInfoTable(columnId);
            }
            var id = StringHelper.Format<int>(form["id"]);
            if (!string.IsNullOrEmpty(tableName) && id > 0)
            {
                var bll = new InfoTableBLL(dbc);
                if (bll.IsExists(tableName))
                {
                    // The context is disposed only on this path, after both the update and the
                    // read-back.
                    using (dbc)
                    {
                        var sql2 = "update [" + tableName + "] set clicks=clicks+1 where id=@id";
                        dbc.SetDbParamter("id", id);
                        DbDataBasicMethod.Execute(dbc, sql2);
                        dbc.SetDbParamter("id", id);
                        // A missing row or null clicks value comes back as null and is reported as
                        // 0.
                        clicks = (int?) DbDataBasicMethod.GetField(dbc, tableName, "clicks", "id =@id") ?? 0;
                    }
                }
            }
            return clicks.ToString();
        }

        [HttpGet]
        public string GetClicks()
        {
            var clicks = 0;
            var tableName = Request.QueryString["table"];
            var id = StringHelper.Format<int>(Request.QueryString["id"]);
            if (!string.IsNullOrEmpty(tableName) && id > 0)
            {
                var dbc = DbHelper.DbContext();
                var bll = new InfoTableBLL(dbc);
                if (bll.IsExists(tableName))
                {
                    dbc.SetDbParamter("id", id);
                    clicks = (int?) DbDataBasicMethod.GetField(dbc, tableName, "clicks", "id =@id") ?? 0;
                }
            }
            return clicks.ToString();
        }

        [HttpPost]
        [ValidateInput(false)]
        [InfoData.CheckSubmitPermissions]
        public JsonResult Add(FormCollection form)
        {
            var ctx = new MvcControllerContext();
            ctx.CurrentUser = ViewBag.CurrentUser;
            ctx.From = FromEnum.Anonymity;
            // From starts as Anonymity. The administrator check runs first, so an administrator
            // with a positive Uid is still Admin, and a user with Uid 0 stays Anonymity.
            if (ctx.CurrentUser != null)
            {
                if (ctx.CurrentUser.IsAdministrator)
                {
                    ctx.From = FromEnum.Admin;
                }
                else if (ctx.CurrentUser.Uid > 0)
                {
                    ctx.From = FromEnum.User;
                }
            }
            ctx.Table = Request.QueryString["table"];
            ctx.IncludeCustomField = true;
            ctx.IncludeAttachments = true;
            ctx.TableType = TableTypeEnum.DataTable;
            ctx.Data = form;
            var state = (int) ViewBag.DefaultState;
            // For example, DefaultState 0 overwrites any posted State with "0" and adds the client
            // IP. A value of -10 or lower leaves the posted State as it is and adds no _ip.
            if (state > -10)
            {
                if (ctx.Data.AllKeys.Contains("State"))
                {
                    // NameValueCollection.Add appends to an existing key, so the posted value is
                    // removed first to keep a single State.
                    ctx.Data.Remove("State");
                }
                ctx.Data.Add("State", state.ToString());
                ctx.Data.Add("_ip", StringHelper.GetClientIP());
            }
            var tipsInfo = new TipsInfo();
            var bll = new AddBLL();
            tipsInfo = bll.Add(ctx);
            //成功
            if (tipsInfo.State == 1)
            {
                //清空验证码
                var codeBll = new VerificationCodeBLL();
                codeBll.Remove();
            }
            return Json(tipsInfo);
        }
    }
}
