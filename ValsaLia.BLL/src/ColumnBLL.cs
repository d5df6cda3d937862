/*
 * Serves the column tree stored in pa_column. Reads go through QueryToDynamic.CacheQuery into
 * dynamic rows, which are filtered by site, type or id and shaped into TreeOptionsItem or
 * OptionsItem lists for pickers and path labels. Permission filtering is layered:
 * GetColumnIds(tableId) gathers a table's columns plus their parent ids, and the user overloads
 * intersect that set with the user's permitted ids, setting CanAdminAllColumn when no restriction
 * applies. The helper BLLs created here are handed _DbContext. Write operations remove related
 * settings for a column subtree and copy a site's whole tree recursively, inserting parents before
 * children.
 */
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PopupDataClassify = ValsaLia.Utils.PopupDataClassify;

namespace ValsaLia.BLL
{
    public class ColumnBLL
    {

        /// <summary>
        /// Context used for cached queries, direct SQL and the helper BLLs built in this class; set
        /// once in the constructor.
        /// </summary>
        DataBaseContext _DbContext;

        //是否可以管理所有栏目
        public bool CanAdminAllColumn { get; set; }

        /// <summary>
        /// Table name fixed to pa_column in the constructor; every cached and direct query here
        /// targets it.
        /// </summary>
        string _Table;
        public ColumnBLL(DataBaseContext dbContext = null)
        {
            _Table = "pa_column";
            // A caller-supplied context lets this instance share it with other BLLs; passing null
            // makes the constructor create one from DbHelper.
            _DbContext = dbContext ?? DbHelper.DbContext();
        }

        #region 获取栏目相关

        /// <summary>
        /// 获取栏目列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<dynamic> GetList()
        {
            return QueryToDynamic.CacheQuery(_DbContext, _Table);
        }

        /// <summary>
        /// 获取带缩进的栏目
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="columnType">0,1,2,3，获取栏目类型，仅0为单栏目，1为列表栏目，2为频道类型，3为自定义链接</param>
        /// <returns></returns>
        public IEnumerable<TreeOptionsItem> GetTreeOptionsList(int siteId, string columnType = "", string name = null)
        {
            // An empty type filter means all four types are enabled, so no option is disabled.
            if (string.IsNullOrEmpty(columnType))
            {
                columnType = "0,1,2,3";
            }
            columnType = columnType.Unique<int>();
            // int.Parse throws on any non-numeric entry, so columnType must be a comma list of
            // integers such as "1,2".
            var arrayColumnType = columnType.Split(',').Select(c => int.Parse(c)).ToArray();
            var dataList = GetList().Where(c => c.SiteId == siteId);
            if (!string.IsNullOrEmpty(name))
            {
                // Filtering by name uses string.Contains on the runtime string, which is
                // case-sensitive; matches are returned flat and unsorted by Xuhao.
                dataList = dataList.Where(it => it.Name.Contains(name));
                var list = dataList.Select(c => new TreeOptionsItem()
                {
                    disabled = !arrayColumnType.Contains((int)c.ColumnType),
                    parentValue = c.ParentId,
                    value = c.Id,
                    label = c.Name,
                });
                return list;
            }
            // The unfiltered branch is ordered by Xuhao. Columns whose type is not in the filter
            // are kept but marked disabled, so parents of selectable columns still appear.
            dataList = dataList.OrderBy(c => c.Xuhao);
            return dataList.Select(c => new TreeOptionsItem()
            {
                disabled = !arrayColumnType.Contains((int)c.ColumnType),
                parentValue = c.ParentId,
                value = c.Id,
                label = c.Name,
            });
        }

        /// <summary>
        /// 获取带缩进的栏目
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="columnType">0,1,2,3，获取栏目类型，仅0为单栏目，1为列表栏目，2为频道类型，3为自定义链接</param>
        /// <returns></returns>
        public IEnumerable<TreeOptionsItem> GetColumnOptions(int siteId, string columnType = "", string name = null)
        {
            var list = GetTreeOptionsList(siteId, columnType, name);
            // A name search returns the flat match list without TransformTreeOptions. Only the
            // full list is turned into the indented tree.
            if (!string.IsNullOrEmpty(name))
            {
                return list;
            }
            return list.TransformTreeOptions();
        }

