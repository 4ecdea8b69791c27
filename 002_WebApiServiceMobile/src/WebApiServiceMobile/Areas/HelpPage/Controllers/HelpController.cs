/*
 * Serves the Web API help pages as MVC views, reading everything from the HttpConfiguration the
 * controller holds. Index lists every API description from the configured API explorer. Api looks
 * up one API model by its id, and ResourceModel looks up an already generated model description by
 * name. Both lookups fall back to the shared error view when the key is null, empty or not found.
 */
using System;
using System.Web.Http;
using System.Web.Mvc;
using WebApiServiceMobile.Areas.HelpPage.Models;
using WebApiServiceMobile.Areas.HelpPage.ModelDescriptions;

namespace WebApiServiceMobile.Areas.HelpPage.Controllers
{
    /// <summary>
    /// The controller that will handle requests for the help page.
    /// </summary>
    public class HelpController : Controller
    {
        private const string ErrorViewName = "Error";

        /// <summary>
        /// With no arguments, the controller uses the global Web API configuration, so MVC can
        /// create it without extra setup.
        /// </summary>
        public HelpController()
            : this(GlobalConfiguration.Configuration)
        {
        }

        /// <summary>
        /// Accepting a configuration lets callers supply one other than the global instance.
        /// </summary>
        public HelpController(HttpConfiguration config)
        {
            Configuration = config;
        }

        public HttpConfiguration Configuration { get; private set; }

        public ActionResult Index()
        {
            // The documentation provider goes to the view through ViewBag, and the API
            // descriptions become the model.
            ViewBag.DocumentationProvider = Configuration.Services.GetDocumentationProvider();
            return View(Configuration.Services.GetApiExplorer().ApiDescriptions);
        }

        public ActionResult Api(string apiId)
        {
            if (!String.IsNullOrEmpty(apiId))
            {
                HelpPageApiModel apiModel = Configuration.GetHelpPageApiModel(apiId);
                if (apiModel != null)
                {
                    return View(apiModel);
                }
            }

            return View(ErrorViewName);
        }

        public ActionResult ResourceModel(string modelName)
        {
            if (!String.IsNullOrEmpty(modelName))
            {
                ModelDescriptionGenerator modelDescriptionGenerator = Configuration.GetModelDescriptionGenerator();
                ModelDescription modelDescription;
                // Only models the generator has already produced are found here; an unknown name
                // leads to the error view and does not trigger generation.
                if (modelDescriptionGenerator.GeneratedModels.TryGetValue(modelName, out modelDescription))
                {
                    return View(modelDescription);
                }
            }

            return View(ErrorViewName);
        }
    }
}
