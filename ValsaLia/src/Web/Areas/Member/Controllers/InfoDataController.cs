/*
 * Serves a member's own info records for one table: listing them, adding, editing and recycling
 * them, with results sent back as JSON. The list, save, edit-form and recycle actions first call
 * Init, which copies the table name and current user from ViewBag into the MvcContext built in the
 * constructor. Each action then fills MvcContext.Data from the request and hands the context to a
 * BLL class. Edit, list and recycle also set a uid condition bound to the member's id, and saves
 * run inside a transaction on MvcContext.DbContext. When the member config enables it, SEO
 * settings are saved along with adds and edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Filter;
using System.Web.Mvc;
using ValsaLia.Web.Areas.Member.Controllers.InfoData;

namespace ValsaLia.Web.Areas.Member.Controllers
{
    [CheckTable(TableType = TableTypeEnum.Info)]
    [NotCheckMenuItemPermissions]
    [CheckInfoPermissions]
    public class InfoDataController : BaseController
    {

        /// <summary>
        /// Id of the logged-in member, set by Init and bound as the uid parameter in the
        /// member-only SQL conditions.
        /// </summary>
        int _Uid;

        /// <summary>
        /// Carries the table, user, request data, SQL condition, paging and database context into
        /// the BLL calls, and carries results such as DetailId back out.
        /// </summary>
        MvcControllerContext MvcContext { get; set; }

        public InfoDataController()
        {
            //用于在MVC模式上下文环境传递参数,并传递实际结果
            MvcContext = new MvcControllerContext(null)
            {
                //包含自定义字段(非系统字段)
                IncludeCustomField = true,
                //包含附件
                IncludeAttachments = true,
                TableType = TableTypeEnum.Info
            };
        }

        /// <summary>
        /// Must run before anything reads MvcContext.Table, MvcContext.CurrentUser or _Uid. It
        /// reads ViewBag.Table and ViewBag.CurrentUser, so those entries must exist when the action
        /// runs; a null user fails at user.Uid.
        /// </summary>
        void Init()
        {
            string channelCallName = ViewBag.Table;

            MvcContext.Table = channelCallName;
            MvcContext.From = FromEnum.BackEnd;

            //获取当前登录对象
            CurrentUser user = ViewBag.CurrentUser; 
            _Uid = user.Uid;
            MvcContext.CurrentUser = user;
        }

        /// <summary>
        /// 信息管理列表
        /// </summary>
        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }

        [HttpGet]
        public virtual JsonResult PageListData()
        {
            Init();
            // Request.QueryString is read-only, so its values are copied into a new collection
            // that can be modified.
            MvcContext.Data = new NameValueCollection();
            MvcContext.Data.Add(Request.QueryString);
            //设置分页数据
            PageInfo pageInfo = MvcContext.PageInfo;

            // Must run before List, because it sets the SQL condition, sort order and page size
            // the list query uses.
            GetListSet();

            ListBLL bll = new ListBLL();
            IEnumerable<object> objs = bll.List(MvcContext);
            return Json(objs, pageInfo);
        }

        /// <summary>
        /// 设置默认状态，及客户端IP
        /// </summary>
        void SetDefaultStateAndIp()
        {
            // Example: State "-5" is changed to -2 and written back; State "3" is replaced by
            // ViewBag.DefaultState; values from -3 to 0 pass through unchanged.
            int state = StringHelper.Format<int>(MvcContext.Data["State"], "");
            if (state < -3)
            {
                state = -2;
                MvcContext.Data["State"] = "-2"; //为审核状态
            }

            //获取默认状态是否初审,终审
            int defaultState = ViewBag.DefaultState;
            if (state >= 1)
            {
                // NameValueCollection.Add appends to an existing key as a comma-joined value, so
                // the old State is removed first to leave a single value.
                if (MvcContext.Data.AllKeys.Contains("State"))
                {
                    MvcContext.Data.Remove("State");
                }
                MvcContext.Data.Add("State", defaultState.ToString());
            }
            // The client address travels to the BLL with the other form values under the key
            // "_ip".
            MvcContext.Data.Add("_ip", StringHelper.GetClientIP());
        }

        /// <summary>
        /// 添加
        /// </summary>
        [HttpGet]
        public ActionResult Add()
        {
            // The table's empty model is serialised to JSON and becomes the view's model for a
            // blank form.
            dynamic emptyModel = new DetailBLL().GetEmptyModel(ViewBag.Table, MvcContext.DbContext);
            string emptyModelJson = JsonHelper.JsonParse(emptyModel);

            MemberPublicConfig config = ConfigModelBase<MemberPublicConfig>.Get();
            ViewBag.SeoSetEnabled = config.SeoSetEnabled;
            // Id 0 is passed because no record exists before it is added.
            ViewBag.SeoSet = JsonHelper.JsonParse(new InfoSeoSetBLL((string)ViewBag.Table, MvcContext.DbContext).GetModel(0));
            //输出空内容模型JSON
            return View((object)emptyModelJson);
        }

        /// <summary>
        /// With request validation off, fields that contain HTML markup reach the action without
        /// being rejected.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult Add(Dictionary<string, object> formData, Dictionary<string, object> seoSet)
        {
            Init();

            MvcContext.Data = IEnumerableHelper.FormatNameValueCollection(formData);
            //格式化默认状态及客户端IP
            SetDefaultStateAndIp();

            AddBLL bll = new AddBLL();
            // The using block disposes the context when the action returns, after the JSON result
            // has been built.
            using (DataBaseContext dbContext = MvcContext.DbContext)
            {
                dbContext.TransactionBegin();//开启事务
                TipsInfo tipsInfo = bll.Add(MvcContext);
                // DetailId is read after Add so that the SEO settings are stored against the id of
                // the new record.
                int id = MvcContext.DetailId;
                MemberPublicConfig config = ConfigModelBase<MemberPublicConfig>.Get();
                if (config.SeoSetEnabled == 1)
                {
                    // This runs inside the same transaction, so the SEO settings are committed
                    // only together with a successful add.
                    new InfoSeoSetBLL(MvcContext.Table, dbContext).Set(seoSet, id);
                }
                // Only a successful add is committed; Dispose rolls back a failed one.
                if (tipsInfo.State == (int)TipsState.Success)
                {
                    dbContext.TransactionCommit();//提交事务
                }
                return Json(tipsInfo);
            }
        }

        /// <summary>
        /// 编辑
        /// </summary>
        [HttpGet]
        public ActionResult Edit()
        {
            Init();
            // The query string supplies the record id to Detail, which also receives the uid
            // condition set below.
            MvcContext.Data = Request.QueryString;
            //这个字段用于过滤当前编辑时只能管理当前会员所发布的
            MvcContext.SqlCondition = "uid=@uid";
            //这个字段用于过滤当前编辑时只能管理当前会员所发布的
            MvcContext.DbContext.SetDbParamter("uid", _Uid);

            DetailBLL bll = new DetailBLL();
            dynamic model = bll.Detail(MvcContext);
            string modelJson = JsonHelper.JsonParse(model);

            MemberPublicConfig config = ConfigModelBase<MemberPublicConfig>.Get();
            ViewBag.SeoSetEnabled = config.SeoSetEnabled;
            // The id is parsed again from the query string for the SEO lookup.
            int id = StringHelper.Format<int>(Request.QueryString["id"],"");
            ViewBag.SeoSet = JsonHelper.JsonParse(new InfoSeoSetBLL((string)ViewBag.Table, MvcContext.DbContext).GetModel(id));

            // Reuses the Add view, this time filled with the existing record's JSON.
            return View("Add", (object)modelJson);
        }

        [ValidateInput(false)]
        [HttpPost]
        public JsonResult Edit(Dictionary<string, object> formData, Dictionary<string, object> seoSet)
        {
            Init();

            MvcContext.Data = IEnumerableHelper.FormatNameValueCollection(formData);
            //格式化默认状态及客户端IP
            SetDefaultStateAndIp();

            EditBLL bll = new EditBLL();
            //这个字段用于过滤当前编辑时只能管理当前会员所发布的
            MvcContext.SqlCondition = "uid=@uid";
            //这个字段用于过滤当前编辑时只能管理当前会员所发布的
            MvcContext.DbContext.SetDbParamter("uid", _Uid);
            using (DataBaseContext dbContext = MvcContext.DbContext)
            {
                dbContext.TransactionBegin();//开启事务
                TipsInfo tipsInfo = bll.Edit(MvcContext);
                int id = MvcContext.DetailId;
                MemberPublicConfig config = ConfigModelBase<MemberPublicConfig>.Get();
                // SEO settings are saved for any result other than Error.
                if (config.SeoSetEnabled == 1 && tipsInfo.State != (int)TipsState.Error)
                {
                    new InfoSeoSetBLL(MvcContext.Table, dbContext).Set(seoSet, id);
                }
                dbContext.TransactionCommit();//提交事务
                return Json(tipsInfo);
            }
          
        }

        [HttpPost]
        public virtual JsonResult Recycle(FormCollection form)
        {
            Init();
            MvcContext.Data = form;
            //这个字段用于过滤当前编辑时只能管理当前会员所发布的
            MvcContext.SqlCondition = "uid=@uid";
            //这个字段用于过滤当前编辑时只能管理当前会员所发布的
            MvcContext.DbContext.SetDbParamter("uid", _Uid);
            // Starts from the context's TipsInfo, which is what the action returns when no ids are
            // posted.
            TipsInfo tipsInfo = MvcContext.TipsInfo;
            DeleteBLL bll = new DeleteBLL();
            // form["ids"] is turned into a comma-separated string that is split below. A single
            // form["id"] is used only when that string is empty.
            string ids = StringHelper.Unique<int>(form["ids"], "", true);
            if (ids == "")
            {
                ids = StringHelper.Unique<int>(form["id"], "", true);//兼容单数
            }
            if (!string.IsNullOrEmpty(ids))
            {
                using (MvcContext.DbContext)
                {
                    MvcContext.DbContext.TransactionBegin();
                    string[] arr = ids.Split(',');
                    // Each id is recycled in turn with the value -3, and the loop stops at the
                    // first Error. The commit below runs even after a break, so ids handled before
                    // the error keep their change, and the last TipsInfo is returned.
                    for (int i = 0; i < arr.Length; i++)
                    {
                        MvcContext.Data["id"] = arr[i];
                        tipsInfo = bll.Recycle(MvcContext, -3);
                        if (tipsInfo.State == (int)TipsState.Error)
                        {
                            break;
                        }
                    }
                    MvcContext.DbContext.TransactionCommit();
                }
            }
            return Json(tipsInfo);
        }

        /// <summary>
        /// 获取未审核统计
        /// </summary>
        [NotCheckMenuItemPermissionsAttribute]
        [HttpGet]
        public JsonResult GetCount()
        {
            // Returns whatever ViewBag.CountData holds; this action runs no query of its own.
            dynamic countData = ViewBag.CountData;
            return Json(countData);
        }

        /// <summary>
        /// Builds the WHERE text for PageListData from fixed clauses and query-string choices,
        /// binding values as parameters. It also copies the table's sort order and page size into
        /// MvcContext.
        /// </summary>
        void GetListSet()
        {
            //过滤自己发布的,
            string sqlWhere = "[uid]=@uid and [isSubColumnData]=0";
            MvcContext.DbContext.SetDbParamter("@uid", _Uid);

            //根据查询的状态进行过滤
            string state = StringHelper.Format<string>(Request.QueryString["state"],"");
            // Only an integer state is bound; any other value leaves the list unfiltered by state.
            if (state.IsInt())
            {
                MvcContext.DbContext.AddDbParamter("@state", int.Parse(state));
                sqlWhere += " and [state]=@state";
            }

            // This fragment is appended with no separator, so it must begin with its own
            // connector, such as " and ".
            string sqlWhereOther = ViewBag.FilterListWhere;

            if (!string.IsNullOrEmpty(sqlWhereOther))
            {
                DbKeyValueList whereKeyList = ViewBag.FilterListParam;
                foreach (DbParameterInfo para in whereKeyList)
                {
                    MvcContext.DbContext.AddDbParamter(para.Key, para.Value);    
                } 
                sqlWhere += sqlWhereOther;
            }
            else
            {
                sqlWhereOther = "";
            }

            string attr = StringHelper.Format<string>(Request.QueryString["_attr"], "");
            string[] arrAttr = attr.Split(',');
            // Only the listed fixed names add clauses; any other entry is ignored, including the
            // empty one produced by an empty _attr. Example: _attr=isTop,notOnline appends " and
            // isTop> 0 and isOnline=0".
            foreach (string t in arrAttr)
            {
                if (t == "isGood" || t == "isHot" || t == "isTop")
                {
                    sqlWhere = sqlWhere + " and " + t + "> 0";
                }
                else if (t == "noColumn")
                {
                    sqlWhere += " and columnId=0";
                }
                else if (t == "notOnline")
                {
                    sqlWhere += " and isOnline=0";
                }
                else if (t == "isExpire")
                {
                    sqlWhere += " and isExpire=1";
                }
                else if (t == "hasThumbnail")
                {
                    sqlWhere += " and hasThumbnail=1";
                }
                else if (t == "notReply")
                {
                    sqlWhere += " and replyState=0";
                }
            }

            //绑定查询条件
            MvcContext.SqlCondition = sqlWhere;

            InfoTableBLL bll = new InfoTableBLL(MvcContext.DbContext);
            // The table's settings supply the list order and set PageInfo.PageSize, replacing
            // whatever size it held before.
            dynamic obj = bll.GetData(MvcContext.Table);
            MvcContext.ListOrder = obj.Orderby;
            PageInfo pageInfo = MvcContext.PageInfo;
            pageInfo.PageSize = obj.Pagesize;
        }
    }
}
