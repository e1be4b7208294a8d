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
using Galsarel.App.Thermostat.Pages;
using RESTsrv.Client;
using Syncfusion.SfRangeSlider.XForms;
using Thermostat;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The commissioning jobs from the program's start: the seed's user with its home cached, the side menu's
    // Start; a new thermostat (the stand-in) whose access point and home-network address are 127.0.0.1, on an
    // Android 9 phone (the app joins the access point itself) that sees the thermostat on mDNS.
    public class CommissioningJobsTests : JobTest, IDisposable
    {
        // A new thermostat: its password is still its access point's (004's lccSoftAP_RemotePwd).
        readonly ThermostatDevice fresh = new ThermostatDevice(new ThermostatSettings { Password = "<SOFTAP_PASSWORD>" });

        public CommissioningJobsTests()
        {
            device.Dispose();
            fresh.Start();
            foreach (var setting in settings)
                Environment.SetEnvironmentVariable(setting.Key, setting.Value);
            // The phone's mDNS browse is kept 10 s; this run's network is browsed anew.
            Galsarel.App.Common.Thermostat.Connection._MdnsFindTstamp = DateTime.MinValue;
        }

        readonly Dictionary<string, string> settings = new Dictionary<string, string>
        {
            { "GALSAREL_SOFTAP_HOST", "127.0.0.1" }, { "GALSAREL_WIFI_SSID", "Home" }, { "GALSAREL_WIFI_NETWORKS", "Home;WiFi thermostat 12-b0-f6" },
            { "GALSAREL_ANDROID_SDK", "28" }, { "GALSAREL_MDNS_HOSTS", "127.0.0.1,MAC=00-03-50-A0-00-01" }
        };

        public new void Dispose()
        {
            fresh.Dispose();
            foreach (var setting in settings.Keys.Where(k => k != "GALSAREL_SOFTAP_HOST"))
                Environment.SetEnvironmentVariable(setting, null);
            base.Dispose();
        }

        // The commissioning pages replace the app's main page from the Wi-Fi list on.
        static Page Current => Application.Current.MainPage is MainView ? Shown : Application.Current.MainPage is NavigationPage n ? n.CurrentPage : Application.Current.MainPage;

        static void Next(string image = "img_07.png") => Tree(Current).OfType<DefaultButton>().Last(b => b.Source == image).SendClicked();

        // The phone on its home Wi-Fi (the device's Wi-Fi lasts the process: an earlier test may have made it without).
        static void Home()
        {
            var wifi = (WifiManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService);
            wifi.EnableNetwork(wifi.ConfiguredNetworks.FirstOrDefault(n => n.Ssid == "\"Home\"")?.NetworkId ?? wifi.AddNetwork(new WifiConfiguration { Ssid = "\"Home\"" }), true);
        }

        // The seed's home cached and its user's login kept once the app has read its own back, then the side menu's Start.
        static void Begin()
        {
            StartLoggedIn(enPagesType.cHomeGlobalPage);
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password) = ("user@example.com", "Password1");
            Home();
            Navigate(enPagesType.Start);
            WaitFor(() => Current is cStartCommissioning);
        }

        // From the start through the home chosen (an existing one, or a new one without an address, goes through the
        // location services: a 10 km threshold unless told otherwise) to the choice of mode.
        static void ToTheMode(Action home = null, Action location = null)
        {
            Begin();
            Tree(Current).OfType<DefaultButton>().Last().SendClicked();
            WaitFor(() => Tree(Current).OfType<Grid>().Any(g => g.BindingContext is cUserPlant));
            (home ?? (() =>
            {
                Tap(Tree(Current).OfType<Grid>().First(g => g.BindingContext is cUserPlant p && p.PlantName == "Home"));
                WaitFor(() => Tree(Current).OfType<AddItemPicker>().Single().SelectedItem != null);
            }))();
            Thread.Sleep(100);
            Next();
            WaitFor(() => Current is cLocationServices || Current is cSelectMode);
            if (Current is cLocationServices)
            {
                (location ?? (() => Tree(Current).OfType<SfRangeSlider>().Single().Value = 10))();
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
        // network and the phone is back on it.
        void ToTheSearch(Action home = null, Action location = null)
        {
            ToTheColour(home, location);
            Tree(Current).OfType<DefaultButton>().Single(b => b.Text == AppResources.COMMISSIONING_WIFI_SIGN_WHITE).SendClicked();

            // The app joined the thermostat's access point and read its networks.
            WaitFor(() => Current is cManualWiFiList && Tree(Current).OfType<ListView>().Single().ItemsSource?.Cast<object>().Any() == true);
            Tree(Current).OfType<ListView>().Single().NotifyRowTapped(0);
            WaitFor(() => Current is cManualWiFiPwd);
            foreach (var entry in Tree(Current).OfType<Entry>())
                entry.Text = "home-secret";
            Next();
            WaitFor(() => fresh.Values("device_current_network").GetValueOrDefault("ssid") == "Home");
            Assert.Equal("home-secret", fresh.Values("device_current_network")["password"]);

            Home();
        }

        [Fact]
        public void I5_ABlueLightShowsTheNewVersionNoticeWhoseBadgeOpensTheStore()
        {
            ToTheColour();
            Tree(Current).OfType<DefaultButton>().Single(b => b.Text == AppResources.COMMISSIONING_WIFI_SIGN_BLUE).SendClicked();
            WaitFor(() => Main.Navigation.ModalStack.LastOrDefault() is NewVersionInfoView);

            Tap(Tree(Main.Navigation.ModalStack.Last()).OfType<Image>().Single(i => i.GestureRecognizers.Any()));
            WaitFor(() =>
            {
                lock (Android.Content.Context.StartedActivities)
                    return Android.Content.Context.StartedActivities.Any(i => i.Data?.ToString() == "market://details?id=com.example.homeapp");
            });
        }

        [Fact]
        public void ACommissioningWhoseThermostatSeesNoNetworkIsFinishedBackHome()
        {
            fresh.Dispose();
            using var blind = new ThermostatDevice(new ThermostatSettings { Password = "<SOFTAP_PASSWORD>", Networks = "" });
            blind.Start();
            ToTheColour();
            Tree(Current).OfType<DefaultButton>().Single(b => b.Text == AppResources.COMMISSIONING_WIFI_SIGN_WHITE).SendClicked();
            WaitFor(() => Current is cManaualRequestData && Tree(Current).OfType<Label>().Any(l => l.Text == AppResources.WIFI_NOT_AVAILABLE));

            Tree(Current).OfType<DefaultButton>().Single(b => b.Text == AppResources.COMMISSIONING_FINISH).SendClicked();
            WaitFor(() => Application.Current.MainPage is MainView);
        }

        [Fact]
        public void F1_F5_ThroughTheAccessPointANewThermostatJoinsTheHomeChosenNamedAndShowsOnItsDashboard()
        {
            ToTheSearch();
            // The search finds it on the home network.
            Next();

            // F5: the thermostat named; the app is back on its main page, saved, and the home's dashboard shows it.
            WaitFor(() => Current is cCommissioningEnd);
            Tree(Current).OfType<Entry>().Single().Text = "Kitchen";
            Tree(Current).OfType<DefaultButton>().Single(b => b.AutomationId == "cmdOk").SendClicked();
            WaitFor(() => Application.Current.MainPage is MainView);
            var user = Cloud();
            Assert.Equal("00:03:50:A0:00:01", cAppData.Instance.Dev_MAC);
            Assert.Equal("Kitchen", user.GetGatewayInfo(cAppData.Instance.PlantID, cAppData.Instance.GatewayID).Result.ReturnedData.Description);
            Navigate(enPagesType.Dashboard);
            WaitFor(() => Shown.BindingContext is DashboardViewModel d && d.Thermostat2.Gateway?.MACAddress == "00:03:50:A0:00:01");
        }

        [Fact]
        public void F4_ANewHomeLocatedByItsAddressIsCreatedInTheCloudAtItsPosition()
        {
            Environment.SetEnvironmentVariable("GALSAREL_GEOCODE_URL", Environment.GetEnvironmentVariable("GALSAREL_API_URL") + "/maps/api/geocode/json");
            ToTheSearch(() =>
            {
                Tap(Tree(Current).OfType<Grid>().First(g => g.AutomationId?.StartsWith("addGrid_") == true));
                WaitFor(() => Tree(Current).OfType<EntryLibPages>().All(e => e.IsVisible));
                var entries = Tree(Current).OfType<EntryLibPages>().ToList();
                (entries[0].Text, entries[1].Text) = ("Office", "Via Po 10");
                Tree(Current).OfType<DefaultButton>().Single(b => b.Source == "search.png").SendClicked();
                WaitFor(() => entries[1].Text == "Via Po 10, 10124 Torino TO, Italy");
                Thread.Sleep(700); // the page takes no press for 500 ms after one
            });
            Next();
            WaitFor(() => Current is cCommissioningEnd);
            Tree(Current).OfType<Entry>().Single().Text = "Hall";
            Tree(Current).OfType<DefaultButton>().Single(b => b.AutomationId == "cmdOk").SendClicked();
            WaitFor(() => Application.Current.MainPage is MainView);
            var user = Cloud();
            var plant = user.GetPlantData(cAppData.Instance.PlantID).Result.PlantData;
            Assert.Equal(("Office", "Via Po 10, 10124 Torino TO, Italy", 45.07, 7.69), (plant.PlantName, plant.Address, plant.Lat, plant.Lng));
        }

        [Fact]
        public void F6_LocationServicesTurnedOnForANewHomeAskTheUsersConsentAndReachTheHome()
        {
            ToTheSearch(() =>
            {
                Tap(Tree(Current).OfType<Grid>().First(g => g.AutomationId?.StartsWith("addGrid_") == true));
                WaitFor(() => Tree(Current).OfType<EntryLibPages>().All(e => e.IsVisible));
                Tree(Current).OfType<EntryLibPages>().First().Text = "Office";
                Thread.Sleep(700); // the page takes no press for 500 ms after one
            }, () =>
            {
                Tree(Current).OfType<Button>().Single(b => b.BackgroundColor == Color.Transparent).SendClicked();
                WaitFor(() => Popups.OfType<Label>().Any(l => l.Text == AppResources.ALERT_GIVE_GEOLOCALIZATION_CONSENT_NO_CONTRACT));
                Device.BeginInvokeOnMainThread(() => Popups.OfType<Button>().Single(b => b.Text == AppResources.YES.ToUpper()).SendClicked());
                WaitFor(() => Tree(Current).OfType<SyncFSwitch>().Single().SelectedIndex == 1 && !Popups.Any());
                Tree(Current).OfType<SfRangeSlider>().Single().Value = 20;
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
            var ip = Tree(Current).OfType<Entry>().ToList();
            (ip[0].Text, ip[1].Text, ip[2].Text, ip[3].Text) = ("127", "0", "0", "256");
            Next();
            Assert.Contains(Tree(Current).OfType<Label>(), l => l.Text == AppResources.IP_ADDRESS_NOT_VALID);

            ip[3].Text = "1";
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
            Tap(Tree(Current).OfType<Image>().First(i => i.GestureRecognizers.Any()));
            Next();
            WaitFor(() => Current is cWPSCarousel);
            Next();
            WaitFor(() => Current is cWPSCarouselB);
            Next();

            WaitFor(() => Current is cCommissioningConfiguringWPS && Tree(Current).OfType<ListView>().Single().ItemsSource?.Cast<object>().Any() == true);
            var found = Tree(Current).OfType<ListView>().Single();
            found.SelectedItem = found.ItemsSource.Cast<cUPNPDevice>().Single(d => d.IP == "127.0.0.3");
            WaitFor(() => cAppData.Instance.PlantGatewaysInfo.Single(p => p.Name == "Home").Gateways.Any(g => g.MACAddress == "00:03:50:A0:00:02"));
            var home = cAppData.Instance.PlantGatewaysInfo.Single(p => p.Name == "Home");
            var user = Cloud();
            Assert.Equal("00:03:50:A0:00:02", user.GetGatewayInfo(home.ID, home.Gateways.Single(g => g.MACAddress == "00:03:50:A0:00:02").ID).Result.ReturnedData.MacAddress);
        }
    }
}
