using System.Net.Http;

namespace Galsarel.App.Thermostat.Droid
{
    /// <summary>
    /// The HTTP handler the REST clients are built on (CheckConnectivity_Android.SetClientHandler):
    /// the platform's HttpClientHandler.
    /// </summary>
    public class CustomAndroidClientHandler : HttpClientHandler
    {
    }
}
