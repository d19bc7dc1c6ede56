/*
 * Provides Web API login and signup endpoints backed by an Entity Framework context. Login finds a
 * User by email and password, then returns a shaped profile from Customers or Handymen under the
 * same id, or plain fields for admins. Both signups create and save a User first, then use its id
 * as the key of the profile row. Handyman signup also links the account to a category and copies
 * that category's template prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using HandymanAPI.Models;

namespace HandymanAPI.Controllers
{
    public class StudentData
    {
        public string slot { get; set; }
        public string subject { get; set; }
        public string date { get; set; }
        public string status { get; set; }
        public string venue { get; set; }
    }

    public class DateSorted
    {
        public DateTime date { get; set; }
        public int sid { get; set; }
    }

    public class ValuesController : ApiController
    {
        /// <summary>
        /// One context per controller instance, released in Dispose.
        /// </summary>
        private HandymanDBEntities db = new HandymanDBEntities();

        // GET api/values
        public IEnumerable<string> Get()
        {
            return new string[] { "value1", "value2" };
        }

        
        [Route("api/login")]
        public object Get(string email, string password)
        {

            // Email and password must both match, and users whose block is true are excluded.
            User user = db.Users.Where(u => u.email.Equals(email) && u.password.Equals(password) && u.block != true).FirstOrDefault();
            if (user != null)
            {
                // A stored type of "Client" is reported back as "Customer". If no Customers row
                // shares the id, FirstOrDefault makes the result null.
                if (user.type == "Client")
                {
                    var client = db.Customers.Where(c => c.id == user.id).Select(c => new
                    {
                        c.id,
                        c.name,
                        c.contact,
                        c.gender,
                        c.dob,
                        c.image,
                        type="Customer",
                        c.credit
                    }).FirstOrDefault();

                    return client;
                }
                if (user.type == "Handyman")
                {
                    var handyman = db.Handymen.Where(h => h.id == user.id).Select(h => new
                    {
                        h.id,
                        h.name,
                        h.contact,
                        h.gender,
                        h.dob,
                        h.image,
                        type = "Handyman",
                        h.credit
                    }).FirstOrDefault();

                    return handyman;
                }

                if (user.type=="Admin")
                {
                    // The admin result comes straight from the User row and includes email, status
                    // and block.
                    return new { user.id, user.email, user.type, user.status, user.block };
                }

            }
            // Null covers no match, a blocked account, or a type other than the three handled.
            return null;
        }

        [Route("api/clientSignup")]
        public string PostClient(CustomerData c)
        {
            // Email alone decides uniqueness. An existing email skips all writes and returns the
            // "already exists" message.
            var user = db.Users.Where(usr => usr.email.Equals(c.user.email)).Select(u => u).FirstOrDefault();
            if (user == null)
            {
                Customer c1 = new Customer();
                User u = new User();

                // The new id is one more than the current maximum, or 1 on an empty table; for
                // example, a maximum of 41 gives 42.
                u.id = (db.Users.Max(x => (int?)x.id) ?? 0) + 1;
                u.email = c.user.email;
                u.password = c.user.password;
                u.type = "Client";
                u.status = true;
                u.block = false;
                db.Users.Add(u);
                // The User row is saved before the Customer row, which reuses u.id as its own id.
                db.SaveChanges();

                c1.id = u.id;
                c1.name = c.client.name;
                c1.gender = c.client.gender;
                c1.contact = c.client.contact;
                c1.dob = c.client.dob;
                c1.rating = c.client.rating;
                c1.bookings = c.client.bookings;
                c1.image = c.client.image;
                // Credit starts at zero whatever the request carries.
                c1.credit = 0;

                db.Customers.Add(c1);
                db.SaveChanges();

                return "Done";
            }
            return ("User already exists.");
        }

        [Route("api/handymanSignup")]
        public string PostHandyman(HandymanData h)
        {
            var user = db.Users.Where(usr => usr.email.Equals(h.user.email)).FirstOrDefault();
            // The category id is looked up by type name even when the email already exists. If no
            // type matches, it falls back to the default value of its type.
            var cid = db.HandymanTypes.Where(ht => ht.name == h.handymanType.name).Select(ht => ht.cid).FirstOrDefault();


            if (user == null)
            {
                Handyman h1 = new Handyman();
                User u = new User();

                u.id = (db.Users.Max(x => (int?)x.id) ?? 0) + 1;
                u.email = h.user.email;
                u.password = h.user.password;
                u.type = "Handyman";
                // Handyman accounts start with status false, whereas client accounts start with
                // true.
                u.status = false;
                u.block = false;
                db.Users.Add(u);
                db.SaveChanges();

                h1.id = u.id;
                h1.name = h.handyman.name;
                h1.gender = h.handyman.gender;
                h1.contact = h.handyman.contact;
                h1.dob = h.handyman.dob;
                h1.rating = h.handyman.rating;
                h1.bookings = h.handyman.bookings;
                h1.image = h.handyman.image;
                h1.available = h.handyman.available;
                h1.range = h.handyman.range;
                h1.credit = 0;
                db.Handymen.Add(h1);
                db.SaveChanges();

                // Links the new handyman to the category found above.
                Category C = new Category();
                C.cid = cid;
                C.hid = u.id;

                db.Categories.Add(C);
                db.SaveChanges();


                // Pricing rows with hid 0 serve as the category's templates. Each one is copied
                // with hid set to the new handyman's id, and each copy is saved individually.
                var prices = db.Pricings.Where(p => p.cid == cid && p.hid == 0).ToList();
                foreach (var p in prices)
                {
                    Pricing P = new Pricing();

                    P.cid = cid;
                    P.hid = u.id;
                    P.sub_service = p.sub_service;
                    P.price = p.price;
                    P.status = p.status;
                    P.unit = p.unit;
                    P.newPrice = p.newPrice;
                    P.approval_status = p.approval_status;

                    db.Pricings.Add(P);
                    db.SaveChanges();
                }

                return "Done";
            }
            return ("Handyman already exists.");
        }

        // PUT api/values/5
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE api/values/5
        public void Delete(int id)
        {
        }

        /// <summary>
        /// Disposes the database context along with the controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Request body for handyman signup: the profile, the account, and a type whose name selects
    /// the category.
    /// </summary>
    public class HandymanData
    {
        public Handyman handyman { get; set; }
        public User user { get; set; }
        public HandymanType handymanType { get; set; }
    }

    /// <summary>
    /// Request body for client signup: the profile under client and the account under user.
    /// </summary>
    public class CustomerData
    {
        public Customer client { get; set; }
        public User user { get; set; }
    }

}
