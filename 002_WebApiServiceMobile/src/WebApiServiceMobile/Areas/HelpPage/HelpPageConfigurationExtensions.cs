/*
 * Extension methods that build the help page model for one Web API action. GetHelpPageApiModel
 * finds the action by the id GetFriendlyId builds. It then uses the single
 * ModelDescriptionGenerator kept in the configuration's properties to describe the action's body,
 * URI parameters and response type.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Http;
using System.Web.Http.Description;
using WebApiServiceMobile.Areas.HelpPage.ModelDescriptions;
using WebApiServiceMobile.Areas.HelpPage.Models;

namespace WebApiServiceMobile.Areas.HelpPage
{
    /// <summary>
    /// The help pages' data, taken from Web API's ApiExplorer.
    /// </summary>
    public static class HelpPageConfigurationExtensions
    {
        private const string ModelDescriptionGeneratorKey = "HelpPage.ModelDescriptionGenerator";

        /// <summary>
        /// Id of an action in the help page links: verb and path, with every other character as "_".
        /// </summary>
        public static string GetFriendlyId(this ApiDescription description)
        {
            // For example, GET with "api/clientes/{id}" gives "GET-api_clientes__id_".
            return Regex.Replace(description.HttpMethod.Method + "-" + description.RelativePath, "[^A-Za-z0-9-]", "_");
        }

        public static ModelDescriptionGenerator GetModelDescriptionGenerator(this HttpConfiguration config)
        {
            // GetOrAdd keeps one generator per configuration, so descriptions built for any page
            // are cached and listed together.
            return (ModelDescriptionGenerator)config.Properties.GetOrAdd(ModelDescriptionGeneratorKey, k => new ModelDescriptionGenerator(config));
        }

        public static HelpPageApiModel GetHelpPageApiModel(this HttpConfiguration config, string apiDescriptionId)
        {
            // Case-insensitive match on the id; an unknown id returns null.
            ApiDescription apiDescription = config.Services.GetApiExplorer().ApiDescriptions
                .FirstOrDefault(api => String.Equals(apiDescriptionId, api.GetFriendlyId(), StringComparison.OrdinalIgnoreCase));
            if (apiDescription == null)
                return null;

            ModelDescriptionGenerator generator = config.GetModelDescriptionGenerator();
            HelpPageApiModel apiModel = new HelpPageApiModel { ApiDescription = apiDescription };

            foreach (ApiParameterDescription parameter in apiDescription.ParameterDescriptions)
            {
                Type tipo = parameter.ParameterDescriptor == null ? null : parameter.ParameterDescriptor.ParameterType;

                // Body parameters set the request model, and a later one replaces an earlier. All
                // other parameters are listed as URI parameters, with no type description when the
                // descriptor is missing.
                if (parameter.Source == ApiParameterSource.FromBody)
                {
                    if (tipo != null)
                        apiModel.RequestModelDescription = generator.GetOrCreateModelDescription(tipo);
                }
                else
                {
                    apiModel.UriParameters.Add(new ParameterDescription
                    {
                        Name = parameter.Name,
                        Documentation = parameter.Documentation,
                        TypeDescription = tipo == null ? null : generator.GetOrCreateModelDescription(tipo)
                    });
                }
            }

            // A ResponseType set on the action wins over the declared return type. void and
            // unknown types leave ResourceDescription unset.
            Type resposta = apiDescription.ResponseDescription.ResponseType ?? apiDescription.ResponseDescription.DeclaredType;
            if (resposta != null && resposta != typeof(void))
                apiModel.ResourceDescription = generator.GetOrCreateModelDescription(resposta);

            return apiModel;
        }
    }
}
