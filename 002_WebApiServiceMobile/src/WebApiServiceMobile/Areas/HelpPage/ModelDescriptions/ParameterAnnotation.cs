/*
 * Pairs an attribute found on a parameter with the documentation text for it.
 */
using System;

namespace WebApiServiceMobile.Areas.HelpPage.ModelDescriptions
{
    public class ParameterAnnotation
    {
        public Attribute AnnotationAttribute { get; set; }

        public string Documentation { get; set; }
    }
}
