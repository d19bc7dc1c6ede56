/*
 * An EF6 DbContext with one DbSet per entity in Entities.cs, reading its connection string from
 * config. The static constructor switches database initialization off before any instance exists,
 * so EF neither creates nor checks the schema.
 */
using System.Data.Entity;

namespace HandymanAPI.Models
{
    public class HandymanDBEntities : DbContext
    {
        static HandymanDBEntities()
        {
            // The tables are made by the schema file (Models/schema.sql), not by EF.
            Database.SetInitializer<HandymanDBEntities>(null);
        }

        /// <summary>
        /// The name= form makes EF fail if config has no connection string of that name, rather
        /// than reading it as a database name.
        /// </summary>
        public HandymanDBEntities() : base("name=HandymanDBEntities")
        {
        }

        public DbSet<User> Users { get; set; }
        public DbSet<Customer> Customers { get; set; }
        public DbSet<Handyman> Handymen { get; set; }
        public DbSet<HandymanType> HandymanTypes { get; set; }
        public DbSet<Category> Categories { get; set; }
        public DbSet<Pricing> Pricings { get; set; }
        public DbSet<ServiceBooking> ServiceBookings { get; set; }
        public DbSet<BookingDetail> BookingDetails { get; set; }
        public DbSet<Setting> Settings { get; set; }
        public DbSet<Complaint> Complaints { get; set; }
        public DbSet<FavoritePlace> FavoritePlaces { get; set; }
        public DbSet<Blocked> Blockeds { get; set; }
    }
}
