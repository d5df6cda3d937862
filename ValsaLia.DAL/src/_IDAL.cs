/*
 * Declares six single-method data-access contracts (add, detail, edit, list, paged list, update),
 * each driven by an MvcControllerContext, so a class implements only the operations it supports.
 */
using System.Collections.Generic;

using ValsaLia.Common;

namespace ValsaLia.DAL
{
    public interface IAddDAL
    {
        int Add(MvcControllerContext context);
    }

    public interface IDetailDAL
    {
        object Detail(MvcControllerContext context);
    }

    public interface IEditDAL
    {
        bool Edit(MvcControllerContext context);
    }

    public interface IListDAL
    {
        IEnumerable<object> List(MvcControllerContext context);
    }

    public interface IPageListDAL
    {
        IEnumerable<object> PageList(MvcControllerContext context);
    }

    public interface IUpdateDAL
    {
        /// <summary>
        /// Unlike Edit, Update also receives the field-name-to-value pairs explicitly.
        /// </summary>
        bool Update(MvcControllerContext context, Dictionary<string, object> dicFieldValue);
    }
}
