// Stand-in for the thermostat (a device): the program that runs it on 127.0.0.1 with the settings
// GALSAREL_THERMOSTAT_PORT (40000), _PASSWORD, _MAC and _FIRMWARE.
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
