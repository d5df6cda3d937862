/*
 * Declares a detail lookup that returns an untyped object from the controller context.
 */
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 详细
    /// </summary>
    public interface IDetailBLL
    {
        object Detail(MvcControllerContext context);
    }
}
