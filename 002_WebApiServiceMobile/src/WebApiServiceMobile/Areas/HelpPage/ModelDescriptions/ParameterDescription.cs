/*
 * Describes one action parameter: its name, documentation, type description and annotations.
 */
using System.Collections.ObjectModel;

namespace WebApiServiceMobile.Areas.HelpPage.ModelDescriptions
{
    /// <summary>
    /// Describes a parameter on an action method.
    /// </summary>
    public class ParameterDescription
    {
        /// <summary>
        /// The annotation collection is created here and its setter is private, so it is never null
        /// and callers add to it rather than replacing it.
        /// </summary>
        public ParameterDescription()
        {
            Annotations = new Collection<ParameterAnnotation>();
        }

        public string Name { get; set; }

        public string Documentation { get; set; }

        public ModelDescription TypeDescription { get; set; }

        public Collection<ParameterAnnotation> Annotations { get; private set; }
    }
}
