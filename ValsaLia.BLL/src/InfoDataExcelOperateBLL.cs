/*
 * Sets up the collaborators this partial class works with for one info table: the constructor
 * looks up that table's attachment table and builds the database helpers around the shared
 * context.
 */
using CsvHelper;
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Web;

namespace ValsaLia.BLL
{
    public partial class InfoDataExcelOperateBLL
    {

        public InfoDataExcelOperateBLL(string infoTable, DataBaseContext dbContext)
        {
            _DbContext = dbContext;
            _InfoTable = infoTable;
            var attachmentTableBLL = new AttachmentTableBLL(dbContext);
            // The attachment table name depends on the info table, so it must be looked up before
            // the attachment data helper that takes it is built.
            _attachmentTable = attachmentTableBLL.GetNameByParentTable(infoTable);
            _attachmentDataBLL = new AttachmentDataBLL(_attachmentTable, dbContext);
            _columnBLL = new ColumnBLL(dbContext);
        }
        #region 成员变量

        /// <summary>
        /// 数据库操作类
        /// </summary>
        private DataBaseContext _DbContext;
        /// <summary>
        /// 附件数据库操作类
        /// </summary>
        private AttachmentDataBLL _attachmentDataBLL;

        /// <summary>
        /// 字段数据操作类
        /// </summary>
        private ColumnBLL _columnBLL;

        /// <summary>
        /// 待操作数据表
        /// </summary>
        private string _InfoTable;

        /// <summary>
        /// Name of the attachment table found for _InfoTable in the constructor.
        /// </summary>
        private string _attachmentTable;
        #endregion


    }
}
