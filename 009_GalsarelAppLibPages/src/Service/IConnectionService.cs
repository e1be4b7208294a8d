/*
 * Contract for the service that keeps the app connected to its gateways. It starts and stops
 * connections for a list of gateways, and adds, removes or updates gateways. It sends commands to
 * one gateway with optional parameters and success or failure callbacks. It raises events for
 * status, configuration, connection, firmware and replaced-connection changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages.Service.Helpers;

namespace Galsarel.App.LibPages.Service
{
    public interface IConnectionService
    {
        void StartConnection(List<GWsInfo> gateways, bool isForeground = false);

        void StopConnection(bool appInBackground = false, int idForLocalConnectionStop = 0);

        void AddGatewayToConnection(GWsInfo gateway, bool raiseEvent = true);

        void RemoveGatewayFromConnection(int gatewayID, bool raiseEvent = true);

        void UpdateGateways(List<GWsInfo> gateways, bool plantChanged = false);

        Task SendMessageToGateway(int gatewayID, bool requestLocalSending = false, string topicCategory = null, enCommandContent command = enCommandContent.NONE, GatewayInteractionStatus interactionStatus = GatewayInteractionStatus.REAL_INTERACTION, Dictionary<string, string> parameters = null, int profileID = -1, Action success = null, Action<int> failure = null);

        /// <summary>
        /// OffModeViewModel finds each gateway's timer here by GatewayId. It hooks the timer's
        /// ConnectionProblems and NoConnectionProblems events while its page is shown.
        /// </summary>
        List<ConnectionTimer> ConnectionTimers { get; set; }

        GatewayConnection GetGatewayConnection(int gatewayId);

        cDeviceManagerThermostat DeviceManager { get; }

        /// <summary>
        /// OffModeViewModel walks the Values of this dictionary and matches each connection's
        /// Gateway.ID to a timer.
        /// </summary>
        ConcurrentDictionary<int, GatewayConnection> GatewayConnections { get; set; }

        event ConnectionHelper.StatusChangedEventHandler StatusChanged;

        event ConnectionHelper.NotifyAppEventHandler NotifyApp;

        event ConnectionHelper.ConfigurationChangedEventHandler ConfigurationChanged;

        event ConnectionHelper.DisconnectedGatewayEventHandler DisconnectedGateway;

        event ConnectionHelper.ConnectedGatewayEventHandler ConnectedGateway;

        event ConnectionHelper.NewFirmwareAvailableEventHandler NewFirmwareAvailable;

        event ConnectionHelper.FirmwareIsAvailableEvent FirmwareIsAvailable;

        event ConnectionHelper.FirmwareIsAvailableEvent FirmwareIsNotAvailable;

        event ConnectionHelper.GatewayConnectionsReplacedEventHandler GatewayConnectionsReplaced;
    }
}
