using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Thermostat.Views;
using Galsarel.App.Thermostat;
using Galsarel.App.Thermostat.Pages;
using Galsarel.App.Thermostat.Pages.ViewModels;
using Galsarel.App.AppManager.Thermostat;
using it.calravia.thermostat;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The app's navigation from the start, logged in against the cloud stand-in with its seed user.
    public class NavigationTests : JobTest
    {
        const string Seed = "{ \"Users\": [ { \"Email\": \"user@example.com\", \"Password\": \"Password1\" } ], \"Plants\": [ { \"PlantName\": \"Home\", \"Users\": [ \"user@example.com\" ], "
                + "\"Gateways\": [ { \"MacAddress\": \"00:03:50:00:00:01\", \"PswOpen\": \"12345\" } ] }, { \"PlantName\": \"Lake\", \"Users\": [ \"user@example.com\" ], "
                + "\"Gateways\": [ { \"MacAddress\": \"00:03:50:00:00:02\", \"PswOpen\": \"6789\" } ] } ] }";

        public NavigationTests()
        {
            cloud.Load(Seed);
            cAppData.Instance.IsLoggedState = false;
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password) = ("user@example.com", "Password1");
            cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
        }

        // Started with the seed user's saved login: the home page, the side menu logged in.
        static MainView StartLoggedIn()
        {
            Launch();
            Assert.Equal("cHome", Shown.GetType().Name);
            return Main;
        }

        static void Open(MainView main, cMenuItem item, string page)
        {
            ((SideMenuView)main.Master).VM.ItemSelectedCommand.Execute(item);
            WaitFor(() => Shown.GetType().Name == page);
        }

        [Fact]
        public void EachSideMenuEntryOpensItsPage()
        {
            MainView main = StartLoggedIn();
            SideMenuViewModel vm = ((SideMenuView)main.Master).VM;
            WaitFor(() => vm.HomeList?.Count == 2);
            vm.SelectedHome = vm.HomeList.Last();
            WaitFor(() => Shown is ProgramModeView);
            Assert.Equal(vm.HomeList.Last().ID, cAppData.Instance.PlantID);

            var pages = new Dictionary<enPagesType, string>
            {
                [enPagesType.Thermostat] = "ProgramModeView", [enPagesType.Program] = "ThermostatProgramsView",
                [enPagesType.UsersInformation] = "cDeviceUsers", [enPagesType.Settings] = "SettingsMainView",
                [enPagesType.UserProfilInfo] = "AccountView", [enPagesType.SupportHelp] = "HelpView",
                [enPagesType.About] = "AboutView", [enPagesType.SignOut] = "cLogin"
            };
            foreach (cMenuItem item in vm.HomeItems.Concat(vm.AccountItems).Where(i => i.PageType != enPagesType.Rate).ToList())
                Open(main, item, pages[item.PageType]);
            Assert.False(cAppData.Instance.IsLoggedState);
            Assert.Equal(enPagesType.Login, vm.AccountItems.Last().PageType);
        }

        [Fact]
        public void AHomeWithoutCoordinatesShowsTheLocationErrorForItsWeather()
        {
            MainView main = StartLoggedIn();
            Open(main, ((SideMenuView)main.Master).VM.HomeItems.First(), nameof(ProgramModeView));
            WaitFor(() => Tree(Shown).OfType<Label>().Any(l => l.Text == AppResources.GEOLOCATION_ERROR && l.IsVisible));
        }

        [Fact]
        public void SleepingAndResumingStopAndRestartTheGatewayConnections()
        {
            MainView main = StartLoggedIn();
            Open(main, ((SideMenuView)main.Master).VM.HomeItems.First(), nameof(ProgramModeView));
            var connections = (ConnectionService)DependencyService.Get<IConnectionService>();
            WaitFor(() => connections.GatewayConnections.Count == 1);

            Application.Current.SendSleep();
            Assert.Empty(connections.GatewayConnections);

            Application.Current.SendResume();
            WaitFor(() => connections.GatewayConnections.Count == 1);
        }
    
        [Fact]
        public void LeavingOneOfTwoHomesGoesHome()
        {
            MainView main = StartLoggedIn();
            Open(main, ((SideMenuView)main.Master).VM.HomeItems.Single(i => i.PageType == enPagesType.UsersInformation), "cDeviceUsers");
            ListView list = null;
            WaitFor(() => (list = Tree(Shown).OfType<ListView>().SingleOrDefault())?.ItemsSource?.Cast<object>().Any() == true);
            Device.BeginInvokeOnMainThread(() => list.NotifyRowTapped(0, 0, null));
            WaitFor(() => Popups.OfType<Label>().Any(l => l.Text == AppResources.QUERY_DELETE_SINGLEUSER));
            Device.BeginInvokeOnMainThread(() => Popups.OfType<Button>().Single(b => b.Text == AppResources.ALERT_ACCEPT.ToUpper()).SendClicked());
            WaitFor(() => Shown.GetType().Name == "cHome" && cAppData.Instance.PlantGatewaysInfo.Count == 1);
        }

        [Fact]
        public void TheOutOfServiceWarningShowsOnceASession()
        {
            cloud.Load(Seed.Replace("{ \"Users\"", "{ \"CloudOutOfService\": true, \"Users\""));
            MainView main = StartLoggedIn();
            // What the device manager sends when the broker does not answer.
            MessagingCenter.Send<string>("", "CheckServersServiceStatus");
            Func<SfPopupLayout[]> warnings = () => SfPopupLayout.OpenPopups.ToArray()
                .Where(p => Tree(p.PopupView).OfType<Label>().Any(l => l.Text == "The cloud service is out of service.")).ToArray();
            WaitFor(() => warnings().Length == 1);
            warnings()[0].IsOpen = false;

            MessagingCenter.Send<string>("", "CheckServersServiceStatus");
            Thread.Sleep(1000);
            Assert.Empty(warnings());
        }
    }
}
