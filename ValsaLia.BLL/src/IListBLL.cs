/*
 * Declares a contract for listing objects from an MVC controller context.
 */
using System;
using ValsaLia.Common;
using System.Collections;
using System.Collections.Generic;

namespace ValsaLia.BLL
{
	public interface IListBLL
	{
        IEnumerable<Object> List(MvcControllerContext context);
	}
}
