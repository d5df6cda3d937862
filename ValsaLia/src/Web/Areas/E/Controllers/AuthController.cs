/*
 * Answers GET requests to this Auth index with an empty response body.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class AuthController : Controller
    {
        // GET: /E/Auth/
        [HttpGet]
        public ActionResult Index()
        {
            return new EmptyResult();
        }

    }
}
