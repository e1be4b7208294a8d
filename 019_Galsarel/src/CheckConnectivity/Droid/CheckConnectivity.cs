/*
 * Answers connectivity questions for the Android build: whether a network is up, whether it
 * reaches the internet, whether a host answers ping or resolves in DNS, and whether GPS is on.
 * NetworkType reads the active network, and isWifiConnected and isRoamingConnected turn that into
 * the Wi-Fi or mobile test that CheckConnection runs first. CheckConnection then reads the SSID,
 * skips the internet probe on a thermostat's own access point, and stores its verdict in the
 * shared Connection fields, which CheckRemoteHostStatus also writes. Failures become false, an
 * empty string or ConnectionType.Error rather than exceptions.
 */
#region Imports

using Android.Locations;
using Android.Net;
using Android.Net.Wifi;
using CheckConnectivity.Droid;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using it.calravia.thermostat;
using Java.Net;
using Javax.Net.Ssl;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using RESTsrv.Client;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Net.NetworkInformation;

#endregion

[assembly: Dependency(typeof(CheckConnectivity.Droid.CheckConnectivity_Android))]

namespace CheckConnectivity.Droid
{
    class CheckConnectivityImplement
    {
    }



    /// <summary>
    /// The assembly-level Dependency attribute registers this class with the Xamarin.Forms
    /// DependencyService as the Android cCheckConnectivity.
    /// </summary>
    public class CheckConnectivity_Android : cCheckConnectivity
    {
        #region ConnectionType

        /// <summary>
        /// Result of NetworkType: Error covers a missing ConnectivityManager, no active or
        /// connected network, and any exception, while Other is any connected type besides mobile
        /// and Wi-Fi.
        /// </summary>
        public enum ConnectionType
        {
            Other,
            Wifi,
            Mobile,
            Error
        }
        #endregion

        #region Private Data Members

        private const string ClassName = "CheckConnectivity_Android";
        private const string FrequencyIdentifier = "24";
        private const string HostName = "8.8.8.8";

        #endregion

        #region Overriden Asynchronous Methods

        #region public override async Task<bool> CheckConnection()
        public override async Task<bool> CheckConnection()
        {
            try
            {
                // Leaves here without touching the stored Connection state.
                if (!isWifiConnected() && !isRoamingConnected())
                {
                    TraceIt("CheckConnection", "Network is missing!", cLogger.enLoggingType.Debug);
                    return false;
                }

                Galsarel.App.Thermostat.Droid.cCustomApp_Android appDroid = new Galsarel.App.Thermostat.Droid.cCustomApp_Android();
                string SSID = await appDroid.GetCurrentWifiAsync(); 

                TraceIt("CheckConnection", "Current wifi network is " + SSID, cLogger.enLoggingType.Debug);

                var result = false;

                // On a thermostat access point result stays false, and that false is still written
                // to Connection below; a null or empty SSID counts as an ordinary network and is
                // probed.
                if (!IsSoftAPNetwork(SSID))
                {
                    TraceIt("CheckConnection", "Network(SSID " + SSID + ")is present!", cLogger.enLoggingType.Debug);

                    try
                    {
                        var timeoutForReq = new ManualResetEvent(false);
                        timeoutForReq.Reset();
                        // The blocking request runs on a pool thread and is awaited, so a
                        // WebException from GetResponse, including the 10-second timeout, surfaces
                        // here and lands in the catch below, while other exceptions reach the
                        // outer catch.
                        await Task.Factory.StartNew(() =>
                        {
                            // The GALSAREL_PROBE_URL environment variable, when set, replaces the
                            // default probe address.
                            var request = (HttpWebRequest)WebRequest.Create(System.Environment.GetEnvironmentVariable("GALSAREL_PROBE_URL") ?? "https://www.google.com");
                            request.Timeout = 10000; // 10 secs max
                            WebResponse response = request.GetResponse();
                            response.Close();
                            timeoutForReq.Set();
                        });
                        // Because the task was awaited first, the event is already set when the
                        // request succeeded, so WaitOne returns true without waiting.
                        result = timeoutForReq.WaitOne(12000);
                    }
                    catch (System.Net.WebException)
                    {
                        result = false;
                    }

                    TraceIt("CheckConnection", (result ? "internet connection is present!" : "Internet connection is missing!"), cLogger.enLoggingType.Debug);
                }

                // The outer catch returns false without updating either field.
                Connection._NetConnection = result;
                Connection._NetConnectionTstamp = DateTime.Now;

                return result;
            }
            catch (System.Exception ex)
            {
                TraceIt("CheckConnection", "Check connection failed. Exception occurred!", cLogger.enLoggingType.Debug, ex);
                return false;
            }
        }
        #endregion

