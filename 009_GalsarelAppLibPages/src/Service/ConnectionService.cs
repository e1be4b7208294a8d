/*
 * Manages every gateway's links for the current plant and makes requests to each gateway take
 * turns. StartConnection rebuilds the per-gateway GatewayConnection map and timers, then connects
 * the shared MQTT manager in the background. Each gateway with an IP address also opens its own
 * local manager when Wi-Fi is up. SendMessageToGateway finds the connection and calls Send, which
 * holds that gateway's Sending semaphore, registers a TaskCompletionSource in _answers and waits
 * until a receive handler completes it or the timeout passes. Incoming events update the gateway's
 * flags, status, firmware and saved files, and are passed on to subscribers through the events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CheckConnectivity;
using Galsarel.App.Common;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.Service.Helpers;
using Galsarel.App.LibPages.XmlStoreData;
using Xamarin.Forms;

[assembly: Dependency(typeof(Galsarel.App.LibPages.Service.ConnectionService))]
namespace Galsarel.App.LibPages.Service
{
    /// <summary>
    /// Keeps the connections to the plant's gateways: a local one per gateway (014 over 016, TCP
    /// port 40000 at the gateway's address, its password) and one MQTT connection for all of them
    /// (007), each gateway under its main topic. A message goes locally when the gateway is
    /// connected locally, otherwise through MQTT to the main topic followed by its category; its
    /// answer (the device's ACK or NACK locally, the gateway's next message or error over MQTT) is
    /// awaited before the next message to the same gateway.
    /// </summary>
    public class ConnectionService : IConnectionService
    {
        private const int LocalPort = 40000;
        /// <summary>
        /// Milliseconds that Send and Refresh wait for an answer, as passed to Task.Delay.
        /// </summary>
        private const int AnswerTimeout = 10000;
        /// <summary>
        /// Result codes of Send. Answered (-1) makes SendMessageToGateway call success. NotAnswered
        /// (0) and any other value, which is a NACK code, go to failure.
        /// </summary>
        private const int Answered = -1;
        private const int NotAnswered = 0;

        /// <summary>
        /// The pending answer for each gateway ID. At most one exists per gateway, because an entry
        /// is only set while that gateway's Sending semaphore is held and is removed in the same
        /// finally that releases it.
        /// </summary>
        private readonly ConcurrentDictionary<int, TaskCompletionSource<int>> _answers = new ConcurrentDictionary<int, TaskCompletionSource<int>>();

        /// <summary>
        /// One timer per gateway. StopConnection replaces the list with a new one, so anyone
        /// holding the old list keeps references to stopped timers.
        /// </summary>
        public List<ConnectionTimer> ConnectionTimers { get; set; } = new List<ConnectionTimer>();

        /// <summary>
        /// Keyed by gateway ID. StopConnection replaces the whole dictionary, and
        /// GatewayConnectionsReplaced hands subscribers the current instance.
        /// </summary>
        public ConcurrentDictionary<int, GatewayConnection> GatewayConnections { get; set; } = new ConcurrentDictionary<int, GatewayConnection>();

        /// <summary>
        /// The MQTT connection's device manager, shared by all gateways.
        /// </summary>
        public cDeviceManagerThermostat DeviceManager { get; } = new cDeviceManagerThermostat();

        public event ConnectionHelper.StatusChangedEventHandler StatusChanged;
        public event ConnectionHelper.NotifyAppEventHandler NotifyApp;
        public event ConnectionHelper.ConfigurationChangedEventHandler ConfigurationChanged;
        public event ConnectionHelper.DisconnectedGatewayEventHandler DisconnectedGateway;
        public event ConnectionHelper.ConnectedGatewayEventHandler ConnectedGateway;
        public event ConnectionHelper.NewFirmwareAvailableEventHandler NewFirmwareAvailable;
        public event ConnectionHelper.FirmwareIsAvailableEvent FirmwareIsAvailable;
        public event ConnectionHelper.FirmwareIsAvailableEvent FirmwareIsNotAvailable;
        public event ConnectionHelper.GatewayConnectionsReplacedEventHandler GatewayConnectionsReplaced;

        /// <summary>
        /// A gateway's main topic: "plant/{plant id}/gwid/{gateway id}/". 014 reads the gateway id
        /// after "/gwid/" and the category after the main topic.
        /// </summary>
        public static string MainTopic(GWsInfo gateway)
        {
            return $"plant/{gateway.PlantID}/gwid/{gateway.ID}/";
        }

        /// <summary>
        /// Tears everything down first, so calling it again rebuilds from scratch; a null list
        /// gives no gateways. The replaced event is raised once, after all gateways are added.
        /// </summary>
        public void StartConnection(List<GWsInfo> gateways, bool isForeground = false)
        {
            StopConnection();
            foreach (GWsInfo gateway in gateways ?? new List<GWsInfo>())
            {
                AddGatewayToConnection(gateway, false);
            }
            GatewayConnectionsReplaced?.Invoke(GatewayConnections);
            // The MQTT subscription, topic list and connect run on a pool thread. SetMqttTopics
            // reads GatewayConnections when the task runs, by which time the loop above has filled
            // it.
            Task.Run(() =>
            {
                DeviceManager.SubscribeToMqttEvents(OnConnectedMQTT, OnDisconnectedMQTT, OnReceivedData, OnReceivedGwStatus, OnReceivedNewFwAvailable,
                    OnReceivedError, OnReceivedError, OnReceivedError);
                DeviceManager.SetMqttTopics(GatewayConnections.Values.Select(c => c.MQTT_MainTopic).ToList());
                DeviceManager.TryConnectMQTT();
            });
        }

        /// <summary>
        /// With idForLocalConnectionStop at 0 it stops every local link, disconnects MQTT, unhooks
        /// the events and resets the map and timers. With a gateway ID it only stops that gateway's
        /// local link and leaves MQTT, the map and the timers untouched.
        /// </summary>
        public void StopConnection(bool appInBackground = false, int idForLocalConnectionStop = 0)
        {
            foreach (GatewayConnection connection in GatewayConnections.Values.Where(c => idForLocalConnectionStop == 0 || c.Gateway.ID == idForLocalConnectionStop))
            {
                StopLocal(connection);
            }
            if (idForLocalConnectionStop != 0)
            {
                return;
            }
            if (DeviceManager.StatusConnectionMQTT)
            {
                DeviceManager.DisconnectMQTT();
            }
            DeviceManager.UnsubscribeToMqttEvents(OnConnectedMQTT, OnDisconnectedMQTT, OnReceivedData, OnReceivedGwStatus, OnReceivedNewFwAvailable,
                OnReceivedError, OnReceivedError, OnReceivedError);
            ConnectionTimers.ForEach(t => t.Stop());
            GatewayConnections = new ConcurrentDictionary<int, GatewayConnection>();
            ConnectionTimers = new List<ConnectionTimer>();
        }

        public void AddGatewayToConnection(GWsInfo gateway, bool raiseEvent = true)
        {
            GatewayConnection connection = new GatewayConnection(gateway);
            ConnectionTimer timer = new ConnectionTimer(gateway.ID);
            // The new connection and timer are built first, then any existing entry for the same
            // ID is removed. The timer is added only after the removal, because
            // RemoveGatewayFromConnection drops every timer with that gateway ID and would drop
            // the new one too.
            RemoveGatewayFromConnection(gateway.ID, false);
            GatewayConnections[gateway.ID] = connection;
            ConnectionTimers.Add(timer);
            // The timer gets a check that is true while either the local or the MQTT link is up.
            timer.Start(() => connection.LocalConnection || connection.MQTTConnection);

            DeviceManager.AddMqttTopic(connection.MQTT_MainTopic);
            // If MQTT is already connected the topic is subscribed now; otherwise OnConnectedMQTT
            // subscribes all main topics once it connects.
            if (DeviceManager.StatusConnectionMQTT)
            {
                DeviceManager.SubscribeTopics(connection.MQTT_MainTopic);
            }
            // A local link is tried only with an IP address and Wi-Fi. Inside the task the events
            // are hooked before Connect, so the connected event reaches OnConnectedLocal.
            if (!string.IsNullOrEmpty(gateway.IPAddress) && DependencyService.Get<cCheckConnectivity>()?.isWifiConnected() == true)
            {
                Task.Run(() =>
                {
                    connection.DeviceManager.SubscribeToDratarelEvents(OnBrutalForceEnd, OnConnectedLocal, OnDisconnectedLocal, OnReceivedData,
                        OnReceivedGwStatus, OnReceivedNewFwAvailable, OnReceivedError, OnReceivedError);
                    connection.DeviceManager.Connect(gateway.IPAddress, gateway.PwOPEN, LocalPort);
                });
            }
            if (raiseEvent)
            {
                GatewayConnectionsReplaced?.Invoke(GatewayConnections);
            }
        }

        /// <summary>
        /// An unknown ID leaves the map alone, but that ID's timers are still stopped and removed.
        /// </summary>
        public void RemoveGatewayFromConnection(int gatewayID, bool raiseEvent = true)
        {
            if (GatewayConnections.TryRemove(gatewayID, out GatewayConnection connection))
            {
                StopLocal(connection);
                DeviceManager.RemoveMqttTopic(connection.MQTT_MainTopic);
                if (DeviceManager.StatusConnectionMQTT)
                {
                    DeviceManager.UnSubscribeTopics(connection.MQTT_MainTopic);
                }
            }
            ConnectionTimers.FindAll(t => t.GatewayId == gatewayID).ForEach(t => t.Stop());
            ConnectionTimers.RemoveAll(t => t.GatewayId == gatewayID);
            if (raiseEvent)
            {
                GatewayConnectionsReplaced?.Invoke(GatewayConnections);
            }
        }

        /// <summary>
        /// A plant change restarts everything. Otherwise gateways missing from the new list are
        /// removed, known ones get the new GWsInfo and unknown ones are added, with one replaced
        /// event at the end.
        /// </summary>
        public void UpdateGateways(List<GWsInfo> gateways, bool plantChanged = false)
        {
            if (plantChanged)
            {
                StartConnection(gateways);
                return;
            }
            gateways = gateways ?? new List<GWsInfo>();
            // The IDs to remove are copied with ToList first, so the removal doesn't change the
            // keys while they are being enumerated.
            foreach (int gone in GatewayConnections.Keys.Where(id => gateways.All(g => g.ID != id)).ToList())
            {
                RemoveGatewayFromConnection(gone, false);
            }
            foreach (GWsInfo gateway in gateways)
            {
                if (GatewayConnections.TryGetValue(gateway.ID, out GatewayConnection connection))
                {
                    // Keeps the last received status when the fresh info carries none.
                    gateway.Status = gateway.Status ?? connection.Gateway.Status;
                    connection.Gateway = gateway;
                }
                else
                {
                    AddGatewayToConnection(gateway, false);
                }
            }
            GatewayConnectionsReplaced?.Invoke(GatewayConnections);
        }

        public GatewayConnection GetGatewayConnection(int gatewayId)
        {
            GatewayConnections.TryGetValue(gatewayId, out GatewayConnection connection);
            return connection;
        }

        /// <summary>
        /// Logs the request, then sends it; an unknown gateway counts as NotAnswered. success runs
        /// only for Answered, and failure gets 0 for no answer or the NACK code.
        /// </summary>
        public async Task SendMessageToGateway(int gatewayID, bool requestLocalSending = false, string topicCategory = null, enCommandContent command = enCommandContent.NONE, GatewayInteractionStatus interactionStatus = GatewayInteractionStatus.REAL_INTERACTION, Dictionary<string, string> parameters = null, int profileID = -1, Action success = null, Action<int> failure = null)
        {
            cLogger.TraceIt(nameof(ConnectionService), $"GW {gatewayID}: {command} ({interactionStatus}) to {topicCategory}", cLogger.enLoggingType.Debug, Common.Thermostat.Utils.GetCurrentTime());
            GatewayConnection connection = GetGatewayConnection(gatewayID);
            int result = connection == null ? NotAnswered : await Send(connection, requestLocalSending, topicCategory, parameters ?? new Dictionary<string, string>());
            if (result == Answered)
            {
                success?.Invoke();
            }
            else
            {
                failure?.Invoke(result);
            }
        }

        /// <summary>
        /// The frame a category stands for: device_state/set sets the state, the
        /// configuration's and the programs' categories write their file, no category reads a
        /// file (locally); device_event has no frame.
        /// </summary>
        private static enCommandContent Frame(string topicCategory)
        {
            // Example: null gives GET_DEVICE_FILE, "device_state/set" gives SET_DEVICE_STATE,
            // "device_event/x" gives NONE, and any other category gives SET_DEVICE_FILE.
            if (topicCategory == null)
                return enCommandContent.GET_DEVICE_FILE;
            if (topicCategory.StartsWith("device_state"))
                return enCommandContent.SET_DEVICE_STATE;
            if (topicCategory.StartsWith("device_event"))
                return enCommandContent.NONE;
            return enCommandContent.SET_DEVICE_FILE;
        }

        /// <summary>
        /// Sends one message and returns Answered, the NACK's code, or NotAnswered.
        /// </summary>
        private async Task<int> Send(GatewayConnection connection, bool requestLocalSending, string topicCategory, Dictionary<string, string> parameters)
        {
            enCommandContent frame = Frame(topicCategory);
            // Waits for any earlier Send or Refresh on the same gateway, so only one answer per
            // gateway is awaited at a time.
            await connection.Sending.WaitAsync();
            try
            {
                // Registered before the message goes out, so an answer that comes back at once
                // finds it. RunContinuationsAsynchronously keeps this method's continuation off
                // the receive handler's thread that calls TrySetResult.
                TaskCompletionSource<int> answer = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                _answers[connection.Gateway.ID] = answer;
                bool sent;
                // The local link wins whenever it is up, whether or not requestLocalSending is
                // set.
                if (connection.LocalConnection)
                {
                    cDeviceManagerThermostat local = connection.DeviceManager;
                    switch (frame)
                    {
                        case enCommandContent.SET_DEVICE_STATE:
                            sent = local.SetModality(parameters);
                            break;
                        case enCommandContent.SET_DEVICE_FILE:
                            sent = local.SetFile(parameters);
                            break;
                        case enCommandContent.GET_DEVICE_FILE:
                            sent = local.GetFile(parameters);
                            break;
                        // A category with no frame isn't sent locally and counts as answered.
                        default:
                            return Answered;
                    }
                }
                else if (connection.MQTTConnection && !requestLocalSending && topicCategory != null)
                {
                    // A category with no frame publishes an empty retained message: it clears the topic.
                    string payload = frame == enCommandContent.NONE ? string.Empty : DeviceManager.BuildMessage(frame, parameters);
                    sent = DeviceManager.PublishMQTT(payload, connection.MQTT_MainTopic + topicCategory, frame == enCommandContent.NONE);
                    // The retained clear gets no reply, so a successful publish counts as answered
                    // without waiting.
                    if (sent && frame == enCommandContent.NONE)
                        return Answered;
                }
                else
                {
                    // Reached when neither link is up, or when only MQTT is up but local sending
                    // was requested or there is no category, as for a file read. The result is
                    // NotAnswered.
                    sent = false;
                }
                // Example: a publish that succeeds but gets no reply within 10000 ms returns
                // NotAnswered (0); a NACK with code 5 inside that time returns 5.
                if (!sent || await Task.WhenAny(answer.Task, Task.Delay(AnswerTimeout)) != answer.Task)
                {
                    return NotAnswered;
                }
                // The task has already completed here, so Result returns without blocking.
                return answer.Task.Result;
            }
            finally
            {
                // Runs on every path, including the early returns, so neither the pending entry
                // nor the semaphore outlives this call.
                _answers.TryRemove(connection.Gateway.ID, out _);
                connection.Sending.Release();
            }
        }

        /// <summary>
        /// What the device asks when it connects locally: its state, diagnostic and configuration.
        /// </summary>
        private async Task Refresh(GatewayConnection connection)
        {
            // Status, diagnostic and configuration are requested one after another. Each request
            // takes the semaphore and waits up to the timeout for its answer. A request that
            // returns false isn't waited for, and the answers' codes are ignored.
            foreach (Func<bool> request in new Func<bool>[] { connection.DeviceManager.GetStatus, connection.DeviceManager.GetDiagnostic, connection.DeviceManager.GetConfiguration })
            {
                await connection.Sending.WaitAsync();
                try
                {
                    TaskCompletionSource<int> answer = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                    _answers[connection.Gateway.ID] = answer;
                    if (request())
                        await Task.WhenAny(answer.Task, Task.Delay(AnswerTimeout));
                }
                finally
                {
                    _answers.TryRemove(connection.Gateway.ID, out _);
                    connection.Sending.Release();
                }
            }
        }

        /// <summary>
        /// Only unhooks the local events and clears the flag, so this service no longer hears from
        /// that manager.
        /// </summary>
        private void StopLocal(GatewayConnection connection)
        {
            connection.DeviceManager.UnsubscribeToDratarelEvents(OnBrutalForceEnd, OnConnectedLocal, OnDisconnectedLocal, OnReceivedData,
                OnReceivedGwStatus, OnReceivedNewFwAvailable, OnReceivedError, OnReceivedError);
            connection.LocalConnection = false;
        }

        /// <summary>
        /// Events from the shared MQTT manager carry the gateway in values["GatewayId"]: "12" maps
        /// to connection 12, and a missing or non-numeric value gives null. Any other marker is
        /// matched against each connection's local manager.
        /// </summary>
        private GatewayConnection ConnectionOf(Guid idMarker, Dictionary<string, object> values = null)
        {
            if (idMarker == DeviceManager.ID_Marker)
            {
                object id = null;
                values?.TryGetValue("GatewayId", out id);
                return int.TryParse(id?.ToString(), out int gatewayId) ? GetGatewayConnection(gatewayId) : null;
            }
            return GatewayConnections.Values.FirstOrDefault(c => c.DeviceManager.ID_Marker == idMarker);
        }

        /// <summary>
        /// Null when the app data has no plants or none with the gateway's plant ID.
        /// </summary>
        private static PlantGWsInfo PlantOf(GWsInfo gateway)
        {
            return cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == gateway.PlantID);
        }

        private void OnBrutalForceEnd(bool deviceFound, string ipAddress, string macAddress)
        {
        }

        private void OnConnectedLocal(Guid idMarker, string ipAddress, string fCodeServer, string uCodeServer)
        {
            GatewayConnection connection = ConnectionOf(idMarker);
            if (connection == null)
                return;
            // Marks the local link up, tells the timer and announces the gateway. It then asks for
            // status, diagnostic and configuration on a pool thread, so this event handler returns
            // at once.
            connection.LocalConnection = true;
            ConnectionTimers.FirstOrDefault(t => t.GatewayId == connection.Gateway.ID)?.Connected();
            ConnectedGateway?.Invoke(connection.Gateway);
            Task.Run(() => Refresh(connection));
        }

        private void OnDisconnectedLocal(Guid idMarker, string ipAddress, bool isIDrejected)
        {
            GatewayConnection connection = ConnectionOf(idMarker);
            // A disconnect while not locally connected is ignored, so repeated disconnects raise
            // DisconnectedGateway only once.
            if (connection == null || !connection.LocalConnection)
                return;
            connection.LocalConnection = false;
            // The timer is restarted with the same either-link check used when the gateway was
            // added.
            ConnectionTimers.FirstOrDefault(t => t.GatewayId == connection.Gateway.ID)?.Start(() => connection.LocalConnection || connection.MQTTConnection);
            DisconnectedGateway?.Invoke(connection.Gateway);
        }

        private void OnConnectedMQTT(Guid idMarker)
        {
            // Subscribes every current main topic, so topics added while MQTT was down are picked
            // up on each connect or reconnect.
            foreach (GatewayConnection connection in GatewayConnections.Values)
            {
                DeviceManager.SubscribeTopics(connection.MQTT_MainTopic);
            }
        }

        private void OnDisconnectedMQTT(Guid idMarker, string ipAddress, bool isIDrejected, bool isLoginRequired)
        {
            // Only gateways that were up over MQTT are marked down and announced. MustLogin is
            // raised with an empty dictionary when the disconnect says a login is required.
            foreach (GatewayConnection connection in GatewayConnections.Values.Where(c => c.MQTTConnection))
            {
                connection.MQTTConnection = false;
                DisconnectedGateway?.Invoke(connection.Gateway);
            }
            if (isLoginRequired)
            {
                NotifyApp?.Invoke(enNotifyApp.MustLogin, new Dictionary<string, object>());
            }
        }

        /// <summary>
        /// The gateway's connection_state over MQTT: "ONLINE" when the gateway is connected to the
        /// broker, anything else when it is not.
        /// </summary>
        private void OnReceivedGwStatus(string status, int gatewayId)
        {
            GatewayConnection connection = GetGatewayConnection(gatewayId);
            if (connection == null)
                return;
            // Example: " online " or "ONLINE" gives true; "OFFLINE", empty text or null gives
            // false.
            connection.MQTTConnection = string.Equals(status?.Trim(), "ONLINE", StringComparison.OrdinalIgnoreCase);
            if (connection.MQTTConnection)
            {
                ConnectionTimers.FirstOrDefault(t => t.GatewayId == gatewayId)?.Connected();
                ConnectedGateway?.Invoke(connection.Gateway);
            }
            else
            {
                DisconnectedGateway?.Invoke(connection.Gateway);
            }
        }

        private void OnReceivedNewFwAvailable(string fwupd, int gatewayId)
        {
            GatewayConnection connection = GetGatewayConnection(gatewayId);
            if (connection == null)
                return;
            // Sets the received flag and keeps the alerted flag as it was.
            connection.FirmwareUpdateReceivedAndAlerted = new Tuple<bool, bool>(true, connection.FirmwareUpdateReceivedAndAlerted.Item2);
            connection.Gateway.IsUpdateAvailable = true;
            NewFirmwareAvailable?.Invoke(connection);
            FirmwareIsAvailable?.Invoke(gatewayId);
        }

        /// <summary>
        /// An error topic's text over MQTT: the NACK code it holds, or 404.
        /// </summary>
        private void OnReceivedError(string error, int gatewayId)
        {
            // Only a Send or Refresh waiting on that gateway takes the code; an error with nothing
            // pending is dropped. Example: " 17 " gives 17, and non-numeric text gives 404.
            if (_answers.TryGetValue(gatewayId, out TaskCompletionSource<int> answer))
            {
                answer.TrySetResult(int.TryParse(error?.Trim(), out int code) ? code : 404);
            }
        }

        private void OnReceivedData(Guid idMarker, enCommandContent typeMessage, Dictionary<string, object> values)
        {
            GatewayConnection connection = ConnectionOf(idMarker, values);
            if (connection == null)
                return;
            GWsInfo gateway = connection.Gateway;

            if (values.TryGetValue("status", out object status))
            {
                // A status message updates the gateway's status, its program number and the
                // thermostat clock, then raises StatusChanged with the gateway's plant.
                gateway.Status = (Common.Thermostat.cThermostatStatus)status;
                gateway.Program_number = gateway.Status.Program_number;
                ThermostatTime.Instance.InitTime(gateway.ID, gateway.Status, connection);
                StatusChanged?.Invoke(PlantOf(gateway), gateway);
            }
            // A diagnostic answer with NewFwAvailability updates the firmware version, which is
            // kept when DevFwVersion is absent. It also sets the availability flag, which is true
            // only for "TRUE" in any case.
            if (typeMessage == enCommandContent.GET_DEVICE_DIAGNOSTIC_RESP && values.TryGetValue("NewFwAvailability", out object available))
            {
                gateway.FwVer = values.TryGetValue("DevFwVersion", out object version) ? version?.ToString() : gateway.FwVer;
                gateway.IsUpdateAvailable = string.Equals(available?.ToString(), "TRUE", StringComparison.OrdinalIgnoreCase);
                if (gateway.IsUpdateAvailable)
                    FirmwareIsAvailable?.Invoke(gateway.ID);
                else
                    FirmwareIsNotAvailable?.Invoke(gateway.ID);
            }
            if (values.TryGetValue("thermostat_file_content", out object content))
            {
                string user = cAppDataLogin.Instance.User;
                values.TryGetValue("program_number", out object program);
                // File content with a numeric program_number is saved as that profile's file.
                // Content without one is the configuration, which is saved, parsed and announced.
                if (int.TryParse(program?.ToString(), out int profileId))
                {
                    string path = Path.Combine(ProfileManager.ProfilesPath(user, gateway.PlantID, gateway.ID), ProfileXmlConverterV2.GetFileNameForProfile(profileId));
                    DependencyService.Get<ISaveAndLoad>().SaveText(path, content.ToString());
                }
                else
                {
                    ThermostatConfigurationProvider configuration = new ThermostatConfigurationProvider(user, gateway.PlantID, gateway.ID);
                    DependencyService.Get<ISaveAndLoad>().SaveText(configuration.ConfigurationPath, content.ToString());
                    configuration.LoadFromString(content.ToString());
                    ConfigurationChanged?.Invoke(gateway, configuration, PlantOf(gateway));
                }
            }

            // Locally the device ends each answer with its ACK or NACK; over MQTT the gateway's
            // next message answers.
            bool mqtt = idMarker == DeviceManager.ID_Marker;
            // A NACK completes the pending answer with its code. Otherwise any MQTT message
            // completes it with Answered, while a local message does so only when it has ACK, so
            // local data sent before the ACK doesn't end the wait.
            if (_answers.TryGetValue(gateway.ID, out TaskCompletionSource<int> answer))
            {
                if (values.TryGetValue("NACK", out object code))
                    answer.TrySetResult((int)code);
                else if (mqtt || values.ContainsKey("ACK"))
                    answer.TrySetResult(Answered);
            }
        }
    }
}
