/*
 * A vehicle keyed by VehicleId, with CarReg, a DataResult string and its creation time.
 */
using TalvoLin.Droid.Helpers;
using System;

namespace TalvoLin.Context
{
    public class Vehicle
    {
        public int VehicleId { get; set; }

        public string CarReg { get; set; }

        public string DataResult { get; set; }


        public DateTime CreatedAt { get; set; }
    }
}
