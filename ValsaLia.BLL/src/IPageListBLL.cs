/*
 * Declares a paged list query returning a sequence of untyped objects from the context.
 */
using ValsaLia.Common;
using System.Collections.Generic;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 分页列表
    /// </summary>
    public interface IPageListBLL
    {
        IEnumerable<object> PageList(MvcControllerContext context);
    }
}
