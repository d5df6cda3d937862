/*
 * Declares an edit operation taking the controller context and returning TipsInfo.
 */
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 编辑
    /// </summary>
    public interface IEditBLL
    {
        TipsInfo Edit(MvcControllerContext context);
    }
}
