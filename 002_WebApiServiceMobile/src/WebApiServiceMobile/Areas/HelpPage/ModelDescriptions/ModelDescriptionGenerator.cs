/*
 * Turns CLR types into help page descriptions by reflection, caching each under its model name in
 * GeneratedModels. GetOrCreateModelDescription unwraps Nullable and single-argument collections
 * and returns a cached entry if there is one. Otherwise it describes simple types directly, or
 * walks the public instance properties and fields of complex ones, recursing into their types.
 * Documentation comes from the configuration's documentation provider when it implements
 * IModelDocumentationProvider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Description;

namespace WebApiServiceMobile.Areas.HelpPage.ModelDescriptions
{
    /// <summary>
    /// Builds the descriptions of the types the API takes and returns, once per type, and keeps them
    /// by model name for the ResourceModel page.
    /// </summary>
    public class ModelDescriptionGenerator
    {
        /// <summary>
        /// Resolved on first use. It is null when the registered provider does not implement
        /// IModelDocumentationProvider, which leaves every Documentation null.
        /// </summary>
        private readonly Lazy<IModelDocumentationProvider> _documentationProvider;

        public ModelDescriptionGenerator(HttpConfiguration config)
        {
            _documentationProvider = new Lazy<IModelDocumentationProvider>(() => config.Services.GetDocumentationProvider() as IModelDocumentationProvider);
            // Model names compare case-insensitively.
            GeneratedModels = new Dictionary<string, ModelDescription>(StringComparer.OrdinalIgnoreCase);
        }

        public Dictionary<string, ModelDescription> GeneratedModels { get; private set; }

        public ModelDescription GetOrCreateModelDescription(Type modelType)
        {
            // int? is described as int.
            modelType = Nullable.GetUnderlyingType(modelType) ?? modelType;

            // A collection is described by its element type.
            Type elementType = ElementType(modelType);
            // The recursion peels nested collections, so List<int[]> ends at int.
            if (elementType != null)
                return GetOrCreateModelDescription(elementType);

            string modelName = ModelNameHelper.GetModelName(modelType);
            ModelDescription modelDescription;
            // Lookup is by name, so two types with the same model name share the first description
            // made.
            if (GeneratedModels.TryGetValue(modelName, out modelDescription))
                return modelDescription;

            if (IsSimpleType(modelType))
            {
                modelDescription = new SimpleTypeModelDescription { Name = modelName, ModelType = modelType, Documentation = Documentation(modelType) };
                GeneratedModels.Add(modelName, modelDescription);
                return modelDescription;
            }

            ComplexTypeModelDescription complex = new ComplexTypeModelDescription { Name = modelName, ModelType = modelType, Documentation = Documentation(modelType) };
            // Added before the members are read, so a type that refers to itself ends here.
            GeneratedModels.Add(modelName, complex);

            // Indexers and write-only properties are skipped. Each member type recurses, so nested
            // types get their own entries.
            foreach (PropertyInfo property in modelType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null))
            {
                complex.Properties.Add(new ParameterDescription { Name = property.Name, Documentation = Documentation(property), TypeDescription = GetOrCreateModelDescription(property.PropertyType) });
            }

            foreach (FieldInfo field in modelType.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                complex.Properties.Add(new ParameterDescription { Name = field.Name, Documentation = Documentation(field), TypeDescription = GetOrCreateModelDescription(field.FieldType) });
            }

            return complex;
        }

        private static bool IsSimpleType(Type type)
        {
            // byte[] and object count as simple, and so does any HttpResponseMessage or generic
            // parameter, which ends recursion there.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Uri) || type == typeof(object)
                || type == typeof(byte[]) || typeof(System.Net.Http.HttpResponseMessage).IsAssignableFrom(type) || type.IsGenericParameter;
        }

        private static Type ElementType(Type type)
        {
            // byte[] stays whole rather than becoming byte.
            if (type.IsArray && type != typeof(byte[]))
                return type.GetElementType();

            // Only generic enumerables with one type argument are unwrapped; dictionaries and
            // string are not, so Dictionary<string,int> is described as a complex type.
            if (type != typeof(string) && type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type)
                && !typeof(IDictionary).IsAssignableFrom(type) && type.GetGenericArguments().Length == 1)
                return type.GetGenericArguments()[0];

            return null;
        }

        private string Documentation(Type type)
        {
            return _documentationProvider.Value == null ? null : _documentationProvider.Value.GetDocumentation(type);
        }

        private string Documentation(MemberInfo member)
        {
            return _documentationProvider.Value == null ? null : _documentationProvider.Value.GetDocumentation(member);
        }
    }
}
