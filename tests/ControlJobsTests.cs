using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.Thermostat.Pages;
using Galsarel.Stubs.Cloud;
using it.calravia.thermostat;
using Thermostat;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xunit;
using Program = Android.Runtime.Program;

namespace Galsarel.Tests
{
    // The thermostat control jobs from the program's start: a cached login with the seed's home, whose
    // thermostat (the stand-in) answers at 127.0.0.1; the home page asked for as the side menu's Home does.
    public class ControlJobsTests : JobTest, IClassFixture<Broker>
    {
        readonly Broker broker;
        ProgramModeViewModel program;

        public ControlJobsTests(Broker broker) => this.broker = broker;

        void Start(params GWsInfo[] others)
        {
            StartLoggedIn(enPagesType.Dashboard, others);
            if (others.Length == 0)
                Shown();
            else
                Top<DashboardViewModel>();
            // The page asked for restarts the connections: the thermostat's is up again.
            WaitFor(() => DependencyService.Get<App.LibPages.Service.IConnectionService>().GetGatewayConnection(1)?.LocalConnection == true);
        }

        new void Shown() => WaitFor(() => Detail.NavigationStack.LastOrDefault()?.BindingContext is ProgramModeViewModel vm && (program = vm).InternalTemperature == 19.5m && vm.Mode == ThermostatViewMode.Program);

        // A mode screen opened from the thermostat's screen by one of its buttons.
        static T Open<T>(System.Windows.Input.ICommand button) where T : class
        {
            Device.BeginInvokeOnMainThread(() => button.Execute(null));
            return Top<T>();
        }

        void Run(System.Windows.Input.ICommand ok, string mode, ThermostatViewMode shown)
        {
            Device.BeginInvokeOnMainThread(() => ok.Execute(null));
            WaitFor(() => device.Values("device_state")["mode"] == mode && program.Mode == shown);
        }

        [Fact]
        public void TheThermostatScreenShowsTheThermostatAndTheWeather()
        {
            Start();

            WaitFor(() => program.ExternalTemperature == 12.5m);
            Assert.Equal((19.5m, 20.0m), (program.InternalTemperature, program.SetPointTemperature));
        }

        // The thermostat not on the local network (no address): the app reaches it through the broker.
        [Fact]
        public void OverTheBrokerTheScreenShowsTheThermostatAndABoostReachesIt()
        {
            Environment.SetEnvironmentVariable("GALSAREL_MQTT_URL", broker.Url);
            Environment.SetEnvironmentVariable("GALSAREL_MQTT_CA", broker.Ca);
            using var remote = new ThermostatDevice(new ThermostatSettings { Port = 0, Password = Broker.Password, MqttUrl = broker.Url, MqttCa = broker.Ca, GatewayId = Broker.Gateway });
            remote.Start();
            var plant = new PlantGWsInfo { ID = 1, Name = "Home" };
            plant.Gateways.Add(new GWsInfo(Broker.Gateway, 1, "00:03:50:A0:00:01", "Living room", Broker.Password, 0, ""));
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo> { plant };
            (cAppData.Instance.PlantID, cAppData.Instance.GatewayID) = (1, Broker.Gateway);
            Launch();
            // The login the app keeps (its file is not there: the app starts with none).
            cAppDataLogin.Instance.User = Broker.User;
            Navigate(enPagesType.Dashboard);
            Shown();
            // The connection-problem banner, shown while the state had not come, goes once the connection is up.
            WaitFor(() => !program.AreConnectionProblems);

            var boost = Open<BoostModeViewModel>(program.SwitchToBoostModeClick);
            Device.BeginInvokeOnMainThread(() => boost.OkClick.Execute(null));
            WaitFor(() => remote.Values("device_state")["mode"] == "BOOST" && program.Mode == ThermostatViewMode.BoostMode);
        }

        [Fact]
        public void TheHomesDashboardOpensTheThermostatTapped()
        {
            Start(new GWsInfo(2, 1, "00:03:50:00:00:02", "Bedroom", "12345", 0, ""));
            WaitFor(() => Detail.NavigationStack.LastOrDefault()?.BindingContext is DashboardViewModel);
            var dashboard = (DashboardViewModel)Detail.NavigationStack.Last().BindingContext;
            WaitFor(() => dashboard.Thermostat1.Gateway?.ID == 1 && dashboard.Thermostat2.Gateway?.ID == 2);

            Device.BeginInvokeOnMainThread(() => dashboard.Thermostat1.ThermostatSelectedCommand.Execute(null));
            Shown();
        }

        [Fact]
        public void AManualTemperatureUntilTomorrowReachesTheThermostat()
        {
            Start();
            var manual = Open<ManualModeViewModel>(program.SwitchToManualModeClick);
            manual.SelectedDay = AppResources.THERMOSTAT_TOMORROW;
            manual.SelectedTemperature = 23.5m;

            Run(manual.OkClick, "MANUAL", ThermostatViewMode.Manual);
            Assert.Equal("23.5", device.Values("device_state")["setpoint"]);
            Assert.Equal(23.5m, program.SetPointTemperature);
        }