        /// <summary>
        /// 获取无缩进的栏目选项（分类）列表(请求Request)
        /// </summary>
        /// <param name="siteId">站点Id</param>
        /// <param name="user">当前的管理员用户</param>
        /// <param name="columnType">0:单页;1:封面;2:频道;3:自定义链接，为空则选择所有</param>
        /// <param name="label">模糊搜索关键词</param>
        public PopupDataSorce GetPopupOptions(int siteId, CurrentUser user, string columnType = "", string label = null)
        {
            PopupDataSorce data = new PopupDataSorce();
            // A siteId of zero or below falls back to the site SiteBLL reports as default.
            if (siteId <= 0)
            {
                siteId = new SiteBLL(_DbContext).GetDefaultSiteId();
            }
            PopupDataClassify classify = new PopupDataClassify();

            data.Data = GetColumnOptions(siteId, columnType, label);
            return data;
        }

        /// <summary>
        /// 【详细】获取拥有权限的信息模型栏目选项列表
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="user"></param> 
        /// <returns></returns>
        public IEnumerable<TreeOptionsItem> GetInfoColumnOptions(int tableId, CurrentUser user, FromEnum fromEnum = FromEnum.Custom)
        {
            IEnumerable<TreeOptionsItem> options = new List<TreeOptionsItem>();
            // Permission-filtered ids for the table. An empty result after normalizing yields an
            // empty option list rather than every column.
            string columnIds = GetColumnIds(tableId, user, fromEnum);
            columnIds = columnIds.Unique<int>();
            if (string.IsNullOrEmpty(columnIds))
            {
                return options;
            }

            var arrIds = columnIds.Split(',');
            // Ids are compared as strings because arrIds holds the split text; for example, "12"
            // matches a row whose Id is 12.
            var dataList = GetList().Where(c => arrIds.Contains((string)c.Id.ToString())).OrderBy(c => c.Xuhao);
            options = dataList.Select(c => new TreeOptionsItem()
            {
                parentValue = c.ParentId,
                value = c.Id,
                label = c.Name
            });
            // Unlike GetColumnOptions, the result is always transformed into the tree shape.
            return options.TransformTreeOptions();
        }
        #endregion

        #region 获取栏目基础资讯相关
        /// <summary>
        /// 获取栏目列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<dynamic> GetList(int tableId)
        {
            //这里用的是量比较小的表进行缓存
            IEnumerable<dynamic> list = new List<dynamic>();
            // Uses the table's full column set (columns plus parents) with no user restriction.
            string columnIds = GetColumnIds(tableId);
            columnIds = columnIds.Unique<int>();
            if (string.IsNullOrEmpty(columnIds))
            {
                return list;
            }

            var arrIds = columnIds.Split(',');
            // The id filter is passed into CacheQuery itself rather than applied to the cached
            // list afterwards.
            list = QueryToDynamic.CacheQuery(_DbContext, _Table, c => arrIds.Contains((string)c.Id.ToString()));
            return list;
        }


        /// <summary>
        /// 获取指定用户的栏目列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<dynamic> GetList(int tableId, int uid)
        {
            //这里用的是量比较小的表进行缓存
            IEnumerable<dynamic> list = new List<dynamic>();
            var dbContext = DbHelper.DbContext();
            // Resolves the user by uid first. A uid of zero or less becomes an empty CurrentUser,
            // whose Uid takes the Custom branch's "return empty" path unless it is flagged super
            // admin.
            string columnIds = GetColumnIds(tableId, uid);
            columnIds = columnIds.Unique<int>();
            if (string.IsNullOrEmpty(columnIds))
            {
                return list;
            }

            var arrIds = columnIds.Split(',');
            list = QueryToDynamic.CacheQuery(dbContext, _Table, c => arrIds.Contains((string)c.Id.ToString()));

            return list;
        }

