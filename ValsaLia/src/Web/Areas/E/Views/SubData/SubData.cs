/*
 * Serves list, detail, add/edit, delete and first-record requests for a set of child records,
 * using one shared MvcControllerContext. Each method reads request values from the context's Data.
 * It turns them into parameterised SQL condition text plus database parameters on that same
 * context, then hands the context to ListBLL, DetailBLL, AddBLL, EditBLL or DeleteBLL. All methods
 * write into the context's Data, SqlCondition and DbContext. A caller who is not an admin is
 * limited by an extra uid condition in listing, detail, edit and delete, and by an ownership check
 * in FirstData.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;

namespace ValsaLia.Web.Areas.E.Views.SubData
{
    public class SubData
    {
        /// <summary>
        /// When false, queries are narrowed to rows whose uid equals _Uid.
        /// </summary>
        private bool isAdmin;
        /// <summary>
        /// Uid of the current user, captured once in the constructor and compared with each row's
        /// uid.
        /// </summary>
        private int _Uid;
        /// <summary>
        /// Context whose Data, SqlCondition, ListOrder, PageInfo and DbContext every method reads
        /// and writes.
        /// </summary>
        private MvcControllerContext _MvcConetxt;

        public SubData(MvcControllerContext mvcConetxt)
        {
            _MvcConetxt = mvcConetxt;
            _Uid = mvcConetxt.CurrentUser.Uid;
            // Any non-empty RoleIds grants the same unrestricted access as super admin; only a
            // user who is not super admin and has null or empty RoleIds is restricted.
            if (mvcConetxt.CurrentUser.IsSuperAdmin || !string.IsNullOrEmpty(mvcConetxt.CurrentUser.RoleIds))
            {
                isAdmin = true;
            }
            else
            {
                isAdmin = false;
            }
        }

        public IEnumerable<object> ListData()
        {
            NameValueCollection filter = _MvcConetxt.Data;
            int parentId = StringHelper.Format<int>(filter["parentId"]);
            string parentGuid = StringHelper.Format<string>(filter["parentGuid"]);
            int pagesize = StringHelper.Format<int>(filter["pagesize"]);
            int _pagesize = StringHelper.Format<int>(filter["_pagesize"]);
            // An explicit pagesize wins; when it formats to 0, _pagesize is used, so pagesize=0
            // with _pagesize=20 gives pages of 20.
            if (pagesize == 0) { pagesize = _pagesize; }
            int currentpage = StringHelper.Format<int>(filter["currentpage"]);
            string order = filter["order"];
            string _order = filter["_order"];
            // order falls back to _order only when it is null or empty.
            if (string.IsNullOrEmpty(order)) { order = _order; }

            var container = _MvcConetxt;


            // The parentId condition always applies; when parentId is 0, rows are also narrowed by
            // parentGuid and state 0.
            string sqlWhere = "parentId=@parentId";
            container.DbContext.AddDbParamter("@parentId", parentId);
            if (parentId == 0)  //直下级
            {
                sqlWhere += " and parentGuid=@parentGuid and [state]=@state";
                container.DbContext.AddDbParamter("@parentGuid", parentGuid);
                container.DbContext.AddDbParamter("state", 0);
            }

            //检查是否匹配搜索
            var searchKeyword = StringHelper.Format<string>(filter["searchKeyword"]);
            // The keyword filter only applies when searchField equals username ignoring case;
            // other fields are not searched. The keyword is wrapped in % for a contains match, so
            // abc matches xabcy.
            if (!string.IsNullOrEmpty(searchKeyword) && StringHelper.Format<string>(filter["searchField"]).ToLower() == "username")
            {
                sqlWhere += " and username like @username";
                container.DbContext.AddDbParamter("@username", "%" + searchKeyword + "%");
            }

            //验证只能列出当前用户自身的数据
            if (!isAdmin)
            {
                _MvcConetxt.DbContext.AddDbParamter("uid", _Uid);
                sqlWhere += " and uid=@uid";
            }

            // Condition and order are stored on the context before ListBLL.List runs, because List
            // receives only the container.
            container.SqlCondition = sqlWhere;
            container.ListOrder = order;
            PageInfo pageInfo = container.PageInfo;

            ListBLL list = new ListBLL();
            pageInfo.CurrentPage = currentpage;
            pageInfo.PageSize = pagesize;
            var items = list.List(container);
            return items;
        }

        /// <summary>
        /// An id that formats to 0 or less creates a record through AddBLL; any positive id goes
        /// through Edit, which adds the ownership and parent conditions.
        /// </summary>
        public TipsInfo Set()
        {
            if (StringHelper.Format<int>(_MvcConetxt.Data["id"]) <= 0)  //Add
            {
                AddBLL add = new AddBLL();
                return add.Add(_MvcConetxt);
            }
            else //edit
            {
                return Edit();
            }
        }

        /// <summary>
        /// 取得当前节点下第一条数据，不存在就创建一条，常用于折叠菜单单设置
        /// </summary>
        public dynamic FirstData(ref int detailId)
        {
            // detailId is only written when a record is found; otherwise it keeps the caller's
            // value.
            var dbContext = _MvcConetxt.DbContext;
            string table = _MvcConetxt.Table;

            //构建查询条件查适合当前模型的首条记录
            string sqlCondition = "[parentId]=@parentId";
            NameValueCollection filter = _MvcConetxt.Data;
            string parentGuid = StringHelper.Format<string>(filter["parentGuid"]);
            int parentId = StringHelper.Format<int>(filter["parentId"]);

            dbContext.SetDbParamter("@parentId", parentId);
            if (parentId == 0)  //没有根目录，检查parentGuid是不是存在
            {
                sqlCondition += " and [parentGuid]=@parentGuid";
                dbContext.AddDbParamter("@parentGuid", parentGuid);
                dbContext.AddDbParamter("@state", 0);
            }
            else  //存在根目录，只检查state是否是1,就不怕数据越权
            {
                dbContext.AddDbParamter("@state", 1);
            }

            // state is 0 for records under a parentGuid (parentId 0) and 1 for records under a
            // real parent row; this condition is appended after either branch.
            sqlCondition += " and [state]=@state";

            dbContext.ExecutedInitDbParamter = false;
            // QueryFirst returns the first matching row of the context's table as a dynamic
            // object, or null when none match.
            var m = QueryToDynamic.QueryFirst(dbContext, table, "*", sqlCondition);
            DetailBLL detailbll = new DetailBLL();
            if (m != null)
            {
                detailbll.FormatModel(table, (IDictionary<string, object>)m, dbContext);

                // detailId is set before the ownership check, so it already holds the row's Id
                // when the exception below is thrown.
                detailId = m.Id;
                if (!isAdmin && m.Uid != _Uid)
                {
                    throw new Exception("对不起，你没有权限！");
                }
            }
            else
            {
                // When nothing matches, DetailBLL supplies an empty model for the table.
                m = detailbll.GetEmptyModel(_MvcConetxt.Table, dbContext);
            }
            return m;
        }

        public TipsInfo Delete()
        {
            NameValueCollection filter = _MvcConetxt.Data;
            TipsInfo tipsInfo = _MvcConetxt.TipsInfo;
            string sqlCondition = "";
            // These fragments start with and; uid limits ordinary members to their own rows, and
            // parentId is only added when it is positive.
            if (!isAdmin)
            {
                _MvcConetxt.DbContext.AddDbParamter("uid", _Uid);
                sqlCondition += "and [uid]=@uid";
            }
            int parentId = StringHelper.Format<int>(filter["parentId"]);
            if (parentId > 0)
            {
                _MvcConetxt.DbContext.AddDbParamter("parentId", parentId);
                sqlCondition += " and parentId=@parentId ";
            }
            _MvcConetxt.SqlCondition = sqlCondition;


            DeleteBLL deleteBLL = new DeleteBLL();
            // The using block disposes the context's DbContext on every exit, including the early
            // return on a failed delete, which leaves the transaction uncommitted.
            using (_MvcConetxt.DbContext)
            {
                _MvcConetxt.DbContext.TransactionBegin();
                // The ids field is tried first, and the single id is used only when that yields an
                // empty string, so either ids=3,5 or id=3 selects rows.
                string ids = StringHelper.Unique<int>(filter["ids"]);
                if (ids == "")
                {
                    ids = StringHelper.Unique<int>(filter["id"]);
                }
                if (!string.IsNullOrEmpty(ids))
                {
                    string[] idArr = ids.Split(',');
                    for (int i = 0; i < idArr.Length; i++)
                    {
                        // Each id is written into Data[id] because DeleteBLL.Delete takes only the
                        // context; the first delete whose State is 0 ends the loop, and that
                        // result is returned.
                        _MvcConetxt.Data["id"] = idArr[i];
                        tipsInfo = deleteBLL.Delete(_MvcConetxt);
                        if (tipsInfo.State == 0)
                        {
                            return tipsInfo;
                        }
                    }
                }
                // Commit happens only when the last result has State 1; with no ids at all, this
                // is the context's original TipsInfo.
                if (tipsInfo.State == 1)
                {
                    _MvcConetxt.DbContext.TransactionCommit();
                }
            }
            return tipsInfo;
        }

        public dynamic Detail()
        {
            NameValueCollection filter = _MvcConetxt.Data;
            int parentId = StringHelper.Format<int>(filter["parentId"]);

            DetailBLL detailBLL = new DetailBLL();
            string sqlCondition = "";
            // The parentId and uid conditions are joined with and only when both exist. For a
            // member with parentId 5 this gives [parentId]=@parentId and [uid]=@uid, while an
            // admin with parentId 0 leaves SqlCondition untouched.
            if (parentId > 0)
            {
                sqlCondition = " [parentId]=@parentId ";
                _MvcConetxt.DbContext.AddDbParamter("parentId", parentId);
                _MvcConetxt.SqlCondition = sqlCondition;
            }
            if (!isAdmin)
            {
                _MvcConetxt.DbContext.AddDbParamter("uid", _Uid);
                sqlCondition += (sqlCondition == "" ? "" : " and ") + " [uid]=@uid ";
                _MvcConetxt.SqlCondition = sqlCondition;
            }

            return detailBLL.Detail(_MvcConetxt);
        }

        public TipsInfo Edit()
        {
            NameValueCollection filter = _MvcConetxt.Data;
            EditBLL editBLL = new EditBLL();
            string sqlCondition = "";
            // Unlike in Detail, both fragments start with and, the same shape that Delete passes
            // to its BLL.
            if (!isAdmin)
            {
                _MvcConetxt.DbContext.AddDbParamter("uid", _Uid);
                sqlCondition += " and uid=@uid";
            }
            int parentId = StringHelper.Format<int>(filter["parentId"]);
            if (parentId > 0)
            {
                _MvcConetxt.DbContext.AddDbParamter("parentId", parentId);
                sqlCondition += " and parentId=@parentId ";
            }
            _MvcConetxt.SqlCondition = sqlCondition;

            return editBLL.Edit(_MvcConetxt);
        }
    }
}
