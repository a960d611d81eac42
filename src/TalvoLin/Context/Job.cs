/*
 * A job record with timing, start and finish coordinates, mileage, fuel and address data. It links
 * to its customer, user, vehicle, assets, signatures and notes. Serialized whole with Json.NET
 * when passed between screens.
 */
using TalvoLin.Droid.Helpers;
using System;
using System.Collections.Generic;

namespace TalvoLin.Context
{
    public class Job
    {
        /// <summary>
        /// Used as the list item id in PendingJobsAdapter.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Shown as the row text in the pending jobs list.
        /// </summary>
        public string Identyfier { get; set; }

        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Null until set, unlike CreatedAt, which always has a value.
        /// </summary>
        public DateTime? StartDate { get; set; }

        public DateTime? FinishDate { get; set; }

        public Double StartLongitude { get; set; }

        public Double StartLatitude { get; set; }

        public Double FinishLongitude { get; set; }

        public Double FinishLatitude { get; set; }

        /// <summary>
        /// Mileages are kept as text, not numbers.
        /// </summary>
        public string StartMileage { get; set; }

        public string FinishMileage { get; set; }

        public decimal StartFuelLevel { get; set; }

        public decimal FinishFuelLevel { get; set; }

        public JobStatus Status { get; set; }

        public string StartPostcode { get; set; }

        public string FinishPostcode { get; set; }

        public string StartFullAddress { get; set; }

        public string FinishFullAddress { get; set; }

        public bool WasFuelAdded { get; set; }

        public virtual Customer Customer { get; set; }

        public virtual ApplicationUser User { get; set; }
        
        /// <summary>
        /// A List, unlike the ICollection links below, so it can be indexed.
        /// </summary>
        public virtual List<Asset> Assets { get; set; }

        public virtual ICollection<Signature> Signatures { get; set; }

        public virtual ICollection<Note> Notes { get; set; }

        public virtual Vehicle Vehicle { get; set; }
    }
}
