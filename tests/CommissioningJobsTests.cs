using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Galsarel.App.Thermostat.Pages;
using RESTsrv.Client;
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
            Environment.SetEnvironmentVariable("GALSAREL_SOFTAP_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("GALSAREL_WIFI_SSID", "Home");
            Environment.SetEnvironmentVariable("GALSAREL_WIFI_NETWORKS", "WiFi thermostat 12-b0-f6");
            Environment.SetEnvironmentVariable("GALSAREL_ANDROID_SDK", "28");
            Environment.SetEnvironmentVariable("GALSAREL_MDNS_HOSTS", "127.0.0.1,MAC=00-03-50-A0-00-01");
        }

        public new void Dispose()
        {
            fresh.Dispose();
            Environment.SetEnvironmentVariable("GALSAREL_ANDROID_SDK", null);
            Environment.SetEnvironmentVariable("GALSAREL_MDNS_HOSTS", null);
            base.Dispose();
        }

        // The commissioning pages replace the app's main page from the Wi-Fi list on.
        static Page Current => Application.Current.MainPage is MainView ? Shown : Application.Current.MainPage is NavigationPage n ? n.CurrentPage : Application.Current.MainPage;

        static void Next(string image = "img_07.png") => Tree(Current).OfType<DefaultButton>().Last(b => b.Source == image).SendClicked();

        // The seed's home cached and its user's login kept once the app has read its own back, then the side menu's Start.
        static void Begin()
        {
            StartLoggedIn(enPagesType.cHomeGlobalPage);
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password) = ("user@example.com", "Password1");
            Navigate(enPagesType.Start);
            WaitFor(() => Current is cStartCommissioning);
        }

        [Fact]
        public void F1_F5_ThroughTheAccessPointANewThermostatJoinsTheHomeChosenNamedAndShowsOnItsDashboard()
        {
            Begin();
            Tree(Current).OfType<DefaultButton>().Last().SendClicked();
            WaitFor(() => Tree(Current).OfType<Grid>().Any(g => g.BindingContext is cUserPlant));
            Tap(Tree(Current).OfType<Grid>().First(g => g.BindingContext is cUserPlant p && p.PlantName == "Home"));
            Thread.Sleep(300);
            Next();
            WaitFor(() => Current is cSelectMode);
            Next();
            WaitFor(() => Current is cManualCarousel);
            Next();
            WaitFor(() => Current is cVersionPick);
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

            // The thermostat leaves its access point and the phone is back on the home network: the search finds it.
            ((Android.Net.Wifi.WifiManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService)).EnableNetwork(0, true);
            Next();
            WaitFor(() => cAppData.Instance.PlantGatewaysInfo.Any(p => p.Name == "Home" && p.Gateways.Any(g => g.MACAddress == "00:03:50:A0:00:01")));

            // F5: the thermostat named; the app is back on its main page, saved, and the home's dashboard shows it.
            WaitFor(() => Current is cCommissioningEnd);
            Tree(Current).OfType<Entry>().Single().Text = "Kitchen";
            Tree(Current).OfType<DefaultButton>().Single(b => b.AutomationId == "cmdOk").SendClicked();
            WaitFor(() => Application.Current.MainPage is MainView);
            var user = new cClientREST("CRO", new cClientREST("CRO").LoginUser("user@example.com", "Password1", "").Result.Token);
            Assert.Equal("00:03:50:A0:00:01", cAppData.Instance.Dev_MAC);
            Assert.Equal("Kitchen", user.GetGatewayInfo(cAppData.Instance.PlantID, cAppData.Instance.GatewayID).Result.ReturnedData.Description);
            Navigate(enPagesType.Dashboard);
            WaitFor(() => Shown.BindingContext is DashboardViewModel d && d.Thermostat2.Gateway?.MACAddress == "00:03:50:A0:00:01");
        }
    }
}
