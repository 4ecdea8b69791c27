/*
 * Adds a model description subclass with no extra members, plus an enum for request or response
 * sample direction.
 */
using WebApiServiceMobile.Areas.HelpPage.ModelDescriptions;

namespace WebApiServiceMobile.Areas.HelpPage.ModelDescriptions
{
    public class SimpleTypeModelDescription : ModelDescription
    {
    }
}

namespace WebApiServiceMobile.Areas.HelpPage
{
    public enum SampleDirection
    {
        Request,
        Response
    }
}
