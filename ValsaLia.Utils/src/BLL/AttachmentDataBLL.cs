/*
 * Loads and updates attachment data for ORM-mapped models by sending name/value requests through
 * WebApiHelper instead of querying the database directly. The DbSet's mapping list supplies the
 * fields flagged as attachment-mapped, and those fields drive every call.
 * SetAttachmentListProperty fetches each field's file list through the remote
 * "AttachmentData.GetList" method and writes it into the model. UpdateAttachmentState posts each
 * field's string content with the detail id to "AttachmentData.UpdateState". DeleteAttachment
 * removes a parent row's attachments by table and id. Each request builds its own dictionary and
 * WebApiHelper, so calls share no state.
 */
using ValsaLia.Utils.ORM;
using ValsaLia.Utils.ORM.PropertyDescriptor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace ValsaLia.Utils.BLL
{
    /// <summary>
    /// 附件数据维护类
    /// </summary>
    public class AttachmentDataBLL
    {
        /// <summary>
        /// 设置单个附件信息
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dbSet"></param>
        /// <param name="tModel"></param>
        /// <param name="id"></param>
        /// <param name="isDetail"></param>
        public static void SetAttachmentListProperty<T>(DbSet<T> dbSet, T tModel, int id, bool isDetail = true) where T : class, new()
        {
            // The filter is lazy, so Count() runs it once here and the foreach runs it again after
            // the load-flag filter is added.
            IEnumerable<ModelFieldMapped> attachMappedFieldList = dbSet.ModelFieldMappingList.Where(c => c.IsAttachmentMapped);
            if (attachMappedFieldList.Count() == 0)
            {
                return;
            }
            // An id of zero or below returns before any request is sent, and the model's file-list
            // properties are left as they were.
            if (id <= 0)
            {
                return;
            }
            string parentTable = dbSet.TableName;
            // isDetail chooses the load flag a field must have: DetailSyncLoad for a detail view,
            // ListSyncLoad for a list view. A field with neither flag set is skipped.
            if (isDetail)
            {
                attachMappedFieldList = attachMappedFieldList.Where(c => c.AttachmentMappedDescriptor.DetailSyncLoad);
            }
            else
            {
                attachMappedFieldList = attachMappedFieldList.Where(c => c.AttachmentMappedDescriptor.ListSyncLoad);
            }
            foreach (var item in attachMappedFieldList)
            {
                if (item.AttachmentMappedDescriptor.FileListPropertyInfo != null)
                {
                    var fileListPropertyInfo = item.AttachmentMappedDescriptor.FileListPropertyInfo;
                    if (fileListPropertyInfo != null)
                    {
                        // This sends one GET per remaining field. AttachmentFileListField is
                        // passed as fileListFields, which selects the columns returned for each
                        // file.
                        var fileListModelList = GetAttachmentList(parentTable, item.AttachmentMappedDescriptor.AttachmentFieldName, id
                            , item.AttachmentMappedDescriptor.AttachmentFileListField);
                        // The property receives an IEnumerable<dynamic>. An empty or unparseable
                        // reply from GetAttachmentList arrives here as an empty list.
                        fileListPropertyInfo.SetValue(tModel, fileListModelList, null);
                    }
                }
            }
        }

        /// <summary>
        /// Posts one state update per attachment-mapped field and returns the first reply whose
        /// State equals TipsState.Error. Otherwise it returns the last reply, or a new TipsInfo
        /// when no field is mapped. Unlike SetAttachmentListProperty, it applies no load-flag
        /// filter and no id check.
        /// </summary>
        public static TipsInfo UpdateAttachmentState<T>(DbSet<T> dbSet, T tModel, int detailId) where T : class, new()
        {
            string modelTypeName = dbSet.ModelType.Name;
            var attachMappedFieldList = dbSet.ModelFieldMappingList.Where(c => c.IsAttachmentMapped);
            TipsInfo tip = new TipsInfo();
            if (attachMappedFieldList.Count() == 0)
            {
                return tip;
            }
            string parentTable = dbSet.TableName;
            foreach (var item in attachMappedFieldList)
            {
                string parentField = item.AttachmentMappedDescriptor.AttachmentFieldName;
                PropertyInfo fieldPropertyInfo = item.PropertyInfo;
                // The mapped property's value is cast to string and sent as the request's content.
                string fieldContent = (string)fieldPropertyInfo.GetValue(tModel, null);
                if (fieldPropertyInfo != null)
                {
                    tip = SendUpdateAttachmentStateRequest(parentTable, parentField, fieldContent, detailId);
                    if (tip.State == (int)TipsState.Error)
                    {
                        return tip;
                    }
                }
            }
            return tip;
        }
        /// <summary>
        /// 删除附件信息
        /// </summary>
        /// <param name="parentTable">父级别表名</param>
        /// <param name="parentId">父级表ID</param>
        /// <returns></returns>
        public static TipsInfo DeleteAttachment(string parentTable, int parentId)
        {
            Dictionary<string, string> fieldData = new Dictionary<string, string>();
            WebApiHelper webApiHelper = new WebApiHelper();
            fieldData.Add("method", "AttachmentData.Delete");
            fieldData.Add("parentTable", parentTable);
            fieldData.Add("parentId", parentId.ToString());
            // The POST reply is deserialized directly into TipsInfo. Nothing here catches
            // exceptions from Post or from parsing, so they reach the caller, whereas
            // GetAttachmentList catches them.
            return JsonHelper.DeserializeObject<TipsInfo>(webApiHelper.Post(fieldData));
        }
        /// <summary>
        /// 接口请求，先修改附件表状态后在调用update
        /// </summary>
        /// <param name="parentTable"></param>
        /// <param name="parentField"></param>
        /// <param name="fieldContent"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private static TipsInfo SendUpdateAttachmentStateRequest(string parentTable, string parentField, string fieldContent, int id)
        {
            Dictionary<string, string> fieldData = new Dictionary<string, string>();
            WebApiHelper webApiHelper = new WebApiHelper();
            fieldData.Add("method", "AttachmentData.UpdateState");
            fieldData.Add("parentTable", parentTable);
            fieldData.Add("parentField", parentField);
            fieldData.Add("parentId", id.ToString());
            fieldData.Add("content", fieldContent);
            return JsonHelper.DeserializeObject<TipsInfo>(webApiHelper.Post(fieldData));
        }
        /// <summary>
        /// 获取附件列表
        /// </summary>
        /// <param name="parentTable"></param>
        /// <param name="parentField"></param>
        /// <param name="parentId"></param>
        /// <param name="fileListFields"></param>
        /// <returns></returns>
        private static IEnumerable<dynamic> GetAttachmentList(string parentTable, string parentField, int parentId, string fileListFields = "*")
        {
            WebApiHelper webApiHelper = new WebApiHelper();
            Dictionary<string, string> fieldData = new Dictionary<string, string>();
            fieldData.Add("method", "AttachmentData.GetList");
            fieldData.Add("parentTable", parentTable);
            fieldData.Add("parentField", parentField);
            fieldData.Add("fileListFields", fileListFields);
            fieldData.Add("parentId", StringHelper.Format<string>(parentId, ""));
            IEnumerable<dynamic> attachmentModelList = new List<dynamic>();
            // Reading uses GET, while state changes and deletion use Post.
            string result = webApiHelper.Get(fieldData);
            if (string.IsNullOrEmpty(result))
            {
                return attachmentModelList;
            }
            // Any parsing exception is caught and the empty list is returned, so a malformed reply
            // looks the same as a parent with no attachments.
            try
            {
                attachmentModelList = JsonHelper.DeserializeObject<List<dynamic>>(result);
            }
            catch (Exception)
            {
                return attachmentModelList;
            }
            return attachmentModelList;
        }
    }
}
