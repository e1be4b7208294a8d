/*
 * Sends a GET request to the given URL through the platform's connectivity handler and parses the
 * response body as JSON. It returns the parsed object or array, or null when any step fails.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Galsarel.App.Common.Thermostat;
using Newtonsoft.Json;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using CheckConnectivity;

namespace Galsarel.App.Common
{
    // Generic Get Code based on Json serializer
    public class DataService
    {
        public static async Task<JContainer> getDataFromService(string queryString)
        {
            JContainer data = null;
            try
            {
                var httpClientHandler = DependencyService.Get<cCheckConnectivity>().SetClientHandler();

                // This HttpClient constructor disposes the handler along with the client when the
                // using block ends. A request that runs past 30 seconds is cancelled and ends in
                // the catch.
                using (var client = new HttpClient((HttpMessageHandler)httpClientHandler)
                {
                    Timeout = TimeSpan.FromSeconds(30)
                })
                {
                    var response = await client.GetAsync(queryString);
                    if (response != null)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        // The body is parsed whatever the status code. A top-level JSON value that
                        // is neither an object nor an array fails this cast, and the method then
                        // returns null.
                        data = (JContainer)JsonConvert.DeserializeObject(json);
                    }
                }
            }
            catch (Exception ex)
            {
                string err = ex.StackTrace;
            }
            return data;
        }
    }
}
