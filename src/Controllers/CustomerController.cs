/*
 * Serves the customer side of a handyman-booking HTTP API, reading and writing the database
 * through one Entity Framework context held in a field. Customers list service types, sub-service
 * prices and available handymen, then create instant or scheduled bookings with their line items,
 * each inside a database transaction. They then poll booking status, cancel, fetch bills, rate
 * handymen, and manage profile, favorite places, complaints and blocks. Most write actions catch
 * exceptions and return the exception message as the response body instead of an error status.
 */
using HandymanAPI.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


using System.Net.Http;
using System.Web.Http.Routing;
using System.Web.Http;
using System.Data.Entity;
using System.Data.SqlClient;
namespace HandymanAPI.Controllers
{
    public class CustomerController : ApiController
    {
        /// <summary>
        /// One context per controller instance; Web API builds a controller per request, so every
        /// action in a request shares it, and Dispose releases it.
        /// </summary>
        HandymanDBEntities db = new HandymanDBEntities();
        [Route("api/getServices")]
        public IEnumerable<HandymanType> GetServices()
        {
            List<HandymanType> HT = (from ht in db.HandymanTypes
                                    select ht).ToList();
            return HT;
        }

        [Route("api/getSubServices")]
        public IEnumerable<Pricing> GetSubServices(int hid)
        {
            List<Pricing> P = db.Pricings.Where(p => p.hid == hid).ToList();
            return P;
        }

        [Route("api/getSubServicesDistinct")]
        public IEnumerable<Pricing> getSubServicesDistinct(int id)
        {
            // Only price rows for this cid whose hid is zero are returned.
            List<Pricing> P = db.Pricings.Where(p => p.cid == id && p.hid == 0).ToList();
            return P;
        }

        [Route("api/getAvailableHandyman")]
        [HttpGet]
        public object Get(string category)
        {
            var A = from h in db.Handymen 
                     where h.available == true && !(from b in db.Blockeds select b.hid).Contains(h.id)
                     select h;

            // A handyman appears once for each Categories row whose cid matches the type named by
            // category. Stored rating is a running total, so it is divided by bookings; with a
            // total of 12 over 3 bookings the result is 4, and with zero bookings the raw value is
            // returned to avoid dividing by zero.
            var B = (from h in A
                     join c in db.Categories on h.id equals c.hid
                     select new
                     {
                         c.cid, hid = h.id, h.name, h.contact, rating = h.bookings == 0 ? h.rating : h.rating / h.bookings, h.range, h.image, latitude = h.lat, longitude = h.@long
                     } into r
                     join t in db.HandymanTypes.Where(ht => ht.name.Equals(category)) on r.cid equals t.cid
                     select new
                     {
                         r.hid, r.name, r.contact, r.rating, r.range, r.latitude, r.longitude, r.image
                     }).ToList();


            return B;
        }

        [Route("api/OnRequestGenerate")]
        [HttpPost]
        public object OnRequestGenerate(ServiceBookingData sbd)
        {
            // The transaction ties the booking and its detail rows together, so a failure on any
            // detail rolls back the booking too.
            var tx = db.Database.BeginTransaction();
            try
            {
                ServiceBooking b = new ServiceBooking();
                b.cid = sbd.sb.cid;
                b.hid = sbd.sb.hid;
                b.type = sbd.sb.type;
                b.clat = sbd.sb.clat;
                b.clong = sbd.sb.clong;
                b.status = sbd.sb.status;
                b.detail = sbd.sb.detail;
                // Date and time come from the server clock at the moment of the request, not from
                // the client.
                b.date = System.DateTime.Now.Date;
                b.time = System.DateTime.Now.TimeOfDay;
                db.ServiceBookings.Add(b);
                // Saved before the details so that sid, read back after this save, can key each
                // BookingDetail row.
                db.SaveChanges();

                // A null ss list creates a booking with no detail rows.
                if (sbd.ss != null)
                {
           
                    foreach (BookingDetail d in sbd.ss)
                    {
                        BookingDetail bd = new BookingDetail();
                        bd.id = b.sid;
                        bd.sub_service = d.sub_service;
                        bd.price = d.price;
                        bd.quantity = d.quantity;
                        db.BookingDetails.Add(bd);
                        db.SaveChanges();
                    }
                }
                
                tx.Commit();
                // On success the saved booking entity is returned; on failure the body is the
                // exception message as a string.
                return b;
            }
            catch(Exception e)
            {
                tx.Rollback();
                return e.Message;
            }
        }

