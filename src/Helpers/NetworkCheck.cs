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
            var isNetworkConnected = CrossConnectivity.Current.IsConnected;

    
            return isNetworkConnected;
        }

        /// <summary>
        /// True when any active connection is Wi-Fi, even if cellular is also active.
        /// </summary>
        public static bool isWiFi()
        {
            var isWifi = false;
            var isNetworkWifi = ConnectionType.WiFi;
            if (CrossConnectivity.Current.ConnectionTypes.Contains(isNetworkWifi))
            {
                isWifi = true;
            }

            return isWifi;
        }

        /// <summary>
        /// Checks for any cellular connection of any generation, not only LTE.
        /// </summary>
        public static bool isLTE()
        {
            var isLTE = false;
            var isNetworkLTE = ConnectionType.Cellular;
            if (CrossConnectivity.Current.ConnectionTypes.Contains(isNetworkLTE))
            {
                isLTE = true;
            }

            return isLTE;
        }
    }
}
