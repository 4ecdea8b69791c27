using System.Web.Mvc;

namespace WebApiServiceMobile.Areas.HelpPage
{
    /// <summary>
    /// The help pages at /Help (list of the API's actions), /Help/Api/{id} and /Help/ResourceModel.
    /// </summary>
    public class HelpPageAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get { return "HelpPage"; }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "HelpPage_Default",
                "Help/{action}/{apiId}",
                new { controller = "Help", action = "Index", apiId = UrlParameter.Optional });
        }
    }
}
