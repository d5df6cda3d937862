/*
 * Updates an existing record and keeps its dependent data in step. Edit runs the CRUD checks and
 * lets EditDAL write the row. On success it adds child sub-data in "edit" mode and, when custom
 * fields are included, refreshes attachment states. The cache entry for the table and id is then
 * removed. AddBLL also calls UpdateAttachmentState after an insert.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class EditBLL
    {
        public TipsInfo Edit(MvcControllerContext context)
        {
            CheckCrudParamsBLL checkBLL = new CheckCrudParamsBLL(context);
            TipsInfo tipsInfo = context.TipsInfo;
            tipsInfo = checkBLL.CheckTableParams();
            tipsInfo = checkBLL.CheckIdParams();
            tipsInfo = checkBLL.CheckGuidParams();
            tipsInfo = checkBLL.CheckSubDataParams();
            if (tipsInfo.State == (int) TipsState.Error)
            {
                return tipsInfo;
            }
            EditDAL dal = new EditDAL();
            tipsInfo = dal.Edit(context);
            // DetailId and the returned Data take the posted id even when the write did not
            // succeed.
            context.DetailId = context.Data["id"].Format<int>();
            tipsInfo.Data = context.DetailId;
            if (tipsInfo.State == (int) TipsState.Success)
            {
                tipsInfo = SubDataBLL.AddAllChildSubData(context,context.DetailId, "edit");
                if (tipsInfo.State == (int)TipsState.Error)
                {
                    return tipsInfo;
                }
                if (context.IncludeCustomField)
                {
                    UpdateAttachmentState(context, context.DetailId);
                }
            }
            // This removal runs on every path that reaches the DAL, including a failed write.
            CacheHelper.Remove( context.Table,context.DetailId);
            return tipsInfo;
        }
        public void UpdateAttachmentState(MvcControllerContext context,int parentId)
        {
            // A record id is required because each attachment update is tied to parentId.
            if (parentId <= 0)
            {
                throw new Exception("无效的parentId参数！");
            }
            CurrentUser currentUser = context.CurrentUser;
            NameValueCollection dataNameValue = context.Data;
            string table = context.Table;
            AttachmentTableBLL attr = new AttachmentTableBLL(context.DbContext);
            // With no attachment table name for this table, the method does nothing.
            string valueTable = attr.GetNameByParentTable(table);
            if (valueTable != null)
            {
                FieldBLL fieldBLL = new FieldBLL(context.DbContext);
                AttachmentDataBLL attrData = new AttachmentDataBLL(valueTable,context.DbContext);
                HashSet<string> canUpdateFieldHash = fieldBLL.GetCanUpdateAttachemntFields(table,context.From,"edit");
                // The field names FieldBLL allows for edit are merged with the comma-separated
                // EntitiesAttachmentFields set by the caller. The HashSet drops duplicates, so
                // each field is updated once with its posted value.
                string[] canUpdateFields = EntitiesAttachmentFields.Split(',');
                foreach (string field in canUpdateFields)
                {
                    canUpdateFieldHash.Add(field);
                }
                foreach (string field in canUpdateFieldHash)
                {
                    if (field.IsStr() )
                    {
                        attrData.UpdateState(currentUser, field, dataNameValue[field], parentId);
                    }
                }
            }
        }

        public string EntitiesAttachmentFields { private get; set; } = "";
    }
}
