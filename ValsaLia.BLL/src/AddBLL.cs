/*
 * Creates a record from a controller context. The CRUD parameter checks run first, then AddDAL
 * inserts the row, and the new id drives the follow-up work. That id is stored on the context and
 * in the returned TipsInfo. Child sub-data is then added in "add" mode, and when custom fields are
 * included, the attachment and sub-table rows tied to the form's Guid are updated to the new
 * record.
 */
using System;
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class AddBLL
    {
        public TipsInfo Add(MvcControllerContext context)
        {
            DataBaseContext dbContext = context.DbContext;
            TipsInfo tipsInfo = context.TipsInfo;
            CheckCrudParamsBLL checkBLL = new CheckCrudParamsBLL(context);
            tipsInfo = checkBLL.CheckTableParams();
            tipsInfo = checkBLL.CheckGuidParams();
            tipsInfo = checkBLL.CheckSubDataParams();
            if (tipsInfo.State == (int) TipsState.Error)
            {
                return tipsInfo;
            }
            AddDAL dal = new AddDAL();
            int newId = dal.Add(context);
            context.DetailId = newId;
            tipsInfo.Data = newId;
            // A non-positive id from AddDAL means no row was added; State is set to 0 with a
            // failure message and the child steps below are skipped.
            if (newId <= 0)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "添加失败！";
            }
            if (newId > 0)
            {
                tipsInfo = SubDataBLL.AddAllChildSubData(context,newId,"add");
                if (tipsInfo.State == (int)TipsState.Error)
                {
                    return tipsInfo;
                }
                if (context.IncludeCustomField)
                {
                    string guid = context.Data["Guid"].Format<string>();
                    EditBLL editBLL = new EditBLL() { EntitiesAttachmentFields = this.EntitiesAttachmentFields };
                    editBLL.UpdateAttachmentState(context, newId);
                    SubTableBLL subTableBLL = new SubTableBLL(dbContext);
                    subTableBLL.UpdateSubTableDataState(context, newId, guid);
                }
            }
            return tipsInfo;
        }

        public string EntitiesAttachmentFields { private get; set; } = "";
    }
}
