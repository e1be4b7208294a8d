/*
 * Drives the app's settings pages from a logged-in start and checks each change where it lands: in
 * the cloud's records read through Cloud(), in the thermostat's configuration read through
 * ThermostatConfigurationProvider, or on the pages shown. Home and Thermostat open the settings
 * list and a thermostat's page. Location, GeofencingOn and Phone build on them, so each test
 * starts from the step it needs. Every interaction goes through JobTest's helpers: Tap and Press
 * run on the main thread, WaitFor polls for up to about a minute, and WhenFree waits out a page's
 * busy flag before the next tap. The tests use the records StartLoggedIn numbers: plant 2 and
 * gateway 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.ListViews;
using Galsarel.App.LibPages.Commons.Controls.Switches;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Settings.ViewModels;
using Galsarel.App.LibPages.XmlStoreData;
using Syncfusion.SfPicker.XForms;
using Syncfusion.SfRangeSlider.XForms;
using Xamarin.Forms;
using Xunit;
using ImageButton = Galsarel.App.LibPages.ImageButton;

namespace Galsarel.Tests
{
    // The settings and geofencing jobs from the program's start: a saved login with the seed's home, its thermostat
    // the stand-in at 127.0.0.1, the settings opened by the side menu's row.
    public class SettingsJobsTests : JobTest
    {
        /// <summary>
        /// Logs in with the saved login and opens the settings row. It then waits until the
        /// thermostat list holds exactly one entry, because the list fills after the page appears.
        /// Callers read ThermostatList[0] and rely on that count.
        /// </summary>
        internal static SettingsMainViewModel Home()
        {
            StartLoggedIn(AppResources.SWIPEMENU_SETTINGS);
            var home = Top<SettingsMainViewModel>();
            WaitFor(() => home.ThermostatList?.Count == 1);
            return home;
        }

        // The home's thermostat tapped in the settings' list (its row's tap recognizer).
        internal static SettingsThermostatViewModel Thermostat()
        {
            // The row is the first StackLayout with a gesture recognizer inside the list's cells.
            // Single throws if the page shows more than one ThermostatListView. Tap then fires
            // that row's first TapGestureRecognizer.
            Tap(Ui(() => Cells(Tree(Shown).OfType<ThermostatListView>().Single()).SelectMany(Tree).OfType<StackLayout>().First(s => s.GestureRecognizers.Count > 0)));
            var settings = Top<SettingsThermostatViewModel>();
            // "Living room" is the gateway name StartLoggedIn stores, so once it shows, the page
            // has read its thermostat.
            WaitFor(() => settings.ThermostatName == "Living room");
            return settings;
        }

        /// <summary>
        /// Reads the cells the list has built from its template. The cast throws if any cell is not
        /// a ViewCell. Each cell's view is returned so Tree can search inside the row.
        /// </summary>
        static IEnumerable<View> Cells(ListView list) => ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<ViewCell>().Select(c => c.View);

        [Fact]
        public void TheHomesSettingsListItsThermostatsAndOpenItsLocation()
        {
            var home = Home();
            // Both names come from the plant and gateway that StartLoggedIn stores before launch.
            Assert.Equal("Living room", home.ThermostatList[0].Name);
            Assert.Equal("Home", home.HouseName);

            Location(home);
        }

        // The home's location page, as its settings' row opens it with the cloud's plant, once it takes taps.
        static SettingsLocationServicesViewModel Location(SettingsMainViewModel home)
        {
            // Press first waits until the command can execute, then taps whichever control on
            // screen or in a popup is bound to it.
            Press(home.LocationServicesCommand);
            var location = Top<SettingsLocationServicesViewModel>();
            // StartLoggedIn sets no address, so this value can only have arrived from the cloud's
            // plant record.
            WaitFor(() => location.LocationAddress == "Via Roma 1");
            // Without this wait, the caller's next tap could be dropped while the page's load
            // still counts as running.
            WhenFree(location);
            return location;
        }

        // The location page's own controls: its device list's header.
        static List<Element> Header() => Ui(() => Tree(Tree(Shown).OfType<DevicesListView>().Single().HeaderElement));

        // The location's switch (its covering button) tapped on and the user's consent given.
        static SettingsLocationServicesViewModel GeofencingOn(SettingsMainViewModel home)
        {
            var location = Location(home);
            // The switch itself is not tapped. A Button sharing its Grid covers it and takes the
            // click, so the first Button whose parent Grid holds a SyncFSwitch is chosen.
            Tap(Header().OfType<Button>().First(b => b.Parent is Grid g && g.Children.OfType<SyncFSwitch>().Any()));
            // Alerts show their button texts in upper case, hence ToUpper. Answer waits for the
            // popup before tapping.
            Answer(AppResources.YES_LP.ToUpper());
            // Each poll logs in afresh through Cloud() and reads plant 2 until GeolocEnable is 1.
            WaitFor(() => Cloud().GetPlantData(2).Result.PlantData.GeolocEnable == 1);
            // Both flags must hold before callers work with the page's header or device rows.
            WaitFor(() => location.LocationIsEnabled && location.UserCanEdit);
            return location;
        }

        [Fact]
        public void GeofencingTurnedOnWithConsentAndARadiusReachesTheHome()
        {
            var location = GeofencingOn(Home());
            // The consent answered in the popup is stored on the user, not the plant.
            Assert.Equal(1, Cloud().GetUserInfo().Result.UserData.PrivacyGeolocalization);

            WhenFree(location);
            // Setting Value only moves the slider on the main thread. Nothing is saved until the
            // button beside it is tapped.
            Ui(() => Header().OfType<SfRangeSlider>().Single().Value = 20);
            // The save button is the ImageButton whose parent Grid holds the slider. Tap forwards
            // to its inner DefaultButton.
            Tap(Header().OfType<ImageButton>().First(b => b.Parent is Grid g && g.Children.OfType<SfRangeSlider>().Any()));
            WaitFor(() => Cloud().GetPlantData(2).Result.PlantData.Threshold == 20);
        }

        [Fact]
        public void TheHomesAddressEditedIsLocatedAndReachesTheCloud()
        {
            // Sends geocoding requests to the local cloud server's address under
            // /maps/api/geocode/json, so locating the address needs no outside service. It is set
            // before the app starts.
            Environment.SetEnvironmentVariable("GALSAREL_GEOCODE_URL", Environment.GetEnvironmentVariable("GALSAREL_API_URL") + "/maps/api/geocode/json");
            var location = Location(Home());
            // One button both enters edit mode and, tapped again, confirms the edit. It is
            // identified by its ClickCommand.
            var edit = Header().OfType<ImageButton>().First(b => b.ClickCommand == location.EditLocationCommand);
            Tap(edit);
            WaitFor(() => location.IsInEditNameMode);
            // The address entry is the visible EntryLibPages inside a Grid in the header.
            Ui(() => Header().OfType<EntryLibPages>().First(e => e.IsVisible && e.Parent is Grid).Text = "Via Po 10");

            Tap(edit);
            // StartsWith allows the saved address to carry more text after the typed street.
            WaitFor(() => Cloud().GetPlantData(2).Result.PlantData.Address.StartsWith("Via Po 10"));
            // 45.07 differs from the 45.46 that StartLoggedIn stored, so the latitude must come
            // from the geocode answer.
            Assert.Equal(45.07, Cloud().GetPlantData(2).Result.PlantData.Lat);
            WaitFor(() => !location.IsInEditNameMode && location.LocationAddress.StartsWith("Via Po 10"));
        }

        [Fact]
        public void AThermostatRenamedReachesTheCloudAndItsConfiguration()
        {
            Home();
            var settings = Thermostat();
            // The new name has to reach the thermostat's configuration as well as the cloud, so
            // the page must be connected first.
            WaitFor(() => settings.IsConnected);
            Press(settings.EditNameCommand);
            WaitFor(() => settings.IsInEditNameMode);
            Ui(() => Tree(Shown).OfType<EntryLibPages>().First(e => e.IsVisible).Text = "Kitchen");

            Press(settings.EditNameCommand);
            WaitFor(() => Says(AppResources.OPERATION_COMPLETED));
            // The configuration is read for the seed user, plant 2 and gateway 3.
            WaitFor(() => Configuration().Friendly_name == "Kitchen");
            Assert.Equal("Kitchen", Cloud().GetGatewayInfo(2, 3).Result.ReturnedData.Description);
        }

        static ThermostatConfigurationProvider Configuration() => new ThermostatConfigurationProvider("user@example.com", 2, 3);

        // A settings page opened from the thermostat's settings by its row, once it has appeared.
        static T Open<T>(ICommand command) where T : class
        {
            Press(command);
            // The page counts as appeared once the shown page's binding context is T and it shows
            // a picker. Top then returns the view model on top of the stack.
            WaitFor(() => Shown.BindingContext is T && Tree(Shown).OfType<SfPicker>().Any());
            return Top<T>();
        }

        // The picker its button opens, turned to the item and confirmed with its OK.
        static void Pick(DefaultButton opener, object item)
        {
            Tap(opener);
            Ui(() =>
            {
                // Only the picker just opened may be open; Single throws otherwise.
                var picker = Tree(Shown).OfType<SfPicker>().Single(p => p.IsOpen);
                // Setting SelectedItem directly takes the place of turning the picker's wheels.
                picker.SelectedItem = item;
                // OK sits in the picker's footer, and its text is matched in upper case.
                Tap(Tree(picker.FooterView).OfType<DefaultButton>().First(b => b.Text == AppResources.OK.ToUpper()));
            });
            // Callers act only once every picker has closed.
            WaitFor(() => !Tree(Shown).OfType<SfPicker>().Any(p => p.IsOpen));
        }

        /// <summary>
        /// A picker's opener is the button whose text is the current value, for example the view
        /// model's selected mode.
        /// </summary>
        static DefaultButton Showing(string text) => Ui(() => Tree(Shown).OfType<DefaultButton>().First(b => b.Text == text));

        [Fact]
        public void TheBacklightSavedReachesTheThermostat()
        {
            Home();
            var backlight = Open<SettingsBacklightViewModel>(Thermostat().ThermostatDisplayCommand);
            // Its picker lists the four modes, each once.
            Assert.Equal(4, Ui(() => Tree(Shown).OfType<SfPicker>().Select(p => p.ItemsSource).OfType<ICollection<string>>()
                .Single(modes => modes.Contains(AppResources.BACKLIGHT_LEVEL_CUSTOM)).Count));
            // Choosing Off is what enables the touch lock switch the next lines wait for and tap.
            Pick(Showing(backlight.SelectedBacklightMode), AppResources.BACKLIGHT_LEVEL_OFF);
            WaitFor(() => backlight.LockTouchIsEnabled);
            // This taps the lock switch's covering button, found as for the location switch.
            Tap(Tree(Shown).OfType<Button>().First(b => b.Parent is Grid g && g.Children.OfType<SyncFSwitch>().Any()));

            Press(backlight.OkCommand);
            Top<SettingsThermostatViewModel>();
            // Both configuration values are compared in one tuple, so a failure shows them
            // together.
            Assert.Equal(("STAND_BY_BRIGHTNESS_OFF", "OFF"), (Configuration().Stand_by_brightness, Configuration().Key_user_interface_enable));
        }

        [Fact]
        public void AdvancedSettingsCalibrateTheThermostatAndTheCalibrationIsDeleted()
        {
            Home();
            var thermostat = Thermostat();
            var advanced = Open<AdvancedSettingsViewModel>(thermostat.AdvancedSettingsCommand);
            // The beep setting is changed together with the calibration and checked after a single
            // OK.
            Pick(Showing(advanced.SelectedBeepStatus), AppResources.ON_MODE);
            Press(advanced.CalibrateCommand);
            WaitFor(() => advanced.CalibrationSteps == CalibrationStatus.CalibrationInProgress);
            // The calibration's value, the thermostat's reading at first, set to the room's 20.0.
            Pick(Showing("19.5"),
                new System.Collections.ObjectModel.ObservableCollection<object> { "20", System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator, "0" });
            // The three columns are the whole part, the decimal separator and the tenths. The
            // separator is taken from the current UI culture to match what the picker lists.
            WaitFor(() => advanced.SelectedCalibrationValue == 20.0m);

            Press(advanced.OkCommand);
            Top<SettingsThermostatViewModel>();
            // Setting the room to 20.0 against the thermostat's reading of 19.5 gives 20.0 − 19.5
            // = 0.5. The value is parsed with the invariant culture, so the machine's separator
            // does not matter.
            Assert.Equal(("ON", 0.5m), (Configuration().Buzzer_enable, decimal.Parse(Configuration().Ambient_temperature_calibration, System.Globalization.CultureInfo.InvariantCulture)));

            advanced = Open<AdvancedSettingsViewModel>(thermostat.AdvancedSettingsCommand);
            // The reopened page must show the saved calibration as done before it can be deleted.
            WaitFor(() => advanced.CalibrationSteps == CalibrationStatus.CalibrationDone);
            Press(advanced.DeleteCalibrationCommand);
            // Completed once the thermostat has taken the configuration with no calibration.
            WaitFor(() => Says(AppResources.OPERATION_COMPLETED) && advanced.CalibrationSteps == CalibrationStatus.NoCalibration);
        }

        // The home's thermostat removed: the cloud drops it, the app goes home and no longer lists it.
        [Fact]
        public void AThermostatRemovedLeavesTheHomeInTheCloudAndTheApp()
        {
            Home();
            Thermostat();
            // The remove row is the ButtonNavigateLibPages whose label shows the REMOVE_THERMOSTAT
            // text.
            Tap(Tree(Shown).OfType<ButtonNavigateLibPages>().First(b => Tree(b).OfType<Label>().Any(l => l.Text == AppResources.REMOVE_THERMOSTAT)));
            Answer(AppResources.ACCEPT_LP.ToUpper());
            // This message is looked up by key through ResourceManager.
            WaitFor(() => Says(AppResources.ResourceManager.GetString("LOGIN_AFTER_DELETE_DEVICE")));
            Assert.Empty(Cloud().GetAllGatewaybyPlant(2).Result.GatewayId);
            // The connection service must drop gateway 3 once the cloud no longer lists it.
            WaitFor(() => DependencyService.Get<IConnectionService>().GetGatewayConnection(3) == null);

            // The app leaves the thermostat's page, and its single plant keeps no gateways.
            WaitFor(() => !(Shown is SettingsThermostatView) && cAppData.Instance.PlantGatewaysInfo.Single().Gateways.Count == 0);
            MenuTap(AppResources.SWIPEMENU_SETTINGS);
            // Reopening settings from the menu shows the same home with an empty thermostat list.
            WaitFor(() => Shown.BindingContext is SettingsMainViewModel home && home.HouseName == "Home" && home.ThermostatList?.Count == 0);
        }

        // The home's geolocation switched on on its page, then this phone (registered by the background login) taking
        // part by its row's switch.
        static (SettingsLocationServicesViewModel, DeviceListViewItem) Phone()
        {
            var home = Home();
            // The cloud must already list one geolocated device for plant 2 before geofencing is
            // switched on.
            WaitFor(() => Cloud().GetDevicesGeolocalizedData(2).Result.DevicesData?.Length == 1);
            var location = GeofencingOn(home);
            // The phone is the only device whose control is enabled; Single throws otherwise.
            var phone = location.Devices.Single(d => d.IsControlEnabled);
            WhenFree(location);
            // The row's first Button is its switch's covering button.
            Tap(InRow<Button>(phone, b => true));
            WaitFor(() => Cloud().GetDevicesGeolocalizedData(2).Result.DevicesData[0].Enable == "1");
            return (location, phone);
        }

        // A control of the phone's row in the location page's list (its switch's covering button, its bin).
        static T InRow<T>(DeviceListViewItem phone, Func<T, bool> which) where T : Element
            => Ui(() => Cells(Tree(Shown).OfType<DevicesListView>().Single()).Where(v => v.BindingContext == phone).SelectMany(Tree).OfType<T>().First(which));

        [Fact]
        public void APhoneTakesPartIsRenamedAndDeleted()
        {
            var (location, phone) = Phone();
            WhenFree(location);
            // The edit, confirm and bin buttons of a row are told apart by their image file names.
            Tap(InRow<ImageButton>(phone, b => Image(b) == "program_edit.png"));
            WaitFor(() => phone.IsInEditMode);
            Ui(() => InRow<Entry>(phone, e => e.IsVisible).Text = "Anna's phone");
            Tap(InRow<ImageButton>(phone, b => Image(b) == "confirm.png"));
            WaitFor(() => Cloud().GetDevicesGeolocalizedData(2).Result.DevicesData[0].DeviceDescription == "Anna's phone");

            WhenFree(location);
            Tap(InRow<ImageButton>(phone, b => Image(b) == "img_basket.png"));
            Answer(AppResources.OK.ToUpper());
            // Deletion must show both in the cloud and in the page's device list.
            WaitFor(() => Cloud().GetDevicesGeolocalizedData(2).Result.DevicesData?.Length == 0 && !location.Devices.Contains(phone));
        }

        /// <summary>
        /// Returns null when the button's image is not a file image.
        /// </summary>
        static string Image(ImageButton button) => (button.Source as FileImageSource)?.File;

        // Geofencing on and this phone 1,150 km south of home (the threshold 500 km) taking part; a quarter of an hour
        // later a radius saved: the background job the home's update schedules reports the phone out.
        [Fact]
        public void GeofencingOnReportsLeavingHome()
        {
            Environment.SetEnvironmentVariable("GALSAREL_LATITUDE", "35.0");
            // The longitude equals the home's 9.19, so the phone's distance from home is purely
            // north–south.
            Environment.SetEnvironmentVariable("GALSAREL_LONGITUDE", "9.19");
            var (location, _) = Phone();

            // The job runs once in 14 minutes: the one the switch scheduled ran a quarter of an hour ago.
            cAppData.Instance.LastJob = DateTime.Now.AddMinutes(-15);
            // The page must take the slider's save tap after the switch's operation.
            WhenFree(location);
            Ui(() => Header().OfType<SfRangeSlider>().Single().Value = 50);
            Tap(Header().OfType<ImageButton>().First(b => b.Parent is Grid g && g.Children.OfType<SfRangeSlider>().Any()));
            // The report is made by the background job, so only the cloud's device record is
            // polled.
            WaitFor(() => Cloud().GetDevicesGeolocalizedData(2).Result.DevicesData[0].InOut == "1");
        }

        [Fact]
        public void AnotherThermostatAddedOpensCommissioning()
        {
            var home = Home();

            Press(home.AddThermostatCommand);
            // Adding a thermostat leaves settings for the commissioning page.
            WaitFor(() => Shown is cStartCommissioning);
            // Gateway 3 must not be left on a local connection; a missing connection counts as not
            // local.
            Assert.False(DependencyService.Get<IConnectionService>().GetGatewayConnection(3)?.LocalConnection ?? false);
        }

        [Fact]
        public void AThermostatMovedToAnotherWiFiOpensCommissioning()
        {
            Home();
            Press(Thermostat().WiFiSettingsCommand);
            // Moving to another Wi-Fi uses the same commissioning page as adding a thermostat.
            WaitFor(() => Shown is cStartCommissioning);
        }
    }
}
