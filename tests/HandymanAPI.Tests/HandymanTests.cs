/*
 * Checks the handyman's side of the API: category listings, account status, going on and off duty,
 * answering requests, scheduled bookings, cancellation charges, billing and how it settles
 * credits, history, profile, service range and requests for a new price. Accounts, categories and
 * bookings come from the helpers in Api.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HandymanAPI.Tests
{
    public class HandymanTests : Api
    {
        [Fact]
        public void ListsCategoriesAndTheirServices()
        {
            string category = AddCategory();
            int cid = CategoryId(category);

            Assert.Contains(Get("getCategories"), t => (string)t["name"] == category && (string)t["image"] == "i.png");
            Assert.Contains(Get("getCategoriesNames"), t => (int)t["cid"] == cid);
            // Asking by category name gives the base price of 100 set by AddCategory.
            Assert.Equal(100, (int)Get("getListofServices?category=" + category).Single()["price"]);
        }

        [Fact]
        public void ChecksTheAccountStatus()
        {
            int id = SignUpHandyman(AddCategory());
            // A new handyman is inactive until an admin activates it.
            Assert.False((bool)Get("checkStatus?id=" + id));
            Call("PUT", "activateHandyman/" + id);
            Assert.True((bool)Get("checkStatus?id=" + id));
            // An id with no handyman answers false, not an error.
            Assert.False((bool)Get("checkStatus?id=0"));
        }

        [Fact]
        public void GoesOnDutyWithItsLocationAndOffWithout()
        {
            int id = SignUpHandyman(AddCategory());

            // Going on duty stores the location sent with it.
            Assert.Equal("Active", (string)Call("POST", "OnAvailableChange", new { id, available = true, lat = 3.5, @long = 4.5 }));
            Assert.Equal(4.5, Db().Handymen.Single(h => h.id == id).@long);
            // Going off duty is expected to reset lat to 0 even though 3.5 is sent.
            Assert.Equal("Not Active", (string)Call("POST", "OnAvailableChange", new { id, available = false, lat = 3.5 }));
            var off = Db().Handymen.Single(h => h.id == id);
            Assert.Equal(false, off.available);
            Assert.Equal(0, off.lat);
        }

        [Fact]
        public void TakesARequestAndArrives()
        {
            string category = AddCategory();
            int handyman = SignUpHandyman(category), sid = Book(SignUpCustomer(bookings: 0), handyman, category);

            // The request waiting for this handyman is the booking just made.
            Assert.Equal(sid, (int)Get("OnNewRequest/" + handyman)["sid"]);
            Assert.Equal("Tap", (string)Get("getBookingDetails/" + sid).Single()["sub_service"]);
            Assert.Equal("Done", (string)Call("PUT", "ResponseRequest/" + handyman, new { sid, status = "Accepted" }));
            Assert.Equal("Accepted", (string)Get("GetRequestResponse/" + sid));
            // Accepting is expected to take the handyman off duty.
            Assert.Equal(false, Db().Handymen.Single(h => h.id == handyman).available);
            Assert.Equal("Arrived", (string)Call("PUT", "onArrive", new { sid }));
            Assert.Equal("Arrived", (string)Get("Arrived/" + sid));
        }

        [Fact]
        public void RejectingARequestLeavesTheHandymanAvailable()
        {
            string category = AddCategory();
            int handyman = SignUpHandyman(category), sid = Book(SignUpCustomer(), handyman, category);

            Call("PUT", "ResponseRequest/" + handyman, new { sid, status = "Rejected" });
            Assert.Equal("Rejected", (string)Get("GetRequestResponse/" + sid));
            // Rejecting is expected to leave the handyman on duty.
            Assert.Equal(true, Db().Handymen.Single(h => h.id == handyman).available);
        }

        [Fact]
        public void ADueScheduledBookingGoesOnlyToItsHandyman()
        {
            string category = AddCategory();
            int a = SignUpHandyman(category), b = SignUpHandyman(category);
            // Set for midnight today, the booking is already due; no sub-service lines are sent.
            Call("POST", "GenerateScheduledRequest", new
            {
                sb = new { cid = SignUpCustomer(), hid = a, type = category, status = "Scheduled", date = DateTime.Today, time = "00:00:00" }
            });

            Assert.Equal(JTokenType.Object, Get("OnNewRequest/" + a).Type);
            // Handyman b, of the same category, gets nothing: the reply is null.
            Assert.Equal(JTokenType.Null, Get("OnNewRequest/" + b).Type);
        }

        [Fact]
        public void CancelingTakesTheChargeOffTheHandymansCredit()
        {
            string category = AddCategory();
            int handyman = SignUpHandyman(category), customer = SignUpCustomer();
            // other stays untouched, so the test can show the cancel status is per booking.
            int canceled = Book(customer, handyman, category), other = Book(customer, handyman, category);
            Call("PUT", "SetDebt?a=40");

            Assert.Equal("Done", (string)Get("OnCancelBookingHandyman?id=" + canceled));
            // The handyman's credit starts at 0, so the charge of 40 leaves -40.
            Assert.Equal(-40, Db().Handymen.Single(h => h.id == handyman).credit);
            Assert.Equal("Canceled", (string)Get("OnCancelBooking?id=" + canceled));
            Assert.Equal("Waiting", (string)Get("OnCancelBooking?id=" + other));
        }

        /// <summary>
        /// Each case gives the amount paid against a total of 300, then the expected credits: the
        /// customer's is paid minus 300 and the handyman's is its negative, so 350 gives 50 and
        /// -50, and 250 gives -50 and 50.
        /// </summary>
        [Theory]
        [InlineData(300, 0, 0)]
        [InlineData(350, 50, -50)]
        [InlineData(250, -50, 50)]
        public void BillingSettlesTheCreditsAgainstTheTotal(int paid, int customerCredit, int handymanCredit)
        {
            string category = AddCategory(), extra = Unique("Pipe");
            int customer = SignUpCustomer(), handyman = SignUpHandyman(category);
            // The booking carries a Total line of 200 beside the 2 Tap.
            int sid = (int)Call("POST", "OnRequestGenerate", new
            {
                sb = new { cid = customer, hid = handyman, type = category, status = "Requested" },
                ss = new[] { new { sub_service = "Tap", price = 100, quantity = 2 }, new { sub_service = "Total", price = 200, quantity = 1 } }
            })["sid"];

            // The URL carries the booking, a customer rating of 6, the amount paid and the total
            // of 300. The bill adds a new sub-service and raises Total to 300.
            Assert.Equal("Submitted", (string)Call("PUT", "generateBill/" + sid + "/6/" + paid + "/300", new[]
            {
                new { sub_service = "Tap", price = 100, quantity = 2 },
                new { sub_service = extra, price = 100, quantity = 1 },
                new { sub_service = "Total", price = 300, quantity = 1 }
            }));

            var credits = Get("getCredits?sid=" + sid);
            Assert.Equal(customerCredit, (int)credits["cuscredit"]);
            Assert.Equal(handymanCredit, (int)credits["handcredit"]);
            var db = Db();
            var booking = db.ServiceBookings.Single(s => s.sid == sid);
            Assert.Equal("Submitted", booking.status);
            Assert.Equal(paid, booking.paidAmount);
            // Three lines means the bill's lines replace the booking's two; adding them would
            // leave five.
            Assert.Equal(3, db.BookingDetails.Count(d => d.id == sid));
            // The new sub-service joins the category's prices with status false; its unique name
            // makes Single hold across runs.
            var newService = db.Pricings.Single(p => p.sub_service == extra);
            Assert.Equal(CategoryId(category), newService.cid);
            Assert.Equal(false, newService.status);
            // The customer's 8.0 plus the rating of 6 from the URL.
            Assert.Equal(14.0, db.Customers.Single(c => c.id == customer).rating);
        }

        [Fact]
        public void ListsItsSubmittedJobs()
        {
            string category = AddCategory();
            int handyman = SignUpHandyman(category), sid = Book(SignUpCustomer(), handyman, category);
            // Nothing is listed until a bill has been submitted.
            Assert.Empty(Get("getHandymanHistory/" + handyman));

            Call("PUT", "generateBill/" + sid + "/4/200/200", new[] { new { sub_service = "Tap", price = 100, quantity = 2 } });
            var job = Get("getHandymanHistory/" + handyman).Single();
            Assert.Equal(sid, (int)job["id"]);
            // The job's rating is the 4 given in the bill URL.
            Assert.Equal(4.0, (double)job["rating"]);
        }

        [Fact]
        public void EditsTheProfile()
        {
            int id = SignUpHandyman(AddCategory());
            Assert.Equal("Done", (string)Call("PUT", "editHandymanProfile", new { id, name = "Bobby", contact = "0301" }));
            Assert.Equal("0301", Db().Handymen.Single(h => h.id == id).contact);
        }

        [Fact]
        public void KeepsTheServiceRangeWithTenByDefault()
        {
            int id = SignUpHandyman(AddCategory());
            // A new handyman is expected to have a range of 10.
            Assert.Equal(10, (int)Get("GetRange?id=" + id));
            Assert.Equal("Done", (string)Call("PUT", "UpdateRange?id=" + id + "&range=5"));
            Assert.Equal(5, (int)Get("GetRange?id=" + id));
        }

        [Fact]
        public void AsksForANewPrice()
        {
            string category = AddCategory();
            int cid = CategoryId(category), id = SignUpHandyman(category);

            Assert.Equal("Done", (string)Call("PUT", "editSubServiceHandyman", new { cid, hid = id, sub_service = "Tap", price = 150 }));
            var price = Db().Pricings.Single(p => p.hid == id);
            // The requested price waits in newPrice as Pending, and price keeps 100 until an admin
            // approves it.
            Assert.Equal(150, price.newPrice);
            Assert.Equal(100, price.price);
            Assert.Equal("Pending", price.approval_status);
        }
    }
}
