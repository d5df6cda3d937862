using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Specialized;

namespace ValsaLia.Common
{
    /// <summary>
    /// MVC控制器上下文 全局参数
    /// </summary>
    public class MvcControllerContext
    {
        /// <summary>
        /// 数据库上下文对象
        /// </summary>
        public DataBaseContext DbContext { get; set; }

        /// <summary>
        /// 全局数据
        /// </summary>
        public NameValueCollection Data { get; set; }

        /// <summary>
        /// 数据表
        /// </summary>
        public string Table { get; set; }
        /// <summary>
        /// 列表提交来的详情编号
        /// </summary>
        public int DetailId { get; set; }
        /// <summary>
        /// 字段名称
        /// </summary>
        public string Fields { get; set; }
        /// <summary>
        /// 每页显示的数量
        /// </summary>
        public int ShowNumber { get; set; }
        /// <summary>
        /// 数据排序
        /// </summary>
        public string ListOrder { get; set; } = "id desc";
        /// <summary>
        /// 数据过滤条件
        /// </summary>
        public string SqlCondition { get; set; }

        /// <summary>
        /// 表类型
        /// </summary>
        public TableTypeEnum TableType { get; set; }

        /// <summary>
        /// 关联表是否属于自定义表
        /// </summary>
        public bool IsMultilevelTable { get; set; }

        /// <summary>
        /// 返回值中是否包含自定义字段
        /// </summary>
        public bool IncludeCustomField { get; set; }

        /// <summary>
        /// 返回值中是否包含附件字段
        /// </summary>
        public bool IncludeAttachments { get; set; }
        /// <summary>
        /// 调用的来源
        /// </summary>
        public FromEnum From { get; set; }
        /// <summary>
        /// 当前登录帐户信息
        /// </summary>
        public CurrentUser CurrentUser { get; set; }
        /// <summary>
        /// 分页信息
        /// </summary>
        public PageInfo PageInfo { get; set; }
        /// <summary>
        /// 提示信息
        /// </summary>
        public TipsInfo TipsInfo { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dbContext"></param>
        public MvcControllerContext(DataBaseContext dbContext = null)
        {
            // When no context is passed, a fresh one comes from DbHelper. Passing one lets the
            // caller share a single database context, and the parameters added to it, with
            // everything that uses this controller context.
            if (dbContext == null)
            {
                this.DbContext = DbHelper.DbContext();
            }
            else
            {
                this.DbContext = dbContext;
            }
            // Every reference member starts non-null here. Callers can read CurrentUser, PageInfo,
            // TipsInfo and Data straight after construction, even before a user, page or tips have
            // been filled in.
            CurrentUser = new CurrentUser();
            PageInfo = new PageInfo();
            TipsInfo = new TipsInfo();
            Data = new NameValueCollection();
        }

    }
}
