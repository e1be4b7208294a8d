/*
 * Keeps a running clock for each gateway of the current plant and serves it to callers.
 * ThermostatTime is a lazily created singleton that mirrors the plant's gateways into
 * ThermostatTimeItem entries. It rebuilds that list when the plant, the user or the gateway info
 * changes. Each clock is set from the thermostat's own reported time when that is valid and a
 * connection exists, or otherwise from an NTP query shifted by the gateway's UTC offset. A
 * 10-second timer advances every clock between those updates.
 */
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Galsarel.App.Common.Thermostat.Constants;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Owns one gateway's clock. Construction starts a background internet-time fetch, so Now holds
    /// the default DateTime, moved only by timer ticks, until that fetch or a SetTime call lands.
    /// </summary>
    public class ThermostatTimeItem
    {
        public ThermostatTimeItem(GWsInfo gateway)
        {
            Gateway = gateway;
            // bootstrap the process
            SetInternetTime(false);
        }

        public GWsInfo Gateway { get; set; }
        private DateTime now;
        public DateTime Now
        {
            get { return now; }
            set
            {
                // Forward-only: an earlier value is ignored. For example, a report of 10:00 while
                // the clock shows 10:02 leaves it at 10:02.
                if (value>now)
                    now = value;

                // Only the trace is guarded here. The clock update above has already happened, so
                // a logging failure, such as a null Gateway, cannot undo it. LastNowTrace
                // throttles the trace through the Minutes component of the elapsed time.
                try
                {
                    if ((System.DateTime.Now - this.LastNowTrace).Minutes > 4)
                    {
                        cLogger.TraceIt("ThermostatTime", $"GwID {Gateway.ID} - '{Gateway.Name}' Timer Updated local thermostat time={now.ToString("s")}", cLogger.enLoggingType.Log, Utils.GetCurrentTime());
                        LastNowTrace = System.DateTime.Now;
                    }
                }
                catch (Exception ex)
                {
                    cLogger.TraceIt("ThermostatTime", "RefreshThermostatTime exception", cLogger.enLoggingType.Log, Utils.GetCurrentTime(), ex);
                }
            }
        }

        public DateTime LastNowTrace { get; set; }

        public bool RefreshFromInternet { get; set; }

        /// <summary>
        /// Picks the clock source in this order. First comes a pending internet refresh while MQTT
        /// is connected; this clears RefreshFromInternet, so it runs once. Next is the thermostat's
        /// own time, used if it is flagged valid, ts_Status parsed and a local or MQTT connection
        /// exists. Otherwise the time comes from an internet fetch.
        /// </summary>
        public void SetTime(string ts_Status, enValidity is_device_date_and_time_valid, bool localConnection, bool mqttConnection)
        {
            string Source = "None";
            bool setted = DateTimeOffset.TryParse(ts_Status, out DateTimeOffset remoteDateTime);
            if (setted)
            {
                // The offset is stored as TimeSpan text, such as "01:00:00", so SetInternetTime
                // can parse it back and shift NTP's UTC result to the thermostat's local time. It
                // is stored even when the reported time itself goes unused.
                Gateway.UTCOffset = remoteDateTime.Offset.ToString();
            }

            bool IsLocalTimeValid = is_device_date_and_time_valid == enValidity.Valid && setted;
            if (mqttConnection && RefreshFromInternet)
            {
                RefreshFromInternet = false;
                SetInternetTime(true);
            }
            else
            {
                if (IsLocalTimeValid && (localConnection || mqttConnection))
                {
                    // DateTime drops the offset and keeps the thermostat's wall-clock reading; the
                    // forward-only setter may still ignore it.
                    Now = remoteDateTime.DateTime;

                    Source = localConnection ? "LOCAL" : "MQTT";
                    cLogger.TraceIt("ThermostatTime", $"\n{Source} THERMOSTAT TIME (GwID {Gateway.ID})\n" + Now.ToString("s"), cLogger.enLoggingType.Log, Utils.GetCurrentTime());
                }
                else
                {
                    SetInternetTime(false);
                }
            }
        }

        /// <summary>
        /// Returns at once, so SetTime and the constructor finish before Now changes. An NTP
        /// failure falls back to the device's UtcNow. The continuation then adds the gateway's
        /// stored offset, or uses the device's local time when no offset parses yet. The mqtt flag
        /// changes only the trace text.
        /// </summary>
        private void SetInternetTime(bool mqtt = false)
        {
            Task.Run(() =>
                            {
                                System.DateTime internetTime;
                                try
                                {
                                    internetTime = Tarczynski.NtpDateTime.DateTimeExtensions.FromNtp(System.DateTime.Now, true);
                                    internetTime = internetTime.ToUniversalTime();
                                }
                                catch (Exception ex)
                                {
                                    cLogger.TraceIt("ThermostatTime", "Exception while retrieving Universal Time", cLogger.enLoggingType.Error, Utils.GetCurrentTime(), ex);
                                    internetTime = System.DateTime.UtcNow;
                                }
                                return internetTime;
                            })
                            .ContinueWith(arg =>
                            {
                                TimeSpan value = new TimeSpan();
                                if (TimeSpan.TryParse(Gateway.UTCOffset, out value))
                                {
                                    Now = arg.Result.Add(value);
                                }
                                else
                                {
                                    Now = System.DateTime.Now;
                                }

                                cLogger.TraceIt("ThermostatTime", $"\n=={(mqtt ? "MQTT" : "")} THERMOSTAT INTERNET TIME (GwID {Gateway.ID})==\n{Now:s}", cLogger.enLoggingType.Log, Utils.GetCurrentTime());
                                cLogger.TraceIt("ThermostatTime", $"UTCOffset for GwID {Gateway.ID}={value.ToString()}", cLogger.enLoggingType.Log, Utils.GetCurrentTime());
                            });
        }
    }

    /// <summary>
    /// This singleton class is used to synchronize the thermostats datetimes
    /// </summary>
    public class ThermostatTime
    {
        private bool timerStarted;
        private const int REFRESH_RATE_IN_SECONDS = 10;

        private static ThermostatTime instance;

        /// <summary>
        /// The timer starts before Thermostats is assigned, but its first callback comes only after
        /// one interval, by which point the list exists.
        /// </summary>
        private ThermostatTime()
        {
            StartThermostatTimer();
            Thermostats = new List<ThermostatTimeItem>();
            SubscribeToChanges();
            RefreshThermostatList();
        }
        public static ThermostatTime Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ThermostatTime();
                }
                return instance;
            }
        }

        /// <summary>
        /// A List of all the Thermostats in the system
        /// </summary>
        public List<ThermostatTimeItem> Thermostats { get; set; }

        /// <summary>
        /// Reads the clock of the app's current gateway, refreshing the list first when it is
        /// empty; DateTime.MinValue means no item matched.
        /// </summary>
        public DateTime Now
        {
            get
            {
                DateTime FetchedTime = DateTime.MinValue;
                if (Thermostats.Count == 0)
                    RefreshThermostatList();

                var target = Thermostats.FirstOrDefault(p => p.Gateway.ID == cAppData.Instance.GatewayID);
                if (target != null)
                {
                    FetchedTime = target.Now;
                }
                return FetchedTime;
            }
        }

        private void SubscribeToChanges()
        {
            cAppData.Instance.PlantIDChanged += this.Handle_Changes;
            cAppData.Instance.UserNameChanged += this.Handle_Changes;
            cAppData.Instance.PlantGatewaysInfoChanged += this.Handle_Changes;
        }

        private void Handle_Changes(object sender, EventArgs e)
        {
            // Skips the refresh while no user is set or PlantID is -1.
            if (!string.IsNullOrEmpty(cAppDataLogin.Instance.User) && cAppData.Instance.PlantID != -1)
                RefreshThermostatList();
        }

        public void RefreshThermostatList()
        {
            try
            {
                // When the current plant is not in PlantGatewaysInfo, gateways is null and the
                // foreach throws. The handler below logs this and leaves the list as it was.
                var gateways = cAppData.Instance.PlantGatewaysInfo.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID)?.Gateways;

                // add new ones
                foreach (var item in gateways)
                {
                    var target = Thermostats.FirstOrDefault(p => p.Gateway != null && p.Gateway.ID == item.ID);
                    if (target != null)
                    {
                        // Existing items keep their clock and only take the fresh gateway object;
                        // new items start their own internet fetch in the constructor.
                        target.Gateway = item;
                    }
                    else
                    {
                        Thermostats.Add(new ThermostatTimeItem(item));
                    }
                }

                //delete the missing
                var ids = gateways.Select(p => p.ID);
                Thermostats.RemoveAll(p => !ids.Contains(p.Gateway.ID));
            }
            catch (NullReferenceException exc)
            {
                cLogger.TraceIt("ThermostatTime", "RefreshThermostatList Exception loading gateways from cAppData", cLogger.enLoggingType.Log, Utils.GetCurrentTime(), exc);
            }
        }

        /// <summary>
        /// Return the thermstat that is late in time
        /// </summary>
        /// <returns></returns>
        public ThermostatTimeItem GetMinThermostatTime()
        {
            // OrderBy is stable, so ties return the earlier entry. An empty list throws
            // InvalidOperationException here, as it does in GetFirstThermostatTime.
            return Thermostats.OrderBy(p => p.Now).First();
        }

        /// <summary>
        /// Return the first thermostat in the list
        /// </summary>
        /// <returns></returns>
        public ThermostatTimeItem GetFirstThermostatTime()
        {
            return Thermostats.First();
        }

        /// <summary>
        /// Returns the current time for a specific gateway
        /// </summary>
        /// <returns>the time for the relevant gateway</returns>
        public DateTime GetThermostatTimeForGateway(int gatewayId)
        {
            // An unknown gateway yields DateTime.MinValue rather than an exception, so callers
            // need to check for it.
            var target = Thermostats.FirstOrDefault(p => p.Gateway.ID == gatewayId);
            var FetchedTime = DateTime.MinValue;
            if (target != null)
            {
                FetchedTime = target.Now;
            }
            else
            {
                cLogger.TraceIt("ThermostatTime", "No thermostat found in list with GwID=" + gatewayId, cLogger.enLoggingType.Log, Utils.GetCurrentTime());
            }

            return FetchedTime;
        }

        public void InitTime(int gatewayId, cThermostatStatus nParams, GatewayConnection gatewayConnection)
        {
            // Does nothing for a gateway that is not yet in the list.
            var target = Thermostats.FirstOrDefault(p => p.Gateway.ID == gatewayId);
            if (target != null)
            {
                target.SetTime(nParams.TS_Status, nParams.Is_device_date_and_time_valid, gatewayConnection.LocalConnection, gatewayConnection.MQTTConnection);
            }
        }

        public void SetRefreshFromInternet(int gatewayId, bool refreshFromInternet)
        {
            // The flag is consumed by the next SetTime call that sees an MQTT connection.
            var target = Thermostats.FirstOrDefault(p => p.Gateway.ID == gatewayId);
            if (target != null)
            {
                target.RefreshFromInternet = refreshFromInternet;
            }
        }

        private void StartThermostatTimer()
        {
            if (!timerStarted)
            {
                timerStarted = true;
                // inizializzo il timer per aggiornare il device time
                Device.StartTimer(TimeSpan.FromSeconds(REFRESH_RATE_IN_SECONDS), UpdateLocalThermostatTimes);
            }
        }

        bool UpdateLocalThermostatTimes()
        {
            // Returning false makes Device.StartTimer stop repeating, which is how Stop ends the
            // ticks.
            if (!timerStarted) return timerStarted;

            foreach (var item in Thermostats)
            {
                // Adds exactly one interval per tick, so between source updates each clock runs on
                // the device timer; the forward-only setter always accepts these later values.
                item.Now = item.Now.AddSeconds(REFRESH_RATE_IN_SECONDS);
            }

            return timerStarted;
        }

        public void Stop()
        {
            timerStarted = false;
        }
    }
}
