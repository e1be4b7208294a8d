/*
 * Runs as a scheduled background job that tracks the phone's position and reports to a server when
 * this device leaves or re-enters the radius around each heating plant it is enabled for. Each job
 * run reloads the persisted app data, picks the portal, and rate-limits itself. On the first run
 * in the process it starts location updates; later runs re-arm them and alternate between coarse
 * and fine accuracy. Location callbacks arrive on a dedicated looper thread and are throttled and
 * filtered by accuracy. Each accepted fix is compared with every plant, and crossings are sent
 * over REST with re-login and timed retries. Log lines gather in a shared static cache that is
 * flushed to a dated text file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Preferences;
using Galsarel.App.Common;
using Galsarel.App.Common.Helpers;
using Galsarel.App.Common.Thermostat;
using Xamarin.Forms;

using Constants = Galsarel.App.Common.Thermostat.Constants;
using Utils = Galsarel.App.Common.Thermostat.Utils;

using Galsarel.App.UserManager;
using Galsarel.App.LibPages;
using System.Net;
using Firebase.JobDispatcher;
using RESTsrv.Client;

namespace it.calravia.thermostat
{

    [Service(Name = "it.calravia.thermostat.locationServiceOldTv", Exported = false)]
    [IntentFilter(new string[] { "com.firebase.jobdispatcher.ACTION_EXECUTE" })]
    public class locationServiceOldTv : JobService, ILocationListener, ILocationService
    {
        // Used as the sender tag for log lines coming from the user manager and from the
        // certificate and status helpers.
        private static string _className = "LocationService";
        // Prefix of the daily log file; SaveLogFileInDocuments appends the date as year_month_day
        // and ".txt".
        private static string logFileName = "Galsarel_Thermostat_LocSrvLog";
        // In-memory log buffer shared by every instance and thread; every access locks on the list
        // itself, and it is emptied only after a successful write to the file.
        private static List<string> _cachedLog = new List<string>();
        // An event that clients can use to be notified whenever the service begins sending updated locations.
        public event EventHandler<LocationChangedEventArgs> LocationChanged = delegate { };
        // Created on the first job run that starts the location manager; no method shown here
        // reads it.
        public Geocoder geocoder;
        private int countPlant = 0;
        // Static so that the accuracy mode outlives a single job run: TimerElapsed toggles it, and
        // OnLocationChanged clears it after one accepted fine fix.
        private static bool _locationForced = false;
        // Serializes OnLocationChanged so only one fix is processed at a time, which keeps the
        // three-minute throttle on LastLocation consistent.
        private static readonly object Locker = new object();

        // Set while ReTrySendOutThresholdA owns the retry loop; checkPositionAndAlert clears it to
        // end that loop and hand over to the B loop.
        private bool reTrySendOutThA = false;
        // Counterpart of reTrySendOutThA for ReTrySendOutThresholdB, so the two loops take turns
        // on each new send failure.
        private bool reTrySendOutThB = false;
        // When the cache holds more than this many lines, the oldest LOG_MESSAGES_TO_REMOVE lines
        // are dropped before the next one is added.
        private const int MAX_LOG_MESSAGES = 3000;
        private const int LOG_MESSAGES_TO_REMOVE = 1500;

        // Besides its name, this value is also used as the 10000 ms wait limit for position
        // processing in OnLocationChanged.
        public const int SERVICE_RUNNING_NOTIFICATION_ID = 10000;

        // Static, so it survives between job runs in the same process; OnStartJob treats null as
        // the first run and then calls TimerElapsed instead of doing the initial setup.
        protected static LocationManager LocMgr;

        // Thread whose looper receives location callbacks; each new request replaces it, and the
        // old one is quit only after the new request is registered.
        private static HandlerThread _locThread;

        // An event that clients can use to be notified whenever the provider is disabled.
        public event EventHandler<ProviderDisabledEventArgs> ProviderDisabled = delegate { };

        // An event that clients can use to be notified whenever the provider is enabled.
        public event EventHandler<ProviderEnabledEventArgs> ProviderEnabled = delegate { };

        // An event that clients can use to be notified whenever the status changes.
        public event EventHandler<StatusChangedEventArgs> StatusChanged = delegate { };

        // Name of this phone, refreshed from app data in CreatePlantsListLocState and matched
        // against each plant's device list.
        private string thisDevName = "Unknown device";

        // Plant id mapped to a boxed PlantListLoc entry; rebuilt from persisted data at job start
        // and again from the server in CreatePlantsListLocState.
        private Dictionary<int, Object> PlantListLoc;

        // Parameters of the current job run, kept for the JobFinished calls made later from
        // StartLocationUpdates.
        private IJobParameters mParams;


        // Client for the REST calls (login, plant and device lookup, in/out reports); it is
        // initialised once per job start.
        internal cUserManager lcUserManager = new cUserManager();
        public locationServiceOldTv() : base()
        {
        }

        //IJobService.OnStartJob
        public override bool OnStartJob(IJobParameters jobParameters)
        {
            // All work runs on a pool task; the method itself returns right away, and completion
            // is signalled through JobFinished.
            Task.Run(async () => {
                // Stays true unless location updates are started, because StartLocationUpdates
                // then calls JobFinished itself.
                bool jobHasFinished = true;
                try
                {
                    mParams = jobParameters;

                    // Reloads persisted settings into the shared singleton so this run sees the
                    // values saved by the app and by earlier runs.
                    cAppData.Instance.CopyData(Galsarel.App.Thermostat.Settings.LoadAppData());
                    // Setting server mode before LoadStatus means LoadStatus always picks the
                    // Production portal on this path.
                    Constants.enCompileModeType = Constants.enCompileMode.SERVER_MODE;

                    // Adds the validation callback to the process-wide ServicePointManager, so it
                    // applies to every HTTPS request made through it from then on.
                    ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidationCallback;
                    lcUserManager.Init();
                    lcUserManager.LoggingLevel = cLogger.enLoggingType.INFORMATION;
                    lcUserManager.NotifyApp += OnNotifyApp;
                    base.OnCreate();

                    LoadStatus();

                    // Rebuilds the per-instance dictionary from the persisted composed list, so a
                    // new service instance still knows each plant's last in/out state.
                    PlantListLoc = new Dictionary<int, Object>();
                    foreach (PlantListLocComposed lastComposedLoc in Galsarel.App.Common.cAppData.Instance.PlantListLoc)
                    {
                        PlantListLoc.Add(lastComposedLoc.Id, lastComposedLoc.PlantListLoc);
                    }
                    // Time since the previous run. The new stamp is saved even when this run is
                    // skipped, so the gap is always measured from the most recent start.
                    TimeSpan from_lastJob = DateTime.Now - cAppData.Instance.LastJob;
                    cAppData.Instance.LastJob = DateTime.Now;
                    Galsarel.App.Common.cAppData.SaveAppData(Galsarel.App.Common.cAppData.Instance);
                    TraceIt("OnStartJob", string.Format("Job is starting after {0} mins", from_lastJob.Minutes), cLogger.enLoggingType.INFORMATION);
                    // Skips the run when credentials are missing or fewer than 13 minutes have
                    // passed. For example, a previous start 10 minutes ago gives TotalMinutes 10,
                    // so the run finishes at once.
                    if (string.IsNullOrEmpty(cAppDataLogin.Instance.User) || string.IsNullOrEmpty(cAppDataLogin.Instance.Password) ||
                        from_lastJob.TotalMinutes < 13)

                    {
                        if ((int)Build.VERSION.SdkInt > 20)
                        {
                            JobFinished(mParams, false);// Signal that the job has completed.
                        }

                        return;
                    }


                    // A null static manager means no location request was made yet in this
                    // process, so this run does the initial setup. Otherwise it goes through
                    // TimerElapsed, which re-requests updates.
                    if (LocMgr == null)
                    {
                        TraceIt("OnStartJob", string.Format("Starting loc manager..."), cLogger.enLoggingType.INFORMATION);
                        LocMgr = Android.App.Application.Context.GetSystemService("location") as LocationManager;

                        geocoder = new Geocoder(this);
                        // An empty persisted list is fetched from the server first, because
                        // location updates are only requested when at least one plant is known.
                        if (Galsarel.App.Common.cAppData.Instance.PlantListLoc == null || Galsarel.App.Common.cAppData.Instance.PlantListLoc.Count == 0)
                        {
                            TraceIt("OnStartJob", string.Format("Plant list is empty, now updating"), cLogger.enLoggingType.INFORMATION);
                            await CreatePlantsListLocState();
                        }
                        if (Galsarel.App.Common.cAppData.Instance.PlantListLoc != null && Galsarel.App.Common.cAppData.Instance.PlantListLoc.Any())
                        {
                            // jobHasFinished is cleared before the request, so the final block
                            // does not call JobFinished a second time after StartLocationUpdates
                            // has already called it.
                            await Task.Run(() => {
                                jobHasFinished = false;
                                StartLocationUpdates(_locationForced);
                            });
                        }
                        else
                        {
                            TraceIt("OnStartJob", string.Format("No location is needed because no plant is present"), cLogger.enLoggingType.INFORMATION);
                        }
                    }
                    else
                    {
                        await TimerElapsed();
                    }
                }
                catch (Exception ex)
                {
                    TraceIt("OnCreate", "Error starting the Service: ", cLogger.enLoggingType.ERROR, ex);
                }

                // JobFinished is only called on SDK levels above 20, the same guard used for the
                // early exit.
                if (jobHasFinished && (int)Build.VERSION.SdkInt > 20)
                {
                    JobFinished(mParams, false);// Signal that the job has completed.
                }
            });
            ;

            return false;
        }

        //IJobService.OnStop
        public override bool OnStopJob(IJobParameters jobParameters)
        {
            // Flushes the cached log so nothing buffered is lost when the scheduler stops the job.
            try
            {
                TraceIt("OnStopJob", "Location service job stopped", cLogger.enLoggingType.INFORMATION);
                SaveLogFileInDocuments();
            }
            catch (Exception ex)
            {
                TraceIt("OnStopJob", "Error ending the Job: ", cLogger.enLoggingType.ERROR, ex);
            }
            return false;
        }

        // Re-arms location updates on later job runs: it throttles itself, chooses the accuracy
        // mode, refreshes plant data when stale and registers a new request.
        private async Task TimerElapsed()
        {
            try
            {
                TraceIt("TimerElapsed", string.Format("Time is over for the getLocation, check.."), cLogger.enLoggingType.INFORMATION);
                try
                {
                    // Casting TotalMinutes to int truncates, so 2.9 minutes counts as 2 and the
                    // run is skipped; only a gap of three full minutes goes on.
                    var lastLocTimer = DateTime.Now - Galsarel.App.Common.cAppData.Instance.LastLocationTimerElapsed;
                    if ((int)lastLocTimer.TotalMinutes < 3)
                    {
                        TraceIt("TimerElapsed", string.Format("{0}m from last request {1}, skip!", lastLocTimer.TotalMinutes, Galsarel.App.Common.cAppData.Instance.LastLocationTimerElapsed), cLogger.enLoggingType.INFORMATION);
                        return;
                    }
                    Galsarel.App.Common.cAppData.Instance.LastLocationTimerElapsed = DateTime.Now;

                    var last_loc = DateTime.Now - Galsarel.App.Common.cAppData.Instance.LastLocation;
                    TraceIt("TimerElapsed", string.Format("{0}m from last {1}", last_loc.TotalMinutes, Galsarel.App.Common.cAppData.Instance.LastLocation), cLogger.enLoggingType.INFORMATION);
                    // If no fix has been accepted for more than 15 minutes, the mode flips on each
                    // run. For example, with 20 minutes and coarse mode it becomes fine; if still
                    // no fix by the next run, it flips back to coarse. A recent fix always resets
                    // it to coarse.
                    if ((int)last_loc.TotalMinutes > 15)
                    {
                        TraceIt("TimerElapsed", string.Format("More than 15,last {0} localforced", _locationForced), cLogger.enLoggingType.INFORMATION);
                        _locationForced = !_locationForced;
                    }
                    else
                    {
                        _locationForced = false;
                    }
                }
                catch (Exception ex1)
                {
                    TraceIt("TimerElapsed", string.Format("Error: "), cLogger.enLoggingType.ERROR, ex1);
                    // If the timing check throws, the next request asks for fine accuracy.
                    _locationForced = true;
                }

                try
                {
                    // Drops the current registration so the request below replaces it instead of
                    // adding a second listener.
                    LocMgr.RemoveUpdates(this);
                }
                catch (Exception e2)
                {
                    TraceIt("TimerElapsed", string.Format("Error removing lockmgrUpdates: "), cLogger.enLoggingType.ERROR, e2);
                }

                // The plant list is refetched when an update was flagged or when more than 59
                // whole minutes have passed since the last fetch.
                TimeSpan last_dbupdate = DateTime.Now - Galsarel.App.Common.cAppData.Instance.LastLocDbUpdate;
                if (Galsarel.App.Common.cAppData.Instance.PlantListLocTBupdate || (int)last_dbupdate.TotalMinutes > 59)
                {
                    TraceIt("TimerElapsed", string.Format("{0} min from last upd,forceDbUp={1}", last_dbupdate.Minutes, cAppData.Instance.PlantListLocTBupdate), cLogger.enLoggingType.INFORMATION);
                    await CreatePlantsListLocState();
                }

                await Task.Run(() =>
                {
                    // Updates are requested only while at least one plant is tracked; otherwise
                    // the previous request stays removed.
                    if (Galsarel.App.Common.cAppData.Instance.PlantListLoc != null && Galsarel.App.Common.cAppData.Instance.PlantListLoc.Count > 0)
                    {
                        StartLocationUpdates(_locationForced);
                    }
                    else
                    {
                        TraceIt("TimerElapsed", string.Format("No location is needed from now"), cLogger.enLoggingType.INFORMATION);
                    }
                });
            }
            catch (Exception ex)
            {
                TraceIt("TimerElapsed", string.Format("Error: "), cLogger.enLoggingType.ERROR, ex);
            }
        }

        // Registers this service for location updates. forceAccuracy chooses fine accuracy with
        // high power instead of coarse accuracy with medium power.
        public void StartLocationUpdates(bool forceAccuracy = false)
        {

            try
            {
                Criteria criteria = new Criteria() { Accuracy = Accuracy.Coarse, PowerRequirement = Power.Medium };
                if (forceAccuracy)
                {
                    criteria.Accuracy = Accuracy.Fine;
                    criteria.PowerRequirement = Power.High;
                }
                // Passing true asks only among enabled providers for the best match to the
                // criteria.
                string provider = LocMgr.GetBestProvider(criteria, true);
                TraceIt("StartLocationUpdates", string.Format("Ask for location updates with {0} forced accuracy and {1} provider", forceAccuracy, provider), cLogger.enLoggingType.INFORMATION);
                SaveLogFileInDocuments();
                HandlerThread previousThread = _locThread;
                // A fresh handler thread is started for each request, and its looper delivers the
                // callbacks, so they never run on the caller's thread.
                _locThread = new HandlerThread("locationServiceOldTv");
                _locThread.Start();
                // 10 * 60000 ms is a minimum of 10 minutes between updates; 500 is the minimum
                // movement in meters.
                LocMgr.RequestLocationUpdates(provider, 10 * 60000, 500, this, _locThread.Looper);
                // The previous looper is stopped only after the new request is in place.
                previousThread?.Quit();
                // Ends the job once updates are registered; delivery continues through the handler
                // thread.
                JobFinished(mParams, false);// Signal that the job has completed.
            }
            catch (Exception ex)
            {
                TraceIt("StartLocationUpdates", string.Format("Can't ask for location updates: "), cLogger.enLoggingType.ERROR, ex);
            }
        }

        // Handles each fix from the location manager; the lock keeps fixes from different looper
        // threads from being processed at the same time.
        public void OnLocationChanged(Location location)
        {
            lock (Locker)
            {
                try
                {
                    //check timeout from last
                    var last_from_lastLoc = DateTime.Now - cAppData.Instance.LastLocation;
                    // A fix is processed only if more than three minutes have passed since the
                    // last accepted one. For example, after one accepted at 10:00, a fix at 10:02
                    // is skipped and one at 10:04 is processed.
                    if (last_from_lastLoc.TotalMinutes > 3)
                    {
                        if (location.HasAccuracy)
                        {
                            // Android reports accuracy as a radius in meters, so only fixes within
                            // 1800 m are used.
                            if (location.Accuracy < 1800)
                            {
                                // The time is stamped and saved before processing, so fixes
                                // arriving during the slow network work fall inside the
                                // three-minute window and are dropped.
                                cAppData.Instance.LastLocation = DateTime.Now;
                                Galsarel.App.Common.cAppData.SaveAppData(Galsarel.App.Common.cAppData.Instance);

                                LocationChanged(this, new LocationChangedEventArgs(location));
                                // Runs the async position check on the pool and blocks this looper
                                // thread until it signals or until 10000 ms pass, whichever comes
                                // first.
                                System.Threading.ManualResetEvent mre = new System.Threading.ManualResetEvent(false);
                                var que = Task.Run(async () => {
                                    await checkPositionAndAlert(location);
                                    mre.Set();
                                });
                                mre.WaitOne(SERVICE_RUNNING_NOTIFICATION_ID);

                                // A fine-accuracy request is used for one accepted fix only; the
                                // request is then replaced by a coarse one on another task so the
                                // lock can be released.
                                if (_locationForced)
                                {
                                    _locationForced = false;
                                    LocMgr.RemoveUpdates(this);

                                    Task.Run(() =>
                                    {
                                        if (Galsarel.App.Common.cAppData.Instance.PlantListLoc != null && Galsarel.App.Common.cAppData.Instance.PlantListLoc.Any())
                                        {
                                            StartLocationUpdates(_locationForced);
                                        }
                                        else
                                        {
                                            TraceIt("OnLocationChanged", string.Format("No location is needed from now"), cLogger.enLoggingType.INFORMATION);
                                        }
                                    });
                                }
                            }
                            else
                            {
                                TraceIt("checkPositionAndAlert", string.Format("Accuracy is not enough ({0}) so we skip position management for position lat {1} - lon {2}!", location.Accuracy, location.Latitude, location.Longitude), cLogger.enLoggingType.INFORMATION);
                            }
                        }
                        else
                        {
                            TraceIt("checkPositionAndAlert", string.Format("Accuracy not known so we skip position management for position lat {0} - lon {1}!", location.Latitude, location.Longitude), cLogger.enLoggingType.INFORMATION);
                        }
                        TraceIt("checkPositionAndAlert", "Position managed End", cLogger.enLoggingType.INFORMATION);
                        SaveLogFileInDocuments();
                    }
                    else
                    {
                        TraceIt("OnLocationChanged", string.Format("Location received after {0} mins skipped", last_from_lastLoc.Minutes), cLogger.enLoggingType.INFORMATION);
                    }
                }
                catch (Exception ex)
                {
                    TraceIt("checkPositionAndAlert", string.Format("Position managed End with error!"), cLogger.enLoggingType.ERROR, ex);
                }
            }
        }

        // Compares a fix with every tracked plant and reports in/out crossings. It returns false
        // only when a report hits empty credentials or when an outer exception occurs, and true
        // otherwise.
        private async Task<bool> checkPositionAndAlert(Location currentLocation)
        {
            try
            {
                // A pending update flag or an empty list triggers a server refresh before the
                // distances are computed.
                if (cAppData.Instance.PlantListLocTBupdate ||
                    cAppData.Instance.PlantListLoc == null || cAppData.Instance.PlantListLoc.Count == 0)
                {
                    TraceIt("checkPositionAndAlert", string.Format("Plant list is empty or upd requested, now updating"), cLogger.enLoggingType.INFORMATION);
                    await CreatePlantsListLocState();
                }

                if (cAppData.Instance.PlantListLoc != null && !string.IsNullOrEmpty(cAppDataLogin.Instance.User))
                {
                    // Iterates the per-instance dictionary, which CreatePlantsListLocState
                    // rebuilds at the same time it updates the persisted list.
                    foreach (KeyValuePair<int, Object> pair in PlantListLoc)
                    {
                        try
                        {
                            Location loc2 = new Location("Destination") { Latitude = ((PlantListLoc)pair.Value).Latitude, Longitude = ((PlantListLoc)pair.Value).Longitude };
                            // Distance in meters from the fix to the plant's stored coordinates.
                            float distance = currentLocation.DistanceTo(loc2);
                            // If no plant in the gateway info has this id, Find returns null and
                            // the next line throws; the per-plant catch logs it and goes on to the
                            // next plant.
                            var plantActual = cAppData.Instance.PlantGatewaysInfo.Find(plant_ => plant_.ID == pair.Key);
                            ((PlantListLoc)pair.Value).LastDistance = distance;
                            plantActual.LastDistance = distance;
                            // The new distance is saved for every plant, so the app can show it
                            // even if no crossing is reported.
                            cAppData.SaveAppData(cAppData.Instance);
                            var speed = string.Empty;
                            if (currentLocation.HasSpeed)
                            {
                                speed = currentLocation.Speed.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }

                            // Only the plant selected in the app gets a live distance message over
                            // MessagingCenter.
                            if (cAppData.Instance.PlantID == pair.Key)
                            {
                                MessagingCenter.Send<string, string>("", Galsarel.App.LibPages.Enums.CommunicationMessage.ThermostatPlantDistance.ToString(), distance.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            }
                            TraceIt("checkPositionAndAlert", string.Format("Detected new position for device " + ((PlantListLoc)pair.Value).DeviceName + " With speed " + speed + " with lat " + currentLocation.Latitude.ToString() + " and lon " + currentLocation.Longitude.ToString() +
                                ", far " + distance.ToString() + " from plant " + ((PlantListLoc)pair.Value).PlantName + " with threshold of " + (((PlantListLoc)pair.Value).Threshold * 1000).ToString()) + " and lat " + ((PlantListLoc)pair.Value).Latitude.ToString() + " and lon " + ((PlantListLoc)pair.Value).Longitude.ToString(), cLogger.enLoggingType.INFORMATION);

                            if (((PlantListLoc)pair.Value).PlantGeolocEnable)
                            {
                                if (((PlantListLoc)pair.Value).DevGeolocEnable)
                                {
                                    // Threshold is multiplied by 1000 to compare it with meters.
                                    // For example, a threshold of 1.5 gives 1500 m, so a distance
                                    // of 1800 m counts as out.
                                    if (distance > ((PlantListLoc)pair.Value).Threshold * 1000)//distanza > threshold
                                    {
                                        // A report is sent only on a change of state: nothing is
                                        // sent while the device is already marked out.
                                        if (((PlantListLoc)pair.Value).DevGeolocatedOut == true)//era gia fuori
                                        {
                                        }
                                        else
                                        {
                                            NotifyChangeFlags((int)distance + " m (Out)", pair.Key);

                                            if (string.IsNullOrEmpty(cAppDataLogin.Instance.User) || string.IsNullOrEmpty(cAppDataLogin.Instance.Password))
                                            {
                                                TraceIt("checkPositionAndAlert", string.Format("Error sending threshold Rest! last valid user or last valid Password is empty" + pair.Key.ToString() + "-" + ((PlantListLoc)pair.Value).DeviceName + "-" + ((PlantListLoc)pair.Value).DevRegistrationId), cLogger.enLoggingType.ERROR);
                                                // Ends the whole check, including the remaining
                                                // plants, when credentials are missing.
                                                return false;
                                            }

                                            bool ok = await SendOutThresholdRest(pair.Key, ((PlantListLoc)pair.Value).DeviceName, ((PlantListLoc)pair.Value).DevRegistrationId, true, ((PlantListLoc)pair.Value).PlantName);
                                            if (!ok)
                                            {
                                                TraceIt("checkPositionAndAlert", string.Format("Error sending threshold Rest, will retry!"), cLogger.enLoggingType.ERROR);
                                                NotifyChangeFlags("can't send Out position,I will retry soon...", 0);

                                                // The retry loops take turns. If the A loop owned
                                                // the last retry, clearing its flag stops it after
                                                // its current attempt; after 30 s the B loop starts.
                                                // The reverse happens when B owned it, and with
                                                // neither flag set A starts at once.
                                                if (reTrySendOutThA == true)
                                                {
                                                    reTrySendOutThA = false;
                                                    await Task.Delay(30000);
                                                    await ReTrySendOutThresholdB(pair, true);
                                                }
                                                else
                                                {
                                                    if (reTrySendOutThB == true)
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

                                                // After a failed report, the loop goes on to the
                                                // next plant; the stored in/out state is only
                                                // refreshed through a successful send.
                                                continue;
                                            }
                                        }
                                    }
                                    else //distanza < threshold
                                    {
                                        // An "in" report is sent only when the device was marked
                                        // out and is now within the threshold, so a distance
                                        // exactly equal to the threshold counts as in.
                                        if (((PlantListLoc)pair.Value).DevGeolocatedOut == true)//era fuori
                                        {
                                            NotifyChangeFlags((int)distance + " m (In)", pair.Key);

                                            bool ok = await SendOutThresholdRest(pair.Key, ((PlantListLoc)pair.Value).DeviceName, ((PlantListLoc)pair.Value).DevRegistrationId, false, ((PlantListLoc)pair.Value).PlantName);
                                            if (!ok)
                                            {
                                                TraceIt("checkPositionAndAlert", string.Format("Error sending threshold Rest!" + pair.Key.ToString() + "-" + ((PlantListLoc)pair.Value).DeviceName + "-" + ((PlantListLoc)pair.Value).DevRegistrationId), cLogger.enLoggingType.ERROR);

                                                if (reTrySendOutThA == true)
                                                {
                                                    reTrySendOutThA = false;
                                                    await Task.Delay(30000);
                                                    await ReTrySendOutThresholdB(pair, false);
                                                }
                                                else
                                                {
                                                    if (reTrySendOutThB == true)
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

                                                continue;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    TraceIt("checkPositionAndAlert", string.Format("Skip Device alert because not enabled for Geolocalization!"), cLogger.enLoggingType.INFORMATION);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            TraceIt("checkPositionAndAlert", "Error checking location postiion: ", cLogger.enLoggingType.ERROR, ex);
                        }
                    }
                }
                else
                {
                    TraceIt("checkPositionAndAlert", string.Format("Skip Device alert because PlantListLoc or User is null!"), cLogger.enLoggingType.INFORMATION);
                }

                return true;
            }
            catch (Exception ex)
            {
                TraceIt("checkPositionAndAlert", string.Format("Error while managing new position: "), cLogger.enLoggingType.ERROR, ex);
                return false;
            }
        }

        // Resends one crossing up to four times, waiting 30 s after each failed send. It stops
        // early on success or when another failure clears reTrySendOutThA; the flag stays set
        // after the loop ends.
        private async Task ReTrySendOutThresholdA(KeyValuePair<int, Object> pair, bool isOutStatus)
        {
            reTrySendOutThA = true;
            int retries = 0;
            do
            {
                try
                {
                    var resRetryA = await SendOutThresholdRest(pair.Key, ((PlantListLoc)pair.Value).DeviceName, ((PlantListLoc)pair.Value).DevRegistrationId, isOutStatus, ((PlantListLoc)pair.Value).PlantName);
                    if (resRetryA == true)
                    {

                        break;
                    }
                    TraceIt("checkPositionAndAlert", string.Format("Error sending threshold Rest for plant " + ((PlantListLoc)pair.Value).PlantName + " , wait and retry..."), cLogger.enLoggingType.ERROR);
                    await Task.Delay(30000);
                }
                catch (Exception ex)
                {
                    // An exception skips the 30 s wait but still counts as an attempt.
                    TraceIt("reTrySendOutThresholdA", string.Format("Error while sending threshold: "), cLogger.enLoggingType.ERROR, ex);
                }
                retries += 1;
            } while (reTrySendOutThA == true && retries < 4);

        }

        // Same loop as ReTrySendOutThresholdA but owned by reTrySendOutThB, so a new failure can
        // stop one loop while the other starts.
        private async Task ReTrySendOutThresholdB(KeyValuePair<int, Object> pair, bool isOutStatus)
        {
            reTrySendOutThB = true;
            int retries = 0;
            do
            {
                try
                {
                    var resRetryB = await SendOutThresholdRest(pair.Key, ((PlantListLoc)pair.Value).DeviceName, ((PlantListLoc)pair.Value).DevRegistrationId, isOutStatus, ((PlantListLoc)pair.Value).PlantName);
                    if (resRetryB == true)
                    {

                        break;
                    }
                    TraceIt("checkPositionAndAlert", string.Format("Error sending threshold Rest for plant " + ((PlantListLoc)pair.Value).PlantName + " , wait and retry..."), cLogger.enLoggingType.ERROR);
                    await Task.Delay(30000);
                }
                catch (Exception ex)
                {
                    TraceIt("reTrySendOutThresholdB", string.Format("Error while sending threshold: "), cLogger.enLoggingType.ERROR, ex);
                }
                retries += 1;
            } while (reTrySendOutThB == true && retries < 4);
        }

        // Sends one in/out report with a single re-login on Unauthorized, then reloads plant data
        // to check what the server stored. It returns true for any Ok reply, even if the reloaded
        // state differs from what was sent.
        private async Task<bool> SendOutThresholdRest(int plantId, string deviceName, string devRegistrationId, bool isOutStatus, string plantName)
        {
            bool result = false;
            try
            {
                if (!string.IsNullOrEmpty(cAppDataLogin.Instance.User) && !string.IsNullOrEmpty(cAppDataLogin.Instance.Password))
                {
                    cSendOutThresholdResult.enResultCode sendRest = await SendOutThresholdRest(plantId, deviceName, devRegistrationId, isOutStatus);
                    if (sendRest == cSendOutThresholdResult.enResultCode.Unauthourized)
                    {
                        bool ok = await TryLogin(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password);
                        if (ok == true)
                        {
                            // Only one resend is made after a successful login; a second
                            // Unauthorized is treated as a plain miss.
                            sendRest = await SendOutThresholdRest(plantId, deviceName, devRegistrationId, isOutStatus);
                        }
                        else
                        {
                            TraceIt("sendOutThresholdRest", "InOut rest for plant " + plantName + " has missed: can't login!", cLogger.enLoggingType.ERROR);
                        }
                    }
                    if (sendRest == cSendOutThresholdResult.enResultCode.Ok)
                    {
                        // The flag forces the refresh below to refetch, so DevGeolocatedOut
                        // matches the state the server now holds.
                        cAppData.Instance.PlantListLocTBupdate = true;
                        await CreatePlantsListLocState();
                        // The device is looked up by name in the freshly loaded gateway info;
                        // InOut is stored as "0" or "1" and compared with the requested state.
                        var devActual = cAppData.Instance.PlantGatewaysInfo.Find(plant => plant.ID == plantId).Devices
                            .Find(dev => dev.DeviceName == deviceName);
                        if (Convert.ToBoolean(int.Parse(devActual.InOut)) != isOutStatus)
                        {
                            TraceIt("sendOutThresholdRest", "InOut rest for plant " + plantName + " has missed: the MhPortal has not saved correctly!", cLogger.enLoggingType.INFORMATION);
                        }
                        else
                        {
                            TraceIt("sendOutThresholdRest", "InOut rest for plant " + plantName + " has sended and checked correctly, isOut=" + isOutStatus.ToString(), cLogger.enLoggingType.INFORMATION);
                        }
                        result = true;
                    }
                    else
                    {
                        TraceIt("sendOutThresholdRest", "InOut rest for plant " + plantName + " has missed!", cLogger.enLoggingType.INFORMATION);
                    }
                }
                else
                {
                    TraceIt("sendOutThresholdRest", "InOut rest for plant " + plantName + " has missed: empty login or pwd!", cLogger.enLoggingType.ERROR);
                }
            }
            catch (Exception ex)
            {
                TraceIt("sendOutThresholdRest", "Error sending rest for plant " + plantName + " for geoLocation in/out: ", cLogger.enLoggingType.ERROR, ex);
            }
            return result;
        }

        // Thin wrapper that passes the report to the user manager and returns its result code
        // unchanged.
        public async Task<cSendOutThresholdResult.enResultCode> SendOutThresholdRest(int plantId, string deviceName, string devRegistrationId, bool isOutStatus)
        {
            cSendOutThresholdResult.enResultCode res = await lcUserManager.SendOutThresholdRest(plantId, deviceName, devRegistrationId, isOutStatus);
            return res;
        }

        // Fetches plants and devices into the shared app data through the user manager, with its
        // log output routed into this service's cache. Without connectivity it returns
        // ServiceUnavailable and makes no call.
        public async Task<cGetPlantsDevicesGeolcalizedDataResult.enResultCode> GetPlantsDevices()
        {
            cGetPlantsDevicesGeolcalizedDataResult.enResultCode GetPlantDevicesDataRes = cGetPlantsDevicesGeolcalizedDataResult.enResultCode.ServiceUnavailable;
            if (await Xamarin.Forms.DependencyService.Get<CheckConnectivity.cCheckConnectivity>().CheckConnection())
            {
                lcUserManager.LogIt += Manager_LogIt;
                var resultGetPlantDevicesData = await lcUserManager.GetPlantsDevices();
                GetPlantDevicesDataRes = resultGetPlantDevicesData;
                lcUserManager.LogIt -= Manager_LogIt;
            }

            return GetPlantDevicesDataRes;
        }

        // Logs in with the stored credentials. On Unauthorized or InvalidPassword it erases both
        // stored passwords and saves that, so later runs stop at their empty-credential checks
        // until the app stores a password again.
        public async Task<bool> TryLogin(string user, string password)
        {
            // The log handler is removed on the normal path and in the catch, so each call leaves
            // no subscription behind.
            lcUserManager.LogIt += Manager_LogIt;
            try
            {
                var resultLogin = await lcUserManager.SendLoginRest(user, password, false, true);
                lcUserManager.LogIt -= Manager_LogIt;
                switch (resultLogin.ResultCode)
                {
                    case cLoginResult.enResultCode.OK:
                        return true;

                    case cLoginResult.enResultCode.Unauthorized:
                    case cLoginResult.enResultCode.InvalidPassword:
                        Galsarel.App.Common.cAppDataLogin.Instance.LastValidPassword = string.Empty;
                        Galsarel.App.Common.cAppDataLogin.Instance.Password = string.Empty;
                        cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                        TraceIt("TryLogin", "Error on login (" + resultLogin.ResultCode.ToString() + "),clean password", cLogger.enLoggingType.INFORMATION);
                        break;
                }
                return false;
            }
            catch (Exception ex)
            {
                lcUserManager.LogIt -= Manager_LogIt;
                TraceIt("TryLogin", "Error on login: ", cLogger.enLoggingType.ERROR, ex);
            }
            return false;
        }

        // Reloads settings and login from storage, fetches plants from the server (logging in once
        // more on Unauthorized), and rebuilds the plant list for this device. It returns false
        // only on an exception, so a failed fetch still returns true.
        public async Task<bool> CreatePlantsListLocState()
        {
            try
            {
                Galsarel.App.Common.cAppData.Instance.CopyData(Galsarel.App.Thermostat.Settings.LoadAppData());
                Galsarel.App.Common.cAppDataLogin.Instance.CopyData(Galsarel.App.Thermostat.Login.LoadAppDataLogin());

                // Stamped before the fetch, so a failed attempt still delays the hourly refresh in
                // TimerElapsed.
                cAppData.Instance.LastLocDbUpdate = DateTime.Now;
                thisDevName = Galsarel.App.Common.cAppData.Instance.CurrentDeviceName;
                if (!string.IsNullOrEmpty(cAppDataLogin.Instance.User) && !string.IsNullOrEmpty(cAppDataLogin.Instance.Password))
                {
                    cGetPlantsDevicesGeolcalizedDataResult.enResultCode retrievePlantsDevicesRes = await GetPlantsDevices();
                    TraceIt("CreatePlantsListLocState", string.Format("GetPlantsDevices Result: {0}", retrievePlantsDevicesRes), cLogger.enLoggingType.INFORMATION);
                    if (retrievePlantsDevicesRes == cGetPlantsDevicesGeolcalizedDataResult.enResultCode.Unauthourized)
                    {
                        bool ok = await TryLogin(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password);
                        if (ok == true)
                        {
                            retrievePlantsDevicesRes = await GetPlantsDevices();
                        }
                    }
                    if (retrievePlantsDevicesRes == cGetPlantsDevicesGeolcalizedDataResult.enResultCode.OK)
                    {
                        PlantListLoc = new Dictionary<int, Object>();
                        foreach (PlantGWsInfo plantCandidate in Galsarel.App.Common.cAppData.Instance.PlantGatewaysInfo)
                        {
                            try
                            {
                                bool found = false;
                                // Placeholder values that are replaced whenever a matching device
                                // is found; when none matches, the plant is skipped and the
                                // placeholder is never used.
                                DEVsInfo savedDevice = new DEVsInfo(thisDevName, "DefaultDescription", "DefaultRegId", "1", "0", "2", "", 0f);
                                if (plantCandidate.Devices != null)
                                {
                                    foreach (DEVsInfo dev in plantCandidate.Devices)
                                    {
                                        // A device matches when its name equals this phone's name
                                        // and Enable parses to a non-zero int; if several match,
                                        // the last one wins.
                                        if ((dev.DeviceName.Equals(thisDevName) && ((int.TryParse(dev.Enable, out int result) && Convert.ToBoolean(result)))))
                                        {
                                            TraceIt("CreatePlantsListLocState", "Found Device " + dev.DeviceName + " " + dev.Enable, cLogger.enLoggingType.INFORMATION);
                                            savedDevice = dev;
                                            found = true;
                                        }
                                    }
                                }
                                if (found)
                                {
                                    // Each entry stores the plant's position, its enable flag, the
                                    // threshold, the device's in/out state and the last distance,
                                    // together with the app's stored push token.
                                    PlantListLoc.Add(plantCandidate.ID, new PlantListLoc((float)plantCandidate.Lat, (float)plantCandidate.Lng, Convert.ToBoolean(plantCandidate.GeolocEnable), plantCandidate.Threshold,
                                    Convert.ToBoolean(int.Parse(savedDevice.InOut)), savedDevice.DeviceName, cAppData.Instance.StorePushToken, Convert.ToBoolean(int.Parse(savedDevice.Enable)), plantCandidate.Name, savedDevice.LastDistance));
                                }
                                else
                                {
                                    TraceIt("CreatePlantsListLocState", "Error creating the plant list locations: can't find Device " + thisDevName, cLogger.enLoggingType.ERROR);
                                }
                            }
                            catch (Exception ex)
                            {
                                TraceIt("CreatePlantsListLocState", "Error creating the plant list locations: ", cLogger.enLoggingType.ERROR, ex);
                            }
                        }
                        // The dictionary is mirrored into a list of composed records, because that
                        // is the form saved in app data and read back at job start.
                        var pL = new List<PlantListLocComposed>();
                        foreach (KeyValuePair<int, Object> item in PlantListLoc)
                        {
                            pL.Add(new PlantListLocComposed(item.Key, (PlantListLoc)item.Value));
                        }
                        cAppData.Instance.PlantListLoc = pL;
                        // The update request is cleared only after a successful fetch, so a failed
                        // one is retried on the next check.
                        cAppData.Instance.PlantListLocTBupdate = false;
                        Galsarel.App.Common.cAppData.SaveAppData(Galsarel.App.Common.cAppData.Instance);
                        countPlant = Galsarel.App.Common.cAppData.Instance.PlantListLoc.Count;
                    }
                    else
                    {
                        TraceIt("CreatePlantsListLocState", "Skip Device alert because can't retrieve plantDevices data!", cLogger.enLoggingType.ERROR);
                    }
                }
                else
                {
                    TraceIt("CreatePlantsListLocState", "Skip Device alert because user or pwd is empty!", cLogger.enLoggingType.ERROR);
                }
                return true;
            }
            catch (Exception ex)
            {
                TraceIt("CreatePlantsListLocState", "Error creating the plant list locations: ", cLogger.enLoggingType.ERROR, ex);
                return false;
            }
        }

        // Always returns true; ids from 1 to 4 return before anything else is evaluated.
        private bool NotifyChangeFlags(string distance, int notificationID = 0)
        {
            if (notificationID != 0 && notificationID <= 4)
                return true;
            bool canNotify = false;
            if (canNotify == true)
            {
                var plantActual = cAppData.Instance.PlantGatewaysInfo.Find(plant => plant.ID == notificationID);
                string err_code = "Warning: - " + notificationID.ToString() + " *debug*";
                string nameAndDist = distance;
                if (plantActual != null)
                {
                    err_code = "Plant: " + plantActual.Name + " - " + notificationID.ToString() + " *debug*";
                    nameAndDist = "Distance:" + distance;
                }
                Dictionary<string, object> parameterSet = new Dictionary<string, object>();
                parameterSet.Add(Constants.LocalTitle, err_code);
                parameterSet.Add("StringMessage", nameAndDist);
                parameterSet.Add("error_code", notificationID.ToString());
                MainActivity.AskLocalMessage(parameterSet);
            }
            return true;
        }

        // Writes one line to the log cache. With an exception, its message and the inner
        // exception's message are added and the cache is flushed to file at once; other lines stay
        // buffered until the next flush.
        private static void TraceIt(string sender, string message, cLogger.enLoggingType loggingType, Exception e = null)
        {
            if (e != null)
            {
                message = message + ". Message:" + e.Message;
                if (e.InnerException != null)
                {
                    // Log Inner Exception when present
                    message = message + " InnerException: " + e.InnerException.Message;
                }

                LogInCache(loggingType, "[" + sender + "] " + message, Utils.GetCurrentTime());

                //The Exception will be logged ome here for not having in this situation a delay when waiting for same call to this method but with an un- handled Exception
                //For all the other calls the Log will be done in cache
                SaveLogFileInDocuments();
            }
            else
            {
                LogInCache(loggingType, "[" + sender + "] " + message, Utils.GetCurrentTime());
            }
        }

        public void OnProviderDisabled(string provider)
        {
            // The events start with empty delegates, so raising them with no subscribers does not
            // throw.
            ProviderDisabled(this, new ProviderDisabledEventArgs(provider));
        }

        public void OnProviderEnabled(string provider)
        {
            ProviderEnabled(this, new ProviderEnabledEventArgs(provider));
        }
        // Forwards user-manager log messages into this service's cache under the service's tag.
        void Manager_LogIt(cLogger.enLoggingType LoggingType, string Message)
        {
            TraceIt(_className, Message, LoggingType);
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
            StatusChanged(this, new StatusChangedEventArgs(provider, status, extras));
        }
        // Persists app data whenever the user manager raises a notification; the notification type
        // and parameters are not used.
        private void OnNotifyApp(Galsarel.App.Common.enNotifyApp NotifyAppType, ref Dictionary<string, object> Params)
        {
            Galsarel.App.Thermostat.Settings.SaveAppData(cAppData.Instance);
        }
        // Appends one formatted line to the shared cache: timestamp, level and message separated
        // by tabs, and always ending with a newline.
        private static void LogInCache(cLogger.enLoggingType loggingType, string message, string timeStamp)
        {
            try
            {
                if (String.IsNullOrEmpty(message))
                    return;

                if (message[message.Length - 1] != '\n')
                    message += "\n";

                var msg = String.Format("[{0}]\t[{2}]\t{1}", timeStamp, message, loggingType.ToString());
                lock (_cachedLog)
                {
                    // Trims in bulk instead of one line at a time. For example, at 3001 lines the
                    // oldest 1500 are removed, leaving 1501, and the new line makes 1502.
                    if (_cachedLog.Count > MAX_LOG_MESSAGES)
                    {
                        _cachedLog.RemoveRange(0, LOG_MESSAGES_TO_REMOVE);
                    }

                    _cachedLog.Add(msg);
                }
            }
            catch (Exception ex)
            {
                // Logging the failure calls this method again, so a failure that repeats on every
                // call would keep recursing.
                LogInCache(cLogger.enLoggingType.ERROR, "Exception while trying to log in cache! Exception message: " + ex.Message, timeStamp);
            }

        }

        // Writes the whole cache to a file named for today's date and empties the cache only if
        // the write succeeded, so lines from a failed write are kept for the next attempt. Errors
        // are swallowed so logging never breaks the caller.
        private static void SaveLogFileInDocuments()
        {
            var log_file_name = logFileName + DateTime.Now.Year.ToString("0000") + "_" +
                                DateTime.Now.Month.ToString("00") + "_" + DateTime.Now.Day.ToString("00") + ".txt";
            try
            {
                var fileLogToSave = GetLogFileAsString();
                bool WriteOk = DependencyService.Get<Galsarel.App.Common.ISaveAndLoad>().SaveTextInDocumentsFolder(log_file_name, fileLogToSave, true);
                if (WriteOk)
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
        // Joins the cached lines in order under the cache lock. On failure it logs the error and
        // rethrows, and SaveLogFileInDocuments swallows that exception.
        public static string GetLogFileAsString()
        {
            string fileLogToSave = string.Empty;
            try
            {
                lock (_cachedLog)
                {
                    foreach (string StrMessage in _cachedLog)
                    {
                        fileLogToSave += StrMessage;
                    }
                }
            }
            catch (Exception ex)
            {
                TraceIt(_className + ".GetLogFileAsString", "Exception while trying to retrieve cached log content", cLogger.enLoggingType.ERROR, ex);
                throw;
            }
            return fileLogToSave;
        }

        // For any portal other than Production, the result is simply whether the certificate had
        // no policy errors. For Production, a clean certificate is accepted, and so is a name
        // mismatch when the subject equals one fixed string; everything else is logged and
        // rejected.
        private bool RemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (NotManagedFields.portal != Constants.enPortal.Production)
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

           
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None) return true;

            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch && certificate.Subject == "CN=www.portal.example, OU=WEB, O=VENDOR LTD, L=Springfield, S=Springfield, C=XX") return true;

            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0 && NotManagedFields.portal != Constants.enPortal.Production)
            {
                if (chain != null)
                {
                    foreach (var status in chain.ChainStatus)
                    {
                        if (certificate.Subject == certificate.Issuer && status.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot) continue;
                        if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                        {
                            TraceIt(_className + "RemoteCertificateValidationCallback", "Certificate from server is KO!", cLogger.enLoggingType.INFORMATION);
                            return false;
                        }
                    }
                }

                return true;
            }
            if(NotManagedFields.portal != Constants.enPortal.Production)
                return true;


            TraceIt(_className + "RemoteCertificateValidationCallback", "Certificate from server is KO!, " + NotManagedFields.portal.ToString(), cLogger.enLoggingType.INFORMATION);
            return false;
        }

        // Chooses the portal and sets the API URLs through Utils, then stores the portal in
        // NotManagedFields, where the certificate callback reads it. Outside client mode this is
        // always Production; in client mode it is Stage unless a saved preference holds another
        // name, with "np" meaning none is saved.
        public void LoadStatus()
        {
            try
            {

                ISharedPreferences settings = PreferenceManager.GetDefaultSharedPreferences(this);

                string PortalName = Constants.enPortal.Production.ToString();
                if (Constants.enCompileModeType == Constants.enCompileMode.MH_CLIENT_MODE)
                {
                    PortalName = Constants.enPortal.Stage.ToString();
                    string varPortalName = settings.GetString(Constants.Portal, "np");
                    if (varPortalName != "np")
                    {
                        PortalName = varPortalName; ;
                    }
                }
                Constants.enPortal currentPortal = Utils.SetApiUrlsAndConstants(PortalName);
                NotManagedFields.portal = currentPortal;
                TraceIt(_className + "LoadStatus", "Status loaded correctly: " + PortalName, cLogger.enLoggingType.INFORMATION);
            }
            catch (Exception ex)
            {
                TraceIt(_className + "LoadStatus", "Can't load saved status: ", cLogger.enLoggingType.ERROR, ex);
            }
        }
    }

}
