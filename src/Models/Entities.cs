/*
 * Entity classes that HandymanDBEntities maps to tables, one property per column, with EF using
 * the property names as column names. Keys marked DatabaseGeneratedOption.None must be set by
 * whoever adds the row. Classes with several [Key] properties give each a Column(Order), because
 * EF6 needs that order to build a composite key from annotations.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace HandymanAPI.Models
{
    public class User
    {
        /// <summary>
        /// Not generated by the database, so the admin test sets it to the current maximum plus
        /// one.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        /// <summary>
        /// The tests find Client stored for customers, while login reports Customer; Handyman and
        /// Admin are the other values they use.
        /// </summary>
        public string type { get; set; }
        public bool? status { get; set; }
        public bool? block { get; set; }
    }

    /// <summary>
    /// Shares its id with the account's User row: the tests look up both the User and the Customer
    /// by the id that login returns.
    /// </summary>
    public class Customer
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id { get; set; }
        public string name { get; set; }
        public string contact { get; set; }
        public string gender { get; set; }
        public DateTime? dob { get; set; }
        public string image { get; set; }
        /// <summary>
        /// Read by the tests as a running sum, with bookings as its count: a sign-up rating of 8.0
        /// plus a bill rating of 6 is expected to become 14.0.
        /// </summary>
        public double? rating { get; set; }
        public int? bookings { get; set; }
        /// <summary>
        /// Starts at 0 at sign-up. The tests expect it to drop by the cancellation charge and to
        /// move by paid minus total when a bill is settled.
        /// </summary>
        public int? credit { get; set; }
    }

    public class Handyman
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id { get; set; }
        public string name { get; set; }
        public string contact { get; set; }
        public string gender { get; set; }
        public DateTime? dob { get; set; }
        public string image { get; set; }
        /// <summary>
        /// A sum like the customer's: 9.0 over 3 bookings is shown as 3.0, and a rating of 5 turns
        /// 9.0 and 3 into 14.0 and 4.
        /// </summary>
        public double? rating { get; set; }
        public int? bookings { get; set; }
        public int? credit { get; set; }
        public bool? available { get; set; }
        /// <summary>
        /// The tests expect 10 for a new handyman.
        /// </summary>
        public int? range { get; set; }
        public double? lat { get; set; }
        /// <summary>
        /// The @ lets the keyword long be the property name, so the column and the JSON field are
        /// both called long.
        /// </summary>
        public double? @long { get; set; }
        public string status { get; set; }
        // The database gives it the sign-up day (a default in schema.sql).
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime? joiningDate { get; set; }
        /// <summary>
        /// Not nullable. After an approved increment the tests expect each price to be 100 plus
        /// experience times 10.
        /// </summary>
        public int experience { get; set; }
    }

    public class HandymanType
    {
        /// <summary>
        /// A single int key with no option, so EF treats it as generated by the database.
        /// </summary>
        [Key]
        public int cid { get; set; }
        public string name { get; set; }
        public string image { get; set; }
    }

    /// <summary>
    /// Links a category's cid to a handyman's hid; handyman sign-up adds one.
    /// </summary>
    public class Category
    {
        [Key, Column(Order = 0)]
        public int cid { get; set; }
        [Key, Column(Order = 1)]
        public int hid { get; set; }
    }

    /// <summary>
    /// The category's own base prices carry hid 0, and each handyman gets a copy under its id.
    /// newPrice and approval_status (Pending) hold a requested price until an admin decides on it.
    /// </summary>
    public class Pricing
    {
        [Key, Column(Order = 0)]
        public int cid { get; set; }
        [Key, Column(Order = 1)]
        public int hid { get; set; }
        [Key, Column(Order = 2)]
        public string sub_service { get; set; }
        public int? price { get; set; }
        public bool? status { get; set; }
        public string unit { get; set; }
        public int? newPrice { get; set; }
        public string approval_status { get; set; }
    }

    public class ServiceBooking
    {
        [Key]
        public int sid { get; set; }
        public int cid { get; set; }
        public int hid { get; set; }
        public string type { get; set; }
        public double? clat { get; set; }
        public double? clong { get; set; }
        public string status { get; set; }
        public string detail { get; set; }
        public DateTime? date { get; set; }
        /// <summary>
        /// Comes back in JSON as text such as 10:30:00.
        /// </summary>
        public TimeSpan? time { get; set; }
        public int? billAmount { get; set; }
        public int? paidAmount { get; set; }
    }

    /// <summary>
    /// id is the booking's sid. Keying on id and sub_service allows one line per sub-service per
    /// booking, so a booking with two Tap lines cannot be stored.
    /// </summary>
    public class BookingDetail
    {
        [Key, Column(Order = 0)]
        public int id { get; set; }
        [Key, Column(Order = 1)]
        public string sub_service { get; set; }
        public int? price { get; set; }
        public int? quantity { get; set; }
    }

    public class Setting
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id { get; set; }
        public int amount { get; set; }
    }

    public class Complaint
    {
        [Key]
        public int id { get; set; }
        public int sid { get; set; }
        public string title { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// id is the customer's id, so one customer cannot keep two places with the same name.
    /// </summary>
    public class FavoritePlace
    {
        [Key, Column(Order = 0)]
        public int id { get; set; }
        [Key, Column(Order = 1)]
        public string name { get; set; }
        public double? lat { get; set; }
        public double? @long { get; set; }
    }

    /// <summary>
    /// One row per customer (cid) who has blocked a handyman (hid).
    /// </summary>
    public class Blocked
    {
        [Key, Column(Order = 0)]
        public int cid { get; set; }
        [Key, Column(Order = 1)]
        public int hid { get; set; }
        public string reason { get; set; }
    }
}
