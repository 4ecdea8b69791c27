using System;
using System.Reflection;
using System.Web;

namespace WebApiServiceMobile.Areas.HelpPage.ModelDescriptions
{
    /// <summary>
    /// Describes a type used by the API: its model name, the CLR type and its documentation.
    /// </summary>
    public abstract class ModelDescription
    {
        public string Name { get; set; }

        public Type ModelType { get; set; }

        public string Documentation { get; set; }
    }

    /// <summary>
    /// Use this attribute to change the name of the <see cref="ModelDescription"/> generated for a type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
    public sealed class ModelNameAttribute : Attribute
    {
        public ModelNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    internal static class ModelNameHelper
    {
        // Modify this to provide custom model name mapping.
        public static string GetModelName(Type type)
        {
            ModelNameAttribute modelNameAttribute = type.GetCustomAttribute<ModelNameAttribute>();
			// An attribute with a null or empty name is ignored, so the type falls back to its CLR
			// name.
			if (modelNameAttribute != null && !String.IsNullOrEmpty(modelNameAttribute.Name))
            {
                return modelNameAttribute.Name;
            }

            string modelName = type.Name;
            // Generic types are named from their definition and arguments. For example, List<int>
            // becomes ListOfInt32, and Dictionary<string, List<int>> becomes
            // DictionaryOfStringAndListOfInt32.
            if (type.IsGenericType)
            {
                // Format the generic type name to something like: GenericOfAgurment1AndArgument2
                Type genericType = type.GetGenericTypeDefinition();
                Type[] argumentTypes = type.GetGenericArguments();
                string genericTypeName = genericType.Name;

                // Trim the generic parameter counts from the name
                genericTypeName = genericTypeName.Substring(0, genericTypeName.IndexOf('`'));
                // Each argument goes through this same method, so nested generics and renamed
                // argument types are expanded too.
                string[] argumentTypeNames = Array.ConvertAll(argumentTypes, GetModelName);
                modelName = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}Of{1}", genericTypeName, String.Join("And", argumentTypeNames));
            }

            return modelName;
        }
    }
}
