/*
 * Static connection flags and timestamps, plus a default IP address, shared by the whole app. No
 * change notification is raised when any of them is written.
 */
using System;

namespace Galsarel.App.Common.Thermostat
{
    public static class Connection
    {
        public static DateTime _NetConnectionTstamp;
        public static DateTime _MdnsFindTstamp;

        public static bool _MQTTConnection = false;
        public static bool _MQTTgwConnection = false;        
        public static string _ipAddress = "192.168.0.103";
        public static bool _NetConnection = false;
    }
}
