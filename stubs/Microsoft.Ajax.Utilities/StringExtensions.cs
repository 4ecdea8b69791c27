// Stand-in for the one member of Microsoft.Ajax.Utilities (AjaxMin, not served) that the code calls:
// the string extension IsNullOrWhiteSpace().
namespace Microsoft.Ajax.Utilities
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
