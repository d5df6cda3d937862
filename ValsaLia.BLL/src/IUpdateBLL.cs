/*
 * Declares a quick update that applies a supplied field-value list, using the controller context.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 快速更改
    /// </summary>
    public interface IUpdateBLL
    {
        TipsInfo Update(MvcControllerContext context, DbKeyValueList dicFieldValue);
    }
}
