/*
 * Contract for fetching documentation text for a reflected member or for a whole type.
 */
using System;
using System.Reflection;

namespace WebApiServiceMobile.Areas.HelpPage.ModelDescriptions
{
    public interface IModelDocumentationProvider
    {
        string GetDocumentation(MemberInfo member);

        string GetDocumentation(Type type);
    }
}
