using System.Collections.ObjectModel;

namespace WebApiServiceMobile.Areas.HelpPage.ModelDescriptions
{
    /// <summary>
    /// A class or struct: described by its public properties and fields.
    /// </summary>
    public class ComplexTypeModelDescription : ModelDescription
    {
        public ComplexTypeModelDescription()
        {
            Properties = new Collection<ParameterDescription>();
        }

        public Collection<ParameterDescription> Properties { get; private set; }
    }
}
