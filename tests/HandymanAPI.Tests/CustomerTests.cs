/*
 * Checks the customer's side of the API: browsing categories and handymen, booking now or for
 * later, following and canceling a booking, bills, history, rating, profile, favorite places,
 * complaints and blocking. Most bookings come from Api.Book, which orders 2 Tap at 100 from the
 * handyman's category.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HandymanAPI.Tests
{
    public class CustomerTests : Api
    {
        [Fact]
        public void BrowsesServicesAndSubServices()
        {
            string category = AddCategory();
            int cid = CategoryId(category), handyman = SignUpHandyman(category);

            Assert.Contains(Get("getServices"), t => (string)t["name"] == category);
            // The category's base price row carries hid 0, while getSubServices for the handyman
            // returns the handyman's own copy.
            Assert.Equal(0, (int)Get("getSubServicesDistinct?id=" + cid).Single()["hid"]);
            Assert.Equal("Tap", (string)Get("getSubServices?hid=" + handyman).Single()["sub_service"]);
        }

        [Fact]
        public void FindsOnlyAvailableHandymenOfTheCategory()
        {
            string category = AddCategory();
            int on = SignUpHandyman(category), off = SignUpHandyman(category), unrated = SignUpHandyman(category, bookings: 0);
            // A handyman of another category must not be found, and off is taken off duty before
            // the search.
            SignUpHandyman(AddCategory());
            Call("POST", "OnAvailableChange", new { id = off, available = false });

            var found = Get("getAvailableHandyman?category=" + category);
            // Ids are sorted before comparing, so the reply's order does not matter.
            Assert.Equal(new[] { on, unrated }, found.Select(h => (int)h["hid"]).OrderBy(h => h));
            // The rating is sum over bookings: on has 9.0 over 3, giving 3.0. unrated has 0
            // bookings, and its stored 9.0 is expected as is.
            Assert.Equal(3.0, (double)found.Single(h => (int)h["hid"] == on)["rating"]);
            Assert.Equal(9.0, (double)found.Single(h => (int)h["hid"] == unrated)["rating"]);
        }

        [Fact]
        public void BooksNowAndFollowsTheBooking()
        {
            string category = AddCategory();
            int customer = SignUpCustomer(), handyman = SignUpHandyman(category), sid = Book(customer, handyman, category);

            Assert.Equal(2, Db().BookingDetails.Single(d => d.id == sid).quantity);
            // Before the handyman answers, the status reads Waiting for response, and Arrived
            // reads On their way.
            Assert.Equal("Waiting for response", (string)Get("GetRequestResponse/" + sid));
            Assert.Equal("On their way", (string)Get("Arrived/" + sid));
            Assert.Equal("Bob", (string)Get("getBookedHandyman/" + handyman)["name"]);

            var line = new { sub_service = "Tap", price = 100, quantity = 1 };
            // The two identical Tap lines would share a BookingDetail key. The reply is still a
            // success over HTTP but is a string, and the customer keeps only the first booking, so
            // the failed one is not left behind.
            var failed = Call("POST", "OnRequestGenerate", new { sb = new { cid = customer, hid = handyman, type = category }, ss = new[] { line, line } });
            Assert.Equal(JTokenType.String, failed.Type);
            Assert.Equal(1, Db().ServiceBookings.Count(s => s.cid == customer));
        }

        [Fact]
        public void SchedulesAndCancelsABooking()
        {
            string category = AddCategory();
            int customer = SignUpCustomer(), handyman = SignUpHandyman(category);
            Assert.Equal("Done", (string)Call("POST", "GenerateScheduledRequest", new
            {
                sb = new { cid = customer, hid = handyman, type = category, status = "Scheduled", date = DateTime.Today.AddDays(1), time = "10:30:00" },
                ss = new[] { new { sub_service = "Tap", price = 100, quantity = 1 } }
            }));

            var booking = Get("GetScheduledBookings?id=" + customer).Single();
            // The time comes back as the text it was sent as.
            Assert.Equal("10:30:00", (string)booking["time"]);
            int sid = (int)booking["sid"];
            // Canceling a scheduled booking deletes it together with its detail lines.
            Assert.Equal("Deleted", (string)Call("DELETE", "CancelScheduledBooking?id=" + sid));
            Assert.Empty(Get("GetScheduledBookings?id=" + customer));
            Assert.False(Db().BookingDetails.Any(d => d.id == sid));
        }

        [Fact]
        public void CancelingTakesTheChargeOffTheCustomersCredit()
        {
            string category = AddCategory();
            int customer = SignUpCustomer(), sid = Book(customer, SignUpHandyman(category), category);
            // The customer's credit starts at 0, so canceling with a charge of 30 should leave
            // -30.
            Call("PUT", "SetDebt?a=30");

            Assert.Equal("Done", (string)Get("OnCancelBookingClient?id=" + sid));
            var db = Db();
            Assert.Equal("Canceled", db.ServiceBookings.Single(s => s.sid == sid).status);
            Assert.Equal(-30, db.Customers.Single(c => c.id == customer).credit);
        }

        [Fact]
        public void GetsTheBillOnceSubmittedAndTheHistory()
        {
            string category = AddCategory();
            int customer = SignUpCustomer(), sid = Book(customer, SignUpHandyman(category, bookings: 0), category);
            // getBill answers Waiting until a bill has been generated.
            Assert.Equal("Waiting", (string)Get("getBill?id=" + sid));

            // The URL carries the booking, a rating of 4 and 200 paid of a 200 total; the body
            // holds the bill's lines.
            Call("PUT", "generateBill/" + sid + "/4/200/200", new[] { new { sub_service = "Tap", price = 100, quantity = 2 } });

            var line = Get("getBill?id=" + sid).Single();
            Assert.Equal("Tap", (string)line["name"]);
            // The total is price times quantity: 100 × 2 = 200.
            Assert.Equal(200, (int)line["total"]);
            Assert.Equal(200, (int)Get("getCustomerHistory/" + customer).Single()["bill"]);
        }

        [Fact]
        public void RatesTheHandymanOfTheBooking()
        {
            string category = AddCategory();
            int handyman = SignUpHandyman(category), sid = Book(SignUpCustomer(), handyman, category);

            // The handyman starts at 9.0 over 3 bookings, so a rating of 5 should give 14.0 over
            // 4.
            Assert.Equal("Submitted", (string)Call("PUT", "giveRating/" + sid, 5));
            var h = Db().Handymen.Single(x => x.id == handyman);
            Assert.Equal(4, h.bookings);
            Assert.Equal(14.0, h.rating);
        }

        [Fact]
        public void EditsTheProfile()
        {
            int customer = SignUpCustomer();
            // Only name and contact are sent, and the name is checked.
            Assert.Equal("Done", (string)Call("PUT", "editCustomerProfile", new { id = customer, name = "Ann B", contact = "0300" }));
            Assert.Equal("Ann B", Db().Customers.Single(c => c.id == customer).name);
        }

        [Fact]
        public void KeepsFavoritePlaces()
        {
            int customer = SignUpCustomer();
            Assert.Equal("Done", (string)Call("POST", "addFavoritePlace", new { id = customer, name = "Home", lat = 1.5, @long = 2.5 }));
            // The coordinate comes back under the field name long.
            Assert.Equal(2.5, (double)Get("getFavoritePlaces/" + customer).Single()["long"]);
            Assert.Equal("Done", (string)Call("DELETE", "removeFavoritePlace/" + customer + "/Home"));
            Assert.Empty(Get("getFavoritePlaces/" + customer));
        }

        [Fact]
        public void ReportsAProblem()
        {
            // No booking 77 is made first; the test only checks that a complaint with that sid and
            // title exists, and earlier runs may have left more.
            Assert.Equal("Done", (string)Call("POST", "reportProblem", new { sid = 77, title = "Late", description = "two hours" }));
            Assert.True(Db().Complaints.Any(c => c.sid == 77 && c.title == "Late"));
        }

        [Fact]
        public void ABlockedHandymanIsNoLongerFound()
        {
            string category = AddCategory();
            int customer = SignUpCustomer(), handyman = SignUpHandyman(category);

            Assert.Equal("Blocked", (string)Call("POST", "blockHandyman", new { cid = customer, hid = handyman, reason = "rude" }));
            Assert.True((bool)Get("CheckBlocked?cid=" + customer + "&hid=" + handyman));
            // Any other hid, whether or not it exists, is not blocked by this customer.
            Assert.False((bool)Get("CheckBlocked?cid=" + customer + "&hid=" + (handyman + 1)));
            // The blocked handyman is the category's only one, so the search finds nobody.
            Assert.Empty(Get("getAvailableHandyman?category=" + category));
        }
    }
}
