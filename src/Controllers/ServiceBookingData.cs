/*
 * Groups one service booking with a list of its booking details, so both can be handled as a
 * single object.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using HandymanAPI.Models;
using Newtonsoft.Json;
using System.Data.Entity.Infrastructure;
using System.Net.Http.Headers;

namespace HandymanAPI.Controllers
{
    public class ServiceBookingData
    {
        /// <summary>
        /// Both properties start as null until they are set.
        /// </summary>
        public ServiceBooking sb { get; set; }
        public List<BookingDetail> ss { get; set; }
    }
}