        #region public override Boolean IsSoftAPNetwork (String ssid)
        /// <summary>
        /// The regex is not anchored, so the pattern may sit anywhere in the SSID: "Home WiFi
        /// thermostat 0a-1B-2c" matches, while a group with a single hex digit does not.
        /// </summary>
        public override Boolean IsSoftAPNetwork(String ssid)
        {
            if (string.IsNullOrEmpty(ssid))
                return false;

            Regex rgx = new Regex("WiFi thermostat [0-9a-fA-F]{2}-[0-9a-fA-F]{2}-[0-9a-fA-F]{2}");

            return rgx.Match(ssid).Success;  // matches "WiFi thermostat 12-b0-f6"
        }
        #endregion
        
        #region public override object SetClientHandler()
        public override object SetClientHandler()
        {
            try
            {
                return new Galsarel.App.Thermostat.Droid.CustomAndroidClientHandler();
            }
            catch (System.Exception ex)
            {
                TraceIt("SetClientHandler", "SetClientHandler failed. Exception occurred!", cLogger.enLoggingType.Error, ex);
            }

            return true;
        }
        #endregion

        public override bool CheckRemoteHostStatus(string host)
        {
            try
            {
                bool status = false;

                if (host.Contains("https://"))
                {
                    host = host.Remove(0, 8);
                }

                Ping ping = new Ping();
                // Waits at most 800 ms for the reply; any exception, such as a null host or an
                // unresolvable name, returns false without updating Connection.
                PingReply result = ping.Send(host, 800);

                if (result != null && result.Status == IPStatus.Success)
                {
                    status = true;
                }

                // Overwrites the flag CheckConnection sets but leaves its timestamp unchanged.
                Connection._NetConnection = status;

                return status;
            }
            catch
            {
                return false;
            }
        }

        public override string ResolveDns(string host)
        {
            try
            {
                if (host.StartsWith("https://"))
                {
                    host = host.Remove(0, 8);
                }
                else if (host.StartsWith("http://"))
                {
                    host = host.Remove(0, 7);
                }

                System.Net.IPHostEntry iph = System.Net.Dns.GetHostEntry(host);

                if (iph.AddressList.Length > 0)
                {
                    // Only the first address is returned; no addresses or any failure give an
                    // empty string.
                    return iph.AddressList[0].ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion

        #region Public Methods

        #region private static ConnectionType NetworkType()
        /// <summary>
        /// Classifies only the network Android reports as active; one that exists but is not
        /// connected yields Error.
        /// </summary>
        private static ConnectionType NetworkType()
        {
                try
                {
                    var cm = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);

                    if (cm != null)
                    {
                        var activeNetwork = cm.ActiveNetworkInfo;

                        if ( (activeNetwork != null) && activeNetwork.IsConnected)
                        {
                            switch (activeNetwork.Type)
                            {
                                case ConnectivityType.Mobile:
                                    return ConnectionType.Mobile;

                                case ConnectivityType.Wifi:
                                    return ConnectionType.Wifi;

                                default:
                                    return ConnectionType.Other;
                            }

                        }
                        else
                            return ConnectionType.Error;
                    }
                    else
                        return ConnectionType.Error;

                }
                catch (System.Exception)
                {
                    return ConnectionType.Error;
                }
        }
        #endregion

        #region public override bool isWifiConnected()
        public override bool isWifiConnected()
        {
            return ConnectionType.Wifi == NetworkType();
        }
        #endregion

        #region public override bool isGpsEnabled()
        public override bool isGpsEnabled()
        {
            bool result = false;

            try
            {
                LocationManager locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
                result = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
                // With the GPS provider off, the answer comes from
                // MainActivity.CheckLocationEnabled read through Result, which blocks until that
                // task ends; if the current activity is not a MainActivity the cast throws and
                // false is returned after logging.
                if(!result)
                    return ((MainActivity)CrossCurrentActivity.Current.Activity).CheckLocationEnabled().Result;

            }
            catch (System.Exception ex)
            {
                TraceIt("isGpsEnabled", "Check gps failed. Exception occurred!", cLogger.enLoggingType.Error, ex);
            }

            return result;
        }
        #endregion

        #region public override bool Is24GHzNetwork()
        public override bool Is24GHzNetwork()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// True whenever the active connected network has type Mobile; no roaming flag is read.
        /// </summary>
        public override bool isRoamingConnected()
        {
            return ConnectionType.Mobile == NetworkType ();
        }

        /// <summary>
        /// Prefixes the sender with the class name and stamps the entry with Utils.GetCurrentTime
        /// before handing it to cLogger.
        /// </summary>
        public void TraceIt(string sender, string message, cLogger.enLoggingType loggingType, Exception e = null)
        {
            cLogger.TraceIt("CheckConnectivity_Android." + sender, message, loggingType, Utils.GetCurrentTime(), e);
        }
        #endregion
    }
}
