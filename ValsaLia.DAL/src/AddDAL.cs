/*
 * Inserts one row for a controller request. Add copies the request's database context, table, form
 * data and user into inherited state. It fills a fresh key/value list through the setter for the
 * table type, plus optional custom and level fields. It then inserts the list and returns the new
 * key.
 */
using System;
using System.Data.SqlClient;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;
using ValsaLia.Utils;

namespace ValsaLia.DAL
{
    /// <summary>
    /// 添加表数据.
    /// </summary>
    public class AddDAL : AddEditBase
    {
        /// <summary>
        /// 向表插入数据
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>System.Int32.</returns>
        /// <exception cref="System.Exception">没有可添加的字段！
        /// or
        /// 没有可添加的字段！</exception>
        public virtual int Add(Common.MvcControllerContext context)
        {
            DbContext = context.DbContext;
            Table = context.Table;
            TableType = context.TableType;
            From = context.From;
            FormData = context.Data;
            User = context.CurrentUser;
            // The list is rebuilt on every call, so fields collected by an earlier Add on this
            // instance are not inserted again.
            _DbKeyValueList = new DbKeyValueList();
            int insertId = 0;

            // At most one of these setters runs; a table type not listed here adds no fields at
            // this step.
            if (TableType == TableTypeEnum.TempTable)
            {
                SetFieldsFromConfig(FormData, "add");
            }
            else if (TableType == TableTypeEnum.InfoTable)
            {
                SetInfoTableField(FormData, "add");
            }
            else if (TableType == TableTypeEnum.SubTable)
            {
                SetSubTableField(FormData, "add");
            }
            else if (TableType == TableTypeEnum.CategoryTable)
            {
                SetCategoryTableField(FormData, "add");
            }

            if (context.IncludeCustomField)
            {
                SetFieldsFromDB(FormData, "add");
            }

            if (context.IsMultilevelTable)
            {
                SetMultilevelField(FormData);
            }

            // A sub-table insert needs more than five collected fields, otherwise it is rejected
            // like an empty list.
            if (TableType == TableTypeEnum.SubTable && _DbKeyValueList.Count <= 5)
            {
                throw new Exception("没有可添加的字段！");
            }
            if (_DbKeyValueList.Count == 0)
            {
                throw new Exception("没有可添加的字段！");
            }

            // The returned value is taken as the new row's key; zero is passed back to the caller
            // as failure.
            insertId = DbDataBasicMethod.Insert(DbContext, Table, _DbKeyValueList, true);
            //得到主键id;
            if (insertId == 0)
            {
                return 0; //失败
            }
            return insertId;
        }
        /// <summary>
        /// Sets the multilevel field.
        /// </summary>
        /// <param name="form">The form.</param>
        private void SetMultilevelField(System.Collections.Specialized.NameValueCollection form)
        {
            int parentId = StringHelper.Format<int>(form["parentId"], "");
            int level = 1; //默认1级;
            // With parentId 7 whose row has level 2, the new row gets level 3; a non-positive
            // parentId keeps level 1.
            if (parentId > 0)
            {
                object returnLevel = DbDataBasicMethod.GetField(DbContext, Table, "level", "[id] = " + parentId);
                // A parentId with no matching row aborts the insert before anything is written.
                if (returnLevel != null)
                {
                    level = (int)returnLevel + 1;//找到父级

                }
                else
                {
                    throw new Exception("无效的parentId参数！");
                }

            }
            // The level is added after all other fields, so a value collected earlier under the
            // same name is replaced by this one.
            _DbKeyValueList.Add("level", level, -1); //因为level是自定义字段，systableid=-1表示自定义表的字段
        }
    }
}
