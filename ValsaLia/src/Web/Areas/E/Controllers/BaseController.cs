/*
 * Keeps the E area's controllers on the shared area base controller and its view-directory
 * constructor.
 */
using ValsaLia.Web.Areas.Controllers;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class BaseController : AreasBaseController
    {
        public BaseController() { }

        public BaseController(string classifyViewDirectory) : base(classifyViewDirectory) { }
    }
}
