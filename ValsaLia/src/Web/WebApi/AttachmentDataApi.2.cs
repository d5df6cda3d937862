/*
 * Web API handlers for attachment tables and the attachment rows in them. Each handler reads
 * request values and looks up the attachment table name for a parent table through
 * AttachmentTableBLL. Row work then goes to an AttachmentDataBLL built from that name and the same
 * DbContext. The GET handlers return null when input is rejected. The state-changing handlers
 * return a TipsInfo with State 0 and a message instead. Field names and field lists from the
 * request are checked by regular expression before they are used.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace ValsaLia.Web.WebApi
{
    public class AttachmentDataApi
    {

        /// <summary>
        /// Returns null after logging when parentTable is missing. Otherwise it creates the table
        /// and returns its name. An empty remark is passed on unchanged.
        /// </summary>
        [WebApi("AttachmentTable.Create", "post", true, "通过parentTable、remark参数创建附件表,并返回新创建的附件表名")]
        static public string CreateAttachmentTable(HttpRequestBase requestBase)
        {
            string parentTable = requestBase.Form["parentTable"];
            string remark = requestBase.Form["remark"];
            if (string.IsNullOrEmpty(parentTable))
            {
                Common.LogHelper.SaveLog(WebLogTypeEnum.错误, "AttachmentTable.Create接口请求中的parentTable参数未定义!");
                return null;
            }
            var attachmentTableBLL = new AttachmentTableBLL(Common.DbHelper.DbContext());
            attachmentTableBLL.CreateAttachmentTable(parentTable, remark);
            // The name is read back from the parent table, and the result of the create call is
            // not used.
            return attachmentTableBLL.GetNameByParentTable(parentTable);
        }

        [WebApi("AttachmentTable.Get", "get", true, "通过parentTable参数获取附件表")]
        static public string GetAttachmentTable(HttpRequestBase requestBase)
        {
            // parentTable is not checked here, so a missing or unknown value goes straight to the
            // lookup. The lookup's result, null included, is returned as is.
            string parentTable = requestBase.QueryString["parentTable"];
            var attachmentTableBLL = new AttachmentTableBLL(Common.DbHelper.DbContext());
            return attachmentTableBLL.GetNameByParentTable(parentTable);
        }

        [WebApi("AttachmentTable.Remove", "post", true, "根据parentTable参数移除附件表（仅改变状态为冗余状态）")]
        static public string RemoveAttachmentTable(HttpRequestBase requestBase)
        {
            string parentTable = requestBase.Form["parentTable"];
            var attachmentTableBLL = new AttachmentTableBLL(Common.DbHelper.DbContext());
            // Whatever TipsInfo the BLL builds is serialized and returned as the response.
            var TipsInfo = attachmentTableBLL.RemoveAttachmentTable(parentTable);
            return JsonHelper.JsonParse(TipsInfo);
        }

        [WebApi("AttachmentData.GetList", "get", true, "通过parentTable、parentField和parentId参数获取附件信息")]
        static public string GetAttachmentList(HttpRequestBase requestBase)
        {
            string parentTable = requestBase.QueryString["parentTable"];
            string parentField = requestBase.QueryString["parentField"];
            string fileListFields = requestBase.QueryString["fileListFields"];
            int parentId = StringHelper.Format<int>(requestBase.QueryString["parentId"]);
            var context = Common.DbHelper.DbContext();
            var attachmentTableBLL = new AttachmentTableBLL(context);
            var attachmentTableName = attachmentTableBLL.GetNameByParentTable(parentTable);
            AttachmentDataBLL attachmentDataBLL = null;
            // A parentId of 0 or an unknown parent table gives a null response rather than an
            // error payload.
            if (parentId == 0 || attachmentTableName == null)
            {
                return null;
            }
            // parentField is optional here. When given, it must be a single run of word characters
            // with optional brackets, so "FileId" and "[FileId]" pass but "a b" returns null.
            if (!string.IsNullOrEmpty(parentField) && !Regex.IsMatch(parentField, @"^\[?\w+\]?$"))
            {
                return null;
            }
            // Any failure while building the data BLL for the resolved table name is turned into a
            // null response.
            try
            {
                attachmentDataBLL = new AttachmentDataBLL(attachmentTableName, context);
            }
            catch
            {
                return null;
            }

            // An empty list selects every column with "*". Otherwise only word characters,
            // brackets, commas and whitespace are allowed. Domain is appended when it is not
            // listed, because the loop below needs it: "Path,Name" becomes "Path,Name,Domain".
            if (string.IsNullOrEmpty(fileListFields))
            {
                fileListFields = "*";
            }
            else if (!Regex.IsMatch(fileListFields, @"^[\w\[\],\s]+$"))
            {
                return null;
            }
            else if (!fileListFields.ToLower().Split(',').Contains("domain") && !fileListFields.ToLower().Split(',').Contains("[domain]"))
            {
                fileListFields = string.Join(",", fileListFields) + ",Domain";
            }
            // Rows come back ordered by xuhao ascending.
            var dataList = attachmentDataBLL.GetDataList(parentField, parentId, fileListFields, "xuhao asc");
            // Each row is used as a string-keyed dictionary and changed in place before
            // serialization. With Domain "files" and Path "/a.png", Path becomes "files/a.png".
            // Rows with an empty Domain are left unchanged.
            foreach (dynamic data in dataList)
            {
                IDictionary<string, dynamic> dataItem = data;
                string domain = dataItem["Domain"];
                if (!string.IsNullOrEmpty(domain))
                {
                    if (dataItem.ContainsKey("Path"))
                    {
                        string path = dataItem["Path"];
                        dataItem["Path"] = domain + path;
                    }
                    // Thumbnail may not be among the selected columns, so its absence reads as
                    // null and it is only prefixed when non-empty.
                    string thumbnail = dataItem.ContainsKey("Thumbnail") ? dataItem["Thumbnail"] : null;
                    if (!string.IsNullOrEmpty(thumbnail))
                    {
                        dataItem["Thumbnail"] = domain + thumbnail;
                    }

                }
            }
            return JsonHelper.JsonParse(dataList);
        }

        /// <summary>
        /// Reads the form through Unvalidated, so markup in content does not trip ASP.NET request
        /// validation, and then URL-decodes content. The UserToken cookie is used first, with the
        /// header as a fallback.
        /// </summary>
        [WebApi("AttachmentData.UpdateState", "post", true, "添加和修改时通过parentTable、parentField、parentId、content（前端附件表单的内容）和UserToken(header参数）参数更新附件状态")]
        static public string UpdateAttachmentState(HttpRequestBase requestBase)
        {
            var TipsInfo = new TipsInfo();
            var form = requestBase.Unvalidated;
            string parentTable = form["parentTable"];
            string parentField = form["parentField"];
            string content = form["content"];
            content = HttpUtility.UrlDecode(content);
            int parentId = StringHelper.Format<int>(form["parentId"]);
            string userToken = requestBase.Cookies["UserToken"]?.Value;
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = requestBase.Headers["UserToken"];
            }
            // The user lookup and the attachment work each use their own DbContext.
            var loginingBLL = new LoginingUserBLL(Common.DbHelper.DbContext());
            CurrentUser user = loginingBLL.GetUserByToken(userToken);
            var context = Common.DbHelper.DbContext();
            var attachmentTableBLL = new AttachmentTableBLL(context);
            var attachmentTableName = attachmentTableBLL.GetNameByParentTable(parentTable);
            // Checks run in the order table, field, id, and the first failure returns its message.
            if (attachmentTableName == null)
            {
                TipsInfo.State = 0;
                TipsInfo.Msg = "未找对对应的附件表，请检测是否添加了和tableName参数对应的附件表";
                return JsonHelper.JsonParse(TipsInfo);
            }
            // Unlike GetList, parentField is required here.
            if (string.IsNullOrEmpty(parentField) || !Regex.IsMatch(parentField, @"^\[?\w+\]?$"))
            {
                TipsInfo.State = 0;
                TipsInfo.Msg = "fieldName参数有误";
                return JsonHelper.JsonParse(TipsInfo);
            }
            if (parentId == 0)
            {
                TipsInfo.State = 0;
                TipsInfo.Msg = "parentId参数有误";
                return JsonHelper.JsonParse(TipsInfo);
            }
            var attachmentDataBLL = new AttachmentDataBLL(attachmentTableName, context);
            attachmentDataBLL.UpdateState(user, parentField, content, parentId);
            // On success the TipsInfo is returned as constructed, without setting State or Msg.
            return JsonHelper.JsonParse(TipsInfo);
        }

        /// <summary>
        /// Marks every attachment row for parentId with state -1 instead of removing it. A zero
        /// parentId or an unknown parent table returns State 0 with a message.
        /// </summary>
        [WebApi("AttachmentData.Delete", "post", true, "删除主表时，同步逻辑上删除附件(state改为-1)，需传递parentTable和parentId参数")]
        static public string DeleteAttachment(HttpRequestBase requestBase)
        {
            var TipsInfo = new TipsInfo();
            string parentTable = requestBase.Form["parentTable"];
            int parentId = StringHelper.Format<int>(requestBase.Form["parentId"]);
            var context = Common.DbHelper.DbContext();
            var attachmentTableBLL = new AttachmentTableBLL(context);
            var attachmentTableName = attachmentTableBLL.GetNameByParentTable(parentTable);
            if (attachmentTableName == null)
            {
                TipsInfo.State = 0;
                TipsInfo.Msg = "未找对对应的附件表，请检测是否添加了和tableName参数对应的附件表";
                return JsonHelper.JsonParse(TipsInfo);
            }
            if (parentId == 0)
            {
                TipsInfo.State = 0;
                TipsInfo.Msg = "parentId参数有误";
                return JsonHelper.JsonParse(TipsInfo);
            }
            var attachmentDataBLL = new AttachmentDataBLL(attachmentTableName, context);
            attachmentDataBLL.UpdateStateByParentId(parentId, -1);
            return JsonHelper.JsonParse(TipsInfo);
        }


    }
}
