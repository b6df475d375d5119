using System;
using System.Web.Mvc;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Plain MVC controller, not Web API; Index only renders its default view.
    /// </summary>
    public class ODataController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
