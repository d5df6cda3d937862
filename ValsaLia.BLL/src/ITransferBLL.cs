/*
 * Declares a transfer operation taking the controller context and returning TipsInfo.
 */
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 转移字段下的数据
    /// </summary>
    public interface ITransferBLL
    {
        TipsInfo Transfer(MvcControllerContext context);
    }
}
