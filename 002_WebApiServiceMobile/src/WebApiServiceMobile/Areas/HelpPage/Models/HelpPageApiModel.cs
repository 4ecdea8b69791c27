using System.Collections.ObjectModel;
using System.Web.Http.Description;
using WebApiServiceMobile.Areas.HelpPage.ModelDescriptions;

namespace WebApiServiceMobile.Areas.HelpPage.Models
{
    /// <summary>
    /// What the Api page shows of one action: the action itself, its URI parameters, the body it
    /// takes and the resource it returns.
    /// </summary>
    public class HelpPageApiModel
    {
        public HelpPageApiModel()
        {
            UriParameters = new Collection<ParameterDescription>();
        }

        public ApiDescription ApiDescription { get; set; }

        public Collection<ParameterDescription> UriParameters { get; private set; }

        public ModelDescription RequestModelDescription { get; set; }

        public ModelDescription ResourceDescription { get; set; }
    }
}
