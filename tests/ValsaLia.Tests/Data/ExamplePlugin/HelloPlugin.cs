using System.Web.Mvc;

namespace ExamplePlugin
{
    // The example plugin the tests upload through the admin: one IPlugin, one controller, one view.
    public class HelloPlugin : ValsaLia.Web.IPlugin
    {
        public string Name { get { return "Hello"; } }
        public void Initialize() { }
        public void Unload() { }
    }

    public class HelloController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
