/*
 * Sets up Web API routing: a token message handler for every request, a "token" route with its own
 * handler, attribute routes, then api/{controller}/{id} with id optional.
 */
using System.Web.Http;

namespace WebApiServiceMobile
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MessageHandlers.Add(new Providers.AutenticacaoToken());
            // A handler given to a route runs only for requests that match it, here /token.
            config.Routes.MapHttpRoute("Token", "token", null, null, new Providers.ProvedorToken());
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
