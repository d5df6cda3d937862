/*
 * Declares an add operation taking the controller context and returning TipsInfo.
 */
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 添加
    /// </summary>
    public interface IAddBLL
    {
        TipsInfo Add(MvcControllerContext context);
    }
}
