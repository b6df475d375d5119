using System.Web.Mvc;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Serves the site's home page with its default view, no data.
    /// </summary>
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
