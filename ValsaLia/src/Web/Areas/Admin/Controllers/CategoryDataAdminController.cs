/*
 * Serves admin content pages for category tables: the constructor gives the base controller no
 * table name and a view folder, then sets the shared context to a multilevel category table with
 * custom fields, attachments and ascending xuhao order.
 */
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Web.Filter;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 内容管理
    /// 自动注册菜单时需要此类
    /// </summary>
    [CheckTable(TableType = TableTypeEnum.CategoryTable)]
    public class CategoryDataAdminController : DefaultBaseController
    {
        public CategoryDataAdminController() : base("", "System/Table/CategoryTable/")
        {
            this.MvcContext.TableType = TableTypeEnum.CategoryTable;
            this.MvcContext.IncludeCustomField = true;
            this.MvcContext.IsMultilevelTable = true;
            this.MvcContext.IncludeAttachments = true;
            this.MvcContext.ListOrder = "xuhao asc";
        }
    }
}
