/*
 * Bundles a database context, request values and listing options into one object. Controller code
 * can pass that single object between steps. The constructor guarantees the context, the user,
 * page and tips objects and the value collection are all non-null right after construction.
 */
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Specialized;

namespace ValsaLia.Common
{
    public class MvcControllerContext
    {
        public DataBaseContext DbContext { get; set; }
        public NameValueCollection Data { get; set; }
        public string Table { get; set; }
        public int DetailId { get; set; }
        public string Fields { get; set; }
        public int ShowNumber { get; set; }
        public string SqlCondition { get; set; }
        /// <summary>
        /// This is the only property with an initializer, so it stays "id desc" unless a caller
        /// replaces it.
        /// </summary>
        public string ListOrder { get; set; } = "id desc";
        public TableTypeEnum TableType { get; set; }
        public bool IsMultilevelTable { get; set; }
        public bool IncludeCustomField { get; set; }
        public bool IncludeAttachments { get; set; }
        public FromEnum From { get; set; }
        public CurrentUser CurrentUser { get; set; }
        public PageInfo PageInfo { get; set; }
        public TipsInfo TipsInfo { get; set; }

        /// <summary>
        /// Passing null or leaving out the argument falls back to DbHelper.DbContext(). A supplied
        /// context is stored as given.
        /// </summary>
        public MvcControllerContext(DataBaseContext dbContext = null)
        {
            if (dbContext == null)
            {
                this.DbContext = DbHelper.DbContext();
            }
            else
            {
                this.DbContext = dbContext;
            }
            // Creating these up front lets callers set their members right after construction
            // without null checks first.
            this.CurrentUser = new CurrentUser();
            this.PageInfo = new PageInfo();
            this.TipsInfo = new TipsInfo();
            this.Data = new NameValueCollection();
        }
    }
}
