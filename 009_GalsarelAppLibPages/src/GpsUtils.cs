using System;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace Galsarel.App.LibPages
{
    public class GpsUtils
    {
        /// <summary>
        /// The phone's position, or null without a fix.
        /// </summary>
        public Position GetGpsCoordinates(bool includeHeading)
        {
            try
            {
                return CrossGeolocator.Current.GetPositionAsync().Result;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
