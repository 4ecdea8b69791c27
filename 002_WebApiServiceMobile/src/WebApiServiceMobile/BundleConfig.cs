/*
 * Registers the site's script and style bundles under virtual paths. These are jQuery, Modernizr,
 * Bootstrap with Respond, and a stylesheet bundle of Bootstrap and site CSS.
 */
using System.Web;
using System.Web.Optimization;

namespace WebApiServiceMobile
{
    public class BundleConfig
    {
        // For more information on bundling, visit https://go.microsoft.com/fwlink/?LinkId=301862
        public static void RegisterBundles(BundleCollection bundles)
        {
            // The {version} token matches the versioned jQuery file name. modernizr-* picks up
            // every file with that prefix.
            bundles.Add(new ScriptBundle("~/bundles/jquery").Include(
                        "~/Scripts/jquery-{version}.js"));

            bundles.Add(new ScriptBundle("~/bundles/modernizr").Include(
                        "~/Scripts/modernizr-*"));

            bundles.Add(new ScriptBundle("~/bundles/bootstrap").Include(
                      "~/Scripts/bootstrap.js",
                      "~/Scripts/respond.js"));

            bundles.Add(new StyleBundle("~/Content/css").Include(
                      "~/Content/bootstrap.css",
                      "~/Content/site.css"));
        }
    }
}
