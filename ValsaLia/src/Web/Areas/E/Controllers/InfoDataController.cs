/*
 * Counts views of info records and accepts new info submissions. AddClicks raises and rereads a
 * record's click count, and GetClicks only reads it; both answer with plain text. Add builds an
 * MvcControllerContext from the current user and the form, then passes it to AddBLL. After a
 * successful submission, Add clears the stored verification code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils.ORM;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class InfoDataController:BaseController
    {
        


        [HttpPost]
        public string AddClicks(FormCollection form) {
            int clicks = 0;
            string tableName =form["table"];
            int columnId = StringHelper.Format<int>(form["columnId"]);
            DataBaseContext dbContext= DbHelper.DbContext();
          
            // When columnId is above zero, the table comes from the column's info table and the
            // posted table name is ignored.
            if (columnId > 0)
            {
                ColumnBLL objColumnBLL = new ColumnBLL(dbContext);
                tableName = objColumnBLL.GetInfoTable(columnId);
            }

            int infoDataId = StringHelper.Format<int>(form["id"]);
            // With no table name or no id above zero, nothing runs and "0" is returned.
            if (!string.IsNullOrEmpty(tableName) && infoDataId > 0)
            {
                InfoTableBLL infoTableBLL = new InfoTableBLL(dbContext);
                if (infoTableBLL.IsExists(tableName))
                {
                    // This using block disposes the same context created above, so the context
                    // must not be used after the block.
                    using (DataBaseContext db = dbContext)
                    {
                        string sql = "update [" + tableName + "] set clicks=clicks+1 where id=@id";
                        dbContext.SetDbParamter("id", infoDataId);
                        DbDataBasicMethod.Execute(dbContext,sql);
                        dbContext.SetDbParamter("id", infoDataId);
                        object objClicks= DbDataBasicMethod.GetField(dbContext,tableName, "clicks", "id =@id");
                        // A missing row gives null, which counts as 0. For example, a row holding
                        // 7 becomes 8 and "8" is returned.
                        if (objClicks == null) { 
                            objClicks = 0;
                        }
                        clicks = (int)objClicks;
                    }
                }
            }
            return clicks.ToString();
        }




        [HttpGet]
        public string GetClicks()
        {
            int clicks = 0;
            string tableName = Request.QueryString["table"];
            int infoDataId = StringHelper.Format<int>(Request.QueryString["id"]);
            // Unlike AddClicks, the table comes only from the query string, and a null field
            // becomes 0 through the ?? operator.
            if (!string.IsNullOrEmpty(tableName) && infoDataId > 0)
            {

                DataBaseContext dbContext = DbHelper.DbContext();
               
                InfoTableBLL objInfoTableBLL = new InfoTableBLL(dbContext);
                if (objInfoTableBLL.IsExists(tableName))
                {
                    dbContext.SetDbParamter("id", infoDataId);
                    clicks = (int)(DbDataBasicMethod.GetField(dbContext, tableName, "clicks", "id =@id") ?? 0);
                }

            }
            return clicks.ToString();
        }

      


        [ValidateInput(false)]
        [HttpPost]
        [InfoData.CheckSubmitPermissions]
        public JsonResult Add(FormCollection form)
        {
            MvcControllerContext context = new MvcControllerContext();
            context.CurrentUser = ViewBag.CurrentUser;
            context.From= FromEnum.E;
            // From stays E for anonymous users. Administrators become E_ADMINISTRATOR, and other
            // users with a Uid above 0 become MEMBER. A non-administrator with Uid 0 stays E.
            if (context.CurrentUser != null)
            {
                if (context.CurrentUser.IsAdministrator)
                {
                    context.From= FromEnum.E_ADMINISTRATOR;
                }
                else if (context.CurrentUser.Uid > 0)
                {
                    context.From = FromEnum.MEMBER;
                }
            }
            context.Table=Request.QueryString["table"];
            context.IncludeCustomField = true;
            context.IncludeAttachments = true;
            context.TableType = TableTypeEnum.INFO_TABLE;
            context.Data = form;
            int defaultState = ViewBag.DefaultState;

            // Above -10, any posted State is replaced by the default, and the client IP is added
            // as _ip. At -10 or below, the posted State is kept and no _ip is added.
            if (defaultState > -10)
            {
                if (context.Data.AllKeys.Contains("State")) {
                    context.Data.Remove("State");
                }
                context.Data.Add("State", defaultState.ToString());
                context.Data.Add("_ip", StringHelper.GetClientIP());
            }
         
            TipsInfo tip = new TipsInfo();
            AddBLL infoBLL = new AddBLL();
            tip = infoBLL.Add(context);
            //清除验证码
            if (tip.State == 1)
            {
                VerificationCodeBLL vredificationBLL = new VerificationCodeBLL();
                vredificationBLL.Remove();
            }
            return Json(tip);
        }

    }
}
