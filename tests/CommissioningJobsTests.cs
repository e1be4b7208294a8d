using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.Thermostat.Pages;
using RESTsrv.Client;
using Xamarin.Forms;
using Thermostat;
using Xunit;
using Xunit.Abstractions;

namespace Galsarel.Tests
{
    public class CommissioningJobsTests : JobTest, IDisposable
    {
        readonly ITestOutputHelper output;
        // A new thermostat: its password is still its access point's (004's lccSoftAP_RemotePwd).
        readonly ThermostatDevice fresh = new ThermostatDevice(new ThermostatSettings { Password = "<SOFTAP_PASSWORD>" });

        public CommissioningJobsTests(ITestOutputHelper output)
        {
            this.output = output;
            device.Dispose();
            fresh.Start();
            Environment.SetEnvironmentVariable("GALSAREL_SOFTAP_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("GALSAREL_WIFI_SSID", "Home");
            Environment.SetEnvironmentVariable("GALSAREL_ANDROID_SDK", "28");
            Environment.SetEnvironmentVariable("GALSAREL_WIFI_NETWORKS", "WiFi thermostat 12-b0-f6");
        }

        public new void Dispose()
        {
            fresh.Dispose();
            base.Dispose();
        }

        static Page Current => Application.Current.MainPage is MainView ? Shown : Application.Current.MainPage is NavigationPage n ? n.CurrentPage : Application.Current.MainPage;

        void Dump(string step)
        {
            output.WriteLine(step + ": " + Current?.GetType().Name + " | " + string.Join(" / ", Tree(Current).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t))));
            output.WriteLine("  buttons: " + string.Join(" / ", Tree(Current).OfType<Button>().Select(b => b.AutomationId + ":" + b.Text)));
        }

        static DefaultButton Button(string source) => Tree(Current).OfType<DefaultButton>().Last(b => b.Source == source);

        void Step(Func<bool> done, string name)
        {
            for (int i = 0; i < 300 && !done(); i++)
                Thread.Sleep(100);
            Dump(name);
            if (!done())
                foreach (var line in System.IO.File.ReadAllLines(System.IO.Path.Combine(Environment.GetEnvironmentVariable("GALSAREL_APP_DIR"), "GalsarelApp.log")).Where(l => !l.Contains("cAppManagerGlobal:") && !l.Contains("ThermostatTime")).TakeLast(40))
                    output.WriteLine(line.Length > 300 ? line.Substring(0, 300) : line);
            Assert.True(done());
        }

        // The seed's home cached and its user's password kept once the app has read its login back, then the side menu's Start.
        static void Begin()
        {
            StartLoggedIn(enPagesType.cHomeGlobalPage);
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password) = ("user@example.com", "Password1");
            Navigate(enPagesType.Start);
        }

        [Fact]
        public void F1_Explore()
        {
            Begin();
            Step(() => Current is cStartCommissioning, "start");
            Tree(Current).OfType<DefaultButton>().Last().SendClicked();
            Step(() => Current is cCommissioningSelectHouse && Tree(Current).OfType<AddItemPicker>().Single().Items?.Cast<object>().Any() == true, "house");
            Tap(Tree(Current).OfType<Grid>().First(g => g.BindingContext is cUserPlant p && p.PlantName == "Home"));
            Thread.Sleep(300);
            Button("img_07.png").SendClicked();
            Step(() => Current is cSelectMode, "mode");
            Button("img_07.png").SendClicked();
            Step(() => Current is cManualCarousel, "carousel");
            Tree(Current).OfType<DefaultButton>().Single(b => b.Text == AppResources.NEXT).SendClicked();
            Step(() => Current is cVersionPick, "pick");
            Tree(Current).OfType<DefaultButton>().Single(b => b.Text == AppResources.COMMISSIONING_WIFI_SIGN_WHITE).SendClicked();
            Step(() => Current is cManualWiFiList && Tree(Current).OfType<ListView>().Single().ItemsSource?.Cast<object>().Any() == true, "list");
            Tree(Current).OfType<ListView>().Single().NotifyRowTapped(0);
            Step(() => Current is cManualWiFiPwd, "pwd");
            foreach (var entry in Tree(Current).OfType<Entry>())
                entry.Text = "home-secret";
            Button("img_07.png").SendClicked();
            Step(() => Current is cCommissioningConfiguring, "configuring");
            Step(() => fresh.Values("device_current_network").GetValueOrDefault("ssid") == "Home", "network");
        }
    }
}
