/*
 * Declares a delete operation driven only by the controller context, returning TipsInfo.
 */
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.BLL
{
    public interface IDeleteBLL
    {
        TipsInfo Delete(MvcControllerContext context);
    }
}
