/*
 * Serves the API help pages. Index lists every description from the configuration's API explorer.
 * Api shows the first description whose friendly id matches apiId, together with the media-type
 * samples kept in the configuration's properties.
 */
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;

namespace HandymanAPI.Areas.HelpPage.Controllers
{
    /// <summary>
    /// The controller that serves the Web API help pages.
    /// </summary>
    public class HelpController : Controller
    {
        /// <summary>
        /// The parameterless form binds to the global Web API configuration.
        /// </summary>
        public HelpController()
            : this(GlobalConfiguration.Configuration)
        {
        }

        public HelpController(HttpConfiguration config)
        {
            Configuration = config;
        }

        public HttpConfiguration Configuration { get; private set; }

        public ActionResult Index()
        {
            return View(Configuration.Services.GetApiExplorer().ApiDescriptions);
        }

        public ActionResult Api(string apiId)
        {
            var description = Configuration.Services.GetApiExplorer().ApiDescriptions.FirstOrDefault(d => d.GetFriendlyId() == apiId);
            if (description == null)
            {
                // An apiId that matches no description gives 404 instead of an empty page.
                return HttpNotFound();
            }
            ViewBag.Samples = Configuration.GetSamplesForMediaTypes();
            return View(description);
        }
    }
}
