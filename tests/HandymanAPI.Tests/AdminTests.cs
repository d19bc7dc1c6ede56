/*
 * Checks the administrator's endpoints: approving, rejecting and blocking handymen, categories and
 * their base prices, complaints, the cancellation charge, yearly price increments and handymen's
 * requested prices. Each test makes its own uniquely named category and accounts, so it can pick
 * out its rows among those left by other tests in the shared database.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HandymanAPI.Tests
{
    public class AdminTests : Api
    {
        [Fact]
        public void ManagesHandymen()
        {
            string category = AddCategory(), email = Unique("h") + "@x";
            // rejected gets a known email so the test can try to log in as it later.
            int id = SignUpHandyman(category, bookings: 0), rejected = SignUpHandyman(category, email);
            Assert.Equal(category, (string)Get("getAllHandyman").Single(h => (int)h["id"] == id)["category"]);

            Assert.Contains(Get("getNewlyRegisteredHandyman"), h => (int)h["id"] == id);
            Assert.Equal("Done", (string)Call("PUT", "activateHandyman/" + id));
            Assert.Equal("Done", (string)Call("PUT", "rejectHandyman/" + rejected));
            Assert.DoesNotContain(Get("getNewlyRegisteredHandyman"), h => (int)h["id"] == id || (int)h["id"] == rejected);
            // Rejecting is expected both to remove the handyman from the newly-registered list and
            // to block it, which makes its login answer null.
            Assert.True((bool)Get("getAllHandyman").Single(h => (int)h["id"] == rejected)["blocked"]);
            Assert.Equal(JTokenType.Null, Get("login?email=" + email + "&password=pw").Type);
            // The block toggle unblocks it, and login returns its id again.
            Call("PUT", "blockUnblockHandyman/" + rejected);
            Assert.False((bool)Get("getAllHandyman").Single(h => (int)h["id"] == rejected)["blocked"]);
            Assert.Equal(rejected, (int)Get("login?email=" + email + "&password=pw")["id"]);
        }

        [Fact]
        public void ManagesCategoriesAndSubServices()
        {
            string category = AddCategory();
            int cid = CategoryId(category);

            // The category has no handymen, so the only Pricing row with this cid is the base
            // price, which moves from 100 to 120.
            Assert.Equal("Done", (string)Call("PUT", "editSubService", new { cid, sub_service = "Tap", price = 120 }));
            Assert.Equal(120, Db().Pricings.Single(p => p.cid == cid).price);
            Assert.DoesNotContain(Get("getNewSubService"), p => (int)p["cid"] == cid);
            // Flipping Tap's status is what makes this category appear in getNewSubService.
            Assert.Equal("Done", (string)Call("PUT", "changeSubServiceStatus/" + cid + "/Tap"));
            Assert.Contains(Get("getNewSubService"), p => (int)p["cid"] == cid);
            Assert.Equal("Done", (string)Call("DELETE", "deleteCategory/" + cid));
            Assert.False(Db().HandymanTypes.Any(t => t.cid == cid));
        }

        [Fact]
        public void ShowsComplaintsWithTheirBooking()
        {
            string category = AddCategory();
            int customer = SignUpCustomer(), handyman = SignUpHandyman(category), sid = Book(customer, handyman, category);
            Call("POST", "reportProblem", new { sid, title = "Late", description = "two hours" });

            int id = (int)Get("getComplaints").Single(c => (int)c["sid"] == sid)["id"];
            var details = Get("getComplaintDetails/" + id).Single();
            // 3.0 is SignUpHandyman's rating of 9.0 divided by its 3 bookings, and Ann is
            // SignUpCustomer's name.
            Assert.Equal(3.0, (double)details["hRating"]);
            Assert.Equal(customer, (int)details["cid"]);
            Assert.Equal("Ann", (string)details["cName"]);
        }

        [Fact]
        public void SetsTheCancellationCharge()
        {
            // Sets the one charge shared by all tests; GetDebt answers it as a bare number.
            Assert.Equal("Done", (string)Call("PUT", "SetDebt?a=25"));
            Assert.Equal(25, (int)Get("GetDebt"));
        }

        [Fact]
        public void RaisesPricesOnAnApprovedYearlyIncrement()
        {
            // Separate categories make each handyman's price the only Pricing row with its hid.
            int approved = SignUpHandyman(AddCategory()), rejected = SignUpHandyman(AddCategory());
            Assert.Equal("Done", (string)Get("IncreaseYear"));
            // experience is read back rather than assumed. If IncreaseYear left it at 1, the
            // approved price would be 100 + 1 × 10 = 110.
            int experience = Db().Handymen.Single(h => h.id == approved).experience;

            Assert.Equal("Done", (string)Get("ApproveIncrement?id=" + approved));
            Assert.Equal(100 + experience * 10, Db().Pricings.Single(p => p.hid == approved).price);
            Assert.Equal("Done", (string)Get("RejectIncrement?id=" + rejected));
            var db = Db();
            Assert.Equal("Rejected", db.Handymen.Single(h => h.id == rejected).status);
            // The rejected handyman is marked Rejected and keeps the base price of 100.
            Assert.Equal(100, db.Pricings.Single(p => p.hid == rejected).price);
        }

        [Fact]
        public void ChecksExperienceOnTheJoiningAnniversary()
        {
            string category = AddCategory();
            int signedUpToday = SignUpHandyman(category), otherDay = SignUpHandyman(category);
            // The database fills in today's date at sign-up.
            Assert.Equal(DateTime.Today, Db().Handymen.Single(h => h.id == signedUpToday).joiningDate);
            // EF leaves store-generated columns out of its updates, so raw SQL moves otherDay's
            // joining date back a year and a day, off today's anniversary.
            Db().Database.ExecuteSqlCommand("UPDATE \"Handymen\" SET \"joiningDate\" = @p0 WHERE id = @p1", DateTime.Today.AddYears(-1).AddDays(-1), otherDay);
            Get("IncreaseYear");

            // Only handymen whose joining anniversary is today are expected, and each is listed
            // with its category name.
            var listed = Get("CheckExperience");
            Assert.Equal(category, (string)listed.Single(h => (int)h["id"] == signedUpToday)["category"]);
            Assert.DoesNotContain(listed, h => (int)h["id"] == otherDay);
        }

        [Fact]
        public void ApprovesOrRejectsAPriceRequest()
        {
            string category = AddCategory();
            int cid = CategoryId(category), approved = SignUpHandyman(category), rejected = SignUpHandyman(category);
            foreach (int hid in new[] { approved, rejected })
            {
                // Both handymen ask for 150 instead of the base price of 100.
                Call("PUT", "editSubServiceHandyman", new { cid, hid, sub_service = "Tap", price = 150 });
            }
            // Exactly two requests exist for this category.
            Assert.Equal(2, Get("GetServiceRequest").Count(r => (int)r["cid"] == cid));

            Assert.Equal("Done", (string)Call("PUT", "ApproveRequest", new { cid, hid = approved, sub_service = "Tap" }));
            Assert.Equal("Done", (string)Call("PUT", "RejectRequest", new { cid, hid = rejected, sub_service = "Tap" }));
            var db = Db();
            Assert.Equal(150, db.Pricings.Single(p => p.hid == approved).price);
            var kept = db.Pricings.Single(p => p.hid == rejected);
            Assert.Equal(100, kept.price);
            // Rejecting keeps the old price and clears the requested one.
            Assert.Null(kept.newPrice);
            // After either decision the request leaves the list.
            Assert.DoesNotContain(Get("GetServiceRequest"), r => (int)r["cid"] == cid);
        }
    }
}
