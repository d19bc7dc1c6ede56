/*
 * Tests that the MVC home page and the Web API help page render through their controllers without
 * a web server. The help test builds its own HttpConfiguration, then goes from the route list to
 * one route's detail page and its samples.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Mvc;
using HandymanAPI.Areas.HelpPage;
using HandymanAPI.Areas.HelpPage.Controllers;
using HandymanAPI.Controllers;
using HandymanAPI.Models;
using Xunit;

namespace HandymanAPI.Tests
{
    public class PagesTests
    {
        public PagesTests()
        {
            // The help page's HttpUtility makes Mono read configuration from System.Web's web
            // configuration from then on, which has no connection string in a test: let EF read
            // App.config first, whichever test runs first.
            new HandymanDBEntities().Database.Initialize(false);
        }

        [Fact]
        public void HomePageHasItsTitle()
        {
            var result = (ViewResult)new HomeController().Index();
            Assert.Equal("Home Page", (string)result.ViewBag.Title);
        }

        [Fact]
        public void HelpListsTheRoutesAndShowsEachWithTheSamples()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            HelpPageConfig.Register(config);
            // Routes and help settings must be registered before this call, since the help
            // controller reads the finished configuration.
            config.EnsureInitialized();
            var help = new HelpController(config);

            var routes = (IEnumerable<ApiDescription>)((ViewResult)help.Index()).Model;
            // Single also fails the test when no route, or more than one, starts with api/login.
            string login = routes.Single(d => d.RelativePath.StartsWith("api/login")).GetFriendlyId();
            Assert.Equal("GET-api-login_email_password", login);

            var api = (ViewResult)help.Api(login);
            // Email and password, matching the two names in the friendly id.
            Assert.Equal(2, ((ApiDescription)api.Model).ParameterDescriptions.Count);
            var samples = (IDictionary<MediaTypeHeaderValue, object>)api.ViewBag.Samples;
            Assert.Contains("bsonspec.org", samples[new MediaTypeHeaderValue("application/bson")].ToString());
            // An id that names no route gives a not-found result instead of a view.
            Assert.IsType<HttpNotFoundResult>(help.Api("GET-api-none"));
        }
    }
}
