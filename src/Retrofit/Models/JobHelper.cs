/*
 * Bundles a job with start and finish postcodes and addresses, user and customer ids, notes,
 * coordinates, image assets and a customer email. Its Images are Asset records, and ImageAdapter
 * downloads their EndPoint URLs.
 */
using System.Collections.Generic;
using TalvoLin.Droid.Helpers;
using TalvoLin.Context;

namespace TalvoLin.Droid.Retrofit.Models
{
    public class JobHelper
    {
        public Job Job { get; set; }
        public string StartPostcode { get; set; }

        public string FinishPostcode { get; set; }

        public string StartFullAddress { get; set; }

        public string FinishFullAddress { get; set; }

        public string UserId { get; set; }

        public int CustomerId { get; set; }

        public string Notes { get; set; }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public List<Asset> Images { get; set; }

        public string CustomerEmail { get; set; }



    }
}
