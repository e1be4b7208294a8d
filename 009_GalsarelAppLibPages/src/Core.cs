using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Newtonsoft.Json.Linq;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// The weather at a plant, from the current-weather service at Constants.WeatherUrl
    /// (OpenWeatherMap's JSON: weather[0].id and icon, main.temp and main.humidity).
    /// </summary>
    public static class Core
    {
        public class Weather
        {
            /// <summary>The weather condition code (enWeatherConditionCodes), e.g. "800".</summary>
            public string Id { get; set; }

            /// <summary>The service's icon code, e.g. "01d".</summary>
            public string Icon { get; set; }

            /// <summary>In degrees Celsius with its unit, e.g. "21.5 °C".</summary>
            public string Temperature { get; set; }

            /// <summary>The relative humidity with its unit, e.g. "60 %".</summary>
            public string Humidity { get; set; }
        }

        /// <summary>
        /// The current weather at latitude, longitude in metric units. The place is given by its
        /// coordinates, so zipCode is not sent. A value the answer lacks stays null, all of them
        /// when the service cannot be reached.
        /// </summary>
        public static async Task<Weather> GetWeather(string zipCode, string latitude, string longitude)
        {
            string url = Constants.WeatherUrl;
            url += (url.Contains("?") ? "&" : "?") + "lat=" + latitude + "&lon=" + longitude + "&units=metric";
            JObject answer = await DataService.getDataFromService(url).ConfigureAwait(false) as JObject;

            JToken condition = (answer?["weather"] as JArray)?.First;
            JToken main = answer?["main"];
            return new Weather
            {
                Id = (string)condition?["id"],
                Icon = (string)condition?["icon"],
                Temperature = main?["temp"] == null ? null : (string)main["temp"] + " °C",
                Humidity = main?["humidity"] == null ? null : (string)main["humidity"] + " %"
            };
        }
    }
}
