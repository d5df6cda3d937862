/*
 * Updates one existing row of the context's table from posted form data and reports the result in
 * a TipsInfo. Edit copies the context into the AddEditBase state and runs the field setter that
 * matches TableType. It then runs SetFieldsFromDB when custom fields are included, so that columns
 * are gathered into _DbKeyValueList. Last, it runs a single Update keyed on the posted id.
 */
using System;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;


namespace ValsaLia.DAL
{
    public class EditDAL : AddEditBase
    {
        public const string NothingToEdit = "没有可编辑的字段!";
        /// <summary>
        /// 读取表输入框获取的数据，返回提示信息
        /// 请用SqlText传SqlCondition 注入代码格式，不然要注入两遍条件
        /// </summary>
        /// <returns></returns>
        public virtual TipsInfo Edit(MvcControllerContext context)
        {
            this.DbContext = context.DbContext;
            // Auto parameters are switched off before "@id" is added, because the call may come
            // from code that left them on; the ExecutedInitDbParamter = true assignment after the
            // update turns them back on, but only after the update has run without throwing.
            DbContext.ExecutedInitDbParamter = false;//可能是其他地方调过来的，要先关闭自动参数
            this.Table = context.Table;
            this.TableType = context.TableType;
            this.From = context.From;
            this.FormData = context.Data;
            this.User = context.CurrentUser;
            this._DbKeyValueList = new DbKeyValueList();
            // The row to update is chosen by the form's "id" value, which is bound later as the
            // @id parameter.
            this.DetailId = StringHelper.Format<int>(FormData["id"]);

            TipsInfo result = context.TipsInfo;

            if (this.TableType == TableTypeEnum.Normal)
            {
                SetFieldsFromConfig(FormData, "edit");
            }
            else if (this.TableType == TableTypeEnum.Information)
            {
                SetInfoTableField(FormData, "edit");
            }
            else if (this.TableType == TableTypeEnum.SubTable)
            {
                SetSubTableField(FormData, "edit");
            }
            else if (this.TableType == TableTypeEnum.Category)
            {
                SetCategoryTableField(FormData, "edit");
            }

            // Custom fields are handled after the type-specific setter, so their columns join the
            // same _DbKeyValueList.
            if (context.IncludeCustomField)
            {
                SetFieldsFromDB(FormData, "edit");
            }

            // If no column was gathered there is nothing to set, so the method returns the error
            // tip before the database is touched.
            if (_DbKeyValueList.Count == 0)
            {
                result.State = (int)TipsState.Error;
                result.Msg = NothingToEdit;
                return result;
            }

            string SqlCondition = context.SqlCondition;
            // Example: "status=1" becomes " and status=1", which gives "id = @id  and status=1". A
            // condition already starting with "and", such as "and status=1", is kept as is and
            // still follows the space at the end of "id = @id ".
            if (!string.IsNullOrEmpty(SqlCondition))
            {
                SqlCondition = SqlCondition.Trim();
                if (!SqlCondition.StartsWith("and"))
                {
                    SqlCondition = " and " + SqlCondition;
                }
            }
            DbContext.AddDbParamter("@id", this.DetailId, -1);
            bool isok = DbDataBasicMethod.Update(DbContext, this.Table, _DbKeyValueList, "id = @id " + SqlCondition) > 0;
            DbContext.ExecutedInitDbParamter = true;//恢复上下文
            // Update returns the number of affected rows, so zero rows, for example an id that
            // matches nothing, counts as a failure.
            if (!isok)
            {
                result.State = (int)TipsState.Error;
                result.Msg = "更新失败";
            }
            return result;
        }
    }
}
