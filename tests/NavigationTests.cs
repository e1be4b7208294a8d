/*
 * Drives the app's navigation end to end from a fresh launch. Each test gets its own instance, so
 * the constructor reseeds the cloud with one user and two homes, each with one gateway, and saves
 * that user's login before every test. Start launches the app and returns the side menu's view
 * model once the thermostat screen shows. The tests then drive menu rows, the home picker,
 * activity lifecycle steps and popups. They check the results in cAppData.Instance, the connection
 * service and the views shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Thermostat.Views;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.Thermostat;
using Galsarel.App.Thermostat.Pages;
using Galsarel.App.Thermostat.Pages.ViewModels;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xunit;
using Program = Android.Runtime.Program;

namespace Galsarel.Tests
{
    // The app's navigation from the start, logged in against the cloud stand-in with its seed user and two homes.
    public class NavigationTests : JobTest
    {
        const string Seed = "{ \"Users\": [ { \"Email\": \"user@example.com\", \"Password\": \"Password1\" } ], \"Plants\": [ { \"PlantName\": \"Home\", \"Users\": [ \"user@example.com\" ], "
                + "\"Gateways\": [ { \"MacAddress\": \"00:03:50:00:00:01\", \"PswOpen\": \"12345\" } ] }, { \"PlantName\": \"Lake\", \"Users\": [ \"user@example.com\" ], "
                + "\"Gateways\": [ { \"MacAddress\": \"00:03:50:00:00:02\", \"PswOpen\": \"6789\" } ] } ] }";

        public NavigationTests()
        {
            // xUnit builds a new instance for each Fact, so every test starts from this seed,
            // including the one that loads a changed seed over it.
            cloud.Load(Seed);
            // The logged flag is cleared and the credentials below are saved, so the launch in
            // Start begins logged out with a saved login to use.
            cAppData.Instance.IsLoggedState = false;
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password) = ("user@example.com", "Password1");
            cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
        }

        // Started with the seed user's saved login: the home's thermostat screen, the side menu logged in.
        static SideMenuViewModel Start()
        {
            Launch();
            WaitFor(() => Shown is ProgramModeView);
            // The cast throws InvalidCastException if the master page is not a SideMenuView.
            return ((SideMenuView)Main.Master).VM;
        }

        // The side menu's home picker opened by its header, then the home's row tapped.
        static void PickHome(string name) => Ui(() =>
        {
            // The master must be presented so that the picker's controls are in the tree the two
            // taps search.
            Main.IsPresented = true;
            List<Element> picker = Tree(((SideMenuView)Main.Master).PickerHome);
            // The first tap is on the header grid, which has a recognizer and a ViewModelBase
            // context. It opens the list of homes, whose rows are searched by the next tap.
            Tap(picker.OfType<Grid>().First(g => g.GestureRecognizers.Count > 0 && g.BindingContext is ViewModelBase));
            // The row is matched by its PlantGWsInfo's Name. First throws
            // InvalidOperationException when no row has that name, for example when the list did
            // not open.
            Tap(picker.OfType<Grid>().First(g => g.GestureRecognizers.Count > 0 && g.BindingContext is PlantGWsInfo home && home.Name == name));
        });

        [Fact]
        public void EachSideMenuEntryOpensItsPage()
        {
            SideMenuViewModel menu = Start();
            // Each menu page type maps to the runtime type name of the view it should show.
            // Shown's type is compared by name.
            var pages = new Dictionary<enPagesType, string>
            {
                [enPagesType.Thermostat] = "ProgramModeView", [enPagesType.Program] = "ThermostatProgramsView",
                [enPagesType.UsersInformation] = "cDeviceUsers", [enPagesType.Settings] = "SettingsMainView",
                [enPagesType.UserProfilInfo] = "AccountView", [enPagesType.SupportHelp] = "HelpView",
                [enPagesType.About] = "AboutView", [enPagesType.SignOut] = "cLogin"
            };
            // Rate has no entry in the map, so it is filtered out; its lookup would throw
            // KeyNotFoundException. ToList takes a snapshot because signing out changes the
            // account items while the loop is still running.
            foreach (cMenuItem item in menu.HomeItems.Concat(menu.AccountItems).Where(i => i.PageType != enPagesType.Rate).ToList())
            {
                MenuTap(item.Title);
                WaitFor(() => Shown.GetType().Name == pages[item.PageType]);
            }
            // SignOut comes last in the account items, so the run ends logged out, and the account
            // list then ends with Login.
            Assert.False(cAppData.Instance.IsLoggedState);
            Assert.Equal(enPagesType.Login, menu.AccountItems.Last().PageType);
        }

        [Fact]
        public void SwitchingHomesTwiceInTheSideMenu()
        {
            SideMenuViewModel menu = Start();
            // HomeList fills after the launch. The null-conditional covers the time before it
            // exists, and 2 is the seed's two homes.
            WaitFor(() => menu.HomeList?.Count == 2);
            // One home and then the other, each opening its thermostat screen with its thermostat (the cloud's
            // password for it), with no other row tapped between.
            foreach ((PlantGWsInfo home, string password) in new[] { (menu.HomeList.Last(), "6789"), (menu.HomeList.First(), "12345") })
            {
                PickHome(home.Name);
                // Both conditions are needed: the thermostat view may still be showing the
                // previous home until PlantID changes.
                WaitFor(() => cAppData.Instance.PlantID == home.ID && Shown is ProgramModeView);
                Assert.Equal(password, cAppData.Instance.Dev_Password);
            }
        }

        [Fact]
        public void AHomeWithoutCoordinatesShowsTheLocationErrorForItsWeather()
        {
            Start();
            // The seeded homes have no coordinates, so the weather area must show the visible
            // geolocation error label.
            WaitFor(() => Tree(Shown).OfType<Label>().Any(l => l.Text == AppResources.GEOLOCATION_ERROR && l.IsVisible));
        }

        [Fact]
        public void SleepingAndResumingStopAndRestartTheGatewayConnections()
        {
            Start();
            // The cast to the concrete ConnectionService exposes GatewayConnections. It throws if
            // another IConnectionService is registered.
            var connections = (ConnectionService)DependencyService.Get<IConnectionService>();
            // The count is one because the first home has a single gateway.
            WaitFor(() => connections.GatewayConnections.Count == 1);

            // The app leaves the screen and comes back, as the host takes its activity through its lifecycle.
            Lifecycle("OnPause", "OnStop");
            // The check is made without waiting, so the connections must be closed by the time the
            // pause and stop steps return.
            Assert.Empty(connections.GatewayConnections);

            Lifecycle("OnRestart", "OnStart", "OnResume");
            WaitFor(() => connections.GatewayConnections.Count == 1);
        }

        static void Lifecycle(params string[] steps) => Ui(() =>
        {
            foreach (string step in steps)
                typeof(Android.App.Activity).GetMethod(step, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(Program.Activity, null);
        });

        [Fact]
        public void LeavingOneOfTwoHomesGoesHome()
        {
            Start();
            MenuTap(AppResources.SWIPEMENU_USERS);
            ListView list = null;
            // The list variable is assigned inside the condition, so the tap below uses the
            // ListView that had at least one item when the wait ended.
            WaitFor(() => Shown.GetType().Name == "cDeviceUsers" && (list = Tree(Shown).OfType<ListView>().SingleOrDefault())?.ItemsSource?.Cast<object>().Any() == true);
            // The first row of the first group is tapped, which opens the delete confirmation.
            Ui(() => list.NotifyRowTapped(0, 0, null));
            WaitFor(() => Popups.OfType<Label>().Any(l => l.Text == AppResources.QUERY_DELETE_SINGLEUSER));
            // The accept button's text is matched in upper case.
            Tap(Popups.OfType<Button>().Single(b => b.Text == AppResources.ALERT_ACCEPT.ToUpper()));
            // Confirming the deletion leaves one of the two seeded homes, and the app returns to
            // the thermostat screen.
            WaitFor(() => Shown is ProgramModeView && cAppData.Instance.PlantGatewaysInfo.Count == 1);
        }

        [Fact]
        public void TheOutOfServiceWarningShowsOnceASession()
        {
            // The Replace must match the seed's opening text exactly; otherwise it changes nothing
            // and the flag is never set.
            cloud.Load(Seed.Replace("{ \"Users\"", "{ \"CloudOutOfService\": true, \"Users\""));
            // The app asks for the services' state each time it cannot reach the MQTT broker (none here).
            int checks = 0;
            // Interlocked.Increment keeps the count correct if messages arrive on a thread other
            // than the test's.
            MessagingCenter.Subscribe<string>(this, "CheckServersServiceStatus", _ => Interlocked.Increment(ref checks));
            // A warning is any open popup whose view holds a label with the out-of-service text.
            Func<SfPopupLayout[]> warnings = () => Ui(() => SfPopupLayout.OpenPopups.ToArray()
                .Where(p => Tree(p.PopupView).OfType<Label>().Any(l => l.Text == "The cloud service is out of service.")).ToArray());
            Start();
            WaitFor(() => warnings().Length == 1);
            // Tapping the popup's first button closes it, which the next wait confirms.
            Tap(Tree(warnings()[0].PopupView).OfType<Button>().First());
            WaitFor(() => warnings().Length == 0);

            // The home picked again connects again: the broker's failure asks again, the warning stays closed.
            int before = checks;
            MenuTap(AppResources.SWIPEMENU_HOME);
            WaitFor(() => checks > before);
            // The second's pause gives a late warning time to open before the test asserts that
            // none did.
            Thread.Sleep(1000);
            Assert.Empty(warnings());
        }
    }
}
