using System;
using System.Web;
using System.Web.Mvc;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Returns the default view for the hooks page.
    /// </summary>
    public class ActHooksController : Controller
    {
        // GET: ActHooks
        public ActionResult Index()
        {
            return View();
        }
    }
}
