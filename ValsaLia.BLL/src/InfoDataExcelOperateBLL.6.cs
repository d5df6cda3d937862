using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.DAL;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public partial class InfoDataExcelOperateBLL
    {
    }
}
