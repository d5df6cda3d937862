/*
 * Base class for the API controllers in this area. Both constructors only pass through to
 * AreasBaseController.
 */
using ValsaLia.Web.Areas.Controllers;

namespace ValsaLia.Web.Areas.E.Controllers
{    
    /// <summary>
    /// API操作基类
    /// </summary>   
    public class BaseController : AreasBaseController
    {
        public BaseController() : base()
        {
        }

        public BaseController(string classifyViewDirectory) : base(classifyViewDirectory)
        {
        }
    } 

}
