/*
 * Gets the device position, preferring the cached last known location and otherwise asking for a
 * fresh fix that may wait up to 15 seconds. It returns null when geolocation is unavailable or
 * disabled, when no fix arrives, or when any plugin call throws.
 */
using System;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace TalvoLin.Droid.Helpers
{
    public class GpsHelper
    {
       
        public static async Task<Position> GetCurrentPosition()
        {
            Position position = null;
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 300;

                position = await locator.GetLastKnownLocationAsync();

                if (position != null)
                {
                    //got a cahched position, so let's use it.
                    return position;
                }

                if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                {
                    //not available or enabled
                    return null;
                }

                // Waits up to 15 seconds, with no cancellation token, and asks for heading as
                // well.
                position = await locator.GetPositionAsync(TimeSpan.FromSeconds(15),null, true);

            }
            catch (Exception ex)
            {

            }

            // Still null here if the fresh fix threw.
            return position;
        }
    }
}
