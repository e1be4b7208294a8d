/*
 * Static app-wide store for weather data, the selected portal, device identity, coordinates and a
 * disabled-user record. These are plain mutable statics, so a value written anywhere is seen
 * everywhere. The portal starts as Production and the coordinates start at zero.
 */
using System;

namespace Galsarel.App.Common.Thermostat
{
    public static class NotManagedFields
    {       
        public static DateTime weatherTstamp;
        public static bool weatherIsValid = false;
        public static Constants.enWeather weather = Constants.enWeather.Sunny;
        public static decimal externalTemp = 18.0m;
        
        public static Constants.enPortal portal = Constants.enPortal.Production;
        public static string DeviceName;
        public static string DeviceDescri{get;set;}

        public static float latitude = 0;
        public static float longitude = 0;

        public static string weatherIcon = "";
        public static string weatherDescri = "";
        public static string DeviceID = "";
        public static bool isAppRunning;
        public static DateTime disabledUserTstamp;
        public static string disabledUserMail;       
    }
}