        /// <summary>
        /// 带数据处理的Select查询，返回字典
        /// </summary>
        /// <param name="dataList"></param>
        /// <returns></returns>
        IEnumerable<dynamic> Select(IEnumerable<dynamic> dataList)
        {
            // Projects each row to an anonymous object holding only Name, Level, ParentId, Id,
            // IsFinal and Xuhao.
            dataList = dataList.Select(c => new
            {
                c.Name,
                c.Level,
                c.ParentId,
                c.Id,
                c.IsFinal,
                c.Xuhao
            });
            return dataList;
        }

        /// <summary>
        /// 获取说有栏目Id(以逗号隔开的字符串)
        /// </summary>
        /// <param name="tableId">信息表Id</param>
        public string GetColumnIds(int tableId)
        {
            string adminColumnIds = "";
            // An unknown tableId returns an empty string, which callers treat as "no columns".
            var infoTableData = new InfoTableBLL(_DbContext).GetData(tableId);
            if (infoTableData == null)
            {
                return adminColumnIds;
            }
            int siteId = infoTableData.SiteId;
            // Loads all columns of the table's site, so that parent lookups can reach columns that
            // belong to other tables.
            var columnList = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.SiteId == siteId);
            foreach (var item in columnList.Where(c => c.TableId == tableId))
            {
                // Each matching column contributes its own id plus the ids
                // CommonDataHelper.GetParentIds returns for it. Ancestors are therefore included
                // even when they are bound to another table. The leading comma and duplicates are
                // left for Unique to normalize.
                adminColumnIds += "," + item.Id + "," + CommonDataHelper.GetParentIds(columnList, (int)item.Id);
            }
            return adminColumnIds.Unique<int>();
        }

        /// <summary>
        /// 获取用户拥有权限的栏目Id(以逗号隔开的字符串)
        /// </summary>
        /// <param name="tableId">信息表Id</param>
        /// <param name="uid">用户Id</param>
        public string GetColumnIds(int tableId, int uid)
        {
            CurrentUser user;
            if (uid > 0)
            {
                MemberBLL memberBLL = new MemberBLL(_DbContext);
                user = memberBLL.GetUser(uid);
            }
            else
            {
                user = new CurrentUser();
            }
            // Delegates with the default FromEnum.Custom, so the user's column permission is
            // applied.
            return GetColumnIds(tableId, user);
        }


        /// <summary>
        /// 获取用户拥有权限的栏目Id(以逗号隔开的字符串)
        /// </summary>
        /// <param name="tableId">信息表Id</param>
        /// <param name="user">用户对象</param>
        public string GetColumnIds(int tableId, CurrentUser user, FromEnum fromEnum = FromEnum.Custom)
        {
            PermissionInformationModel model = null;

            // The table's full column set, used both as the fallback result and as one side of the
            // intersection.
            string homeColumnIds = GetColumnIds(tableId);

            string adminColumnIds = "0";
            switch (fromEnum)
            {
                // Custom mode returns "0" for a null user and the full set for a super admin. For
                // a user with Uid > 0 it reads the perColumn permission; any other user returns
                // empty.
                case FromEnum.Custom://按照登录用户去获取
                    if (user == null)
                    {
                        return "0";
                    }
                    //超级管理员则获取所有,包括不在栏目权限表中的栏目
                    if (user.IsSuperAdmin)
                    {
                        return homeColumnIds;
                    }
                    if (user.Uid > 0)
                    {
                        var admin = new GetInformationPermissionBLL(InformationPermissionType.perColumn, user);
                        model = admin.GetPermission(tableId, _DbContext);
                        if (model == null)
                        {
                            // "0" is deliberately non-empty, so it skips the unrestricted fallback
                            // below and goes through the intersection instead.
                            adminColumnIds = "0";
                        }
                        else
                        {
                            adminColumnIds = model.ColumnIds;
                        }
                    }
                    else
                    {
                        return "";
                    }
                    break;
                // AjaxInformation reads the perVisitContent permission instead and does not treat
                // super admins specially.
                case FromEnum.AjaxInformation://仅对获取的文章数据有权限
                    if (user == null)
                    {
                        return "0";
                    }
                    var adminContent = new GetInformationPermissionBLL(InformationPermissionType.perVisitContent, user);
                    model = adminContent.GetPermission(tableId, _DbContext);
                    if (model == null)
                    {
                        adminColumnIds = "0";
                    }
                    else
                    {
                        adminColumnIds = model.ColumnIds;
                        if (string.IsNullOrEmpty(adminColumnIds))
                        {
                            // An empty permission string is turned into null. This reaches the
                            // fallback below, so an empty grant here means all of the table's
                            // columns.
                            adminColumnIds = null;
                        }
                    }
                    break;
                default:
                    // Any other mode uses the full set, so the intersection returns the home ids
                    // unchanged.
                    adminColumnIds = homeColumnIds;
                    break;
            }

            adminColumnIds = adminColumnIds.Unique<int>();
            //如果为空
            if (string.IsNullOrEmpty(adminColumnIds))
            {
                // Nothing in this method sets CanAdminAllColumn back to false, so once set it
                // stays true for this instance. Note that an empty ColumnIds in Custom mode also
                // lands here.
                CanAdminAllColumn = true;
                return homeColumnIds;
            }
            //获取某信息模型下的所有栏目ID
            string[] arrayHome = homeColumnIds.Split(',');
            // Example: home "3,5,8" and admin "5,9" intersect to "5". An admin value of "0" keeps
            // only a home id that is literally "0".
            string[] arrayAdmin = adminColumnIds.Split(',');

            //取交集
            var intersect = arrayHome.Intersect(arrayAdmin);
            string[] arrInter = intersect.ToArray();
            adminColumnIds = string.Join(",", arrInter);

            return adminColumnIds;
        }

