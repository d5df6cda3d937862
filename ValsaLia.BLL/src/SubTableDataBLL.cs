/*
 * Reads and changes rows of a child table whose name comes from the caller or from a field's
 * settings. The rows are grouped by a state column (-1, 0, 1) and linked to a parent through
 * parentId. It also stores per-record SEO and template settings in tables named by adding a suffix
 * to an info table, keyed by detailId. Writing a blank setting deletes its row. Otherwise the row
 * is updated if one exists, or inserted if not. The parameterised queries set their first
 * parameter with SetDbParamter and add the second with AddDbParamter on the shared context just
 * before each query.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Web;
using System.Data;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using ValsaLia.Common;
using System.Linq;
namespace ValsaLia.BLL
{
    public class SubTableDataBLL
    {
        private DataBaseContext _DbContext;
        private string _SubTable;
        /// <summary>
        /// Uses the given context and table name, and throws unless SubTableBLL reports that the
        /// table exists.
        /// </summary>
        public SubTableDataBLL(string table, DataBaseContext dbContext)
        {
            _DbContext = dbContext;
            _SubTable = table;
            SubTableBLL subBLL = new SubTableBLL(_DbContext);
            if (!subBLL.IsExists(_SubTable))
                throw new Exception("未找到附属表");
        }
        /// <summary>
        /// 给可以设置附属表的字段使用
        /// </summary>
        /// <param name="fieldId"></param>
        public SubTableDataBLL(int fieldId)
        {
            // This constructor creates its own context through DbHelper instead of receiving one.
            _DbContext = DbHelper.DbContext();
            FieldBLL fieldBLL = new FieldBLL(_DbContext);
            FieldModel field = fieldBLL.GetData(fieldId);
            if (field == null)
                throw new Exception("无效的FieldId值");
            SubTableBLL SubBLL = new SubTableBLL(_DbContext);
            // The child table name is looked up from the field's table name and field name, and a
            // null result throws.
            _SubTable = SubBLL.GetName(field.TableName, field.Name);
            if (_SubTable == null)
                throw new Exception("未找到附属表");
        }
        /// <summary>
        /// Runs three separate scalar queries and returns an anonymous object whose hidden, normal
        /// and adopt members are the row counts for states -1, 0 and 1.
        /// </summary>
        public object Count()
        {
            return new
            {
                hidden = (int)DbDataBasicMethod.GetField(_DbContext, "select count(id) as co from " + _SubTable + " where state=-1"),
                normal = (int)DbDataBasicMethod.GetField(_DbContext, "select count(id) as co from " + _SubTable + " where state=0"),
                adopt = (int)DbDataBasicMethod.GetField(_DbContext, "select count(id) as co from " + _SubTable + " where state=1")
            };
        }
        public void SetState(string ids, int state)
        {
            // The id list is passed through StringHelper.Unique<int>, and nothing is updated when
            // the result is null or empty.
            ids = StringHelper.Unique<int>(ids, "");
            if (!string.IsNullOrEmpty(ids))
                DbDataBasicMethod.Update(_DbContext, _SubTable, "state", state, "[id] in (" + ids + ")");
        }
        /// <summary>
        /// 统计某数据的子数据数
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public int Count(int parentId)
        {
            // A parentId of zero or below returns 0 without querying.
            if (parentId <= 0)
                return 0;
            _DbContext.SetDbParamter("state", 1);
            _DbContext.AddDbParamter("parentId", parentId);
            // Only rows with state 1 are counted, so rows hidden by DeleteRepeat or SetState drop
            // out of this count.
            return (int)DbDataBasicMethod.GetField(_DbContext, _SubTable, "count(id) as co", "state=@state and parentId=@parentId");
        }
        /// <summary>
        /// Deletes each row with state 0 or below by putting its id into context.Data["id"] and
        /// calling DeleteBLL.Delete. It stops at the first result whose State is 0 and returns that
        /// result. With no matching rows it returns context.TipsInfo unchanged.
        /// </summary>
        public TipsInfo ClearInvalidData(MvcControllerContext context)
        {
            TipsInfo tips = context.TipsInfo;
            DeleteBLL DeleteBLL = new DeleteBLL();
            // ToList loads every matching row before any deletion runs, and the query uses
            // context.DbContext rather than _DbContext.
            foreach (var r in QueryToDynamic.Query(context.DbContext, _SubTable, "id", "[state]<=0").ToList())
            {
                context.Data["id"] = r.Id.ToString();
                tips = DeleteBLL.Delete(context);
                if (tips.State == 0)
                    return tips;
            }
            return tips;
        }
        /// <summary>
        /// 该方法目前仅限用于主表与详细表的读取
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> GetDataList(int parentId,string fields = "*", string orderBy = "id desc", PageInfo pageInfo = null)
        {
            // An empty table name yields an empty list rather than a query.
            if (string.IsNullOrEmpty(_SubTable))
                return new List<object>();
            _DbContext.SetDbParamter("parentId", parentId);
            _DbContext.AddDbParamter("state", 1);
            // Without pageInfo all state-1 children of the parent are returned. With it, the same
            // filter is passed to the paging overload.
            if (pageInfo == null)
                return QueryToDynamic.Query(_DbContext, _SubTable, fields, "parentId=@parentId and state=@state", orderBy);
            else
                return QueryToDynamic.Query(_DbContext, _SubTable, fields, "parentId=@parentId and state=@state", orderBy, pageInfo);
        }
        public object GetData(int detailId, string fields = "*")
        {
            if (string.IsNullOrEmpty(_SubTable))
                return null;
            // Ids of zero or below return null without querying.
            if (detailId <= 0)
                return null;
            return QueryToDynamic.QueryFirst(_DbContext, _SubTable, fields, "id=" + detailId.ToString());
        }
        /// <summary>
        /// 将父数据下状态为1的数据全部设为-1
        /// </summary>
        /// <param name="parentId"></param>
        public void DeleteRepeat(int parentId)
        {
            // Marks every state-1 child of the parent as -1, so Count(parentId) and GetDataList no
            // longer return them.
            _DbContext.SetDbParamter("state", 1);
            _DbContext.AddDbParamter("parentId", parentId);
            DbDataBasicMethod.Update(_DbContext, _SubTable, "state", -1, "[parentId]=@parentId and [state]=@state");//暂定情况
        }
    }

    /// <summary>
    /// Subclasses set Table in their constructors, and every query here filters that table by
    /// detailId.
    /// </summary>
    public abstract class InfoBaseBLL
    {
        protected DataBaseContext _DbContext;
        protected string Table = "";
        public InfoBaseBLL(DataBaseContext dbContext) {
            _DbContext = dbContext;
        }
        public virtual object GetData(int infoId)
        {
            return QueryToDynamic.QueryFirst(_DbContext, Table, "*", "detailId=" + infoId.ToString());
        }
        /// <summary>
        /// Falls back to the empty model from DetailBLL when infoId is zero or below, or when no
        /// row is found. Callers therefore never receive null from this method.
        /// </summary>
        public virtual object GetModel(int infoId)
        {
        
            object model = null;
            if (infoId <= 0)
                model = getEmptyModel();
            else
                model = QueryToDynamic.QueryFirst(_DbContext, Table, "*", "detailId=" + infoId.ToString());
            if (model == null)
                model = getEmptyModel();
            return model;
        }
        /// <summary>
        /// Removes every row with the given detailId.
        /// </summary>
        public virtual void Delete(int infoId)
        {
            DbDataBasicMethod.Delete(_DbContext, Table, "detailId=" + infoId.ToString());
        }
        public object getEmptyModel()
        {
            DetailBLL detailBLL = new DetailBLL();
            return detailBLL.GetEmptyModel(Table, _DbContext);
        }
    }
    public class InfoSeoSetBLL : InfoBaseBLL
    {
        protected string InfoTable="";
        public InfoSeoSetBLL(string infoTable, DataBaseContext dbContext) : base(dbContext) {
            InfoTable = infoTable;
            // For example, an info table named "news" gives the table "news_seo_set".
            Table = infoTable + "_seo_set";
        }
        public void Set(Dictionary<string, dynamic> seoSet, int infoId)
        {
            // The dictionary must hold the Title, Keywords and Description keys, because a missing
            // key makes the Dictionary indexer throw.
            string title = seoSet["Title"], keywords = seoSet["Keywords"],
                description = seoSet["Description"];
            // The cache for this table is removed before any write, including the delete branch.
            DbCacheHelper.Remove(Table);//删除缓存
            if (string.IsNullOrWhiteSpace(title) && string.IsNullOrWhiteSpace(keywords) &&
                string.IsNullOrWhiteSpace(description))
            {
                Delete(infoId);
                return;
            }
            // A missing row gives null, which becomes 0 and leads to an insert instead of an
            // update.
            int id = (int)(DbDataBasicMethod.GetField(_DbContext, Table, "id", "detailId= " + infoId.ToString())
                ?? 0);
            DbKeyValueList dbList = new DbKeyValueList();
            dbList.Add("detailId", infoId);
            dbList.Add("title", title, 150);
            dbList.Add("keywords", keywords, 200);
            dbList.Add("description", description, 250);
            if (id > 0)
                DbDataBasicMethod.Update(_DbContext, Table, dbList, "id=" + id.ToString());
            else
                DbDataBasicMethod.Insert(_DbContext, Table, dbList);
        }
    }
    public class InfoTemplateSetBLL : InfoBaseBLL
    {
        public InfoTemplateSetBLL(string infoTable, DataBaseContext dbContext) : base(dbContext) {
            // For example, an info table named "news" gives "news_template_set".
            Table = infoTable + "_template_set";
        }
        public void Set(Dictionary<string, dynamic> templateSet, int detailId)
        {
            DbCacheHelper.Remove(Table);//删除缓存
            string tp = templateSet["TemplateDetail"];
            if (string.IsNullOrWhiteSpace(tp))
            {
                Delete(detailId);
                return;
            }
            // A null id means no row exists for this detailId, so a new row is inserted.
            object id = DbDataBasicMethod.GetField(_DbContext, Table, "id", "detailId=" + detailId.ToString());
            DbKeyValueList dbList = new DbKeyValueList();
            dbList.Add("detailId", detailId);
            dbList.Add("templateDetail", tp, 100);
            if(id!=null)
                DbDataBasicMethod.Update(_DbContext, Table, dbList, "id=" + ((int)id).ToString());
            else
                DbDataBasicMethod.Insert(_DbContext, Table, dbList);
        }
        /// <summary>
        /// 得到使用指定细节的自定义模板
        /// </summary>
        /// <param name="infoId"></param>
        /// <returns></returns>
        public string GetTemplate(int infoId)
        {
            // Reads through QueryToDynamic.CacheQuery, which Set invalidates with
            // DbCacheHelper.Remove(Table). Returns null when no row matches infoId.
            var model = QueryToDynamic.CacheQuery(_DbContext, Table, c => c.DetailId == infoId)
                .FirstOrDefault();
            if (model == null)
                return null;
            return model.TemplateDetail;
        }
    }
}
