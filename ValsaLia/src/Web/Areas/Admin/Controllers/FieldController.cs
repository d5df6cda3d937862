/*
 * Manages the column definitions of one table in the admin area, with the base controller on
 * pa_field running list, add, edit and delete, and this class plugging delegates into that
 * pipeline. Listing is limited to the table named in the query string and ordered by xuhao. Before
 * an add, the name is trimmed and checked for duplicates. After a successful add or edit, and
 * before a delete, ExexuceAction repeats the step through FieldBLL, chosen by the route's action
 * name. UpdateItem separately sets one 0/1 flag column on a single row.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Filter;
using ValsaLia.Common;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 表字段管理
    /// </summary>
    [UpdateTableFieldCacheFilter]
    public class FieldController : DefaultBaseController
    {
        /// <summary>
        /// Assigned only in OnAddExecuting; the other hooks create their own FieldBLL.
        /// </summary>
        private FieldBLL _FieldBll;

        public FieldController()
            : base("pa_field", "System/Table/")
        {
            //获取列表数据前执行
            this.ListDataExecuting = OnListDataExecuting;

            //新增数据前执行
            this.AddExecuting = this.OnAddExecuting;
            //显示添加视图前执行
            AddViewExecuting = GetDbType;

            //显示编辑视图前执行
            EditViewExecuting = GetDbType;

            //添加成功后
            AddExecuted += ExexuceAction;
            //修改成功后
            EditExecuted += ExexuceAction;
            //删除执行前
            DeleteExecuting = ExexuceAction;
            IndexViewExecuting = OnIndexExecuting;
        }

        /// <summary>
        /// Shared by the add and edit views, which read the current database type from ViewBag.
        /// </summary>
        private void GetDbType()
        {
            ViewBag.DbType = MvcContext.DbContext.DbType;
        }

        //添加前判断字段、索引名是否存在
        private void OnAddExecuting()
        {
            // The trimmed name is written back into Data so the duplicate check and the later save
            // both see the same value.
            string name = MvcContext.Data["name"].Trim();//删除两端空格
            MvcContext.Data["name"] = name;
            _FieldBll = new FieldBLL(MvcContext.DbContext);
            _FieldBll.CheckExists(MvcContext);
        }

        //增删改之后更新表映射字段缓存
        private void ExexuceAction()
        {
            TipsInfo tipsInfo = MvcContext.TipsInfo;
            // State 0 marks a failed step, so nothing is passed on to FieldBLL after an error.
            if (tipsInfo.State == 0)
            {
                return;
            }
            FieldBLL bll = new FieldBLL(MvcContext.DbContext);
            // One handler serves three hooks, so the route's action name picks the FieldBLL call;
            // any other action does nothing.
            string action = RouteData.Values["action"].ToString();
            switch (action)
            {
                case "Add":
                    {
                        bll.Add(MvcContext);
                        return;
                    }
                case "Edit":
                    {
                        bll.Edit(MvcContext);
                        return;
                    }
                case "Delete":
                    {
                        // The sysField=0 condition keeps rows with a nonzero sysField out of the
                        // delete.
                        MvcContext.SqlCondition = "sysField=0";//只能删除开发者模式下的字段
                        bll.Delete(MvcContext, MvcContext.Data["id"].Format<int>());
                        return;
                    }
                default:
                    break;
            }
        }

        private void OnIndexExecuting()
        {
            //根据fieldId查询子表名
            string tableName = System.Web.HttpContext.Current.Request.QueryString["table"];
            // A positive fieldId replaces the table query value with that field's sub-table name;
            // 0 or a missing fieldId keeps the query value.
            int fieldId = Request.QueryString["fieldId"].Format<int>();
            if(fieldId>0)
            {
                FieldBLL fieldBLL = new FieldBLL(MvcContext.DbContext);
                tableName= fieldBLL.GetSubTableName(fieldId);
                
            }
            ViewBag.TableName = tableName;
        }

        private void OnListDataExecuting()
        {
            MvcContext.ListOrder = "xuhao asc";
            string tableName = System.Web.HttpContext.Current.Request.QueryString["table"];
            // When IsStr rejects the table value, the request throws before any condition is set.
            if (!tableName.IsStr())
            {
                throw new Exception("无效的table参数");
            }
            // The table name is bound as a parameter rather than written into the SQL text.
            MvcContext.SqlCondition = "tableName=@tableName";
            MvcContext.DbContext.AddDbParamter("@tableName", tableName);
        }

        /// <summary>
        /// 修改字段值，如序号，是否管理员可见...
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult UpdateItem(int id, string field, string fieldValue)
        {
            // field becomes a column name in the UPDATE, so it must look like an identifier:
            // "isShow" or "_a1" pass, "1a" or "a b" fail.
            if (field == null || !Regex.IsMatch(field, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                MvcContext.TipsInfo.State = 0;
                MvcContext.TipsInfo.Msg = "无效的field参数";
                return Json(MvcContext.TipsInfo);
            }
            DataBaseContext context = MvcContext.DbContext;
            context.SetDbParamter("Id", id);
            // Only 1 survives; any other parsed value, such as 2, becomes 0, so the column only
            // ever receives 0 or 1.
            byte value = fieldValue.Format<byte>();
            if (value != 1)
            {
                value = 0;
            }
            DbDataBasicMethod.Update(context, "pa_field", field, value, "id=@Id");

            return Json(MvcContext.TipsInfo); ;
        }

    }
}