        [Route("api/GenerateScheduledRequest")]
        [HttpPost]
        public string GenerateScheduledRequest(ServiceBookingData sbd)
        {
            // Same flow as OnRequestGenerate, except that date and time come from the client and
            // the reply is "Done" rather than the booking.
            var tx = db.Database.BeginTransaction();
            try
            {
                ServiceBooking b = new ServiceBooking();
                b.cid = sbd.sb.cid;
                b.hid = sbd.sb.hid;
                b.type = sbd.sb.type;
                b.clat = sbd.sb.clat;
                b.clong = sbd.sb.clong;
                b.status = sbd.sb.status;
                b.detail = sbd.sb.detail;
                b.date = sbd.sb.date;
                b.time = sbd.sb.time;
                db.ServiceBookings.Add(b);
                db.SaveChanges();

                if (sbd.ss != null)
                {
                    foreach (BookingDetail d in sbd.ss)
                    {
                        BookingDetail bd = new BookingDetail();
                        bd.id = b.sid;
                        bd.sub_service = d.sub_service;
                        bd.price = d.price;
                        bd.quantity = d.quantity;
                        db.BookingDetails.Add(bd);
                        db.SaveChanges();
                    }
                }
                
                tx.Commit();
                return "Done";
            }
            catch (Exception e)
            {
                tx.Rollback();
                return e.Message;
            }
        }

        [Route("api/getBookedHandyman/{id}")]
        [HttpGet]
        public object GetBookedHandyman(int id)
        {
            Handyman h = (from t in db.Handymen
                          where t.id == id
                          select t).FirstOrDefault();
            // Returns null when no handyman has this id.
            return h;
        }

        [Route("api/OnCancelBookingClient")]
        [HttpGet]
        public string OnCancelBooking(int id)
        {
            try
            {
                ServiceBooking sb = (from t in db.ServiceBookings where t.sid == id select t).FirstOrDefault();
                // The status is saved before the charge, so if the later steps throw, the booking
                // stays canceled without a deduction.
                sb.status = "Canceled";
                db.SaveChanges();

                Customer c = (from t in db.Customers where sb.cid == t.id select t).FirstOrDefault();
                // The charge is the amount in the Settings row with id 1; with credit 500 and
                // amount 100 the customer is left with 400.
                int debt =(from t in db.Settings where t.id == 1 select t.amount).FirstOrDefault();
                c.credit = c.credit - debt;
                db.SaveChanges();
                return "Done";
            }catch(Exception e)
            {
                return e.Message;
            }
        }

        [Route("api/GetRequestResponse/{id}")]
        [HttpGet]
        public string GetRequestResponse(int id)
        {
            ServiceBooking sb = db.ServiceBookings.Where(s => s.sid == id).FirstOrDefault();
            // Any status other than Accepted or Rejected, including Canceled, reads as still
            // waiting.
            if (sb.status == "Accepted")
                return "Accepted";
            else if (sb.status == "Rejected")
                return "Rejected";
            else
                return "Waiting for response";
        }

        [Route("api/Arrived/{sid}")]
        [HttpGet]
        public string Arrived(int sid)
        {
            ServiceBooking sb = db.ServiceBookings.Where(s => s.sid == sid).FirstOrDefault();
            // Any status other than Arrived or Canceled reads as on the way.
            if (sb.status == "Arrived")
                return "Arrived";
            else if (sb.status == "Canceled")
                return "Canceled";
            else
                return "On their way";
        }

        [Route("api/getCustomerHistory/{id}")]
        [HttpGet]
        public object GetClientHistory(int id)
        {
            // Only bookings with status Submitted are listed, and the inner join drops any whose
            // hid has no handyman. The query is returned without ToList, so it runs when the
            // response is serialized.
            var SB = from s in db.ServiceBookings where s.cid == id && s.status == "Submitted"
                      join h in db.Handymen on s.hid equals h.id
                      select new
                      { s.sid, hid = h.id, h.name, rating = (h.bookings == 0 ? h.rating : h.rating / h.bookings), bill = s.billAmount, h.image };
           

            return SB;
        }

        [Route("api/GetScheduledBookings")]
        [HttpGet]
        public object GetScheduledBookings(int id)
        {
            try
            {
                // Filtering runs in the database; ordering by date happens in memory after ToList.
                var Bookings = db.ServiceBookings.Where(sb => sb.cid == id && sb.status == "Scheduled").ToList().OrderBy(sb => sb.date);
                return Bookings;
            }
            catch (Exception e)
            {
                return e.Message;
            }

        }