        /// <summary>
        /// 根据当前Id获取栏目实体
        /// </summary>
        /// <param name="columnId"></param>
        /// <returns></returns>
        public dynamic GetData(int columnId)
        {
            // Linear scan over the cached list; returns null when no column has that id.
            return GetList().Where(c => c.Id == columnId).FirstOrDefault();
        }

        /// <summary>
        /// 获取首页栏目
        /// </summary>
        /// <returns></returns>
        public dynamic GetHomeData(int siteId)
        {
            // Returns the first column of the site whose ColumnType equals ColumnTypeEnum.Home, or
            // null if there is none.
            var data = (from item in this.GetList()
                        where item.SiteId == siteId && item.ColumnType == (int)ColumnTypeEnum.Home
                        select item).FirstOrDefault();
            return data;
        }

        /// <summary>
        /// 获取栏目的信息模型表名
        /// </summary>
        /// <param name="columnId">栏目Id</param>
        /// <returns></returns>
        public string GetInfoTable(int columnId)
        {
            string tableName = null;
            var data = this.GetData(columnId);
            if (data != null)
            {
                // The dynamic TableId is converted to int. GetTableName then resolves it; this
                // method returns null when the column is missing.
                int tableId = data.TableId;
                InfoTableBLL blltable = new InfoTableBLL(_DbContext);
                tableName = blltable.GetTableName(tableId);
            }
            return tableName;
        }
        #endregion

        #region 获取带层级的栏目选项

