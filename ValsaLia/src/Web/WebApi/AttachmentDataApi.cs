/*
 * Exposes HTTP endpoints, registered through the WebApi attribute, that manage attachment tables
 * and the attachment rows tied to a parent table's records. Each handler builds its own database
 * context and uses AttachmentTableBLL to turn the caller's parentTable value into an attachment
 * table name. The data handlers then pass that name to AttachmentDataBLL for reading, updating or
 * logically deleting rows. Handlers return a JSON string, a bare table name, or null when input
 * checks fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Dynamic;

namespace ValsaLia.Web.WebApi
{
    /// <summary>
    /// 附件中间数据表API
    /// </summary>
    public class AttachmentDataApi
    {

        /// <summary>
        /// Creates the attachment table first and then reads its name back by parent table, so the
        /// response is whatever name AttachmentTableBLL registered rather than a value built here.
        /// </summary>
        [WebApi("AttachmentTable.Create", "post", true, "通过parentTable、remark参数创建附件表,并返回新创建的附件表名")]
        public static string CreateAttachmentTable(HttpRequestBase requestBase)
        {
            string table = requestBase.Form["parentTable"];
            string remark = requestBase.Form["remark"];
            // A missing parentTable is logged and answered with null before any database context
            // is created.
            if (string.IsNullOrEmpty(table))
            {
                LogHelper.SaveLog(WebLogTypeEnum.错误日志, "AttachmentTable.Create接口请求中的parentTable参数未定义!");
                return null;
            }

            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(DbHelper.DbContext());
            attachmentTableBLL.CreateAttachmentTable(table, remark);

            return attachmentTableBLL.GetNameByParentTable(table);
        }

        /// <summary>
        /// Does no input check here; an unknown or empty parentTable yields whatever
        /// GetNameByParentTable returns for it, which the other handlers treat as null.
        /// </summary>
        [WebApi("AttachmentTable.Get", "get", true, "通过parentTable参数获取附件表")]
        public static string GetAttachmentTable(HttpRequestBase requestBase)
        {
            string table = requestBase.QueryString["parentTable"];
            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(DbHelper.DbContext());

            return attachmentTableBLL.GetNameByParentTable(table);
        }
        /// <summary>
        /// The TipsInfo from the BLL is serialized as is, so the caller sees its State and Msg
        /// unchanged.
        /// </summary>
        [WebApi("AttachmentTable.Remove", "post", true, "根据parentTable参数移除附件表（仅改变状态为冗余状态）")]
        public static string RemoveAttachmentTable(HttpRequestBase requestBase)
        {
            string table = requestBase.Form["parentTable"];
            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(DbHelper.DbContext());
            TipsInfo result = attachmentTableBLL.RemoveAttachmentTable(table);
            return JsonHelper.JsonParse(result);
        }

        /// <summary>
        /// Returns the attachment rows for one parent record ordered by xuhao, or null on any
        /// failed check, including a missing attachment table or a constructor exception.
        /// </summary>
        [WebApi("AttachmentData.GetList", "get", true, "通过parentTable、parentField和parentId参数获取附件信息")]
        public static string GetAttachmentList(HttpRequestBase requestBase)
        {
            string table = requestBase.QueryString["parentTable"];
            string fieldName = requestBase.QueryString["parentField"];
            string fields = requestBase.QueryString["fileListFields"];
            int parentId = StringHelper.Format<int>(requestBase.QueryString["parentId"]);
            DataBaseContext dbContext = DbHelper.DbContext();
            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(dbContext);
            string attachmentTableName = attachmentTableBLL.GetNameByParentTable(table);

            if (parentId == 0 || attachmentTableName == null)
            {
                return null;
            }
            AttachmentDataBLL attachmentDataBLL = null;
            try
            {
                attachmentDataBLL = new AttachmentDataBLL(attachmentTableName, dbContext);
            }
            catch (Exception)
            {
                return null;
            }
            // parentField is optional, but when present it must contain only word characters and
            // square brackets, such as Photo or [Photo].
            if (!string.IsNullOrEmpty(fieldName) && !Regex.IsMatch(fieldName, @"^[\w\[\]]+$"))
            {
                return null;
            }
            // An empty field list selects all columns, which includes Domain for the URL rewrite
            // below.
            if (fields == null || fields == "")
            {
                fields = "*";
            }
            else
            {
                if (!Regex.IsMatch(fields, @"^[\w\[\]\s,\*]+$"))
                {
                    return null;
                }
                // Domain is appended when it is not already listed, because the loop below reads
                // it from every row. For example, "Name,Path" becomes "Name,Path,Domain". The
                // comparison lower-cases the list and splits it on commas without trimming, so "
                // Domain" after a space does not count as a match.
                if (!(fields.ToLower().Split(',').Contains("domain") || fields.ToLower().Split(',').Contains("[domain]")))
                {
                    fields = String.Join(",", fields) + ",Domain";
                }
            }
            var list = attachmentDataBLL.GetDataList(fieldName, parentId, fields, "xuhao asc"); 

            // Each row is treated as a string-keyed dictionary. When Domain is non-empty, it is
            // prefixed onto Path and onto a non-empty Thumbnail. For example, Domain "D" and Path
            // "/a.png" give "D/a.png".
            foreach (dynamic item in list)
            {
                IDictionary<string, dynamic> dic = (IDictionary<string, dynamic>)item;
                string domain = dic["Domain"];
                if (!string.IsNullOrEmpty(domain))
                {
                    if (dic.ContainsKey("Path"))
                    {
                        string path = dic["Path"];
                        dic["Path"] = domain + path;
                    }
                    string thumbnail = dic.ContainsKey("Thumbnail") ? dic["Thumbnail"] : null;
                    if (!string.IsNullOrEmpty(thumbnail))
                    {
                        dic["Thumbnail"] = domain + thumbnail;
                    }
                }
            }


            return JsonHelper.JsonParse(list);
        }
        /// <summary>
        /// Reads the fields through Unvalidated, so ASP.NET request validation does not reject form
        /// content that contains markup.
        /// </summary>
        [WebApi("AttachmentData.UpdateState", "post", true, "添加和修改时通过parentTable、parentField、parentId、content（前端附件表单的内容）和UserToken(header参数）参数更新附件状态")]
        public static string UpdateAttachmentState(HttpRequestBase requestBase)
        {
            TipsInfo tipsInfo = new TipsInfo();
            System.Web.UnvalidatedRequestValuesBase form = requestBase.Unvalidated;
            string parentTable = form["parentTable"];
            string parentField = form["parentField"];
            string content = form["content"];
            //解码
            content = System.Web.HttpUtility.UrlDecode(content);
            int parentId = StringHelper.Format<int>(form["parentId"]);
            // The cookie token takes precedence, and the UserToken header is used only when the
            // cookie is missing or empty.
            string userToken = requestBase.Cookies["UserToken"]?.Value;
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = requestBase.Headers["UserToken"];
            }
            LoginingUserBLL loginingUserBLL = new LoginingUserBLL(DbHelper.DbContext());
            CurrentUser user = loginingUserBLL.GetUserByToken(userToken);
            DataBaseContext dbContext = DbHelper.DbContext();
            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(dbContext);
            string attachmentTableName = attachmentTableBLL.GetNameByParentTable(parentTable);
            // The checks run in a fixed order, table, then field, then parentId, and the first one
            // that fails returns State 0 with its message.
            if (attachmentTableName == null)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "未找对对应的附件表，请检测是否添加了和tableName参数对应的附件表";
                return JsonHelper.JsonParse(tipsInfo);
            }
            // Unlike GetAttachmentList, this handler requires parentField and rejects an empty
            // value.
            if (string.IsNullOrEmpty(parentField) || !Regex.IsMatch(parentField, @"^[\w\[\]]+$"))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "fieldName参数有误";
                return JsonHelper.JsonParse(tipsInfo);
            }
            if (parentId == 0)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "parentId参数有误";
                return JsonHelper.JsonParse(tipsInfo);
            }
            AttachmentDataBLL attachmentDataBLL = new AttachmentDataBLL(attachmentTableName, dbContext);

            attachmentDataBLL.UpdateState(user, parentField, content, parentId);
            // On success this returns the default TipsInfo created at the start, without a result
            // from UpdateState.
            return JsonHelper.JsonParse(tipsInfo);
        }

        /// <summary>
        /// Performs a logical delete by setting state to -1 on every row for the parent id; no rows
        /// are removed.
        /// </summary>
        [WebApi("AttachmentData.Delete", "post", true, "删除主表时，同步逻辑上删除附件(state改为-1)，需传递parentTable和parentId参数")]
        public static string DeleteAttachment(HttpRequestBase requestBase)
        {
            TipsInfo tipsInfo = new TipsInfo();
            string parentTable = requestBase.Form["parentTable"];
            int parentId = StringHelper.Format<int>(requestBase.Form["parentId"]);
            DataBaseContext dbContext = DbHelper.DbContext();
            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(dbContext);
            string attachmentTableName = attachmentTableBLL.GetNameByParentTable(parentTable);
            if (attachmentTableName == null)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "未找对对应的附件表，请检测是否添加了和tableName参数对应的附件表";
                return JsonHelper.JsonParse(tipsInfo);
            }
            // A parentId of 0 is rejected, so a missing id cannot mark rows under parent 0 as
            // deleted.
            if (parentId == 0)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "parentId参数有误";
                return JsonHelper.JsonParse(tipsInfo);
            }
            AttachmentDataBLL attachmentDataBLL = new AttachmentDataBLL(attachmentTableName, dbContext);
            attachmentDataBLL.UpdateStateByParentId(parentId, -1);
            return JsonHelper.JsonParse(tipsInfo);
        }
    }
}
