// Stand-in for the thermostat (a device): the program that runs it on 127.0.0.1 with the settings
// GALSAREL_THERMOSTAT_PORT (40000), _PASSWORD, _MAC and _FIRMWARE; with GALSAREL_MQTT_URL and
// GALSAREL_MQTT_CA it is also on the broker, under GALSAREL_THERMOSTAT_PLANT and _GATEWAY.
using System;
using System.Threading;

namespace Thermostat
{
    public static class Program
    {
        public static void Main()
        {
            using (ThermostatDevice device = new ThermostatDevice(ThermostatSettings.FromEnvironment()))
            {
                device.Start();
                Console.WriteLine("Thermostat listening on 127.0.0.1:" + device.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
