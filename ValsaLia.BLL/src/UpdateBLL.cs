/*
 * Writes the given field values to the row of the context's table whose id comes from the request
 * data, and reports failure through the context's own TipsInfo.
 */
using ValsaLia.Utils;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;
namespace ValsaLia.BLL
{
    public class UpdateBLL : IUpdateBLL
    {
        public TipsInfo Update(MvcControllerContext context, DbKeyValueList dicFieldValue)
        {
            DataBaseContext db = context.DbContext;
            TipsInfo tipsInfo = context.TipsInfo;

            CheckCrudParamsBLL checkCrudParamsBLL = new CheckCrudParamsBLL(context);
            checkCrudParamsBLL.CheckIdParams();
            var Id = StringHelper.Format<int>(context.Data["id"], "");

            string where = "id=" + Id;

            // When no rows are affected, State becomes 0 with a failure message; otherwise the
            // context's TipsInfo is returned as it was.
            if (DbDataBasicMethod.Update(db, context.Table, dicFieldValue, where) == 0)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "提交失败！";
            }

            return tipsInfo;
        }
    }
}
