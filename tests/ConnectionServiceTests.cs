using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CheckConnectivity;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Service;
using Thermostat;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // 009's connection service against the thermostat's stand-in on the local network.
    public class ConnectionServiceTests : FormsTest, IDisposable
    {
        readonly ThermostatDevice device = new ThermostatDevice(new ThermostatSettings { Password = "24680" });
        readonly GWsInfo gateway = new GWsInfo(7, 3, "00:03:50:A0:00:01", "Living room", "24680", 0, "") { IPAddress = "127.0.0.1" };
        IConnectionService service;

        public ConnectionServiceTests()
        {
            Environment.SetEnvironmentVariable("GALSAREL_MQTT_URL", "tcp://127.0.0.1:1");
            DependencyService.Register<cCheckConnectivity, LoopbackConnectivity>();
            DependencyService.RegisterSingleton<ISaveAndLoad>(new FolderFiles());
            cAppDataLogin.Instance.User = "anna@example.com";
            var plant = new PlantGWsInfo { ID = 3 };
            plant.Gateways.Add(gateway);
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo> { plant };
            cAppData.Instance.PlantID = 3;
            cAppData.Instance.GatewayID = 7;
            device.Start();
            service = DependencyService.Get<IConnectionService>();
        }

        public new void Dispose()
        {
            service.StopConnection();
            device.Dispose();
            base.Dispose();
        }

        [Fact]
        public async Task ManualSetpointReachesTheThermostat()
        {
            var states = new BlockingCollection<cThermostatStatus>();
            service.StatusChanged += (plant, gw) => states.Add(gw.Status);
            service.StartConnection(new List<GWsInfo> { gateway });
            Assert.True(states.TryTake(out var state, 10000));
            Assert.Equal(Constants.enMode.AUTOMATIC, state.Mode);

            var status = state.Clone();
            status.Mode = Constants.enMode.MANUAL;
            status.TempSetpoint = 22.5m;
            bool? ok = null;
            await service.SendMessageToGateway(7, false, "device_state/set", enCommandContent.NONE, GatewayInteractionStatus.REAL_INTERACTION,
                service.DeviceManager.getParamsForSetModality(status), -1, () => ok = true, code => ok = false);
            Assert.True(ok);
            Assert.True(states.TryTake(out state, 5000));
            Assert.Equal((Constants.enMode.MANUAL, 22.5m), (state.Mode, state.TempSetpoint));
        }
    }
}
