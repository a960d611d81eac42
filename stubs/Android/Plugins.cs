// Stand-ins for outside libraries the app calls that have no build for this machine:
// Plugin.Connectivity (connected by default; the setting NETWORK=off takes the network away),
// Plugin.Geolocator (a location device: the position comes from the setting GPS_POSITION "lat,lon",
// unavailable when unset), Xamarin.Essentials' Android-only Platform calls, and Microsoft.AppCenter
// Analytics and Crashes (a crash-reporting service: records nothing, lets the code run).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType { Cellular, WiFi, Desktop, Other }
    public class Connectivity
    {
        public bool IsConnected => Environment.GetEnvironmentVariable("NETWORK") != "off";
        public IEnumerable<ConnectionType> ConnectionTypes => IsConnected ? new[] { ConnectionType.WiFi } : new ConnectionType[0];
    }
}
namespace Plugin.Connectivity
{
    public static class CrossConnectivity { public static Abstractions.Connectivity Current { get; } = new Abstractions.Connectivity(); }
}
namespace Plugin.Geolocator.Abstractions
{
    public class Position { public double Latitude { get; set; } public double Longitude { get; set; } }
    public class Geolocator
    {
        public double DesiredAccuracy { get; set; }
        static Position Read()
        {
            var s = Environment.GetEnvironmentVariable("GPS_POSITION");
            if (string.IsNullOrEmpty(s)) return null;
            var p = s.Split(',');
            return new Position { Latitude = double.Parse(p[0], CultureInfo.InvariantCulture), Longitude = double.Parse(p[1], CultureInfo.InvariantCulture) };
        }
        public bool IsGeolocationAvailable => Read() != null;
        public bool IsGeolocationEnabled => Read() != null;
        public Task<Position> GetLastKnownLocationAsync() => Task.FromResult<Position>(null);
        public Task<Position> GetPositionAsync(TimeSpan timeout, CancellationToken? token, bool includeHeading) => Task.FromResult(Read());
    }
}
namespace Plugin.Geolocator
{
    public static class CrossGeolocator { public static Abstractions.Geolocator Current { get; } = new Abstractions.Geolocator(); }
}
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}
namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string secret, params Type[] services) { }
        public static void SetUserId(string id) { }
    }
}
namespace Microsoft.AppCenter.Analytics { public class Analytics { } }
namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception e, IDictionary<string, string> properties = null) { }
    }
}
