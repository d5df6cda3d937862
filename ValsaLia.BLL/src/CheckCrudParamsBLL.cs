/*
 * Validates the request parameters held in an MvcControllerContext before data operations run.
 * Each Check…Params method reads the context's TipsInfo and returns it as it is when its State is
 * already 0. Otherwise it either leaves it unchanged or sets Msg and State 0, so a failure
 * recorded earlier in a request short-circuits the later checks. CheckTableParams throws when the
 * table is not registered for the context's TableType. CheckIds and CheckField report failure only
 * by throwing. CheckSubDataParams also records the parent identifiers it accepted in ParentId and
 * ParentGuid.
 */
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 检查数据操作参数
    /// </summary>
    public class CheckCrudParamsBLL
    {
        /// <summary>
        /// Source of every value checked here (Table, TableType, Data, DetailId,
        /// IncludeCustomField, DbContext, TipsInfo); assigned once in the constructor.
        /// </summary>
        private MvcControllerContext _MvcContext;

        /// <summary>
        /// 附属表数据的父级ID
        /// </summary>
        public int ParentId { get; private set; }

        /// <summary>
        /// 附属表数据parentGuid
        /// </summary>
        public string ParentGuid { get; private set; }

        public CheckCrudParamsBLL(MvcControllerContext context)
        {
            _MvcContext = context;
        }

        /// <summary>
        /// 判断表参数是否正确
        /// </summary>
        /// <returns></returns>
        public TipsInfo CheckTableParams()
        {
            // A State of 0 means an earlier step already failed, so returning early keeps that
            // first message instead of overwriting it.
            TipsInfo tipsInfo = _MvcContext.TipsInfo;
            if (tipsInfo.State == 0)
            {
                return tipsInfo;
            }
            string table = _MvcContext.Table;
            // A blank name is reported through TipsInfo, while a non-blank name that is not
            // registered makes the checks below throw instead.
            if (string.IsNullOrWhiteSpace(table))
            {
                tipsInfo.Msg = "table参数错误";
                tipsInfo.State = 0;
                return tipsInfo;
            }
            // Registration is looked up only for the three known table types; any other TableType
            // value passes without a database lookup.
            if (_MvcContext.TableType == TableTypeEnum.InfoTable)
            {
                //判断是否为合法的信息表
                var infoTable = new InfoTableBLL(_MvcContext.DbContext);
                if (!infoTable.IsExists(table))
                {
                    throw new Exception("当前表不是信息表！");
                }
            }
            else if (_MvcContext.TableType == TableTypeEnum.SubTable)
            {
                //判断是否为合法的附属表
                var subTableBLL = new SubTableBLL(_MvcContext.DbContext);
                if (!subTableBLL.IsExists(table, true))
                {
                    throw new Exception("当前表不是附属表！");
                }
            }
            else if (_MvcContext.TableType == TableTypeEnum.CategoryTable)
            {
                //判断是否为合法的分类
                var categoryTableBLL = new CategoryTableBLL(_MvcContext.DbContext);
                if (!categoryTableBLL.IsExists(table))
                {
                    throw new Exception("当前表不是分类表！");
                }
            }
            return tipsInfo;
        }

        /// <summary>
        /// 检查数据id参数
        /// </summary>
        /// <returns></returns>
        public TipsInfo CheckIdParams()
        {
            TipsInfo tipsInfo = _MvcContext.TipsInfo;
            if (tipsInfo.State == 0)
            {
                return tipsInfo;
            }
            // The "Id" request value is used first; when it does not give a positive int, DetailId
            // is tried. For example, no Id with DetailId 7 passes, and both values at or below 0
            // fail. The resolved id is only checked, not stored.
            int id = StringHelper.Format<int>(_MvcContext.Data["Id"]);
            if (id <= 0)
            {
                id = _MvcContext.DetailId;
            }
            if (id <= 0)
            {
                tipsInfo.Msg = "Id参数错误";
                tipsInfo.State = 0;
                return tipsInfo;
            }
            return tipsInfo;
        }

        /// <summary>
        /// 判断GUID参数
        /// </summary>
        /// <returns></returns>
        public TipsInfo CheckGuidParams()
        {
            TipsInfo tipsInfo = _MvcContext.TipsInfo;
            if (tipsInfo.State == 0)
            {
                return tipsInfo;
            }
            // A guid is demanded only when custom fields are included; otherwise the check passes
            // with no guid at all.
            if (!_MvcContext.IncludeCustomField)
            {
                return tipsInfo;
            }
            if (string.IsNullOrEmpty(StringHelper.Format<string>(_MvcContext.Data["guid"])))
            {
                tipsInfo.Msg = "Guid参数错误";
                tipsInfo.State = 0;
                return tipsInfo;
            }
            return tipsInfo;
        }

        /// <summary>
        /// 判断附属数据的父级参数parentId/parenttGuird是否正确，并赋值ParentId/ParentGuid
        /// </summary>
        /// <returns></returns>
        public TipsInfo CheckSubDataParams()
        {
            TipsInfo tipsInfo = _MvcContext.TipsInfo;
            if (tipsInfo.State == 0)
            {
                return tipsInfo;
            }
            // Requests for other table types skip the parent checks, so ParentId stays 0 and
            // ParentGuid stays null for them.
            if (_MvcContext.TableType != TableTypeEnum.SubTable)
            {
                return tipsInfo;
            }
            //判断附属表数据的父级参数parentId/parenttGuird是否正确
            System.Collections.Specialized.NameValueCollection data = _MvcContext.Data;
            int parentId = StringHelper.Format<int>(data["parentId"]);
            string parentGuid = StringHelper.Format<string>(data["parentGuid"]);
            // Either a positive parentId or a non-empty parentGuid is enough; the message names
            // ParentGuid even when both are missing.
            if (parentId <= 0 && string.IsNullOrEmpty(parentGuid))
            {
                tipsInfo.Msg = "ParentGuid参数错误";
                tipsInfo.State = 0;
                return tipsInfo;
            }
            // The properties are assigned before the parent-table checks below, so they hold the
            // request values even when those checks fail.
            ParentId = parentId;
            ParentGuid = parentGuid;
            // Only parentId is verified against the database; a request that carries just
            // parentGuid passes without a lookup.
            if (ParentId > 0)
            {
                string table = _MvcContext.Table;
                new SubTableBLL(_MvcContext.DbContext).GetParentTableAndField(table, out string parentTable, out string parentGuidField);
                if (parentTable == null)
                {
                    tipsInfo.Msg = "table参数没有匹配的父级表";
                    tipsInfo.State = 0;
                    return tipsInfo;
                }
                // Requires a row whose id column equals parentId in the parent table resolved from
                // the subtable.
                if (!DbDataBasicMethod.IsExists(_MvcContext.DbContext, parentTable, "id", parentId))
                {
                    tipsInfo.Msg = "无效的parentId参数";
                    tipsInfo.State = 0;
                    return tipsInfo;
                }
            }
            return tipsInfo;
        }

        /// <summary>
        /// The name parameter selects which request key holds the comma-separated list. An empty
        /// result from StringHelper.Unique&lt;int&gt; is treated as having no usable numeric ids,
        /// and the method throws.
        /// </summary>
        public void CheckIds(string name = "ids")
        {
            string ids = StringHelper.Format<string>(_MvcContext.Data[name]);
            string idsList = StringHelper.Unique<int>(ids, "", true);
            if (string.IsNullOrEmpty(idsList))
            {
                throw (new Exception("上下文中的ids参数必须都是数值类型！"));
            }
        }
        /// <summary>
        /// Reads the "textField" request value even though the error text names "field"; a blank
        /// value throws.
        /// </summary>
        public void CheckField()
        {
            string field = StringHelper.Format<string>(_MvcContext.Data["textField"]);
            if (string.IsNullOrWhiteSpace(field))
            {
                throw new Exception("上下文中的field参数错误！");
            }
        }
    }
}
