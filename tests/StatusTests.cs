using System;
using System.Collections.Generic;
using System.Threading;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.Status;
using Galsarel.Stubs.Cloud;
using Thermostat;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // 011 crStatus with the thermostat screens: the weather from the weather service (the cloud
    // stand-in) and a manual setpoint reaching the thermostat stand-in through the connection service.
    public class StatusTests : FormsTest, IDisposable
    {
        readonly ThermostatDevice device = new ThermostatDevice(new ThermostatSettings { Password = "24680" });
        readonly CloudServer cloud = new CloudServer();
        readonly GWsInfo gateway = new GWsInfo(7, 3, "00:03:50:A0:00:01", "Living room", "24680", 0, "") { IPAddress = "127.0.0.1" };

        public StatusTests()
        {
            Environment.SetEnvironmentVariable("GALSAREL_MQTT_URL", "tcp://127.0.0.1:1");
            cloud.Load("""{ "Plants": [ { "Lat": 45.5, "Lng": 9.25, "Weather": { "Id": 802, "Icon": "03d", "Temp": 12.5, "Humidity": 70 } } ] }""");
            string url = "http://127.0.0.1:" + cloud.Start(0);
            Environment.SetEnvironmentVariable("GALSAREL_WEATHER_URL", url + "/data/2.5/weather");
            Environment.SetEnvironmentVariable("GALSAREL_PROBE_URL", url + "/outofservice.json");
            cAppDataLogin.Instance.User = "anna@example.com";
            var plant = new PlantGWsInfo { ID = 3, Lat = 45.5, Lng = 9.25 };
            plant.Gateways.Add(gateway);
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo> { plant };
            (cAppData.Instance.PlantID, cAppData.Instance.GatewayID) = (3, 7);
            new Bootstrapper();
            device.Start();
        }

        public new void Dispose()
        {
            DependencyService.Get<IConnectionService>().StopConnection();
            device.Dispose();
            cloud.Stop();
            base.Dispose();
        }

        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        [Fact]
        public void TheDashboardShowsTheWeatherAndAManualSetpointReachesTheThermostat()
        {
            var status = new crStatus();
            Page dashboard = null, manual = null;
            Assert.True(status.GetPage(enPagesType.Dashboard, ref dashboard));
            WaitFor(() => Bootstrapper.InstanceOf<ProgramModeViewModel>().ExternalTemperature == 12.5m && gateway.Status != null);

            status.Detail = new NavigationPage(dashboard);
            Assert.True(status.GetPage(enPagesType.SetManual, ref manual));
            status.Detail.Navigation.PushAsync(manual);
            var vm = Bootstrapper.InstanceOf<ManualModeViewModel>();
            vm.CallOnShowEvent();
            vm.SetDataDefault();
            vm.SelectedDay = AppResources.THERMOSTAT_FOREVER;
            vm.SelectedTemperature = 23.5m;
            vm.OkClick.Execute(null);

            // The thermostat's state event comes back; the manual page goes.
            WaitFor(() => gateway.Status.Mode == Constants.enMode.MANUAL && status.Detail.Navigation.NavigationStack.Count == 1);
            Assert.Equal(23.5m, gateway.Status.TempSetpoint);
        }
    }
}
