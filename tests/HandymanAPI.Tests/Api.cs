/*
 * Base class for the API tests. It sends requests through an in-memory Web API server built by
 * WebApiConfig.Register, reads and writes the database through fresh EF contexts, and makes
 * accounts, categories and bookings with unique names. Parallel test runs are turned off for the
 * whole assembly because every test shares one database and the single cancellation charge set by
 * SetDebt.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using HandymanAPI.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HandymanAPI.Tests
{
    /// <summary>
    /// Calls the real routes through an in-memory server configured by WebApiConfig.Register,
    /// against the test database, and makes the accounts and bookings the tests start from.
    /// </summary>
    public abstract class Api
    {
        /// <summary>
        /// One client and server serve every test, built when the Api class is first used.
        /// </summary>
        private static readonly HttpClient Client = MakeClient();

        private static HttpClient MakeClient()
        {
            var config = new HttpConfiguration();
            // Only the Web API routes are registered; the MVC routes and areas of
            // Application_Start are not.
            WebApiConfig.Register(config);
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/api/") };
        }

        protected static JToken Call(string method, string url, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), url);
            if (body != null)
            {
                // Anonymous objects serialize with their property names as JSON fields.
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            var response = Client.SendAsync(request).Result;
            // Any non-success status fails the test and shows the URL with the status code.
            Assert.True(response.IsSuccessStatusCode, url + ": " + response.StatusCode);
            // Every reply must be JSON. A text reply becomes a string token and null becomes a
            // Null token, and the tests check for both.
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        protected static JToken Get(string url)
        {
            return Call("GET", url);
        }

        protected static HandymanDBEntities Db()
        {
            // A new context for each call reads the rows as they are now, not entities cached by
            // an earlier context.
            return new HandymanDBEntities();
        }

        protected static string Unique(string prefix)
        {
            // Adds the first 8 hex digits of a new GUID, for example cat plus 8 characters, so
            // names from different tests and runs differ.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        protected static int SignUpCustomer(string email = null, int bookings = 2)
        {
            email = email ?? Unique("c") + "@x";
            // The customer starts with a rating of 8.0 and 2 bookings unless bookings is given.
            Assert.Equal("Done", (string)Call("POST", "clientSignup", new { user = new { email, password = "pw" }, client = new { name = "Ann", rating = 8.0, bookings } }));
            // Sign-up answers only Done, so the id comes from logging in.
            return (int)Get("login?email=" + email + "&password=pw")["id"];
        }

        /// <summary>A new category with one base price: Tap at 100.</summary>
        protected static string AddCategory()
        {
            string name = Unique("cat");
            Call("POST", "addNewCategory", new { name, image = "i.png" });
            // The base price needs the category's cid, which is found by the category's unique
            // name.
            Call("POST", "addNewSubService", new { cid = CategoryId(name), sub_service = "Tap", price = 100 });
            return name;
        }

        protected static int CategoryId(string name)
        {
            // Single holds because category names come from Unique.
            return Db().HandymanTypes.Single(t => t.name == name).cid;
        }

        protected static int SignUpHandyman(string category, string email = null, int bookings = 3)
        {
            email = email ?? Unique("h") + "@x";
            // The handyman starts available, with a rating of 9.0 and 3 bookings unless bookings
            // is given.
            Assert.Equal("Done", (string)Call("POST", "handymanSignup", new
            {
                user = new { email, password = "pw" },
                handyman = new { name = "Bob", available = true, rating = 9.0, bookings },
                handymanType = new { name = category }
            }));
            return (int)Get("login?email=" + email + "&password=pw")["id"];
        }

        protected static int Book(int customer, int handyman, string category)
        {
            // Books 2 Tap at 100 from the category, with a Requested status and a location.
            var booking = Call("POST", "OnRequestGenerate", new
            {
                sb = new { cid = customer, hid = handyman, type = category, clat = 1.5, clong = 2.5, status = "Requested", detail = "leak" },
                ss = new[] { new { sub_service = "Tap", price = 100, quantity = 2 } }
            });
            // The reply is the booking object, so its sid names the new booking.
            return (int)booking["sid"];
        }
    }
}
