/*
 * Builds the data for an editor's popup selection list. A SQL condition string is assembled piece
 * by piece in the shared _SqlCondition field, while matching parameters are registered on the
 * injected DataBaseContext. One query against the named table then returns value/label rows.
 * Tables known to InfoTableBLL get a column filter, and "pa_member" gets department and
 * member-group filters; each of these filters is also returned as a classify entry for the popup
 * to show. When IsTreeList is set, paging is turned off and the rows are nested into tree options
 * through parentId.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Specialized;
using System.Linq;
using PopupDataClassify = ValsaLia.Utils.PopupDataClassify;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 编辑器弹出列表
    /// </summary>
    public class PopupDataListBLL
    {
        /// <summary>
        /// Holds the query parameters for the filters and runs the final query; the classify
        /// helpers read their option lists through a separate context from DbHelper.
        /// </summary>
        private DataBaseContext _DbContext;

        /// <summary>
        /// WHERE text shared by PopupDataList and both classify helpers. Each piece is joined with
        /// " and " only when the text is already non-empty, so the order of the appends decides the
        /// final string.
        /// </summary>
        private string _SqlCondition;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dbContext"></param>
        public PopupDataListBLL(DataBaseContext dbContext)
        {
            _DbContext = dbContext;
            _SqlCondition = "";
        }

        /// <summary>
        /// 是否树形
        /// </summary>
        public bool IsTreeList { get; set; }

        /// <summary>
        /// 获取编辑器弹出列表数据
        /// </summary>
        /// <param name="form">请求参数</param>
        /// <param name="table">表名称</param>
        /// <param name="valueField">值字段</param>
        /// <param name="lableField">显示字段</param>
        /// <param name="orderBy">排序字段</param>
        /// <param name="isPaging">是否分页</param>
        /// <param name="zdyCondition">自定义条件</param>
        /// <returns></returns>
        public PopupDataSorce PopupDataList(NameValueCollection form, string table, string valueField, string lableField, string orderBy = null, bool isPaging = true, string zdyCondition = null)
        {
            PopupDataSorce popupDataSorceModel = new PopupDataSorce();
            
            // Known info tables start from a fixed publishing-state filter. The assignment
            // replaces any earlier text, so the classify helper must run after it, because the
            // helper appends to it.
            if (new InfoTableBLL(_DbContext).IsExists(table))
            {
                _SqlCondition = "[state]=1 and [isSubColumnData]=0 and [isOnline]=1 and  [isExpire]=0";
                SetInfoDataClassify(form, _DbContext, table, popupDataSorceModel);
            }
            else if(table.Equals("pa_member", System.StringComparison.OrdinalIgnoreCase))
            {
                // The "pa_member" name is matched ignoring case; any other table gets no base
                // filter and no classify entries here.
                _SqlCondition = "[state]=1";
                SetMemberClassify(form, _DbContext, popupDataSorceModel);
            }

            PageInfo pageInfo = new PageInfo();
            int currentPage = 1;
            // currentPage stays 1 unless the form value is an integer, and only then is PageInfo's
            // page overridden.
            if (Utils.StringHelper.IsInt(form["currentPage"]))
            {
                currentPage = int.Parse(form["currentPage"]);
                pageInfo.CurrentPage = currentPage;
            }
            // Starts from PageInfo's default size, so a missing or non-integer pagesize keeps that
            // default.
            int pagesize = pageInfo.PageSize;
            if (Utils.StringHelper.IsInt(form["pagesize"]))
            {
                pagesize = int.Parse(form["pagesize"]);
                pageInfo.PageSize = pagesize;
            }
            //限制弹出数量
            if(pagesize > 100)
            {
                // For example, pagesize=250 leaves PageSize at 100; the local pagesize still holds
                // 250 but is not read again.
                pageInfo.PageSize = 100;
            }
            // Aliases make every table yield the same row shape: valueField "id" and lableField
            // "title" give "[id] as [value],[title] as [label]".
            string fieldList = "[" + valueField + "] as [value],[" + lableField + "] as [label]";
            if(IsTreeList)
            {
                // parentId is needed by the tree mapping below, which reads it as ParentId.
                fieldList +=",[parentId]";
            }
            string label = form["label"];
            if (!string.IsNullOrEmpty(label))
            {
                if (!string.IsNullOrEmpty(_SqlCondition))
                {
                    _SqlCondition += " and ";
                }
                // A leading "=" asks for an exact match. Replace strips every "=", not only the
                // first, so "=a=b" is matched as "ab". The parameter is named after lableField.
                if (label.StartsWith("="))
                {
                    _DbContext.AddDbParamter(lableField, label.Replace("=", ""), -1);
                    _SqlCondition += "[" + lableField + "]=@" + lableField;
                }
                else
                {
                    // Contains search: label "abc" becomes the parameter "%abc%".
                    _DbContext.AddDbParamter(lableField, "%" + label + "%", -1);
                    _SqlCondition += "[" + lableField + "] like @" + lableField;
                }
            }
            if (!string.IsNullOrEmpty(zdyCondition))
            {
                if (!string.IsNullOrEmpty(_SqlCondition))
                {
                    _SqlCondition += " and ";
                }
                // The custom condition is appended as raw SQL text, after the label filter.
                _SqlCondition += zdyCondition;
            }

            if (IsTreeList)
            {
                // Tree lists always load every matching row unpaged, so that parents and their
                // children arrive together for nesting.
                isPaging = false;
            }
            if (isPaging)
            {
                // PageInfo is attached so the caller gets the paging state along with the rows.
                popupDataSorceModel.PageInfo = pageInfo;
                popupDataSorceModel.Data = Utils.ORM.QueryToDynamic.Query(_DbContext, table, fieldList, _SqlCondition, orderBy, pageInfo, null);
            }
            else
            {
                var data = Utils.ORM.QueryToDynamic.Query(_DbContext, table, fieldList, _SqlCondition, orderBy, 0, null);
                if(IsTreeList)
                {
                    // Each dynamic row exposes Value, Label and ParentId from the aliased columns
                    // selected above.
                    var dataselect = data.Select(c => new TreeOptionsItem
                    {
                        value = c.Value,
                        label = c.Label,
                        parentValue = c.ParentId
                    });
                    // Flat items are nested by parentValue into the option tree that the popup
                    // displays.
                    var dataselectTree = Utils.IEnumerableHelper.TransformTreeOptions(dataselect);
                    popupDataSorceModel.Data = dataselectTree;
                }
                else
                {
                    popupDataSorceModel.Data = data;
                }
               
            }
            return popupDataSorceModel;
        }

        /// <summary>
        /// 设置信息数据查询分类
        /// </summary>
        /// <param name="form">请求参数</param>
        /// <param name="dbContext">数据库上下文</param>
        /// <param name="table">数据表名</param>
        /// <param name="popupDataSorceModel">弹出框展示参数</param>
        private void SetInfoDataClassify(NameValueCollection form, DataBaseContext dbContext, string table, PopupDataSorce popupDataSorceModel)
        {
            // Option lookups run on a new context, not on dbContext, which carries the filter
            // parameters.
            var dbContextService = DbHelper.DbContext();

            #region 栏目数据分类设置
            PopupDataClassify columnPopupDataClassify = new PopupDataClassify();
            columnPopupDataClassify.IsCascader = true;
            columnPopupDataClassify.CheckStrictly = true;
            columnPopupDataClassify.Field = "columnId";
            columnPopupDataClassify.Remark = "请选择栏目";
            ColumnBLL columnBLL = new ColumnBLL(dbContextService);
            var infoTableId = new InfoTableBLL(dbContextService).GetTableId(table);
            // Column options for this table's id, built with a new CurrentUser and FromEnum.All.
            columnPopupDataClassify.Options = columnBLL.GetInfoColumnOptions(infoTableId,new CurrentUser(),FromEnum.All);
            // The column filter is shown and applied only when at least one column option exists;
            // otherwise form["columnId"] is ignored.
            if(columnPopupDataClassify.Options.Count() > 0)
            {
                popupDataSorceModel.Classify.Add(columnPopupDataClassify);
                // Only a positive converted id adds the filter, and it is also echoed back as the
                // selected value.
                int column_id = Utils.StringHelper.Format<int>(form["columnId"]);
                if (column_id > 0)
                {
                    columnPopupDataClassify.SelectedValue = column_id;
                    dbContext.AddDbParamter("columnId", column_id, -1);
                    if (!string.IsNullOrEmpty(_SqlCondition))
                    {
                        _SqlCondition += " and ";
                    }
                    _SqlCondition += " [columnId]=@columnId";
                }
            }
            #endregion
        }


        /// <summary>
        /// 设置用户查询分类
        /// </summary>
        /// <param name="form">请求参数</param>
        /// <param name="dbContext">数据库上下文</param>
        /// <param name="popupDataSorceModel">弹出框展示参数</param>
        private void SetMemberClassify(NameValueCollection form, DataBaseContext dbContext, PopupDataSorce popupDataSorceModel)
        {
            var _dbContext = DbHelper.DbContext();

            #region 部门数据分类设置
            PopupDataClassify deptDePopupDataClassify = new PopupDataClassify();
            deptDePopupDataClassify.IsCascader = true;
            deptDePopupDataClassify.CheckStrictly = true;
            deptDePopupDataClassify.Field = "departmentId";
            deptDePopupDataClassify.Remark = "请选择部门";
            DepartmentBLL departmentBLL = new DepartmentBLL(_dbContext);
            // Departments become tree items keyed by Id with ParentId as parent, then are nested
            // for the cascader.
            var deptTreeItems = departmentBLL.GetList().Select(c => new TreeOptionsItem 
                                                                        {
                                                                            parentValue = c.ParentId, 
                                                                            value = c.Id, 
                                                                            label =c.Name
                                                                        });
            deptDePopupDataClassify.Options = IEnumerableHelper.TransformTreeOptions(deptTreeItems);
            // As with columns, the department filter and any departmentId from the form apply only
            // when options exist.
            if (deptDePopupDataClassify.Options.Count() > 0)
            {
                popupDataSorceModel.Classify.Add(deptDePopupDataClassify);
                int departmentId = Utils.StringHelper.Format<int>(form["departmentId"]);
                if (departmentId > 0)
                {
                    // Unlike the column filter, no SelectedValue is set for the department.
                    dbContext.AddDbParamter("departmentId", departmentId, -1);
                    if (!string.IsNullOrEmpty(_SqlCondition))
                    {
                        _SqlCondition += " and ";
                    }
                    _SqlCondition += " [departmentId]=@departmentId";
                }
            }
            #endregion

            #region 用户组数据分类设置
            PopupDataClassify memberGroupPopupDataClassify = new PopupDataClassify();
            memberGroupPopupDataClassify.IsCascader = false;
            memberGroupPopupDataClassify.CheckStrictly = false;
            memberGroupPopupDataClassify.Field = "memberGroupId";
            memberGroupPopupDataClassify.Remark = "请选择用户组";
            MemberGroupBLL memberGroupBLL = new MemberGroupBLL(_dbContext);
            // Member groups form a flat Id/Name list, which matches IsCascader being false.
            memberGroupPopupDataClassify.Options = memberGroupBLL.GetList().Select(c => new { c.Id , c.Name});
            // This entry is added even when the group list is empty, unlike the two cascader
            // entries.
            popupDataSorceModel.Classify.Add(memberGroupPopupDataClassify);
            int memberGroupId = Utils.StringHelper.Format<int>(form["memberGroupId"]);
            if (memberGroupId > 0)
            {
                dbContext.AddDbParamter("memberGroupId", memberGroupId, -1);
                if (!string.IsNullOrEmpty(_SqlCondition))
                {
                    _SqlCondition += " and ";
                }
                // With both ids set, the text becomes "[state]=1 and  [departmentId]=@departmentId
                // and  [memberGroupId]=@memberGroupId".
                _SqlCondition += " [memberGroupId]=@memberGroupId";
            }
            #endregion
        }
    }
}
