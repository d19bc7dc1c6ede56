/*
 * Checks sign-up and login through the HTTP API: customer and handyman accounts, refusal of a
 * reused email, the profile login returns for each account type, and that new user ids keep rising
 * after a deletion. A wrong password makes login answer null.
 */
using System.Linq;
using HandymanAPI.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HandymanAPI.Tests
{
    public class AccountsTests : Api
    {
        [Fact]
        public void CustomerSignsUpOnceAndLogsIn()
        {
            string email = Unique("c") + "@x";
            int id = SignUpCustomer(email);

            var profile = Get("login?email=" + email + "&password=pw");
            // The type is Customer here although the row stores Client (checked below), and credit
            // starts at 0.
            Assert.Equal("Customer", (string)profile["type"]);
            Assert.Equal(0, (int)profile["credit"]);
            Assert.Equal(JTokenType.Null, Get("login?email=" + email + "&password=wrong").Type);
            Assert.Equal("User already exists.", (string)Call("POST", "clientSignup", new { user = new { email, password = "pw" }, client = new { name = "Ann" } }));
            Assert.Equal("Client", Db().Users.Single(u => u.id == id).type);

            // Deleting the first account lowers the row count. If ids were the count plus one, the
            // next sign-up would get next's id again instead of a larger one.
            int next = SignUpCustomer();
            Db().Database.ExecuteSqlCommand("DELETE FROM \"Users\" WHERE id = @p0", id);
            Assert.True(SignUpCustomer() > next);
        }

        [Fact]
        public void HandymanSignUpLinksTheCategoryAndCopiesItsBasePrices()
        {
            string category = AddCategory(), email = Unique("h") + "@x";
            int cid = CategoryId(category), id = SignUpHandyman(category, email);

            Assert.Equal("Handyman", (string)Get("login?email=" + email + "&password=pw")["type"]);
            var db = Db();
            Assert.True(db.Categories.Any(c => c.cid == cid && c.hid == id));
            // The handyman gets its own copy of the 100 base price that AddCategory gave Tap.
            Assert.Equal(100, db.Pricings.Single(p => p.hid == id).price);
            Assert.Equal("Handyman already exists.", (string)Call("POST", "handymanSignup", new
            {
                user = new { email, password = "pw" }, handyman = new { name = "Bob" }, handymanType = new { name = category }
            }));
        }

        [Fact]
        public void AdminLogsInAsTheUser()
        {
            var db = Db();
            string email = Unique("a") + "@x";
            // User ids are not generated by the database, so the test takes the current maximum
            // plus one.
            db.Users.Add(new User { id = db.Users.Max(u => u.id) + 1, email = email, password = "pw", type = "Admin" });
            db.SaveChanges();

            var profile = Get("login?email=" + email + "&password=pw");
            Assert.Equal("Admin", (string)profile["type"]);
            // The login profile must not carry the password back.
            Assert.Null(profile["password"]);
        }
    }
}
