/*
 * Reads a thermostat configuration XML and returns its position as a PlantSetting.
 */
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Galsarel.App.Commissioning;

namespace Galsarel.App.Common
{
    public static class cUtilityClass
    {
        /// <summary>
        /// The plant's settings a thermostat's configuration (device_configuration.xml) holds: its
        /// position.
        /// </summary>
        public static PlantSetting ParseDratarelToPlantSetting(string configuration)
        {
            // Uses the first latitude and longitude elements anywhere in the document; if either
            // is missing, First throws, and invariant culture means the values need a dot, as in
            // 45.07.
            XDocument xml = XDocument.Parse(configuration);
            return new PlantSetting
            {
                Lat = double.Parse(xml.Descendants("latitude").First().Value, CultureInfo.InvariantCulture),
                Lng = double.Parse(xml.Descendants("longitude").First().Value, CultureInfo.InvariantCulture)
            };
        }
    }
}
