using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Net.Wifi;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Commons.Controls.Switches;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Galsarel.App.LibPages.Thermostat.Views;
using Galsarel.App.Thermostat.Pages;
using RESTsrv.Client;
using Syncfusion.SfRangeSlider.XForms;
using Thermostat;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The commissioning jobs from the program's start: the seed's user with its home cached, whose thermostat
    // answers at 127.0.0.1, the settings' add-a-thermostat from the side menu's Settings; a second, new thermostat
    // (the stand-in) whose access point and home-network address are 127.0.0.2, on an Android 9 phone (the app
    // joins the access point itself) that sees the thermostat on mDNS.
    public class CommissioningJobsTests : JobTest, IDisposable
    {
        // A new thermostat: its password is still its access point's (004's lccSoftAP_RemotePwd).
        ThermostatDevice fresh = new ThermostatDevice(new ThermostatSettings { Address = "127.0.0.2", Password = "<SOFTAP_PASSWORD>" });

        public CommissioningJobsTests()
        {
            fresh.Start();
            foreach (var setting in settings)
                Environment.SetEnvironmentVariable(setting.Key, setting.Value);
            // The phone's mDNS browse is kept 10 s; this run's network is browsed anew.
            Galsarel.App.Common.Thermostat.Connection._MdnsFindTstamp = DateTime.MinValue;
        }

        readonly Dictionary<string, string> settings = new Dictionary<string, string>
        {
            { "GALSAREL_SOFTAP_HOST", "127.0.0.2" }, { "GALSAREL_WIFI_SSID", "Home" }, { "GALSAREL_WIFI_NETWORKS", "Home;WiFi thermostat 12-b0-f6" },
            { "GALSAREL_ANDROID_SDK", "28" }, { "GALSAREL_MDNS_HOSTS", "127.0.0.2,MAC=00-03-50-A0-00-01" }
        };

        public new void Dispose()
        {
            fresh.Dispose();
            foreach (var setting in settings.Keys)
                Environment.SetEnvironmentVariable(setting, setting == "GALSAREL_SOFTAP_HOST" ? "127.0.0.1" : null);
            base.Dispose();
        }

        // The commissioning pages replace the app's main page from the Wi-Fi list on.
        static Page Current => Ui(() => Application.Current.MainPage is MainView ? Shown : Application.Current.MainPage is NavigationPage n ? n.CurrentPage : Application.Current.MainPage);

        static T One<T>(Func<T, bool> which = null) => Ui(() => Tree(Current).OfType<T>().Single(which ?? (_ => true)));

        static void Next(string image = "img_07.png") => Tap(Ui(() => Tree(Current).OfType<DefaultButton>().Last(b => b.Source == image)));

        // The phone on a network as the user joins it in the phone's settings (the device's Wi-Fi lasts the process).
        static void Join(string ssid = "Home")
            => ((WifiManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService)).JoinInSettings(ssid);

        // The seed's home cached and its user's login kept, the side menu's Settings, then its add-a-thermostat.
        static void Begin()
        {
            StartLoggedIn(AppResources.SWIPEMENU_SETTINGS);
            Join();
            var home = Top<SettingsMainViewModel>();
            Tap(Ui(() => Tree(Shown).OfType<ButtonNavigateLibPages>().Single(b => b.ClickCommand == home.AddThermostatCommand)));
            WaitFor(() => Current is cStartCommissioning);
        }

        // From the start through the home chosen (an existing one, or a new one without an address, goes through the
        // location services: a 10 km threshold unless told otherwise) to the choice of mode.
        static void ToTheMode(Action home = null, Action location = null)
        {
            Begin();
            Tap(Ui(() => Tree(Current).OfType<DefaultButton>().Last()));
            WaitFor(() => Ui(() => Tree(Current).OfType<Grid>().Any(g => g.BindingContext is cUserPlant)));
            (home ?? (() =>
            {
                Tap(Ui(() => Tree(Current).OfType<Grid>().First(g => g.BindingContext is cUserPlant p && p.PlantName == "Home")));
                WaitFor(() => Ui(() => One<AddItemPicker>().SelectedItem != null));
            }))();
            Thread.Sleep(100);
            Next();
            WaitFor(() => Current is cLocationServices || Current is cSelectMode);
            if (Current is cLocationServices)
            {
                (location ?? (() => Ui(() => One<SfRangeSlider>().Value = 10)))();
                Next();
            }
            WaitFor(() => Current is cSelectMode);
        }

        // On through manual mode and the instructions to the LED colour.
        static void ToTheColour(Action home = null, Action location = null)
        {
            ToTheMode(home, location);
            Next();
            WaitFor(() => Current is cManualCarousel);
            Next();
            WaitFor(() => Current is cVersionPick);
        }

        // On through the access point's networks and the home network's password, until the thermostat has the home
        // network and the phone is back on it (what the user does after the white light's tap, before the networks).
        void ToTheSearch(Action home = null, Action location = null, Action white = null)
        {
            ToTheColour(home, location);
            Tap(One<DefaultButton>(b => b.Text == AppResources.COMMISSIONING_WIFI_SIGN_WHITE));
            white?.Invoke();

            // The app joined the thermostat's access point and read its networks.
            WaitFor(() => Current is cManualWiFiList && Ui(() => One<ListView>().ItemsSource?.Cast<object>().Any() == true));
            Ui(() => One<ListView>().NotifyRowTapped(0));
            WaitFor(() => Current is cManualWiFiPwd);
            Ui(() => Tree(Current).OfType<Entry>().ToList().ForEach(entry => entry.Text = "home-secret"));
            Next();
            WaitFor(() => fresh.Values("device_current_network").GetValueOrDefault("ssid") == "Home");
            Assert.Equal("home-secret", fresh.Values("device_current_network")["password"]);

            Join();
        }

        // The new thermostat named on the last page.
        static void Name(string name)
        {
            WaitFor(() => Current is cCommissioningEnd);
            Ui(() => One<Entry>().Text = name);
            Tap(One<DefaultButton>(b => b.AutomationId == "cmdOk"));
        }

        [Fact]
        public void I5_ABlueLightShowsTheNewVersionNoticeWhoseBadgeOpensTheStore()
        {
            ToTheColour();
            Tap(One<DefaultButton>(b => b.Text == AppResources.COMMISSIONING_WIFI_SIGN_BLUE));
            WaitFor(() => Ui(() => Main.Navigation.ModalStack.LastOrDefault() is NewVersionInfoView));

            Tap(Ui(() => Tree(Main.Navigation.ModalStack.Last()).OfType<Image>().Single(i => i.GestureRecognizers.Any())));
            WaitFor(() =>
            {
                lock (Android.Content.Context.StartedActivities)
                    return Android.Content.Context.StartedActivities.Any(i => i.Data?.ToString() == "market://details?id=com.example.homeapp");
            });
        }

        [Fact]
        public void ACommissioningWhoseThermostatSeesNoNetworkIsFinishedBackOnTheHomesThermostat()
        {
            fresh.Dispose();
            fresh = new ThermostatDevice(new ThermostatSettings { Address = "127.0.0.2", Password = "<SOFTAP_PASSWORD>", Networks = "" });
            fresh.Start();
            ToTheColour();
            Tap(One<DefaultButton>(b => b.Text == AppResources.COMMISSIONING_WIFI_SIGN_WHITE));
            WaitFor(() => Current is cManaualRequestData && Ui(() => Tree(Current).OfType<Label>().Any(l => l.Text == AppResources.WIFI_NOT_AVAILABLE)));

            Tap(One<DefaultButton>(b => b.Text == AppResources.COMMISSIONING_FINISH));
            WaitFor(() => Ui(() => Application.Current.MainPage is MainView && (Shown is ProgramModeView || Shown is DashboardView)));
        }

        [Fact]
        public void F1_F5_ThroughTheAccessPointANewThermostatJoinsTheHomeChosenNamedAndShowsOnItsDashboard()
        {
            ToTheSearch();
            // The search finds it on the home network.
            Next();

            // F5: the thermostat named; the app is back on its home, saved, and the home's dashboard shows it by its name.
            Name("Kitchen");
            WaitFor(() => Ui(() => Application.Current.MainPage is MainView && !Detail.NavigationStack.OfType<cStartCommissioning>().Any()));
            var user = Cloud();
            Assert.Equal("00:03:50:A0:00:01", cAppData.Instance.Dev_MAC);
            Assert.Equal("Kitchen", user.GetGatewayInfo(cAppData.Instance.PlantID, cAppData.Instance.GatewayID).Result.ReturnedData.Description);
            MenuTap(AppResources.SWIPEMENU_HOME);
            Top<DashboardViewModel>();
            var kitchen = Ui(() => Tree(Shown).OfType<DashboardItemView>().Single(t => Tree(t).OfType<Label>().Any(l => l.Text == "Kitchen")));

            // Its screen shows its state and keeps its address (the stand-in reports its own, 127.0.0.2).
            Tap(kitchen);
            WaitFor(() => Top<ProgramModeViewModel>().InternalTemperature == 19.5m);
            Assert.Equal("127.0.0.2", cAppData.Instance.PlantGatewaysInfo.Single(p => p.Name == "Home").Gateways.Single(g => g.MACAddress == "00:03:50:A0:00:01").IPAddress);
        }

        // On the default phone (Android 10) the app cannot join the access point itself: the user is told to, joins it in
        // the phone's settings and taps the white light again; the commissioning goes on to the naming page.
        [Fact]
        public void F1_OnAndroid10TheUserJoinsTheAccessPointInThePhonesSettings()
        {
            Environment.SetEnvironmentVariable("GALSAREL_ANDROID_SDK", null);
            ToTheSearch(white: () =>
            {
                WaitFor(() => Popups.OfType<Label>().Any(l => l.Text == AppResources.CHECK_SOFTAP + " " + AppResources.MANUAL_CONNECTION_PAGE2_INFO1));
                Answer(AppResources.OK.ToUpper());
                Join("WiFi thermostat 12-b0-f6");
                // The page takes a tap again half a second after the first (its operation flag), as a user's tap comes.
                WaitFor(() => Ui(() => !(bool)typeof(cPageMasterTypeContent).GetProperty("IsOperationRunning", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Current)));
                Tap(One<DefaultButton>(b => b.Text == AppResources.COMMISSIONING_WIFI_SIGN_WHITE));
            });
            Next();
            WaitFor(() => Current is cCommissioningEnd);
        }

        // The thermostat found refuses the association the cloud's token asks for (it keeps another cloud's): after the
        // third refusal the gateway the cloud made for it is deleted.
        [Fact]
        public void ThreeRefusedAssociationsGiveUpAndDeleteTheGatewayAtTheCloud()
        {
            fresh.Dispose();
            fresh = new ThermostatDevice(new ThermostatSettings { Address = "127.0.0.2", Password = "<SOFTAP_PASSWORD>", SecToken = "another-cloud's-token" });
            fresh.Start();
            ToTheSearch();
            Next();

            WaitFor(() => cAppData.Instance.PlantGatewaysInfo.Single(p => p.Name == "Home").Gateways.Any(g => g.MACAddress == "00:03:50:A0:00:01"));
            string made = cAppData.Instance.PlantGatewaysInfo.Single(p => p.Name == "Home").Gateways.Single(g => g.MACAddress == "00:03:50:A0:00:01").ID.ToString();
            var user = Cloud();
            WaitFor(() => user.GetUserPlantsGateways().Result.PlantsGatewaysData.SelectMany(p => p.PlantInfo).SelectMany(p => p.gatewayList).All(g => g.GatewayID != made));
            Assert.Empty(fresh.Values("device_gateway_association"));
        }

        [Fact]
        public void F4_ANewHomeLocatedByItsAddressIsCreatedInTheCloudAtItsPosition()
        {
            Environment.SetEnvironmentVariable("GALSAREL_GEOCODE_URL", Environment.GetEnvironmentVariable("GALSAREL_API_URL") + "/maps/api/geocode/json");
            ToTheSearch(() =>
            {
                Tap(Ui(() => Tree(Current).OfType<Grid>().First(g => g.AutomationId?.StartsWith("addGrid_") == true)));
                WaitFor(() => Ui(() => Tree(Current).OfType<EntryLibPages>().All(e => e.IsVisible)));
                var entries = Ui(() => Tree(Current).OfType<EntryLibPages>().ToList());
                Ui(() => (entries[0].Text, entries[1].Text) = ("Office", "Via Po 10"));
                Tap(One<DefaultButton>(b => b.Source == "search.png"));
                WaitFor(() => Ui(() => entries[1].Text) == "Via Po 10, 10124 Torino TO, Italy");
                Thread.Sleep(700); // the page takes no press for 500 ms after one
            });
            Next();
            Name("Hall");
            WaitFor(() => Ui(() => Application.Current.MainPage is MainView));
            var user = Cloud();
            var plant = user.GetPlantData(cAppData.Instance.PlantID).Result.PlantData;
            Assert.Equal(("Office", "Via Po 10, 10124 Torino TO, Italy", 45.07, 7.69), (plant.PlantName, plant.Address, plant.Lat, plant.Lng));
        }

        [Fact]
        public void F6_LocationServicesTurnedOnForANewHomeAskTheUsersConsentAndReachTheHome()
        {
            ToTheSearch(() =>
            {
                Tap(Ui(() => Tree(Current).OfType<Grid>().First(g => g.AutomationId?.StartsWith("addGrid_") == true)));
                WaitFor(() => Ui(() => Tree(Current).OfType<EntryLibPages>().All(e => e.IsVisible)));
                Ui(() => Tree(Current).OfType<EntryLibPages>().First().Text = "Office");
                Thread.Sleep(700); // the page takes no press for 500 ms after one
            }, () =>
            {
                // The switch's tap leaves the main thread free while the cloud is asked (a blocked one fails at once).
                Tap(One<Button>(b => b.BackgroundColor == Color.Transparent));
                Assert.True(SpinWait.SpinUntil(() => Ui(() => Popups.OfType<Label>().Any(l => l.Text == AppResources.ALERT_GIVE_GEOLOCALIZATION_CONSENT_NO_CONTRACT)), 60000));
                Tap(Ui(() => Popups.OfType<Button>().Single(b => b.Text == AppResources.YES.ToUpper())));
                WaitFor(() => Ui(() => One<SyncFSwitch>().SelectedIndex == 1 && !Popups.Any()));
                Ui(() => One<SfRangeSlider>().Value = 20);
                Thread.Sleep(1000); // the switch takes no tap for a second after one
            });
            Next();
            WaitFor(() => Current is cCommissioningEnd);
            var user = Cloud();
            var plant = user.GetPlantData(user.GetUserPlants().Result.PlantData.Single(p => p.PlantName == "Office").PlantId).Result.PlantData;
            Assert.Equal((1, 20), (plant.GeolocEnable, plant.Threshold));
            Assert.Equal(1, user.GetUserInfo().Result.UserData.PrivacyGeolocalization);
        }

        [Fact]
        public void F3_ANewThermostatNotFoundOnTheHomeNetworkIsAddedByItsIP()
        {
            Environment.SetEnvironmentVariable("GALSAREL_MDNS_HOSTS", null);
            ToTheSearch();
            Next();
            WaitFor(() => Current is cManualIP);
            var ip = Ui(() => Tree(Current).OfType<Entry>().ToList());
            Ui(() => (ip[0].Text, ip[1].Text, ip[2].Text, ip[3].Text) = ("127", "0", "0", "256"));
            Next();
            Assert.Contains(Ui(() => Tree(Current).OfType<Label>().Select(l => l.Text).ToList()), t => t == AppResources.IP_ADDRESS_NOT_VALID);

            Ui(() => ip[3].Text = "2");
            Thread.Sleep(700); // the page takes no press for 500 ms after one
            Next();
            WaitFor(() => Current is cCommissioningEnd);
        }

        [Fact]
        public void F2_ThroughWPSTheThermostatFoundOnTheHomeNetworkIsChosenAndJoinsTheHomeChosenInTheCloud()
        {
            // On the home network by WPS: the other address of the phone's network (.ci/run's 127.0.0.2/31), with the
            // password a search by UDN prefix logs in with (007's _gwPassword).
            using var wps = new ThermostatDevice(new ThermostatSettings { Address = "127.0.0.3", Password = "<GATEWAY_PASSWORD>", Mac = "00:03:50:A0:00:02" });
            wps.Start();
            ToTheMode();
            Tap(Ui(() => Tree(Current).OfType<Image>().First(i => i.GestureRecognizers.Any())));
            Next();
            WaitFor(() => Current is cWPSCarousel);
            Next();
            WaitFor(() => Current is cWPSCarouselB);
            Next();

            WaitFor(() => Current is cCommissioningConfiguringWPS && Ui(() => One<ListView>().ItemsSource?.Cast<object>().Any() == true));
            Ui(() =>
            {
                var found = One<ListView>();
                found.NotifyRowTapped(found.ItemsSource.Cast<cUPNPDevice>().ToList().FindIndex(d => d.IP == "127.0.0.3"));
            });
            WaitFor(() => cAppData.Instance.PlantGatewaysInfo.Single(p => p.Name == "Home").Gateways.Any(g => g.MACAddress == "00:03:50:A0:00:02"));
            var home = cAppData.Instance.PlantGatewaysInfo.Single(p => p.Name == "Home");
            var user = Cloud();
            Assert.Equal("00:03:50:A0:00:02", user.GetGatewayInfo(home.ID, home.Gateways.Single(g => g.MACAddress == "00:03:50:A0:00:02").ID).Result.ReturnedData.MacAddress);
        }
    }
}
