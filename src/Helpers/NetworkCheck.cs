/*
 * Thin wrappers over the Connectivity plugin's current state. The Wi-Fi and cellular checks test
 * whether that type appears among the active connection types.
 */
using System;
using System.Linq;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

namespace TalvoLin.Droid.Helpers
{
    public class NetworkCheck
    {
        public static bool isConnected()
        {
            return CrossConnectivity.Current.IsConnected;
        }

        public static bool isWiFi()
        {
            return CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi);
        }

        public static bool isLTE()
        {
            return CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.Cellular);
        }
    }
}