        [Fact]
        public void ABoostReachesTheThermostat()
        {
            Start();
            var boost = Open<BoostModeViewModel>(program.SwitchToBoostModeClick);

            Run(boost.OkClick, "BOOST", ThermostatViewMode.BoostMode);
        }

        [Fact]
        public void FrostProtectionForeverReachesTheThermostatAndTheScheduleComesBack()
        {
            Start();
            var off = Open<OffModeViewModel>(program.SwitchToOffModeClick);
            off.SelectedDay = AppResources.THERMOSTAT_FOREVER;

            Run(off.OkClick, "PROTECTION", ThermostatViewMode.ThermostatOff);
            Run(program.CancelClick, "AUTOMATIC", ThermostatViewMode.Program);
        }
    
        [Fact]
        public void TheSettingsSwitchTheThermostatToCooling()
        {
            Start();
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(string.Empty, CommunicationMessage.Cross_NavigateRequested.ToString(), enPagesType.Settings));
            WaitFor(() => Detail.NavigationStack.Last().BindingContext is SettingsMainViewModel main && main.ThermostatList?.Count == 1);
            var home = (SettingsMainViewModel)Detail.NavigationStack.Last().BindingContext;
            Device.BeginInvokeOnMainThread(() => home.SelectedItem = home.ThermostatList[0]);
            WaitFor(() => Detail.NavigationStack.Last().BindingContext is SettingsThermostatViewModel);
            var settings = (SettingsThermostatViewModel)Detail.NavigationStack.Last().BindingContext;
            WaitFor(() => settings.IsHeating);
            settings.IsCooling = true;

            Device.BeginInvokeOnMainThread(() => settings.ChangeThermostatModeCommandAccept.Execute(null));
            WaitFor(() => device.Values("device_state")["function"] == "COOLING");
            Assert.Equal("MANUAL", device.Values("device_state")["mode"]);
            Assert.True(settings.IsCooling);
        }
    
        [Fact]
        public void TheWholeHouseOffBoostAndAwayReachTheThermostatAndListTheOneThatFailed()
        {
            Start(new GWsInfo(2, 1, "00:03:50:00:00:02", "Bedroom", "12345", 0, ""));
            var dashboard = Top<DashboardViewModel>();
            var off = Open<App.LibPages.AllHouse.ViewModels.OffModeViewModel>(dashboard.AllHouseOffCommand);
            off.SelectedDay = AppResources.THERMOSTAT_FOREVER;

            Device.BeginInvokeOnMainThread(() => off.ConfirmCommand.Execute(null));
            WaitFor(() => Popups.OfType<Label>().Any(l => l.Text?.StartsWith(AppResources.UNABLE_TO_SEND_COMMAND_TO_GWS) == true));
            Assert.Equal("PROTECTION", device.Values("device_state")["mode"]);
            Assert.EndsWith("\n\nBedroom (" + AppResources.GENERIC_ERROR + ").", Popups.OfType<Label>().Last().Text);

            Device.BeginInvokeOnMainThread(() => Detail.PopAsync());
            var boost = Open<App.LibPages.AllHouse.ViewModels.BoostModeViewModel>(dashboard.AllHouseBoostCommand);
            Device.BeginInvokeOnMainThread(() => boost.OkClick.Execute(null));
            WaitFor(() => device.Values("device_state")["mode"] == "BOOST");

            Device.BeginInvokeOnMainThread(() => Detail.PopAsync());
            var away = Open<App.LibPages.AllHouse.ViewModels.AwayModeViewModel>(dashboard.AllHouseManualCommand);
            away.SelectedDay = AppResources.THERMOSTAT_FOREVER;
            Device.BeginInvokeOnMainThread(() => away.OkClick.Execute(null));
            WaitFor(() => device.Values("device_state")["mode"] == "MANUAL");
        }

        [Fact]
        public void ACommandTheThermostatRefusesShowsTheError()
        {
            Start();
            var boost = Open<BoostModeViewModel>(program.SwitchToBoostModeClick);
            device.Refusal = "400";

            Device.BeginInvokeOnMainThread(() => boost.OkClick.Execute(null));
            WaitFor(() => Popups.OfType<Label>().Any(l => l.Text == AppResources.GENERIC_ERROR));
            Assert.IsType<BoostModeViewModel>(Detail.NavigationStack.Last().BindingContext);
            Assert.Equal("AUTOMATIC", device.Values("device_state")["mode"]);
        }

        [Fact]
        public void AThermostatThatDoesNotAnswerShowsTheError()
        {
            Start();
            var manual = Open<ManualModeViewModel>(program.SwitchToManualModeClick);
            manual.SelectedDay = AppResources.THERMOSTAT_FOREVER;
            device.Dispose();

            Device.BeginInvokeOnMainThread(() => manual.OkClick.Execute(null));
            WaitFor(() => Popups.OfType<Label>().Any(l => l.Text == AppResources.GENERIC_ERROR));
            Assert.IsType<ManualModeViewModel>(Detail.NavigationStack.Last().BindingContext);
        }
    }
}
