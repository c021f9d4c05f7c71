/*
 * Static, process-wide holders for the device type string and the app version.
 */
using System;

namespace MobileClientLayer.Data
{
    public static class AppData
    {
        public static string DeviceTypeString { get; set; }

        public static Version AppVersion { get; set; }
    }
}
