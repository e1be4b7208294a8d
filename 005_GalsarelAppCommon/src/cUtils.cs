/*
 * Wraps Google geocoding calls in two directions: a forward lookup from address text to
 * coordinates plus the formatted address, and a reverse lookup from coordinates to an address.
 * Each method builds the query URL from the culture, logs the request, records a Firebase event,
 * then fetches the JSON through DataService.getDataFromService. Only the first result is read.
 * Failures of any kind are logged and turned into an empty result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Galsarel.App.Common.Thermostat;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Galsarel.App.Common
{
    public class cUtils
    {
        /// <summary>
        /// Returns a dictionary with the first result's latitude, longitude and formatted address
        /// under the Constants key names. It returns an empty dictionary when there is no result or
        /// any step fails.
        /// </summary>
        public static async Task<Dictionary<string, object>> GetPositionsForAddressHttp(string address, string culture)
        {
            string method = "Utils.GetPositionsForAddressHttp";
            string Region = "";
            string Language = "";
            string gMapsApi = "";
            Dictionary<string, object> rsultD = new Dictionary<string, object>();
            try
            {
                // A culture such as "en-US" gives language=en and region=us. One without a dash,
                // such as "fr", gives only language=fr, and an empty culture adds neither. A null
                // culture throws here, and the method returns an empty dictionary.
                if (culture.Contains("-"))
                {
                    Language = culture.Split('-')[0];
                    Region = culture.Split('-')[1];
                    gMapsApi = Constants.GeocodeUrl + "?address=" + address + "&region=" + Region.ToLower() + "&language=" + Language.ToLower() +
                               "&key=" + Constants.GoogleApiKey + "&sensor=true";
                }
                else if (!string.IsNullOrEmpty(culture))
                {
                    gMapsApi = Constants.GeocodeUrl + "?address=" + address + "&language=" + culture.ToLower() + "&key=" + Constants.GoogleApiKey + "&sensor=true";
                }
                else
                {
                    gMapsApi = Constants.GeocodeUrl + "?address=" + address + "&key=" + Constants.GoogleApiKey + "&sensor=true";
                }

                cLogger.TraceIt(method, string.Format("Asking to google for: {0}", address), cLogger.enLoggingType.InfoLogging, global::Galsarel.App.Common.Thermostat.Utils.GetCurrentTime());
                DependencyService.Get<CustomApp.ICustomApp>().FirebaseLogEvent(enFirebaseEvents.GoogleLocApiCall, "", "");
                // ConfigureAwait(false) means the rest of the method may continue on a thread-pool
                // thread instead of the calling context.
                var json = await global::Galsarel.App.Common.DataService.getDataFromService(gMapsApi).ConfigureAwait(false);

                // A null fetch result makes this test throw, and the catch turns that into an
                // empty dictionary. An empty "results" array falls through to the empty return
                // below.
                if (json.HasValues && json["results"].HasValues && json["results"].First["geometry"] != null)
                {
                    double[] vett = new double[2];
                    // Coordinates are read as text and parsed with the invariant culture, so the
                    // dot decimal separator in the JSON is handled the same whatever the device
                    // culture.
                    vett[0] = double.Parse((string) json["results"].First["geometry"]["location"]["lat"],
                        System.Globalization.CultureInfo.InvariantCulture);
                    vett[1] = double.Parse((string) json["results"].First["geometry"]["location"]["lng"],
                        System.Globalization.CultureInfo.InvariantCulture);
                    string format_address = (string) json["results"].First["formatted_address"];
                    rsultD.Add(Galsarel.App.Common.Thermostat.Constants.Latitude, vett[0]);
                    rsultD.Add(Galsarel.App.Common.Thermostat.Constants.Longitude, vett[1]);
                    rsultD.Add(Galsarel.App.Common.Thermostat.Constants.Address, format_address);
                    return rsultD;
                }

                return new Dictionary<string, object>();
            }
            catch (Exception ex)
            {
                cLogger.TraceIt(method,
                    "Exception while trying to retrieve position from google!",
                    cLogger.enLoggingType.ErrorLogging, global::Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), ex);
            }

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Returns the first result's formatted address for the coordinates, or an empty string
        /// when there is no result or any step fails. Only the language part of the culture is
        /// sent, never a region.
        /// </summary>
        public static async Task<string> GetAddressForPositionHttp(double latitude, double longitude, string culture)
        {
            Dictionary<string, object> gMapsJson = new Dictionary<string, object>();
            string method = "Utils.GetAddressForPositionHttp";
            string Language = "", gMapsApi = "";
            try
            {
                if (culture.Contains("-"))
                {
                    Language = culture.Split('-')[0];
                    // ToString follows the current culture, so 45.07 may come out as "45,07". The
                    // comma is turned back into a dot so the latlng pair keeps a single comma
                    // between the two numbers.
                    gMapsApi = Constants.GeocodeUrl + "?latlng=" + latitude.ToString().Replace(",", ".") + "," + longitude.ToString().Replace(",", ".") + "&language=" + Language.ToLower()
                               + "&key=" + Constants.GoogleApiKey + "&sensor=true";
                }
                else if (!string.IsNullOrEmpty(culture))
                {
                    gMapsApi = Constants.GeocodeUrl + "?latlng=" + latitude.ToString().Replace(",", ".") + "," + longitude.ToString().Replace(",", ".") + "&language=" + culture.ToLower()
                               + "&key=" + Constants.GoogleApiKey + "&sensor=true";
                }
                else
                {
                    gMapsApi = Constants.GeocodeUrl + "?latlng=" + latitude.ToString().Replace(",", ".") + "," + longitude.ToString().Replace(",", ".")
                               + "&key=" + Constants.GoogleApiKey + "&sensor=true";
                }

                cLogger.TraceIt(method, string.Format("Asking to google for: {0},{1}", latitude.ToString(), longitude.ToString()), cLogger.enLoggingType.InfoLogging, global::Galsarel.App.Common.Thermostat.Utils.GetCurrentTime());
                DependencyService.Get<CustomApp.ICustomApp>().FirebaseLogEvent(enFirebaseEvents.GoogleLocApiCall, "", "");
                var json = await global::Galsarel.App.Common.DataService.getDataFromService(gMapsApi).ConfigureAwait(false);

                // There is no HasValues check here, unlike the forward lookup. A null fetch result
                // or an empty results array throws on this line, and the catch returns an empty
                // string.
                if (json["results"].First["geometry"] != null)
                {
                    string format_address = (string) json["results"].First["formatted_address"];
                    return format_address;
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                cLogger.TraceIt(method,
                    "Exception while trying to retrieve address from google!",
                    cLogger.enLoggingType.ErrorLogging, global::Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), ex);
            }
            return string.Empty;
        }
    }
}
