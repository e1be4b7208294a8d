using System;

namespace Galsarel.App.Common
{
    /// <summary>
    /// The phone's last known position, kept in the app's data.
    /// </summary>
    public class cThermostatGeoLocator
    {
        public string Address { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
    }
}
