/*
 * Drives the thermostat screens through the app's own controls after a start with the saved login,
 * and checks each change twice: in the device's recorded "device_state" values and in the view
 * model the screen shows. Start opens Home, waits for the program-mode screen, then for gateway
 * 3's local connection. Screen stores that screen's view model in the program field, which Ok and
 * the tests read afterwards, so Screen must have succeeded first. Choose works the pickers as a
 * user does: it taps a button, sets the open picker's item and taps its OK. StartTwo adds a second
 * thermostat to the cloud data and to the login before the start.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.ListViews;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Syncfusion.SfPicker.XForms;
using Thermostat;
using Xamarin.Forms;
using Xunit;
using AllHouse = Galsarel.App.LibPages.AllHouse.ViewModels;

namespace Galsarel.Tests
{
    // The thermostat control jobs from the program's start: the seed user's saved login and home, whose
    // thermostat (the stand-in) answers at 127.0.0.1; the side menu's Home opens its screen.
    public class ControlJobsTests : JobTest
    {
        /// <summary>
        /// Null until Screen's wait sees a ProgramModeViewModel on top; any test that reads it must
        /// first call Start or Screen.
        /// </summary>
        ProgramModeViewModel program;

        /// <summary>
        /// The order matters: the login must open Home before Screen can find the page, and the
        /// tests send commands only after gateway 3 is connected locally.
        /// </summary>
        void Start()
        {
            StartLoggedIn(AppResources.SWIPEMENU_HOME);
            Screen();
            Connected(3);
        }

        // The page asked for restarts the connections: the thermostats' are up again.
        static void Connected(params int[] gateways) => WaitFor(() => gateways.All(id => DependencyService.Get<IConnectionService>().GetGatewayConnection(id)?.LocalConnection == true));

        /// <summary>
        /// The assignment inside the predicate runs on every poll that finds the right type, so
        /// program always holds the latest top view model; the wait ends only when it shows 19.5
        /// inside and no connection problems.
        /// </summary>
        void Screen() => WaitFor(() => Detail.NavigationStack.LastOrDefault()?.BindingContext is ProgramModeViewModel vm && (program = vm).InternalTemperature == 19.5m && !vm.AreConnectionProblems);

        // A home of two thermostats, in the cloud and on the phone: the Bedroom's stand-in answers at 127.0.0.2.
        DashboardViewModel StartTwo(ThermostatDevice bedroom)
        {
            // The second device's entry is spliced in by plain text replacement right after the
            // first entry's closing text; if the seed's spacing differs, Replace changes nothing
            // and the home keeps one thermostat.
            cloud.Load(File.ReadAllText("../../../../stubs/Cloud/seed.json").Replace("\"PswOpen\": \"12345\" }", "\"PswOpen\": \"12345\" }, { \"MacAddress\": \"00:03:50:00:00:02\", \"Description\": \"Bedroom\", \"PswOpen\": \"12345\" }"));
            // The device is started before the login so that the connection to gateway 4 can come
            // up during the start.
            bedroom.Start();
            // The extra gateway, id 4, carries the same address and MAC as Bedroom(), and the same
            // name as the cloud entry added above.
            StartLoggedIn(AppResources.SWIPEMENU_HOME, new GWsInfo(4, 2, "00:03:50:00:00:02", "Bedroom", "12345", 0, "") { IPAddress = "127.0.0.2" });
            var dashboard = Top<DashboardViewModel>();
            // Both gateways must be connected locally before a test taps a tile or sends a
            // whole-house command.
            Connected(3, 4);
            return dashboard;
        }

        static ThermostatDevice Bedroom() => new ThermostatDevice(new ThermostatSettings { Address = "127.0.0.2", Mac = "00:03:50:00:00:02" });

        // A value chosen as a finger chooses it: the button showing the value opens its picker, the wheels turn, OK.
        internal static void Choose(string shown, object value) => Choose(Ui(() => Tree(Shown).OfType<DefaultButton>().First(b => b.Text == shown)), value);

        /// <summary>
        /// The picker is looked up only after some SfPicker in the shown tree reports IsOpen.
        /// Setting the item and tapping OK happen in a single UI call, so the picker cannot close
        /// in between.
        /// </summary>
        internal static void Choose(Element button, object value)
        {
            Tap(button);
            WaitFor(() => Tree(Shown).OfType<SfPicker>().Any(p => p.IsOpen));
            Ui(() =>
            {
                var picker = Tree(Shown).OfType<SfPicker>().First(p => p.IsOpen);
                picker.SelectedItem = value;
                // The OK is searched inside the picker's own tree. Other buttons on the page
                // therefore cannot match, even when their text is the same.
                Tap(Tree(picker).OfType<DefaultButton>().First(b => b.Text == AppResources.OK.ToUpper()));
            });
        }

        /// <summary>
        /// The three values are the wheels' items: the whole part, the culture's separator and the
        /// tenth. For example, ("23", "5") gives {"23", ".", "5"} in English and {"23", ",", "5"}
        /// in Dutch.
        /// </summary>
        internal static ObservableCollection<object> Temperature(string whole, string tenth) => new ObservableCollection<object> { whole, CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator, tenth };

        // The OK of a mode page: the thermostat takes the mode and the screen shows it.
        void Ok(System.Windows.Input.ICommand ok, string mode, ThermostatViewMode shown)
        {
            Press(ok);
            // The wait covers both sides: the mode string the thermostat stored, and the mode the
            // program screen shows after it.
            WaitFor(() => device.Values("device_state")["mode"] == mode && program.Mode == shown);
        }

        [Fact]
        public void TheThermostatScreenShowsTheThermostatAndTheWeather()
        {
            Start();

            // The outdoor temperature is awaited on its own before the tuple is checked against
            // the first reading.
            WaitFor(() => program.ExternalTemperature == 12.5m);
            Assert.Equal((19.5m, 20.0m, ThermostatViewMode.Program), (program.InternalTemperature, program.SetPointTemperature, program.Mode));
        }

        [Fact]
        public void TheHomesDashboardOpensTheThermostatTapped()
        {
            using var bedroom = Bedroom();
            var dashboard = StartTwo(bedroom);

            // The tile is found by its binding context, so the second thermostat is opened
            // whatever order the tiles are drawn in.
            Tap(Ui(() => Tree(Shown).OfType<DashboardItemView>().First(t => t.BindingContext == dashboard.Thermostat2)));
            Screen();
            // The location name is compared with its surrounding spaces. The gateway id shows that
            // the app switched to the Bedroom's gateway.
            Assert.Equal((" Bedroom ", 4), (program.LocationName, cAppData.Instance.GatewayID));
        }

        [Fact]
        public void AManualTemperatureUntilTomorrowReachesTheThermostat()
        {
            Start();
            Press(program.SwitchToManualModeClick);
            var manual = Top<ManualModeViewModel>();
            Choose(manual.SelectedDay, AppResources.THERMOSTAT_TOMORROW);
            // "20.0" is the text of the button that shows the current setpoint; the wheels are
            // then set to 23 and 5.
            Choose("20.0", Temperature("23", "5"));
            WaitFor(() => manual.SelectedTemperature == 23.5m);

            Ok(manual.OkClick, "MANUAL", ThermostatViewMode.Manual);
            // The device receives the setpoint as text with a decimal point.
            Assert.Equal("23.5", device.Values("device_state")["setpoint"]);
            Assert.Equal(23.5m, program.SetPointTemperature);
        }

        // On a phone in Dutch (dates with dashes, decimal commas), manual mode until a day picked by its date: the setpoint goes with a decimal point.
        [Fact]
        public void OnADutchPhoneManualModeUntilADateReachesTheThermostat()
        {
            // Both default thread cultures are set before Start, so threads created after this
            // format numbers and dates in Dutch.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("nl-NL");
            Start();
            Press(program.SwitchToManualModeClick);
            var manual = Top<ManualModeViewModel>();
            // The day is chosen by its index in DayItems rather than by its shown text, so no date
            // has to be written in Dutch format.
            Choose(manual.SelectedDay, manual.DayItems[4]);

            Ok(manual.OkClick, "MANUAL", ThermostatViewMode.Manual);
            // Even under a comma culture, the setpoint reaches the device as "20.0".
            Assert.Equal("20.0", device.Values("device_state")["setpoint"]);
        }

        [Fact]
        public void ABoostReachesTheThermostat()
        {
            Start();
            Press(program.SwitchToBoostModeClick);

            Ok(Top<BoostModeViewModel>().OkClick, "BOOST", ThermostatViewMode.BoostMode);
        }

        [Fact]
        public void FrostProtectionForeverReachesTheThermostatAndTheScheduleComesBack()
        {
            Start();
            Press(program.SwitchToOffModeClick);
            var off = Top<OffModeViewModel>();
            Choose(off.SelectedDay, AppResources.THERMOSTAT_FOREVER);

            Ok(off.OkClick, "PROTECTION", ThermostatViewMode.ThermostatOff);
            // The cancel is pressed only once its command can execute after the off mode is shown.
            WaitFor(() => program.CancelClick.CanExecute(null));
            Ok(program.CancelClick, "AUTOMATIC", ThermostatViewMode.Program);
        }

        [Fact]
        public void TheSettingsSwitchTheThermostatToCooling()
        {
            StartLoggedIn(AppResources.SWIPEMENU_SETTINGS);
            WaitFor(() => Top<SettingsMainViewModel>().ThermostatList?.Count == 1);
            // The thermostat row is reached through the list's templated cells: the first
            // StackLayout in them that has a gesture recognizer.
            Tap(Ui(() => ((ITemplatedItemsView<Cell>)Tree(Shown).OfType<ThermostatListView>().Single()).TemplatedItems.Cast<ViewCell>().SelectMany(c => Tree(c.View)).OfType<StackLayout>().First(s => s.GestureRecognizers.Count > 0)));
            var settings = Top<SettingsThermostatViewModel>();
            WaitFor(() => settings.IsHeating);
            Tap(Control<DefaultButton>("imgOptTerm2"));

            // The switch to cooling asks for confirmation; the answer button's text is the
            // localized CONFIRM_DELETE in upper case.
            Answer(AppResources.CONFIRM_DELETE.ToUpper());
            WaitFor(() => device.Values("device_state")["function"] == "COOLING");
            // Switching the function also leaves the device in MANUAL mode.
            Assert.Equal("MANUAL", device.Values("device_state")["mode"]);
            Assert.True(settings.IsCooling);
        }

        // Off for the whole house, then its cancel: the tiles show their schedules again and the whole-house
        // buttons are back; a boost the Bedroom refuses, listed; away.
        [Fact]
        public void TheWholeHouseOffBoostAndAwayReachTheThermostatsAndListTheOneThatFailed()
        {
            using var bedroom = Bedroom();
            var dashboard = StartTwo(bedroom);
            Press(dashboard.AllHouseOffCommand);
            var off = Top<AllHouse.OffModeViewModel>();
            Choose(off.SelectedDay, AppResources.THERMOSTAT_FOREVER);
            Press(off.ConfirmCommand);
            WaitFor(() => device.Values("device_state")["mode"] == "PROTECTION" && bedroom.Values("device_state")["mode"] == "PROTECTION");
            // Both conditions are awaited: the dashboard is back on top, and it shows the whole
            // house as off.
            WaitFor(() => Detail.NavigationStack.Last().BindingContext == dashboard && dashboard.AllHouseMode == ThermostatViewMode.ThermostatOff);

            Press(dashboard.CancelCommand);
            WaitFor(() => device.Values("device_state")["mode"] == "AUTOMATIC" && bedroom.Values("device_state")["mode"] == "AUTOMATIC");
            WaitFor(() => dashboard.Thermostat1.Mode == ThermostatViewMode.Program && dashboard.Thermostat2.Mode == ThermostatViewMode.Program);
            // Only the Bedroom refuses with 400. The first thermostat still takes the boost, and
            // the popup names the Bedroom with the generic error.
            bedroom.Refusal = "400";
            Press(dashboard.AllHouseBoostCommand);
            Press(Top<AllHouse.BoostModeViewModel>().OkClick);
            WaitFor(() => Popups.OfType<Label>().Any(l => l.Text?.StartsWith(AppResources.UNABLE_TO_SEND_COMMAND_TO_GWS) == true));
            Assert.Equal("BOOST", device.Values("device_state")["mode"]);
            // The last label in the popups must end with the failed thermostat's line, which comes
            // after a blank line.
            Assert.EndsWith("\n\nBedroom (" + AppResources.GENERIC_ERROR + ").", Popups.OfType<Label>().Last().Text);

            // The refusal is cleared, and a back press is sent before the dashboard's away command
            // is used.
            bedroom.Refusal = "";
            Ui(() => Main.SendBackButtonPressed());
            Press(Top<DashboardViewModel>().AllHouseManualCommand);
            var away = Top<AllHouse.AwayModeViewModel>();
            Choose(away.SelectedDay, AppResources.THERMOSTAT_FOREVER);
            Press(away.OkClick);
            WaitFor(() => device.Values("device_state")["mode"] == "MANUAL" && bedroom.Values("device_state")["mode"] == "MANUAL");
        }

        [Fact]
        public void ACommandTheThermostatRefusesShowsTheError()
        {
            Start();
            Press(program.SwitchToBoostModeClick);
            var boost = Top<BoostModeViewModel>();
            // The refusal is set after the boost page has opened, so only the OK's command is
            // refused. The page stays on top and the mode stays AUTOMATIC.
            device.Refusal = "400";

            Press(boost.OkClick);
            WaitFor(() => Popups.OfType<Label>().Any(l => l.Text == AppResources.GENERIC_ERROR));
            Assert.IsType<BoostModeViewModel>(Top<object>());
            Assert.Equal("AUTOMATIC", device.Values("device_state")["mode"]);
        }

        [Fact]
        public void AThermostatThatDoesNotAnswerShowsTheError()
        {
            Start();
            Press(program.SwitchToManualModeClick);
            var manual = Top<ManualModeViewModel>();
            Choose(manual.SelectedDay, AppResources.THERMOSTAT_FOREVER);
            // The device is disposed before OK, so the command gets no answer; the manual page
            // must stay on top.
            device.Dispose();

            Press(manual.OkClick);
            WaitFor(() => Popups.OfType<Label>().Any(l => l.Text == AppResources.GENERIC_ERROR));
            Assert.IsType<ManualModeViewModel>(Top<object>());
        }
    }
}