        /// <summary>
        /// 获取带层级分隔的栏目
        /// </summary>
        /// <param name="idList">限定返回的栏目Id</param>
        /// <param name="onlyInfoColumnType">仅信息栏目类型（不包括自定义栏目那些）</param> 
        /// <returns></returns>
        public IEnumerable<OptionsItem> getColumnPathOption(IEnumerable<int> idList, bool onlyInfoColumnType = true)
        {
            ICollection<OptionsItem> list = new List<OptionsItem>();
            // The HashSet drops duplicate ids, so each column yields at most one option.
            var hashedValues = new HashSet<int>(idList);
            SiteBLL bllSite = new SiteBLL(_DbContext);
            foreach (int sid in hashedValues)
            {
                StringBuilder builder = new StringBuilder();
                var model = this.GetData(sid);
                int siteId = 0;
                if (model != null)
                {
                    if (onlyInfoColumnType)
                    {
                        // With onlyInfoColumnType set, only Data columns bound to a table (TableId
                        // > 0) are kept. Missing columns, and columns whose site is missing, are
                        // also skipped.
                        if (model.ColumnType != (int)ColumnTypeEnum.Data || model.TableId <= 0)
                        {
                            continue;
                        }
                    }
                    siteId = model.SiteId;
                    var modelSite = bllSite.GetData(siteId);
                    if (modelSite != null)
                    {
                        builder.Append(modelSite.Remark + ">");
                        // The site's full tree is rebuilt for each id to find the ancestor labels.
                        var optionsList = this.GetTreeOptionsList(siteId);
                        // The label is the site Remark, then ">", then the labels from
                        // GetParentLabelList joined by ">". If those labels are News and Local,
                        // the label reads "Main>News>Local".
                        builder.Append(string.Join(">", IEnumerableHelper.GetParentLabelList(optionsList, sid)));
                        list.Add(new OptionsItem() { value = sid, label = builder.ToString() });
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// 根据父栏目Id获取父栏目实体
        /// </summary>
        /// <param name="parentId">父栏目Id</param>
        /// <returns></returns>
        public dynamic GetParentData(int parentId)
        {
            // The @id parameter must be set on the context before the query, which reads the
            // database directly rather than the cache. Only a non-final column (isFinal=0) is
            // returned as a parent.
            _DbContext.SetDbParamter(new { id = parentId });
            return QueryToDynamic.QueryFirst(_DbContext, _Table, "*", "id=@id and isFinal=0");
        }
        #endregion

        #region 判断栏目是否有相关

        /// <summary>
        /// 判断【栏目】是否存在
        /// </summary>
        /// <param name="columnId">主键Id</param>
        public bool IsExists(int columnId)
        {
            return this.GetList().Where(c => c.Id == columnId).FirstOrDefault() != null;
        }

        /// <summary>
        /// 判断指定的站点是否已经有首页
        /// </summary>
        /// <param name="siteId">站点Id</param>
        /// <param name="id">栏目Id</param>
        /// <returns></returns>
        public bool HasHomeColumn(int siteId, int id)
        {
            // An id of 0 checks for a new column: any existing columnType 0 row for the site means
            // a home already exists.
            if (id == 0)
            {
                return DbDataBasicMethod.IsExists(_DbContext, _Table, "siteId", siteId, "columnType = 0");
            }
            else
            {
                _DbContext.SetDbParamter(new { siteId = siteId });
                // A null field result becomes 0 through ??, meaning the site has no home column.
                int homeColumnId = (int)(DbDataBasicMethod.GetField(_DbContext, _Table, "id", "columnType=0 and siteId=@siteId") ?? 0);

                if (homeColumnId == 0)
                {
                    return false;
                }
                else if (homeColumnId == id)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

        }
        #endregion

        #region 栏目操作
        /// <summary>
        /// 获取栏目
        /// </summary>
        /// <returns></returns>
        public dynamic GetColumn(int siteId, string columnPath)
        {
            var dataList = this.GetList();

            if (string.IsNullOrEmpty(columnPath))
            {
                // An empty path resolves to the site's level-1 Home column.
                return dataList.Where(item => item.SiteId == siteId && item.Level == 1 && item.ColumnType == (int)ColumnTypeEnum.Home).FirstOrDefault();
            }

            string[] arrColumnPath = columnPath.Split('/');
            List<string> columnList = new List<string>();
            foreach (string item in arrColumnPath)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    columnList.Add(item);
                }
            }
            // Empty segments are dropped, so "/news//local/" becomes "news/local" before the
            // case-insensitive comparison with Path.
            columnPath = string.Join("/", columnList);

            var data = dataList.Where(item => item.SiteId == siteId && ((string)item.Path).Equals(columnPath, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            return data;
        }

        /// <summary>
        /// 删除栏目关联的一切
        /// </summary>
        /// <param name="columnId"></param>
        public void DeleteRelative(int columnId)
        {
            // Rebuilds the id/parent links from the cache so the subtree under columnId can be
            // walked.
            var list = this.GetList().Select(c => new TreeOptionsItem() { value = c.Id, label = c.Name, parentValue = c.ParentId });
            // The table name is taken from columnId alone and applied to every id in the subtree.
            // The pa_column rows themselves are not deleted here.
            string tableName = this.GetInfoTable(columnId);
            var children = list.GetChildrenValueList(columnId);
            foreach (int childrenId in children)
            {
                //删除栏目模板设置
                new ColumnTemplateSetBLL(_DbContext).Delete(childrenId);
                //删除栏目自定义URL
                new ColumnSeoSetBLL(_DbContext).Delete(childrenId);
                //删除栏目内容设置
                new ColumnContentSetBLL(_DbContext).Delete(childrenId);
                //删除栏目缓存
                WebUrlBuildBLL.RemoveColumnUrlDicKey(childrenId);
                if (!string.IsNullOrEmpty(tableName))
                {
                    //删除扩展设置
                    new InfoSubColumnSetBLL(tableName, _DbContext).DeleteByColumnId(childrenId);
                }
            }
        }

        /// <summary>
        /// 清理栏目关联的无效数据(如模板设置，seo设置，内容设置)
        /// </summary>
        public void ClearRelativeInvalidate()
        {
            // Calls ClearInvalidate on the template, SEO and content setting tables.
            new ColumnTemplateSetBLL(_DbContext).ClearInvalidate();
            new ColumnSeoSetBLL(_DbContext).ClearInvalidate();
            new ColumnContentSetBLL(_DbContext).ClearInvalidate();
        }

        /// <summary>
        /// 复制栏目方法
        /// </summary>
        /// <param name="copySiteId"></param>
        /// <param name="targetSiteId"></param>
        public void CopyColumn(int copySiteId, int targetSiteId)
        {
            var dataList = GetList().Where(c => c.SiteId == copySiteId);
            // Starts from the root columns (ParentId 0) in Xuhao order, so each parent is inserted
            // before its children.
            foreach (var columnModel in dataList.Where(c => c.ParentId == 0).OrderBy(c => c.Xuhao))
            {
                // The row is accessed as a dictionary so all of its columns can be copied without
                // naming them. SiteId is overwritten with the target site.
                IDictionary<string, dynamic> source = columnModel;
                source["SiteId"] = targetSiteId;
                DbKeyValueList sourceData = new DbKeyValueList();
                foreach (var keyValueItem in source)
                {
                    // Id is excluded so that the insert assigns a new key. The old id is still
                    // read below to find the children.
                    if (!keyValueItem.Key.Equals("Id", StringComparison.OrdinalIgnoreCase))
                    {
                        sourceData.Add(keyValueItem.Key, keyValueItem.Value);
                    }
                }
                int columnId = source["Id"];
                // The value Insert returns becomes the parent id for the copied children.
                int newId = DbDataBasicMethod.Insert(_DbContext, _Table, sourceData, true);
                // Only columns of the source site are passed down, so children from other sites
                // are never matched.
                CopyClildrenColumn(dataList, targetSiteId, columnId, newId);
            }
            return;
        }

        /// <summary>
        /// 复制栏目方法
        /// </summary>
        /// <param name="sourceColumnList"></param>
        /// <param name="targetSiteId"></param>
        /// <param name="parentOldId"></param>
        /// <param name="parentNewId"></param>
        public void CopyClildrenColumn(IEnumerable<dynamic> sourceColumnList, int targetSiteId, int parentOldId, int parentNewId)
        {
            // Selects the direct children of the old parent. Each child is rewired to the new
            // parent id and the target site, then recursed into with its own old/new id pair, so
            // the recursion depth equals the tree depth.
            var dataList = sourceColumnList.Where(c => c.ParentId == parentOldId);
            foreach (var columnModel in dataList.OrderBy(c => c.Xuhao))
            {
                IDictionary<string, dynamic> source = columnModel;
                source["SiteId"] = targetSiteId;
                source["ParentId"] = parentNewId;
                DbKeyValueList sourceData = new DbKeyValueList();
                foreach (var keyValueItem in source)
                {
                    if (!keyValueItem.Key.Equals("Id", StringComparison.OrdinalIgnoreCase))
                    {
                        sourceData.Add(keyValueItem.Key, keyValueItem.Value);
                    }
                }
                int columnId = source["Id"];
                int newId = DbDataBasicMethod.Insert(_DbContext, _Table, sourceData, true);
                // The full source list is passed again rather than dataList, because grandchildren
                // are not among the current children.
                CopyClildrenColumn(sourceColumnList, targetSiteId, columnId, newId);
            }
            return;
        }

        #endregion
    }
}
