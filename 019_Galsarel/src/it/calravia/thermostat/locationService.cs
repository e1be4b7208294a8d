/*
 * Runs as an Android scheduled job that tracks this device's position against the plants it is set
 * up to be geolocated for, and reports each crossing of a plant's distance threshold to the
 * server. OnStartJob reloads saved settings, picks the portal, rebuilds the plant list from the
 * server when it is stale, and then starts location updates, either directly on the first run or
 * through TimerElapsed. Each accepted fix goes from OnLocationChanged to CheckPositionAndAlert,
 * which measures the distance to each plant and sends an in/out REST call on a state change, with
 * alternating retry loops. State is shared through the cAppData and cAppDataLogin singletons and
 * through static fields, so it lasts across job runs within the process. Log lines are buffered in
 * a static list and written to a per-day file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Preferences;
using Android.Util;
using Java.Util;

using CheckConnectivity;

using Galsarel.App.LibPages.Enums;

using Galsarel.App.Common;
using Galsarel.App.Common.Helpers;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.Thermostat;

using Galsarel.App.UserManager;

using RESTsrv.Client;

using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(it.calravia.thermostat.locationService))]

namespace it.calravia.thermostat
{
    /// <summary>
    /// The BIND_JOB_SERVICE permission lets only the Android job scheduler bind to this service, so
    /// it is started through OnStartJob rather than as an ordinary service.
    /// </summary>
    [Service(Name = "it.calravia.thermostat.locService", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class locationService : JobService, global::Android.Locations.ILocationListener, ILocationService
    {
        /// <summary>
        /// Tag used for log lines forwarded from the user manager and for the logging and
        /// certificate helpers.
        /// </summary>
        private static string _className = "LocationService";
        /// <summary>
        /// Prefix of the daily log file name. SaveLogFileInDocuments appends the year, a two-digit
        /// month, a two-digit day and ".txt".
        /// </summary>
        private static string logFileName = "Galsarel_Thermostat_LocSrvLog";

        /// <summary>
        /// Created only on the first run, when LocMgr is set up.
        /// </summary>
        public Geocoder geocoder;

        /// <summary>
        /// Number of plants in the last list that was saved. It is set at the end of a successful
        /// CreatePlantsListLocState.
        /// </summary>
        private int countPlant;

        /// <summary>
        /// Static buffer of formatted log lines shared by every instance. All reads and writes lock
        /// on the list itself.
        /// </summary>
        private static List<string> _cachedLog = new List<string>();
        /// <summary>
        /// When true, the next location request asks for fine accuracy and high power. TimerElapsed
        /// flips it and OnLocationChanged resets it after a forced fix has been handled.
        /// </summary>
        private static bool _locationForced = false;
        /// <summary>
        /// Serialises OnLocationChanged so that only one fix is processed at a time, including the
        /// wait for its position check.
        /// </summary>
        private static readonly object Locker = new object();

        /// <summary>
        /// Set while the A retry loop runs. A later failed send that finds it set clears it, which
        /// ends loop A after its current attempt, and hands retrying to loop B.
        /// </summary>
        private bool reTrySendOutThA = false;
        /// <summary>
        /// Same role as the A flag, for the B retry loop. The two flags make successive failures
        /// alternate between the two loops.
        /// </summary>
        private bool reTrySendOutThB = false;

        /// <summary>
        /// Each event starts with an empty delegate, so the listener callbacks can raise it without
        /// checking for subscribers.
        /// </summary>
        public event EventHandler<LocationChangedEventArgs> LocationChanged = delegate {};
        public event EventHandler<ProviderDisabledEventArgs> ProviderDisabled = delegate {};
        public event EventHandler<ProviderEnabledEventArgs> ProviderEnabled = delegate {};
        public event EventHandler<StatusChangedEventArgs> StatusChanged = delegate {};

        /// <summary>
        /// LogInCache trims the buffer once it holds more than this many lines.
        /// </summary>
        private const int MAX_LOG_MESSAGES = 3000;
        /// <summary>
        /// Number of the oldest lines dropped in one trim. For example, at 3001 lines the oldest
        /// 1500 go and the new line makes 1502.
        /// </summary>
        private const int LOG_MESSAGES_TO_REMOVE = 1500;

        /// <summary>
        /// Also passed to OnLocationChanged as the wait timeout, which is therefore 10000 ms.
        /// </summary>
        public const int SERVICE_RUNNING_NOTIFICATION_ID = 10000;

        /// <summary>
        /// Name of this device as matched against each plant's device list. It keeps this default
        /// until CreatePlantsListLocState reads CurrentDeviceName.
        /// </summary>
        private string thisDevName = "Unknown device";

        /// <summary>
        /// Per-instance map from plant id to a boxed PlantListLoc entry. Readers cast each value
        /// back to PlantListLoc. It is rebuilt in OnStartJob from the saved composed list, and in
        /// CreatePlantsListLocState after a successful fetch.
        /// </summary>
        private Dictionary<int, object> PlantListLoc;

        /// <summary>
        /// Client for login, plant/device retrieval and in/out REST calls. OnStartJob initialises
        /// it before any call.
        /// </summary>
        internal cUserManager lcUserManager = new cUserManager();

        /// <summary>
        /// Parameters of the running job. JobFinished needs them to end the job, both in OnStartJob
        /// and in StartLocationUpdates.
        /// </summary>
        private JobParameters mParams;

        /// <summary>
        /// Static and shared by all instances. A null value means no job has run yet in this
        /// process, which OnStartJob uses to choose between first-time setup and the TimerElapsed
        /// path.
        /// </summary>
        protected static LocationManager LocMgr;

        /// <summary>
        /// Looper thread that receives location callbacks. StartLocationUpdates replaces it on each
        /// request.
        /// </summary>
        private static HandlerThread _locThread;

        public locationService()
        {
            
        }

        #region Event Handler

        #endregion

        #region Public methods & functions
        /// <summary>
        /// Runs on every job after the first in the process. It throttles to one run per 3 minutes,
        /// decides the accuracy for the next request, drops the current subscription, refreshes the
        /// plant list when needed, and requests updates again only if at least one plant still
        /// needs geolocation.
        /// </summary>
        private async Task TimerElapsed()
        {
            try
            {
                TraceIt("TimerElapsed", String.Format("Time is over for the getLocation, check.."), Galsarel.App.Common.cLogger.enLoggingType.Information);

                try
                {
                    // The stamp is updated only when the run goes ahead. Runs skipped inside the
                    // 3-minute window do not push it forward.
                    TimeSpan diff4 = DateTime.Now - cAppData.Instance.LastLocationTimerElapsed;
                    if (diff4.TotalMinutes < 3)
                    {
                        TraceIt("TimerElapsed", String.Format("{0}m from last request {1}, skip!", diff4.TotalMinutes, cAppData.Instance.LastLocationTimerElapsed), Galsarel.App.Common.cLogger.enLoggingType.Information, null, true);
                        return;
                    }
                    cAppData.Instance.LastLocationTimerElapsed = DateTime.Now;

                    // Measures the time since the last accepted fix, which OnLocationChanged
                    // stamps.
                    TimeSpan diff3 = DateTime.Now - cAppData.Instance.LastLocation;
                    TraceIt("TimerElapsed", String.Format("{0}m from last {1}", diff3.TotalMinutes, cAppData.Instance.LastLocation), Galsarel.App.Common.cLogger.enLoggingType.Information);

                    // The cast truncates, so 15.9 minutes does not count and 16 minutes does. With
                    // no fix for over 15 minutes, each run flips the flag: for example false
                    // becomes true (fine accuracy), and the next stale run goes back to medium.
                    if ((int)diff3.TotalMinutes > 15)
                    {
                        TraceIt("TimerElapsed", String.Format("More than 15,last {0} localforced", _locationForced), Galsarel.App.Common.cLogger.enLoggingType.Information);
                        _locationForced = !_locationForced;
                    }
                    else
                    {
                        // A recent fix means the normal medium-accuracy request is enough.
                        _locationForced = false;
                    }
                }
                catch (Exception e2)
                {
                    TraceIt("TimerElapsed", String.Format("Error: "), Galsarel.App.Common.cLogger.enLoggingType.Error, e2);
                    // If the time checks fail, the next request falls back to fine accuracy.
                    _locationForced = true;
                }

                try
                {
                    // Drops the previous subscription before a new one is made, so this listener
                    // is not registered twice.
                    LocMgr.RemoveUpdates(this);
                }
                catch (Exception rme)
                {
                    TraceIt("TimerElapsed", String.Format("Error removing lockmgrUpdates: "), Galsarel.App.Common.cLogger.enLoggingType.Error, rme);
                }

                // The plant list is refreshed when a refresh was flagged, or when more than 59
                // minutes have passed since the last one.
                TimeSpan diff= DateTime.Now - cAppData.Instance.LastLocDbUpdate;

                if (cAppData.Instance.PlantListLocTBupdate || diff.TotalMinutes > 59)
                {
                    TraceIt("TimerElapsed", String.Format("{0} min from last upd,forceDbUp={1}", diff.Minutes, cAppData.Instance.PlantListLocTBupdate), Galsarel.App.Common.cLogger.enLoggingType.Information);
                    await CreatePlantsListLocState();
                }

                // Requests run through the pool thread. The check reads the saved composed list,
                // not the instance dictionary.
                await Task.Run(() =>
                {
                    if (cAppData.Instance.PlantListLoc != null && cAppData.Instance.PlantListLoc.Count > 0)
                    {
                        StartLocationUpdates(_locationForced);
                    }
                    else
                    {
                        TraceIt("TimerElapsed", String.Format("No location is needed from now"), Galsarel.App.Common.cLogger.enLoggingType.Information, null, true);
                    }
                });
            }
            catch (Exception e)
            {
                TraceIt("TimerElapsed", String.Format("Error: "), Galsarel.App.Common.cLogger.enLoggingType.Error, e);
            }
        }

        /// <summary>
        /// Asks the best enabled provider for updates no more often than every 10 minutes or 500 m,
        /// delivered on a fresh looper thread, and then ends the current job without rescheduling.
        /// OnStartJob relies on this call to end the job on the first-run path.
        /// </summary>
        public void StartLocationUpdates(bool forceAccuracy = false)
        {
            try
            {
                //quivi chiedo la posizione al manager della localizzazione
                Criteria criteria = new Criteria()
                {
                    Accuracy = Accuracy.Medium, //energy consumption
                    PowerRequirement = Power.Medium, //power consumption
                };

                // A forced request trades power for a precise fix. The plain request uses medium
                // on both settings.
                if (forceAccuracy)
                {
                    criteria.Accuracy = Accuracy.Fine; //energy consumption
                    criteria.PowerRequirement = Power.High; //power consumption
                };

                // Passing true limits the choice to providers that are currently enabled.
                string provider = LocMgr.GetBestProvider(criteria, true);

                TraceIt("StartLocationUpdates", String.Format("Ask for location updates with {0} forced accuracy and {1} provider", forceAccuracy, provider), Galsarel.App.Common.cLogger.enLoggingType.Information, null, false);

                // Writes out the buffered log before the long wait for a fix.
                SaveLogFileInDocuments();

                // The previous thread is kept until the new subscription has been registered on
                // the new looper, and only then asked to quit. QuitSafely lets messages already
                // queued on it be handled first.
                HandlerThread previousThread = _locThread;
                _locThread = new HandlerThread("locationService");
                _locThread.Start();

                //600000 ms = 10 minutes, 500 m
                LocMgr.RequestLocationUpdates(provider, 600000, 500, this, _locThread.Looper);

                //event START
                previousThread?.QuitSafely();

                // Passing false tells the scheduler not to reschedule. Location callbacks keep
                // arriving on the looper thread after the job has ended.
                JobFinished(mParams, false);

            }
            catch (Exception e)
            {
                // On failure JobFinished is not reached here.
                TraceIt("StartLocationUpdates", String.Format("Can't ask for location updates: "), Galsarel.App.Common.cLogger.enLoggingType.Error, e);
            }
        }

        /// <summary>
        /// Called on the looper thread for each fix. A fix is used only if more than 3 minutes have
        /// passed since the last accepted one and its reported accuracy radius is under 1800 m. For
        /// example, a fix 5 minutes after the last one with 40 m accuracy is processed, while one
        /// with 2000 m accuracy or none at all is only logged.
        /// </summary>
        public void OnLocationChanged(Android.Locations.Location location)
        {
            lock (Locker)
            {
                try
                {
                    TimeSpan diff = DateTime.Now - cAppData.Instance.LastLocation;

                    if (diff.TotalMinutes > 3)
                    {
                        if (location.HasAccuracy)
                        {
                            if (location.Accuracy < 1800)
                            {
                                // Stamped and saved before the plant check, so fixes arriving
                                // while the check runs fall inside the 3-minute window and are
                                // skipped.
                                cAppData.Instance.LastLocation = DateTime.Now;
                                cAppData.SaveAppData(cAppData.Instance);

                                LocationChanged(this, new LocationChangedEventArgs(location));

                                ManualResetEvent mre = new ManualResetEvent(false);

                                // The async check runs on the pool and signals the event when it
                                // completes.
                                _ = Task.Run(async () =>
                                {
                                    await CheckPositionAndAlert(location);
                                    mre.Set();
                                });

                                // Blocks for at most 10000 ms while still holding Locker. If the
                                // check takes longer, for example during 30-second retry delays,
                                // it goes on running in the background after this method returns.
                                mre.WaitOne(SERVICE_RUNNING_NOTIFICATION_ID);


                                // A forced fine-accuracy fix has been used, so the subscription is
                                // replaced with a medium-accuracy one. This runs only if plants
                                // still need geolocation.
                                if (_locationForced)
                                {
                                    _locationForced = false;
                                    LocMgr.RemoveUpdates(this);
                                    Task.Run(() =>
                                    {
                                        if (cAppData.Instance.PlantListLoc != null && cAppData.Instance.PlantListLoc.Any())
                                        {
                                            StartLocationUpdates(_locationForced);
                                        }
                                        else
                                        {
                                            TraceIt("OnLocationChanged", String.Format("No location is needed from now"), Galsarel.App.Common.cLogger.enLoggingType.Information);
                                        }
                                    });
                                }
                            }
                            else
                            {
                                TraceIt("checkPositionAndAlert", String.Format($"Accuracy is not enough ({location.Accuracy}) so we skip position management for position lat {location.Latitude} - lon {location.Longitude}!"), Galsarel.App.Common.cLogger.enLoggingType.Information);
                            }
                        }
                        else
                        {
                            TraceIt("checkPositionAndAlert", String.Format($"Accuracy not known so we skip position management for position lat {location.Latitude} - lon {location.Longitude}!"), Galsarel.App.Common.cLogger.enLoggingType.Information);
                        }

                        TraceIt("checkPositionAndAlert", "Position managed End", Galsarel.App.Common.cLogger.enLoggingType.Information);
                        SaveLogFileInDocuments();
                    }
                    else
                    {
                        // Fixes within 3 minutes of the last accepted one are dropped. The value
                        // logged is the minutes part of the gap, not its total.
                        TraceIt("OnLocationChanged", String.Format("Location received after {0} mins skipped", diff.Minutes), Galsarel.App.Common.cLogger.enLoggingType.Information);
                    }
                }
                catch (Exception e)
                {
                    TraceIt("checkPositionAndAlert", String.Format("Position managed End with error!"), Galsarel.App.Common.cLogger.enLoggingType.Error, e);
                }

            }
        }
        #endregion

        #region private methods & functions
        /// <summary>
        /// Refreshes the plant list when it is flagged, missing or empty, then checks each entry of
        /// the instance dictionary. For each plant it stores the distance, reports it when the
        /// plant is the selected one, and sends an in/out call only on a state change. It returns
        /// false early when credentials are missing for an "out" send, or when an error escapes the
        /// loop. Otherwise it returns true, after dropping the location subscription if no plant
        /// needs geolocation.
        /// </summary>
        private async Task<bool> CheckPositionAndAlert(Android.Locations.Location currentLocation)
        {
            bool isDevGeolocNeeded = false;

            try
            {
                // CreatePlantsListLocState also rebuilds the PlantListLoc dictionary that the loop
                // below reads.
                if (cAppData.Instance.PlantListLocTBupdate || cAppData.Instance.PlantListLoc == null || cAppData.Instance.PlantListLoc.Count == 0)
                {
                    TraceIt("checkPositionAndAlert", String.Format("Plant list is empty or upd requested, now updating"), Galsarel.App.Common.cLogger.enLoggingType.Information);
                    await CreatePlantsListLocState();
                }

                // The user name must be set. The password is checked later, only before an "out"
                // send.
                if (cAppData.Instance.PlantListLoc != null && !String.IsNullOrEmpty(cAppDataLogin.Instance.User))
                {
                    if (cAppData.Instance.PlantListLoc.Count < 1)
                    {
                        TraceIt("checkPositionAndAlert", String.Format("The device has not to be geolocated, skip!"), Galsarel.App.Common.cLogger.enLoggingType.Information);
                        // With no plants to track, the method ends here and the subscription is
                        // kept.
                        return true;
                    }

                    foreach (KeyValuePair<int, object> pair in PlantListLoc)
                    {
                        // Each plant is handled in its own try block, so one bad entry, such as a
                        // plant id missing from PlantGatewaysInfo, is logged and the loop moves on
                        // to the next plant.
                        try
                        {
                            Android.Locations.Location destination = new Android.Locations.Location("Destination")
                            {
                                Latitude = (double)((PlantListLoc)pair.Value).Latitude,
                                Longitude = (double)((PlantListLoc)pair.Value).Longitude
                            };

                            // DistanceTo returns metres along the ellipsoid between the fix and
                            // the plant's coordinates.
                            float distance = currentLocation.DistanceTo(destination);

                            PlantGWsInfo aphtwInfo = cAppData.Instance.PlantGatewaysInfo.Find(plant_ => plant_.ID ==  pair.Key);

                            ((PlantListLoc)pair.Value).LastDistance = distance;
                            aphtwInfo.LastDistance = distance;

                            // Saves the new distance at once, so it persists even if a later step
                            // fails.
                            cAppData.SaveAppData(cAppData.Instance);

                            string deviceSpeed = String.Empty;

                            if (currentLocation.HasSpeed)
                            {
                                // Invariant culture keeps the decimal separator a dot in the log,
                                // whatever the device locale.
                                deviceSpeed = currentLocation.Speed.ToString(CultureInfo.InvariantCulture);
                            }

                            // Only the currently selected plant has its distance sent over
                            // MessagingCenter, as an invariant-culture string.
                            if (cAppData.Instance.PlantID == pair.Key)
                            {
                                MessagingCenter.Send("", CommunicationMessage.ThermostatPlantDistance.ToString(), distance.ToString(CultureInfo.InvariantCulture));
                            }

                            TraceIt("checkPositionAndAlert", String.Format($"Detected new position for device " + ((PlantListLoc)pair.Value).DeviceName + " With speed " + deviceSpeed + " with lat " + currentLocation.Latitude + " and lon " + currentLocation.Longitude + ", far " + distance + " from plant " + ((PlantListLoc)pair.Value).PlantName + " with threshold of " + (((PlantListLoc)pair.Value).Threshold * 1000)) + " and lat " + ((PlantListLoc)pair.Value).Latitude + " and lon " + ((PlantListLoc)pair.Value).Longitude, Galsarel.App.Common.cLogger.enLoggingType.Information);

                            // Both the plant and this device must be enabled. Only then is the
                            // device counted as needing geolocation.
                            if (((PlantListLoc)pair.Value).PlantGeolocEnable)
                            {
                                if (((PlantListLoc)pair.Value).DevGeolocEnable)
                                {
                                    isDevGeolocNeeded = true;

                                    // The threshold is multiplied by 1000 to compare with metres.
                                    // For example, a threshold of 0.5 gives 500 m, so a distance
                                    // of 620 m is "out".
                                    if (distance > (((PlantListLoc)pair.Value).Threshold * 1000))
                                    {
                                        // An "out" call is sent only when the stored state is not
                                        // already out, so the server hears about each crossing
                                        // once.
                                        if (!((PlantListLoc)pair.Value).DevGeolocatedOut)
                                        {
                                            NotifyChangeFlags(((int)distance).ToString() + " m (Out)", pair.Key);

                                            // The return here ends the loop, so any remaining
                                            // plants wait until the next fix.
                                            if (String.IsNullOrEmpty(cAppDataLogin.Instance.User) || String.IsNullOrEmpty(cAppDataLogin.Instance.Password))
                                            {
                                                TraceIt("checkPositionAndAlert", String.Format($"Error sending threshold Rest! last valid user or last valid Password is empty" + pair.Key.ToString() + "-" + ((PlantListLoc)pair.Value).DeviceName + "-" + ((PlantListLoc)pair.Value).DevRegistrationId), Galsarel.App.Common.cLogger.enLoggingType.Error);
                                                return false;
                                            }

                                            bool sended = await SendOutThresholdRest(pair.Key, ((PlantListLoc)pair.Value).DeviceName, ((PlantListLoc)pair.Value).DevRegistrationId, true, ((PlantListLoc)pair.Value).PlantName);

                                            if (!sended)
                                            {
                                                TraceIt("checkPositionAndAlert", "Error sending threshold Rest, will retry!", Galsarel.App.Common.cLogger.enLoggingType.Error);
                                                NotifyChangeFlags("can't send Out position,I will retry soon...");

                                                // Alternating retries: the first failure starts loop
                                                // A. A later failure while A's flag is still set
                                                // clears it, which stops A after its current try,
                                                // waits 30 s and starts B. The next failure does the
                                                // same in the other direction.
                                                if (reTrySendOutThA)
                                                {
                                                    reTrySendOutThA = false;
                                                    await Task.Delay(30000);
                                                    await ReTrySendOutThresholdB(pair, true);
                                                }
                                                else if (reTrySendOutThB)
                                                {
                                                    reTrySendOutThB = false;
                                                    await Task.Delay(30000);
                                                    await ReTrySendOutThresholdA(pair, true);
                                                }
                                                else
                                                {
                                                    await ReTrySendOutThresholdA(pair, true);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Coming back inside the threshold only matters if the
                                        // stored state is "out". For example, at 300 m with a 500
                                        // m threshold, an "in" call is sent only if the plant was
                                        // marked out.
                                        if (((PlantListLoc)pair.Value).DevGeolocatedOut)
                                        {
                                            NotifyChangeFlags(((int)distance).ToString() + " m (In)", pair.Key);

                                            bool sended = await SendOutThresholdRest(pair.Key, ((PlantListLoc)pair.Value).DeviceName, ((PlantListLoc)pair.Value).DevRegistrationId, false, ((PlantListLoc)pair.Value).PlantName);

                                            if (!sended)
                                            {
                                                TraceIt("checkPositionAndAlert", String.Format($"Error sending threshold Rest!" + pair.Key.ToString() + "-" + ((PlantListLoc)pair.Value).DeviceName + "-" + ((PlantListLoc)pair.Value).DevRegistrationId), Galsarel.App.Common.cLogger.enLoggingType.Error);

                                                if (reTrySendOutThA)
                                                {
                                                    reTrySendOutThA = false;
                                                    await Task.Delay(30000);
                                                    await ReTrySendOutThresholdB(pair, false);
                                                }
                                                else if (reTrySendOutThB)
                                                {
                                                    reTrySendOutThB = false;
                                                    await Task.Delay(30000);
                                                    await ReTrySendOutThresholdA(pair, false);
                                                }
                                                else
                                                {
                                                    await ReTrySendOutThresholdA(pair, false);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    TraceIt("checkPositionAndAlert", String.Format($"Skip Device alert because not enabled for Geolocalization!"), Galsarel.App.Common.cLogger.enLoggingType.Information);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            TraceIt("checkPositionAndAlert", "Error checking location postiion: ", Galsarel.App.Common.cLogger.enLoggingType.Error, e);
                        }
                    } /*for*/
                }
                else
                {
                    TraceIt("checkPositionAndAlert", String.Format($"Skip Device alert because PlantListLoc or User is null!"), Galsarel.App.Common.cLogger.enLoggingType.Information);
                }

                // When no plant has both plant and device geolocation enabled, the subscription is
                // removed so no further fixes arrive until the next job requests them again.
                if (!isDevGeolocNeeded)
                {
                    TraceIt("checkPositionAndAlert", String.Format($"Skip Device geolocation req because not needed!"), Galsarel.App.Common.cLogger.enLoggingType.Information, null, true);
                    LocMgr.RemoveUpdates(this);
                }

                return true;
            }
            catch (Exception e)
            {
                TraceIt("checkPositionAndAlert", String.Format("Error while managing new position: "), Galsarel.App.Common.cLogger.enLoggingType.Error, e);

                // The error path also drops the subscription, unless an enabled plant was already
                // found before the error.
                if (!isDevGeolocNeeded)
                {
                    TraceIt("checkPositionAndAlert", String.Format($"Skip Device geolocation req because not needed!"), Galsarel.App.Common.cLogger.enLoggingType.Information, null, true);
                    LocMgr.RemoveUpdates(this);
                }
                return false;
            }
        }

        /// <summary>
        /// Retries the in/out call up to 4 times. It waits 30 s after each failed try, including
        /// the last, so four failures take about two minutes. An exception is counted as a try
        /// without the wait. The loop also stops early when another failure clears reTrySendOutThA.
        /// </summary>
        private async Task ReTrySendOutThresholdA(KeyValuePair<int, object> pair, bool isOutStatus)
        {
            // Set at the start and not cleared at the end, so a later failure sees it and switches
            // to loop B.
            reTrySendOutThA = true;
            int retries = 0;

            do
            {
                try
                {
                    bool sended = await SendOutThresholdRest(pair.Key, ((PlantListLoc)pair.Value).DeviceName, ((PlantListLoc)pair.Value).DevRegistrationId, isOutStatus, ((PlantListLoc)pair.Value).PlantName);

                    if (sended)
                    {
                        break;
                    }

                    TraceIt("checkPositionAndAlert", String.Format("Error sending threshold Rest for plant " + ((PlantListLoc)pair.Value).PlantName + " , wait and retry..."), Galsarel.App.Common.cLogger.enLoggingType.Error);
                    await Task.Delay(30000);
                }
                catch (Exception e)
                {
                    TraceIt("reTrySendOutThresholdA", String.Format("Error while sending threshold: "), Galsarel.App.Common.cLogger.enLoggingType.Error, e);
                }

                retries++;
            } while (reTrySendOutThA && retries < 4);
        }

        /// <summary>
        /// Mirror of loop A, controlled by reTrySendOutThB. Loop A and loop B take turns, so a
        /// failure during a running loop stops that loop and starts the other one.
        /// </summary>
        private async Task ReTrySendOutThresholdB(KeyValuePair<int, object> pair, bool isOutStatus)
        {
            reTrySendOutThB = true;
            int retries = 0;

            do
            {
                try
                {
                    bool sended = await SendOutThresholdRest(pair.Key, ((PlantListLoc)pair.Value).DeviceName, ((PlantListLoc)pair.Value).DevRegistrationId, isOutStatus, ((PlantListLoc)pair.Value).PlantName);

                    if (sended)
                    {
                        break;
                    }

                    TraceIt("checkPositionAndAlert", String.Format("Error sending threshold Rest for plant " + ((PlantListLoc)pair.Value).PlantName + " , wait and retry..."), Galsarel.App.Common.cLogger.enLoggingType.Error);
                    await Task.Delay(30000);
                }
                catch (Exception e)
                {
                    TraceIt("reTrySendOutThresholdB", String.Format("Error while sending threshold: "), Galsarel.App.Common.cLogger.enLoggingType.Error, e);
                }

                retries++;
            } while (reTrySendOutThB && retries < 4);
        }

        /// <summary>
        /// Sends one in/out call, with one re-login on Unauthourized. When the server accepts, it
        /// rebuilds the plant list and compares the device's stored InOut with the sent state. A
        /// mismatch is only logged, and the result is still true. An exception, for example from
        /// the device lookup after a rebuild, makes the result false, and the caller then retries.
        /// </summary>
        private async Task<bool> SendOutThresholdRest(int plantId, string deviceName, string devRegistrationId, bool isOutStatus, string plantName)
        {
            bool result = false;

            try
            {
                if (!String.IsNullOrEmpty(cAppDataLogin.Instance.User) && !String.IsNullOrEmpty(cAppDataLogin.Instance.Password))
                {
                    cSendOutThresholdResult.enResultCode sendRest = await SendOutThresholdRest(plantId, deviceName, devRegistrationId, isOutStatus);

                    if (sendRest == cSendOutThresholdResult.enResultCode.Unauthourized)
                    {
                        bool tryLogResult = await TryLogin(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password);

                        if (tryLogResult)
                        {
                            sendRest = await SendOutThresholdRest(plantId, deviceName, devRegistrationId, isOutStatus);
                        }
                        else
                        {
                            TraceIt("sendOutThresholdRest", "InOut rest for plant " + plantName + " has missed: can't login!", Galsarel.App.Common.cLogger.enLoggingType.Error);
                        }
                    }

                    if (sendRest == cSendOutThresholdResult.enResultCode.Ok)
                    {
                        // Flags a refresh, so the rebuild below, and any later checks, pick up the
                        // server's new in/out state.
                        cAppData.Instance.PlantListLocTBupdate = true;

                        await CreatePlantsListLocState();

                        DEVsInfo deviceToCheck = cAppData.Instance.PlantGatewaysInfo.Find(plant => plant.ID == plantId).Devices.Find(dev => dev.DeviceName == deviceName);

                        // InOut is stored as an integer string, and any non-zero value means
                        // "out". For example, "1" after sending isOutStatus true counts as
                        // confirmed.
                        if (Convert.ToBoolean(int.Parse((deviceToCheck.InOut))) != isOutStatus)
                        {
                            TraceIt("sendOutThresholdRest", "InOut rest for plant " + plantName + " has missed: the MhPortal has not saved correctly!", Galsarel.App.Common.cLogger.enLoggingType.Information);
                        }
                        else
                        {
                            TraceIt("sendOutThresholdRest", "InOut rest for plant " + plantName + " has sended and checked correctly, isOut=" + isOutStatus, Galsarel.App.Common.cLogger.enLoggingType.Information);
                        }

                        result = true;
                    }
                    else
                    {
                        TraceIt("sendOutThresholdRest", "InOut rest for plant " + plantName + " has missed!", Galsarel.App.Common.cLogger.enLoggingType.Information);
                    }
                }
                else
                {
                    TraceIt("sendOutThresholdRest", "InOut rest for plant " + plantName + " has missed: empty login or pwd!", Galsarel.App.Common.cLogger.enLoggingType.Error);
                }
            }
            catch (Exception e)
            {
                TraceIt("sendOutThresholdRest", "Error sending rest for plant " + plantName + " for geoLocation in/out: ", Galsarel.App.Common.cLogger.enLoggingType.Error, e);
            }

            return result;
        }

        /// <summary>
        /// Thin async wrapper over the user manager's REST call that returns its raw result code
        /// for the caller to interpret.
        /// </summary>
        public async Task<cSendOutThresholdResult.enResultCode> SendOutThresholdRest(int plantId, string deviceName, string devRegistrationId, bool isOutStatus)
        {
            cSendOutThresholdResult.enResultCode result = await lcUserManager.SendOutThresholdRest(plantId, deviceName, devRegistrationId, isOutStatus);

            return result;
        }

        /// <summary>
        /// Returns ServiceUnavailable without calling the server when there is no connection.
        /// Otherwise the user manager's log output is forwarded into this service's log for the
        /// length of the request.
        /// </summary>
        public async Task<cGetPlantsDevicesGeolcalizedDataResult.enResultCode> GetPlantsDevices()
        {
            cGetPlantsDevicesGeolcalizedDataResult.enResultCode result = cGetPlantsDevicesGeolcalizedDataResult.enResultCode.ServiceUnavailable;

            bool checkResult = await DependencyService.Get<cCheckConnectivity>().CheckConnection();

            if (checkResult)
            {
                lcUserManager.LogIt += Manager_LogIt;

                cGetPlantsDevicesGeolcalizedDataResult.enResultCode resultCode = await lcUserManager.GetPlantsDevices();

                result = resultCode;

                lcUserManager.LogIt -= Manager_LogIt;
            }

            return result;
        }

        /// <summary>
        /// Logs in again with the saved credentials and returns true only on OK. On Unauthourized
        /// or UserDisabled it clears and saves both stored passwords. After that, the
        /// empty-password checks in OnStartJob and elsewhere stop all REST work until the user
        /// signs in again.
        /// </summary>
        public async Task<bool> TryLogin(string user, string password)
        {
            lcUserManager.LogIt += Manager_LogIt;

            try
            {
                cLoginResult loginResult = await lcUserManager.SendLoginRest(user, password, false, true);

                // The log handler is removed before the result is handled. The catch removes it as
                // well.
                lcUserManager.LogIt -= Manager_LogIt;

                switch (loginResult.ResultCode)
                {
                    case cLoginResult.enResultCode.OK:
                        return true;
                    case cLoginResult.enResultCode.Unauthourized:
                    case cLoginResult.enResultCode.UserDisabled:
                        cAppDataLogin.Instance.LastValidPassword = string.Empty;
                        cAppDataLogin.Instance.Password = string.Empty;
                        cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                        TraceIt("TryLogin", "Error on login (" + loginResult.ResultCode.ToString() + "),clean password", Galsarel.App.Common.cLogger.enLoggingType.Information);
                        break;
                    default:
                        break;
                }

                return false;
            }
            catch (Exception e)
            {
                lcUserManager.LogIt -= Manager_LogIt;
                TraceIt("TryLogin", "Error on login: ", Galsarel.App.Common.cLogger.enLoggingType.Error, e);
            }
            return false;
        }

        /// <summary>
        /// Reloads saved settings and login data, fetches the plant and device data (with one
        /// re-login on Unauthourized), and keeps each plant where this device appears enabled. Both
        /// the dictionary and the saved composed list are then replaced. It returns true whenever
        /// no exception escapes, even when it skipped the rebuild because credentials were missing
        /// or the fetch failed.
        /// </summary>
        public async Task<bool> CreatePlantsListLocState()
        {
            try
            {
                // Overwrites the in-memory singletons with the saved copies, so values changed in
                // memory but not yet saved are replaced.
                cAppData.Instance.CopyData(Settings.LoadAppData());
                cAppDataLogin.Instance.CopyData(Login.LoadAppDataLogin());

                // Stamped before the fetch, so a failed fetch still counts as a refresh for the
                // in-memory 59-minute checks.
                cAppData.Instance.LastLocDbUpdate = DateTime.Now;

                thisDevName = cAppData.Instance.CurrentDeviceName;

                if (!String.IsNullOrEmpty(cAppDataLogin.Instance.User) && !String.IsNullOrEmpty(cAppDataLogin.Instance.Password))
                {
                    cGetPlantsDevicesGeolcalizedDataResult.enResultCode resultRetrievePlantsDevicesData = await GetPlantsDevices();

                    TraceIt("CreatePlantsListLocState", String.Format("GetPlantsDevices Result: {0}", resultRetrievePlantsDevicesData), Galsarel.App.Common.cLogger.enLoggingType.Information, null, true);

                    if (resultRetrievePlantsDevicesData == cGetPlantsDevicesGeolcalizedDataResult.enResultCode.Unauthourized)
                    {
                        bool tryLogResult = await TryLogin(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password);

                        if (tryLogResult)
                        {
                            resultRetrievePlantsDevicesData = await GetPlantsDevices();
                        }
                    }

                    if (resultRetrievePlantsDevicesData == cGetPlantsDevicesGeolcalizedDataResult.enResultCode.OK)
                    {
                        PlantListLoc = new Dictionary<int, object>();

                        foreach (PlantGWsInfo plantInfo in cAppData.Instance.PlantGatewaysInfo)
                        {
                            try
                            {
                                bool done = false;
                                // Placeholder only. An entry is added just when a matching enabled
                                // device sets done.
                                DEVsInfo devInfoToKeep = new DEVsInfo(thisDevName, "DefaultDescription", "DefaultRegId", "1", "0", "2", "", 0);

                                if (plantInfo.Devices != null)
                                {
                                    foreach (DEVsInfo devInfo in plantInfo.Devices)
                                    {
                                        int enableInt;
                                        // Matching is by exact device name. If several entries
                                        // match and are enabled, the last one wins.
                                        if (devInfo.DeviceName.Equals(thisDevName))
                                        {
                                            // Enable must parse as an integer and be non-zero. For
                                            // example, "1" qualifies, while "0" or non-numeric
                                            // text skips the device.
                                            if (int.TryParse(devInfo.Enable, out enableInt) && Convert.ToBoolean(enableInt))
                                            {
                                                TraceIt("CreatePlantsListLocState", "Found Device " + devInfo.DeviceName + " " + devInfo.Enable, Galsarel.App.Common.cLogger.enLoggingType.Information);
                                                devInfoToKeep = devInfo;
                                                done = true;
                                            }
                                        }
                                    }
                                }

                                if (done)
                                {
                                    // int.Parse on InOut and Enable can throw. The per-plant catch
                                    // then skips this plant only. The store push token is recorded
                                    // as the registration id.
                                    PlantListLoc.Add(plantInfo.ID, new PlantListLoc(
                                                                            (float)plantInfo.Lat,
                                                                            (float)plantInfo.Lng,
                                                                            Convert.ToBoolean(plantInfo.GeolocEnable),
                                                                            plantInfo.Threshold,
                                                                            Convert.ToBoolean(int.Parse(devInfoToKeep.InOut)),
                                                                            devInfoToKeep.DeviceName,
                                                                            cAppData.Instance.StorePushToken,
                                                                            Convert.ToBoolean(int.Parse(devInfoToKeep.Enable)),
                                                                            plantInfo.Name,
                                                                            devInfoToKeep.LastDistance
                                                                            ));
                                }
                                else
                                {
                                    TraceIt("CreatePlantsListLocState", "The device " + thisDevName + " has not to be geolocated!", Galsarel.App.Common.cLogger.enLoggingType.Information, null, true);
                                }
                            }
                            catch (Exception e)
                            {
                                TraceIt("CreatePlantsListLocState", "Error creating the plant list locations: ", Galsarel.App.Common.cLogger.enLoggingType.Error, e);
                            }
                        } /* foreach Plants*/

                        // The dictionary's object values are turned into typed pairs, so the list
                        // can be saved in cAppData and turned back into the dictionary in
                        // OnStartJob.
                        List<PlantListLocComposed> plantListLocComposed = new List<PlantListLocComposed>();

                        foreach (KeyValuePair<int, object> pair in PlantListLoc)
                        {
                            plantListLocComposed.Add(new PlantListLocComposed(pair.Key, ((PlantListLoc)pair.Value)));
                        }

                        cAppData.Instance.PlantListLoc = plantListLocComposed;
                        // The refresh flag is cleared only here, after a successful rebuild, so a
                        // failed fetch leaves it set for the next run.
                        cAppData.Instance.PlantListLocTBupdate = false;
                        cAppData.SaveAppData(cAppData.Instance);
                        countPlant = cAppData.Instance.PlantListLoc.Count;
                    }
                    else
                    {
                        TraceIt("CreatePlantsListLocState", "Skip Device alert because can't retrieve plantDevices data!", Galsarel.App.Common.cLogger.enLoggingType.Information, null, true);
                    }
                }
                else
                {
                    TraceIt("CreatePlantsListLocState", "Skip Device alert because user or pwd is empty!", Galsarel.App.Common.cLogger.enLoggingType.Information, null, true);
                }
                return true;
            }
            catch (Exception e)
            {
                TraceIt("CreatePlantsListLocState", "Error creating the plant list locations: ", Galsarel.App.Common.cLogger.enLoggingType.Information, e, true);
                return false;
            }
        }

        /// <summary>
        /// Builds and posts a local message only for ids 0 or above 4, and only when the local
        /// debugNotify flag is set. It returns true in every case.
        /// </summary>
        private bool NotifyChangeFlags(string distance, int notificationID = 0)
        {
            if (notificationID == 0 || notificationID > 4)
            {
                bool debugNotify = false;

                if (debugNotify)
                {
                    PlantGWsInfo plantInfo = cAppData.Instance.PlantGatewaysInfo.Find(plant => plant.ID == notificationID);

                    string localTitle = "Warning: - " + notificationID.ToString() + " *debug*";
                    string localMessage = distance;

                    if (plantInfo != null)
                    {
                        localTitle = "Plant: " + plantInfo.Name + " - " + notificationID.ToString() + " *debug*";
                        localMessage = "Distance:" + distance;
                    }

                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add(Constants.LocalTitle, localTitle);
                    parameters.Add("StringMessage", localMessage);
                    parameters.Add("error_code", notificationID.ToString());

                    MainActivity.AskLocalMessage(parameters);
                }
            }
            return true;
        }
        #endregion

        #region Util
        /// <summary>
        /// Adds the sender tag and any exception and inner-exception messages to the line, then
        /// buffers it. An exception always triggers a flush to the log file. Other lines are
        /// flushed only when forceWriteLog is set.
        /// </summary>
        private static void TraceIt(string sender, string message, Galsarel.App.Common.cLogger.enLoggingType loggingType, Exception e = null, bool forceWriteLog = false)
        {
            if (e != null)
            {
                message = message + ". Message:" + e.Message;
                if (e.InnerException != null)
                    message = message + " InnerException: " + e.InnerException.Message;

                LogInCache(loggingType, "[" + sender + "] " + message, Utils.GetCurrentTime());
                SaveLogFileInDocuments();
            }
            else
            {
                LogInCache(loggingType, "[" + sender + "] " + message, Utils.GetCurrentTime());
                if (forceWriteLog)
                {
                    SaveLogFileInDocuments();
                }
            }
        }
        #endregion

        #region Interface implementation

        /// <summary>
        /// The three provider callbacks only pass their data on to the matching events.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
            ProviderDisabled(this, new ProviderDisabledEventArgs(provider));                 
        }

        public void OnProviderEnabled(string provider) 
        {
            ProviderEnabled(this, new ProviderEnabledEventArgs(provider));
        }

        /// <summary>
        /// Forwards user-manager log lines under this class's tag. Callers add it around each call
        /// and remove it afterwards.
        /// </summary>
        private void Manager_LogIt(Galsarel.App.Common.cLogger.enLoggingType LoggingType, string Message)
        {
            TraceIt(_className, Message, LoggingType);
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
            StatusChanged(this, new StatusChangedEventArgs(provider, status, extras));
        }

        /// <summary>
        /// Saves the current app data on every notification, whatever its type or parameters.
        /// </summary>
        void OnNotifyApp(enNotifyApp NotifyAppType, ref Dictionary<string, Object> Params)
        {
            TraceIt("LocationService", "Save AppData", Galsarel.App.Common.cLogger.enLoggingType.Information);
            Settings.SaveAppData(cAppData.Instance);
        }

        #endregion

        #region LOGGING

        /// <summary>
        /// Ensures a trailing newline and formats the line as timestamp, type and message separated
        /// by tabs. The placeholders are swapped, so the type appears in the middle. It then
        /// appends under the list lock, first trimming the oldest entries once the cap is passed.
        /// </summary>
        static void LogInCache(Galsarel.App.Common.cLogger.enLoggingType loggingType, string message, string timeStamp)
        {
            try
            {
                if (String.IsNullOrEmpty(message))
                    return;

                if (!message[message.Length - 1].Equals('\n'))
                    message += "\n";

                string finalMessage = string.Format("[{0}]\t[{2}]\t{1}", timeStamp, message, loggingType.ToString());

                lock (_cachedLog)
                {
                    if (_cachedLog.Count > MAX_LOG_MESSAGES)
                    {
                        // Trimming before the add keeps the buffer at no more than 3001 lines.
                        _cachedLog.RemoveRange(0, LOG_MESSAGES_TO_REMOVE);
                    }
                    _cachedLog.Add(finalMessage);
                }
            }
            catch (Exception e)
            {
                // A failure is logged back into the cache with the same timestamp.
                LogInCache(Galsarel.App.Common.cLogger.enLoggingType.Error, "Exception while trying to log in cache! Exception message: " + e.Message, timeStamp);
            }
        }

        /// <summary>
        /// Writes the buffered log to the day's file through the platform's save service. The cache
        /// is cleared only when the save reports success, so a failed save keeps the lines for the
        /// next attempt. All errors are swallowed.
        /// </summary>
        static void SaveLogFileInDocuments()
        {
            string fileName = logFileName + DateTime.Now.Year.ToString("0000") + "_" + DateTime.Now.Month.ToString("00") + "_" + DateTime.Now.Day.ToString("00") + ".txt";

            try
            {
                // The buffer is read under its own lock. New lines added between this read and the
                // clear below are dropped when the cache is cleared.
                string logFileString = GetLogFileAsString();

                bool result = DependencyService.Get<ISaveAndLoad>().SaveTextInDocumentsFolder(fileName, logFileString, true);

                if (result)
                {

                    lock (_cachedLog)
                    {
                        _cachedLog.Clear();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Joins every buffered line into one string while holding the list lock. Errors are logged
        /// and then rethrown to the caller.
        /// </summary>
        public static string GetLogFileAsString()
        {
            string fileContent = string.Empty;
            try
            {
                lock (_cachedLog)
                {
                    foreach (string logMessage in _cachedLog)
                        fileContent += logMessage;
                }

            }
            catch (Exception e)
            {
                TraceIt(_className + ".GetLogFileAsString", "Exception while trying to retrieve cached log content", Galsarel.App.Common.cLogger.enLoggingType.Error, e);
                throw;
            }

            return fileContent;
        }
        #endregion

        /// <summary>
        /// TLS certificate check registered in OnStartJob. Any certificate with no policy errors
        /// passes. On a non-production portal, any error rejects the certificate at once. On
        /// production, the only error accepted is a name mismatch for one fixed certificate
        /// subject; every other error is rejected.
        /// </summary>
        private bool RemoteCertificateValidationCallback(object sender,
        System.Security.Cryptography.X509Certificates.X509Certificate certificate,
        System.Security.Cryptography.X509Certificates.X509Chain chain,
        System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (NotManagedFields.portal != Constants.enPortal.Production || sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            }

            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch && certificate.Subject == "CN=www.portal.example, OU=DSI, O=Sample Company, L=Sampletown, S=Sampletown, C=IT")
            {
                return true;
            }

            // In this chain loop, a self-signed certificate with UntrustedRoot status is passed
            // over. Any other status that is not NoError rejects the certificate.
            if ((sslPolicyErrors & (System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)) == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors && NotManagedFields.portal != Constants.enPortal.Production)
            {
                if (chain != null)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
                    {
                        if ((certificate.Subject == certificate.Issuer) && (status.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
                        {
                            continue;
                        }
                        else
                        {
                            if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                            {
                                TraceIt(_className + "RemoteCertificateValidationCallback", "Certificate from server is KO!", Galsarel.App.Common.cLogger.enLoggingType.Information);
                                return false;
                            }
                        }
                    }
                }
                return true;
            }

            if(NotManagedFields.portal == Constants.enPortal.Production)
            {
                TraceIt(_className + "RemoteCertificateValidationCallback", "Certificate from server is KO!, " + NotManagedFields.portal.ToString(), Galsarel.App.Common.cLogger.enLoggingType.Information);
                return false;
            }
            else
            {
                return true;
            }            
        }
        /// <summary>
        /// Selects the portal to use (from preferences in development builds) and sets the API urls and constants accordingly.
        /// </summary>
        public void LoadStatus()
        {
            try
            {                
                // The shared preferences are read only in a Dev build, to switch the portal.
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);

                string mh202_203;

                //to switch mh200-mh202-mh203
                if (Constants.enCompileModeType == Constants.enCompileMode.Dev)
                {
                    mh202_203 = Constants.enPortal.Stage.ToString();
                    // "np" marks an unset preference, and in that case the Stage default is kept.
                    string mh202_203Dev = prefs.GetString(Constants.Portal, "np");
                    if (!mh202_203Dev.Equals("np"))
                    {
                        mh202_203 = mh202_203Dev;
                    }
                }
                else
                {
                    mh202_203 = Constants.enPortal.Production.ToString();
                }

                // Sets the API URLs and constants for the chosen portal. The returned portal is
                // kept in NotManagedFields, which is what the certificate check reads.
                Constants.enPortal portal = Utils.SetApiUrlsAndConstants(mh202_203);

                NotManagedFields.portal = portal;

                //NOTA!!! Non mettere alcun AppData in questo metodo!!


                TraceIt(_className + "LoadStatus", "Status loaded correctly: " + mh202_203, Galsarel.App.Common.cLogger.enLoggingType.Information);
            }
            catch (Exception w)
            {
                TraceIt(_className + "LoadStatus", "Can't load saved status: ", Galsarel.App.Common.cLogger.enLoggingType.Error, w);
            }
        }
        #region Job

        /// <summary>
        /// Returns true at once so the job stays open while the work runs on the pool. The work
        /// must then end the job with JobFinished: at the end of the task, on the early exit, or in
        /// StartLocationUpdates on the first-run path, which sets jobHasFinished false so it is not
        /// ended twice here.
        /// </summary>
        public override bool OnStartJob(JobParameters @params)
        {
            Task.Run(async () =>
            {
                bool jobHasFinished = true;
                try
                {
                    mParams = @params;

                    // Settings are reloaded on every run, because the job can start in a fresh
                    // process where the singletons are empty.
                    cAppData.Instance.CopyData(Settings.LoadAppData());

                    //to allow the connection without ssl certificate (portal MH201 has self certificate!!!)
                    ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidationCallback;

                    // The user manager must be initialised before any REST call made later in this
                    // run.
                    lcUserManager.Init();
                    lcUserManager.LoggingLevel = Galsarel.App.Common.cLogger.enLoggingType.Information;
                    lcUserManager.NotifyApp += OnNotifyApp;

                    // Called from the pool thread inside the job, not from the service lifecycle.
                    base.OnCreate();

                    // Must run before the refresh below, so the REST calls and the certificate
                    // check use the chosen portal.
                    LoadStatus();
                    

                    TimeSpan diff7 = DateTime.Now - cAppData.Instance.LastLocDbUpdate;
                    // The plant list is rebuilt when it has never been saved, when a refresh is
                    // flagged, or when it is older than 59 minutes.
                    if (cAppData.Instance.PlantListLoc == null || cAppData.Instance.PlantListLocTBupdate || diff7.TotalMinutes > 59)
                    {
                        TraceIt("OnStartJob", String.Format("{0} min from last upd,forceDbUp={1}", diff7.Minutes, cAppData.Instance.PlantListLocTBupdate), Galsarel.App.Common.cLogger.enLoggingType.Information);
                        await CreatePlantsListLocState();
                    }

                    PlantListLoc = new Dictionary<int, object>();

                    // If no list was ever saved and the rebuild did not create one, this loop
                    // throws. The catch below then logs the error and the job is finished.
                    foreach (PlantListLocComposed plantListLocComposed in cAppData.Instance.PlantListLoc)
                    {
                        PlantListLoc.Add(plantListLocComposed.Id, plantListLocComposed.PlantListLoc);
                    }

                    //time between job and near to check calls
                    TimeSpan diff6 = DateTime.Now - cAppData.Instance.LastJob;
                    // The stamp is updated before the spacing check. Runs less than 14 minutes
                    // apart therefore keep skipping: for example, with runs every 10 minutes, each
                    // one measures 10 and ends early.
                    cAppData.Instance.LastJob = DateTime.Now;
                    cAppData.SaveAppData(cAppData.Instance);

                    TraceIt("OnStartJob", String.Format("Job is starting after {0} mins", diff6.Minutes), Galsarel.App.Common.cLogger.enLoggingType.Information);

                    // Missing credentials, or a run less than 14 minutes after the last one, end
                    // the job without touching location.
                    if (String.IsNullOrEmpty(cAppDataLogin.Instance.User) || String.IsNullOrEmpty(cAppDataLogin.Instance.Password) || diff6.TotalMinutes < 14)
                    {
                        //NO PASSWORD means no login
                        JobFinished(mParams, false);
                        return;
                    }

                    if (LocMgr == null)
                    {
                        TraceIt("OnStartJob", String.Format("Starting loc manager..."), Galsarel.App.Common.cLogger.enLoggingType.Information);
                        // Location is set up only on the first run in the process, because LocMgr
                        // is static. Later runs go through TimerElapsed instead.
                        LocMgr = Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService) as LocationManager;
                        geocoder = new Geocoder(this);

                        // Updates are requested only when at least one plant needs geolocation.
                        if (cAppData.Instance.PlantListLoc != null && cAppData.Instance.PlantListLoc.Any())
                        {
                            await Task.Run(() =>
                            {
                                jobHasFinished = false;
                                StartLocationUpdates(_locationForced);
                            });
                        }
                        else
                        {
                            TraceIt("OnStartJob", String.Format($"Skip Device geolocation req because not needed!"), Galsarel.App.Common.cLogger.enLoggingType.Information, null, true);
                            LocMgr.RemoveUpdates(this);
                        }
                    }
                    else
                    {
                        // Later runs use TimerElapsed's own throttling and accuracy logic. The job
                        // is then ended by the code below.
                        await TimerElapsed();
                    }

                }
                catch (Exception e)
                {
                    TraceIt("OnCreate", "Error starting the Service: ", Galsarel.App.Common.cLogger.enLoggingType.Error, e);
                }

                // Reached after an error too, so the job still ends when setup fails.
                if (jobHasFinished)
                {
                    JobFinished(mParams, false);
                }
            });

            return true;
        }

        /// <summary>
        /// Only flushes the log. Returning false tells the scheduler not to reschedule this stopped
        /// run.
        /// </summary>
        public override bool OnStopJob(JobParameters @params)
        {
            try
            {
                TraceIt("OnStopJob", "Location service job stopped", Galsarel.App.Common.cLogger.enLoggingType.Information);

                SaveLogFileInDocuments();
            }
            catch (Exception e)
            {
                TraceIt("OnStopJob", "Error ending the Job: ", Galsarel.App.Common.cLogger.enLoggingType.Error, e);
            }

            return false;
        }

        #endregion
    }
}
