/*
 * Sets up Web API routing on the given configuration, with attribute routes plus
 * api/{controller}/{id} and an optional id. The tests build their in-memory server with this same
 * method.
 */
using System.Web.Http;

namespace HandymanAPI
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
