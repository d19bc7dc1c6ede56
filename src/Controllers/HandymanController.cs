/*
 * Exposes the HTTP endpoints of the handyman side of a booking service, all reading and writing
 * one Entity Framework context. A booking moves through string statuses: a handyman polls for a
 * request, answers it, marks arrival, and finally submits a bill. Bill submission runs in a
 * transaction and also settles customer and handyman credit and adds to the customer's rating
 * totals. Customer ratings are stored as a running sum with a booking count, so every read divides
 * the sum by the count. Errors are mostly caught and returned as the response text instead of an
 * HTTP error.
 */
using HandymanAPI.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace HandymanAPI.Controllers
{
    public class HandymanController : ApiController
    {
        /// <summary>
        /// One context per controller instance, and Web API builds a controller for each request,
        /// so tracked entities do not outlive a call; Dispose below releases it.
        /// </summary>
        HandymanDBEntities db = new HandymanDBEntities();

        [Route("api/getCategories")]
        [HttpGet]
        public object GetCategories()
        {
            // The query is not run here; LINQ defers execution until the serializer enumerates the
            // result while the context is still open.
            var query = db.HandymanTypes.Select(ht => ht);
            return query;
        }

        [Route("api/getCategoriesNames")]
        [HttpGet]
        public object getCategoriesNames ()
        {
            // Projects only id and name, so category rows go out without their other columns.
            var query = from ht in db.HandymanTypes
                        select new
                        {
                            ht.cid,
                            ht.name,
                        };
            return query;
        }

        [Route("api/checkStatus")]
        [HttpGet]
        public bool CheckStatus(int id)
        {
            // A missing user and a null status both come back as false.
            return (from u in db.Users
                    where u.id == id
                    select u.status).FirstOrDefault() ?? false;
        }

        [Route("api/OnAvailableChange")]
        [HttpPost]
        public string OnAvailableChange(Handyman h)
        {
            try
            {
                Handyman hs = db.Handymen.Where(hs1 => hs1.id == h.id).FirstOrDefault();
                // Going online stores the posted coordinates; going offline zeroes them. An
                // unknown id throws on the null entity, and the message is returned as text.
                if (h.available == true)
                {
                    hs.available = true;
                    hs.lat = h.lat;
                    hs.@long = h.@long;
                    db.SaveChanges();
                    return "Active";
                }
                else
                {
                    hs.available = false;
                    hs.lat = 0;
                    hs.@long = 0;
                    db.SaveChanges();
                    return "Not Active";
                }
            }
            catch(Exception ex)
            {
                return ex.Message;
            }
        }

        [Route("api/OnNewRequest/{id}")]
        [HttpGet]
        public object OnNewRequest(int id)
        {
            DateTime date;
            TimeSpan time;
            try
            {
                date = DateTime.Today.Date;
                time = DateTime.Now.TimeOfDay;
                // Because && binds tighter than ||, any "Requested" booking matches whatever its
                // date, while a "Scheduled" one matches only if it is for today and its time has
                // already passed.
                var serviceRequest = db.ServiceBookings.Where(s => s.hid == id && (s.status.Equals("Requested") || s.status.Equals("Scheduled") && s.date == date && s.time <= time)).OrderByDescending(s => s.sid);
                // Only the newest match by sid is returned, or null when nothing matches. Rating
                // is the average: a sum of 18 over 4 bookings gives 4.5; with zero bookings the
                // raw sum is returned.
                var query = serviceRequest
                        .Join(db.Customers,
                            s => s.cid,
                            c => c.id,
                            (s, c) => new
                            {
                                s.sid,
                                c.name,
                                rating = c.bookings == 0 ? c.rating : c.rating / c.bookings,
                                c.contact,
                                lat = s.clat,
                                @long = s.clong,
                                category = s.type,
                                s.detail,
                                c.image,
                            }).FirstOrDefault();
                return query;

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        [Route("api/getBookingDetails/{id}")]
        [HttpGet]
        public IEnumerable<BookingDetail> GetBookingDetails(int id)
        {
            // Rows are filtered by booking id, so id here is a booking sid, not a detail row key.
            List<BookingDetail> q = (from ss in db.BookingDetails
                                     where ss.id == id
                                     select ss).ToList();
            return q;
        }

        [Route("api/ResponseRequest/{id}")]
        [HttpPut]
        public string ResponseRequest(ServiceBooking sb, [FromUri]int id)
        {
            try
            {
                var query = (from s in db.ServiceBookings
                             where s.sid == sb.sid
                             select s).FirstOrDefault();
                // Accepting a booking also takes the handyman offline so they stop getting new
                // requests; any other status only updates the booking.
                if (query != null && sb.status.Equals("Accepted"))
                {
                    var h = (from m in db.Handymen
                             where m.id == id
                             select m).FirstOrDefault();
                    h.available = false;
                    query.status = sb.status;
                    db.SaveChanges();
                }
                else
                {
                    query.status = sb.status;
                    db.SaveChanges();
                }
                return "Done";
            }
            catch (Exception ex)
            {
                // Any failure, including a booking or handyman that is not found, returns the
                // message followed by the route id and the booking sid.
                return ex.Message + " " + id.ToString() + " " + sb.sid.ToString();
            }
        }

        [Route("api/OnCancelBookingHandyman")]
        [HttpGet]
        public string OnCancelBookingHandyman(int id)
        {
            try
            {
                var booking = db.ServiceBookings.Where(s => s.sid == id).FirstOrDefault();
                // The cancellation is saved before the penalty, so it persists even if the
                // handyman or settings lookup fails afterwards.
                booking.status = "Canceled";
                db.SaveChanges();
                var hand = db.Handymen.Where(h => h.id == booking.hid).FirstOrDefault();
                // The penalty comes from the settings row with id 1 and is subtracted, so a credit
                // of 50 with an amount of 20 becomes 30.
                var debt = db.Settings.Where(s => s.id == 1).Select(s => s.amount).FirstOrDefault();
                hand.credit = hand.credit - debt;
                db.SaveChanges();
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        [Route("api/OnCancelBooking")]
        [HttpGet]
        public string OnCancelBooking(int id)
        {
            try
            {
                var booking = db.ServiceBookings.Where(s => s.sid == id).FirstOrDefault();
                // Meant for polling: any status other than "Canceled" reads as "Waiting".
                if (booking.status == "Canceled")
                {
                    return "Canceled";
                }
                return "Waiting";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        [Route("api/onArrive")]
        [HttpPut]
        public string OnArrive(ServiceBooking sb)
        {
            var query = (from s in db.ServiceBookings
                         where s.sid == sb.sid
                         select s).FirstOrDefault();
            query.status = "Arrived";
            db.SaveChanges();
            return "Arrived";
        }

        [Route("api/getListofServices")]
        [HttpGet]
        public object GetListofServices(string category)
        {
            // Matches the category by name, then lists every priced sub-service for that
            // category's cid.
            var searchResult = db.HandymanTypes.Where(ht => ht.name.Equals(category));
            var query = searchResult
                .Join(db.Pricings,
                res => res.cid,
                p => p.cid,
                (res, p) => new
                {
                    p.sub_service,
                    p.price
                });

            return query;
        }

        [Route("api/generateBill/{id}/{rating}/{paid}/{totalBill}")]
        [HttpPut]
        public string GenerateBill([FromBody]List<BookingDetail> services, [FromUri]int id, [FromUri]float rating, [FromUri]int paid, [FromUri]int totalBill)
        {
            // Every SaveChanges below runs inside this transaction, so a failure anywhere rolls
            // back the booking, detail, credit, pricing and rating changes together.
            var tx = db.Database.BeginTransaction();
            try
            {
                var booking = db.ServiceBookings.Where(sb => sb.sid == id).FirstOrDefault();
                booking.paidAmount = paid;
                booking.status = "Submitted";
                booking.billAmount = totalBill;
                db.SaveChanges();

                foreach (var service in services)
                {
                    // Existing detail rows are matched by sub-service name within this booking and
                    // updated in place; unmatched names are inserted below unless they are credit
                    // lines.
                    var query = db.BookingDetails.Where(p => p.sub_service.Equals(service.sub_service) && p.id==id).FirstOrDefault();
                    if(query != null)
                    {
                        query.quantity = service.quantity;
                        query.price = service.price;
                        db.SaveChanges();
                        // The "Total" line drives settlement against the paid amount. With a total
                        // of 500 and 600 paid, the customer gets credit 100 and the handyman -100;
                        // with 400 paid, the customer gets -100 and the handyman 100; an exact
                        // payment zeroes both.
                        if (service.sub_service == "Total")
                        {
                            if (service.price == paid)
                            {
                                var cus = db.Customers.Where(c => c.id == booking.cid).FirstOrDefault();
                                // Credits are overwritten, not added to, so any earlier balance is
                                // replaced by this bill's difference.
                                cus.credit = 0;

                                var hand = db.Handymen.Where(h => h.id == booking.hid).FirstOrDefault();
                                hand.credit = 0;
                                db.SaveChanges();
                            }
                            else if(service.price < paid)
                            {
                                var cus = db.Customers.Where(c => c.id == booking.cid).FirstOrDefault();
                                cus.credit = paid - service.price;

                                var hand = db.Handymen.Where(h => h.id == booking.hid).FirstOrDefault();
                                hand.credit = -(paid - service.price);
                                db.SaveChanges();
                            }
                            else if (service.price > paid)
                            {
                                var cus = db.Customers.Where(c => c.id == booking.cid).FirstOrDefault();
                                cus.credit = -(service.price - paid);

                                var hand = db.Handymen.Where(h => h.id == booking.hid).FirstOrDefault();
                                hand.credit = service.price - paid;
                                db.SaveChanges();
                            }
                            db.SaveChanges();
                        }
                    }
                    else if(service.sub_service != "Customer Credit" && service.sub_service != "Handyman Credit")
                    {
                        BookingDetail bd = new BookingDetail();
                        bd.id = id;
                        bd.sub_service = service.sub_service;
                        bd.quantity = service.quantity;
                        bd.price = service.price;

                        db.BookingDetails.Add(bd);
                        db.SaveChanges();
                    }

                    // The lookup matches by sub-service name only, across all categories. A name
                    // not found in any category becomes a new pricing row with status false under
                    // the booking's category.
                    var price = db.Pricings.Where(p => p.sub_service == service.sub_service).FirstOrDefault();
                    if(price == null && service.sub_service !="Total" && service.sub_service!="Customer Credit" && service.sub_service!="Handyman Credit")
                    {
                        // The category id is found by matching the booking's type string to a
                        // category name; if none matches, this yields 0.
                        var typeid = db.HandymanTypes.Where(hd => hd.name == booking.type).Select(hd => hd.cid).FirstOrDefault();
                        Pricing pr = new Pricing();
                        pr.cid = typeid;
                        pr.sub_service = service.sub_service;
                        pr.price = service.price;
                        pr.status = false;
                        db.Pricings.Add(pr);
                        db.SaveChanges();
                    }
                }

                Customer cus1 = db.Customers.Where(c => c.id == booking.cid).FirstOrDefault();
                // The rating is added to a running sum and the count is increased, which matches
                // the division done by the history and request queries.
                cus1.bookings = cus1.bookings + 1;
                cus1.rating = cus1.rating + rating ;
                db.SaveChanges();
                tx.Commit();

                return "Submitted";
            }
            catch (Exception ex)
            {
                tx.Rollback();
                return ex.Message;
            }
        }


        [Route("api/getHandymanHistory/{id}")]
        [HttpGet]
        public object GetHandymanHistory(int id)
        {
            // Lists only submitted bookings, joined with the customer for the same averaged rating
            // and with the final bill amount.
            var query1 = db.ServiceBookings
                .Where(s => s.hid == id && s.status == "Submitted")
                .Join(db.Customers,
                s => s.cid,
                c => c.id,
                (s, c) => new
                {
                    id = s.sid,
                    name = c.name,
                    rating = c.bookings == 0 ? c.rating : c.rating / c.bookings,
                    bill = s.billAmount,
                    contact = c.contact,
                    image = c.image,
                });
            return query1;
        }

        [Route("api/editHandymanProfile")]
        [HttpPut]
        public string EditProfile(Handyman h)
        {
            try
            {
                // Only name, contact, image and date of birth are copied; availability, location,
                // credit and range are left as stored.
                Handyman query = db.Handymen.Where(r => r.id == h.id).FirstOrDefault();
                query.name = h.name;
                query.contact = h.contact;
                query.image = h.image;
                query.dob = h.dob;
                db.SaveChanges();
                return "Done";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        [Route("api/getCredits")]
        [HttpGet]
        public object GetCredits(int sid)
        {
            // Resolves the booking's customer and handyman and returns both current credit
            // balances; an unknown sid throws, and this endpoint does not catch it.
            var booking = db.ServiceBookings.Where(s => s.sid == sid).FirstOrDefault();
            var c = db.Customers.Where(c1 => c1.id == booking.cid).FirstOrDefault();
            var h = db.Handymen.Where(h1 => h1.id == booking.hid).FirstOrDefault();
            var credits = new
            {
                cuscredit = c.credit,
                handcredit = h.credit,
            };

            return credits;
        }

        [Route("api/GetRange")]
        [HttpGet]
        public int GetRange(int id)
        {
            // The projected range is nullable, so both a missing handyman and an unset range give
            // null, and the default of 10 is returned.
            var range = db.Handymen.Where(h => h.id == id).Select(h => h.range).FirstOrDefault();
            if (range == null)
            {
                return 10;
            }
            else
            {
                return (int)range;
            }
        }

        [Route("api/UpdateRange")]
        [HttpPut]
        public string UpdateRange( [FromUri] int id, [FromUri] int range)
        {
            try
            {

                var handyman = db.Handymen.Where(h => h.id == id).FirstOrDefault();
                // The value is stored as given, with no bounds check.
                handyman.range = range;
                db.SaveChanges();
                return "Done";
            }
            catch(Exception ex)
            {
                return ex.Message; 
            }

        }

        [Route("api/editSubServiceHandyman")]
        [HttpPut]
        public string EditSubService([FromBody] Pricing pr)
        {
            try
            {
                // The row is found by category, sub-service and handyman together. The requested
                // price goes into newPrice and approval is marked pending, so the current price
                // stays in effect.
                var query = db.Pricings.Where(p => p.cid == pr.cid && p.sub_service == pr.sub_service && p.hid == pr.hid).FirstOrDefault();
                query.newPrice = pr.price;
                query.approval_status = "Pending";
                db.SaveChanges();
                return "Done";
            }catch(Exception ex)
            {
                return ex.Message;
            }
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
            // The context is released only on explicit disposal, not when the object is finalized.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
