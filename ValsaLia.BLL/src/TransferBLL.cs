/*
 * Moves rows of a tree-shaped table under a new parent by setting their parentId and level, then
 * re-levels every descendant. Transfer validates the table and ids and rejects a target that is
 * itself among the moved ids. It then updates the moved rows and walks each moved row's subtree
 * through UpdateChildRenLevel. _HasError is shared by both methods and is set when the target is
 * found inside a subtree. It is reset only in the constructor, so after one error, later Transfer
 * calls on the same instance also return the error message.
 */
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 转移(移动)数据
    /// </summary>
    public class TransferBLL
    {
        private bool _HasError;
        private DataBaseContext _DbContext;
        public TransferBLL(DataBaseContext dataBaseContext)
        {
            _DbContext = dataBaseContext;
            _HasError = false;
        }

        public TipsInfo Transfer(MvcControllerContext context)
        {
            // The context's TipsInfo is replaced below by the table-check result; a table failure
            // throws instead of returning.
            TipsInfo tipsInfo = context.TipsInfo;
            CheckCrudParamsBLL checkCrudParamsBLL = new CheckCrudParamsBLL(context);
            tipsInfo = checkCrudParamsBLL.CheckTableParams();
            if (tipsInfo.State == 0)
            {
                throw new Exception(tipsInfo.Msg);
            }
            checkCrudParamsBLL.CheckIds("ids");

            string targetId = context.Data["targetId"];
            string ids = context.Data["ids"];
            // Every comma-separated piece must be an int, so an input such as "3,,5" is rejected.
            if (ids.Split(',').Any(c => !StringHelper.IsInt(c)))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "ids参数错误！";
                return tipsInfo;
            }
            // Moving a row under itself is refused with the same message used for a target found
            // inside a subtree.
            if (ids.Split(',').Contains(targetId))
            {
                _HasError = true;
                return ErrorInfo(tipsInfo);
            }
            string table = context.Table;
            if (!StringHelper.IsInt(targetId))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "targetId参数错误！";
                return tipsInfo;
            }

            DbKeyValueList dbKeyValueList = new DbKeyValueList();
            // A target of "0" places the rows at the root: parentId 0, level 1.
            if (targetId == "0")
            {
                dbKeyValueList.Add("parentId", 0);
                dbKeyValueList.Add("level", 1);
            }
            else if (StringHelper.IsInt(targetId))
            {
                // The new level is one deeper than the target's; for example, a target at level 2
                // puts the moved rows at level 3.
                dynamic parentData = QueryToDynamic.QueryFirst(_DbContext, table, "[Id],[Level]", "id=" + targetId);
                int parentId = parentData.Id;
                int level = parentData.Level;
                dbKeyValueList.Add("parentId", parentId);
                dbKeyValueList.Add("level", level + 1);
            }

            string sqlCondition = "";
            if (StringHelper.IsInt(ids))
            {
                sqlCondition = "id=" + ids;
            }
            else
            {
                sqlCondition = "id in(" + ids + ")";
            }

            tipsInfo.Data = ids;
            if (DbDataBasicMethod.Update(_DbContext, table, dbKeyValueList, sqlCondition) == 0)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "提交失败！";
            }
            // Each moved row's descendants are re-levelled relative to the row's new level.
            foreach (string each in ids.Split(','))
            {
                int id = StringHelper.Format<int>(each);
                if (id > 0)
                {
                    // int.Parse cannot fail here, because targetId was already validated as an
                    // int.
                    UpdateChildRenLevel(table, id, int.Parse(targetId));
                }
            }

            // Set inside the recursion when the target turned up among the descendants of a moved
            // row.
            if (_HasError)
            {
                return ErrorInfo(tipsInfo);
            }
            return tipsInfo;
        }

        /// <summary>
        /// Depth-first pass. It reads the row's level, writes level + 1 to each direct child, then
        /// recurses into that child. For example, a moved row now at level 3 gives children level 4
        /// and grandchildren level 5.
        /// </summary>
        private void UpdateChildRenLevel(string table, int id, int targetId)
        {
            dynamic currentInfo = QueryToDynamic.QueryFirst(_DbContext, table, "level,id", "id=" + id.ToString());
            if (currentInfo == null)
            {
                return;
            }
            int currentId = currentInfo.Id;
            // The same parameter is reset by every recursive call. The children list is fully read
            // with ToList before the loop, so those resets do not affect the rows already fetched.
            _DbContext.SetDbParamter("@parentId", currentId);
            int level = currentInfo.Level;
            List<dynamic> list = QueryToDynamic.Query(_DbContext, table, "id", "parentId=@parentId").ToList();
            foreach (dynamic item in list)
            {
                int itemId = item.Id;
                if (itemId == targetId)
                {
                    _HasError = true;
                    // The break ends only this row's loop; the enclosing calls continue with their
                    // remaining children.
                    break;
                }
                DbDataBasicMethod.Update(_DbContext, table, "level", level + 1, "id=" + itemId.ToString());
                UpdateChildRenLevel(table, itemId, targetId);
            }
        }

        private TipsInfo ErrorInfo(TipsInfo tipsInfo)
        {
            // Fixed message shared by both checks that the target lies inside the moved rows.
            tipsInfo.State = 0;
            tipsInfo.Msg = "目标分类不能包含所选分类或子类";
            return tipsInfo;
        }


    }

}
