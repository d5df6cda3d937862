/*
 * Handles listing, fetching, saving and deleting of sub-table rows that belong to a parent record.
 * Rows are matched by a numeric parentId, or, when parentId is 0, by the parent's Guid together
 * with a state value. Each public method reads request values from the shared MvcControllerContext
 * and appends parameterized conditions to SqlCondition and the DbContext parameters. It then hands
 * the context to ListBLL, AddBLL, EditBLL, DeleteBLL or DetailBLL. For users without admin rights,
 * every path also adds a uid condition. AddAllChildSubData lets a parent save walk JSON arrays in
 * its sub-table fields and add or edit each child row through a temporary context that shares the
 * parent's DbContext.
 */
using System;
using System.Collections.Generic;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.BLL
{
    public class SubDataBLL
    {
        /// <summary>
        /// True when the user is a super admin or has any non-empty RoleIds, for example RoleIds
        /// "3". Admins skip every uid filter and ownership check below.
        /// </summary>
        private bool isAdmin=false;
        private int _Uid;
        private MvcControllerContext _MvcConetxt;
        /// <summary>
        /// Reads CurrentUser once, so the context must already carry its user. AddAllChildSubData
        /// copies the parent's user onto each temporary context before constructing this class.
        /// </summary>
        public SubDataBLL(MvcControllerContext mvcConetxt)
        {
            _MvcConetxt = mvcConetxt;
            _Uid = mvcConetxt.CurrentUser.Uid;
            if(mvcConetxt.CurrentUser.IsSuperAdmin || !string.IsNullOrEmpty(mvcConetxt.CurrentUser.RoleIds))
            {
                isAdmin = true;
            }
            else
            {
                isAdmin = false;
            }
        }
        /// <summary>
        /// Builds the WHERE clause and paging on the context, then lets ListBLL run the query. A
        /// nonzero parentId filters only by parent. A parentId of 0 also requires a matching
        /// parentGuid and state 0.
        /// </summary>
        public IEnumerable<object> ListData()
        {
            var request = _MvcConetxt.Data;
            int parentId = StringHelper.Format<int>(request["parentId"]);
            string parentGuid = StringHelper.Format<string>(request["parentGuid"]);
            int pageSize = StringHelper.Format<int>(request["pagesize"]);
            int pageSize2 = StringHelper.Format<int>(request["_pagesize"]);
            // "pagesize" wins. When it formats to 0, "_pagesize" is used, so a request with only
            // _pagesize=20 pages by 20.
            if (pageSize == 0)
            {
                pageSize = pageSize2;
            }
            int currentPage = StringHelper.Format<int>(request["currentpage"]);
            string orderBy = request["_orderBy"];
            var mvcConetxt = _MvcConetxt;
            CurrentUser user = new CurrentUser();
            string sqlWhere = "parentId=@parentId";
            mvcConetxt.DbContext.AddDbParamter("@parentId", parentId);
            if (parentId == 0)
            {
                sqlWhere += " and parentGuid=@parentGuid and [state]=@state";
                mvcConetxt.DbContext.AddDbParamter("@parentGuid", parentGuid);
                mvcConetxt.DbContext.AddDbParamter("state", 0);
            }
            //搜索
            var searchKeyword = StringHelper.Format<string>(request["searchKeyword"]);
            if (!string.IsNullOrEmpty(searchKeyword))
            {
                var searchField = StringHelper.Format<string>(request["searchField"]);
                // The keyword is applied only when searchField is "username", compared
                // case-insensitively. Any other field leaves the keyword unused.
                if (searchField.ToLower() == "username")
                {
                    sqlWhere += " and username like @username";
                    // Wrapping the keyword in wildcards turns "bob" into "%bob%", a substring
                    // match.
                    mvcConetxt.DbContext.AddDbParamter("@username", "%" + searchKeyword + "%");
                }
            }

            if (!isAdmin)
            {
                _MvcConetxt.DbContext.AddDbParamter("uid", _Uid);
                sqlWhere += " and uid=@uid";
            }
            // ListBLL takes the filter and the sort order from the context rather than from
            // arguments, so both must be set before List is called.
            mvcConetxt.SqlCondition = sqlWhere;
            mvcConetxt.ListOrder = orderBy;
            PageInfo pageInfo = mvcConetxt.PageInfo;
            ListBLL list = new ListBLL();
            // Paging values are written onto the PageInfo taken from the context just before the
            // list call.
            pageInfo.CurrentPage = currentPage;
            pageInfo.PageSize = pageSize;
            return list.List(mvcConetxt);

        }
        /// <summary>
        /// An id that formats to 0 or less means a new row and goes to AddBLL. Any positive id goes
        /// through Edit, which carries the uid and parentId checks.
        /// </summary>
        public TipsInfo Set()
        {
            if (StringHelper.Format<int>(_MvcConetxt.Data["id"]) <= 0)
            {
                AddBLL add = new AddBLL();
                return add.Add(_MvcConetxt);
            }
            else
            {
                return Edit();
            }
        }
        /// <summary>
        /// Returns the first row for the parent, formatted by DetailBLL, or an empty model when
        /// none exists. Guid-matched rows (parentId 0) must have state 0, and rows matched by
        /// parentId must have state 1. The row's Id is written to detailId, which stays unchanged
        /// when no row is found.
        /// </summary>
        public dynamic FirstData(ref int detailId)
        {
            DataBaseContext db = _MvcConetxt.DbContext;
            string contentTable = _MvcConetxt.Table;
            string sqlWhere = "[parentId]=@parentId";
            var request = _MvcConetxt.Data;
            string parentGuid = StringHelper.Format<string>(request["parentGuid"]);
            int parentId = StringHelper.Format<int>(request["parentId"]);
            db.SetDbParamter("@parentId", parentId);
            if (parentId == 0)
            {
                sqlWhere += " and [parentGuid]=@parentGuid";
                db.AddDbParamter("@parentGuid", parentGuid);
                db.AddDbParamter("@state", 0);
            }
            else
            {
                db.AddDbParamter("@state", 1);
            }
            sqlWhere += " and [state]=@state";
            db.ExecutedInitDbParamter = false;
            dynamic m = QueryToDynamic.QueryFirst(db, contentTable, "*", sqlWhere);

            DetailBLL detail = new DetailBLL();
            if (m != null)
            {
                detail.FormatModel(contentTable, (IDictionary<string, object>)m, db);
                detailId = m.Id;
                // The ownership check runs after FormatModel and after detailId is assigned, so
                // the caller's detailId is already set even when this throws.
                if (!isAdmin)
                {
                    if (m.Uid != _Uid)
                    {
                        throw new Exception("对不起，你没有权限！");
                    }
                }
            }
            else
            {
                m = detail.GetEmptyModel(_MvcConetxt.Table, db);
            }
            return m;


        }
        /// <summary>
        /// Builds optional uid and parentId conditions, then deletes each requested id inside one
        /// transaction. The transaction is committed only when the final TipsInfo has State 1.
        /// </summary>
        public TipsInfo Delete()
        {
            var request = _MvcConetxt.Data;
            TipsInfo tipsInfo = _MvcConetxt.TipsInfo;
            string sqlWhere = "";
            if (!isAdmin)
            {
                _MvcConetxt.DbContext.AddDbParamter("uid", _Uid);
                sqlWhere += "and [uid]=@uid";
            }
            int parentId = StringHelper.Format<int>(request["parentId"]);

            if (parentId > 0)
            {
                _MvcConetxt.DbContext.AddDbParamter("parentId", parentId);
                sqlWhere += " and parentId=@parentId ";
            }
            _MvcConetxt.SqlCondition = sqlWhere;



            DeleteBLL delete = new DeleteBLL();
            using (_MvcConetxt.DbContext)
            {
                _MvcConetxt.DbContext.TransactionBegin();
                string ids = StringHelper.Unique<int>(request["ids"]);
                // "id" is consulted only when the "ids" value yields an empty string.
                if (ids == "")
                {
                    ids = StringHelper.Unique<int>(request["id"]);
                }
                if (!string.IsNullOrEmpty(ids))
                {
                    string[] idArray = ids.Split(',');
                    // Each pass overwrites Data["id"] so DeleteBLL sees one id at a time. The
                    // first result with State 0 returns at once without committing.
                    for (int i = 0; i < idArray.Length; i++)
                    {
                        _MvcConetxt.Data["id"] = idArray[i];
                        tipsInfo = delete.Delete(_MvcConetxt);
                        if (tipsInfo.State == 0)
                        {
                            return tipsInfo;
                        }
                    }
                }
                // With no ids at all, the commit depends on whatever state the context's TipsInfo
                // already had.
                if (tipsInfo.State == 1)
                {
                    _MvcConetxt.DbContext.TransactionCommit();
                }
            }

            return tipsInfo;
        }
        /// <summary>
        /// Narrows DetailBLL's lookup by parent and, for non-admins, by owner. When neither
        /// applies, SqlCondition is left as the context already had it.
        /// </summary>
        public dynamic Detail()
        {
            var request = _MvcConetxt.Data;
            int parentId = StringHelper.Format<int>(request["parentId"]);
            DetailBLL detail = new DetailBLL();
            string whereStr = "";
            if (parentId > 0)
            {
                whereStr = " [parentId]=@parentId ";
                _MvcConetxt.DbContext.AddDbParamter("parentId", parentId);
                _MvcConetxt.SqlCondition = whereStr;
            }
            if (!isAdmin)
            {
                _MvcConetxt.DbContext.AddDbParamter("uid", _Uid);
                // Joins the pieces without a leading "and". A non-admin with parentId 5 gets "
                // [parentId]=@parentId  and  [uid]=@uid ".
                whereStr += (whereStr == "" ? "" : " and ") + " [uid]=@uid ";
                _MvcConetxt.SqlCondition = whereStr;
            }
            return detail.Detail(_MvcConetxt);
        }
        public TipsInfo Edit()
        {
            var request = _MvcConetxt.Data;
            EditBLL edit = new EditBLL();
            string sqlWhere = "";
            if (!isAdmin)
            {
                _MvcConetxt.DbContext.AddDbParamter("uid", _Uid);
                sqlWhere += " and uid=@uid";
            }

            int parentId = StringHelper.Format<int>(request["parentId"]);
            if (parentId > 0)
            {
                _MvcConetxt.DbContext.AddDbParamter("parentId", parentId);
                sqlWhere += " and parentId=@parentId ";
            }
            _MvcConetxt.SqlCondition = sqlWhere;
            // keeps uid/parentId through the checks' queries (EditDAL turns it back on)
            _MvcConetxt.DbContext.ExecutedInitDbParamter = false;
            return edit.Edit(_MvcConetxt);
        }
        /// <summary>
        /// For each updatable sub-table field of the parent table, it parses the posted JSON array
        /// and saves every element as a child row. Each row is stamped with the parent's id and
        /// Guid. Rows with a positive Id are edited and the rest are added. It returns the last
        /// TipsInfo, or the parent's own TipsInfo when no field held data.
        /// </summary>
        internal static TipsInfo AddAllChildSubData(MvcControllerContext parentContext, int parentId, string postTye = "add")
        {
            var parentGuid = parentContext.Data["Guid"];
            FieldBLL fieldB = new FieldBLL(parentContext.DbContext);
            var subTableFields = fieldB.GetCanUpdateSubTableFields(parentContext.Table, parentContext.From, postTye);
            SubTableBLL subTableB = new SubTableBLL(parentContext.DbContext);
            AddBLL add = new AddBLL();
            TipsInfo tipsInfo = parentContext.TipsInfo;
            foreach (FieldModel item in subTableFields)
            {
                var data = parentContext.Data[item.Name];
                if (!string.IsNullOrEmpty(data))
                {
                    string subTableName = subTableB.GetName(parentContext.Table, item.Name);
                    // Values that lack a resolvable sub-table name or are not wrapped in "[" and
                    // "]" are skipped without any change to the result.
                    if (!string.IsNullOrEmpty(subTableName) && data.StartsWith("[") && data.EndsWith("]"))
                    {
                        try
                        {
                            var subdatas = JsonHelper.DeserializeObject<IEnumerable<Dictionary<string, object>>>(data);
                            foreach (var subContentInfo in subdatas)
                            {
                                var subData = IEnumerableHelper.FormatNameValueCollection(subContentInfo);
                                int subDataId = StringHelper.Format<int>(subData["Id"]);
                                // The stamped values replace any ParentId or Guid in the JSON.
                                // With parentId 12, the element {"Id":0,"Name":"x"} is added with
                                // ParentId "12".
                                subData["ParentId"] = parentId.ToString();
                                subData["Guid"] = parentGuid;
                                // The temporary context reuses the parent's DbContext object and
                                // TipsInfo, so child saves run on the same database context as the
                                // parent.
                                MvcControllerContext tempContext = new MvcControllerContext(parentContext.DbContext);
                                tempContext.Table = subTableName;
                                tempContext.TipsInfo = parentContext.TipsInfo;
                                tempContext.IncludeAttachments = true;
                                tempContext.IncludeCustomField = true;
                                tempContext.TableType = TableTypeEnum.Html;
                                tempContext.From = parentContext.From;
                                tempContext.CurrentUser = parentContext.CurrentUser;
                                tempContext.Data = subData;
                                if (subDataId > 0)
                                {
                                    // A fresh SubDataBLL is built per row so that isAdmin and uid
                                    // come from this row's context. Edit then applies the same uid
                                    // restriction as a direct edit.
                                    SubDataBLL subDataBLL = new SubDataBLL(tempContext);
                                    tipsInfo = subDataBLL.Edit();
                                }
                                else
                                {
                                    tipsInfo = add.Add(tempContext);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A parse or save exception is turned into a failed result carrying
                            // the exception message, rather than propagating.
                            tipsInfo.State = 0;
                            tipsInfo.Msg = ex.Message;
                        }
                        // State is checked only after a field's whole array. A row that fails
                        // without throwing does not stop later rows of the same field, but it does
                        // stop all later fields.
                        if (tipsInfo.State == 0)
                        {
                            return tipsInfo;
                        }
                    }
                }

            }
            return tipsInfo;
        }
    }
}
