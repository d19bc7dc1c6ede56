/*
 * Returns the default home page view with its title set through ViewBag.
 */
using System.Web.Http;
using System.Web.Mvc;

namespace HandymanAPI.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            ViewBag.Title = "Home Page";

            return View();
        }
	}
}
