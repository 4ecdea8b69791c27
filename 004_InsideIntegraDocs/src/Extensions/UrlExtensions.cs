/*
 * Makes sure a URL string ends with a slash before a path is appended to it.
 */
namespace Inside.IntegraDocs.Extensions
{
    internal static class UrlExtensions
    {
        public static string ValidaUrl(this string url)
        {
            // Empty input comes back unchanged because LastIndexOf gives -1, which equals Length -
            // 1; "a/b" becomes "a/b/".
            return url.LastIndexOf("/").Equals(url.Length - 1) ? url : url + "/";
        }
    }
}
