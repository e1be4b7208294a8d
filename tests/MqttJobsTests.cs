using System;
using System.Linq;
using System.Threading;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Thermostat;
using Xunit;

namespace Galsarel.Tests
{
    // The jobs over the cloud's MQTT broker from the program's start: the seed's thermostat (the stand-in) on the
    // broker only, with no address on the home network.
    public class MqttJobsTests : JobTest, IClassFixture<Broker>
    {
        readonly Broker broker;

        public MqttJobsTests(Broker broker) => this.broker = broker;

        // Logged in on the login page, then the side menu's Home and Settings: each page restarts the connections.
        [Fact]
        public void AfterALoginTheHomeAndTheSettingsReachTheThermostatOverTheBroker()
        {
            Environment.SetEnvironmentVariable("GALSAREL_MQTT_URL", broker.Url);
            Environment.SetEnvironmentVariable("GALSAREL_MQTT_CA", broker.Ca);
            using var remote = new ThermostatDevice(new ThermostatSettings { Port = 0, MqttUrl = broker.Url, MqttCa = broker.Ca, PlantId = 2, GatewayId = 3 });
            remote.Start();
            Launch();
            WaitFor(() => Shown is cLogin);
            LogIn("user@example.com", "Password1");
            WaitFor(() => !(Shown is cLogin) && cAppData.Instance.Token != "");

            MenuTap(AppResources.SWIPEMENU_HOME);
            WaitFor(() => Shown.BindingContext is ProgramModeViewModel vm && vm.InternalTemperature == 19.5m && !vm.AreConnectionProblems);
            MenuTap(AppResources.SWIPEMENU_SETTINGS);
            var settings = Top<SettingsMainViewModel>();
            WaitFor(() => settings.HouseName == "Home" && settings.ThermostatList?.Single().Name == "Living room");
        }
    }
}