        [Route("api/CancelScheduledBooking")]
        [HttpDelete]
        public string CancelScheduledBooking(int id)
        {
            try
            {
                ServiceBooking data = db.ServiceBookings.Where(sb => sb.sid == id).FirstOrDefault();
                // Detail rows are found by their id, which holds the booking's sid, and are
                // removed before the booking itself.
                var bd = db.BookingDetails.Where(b => b.id == data.sid).ToList();
                foreach (BookingDetail b in bd)
                {
                    db.BookingDetails.Remove(b);
                    db.SaveChanges();
                }

                db.ServiceBookings.Remove(data);
                db.SaveChanges();
                return "Deleted";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        [Route("api/getBill")]
        [HttpGet]
        public object GetBill(int id)
        {
            ServiceBooking data = db.ServiceBookings.Where(sb => sb.sid == id).FirstOrDefault();
            // A bill is only built once the booking is Submitted; any other status returns
            // "Waiting".
            if (data.status.Equals("Submitted"))
            {
                // Pairs the booking with each of its detail rows, carrying paid and billed totals
                // onto every row.
                var SB = from sb in db.ServiceBookings where sb.sid == id
                          join ss in db.BookingDetails.Where(b => b.id == id) on sb.sid equals ss.id
                          select new
                          { id = sb.sid, name = ss.sub_service, paid = sb.paidAmount, ss.quantity, total = sb.billAmount };


                // Unit price comes from the Pricings rows of the booking's handyman, matched by
                // sub-service name. A detail with no such price row drops out of the result, and
                // id in the output is the price row's cid.
                var bd = from ss in SB
                         join pr in db.Pricings.Where(p => p.hid == data.hid) on ss.name equals pr.sub_service
                          select new
                          { id = pr.cid, ss.name, pr.price, ss.quantity, ss.paid, ss.total };

                return bd;
            }
            else
                return "Waiting";
        }

        [Route("api/giveRating/{id}")]
        [HttpPut]
        public string GiveRating([FromBody]float rating, [FromUri]int id)
        {
            try
            {

                // The booking id is first turned into its hid, then into the handyman.
                Handyman h = (from handyman in db.Handymen
                              where handyman.id == (from b in db.ServiceBookings where b.sid == id select b.hid).FirstOrDefault()
                              select handyman).FirstOrDefault();

                // rating accumulates a sum and bookings a count; readers divide them. A total of 8
                // over 2 bookings plus a rating of 4 becomes 12 over 3, read as 4.
                h.bookings = h.bookings + 1;
                h.rating = h.rating + rating;

                db.SaveChanges();

                return "Submitted";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        [Route("api/editCustomerProfile")]
        [HttpPut]
        public string EditProfile(Customer c)
        {
            try
            {
                // Only name, contact, image and dob are copied from the request; other customer
                // fields keep their stored values.
                Customer cs = db.Customers.Where(r => r.id == c.id).FirstOrDefault();

                cs.name = c.name;
                cs.contact = c.contact;
                cs.image = c.image;
                cs.dob = c.dob;
                db.SaveChanges();

                return "Done";

            }
            catch (Exception e)
            {
                return e.Message;
            }

        }

        [Route("api/getFavoritePlaces/{id}")]
        [HttpGet]
        public List<FavoritePlace> GetFavoritePlaces(int id)
        {
            // Here id is shared by several places, so all places under that id are returned.
            var FP= (from fp in db.FavoritePlaces where fp.id==id
                      select fp).ToList();
            return FP;
        }

        [Route("api/addFavoritePlace")]
        [HttpPost]
        public string AddFavoritePlace(FavoritePlace f)
        {
            try
            {
                // Fields are copied into a new entity so that only id, name, lat and long are
                // taken from the request.
                FavoritePlace fp = new FavoritePlace();
                fp.id = f.id;
                fp.name = f.name;
                fp.lat = f.lat;
                fp.@long = f.@long;

                db.FavoritePlaces.Add(fp);
                db.SaveChanges();

                return "Done";
            }catch(Exception e)
            {
                return e.Message;
            }
        }

        [Route("api/removeFavoritePlace/{id}/{name}")]
        [HttpDelete]
        public string RemoveFavoritePlace(int id,string name)
        {
            try
            {
                // A place is identified by the pair of id and name; only the first match is
                // removed.
                FavoritePlace f = db.FavoritePlaces.Where(fp => fp.id == id && fp.name == name).FirstOrDefault();

                db.FavoritePlaces.Remove(f);
                db.SaveChanges();
                return "Done";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        [Route("api/reportProblem")]
        [HttpPost]
        public string ReportProblem([FromBody]Complaint c)
        {
            try
            {
                // Only sid, title and description are copied from the request.
                Complaint data = new Complaint();
                data.sid = c.sid;
                data.title = c.title;
                data.description = c.description;

                db.Complaints.Add(data);
                db.SaveChanges();

                return "Done";
            }catch(Exception e)
            {
                return e.Message;
            }
        }

        [Route("api/blockHandyman")]
        [HttpPost]
        public string BlockHandyman([FromBody]Blocked b)
        {
            try
            {
                // Records a block for a customer and handyman pair; GetAvailableHandyman then
                // excludes that handyman.
                Blocked data = new Blocked();
                data.cid = b.cid;
                data.hid = b.hid;
                data.reason = b.reason;

                db.Blockeds.Add(data);
                db.SaveChanges();

                return "Blocked";
            }catch(Exception e)
            {
                return e.Message;
            }
        }

        [Route("api/CheckBlocked")]
        [HttpGet]
        public Boolean CheckBlocked(int cid, int hid)
        {
            // True when at least one Blocked row exists for this exact customer and handyman pair.
            Blocked B = db.Blockeds.Where(b => b.cid == cid && b.hid == hid).FirstOrDefault();
            if (B != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// These actions carry no Route attribute and return fixed values or do nothing, without
        /// touching the database.
        /// </summary>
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

        /// <summary>
        /// Disposing the controller also disposes the shared context, ending its database
        /// connection.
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
}
