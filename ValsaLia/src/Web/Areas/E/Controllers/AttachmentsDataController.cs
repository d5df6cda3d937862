/*
 * Counts attachments for one parent record under a custom field: the field's table name selects
 * the attachment table, and that table's data layer counts rows for parentId.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class AttachmentsDataController : Controller
    {
        /// <summary>
        /// 根据自定义字段ID获取附件数量
        /// </summary>
        /// <param name="_fieldId">自定义字段ID</param>
        /// <param name="parentId">父ID</param>
        /// <returns></returns>
        [HttpGet]
        public int Count(int _fieldId, int parentId)
        {
            // Non-positive ids return 0 before any database work; for example, a _fieldId of 0
            // gives 0.
            if (parentId <= 0 || _fieldId <= 0)
            {
                return 0;
            }
            dynamic fieldInfo = new FieldBLL().GetData(_fieldId);
            AttachmentDataBLL bll = new AttachmentDataBLL(new AttachmentTableBLL(DbHelper.DbContext()).GetNameByParentTable(fieldInfo.TableName));
            return bll.Count(parentId);
        }
    }
}
