/*
 * Exposes admin HTTP endpoints over one Entity Framework context: listing handymen with their
 * category and averaged rating, approving, rejecting and blocking user accounts, managing
 * categories and priced sub-services, reading complaints, storing a single debt amount, and
 * running yearly experience raises and price-change requests. All actions share the `db` field,
 * and each write ends with its own `SaveChanges`. The experience flow has an order: `IncreaseYear`
 * bumps every handyman and marks them "Pending", `CheckExperience` lists the pending ones whose
 * joining anniversary is today, and `ApproveIncrement` or `RejectIncrement` settles each one.
 * Price changes follow a similar path: `GetServiceRequest` lists pending `newPrice` rows, and
 * `ApproveRequest` or `RejectRequest` resolves them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using HandymanAPI.Models;

namespace HandymanAPI.Controllers
{
    public class AdminController : ApiController
    {
        /// <summary>
        /// One context per controller instance, shared by every action below and released in
        /// `Dispose`.
        /// </summary>
        private HandymanDBEntities db = new HandymanDBEntities();
        [Route("api/getAllHandyman")]
        [HttpGet]
        public object GetAllHandyman()
        {
            // Inner joins drop a handyman who has no `Categories` row, no matching `HandymanTypes`
            // row or no `Users` row, and a handyman in several categories appears once per
            // category. The stored rating is a total divided by `bookings`, so a total of 20 over
            // 5 bookings yields 4, and zero bookings returns the raw value to avoid dividing by
            // zero.
            var handyman = (from h in db.Handymen select h).Join(db.Categories, r => r.id, c => c.hid, (r, c) => new
            {
                id = r.id,
                name = r.name,
                image = r.image,
                contact = r.contact,
                rating = r.bookings == 0 ? r.rating : r.rating / r.bookings,
                cid = c.cid
            }).Join(db.HandymanTypes, r => r.cid, ht => ht.cid, (r, ht) => new
            {
                id = r.id,
                name = r.name,
                image = r.image,
                contact = r.contact,
                rating = r.rating,
                category = ht.name
            }).Join(db.Users, r => r.id, u => u.id, (r, u) => new
            {
                id = r.id,
                name = r.name,
                image = r.image,
                contact = r.contact,
                rating = r.rating,
                category = r.category,
                blocked = u.block
            });
            // The query is returned unexecuted, so the database is read when the result is
            // enumerated for the response.
            return handyman;
        }
        [Route("api/getNewlyRegisteredHandyman")]
        [HttpGet]
        public object GetNewlyRegisterHandyman()
        {
            // Only users with `status` false whose `block` is false or null are included, so
            // activated users (`status` true) and rejected users (`block` true) both fall out of
            // this list.
            var handyman = (from u in db.Users where u.status == false && u.block != true select u).Join(db.Handymen, u => u.id, h => h.id, (u, h) => new
            {
                id = h.id,
                name = h.name,
                image = h.image,
                contact = h.contact
            }).Join(db.Categories, r => r.id, c => c.hid, (r, c) => new
            {
                id = r.id,
                name = r.name,
                image = r.image,
                contact = r.contact,
                cid = c.cid
            }).Join(db.HandymanTypes, r => r.cid, ht => ht.cid, (r, ht) => new
            {
                id = r.id,
                name = r.name,
                image = r.image,
                contact = r.contact,
                category = ht.name
            });
            return handyman;
        }
        [Route("api/activateHandyman/{id}")]
        [HttpPut]
        public string ActivateHandyman(int id)
        {
            try
            {
                // If no user has this id, `user` is null and the next line throws, and the catch
                // returns the exception text instead of "Done".
                User user = db.Users.Where(u => u.id == id).FirstOrDefault();
                user.status = true;
                db.SaveChanges();
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/rejectHandyman/{id}")]
        [HttpPut]
        public string RejectHandyman(int id)
        {
            try
            {
                User user = db.Users.Where(u => u.id == id).FirstOrDefault();
                // Rejection keeps `status` false and sets `block`, which removes the user from
                // `GetNewlyRegisterHandyman`'s pending list.
                user.status = false;
                user.block = true;
                db.SaveChanges();
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/blockUnblockHandyman/{id}")]
        [HttpPut]
        public string BlockUnblockHandyman(int id)
        {
            try
            {
                User user = db.Users.Where(u => u.id == id).FirstOrDefault();
                // A null `block` takes the else branch, so a never-set flag becomes blocked.
                if(user.block == true)
                {
                    user.block = false;
                }
                else
                {
                    user.block = true;
                }
                db.SaveChanges();
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/addNewCategory")]
        [HttpPost]
        public string AddNewCategory([FromBody]HandymanType ht)
        {
            try
            {
                // Only `name` and `image` are copied from the body; any key sent by the client is
                // ignored and the store assigns one.
                HandymanType newHt = new HandymanType();
                newHt.name = ht.name;
                newHt.image = ht.image;
                db.HandymanTypes.Add(newHt);
                db.SaveChanges();
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/addNewSubService")]
        [HttpPost]
        public string AddNewSubService([FromBody]Pricing p)
        {
            try
            {
                Pricing pr = new Pricing();
                pr.cid = p.cid;
                pr.sub_service = p.sub_service;
                pr.price = p.price;
                // New sub-services are created active, so they do not appear in
                // `GetNewSubService`, which lists only rows whose `status` is false.
                pr.status = true;
                db.Pricings.Add(pr);
                db.SaveChanges();
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/editSubService")]
        [HttpPut]
        public string EditSubService([FromBody]Pricing pr)
        {
            try
            {
                // A row is matched by category id and sub-service name, taking the first if
                // several match; only `price` is overwritten.
                Pricing p = db.Pricings.Where(pl => pl.cid == pr.cid && pl.sub_service == pr.sub_service).FirstOrDefault();
                p.price = pr.price;
                db.SaveChanges();
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/getNewSubService")]
        [HttpGet]
        public List<Pricing> GetNewSubService()
        {
            var p = db.Pricings.Where(pr => pr.status == false).ToList();
            return p;
        }
        [Route("api/changeSubServiceStatus/{id}/{sname}")]
        [HttpPut]
        public string ChangeSubServiceStatus(int id, string sName)
        {

            try
            {
                // The route segment `sname` binds to `sName` because Web API matches parameter
                // names case-insensitively. A null `status` is treated like false and becomes
                // true.
                Pricing p = db.Pricings.Where(pl => pl.cid == id && pl.sub_service == sName).FirstOrDefault();
                if(p.status == true)
                {
                    p.status = false;
                }
                else
                {
                    p.status = true;
                }
                db.SaveChanges();
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/deleteCategory/{id}")]
        [HttpDelete]
        public string DeleteCategory(int id)
        {

            try
            {
                // Only the `HandymanTypes` row is removed; when no row has this `cid`, the
                // `Remove` call fails and its message is returned.
                HandymanType ht = db.HandymanTypes.Where(h => h.cid == id).FirstOrDefault();
                db.HandymanTypes.Remove(ht);
                db.SaveChanges();
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/getComplaints")]
        [HttpGet]
        public object GetComplaints()
        {
            // An inner join, so a complaint whose `sid` has no booking is left out; `billAmount`
            // comes from the booking.
            var complaints = db.Complaints.Join(db.ServiceBookings, c => c.sid, s => s.sid, (c, s) => new
            {
                id = c.id,
                sid = c.sid,
                billAmount = s.billAmount,
                title = c.title,
                description = c.description
            });
            return complaints;
        }
        [Route("api/getComplaintDetails/{id}")]
        [HttpGet]
        public object GetComplaintDetails(int id)
        {
            // Here `cid` is the booking's customer id and is joined to `Customers.id`, unlike the
            // category `cid` used elsewhere. Both handyman and customer ratings use the same
            // total-over-bookings average with the zero-bookings guard.
            var complaints = db.Complaints.Where(c => c.id == id).Join(db.ServiceBookings, c => c.sid, s => s.sid, (c, s) => new
            {
                id = c.id,
                sid = c.sid,
                billAmount = s.billAmount,
                title = c.title,
                description = c.description,
                hid = s.hid,
                cid = s.cid
            }).Join(db.Handymen, r => r.hid, h => h.id, (r, h) => new
            {
                id = r.id,
                sid = r.sid,
                billAmount = r.billAmount,
                title = r.title,
                description = r.description,
                hid = r.hid,
                cid = r.cid,
                hName = h.name,
                hImage = h.image,
                hRating = h.bookings == 0 ? h.rating : h.rating / h.bookings,
                hContact = h.contact
            }).Join(db.Customers, r => r.cid, c => c.id, (r, c) => new
            {
                id = r.id,
                sid = r.sid,
                billAmount = r.billAmount,
                title = r.title,
                description = r.description,
                hid = r.hid,
                cid = r.cid,
                hName = r.hName,
                hImage = r.hImage,
                hRating = r.hRating,
                hContact = r.hContact,
                cName = c.name,
                cImage = c.image,
                cRating = c.bookings == 0 ? c.rating : c.rating / c.bookings,
                cContact = c.contact
            });
            return complaints;
        }
        [Route("api/GetDebt")]
        [HttpGet]
        public int GetDebt()
        {
            // The amount lives in the `Settings` row with id 1; if that row is missing,
            // `FirstOrDefault` yields the type's default, 0.
            var amount = (from s in db.Settings where s.id == 1 select s.amount).FirstOrDefault();
            return amount;
        }
        [Route("api/SetDebt")]
        [HttpPut]
        public string SetDebt([FromUri]int a)
        {
            try
            {
                Setting s = (from set in db.Settings where set.id==1 select set).FirstOrDefault();
                s.amount = a;
                db.SaveChanges();
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/CheckExperience")]
        [HttpGet]
        public object CheckExperience()
        {
            try
            {
                List<Handyman> handyman = new List<Handyman>();
                // Only day and month are compared, so a handyman who joined on any earlier date
                // with the same day and month matches; a null `joiningDate` throws at `.Value` and
                // the catch returns the message.
                int d = DateTime.Today.Date.Day;
                int m = DateTime.Today.Date.Month;
                var hlst = (from h in db.Handymen where h.status == "Pending" select h);
                foreach(var h in hlst)
                {
                    if(d == h.joiningDate.Value.Day && m == h.joiningDate.Value.Month)
                    {
                        handyman.Add(h);
                    }
                }
                // These joins run in memory over the filtered list, enumerating `db.Categories`
                // and `db.HandymanTypes` rather than building one database query.
                var handymen = handyman.Select(h =>
                new
                {
                    id = h.id,
                    name = h.name,
                    rating = h.bookings == 0 ? h.rating : h.rating / h.bookings,
                    image = h.image,
                    experience = h.experience,
                    contact = h.contact
                }).Join(db.Categories, r => r.id, c => c.hid, (r, c) => new
                {
                    id = r.id,
                    name = r.name,
                    image = r.image,
                    contact = r.contact,
                    rating = r.rating,
                    cid = c.cid,
                    experience = r.experience
                }).Join(db.HandymanTypes, r => r.cid, ht => ht.cid, (r, ht) => new
                {
                    id = r.id,
                    name = r.name,
                    image = r.image,
                    contact = r.contact,
                    rating = r.rating,
                    category = ht.name,
                    experience = r.experience
                });
                return handymen;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/IncreaseYear")]
        [HttpGet]
        public string IncreaseYear()
        {
            try
            {
                // The full list is loaded first. `SaveChanges` runs on each pass, so if a later
                // save fails, the increments already saved stay in the database while the catch
                // returns the message.
                List<Handyman> handyman = (from h in db.Handymen select h).ToList();
                foreach(var h in handyman)
                {
                    h.experience = h.experience + 1;
                    // "Pending" is the status `CheckExperience` filters on and that
                    // `ApproveIncrement` or `RejectIncrement` replaces.
                    h.status = "Pending";
                    db.SaveChanges();
                }
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/ApproveIncrement")]
        [HttpGet]
        public string ApproveIncrement(int id)
        {
            Handyman h = (from ha in db.Handymen where ha.id == id select ha).FirstOrDefault();
            h.status = "Approved";
            db.SaveChanges();
            try
            {
                // Every `Pricing` row for this handyman is raised by 10% per year of experience on
                // top of its current price, for example price 500 with experience 2 gives 500 +
                // 500 × 20 / 100 = 600. Because the raise builds on the current price, approving
                // again compounds it.
                List<Pricing> pr = (from p in db.Pricings where p.hid == id select p).ToList();
                foreach (var p in pr)
                {
                    p.price = p.price + ((p.price * (h.experience * 10)) / 100);
                    db.SaveChanges();
                }
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            
        }
        [Route("api/RejectIncrement")]
        [HttpGet]
        public string RejectIncrement(int id)
        {
            
            try
            {
                Handyman h = (from ha in db.Handymen where ha.id == id select ha).FirstOrDefault();
                h.status = "Rejected";
                db.SaveChanges();
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/GetServiceRequest")]
        [HttpGet]
        public object GetServiceRequest()
        {
            try
            {
                // Only rows with `approval_status` "Pending" are joined, so each result pairs a
                // handyman with one proposed change, showing `oldPrice` from `price` next to
                // `newPrice`.
                var request = (from h in db.Handymen
                               join p in db.Pricings.Where(pr => pr.approval_status == "Pending") on h.id equals p.hid
                               select new
                               {
                                   hid = h.id,
                                   name = h.name,
                                   rating = h.bookings == 0 ? h.rating : h.rating / h.bookings,
                                   experience = h.experience,
                                   contact = h.contact,
                                   cid = p.cid,
                                   sub_service = p.sub_service,
                                   newPrice = p.newPrice,
                                   oldPrice = p.price,
                                   image = h.image,
                                   approval_status = p.approval_status
                               });
                return request;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Route("api/ApproveRequest")]
        [HttpPut]
        public string ApproveRequest([FromBody]Pricing pr)
        {
            // A row is identified by category id, sub-service name and handyman id together; the
            // proposed `newPrice` becomes the live `price` and stays stored.
            Pricing p = (from pl in db.Pricings where pl.cid == pr.cid && pl.sub_service == pr.sub_service && pl.hid == pr.hid select pl).FirstOrDefault();
            p.price = p.newPrice;
            p.approval_status = "Approved";
            db.SaveChanges();
            return "Done";
        }
        [Route("api/RejectRequest")]
        [HttpPut]
        public string RejectRequest([FromBody]Pricing pr)
        {
            Pricing p = (from pl in db.Pricings where pl.cid == pr.cid && pl.sub_service == pr.sub_service && pl.hid == pr.hid select pl).FirstOrDefault();
            // Clearing `newPrice` leaves `price` unchanged and removes the proposal; the
            // "Rejected" status keeps the row out of `GetServiceRequest`.
            p.newPrice = null;
            p.approval_status = "Rejected";
            db.SaveChanges();
            return "Done";
        }
        public IEnumerable<string> Get()
        {
            return new string[] { "value1", "value2" };
        }

        public string Get(int id)
        {
            return "value";
        }

        public void Post([FromBody]string value)
        {
        }

        public void Put(int id, [FromBody]string value)
        {
        }

        public void Delete(int id)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // The context is disposed only on an explicit dispose and before the base class
            // releases its own resources.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
