/*
 * Sets one whitelisted column to a single value on the rows of the context's table named by the
 * request's comma-separated ids. Table validity is checked through CheckCrudParamsBLL and turned
 * into an exception, and the ids list must pass CheckIds. The field, the value and the ids are
 * then checked and reported through TipsInfo. The id condition is combined with the context's
 * SqlCondition. Setting IsFinal to 1 is refused when any selected row has children. On success,
 * TipsInfo.Data holds the processed id list.
 */
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Linq;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 设置字段值
    /// </summary>
    public class SetFieldBLL
    {
        private DataBaseContext _DbContext;
        public TipsInfo SetField(MvcControllerContext context)
        {
            _DbContext = context.DbContext;
            TipsInfo tipsInfo = context.TipsInfo;
            CheckCrudParamsBLL checkCrudParamsBLL = new CheckCrudParamsBLL(context);
            // The table-check result replaces the context's TipsInfo, and a failure is raised as
            // an exception rather than returned.
            tipsInfo = checkCrudParamsBLL.CheckTableParams();
            if (tipsInfo.State == 0)
            {
                throw new Exception(tipsInfo.Msg);
            }
            checkCrudParamsBLL.CheckIds("ids");

            string table = context.Table;//表名
            string setField = context.Data["setField"];//更新的字段
            string setValue = context.Data["setValue"];//要想更新成的值
            if (string.IsNullOrWhiteSpace(setField))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "setField参数无效！";
                return tipsInfo;
            }
            if (string.IsNullOrWhiteSpace(setValue))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "setValue参数无效！";
                return tipsInfo;
            }
            setField = StringHelper.Unique<string>(setField, "", true);
            setValue = StringHelper.Unique<string>(setValue, "", true);
            string ids = StringHelper.Unique<int>(context.Data["ids"], "", true);
            if (string.IsNullOrEmpty(ids))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "ids参数无效！";
                return tipsInfo;
            }
            string[] idArray = ids.Split(',');
            string sqlCondition = "";
            // A single id gives "id=5", and a list such as "3,5" gives "id in(3,5)".
            if (StringHelper.IsInt(ids))
            {
                sqlCondition = "id=" + ids;
            }
            else
            {
                sqlCondition = "id in(" + ids + ")";
            }

            tipsInfo.Data = ids;
            string condition = context.SqlCondition;
            if (!string.IsNullOrEmpty(condition))
            {
                // Any extra context condition is ANDed with the id condition, so rows it excludes
                // are not updated even when their ids are listed.
                sqlCondition += " and " + condition;
            }
            string[] fields = new string[] { "memberGroupId", "departmentId", "state", "isNode", "show", "xuhao", "open", "ShowMenu", "DeleteProtect", "IsFinal" };

            // The field must be in this list, compared without regard to case; any other column is
            // refused before the database is touched.
            if (!fields.Any(c => c.Equals(setField, StringComparison.OrdinalIgnoreCase)))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "设置的字段未被许可！";
                return tipsInfo;
            }
            // Rows can be marked final only when no row has parentId equal to a selected id. The
            // loop stops at the first selected id that has children.
            if (setField.Equals("IsFinal", StringComparison.OrdinalIgnoreCase) && setValue == "1")
            {
                foreach (string id in idArray)
                {
                    // The parameter is set again for each id before its existence query.
                    _DbContext.SetDbParamter("parentId", id);
                    if (DbDataBasicMethod.IsExists(_DbContext, table, "parentId=@parentId"))
                    {
                        tipsInfo.State = 0;
                        tipsInfo.Msg = "设置的分类中不能包含子分类！";
                        return tipsInfo;
                    }
                }
            }

            // Zero affected rows counts as failure, for example when every listed id is filtered
            // out by the context condition.
            if (DbDataBasicMethod.Update(_DbContext, table, setField, setValue, sqlCondition) == 0)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "更新失败！";
            }
            return tipsInfo;
        }
    }
}
