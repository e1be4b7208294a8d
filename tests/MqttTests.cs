using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Service;
using Thermostat;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // 009's connection service with a gateway it has no address for: through the broker (TLS) to the thermostat's stand-in.
    public class MqttTests : FormsTest, IClassFixture<Broker>, IDisposable
    {
        readonly ThermostatDevice device;
        readonly GWsInfo gateway = new GWsInfo(Broker.Gateway, 3, "00:03:50:A0:00:01", "Living room", Broker.Password, 0, "");
        readonly IConnectionService service;

        public MqttTests(Broker broker)
        {
            Environment.SetEnvironmentVariable("GALSAREL_MQTT_URL", broker.Url);
            Environment.SetEnvironmentVariable("GALSAREL_MQTT_CA", broker.Ca);
            cAppDataLogin.Instance.User = Broker.User;
            var plant = new PlantGWsInfo { ID = 3 };
            plant.Gateways.Add(gateway);
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo> { plant };
            cAppData.Instance.PlantID = 3;
            cAppData.Instance.GatewayID = Broker.Gateway;
            device = new ThermostatDevice(new ThermostatSettings { Port = 0, Password = Broker.Password, MqttUrl = broker.Url, MqttCa = broker.Ca, PlantId = 3, GatewayId = Broker.Gateway });
            device.Start();
            service = DependencyService.Get<IConnectionService>();
        }

        public new void Dispose()
        {
            service.StopConnection();
            device.Dispose();
            // A saved cAppData loads its gateway's address back (CommonTests): this gateway has none.
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo>();
            base.Dispose();
        }

        [Fact]
        public async Task StateAndManualSetpointGoThroughTheBroker()
        {
            var states = new BlockingCollection<cThermostatStatus>();
            var online = new ManualResetEventSlim();
            service.StatusChanged += (plant, gw) => states.Add(gw.Status);
            service.ConnectedGateway += gw => online.Set();
            service.StartConnection(new List<GWsInfo> { gateway });
            Assert.True(states.TryTake(out var state, 10000));
            Assert.Equal(Constants.enMode.AUTOMATIC, state.Mode);
            Assert.True(online.Wait(10000));

            var status = state.Clone();
            status.Mode = Constants.enMode.MANUAL;
            status.TempSetpoint = 22.5m;
            bool? ok = null;
            await service.SendMessageToGateway(Broker.Gateway, false, "device_state/set", enCommandContent.NONE, GatewayInteractionStatus.REAL_INTERACTION,
                service.DeviceManager.getParamsForSetModality(status), -1, () => ok = true, code => ok = false);
            Assert.True(ok);
            Assert.True(states.TryTake(out state, 5000));
            Assert.Equal((Constants.enMode.MANUAL, 22.5m), (state.Mode, state.TempSetpoint));
        }
    }
}
