using System.Linq;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Settings.ViewModels;
using Galsarel.App.LibPages.XmlStoreData;
using RESTsrv.Client;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The settings and geofencing jobs from the program's start: a cached login with the seed's home,
    // its thermostat the stand-in at 127.0.0.1, the settings asked for as the side menu's entry does.
    public class SettingsJobsTests : JobTest
    {

        // A start with the seed user's saved login and home as the cloud numbers them (plant 2, gateway 3).
        static SettingsMainViewModel Home()
        {
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password) = ("user@example.com", "Password1");
            cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
            var plant = new PlantGWsInfo { ID = 2, Name = "Home", Lat = 45.46, Lng = 9.19 };
            plant.Gateways.Add(new GWsInfo(3, 2, "00:03:50:00:00:01", "Living room", "12345", 0, "") { IPAddress = "127.0.0.1" });
            cAppData.Instance.PlantGatewaysInfo = new System.Collections.Generic.List<PlantGWsInfo> { plant };
            (cAppData.Instance.PlantID, cAppData.Instance.GatewayID) = (2, 3);
            Launch();
            Navigate(enPagesType.Dashboard);
            WaitFor(() => Detail.NavigationStack.LastOrDefault()?.BindingContext is Galsarel.App.LibPages.Thermostat.ViewModels.ProgramModeViewModel vm && vm.InternalTemperature == 19.5m);
            // Logged in again in the background: the session the settings' calls carry.
            WaitFor(() => cAppData.Instance.Token != "");
            // The settings' guard is the process's: a request within 2 s of the last test's ends the app.
            WaitFor(() => !Galsarel.App.Common.Thermostat.Constants._IsStatusPageRequestProcessing);
            Navigate(enPagesType.Settings);
            WaitFor(() => Detail.NavigationStack.LastOrDefault()?.BindingContext is SettingsMainViewModel home && home.ThermostatList?.Count == 1);
            return Top<SettingsMainViewModel>();
        }

        static SettingsThermostatViewModel Thermostat()
        {
            var home = Home();
            Device.BeginInvokeOnMainThread(() => home.SelectedItem = home.ThermostatList[0]);
            var settings = Top<SettingsThermostatViewModel>();
            WaitFor(() => settings.IsHeating);
            return settings;
        }

        [Fact]
        public void TheHomesSettingsListItsThermostatsAndOpenItsLocation()
        {
            var home = Home();
            Assert.Equal("Living room", home.ThermostatList[0].Name);
            Assert.Equal("Home", home.HouseName);

            Location(home);
        }

        // The home's location page, as its settings open it with the cloud's plant.
        static SettingsLocationServicesViewModel Location(SettingsMainViewModel home)
        {
            Device.BeginInvokeOnMainThread(() => home.LocationServicesCommand.Execute(null));
            var location = Top<SettingsLocationServicesViewModel>();
            WaitFor(() => location.LocationAddress == "Via Roma 1");
            return location;
        }

        [Fact]
        public void GeofencingTurnedOnWithConsentAndARadiusReachesTheHome()
        {
            var location = Location(Home());
            location.LocationIsEnabled = true;
            Device.BeginInvokeOnMainThread(() => location.LocationStateChangedCommand.Execute(null));
            Answer(AppResources.YES_LP);
            WaitFor(() => Cloud().GetPlantData(2).Result.PlantData.GeolocEnable == 1);
            Assert.Equal(1, Cloud().GetUserInfo().Result.UserData.PrivacyGeolocalization);

            // The consent given holds the page busy for its half second, as a finger's next tap would wait.
            System.Threading.Thread.Sleep(1000);
            location.DistanceSliderValue = 20;
            Device.BeginInvokeOnMainThread(() => location.EditDistanceCommand.Execute(null));
            WaitFor(() => Cloud().GetPlantData(2).Result.PlantData.Threshold == 20);
        }

        [Fact]
        public void AThermostatRenamedReachesTheCloudAndItsConfiguration()
        {
            var settings = Thermostat();
            settings.EditNameCommand.Execute(null);
            settings.ThermostatName = "Kitchen";

            Device.BeginInvokeOnMainThread(() => settings.EditNameCommand.Execute(null));
            WaitFor(() => Says(AppResources.OPERATION_COMPLETED));
            WaitFor(() => Configuration().Friendly_name == "Kitchen");
            Assert.Equal("Kitchen", Cloud().GetGatewayInfo(2, 3).Result.ReturnedData.Description);
        }

        // The alert's button of that text pressed, once it shows.
        static void Answer(string text)
        {
            WaitFor(() => Popups.OfType<Button>().Any(b => string.Equals(b.Text, text, System.StringComparison.OrdinalIgnoreCase)));
            Device.BeginInvokeOnMainThread(() => Popups.OfType<Button>().First(b => string.Equals(b.Text, text, System.StringComparison.OrdinalIgnoreCase)).SendClicked());
        }

        static ThermostatConfigurationProvider Configuration() => new ThermostatConfigurationProvider("user@example.com", 2, 3);

        // A settings page opened from the thermostat's settings by its command, once it has appeared
        // (the platform's handler of Pushed, which raises Appearing, is the first).
        static T Open<T>(System.Windows.Input.ICommand command) where T : class
        {
            bool shown = false;
            ((NavigationPage)Main.Detail).Pushed += (sender, e) => shown |= e.Page.BindingContext is T;
            Device.BeginInvokeOnMainThread(() => command.Execute(null));
            WaitFor(() => shown);
            return Top<T>();
        }

        [Fact]
        public void TheBacklightSavedReachesTheThermostat()
        {
            var backlight = Open<SettingsBacklightViewModel>(Thermostat().ThermostatDisplayCommand);
            backlight.SelectedBacklightMode = AppResources.BACKLIGHT_LEVEL_OFF;
            backlight.LockTouchIsEnabled = false;

            Device.BeginInvokeOnMainThread(() => backlight.OkCommand.Execute(null));
            Top<SettingsThermostatViewModel>();
            Assert.Equal(("STAND_BY_BRIGHTNESS_OFF", "OFF"), (Configuration().Stand_by_brightness, Configuration().Key_user_interface_enable));
        }

        [Fact]
        public void AdvancedSettingsCalibrateTheThermostatAndTheCalibrationIsDeleted()
        {
            var thermostat = Thermostat();
            var advanced = Open<AdvancedSettingsViewModel>(thermostat.AdvancedSettingsCommand);
            advanced.SelectedBeepStatus = AppResources.ON_MODE;
            Device.BeginInvokeOnMainThread(() => advanced.CalibrateCommand.Execute(null));
            WaitFor(() => advanced.CalibrationSteps == CalibrationStatus.CalibrationInProgress);
            advanced.SelectedCalibrationValue = 20.0m;

            Device.BeginInvokeOnMainThread(() => advanced.OkCommand.Execute(null));
            Top<SettingsThermostatViewModel>();
            Assert.Equal(("ON", 0.5m), (Configuration().Buzzer_enable, decimal.Parse(Configuration().Ambient_temperature_calibration, System.Globalization.CultureInfo.InvariantCulture)));

            advanced = Open<AdvancedSettingsViewModel>(thermostat.AdvancedSettingsCommand);
            WaitFor(() => advanced.CalibrationSteps == CalibrationStatus.CalibrationDone);
            Device.BeginInvokeOnMainThread(() => advanced.DeleteCalibrationCommand.Execute(null));
            // Completed once the thermostat has taken the configuration with no calibration.
            WaitFor(() => Says(AppResources.OPERATION_COMPLETED) && advanced.CalibrationSteps == CalibrationStatus.NoCalibration);
        }
    
        [Fact]
        public void AThermostatRemovedLeavesTheHomeInTheCloud()
        {
            Thermostat();
            Device.BeginInvokeOnMainThread(() => Tap(Tree(Shown).OfType<ButtonNavigateLibPages>().First(b => Tree(b).OfType<Label>().Any(l => l.Text == AppResources.REMOVE_THERMOSTAT))));
            Answer(AppResources.ACCEPT_LP);
            WaitFor(() => Says(AppResources.ResourceManager.GetString("LOGIN_AFTER_DELETE_DEVICE")));
            Assert.Empty(Cloud().GetAllGatewaybyPlant(2).Result.GatewayId);
            WaitFor(() => DependencyService.Get<IConnectionService>().GetGatewayConnection(3) == null);
        }
    
        // The home's geolocation on and the user's consent given: this phone takes part once the background login has
        // registered it.
        static (SettingsMainViewModel, cClientREST) TakingPart()
        {
            var home = Home();
            var cloud = Cloud();
            cloud.PushPlantData(2, new cPushPlant { GeolocEnable = 1 }).Wait();
            var user = cloud.GetUserInfo().Result.UserData;
            user.PrivacyGeolocalization = 1;
            cloud.ModifyUser(user).Wait();
            WaitFor(() => cloud.GetDevicesGeolocalizedData(2).Result.DevicesData?.Length == 1);
            return (home, cloud);
        }

        [Fact]
        public void APhoneTakingPartIsSwitchedOffAndDeleted()
        {
            var (home, cloud) = TakingPart();
            var location = Location(home);
            var phone = location.Devices.Single(d => d.IsControlEnabled);

            phone.IsEnabled = false;
            Device.BeginInvokeOnMainThread(() => location.DeviceEnableToggleCommand.Execute(phone));
            WaitFor(() => cloud.GetDevicesGeolocalizedData(2).Result.DevicesData[0].Enable == "0");
            System.Threading.Thread.Sleep(1000); // the page's busy second after the switch
            Device.BeginInvokeOnMainThread(() => location.DeleteDeviceCommand.Execute(phone));
            WaitFor(() => cloud.GetDevicesGeolocalizedData(2).Result.DevicesData?.Length == 0 && !location.Devices.Contains(phone));
        }
    
        [Fact]
        public void GeofencingOnReportsLeavingAndComingHome()
        {
            var (home, cloud) = TakingPart();
            System.Environment.SetEnvironmentVariable("GALSAREL_LONGITUDE", "9.19");
            try
            {
                // 1,150 km south of home, the plant's threshold 500 km.
                System.Environment.SetEnvironmentVariable("GALSAREL_LATITUDE", "35.0");
                var location = Location(home);
                var phone = location.Devices.Single(d => d.IsControlEnabled);
                phone.IsEnabled = true;
                Device.BeginInvokeOnMainThread(() => location.DeviceEnableToggleCommand.Execute(phone));
                WaitFor(() => cloud.GetDevicesGeolocalizedData(2).Result.DevicesData[0].Enable == "1");
                System.Threading.Thread.Sleep(1000); // the page's busy second after the switch
                // The phone's last job and position are the process's: those of earlier tests' runs are not this phone's.
                (cAppData.Instance.LastJob, cAppData.Instance.LastLocation) = (System.DateTime.MinValue, System.DateTime.MinValue);
                location.LocationIsEnabled = true;
                Device.BeginInvokeOnMainThread(() => location.LocationStateChangedCommand.Execute(null));
                WaitFor(() => cloud.GetDevicesGeolocalizedData(2).Result.DevicesData[0].InOut == "1");

                cAppData.Instance.LastLocation = System.DateTime.MinValue; // the job takes a position 3 minutes after the last
                System.Environment.SetEnvironmentVariable("GALSAREL_LATITUDE", "45.46");
                WaitFor(() => cloud.GetDevicesGeolocalizedData(2).Result.DevicesData[0].InOut == "0");
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("GALSAREL_LATITUDE", null);
                System.Environment.SetEnvironmentVariable("GALSAREL_LONGITUDE", null);
            }
        }

        [Fact]
        public void AnotherThermostatAddedOpensCommissioning()
        {
            var home = Home();

            Device.BeginInvokeOnMainThread(() => home.AddThermostatCommand.Execute(null));
            WaitFor(() => Shown is cStartCommissioning);
            Assert.False(DependencyService.Get<IConnectionService>().GetGatewayConnection(3)?.LocalConnection ?? false);
        }

        [Fact]
        public void AThermostatMovedToAnotherWiFiOpensCommissioning()
        {
            Device.BeginInvokeOnMainThread(() => Thermostat().WiFiSettingsCommand.Execute(null));
            WaitFor(() => Shown is cStartCommissioning);
        }
    }
}
