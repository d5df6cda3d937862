/*
 * Handles adding, editing and deleting records in sub-tables linked to a parent data set, plus a
 * helper that builds a list filter. Each write endpoint fills an MvcControllerContext with the
 * table name, form data and TableTypeEnum.SubTable. It then runs AddBLL, EditBLL or DeleteBLL
 * between TransactionBegin and TransactionCommit on the context's DbContext, which the using block
 * disposes. InitListCondition instead writes a parameterised SQL condition into a context supplied
 * by the caller. It adds a clause only for each filter value that passes its StringHelper check.
 */
using System;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using System.Collections.Specialized;
using ValsaLia.Common;

namespace ValsaLia.Web.WebApi
{
    /// <summary>
    /// 附属信息Api，包括与数据集（pa_$dataSetGuid）关联的子模型数据
    /// </summary>
    public class SubDataApi
    {
        internal static void InitListCondition(MvcControllerContext mvcContext)
        {
            NameValueCollection queryData = mvcContext.Data;
            // State defaults to 1 when the parameter is absent or not a valid short.
            short state = 1;
            if (StringHelper.IsShort(queryData["state"]))
            {
                state = StringHelper.Format<short>(queryData["state"]);
            }
            string sqlCondition = "state=@state";
            // Values go in as bound parameters and only fixed column names are concatenated into
            // the text, so each parameter name must match its @ placeholder.
            mvcContext.DbContext.AddDbParamter("state", state, -1);
            if (StringHelper.IsInt(queryData["uid"]))
            {
                int uid = StringHelper.Format<int>(queryData["uid"]);
                mvcContext.DbContext.AddDbParamter("uid", uid, -1);
                sqlCondition += " and uid=@uid";
            }
            // The username filter is added only when IsUserName accepts the value, and a rejected
            // value is dropped without any error.
            if (StringHelper.IsUserName(queryData["username"]))
            {
                string userName = queryData["username"];
                mvcContext.DbContext.AddDbParamter("userName", userName, -1);
                sqlCondition += " and userName=@userName";
            }
            if (StringHelper.IsInt(queryData["parentId"]))
            {
                int parentId = StringHelper.Format<int>(queryData["parentId"]);
                mvcContext.DbContext.AddDbParamter("parentId", parentId, -1);
                sqlCondition += " and parentId=@parentId";
            }
            // The built condition replaces any SqlCondition already on the context.
            mvcContext.SqlCondition = sqlCondition;
        }

        [WebApi("SubData.Add","post",true,"添加附属信息数据，必传参数：Table,ParentId,ParentGuid")]
        public static string SubDataAdd(System.Web.HttpRequestBase requestBase)
        {
            // Unvalidated.Form supplies the posted values without ASP.NET request validation being
            // applied when they are read.
            var formData = new FormCollection(requestBase.Unvalidated.Form);
            MvcControllerContext mvcContext = new MvcControllerContext(null);
            mvcContext.IncludeCustomField = true;
            mvcContext.IncludeAttachments = true;
            mvcContext.TableType = TableTypeEnum.SubTable;
            mvcContext.Table = formData["table"];
            mvcContext.Data = formData;
            // The current user is resolved from the posted form through the context's DbContext
            // before the transaction opens.
            mvcContext.CurrentUser = new MemberBLL(mvcContext.DbContext).GetUser(formData);
            // Runs after Table and Data are assigned, with the request passed along.
            CommonDatadApi.SetFromEnum(mvcContext, requestBase);
            using (var dbContext = mvcContext.DbContext)
            {
                // Commits only when AddBLL reports State 1; otherwise the using block disposes the
                // context with no commit having run.
                dbContext.TransactionBegin();
                var result = new AddBLL().Add(mvcContext);
                if (result.State == 1)
                {
                    dbContext.TransactionCommit();
                }
                return JsonHelper.JsonParse(result);
            }
        }


        [WebApi("SubData.Edit","post",true,"修改附属信息，必传参数：Table,Id,ParentId,ParentGuid")]
        public static string SubDataEdit(System.Web.HttpRequestBase requestBase)
        {
            var formData = new FormCollection(requestBase.Unvalidated.Form);
            MvcControllerContext mvcContext = new MvcControllerContext(null);
            mvcContext.IncludeCustomField = true;
            mvcContext.IncludeAttachments = true;
            mvcContext.TableType = TableTypeEnum.SubTable;

            mvcContext.Table = formData["table"];
            mvcContext.Data = formData;
            mvcContext.CurrentUser = new MemberBLL(mvcContext.DbContext).GetUser(formData);
            CommonDatadApi.SetFromEnum(mvcContext, requestBase);
            EditBLL service = new EditBLL();
            using (var dbContext = mvcContext.DbContext)
            {
                // Commits after Edit returns, whatever State the result carries.
                dbContext.TransactionBegin();
                var result = service.Edit(mvcContext);
                dbContext.TransactionCommit();
                return JsonHelper.JsonParse(result);
            }
        }



        [WebApi("SubData.Delete","post",true,"删除附属信息，必传参数：Table,Id")]
        public static string SubDataDelete(System.Web.HttpRequestBase requestBase)
        {
            // Reads the ordinary Form collection rather than the Unvalidated one used by add and
            // edit.
            var formData = new FormCollection(requestBase.Form);
            var table = formData["table"];
            var id = StringHelper.Format<Int32>(formData["id"]);
            TipsInfo tsp = new TipsInfo();
            // Rejects an empty table name or a non-positive id before any database work, returning
            // State 0 through CommonDatadApi.Json.
            if (!StringHelper.IsStr(table) || id <= 0)
            {
                tsp.State = 0;
                tsp.Msg = "参数错误";
                return CommonDatadApi.Json(tsp);
            }
            // Unlike add and edit, no CurrentUser is assigned and SetFromEnum is not called before
            // the delete.
            MvcControllerContext mvcContext = new MvcControllerContext(null);
            mvcContext.Data = formData;
            mvcContext.Table = table;
            mvcContext.IncludeCustomField = true;
            mvcContext.IncludeAttachments = true;
            mvcContext.TableType = TableTypeEnum.SubTable;
            DeleteBLL bll = new DeleteBLL();
            using (var dbContext = mvcContext.DbContext)
            {
                dbContext.TransactionBegin();
                var result = bll.Delete(mvcContext);
                dbContext.TransactionCommit();
                return JsonHelper.JsonParse(result);
            }
        }


       
    }
}
