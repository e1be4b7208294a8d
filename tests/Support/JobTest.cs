using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.Thermostat.Pages;
using Galsarel.Stubs.Cloud;
using it.calravia.thermostat;
using RESTsrv.Client;
using Syncfusion.XForms.PopupLayout;
using Thermostat;
using Xamarin.Forms;
using Xunit;
using Program = Android.Runtime.Program;

namespace Galsarel.Tests
{
    // Base of the job tests that run from the program's start: the cloud stand-in with its seed
    // (stubs/Cloud/seed.json), the thermostat stand-in answering at 127.0.0.1, the app's addresses pointed
    // at them, and the helpers that read and drive the pages shown.
    public abstract class JobTest : FormsTest, IDisposable
    {
        protected readonly CloudServer cloud = new CloudServer();
        protected readonly ThermostatDevice device = new ThermostatDevice(new ThermostatSettings());

        protected JobTest()
        {
            cloud.Load(File.ReadAllText("../../../../stubs/Cloud/seed.json"));
            string url = "http://127.0.0.1:" + cloud.Start(0);
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", url);
            Environment.SetEnvironmentVariable("GALSAREL_OUTOFSERVICE_URL", url + "/outofservice.json");
            Environment.SetEnvironmentVariable("GALSAREL_PROBE_URL", url + "/outofservice.json");
            Environment.SetEnvironmentVariable("GALSAREL_WEATHER_URL", url + "/data/2.5/weather");
            Environment.SetEnvironmentVariable("GALSAREL_MQTT_URL", "tcp://127.0.0.1:1");
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo>();
            (cAppData.Instance.Token, cAppData.Instance.LoginRequired, cAppData.Instance.LoginNotBkRequired) = ("", false, false);
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, cAppDataLogin.Instance.RememberLogin) = ("", "", 0);
            device.Start();
        }

        public new void Dispose()
        {
            Program.Stop();
            device.Dispose();
            cloud.Stop();
            // The addresses stay this machine's: the app's background work (push registration, re-login) outlives the test.
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password) = ("", "");
            base.Dispose();
        }

        // A settings file that the previous test's app wrote into this test's folder in its last moments is
        // not what this start loads.
        protected static void Launch()
        {
            string settings = Path.Combine(Xamarin.Forms.Platform.Android.HeadlessPlatform.AppDirectory, "UserFiles", "settings.xml");
            if (File.Exists(settings))
                File.Delete(settings);
            Program.Launch(typeof(MainActivity).Assembly);
        }

        // A start logged in with the seed's home cached (plant 1, its gateway 1 at 127.0.0.1 and the others
        // given), then the page asked for as the side menu asks for it.
        protected static void StartLoggedIn(enPagesType page, params GWsInfo[] others)
        {
            cAppDataLogin.Instance.User = "user@example.com";
            var plant = new PlantGWsInfo { ID = 1, Name = "Home", Lat = 45.46, Lng = 9.19 };
            plant.Gateways.Add(new GWsInfo(1, 1, "00:03:50:00:00:01", "Living room", "12345", 0, "") { IPAddress = "127.0.0.1" });
            plant.Gateways.AddRange(others);
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo> { plant };
            (cAppData.Instance.PlantID, cAppData.Instance.GatewayID) = (1, 1);
            Launch();
            Navigate(page);
        }

        protected static void Navigate(enPagesType page)
            => Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(string.Empty, CommunicationMessage.Cross_NavigateRequested.ToString(), page));

        protected static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        protected static MainView Main => (MainView)Application.Current.MainPage;

        protected static INavigation Detail => Main.Detail.Navigation;

        protected static Page Shown => Detail.ModalStack.LastOrDefault() ?? ((NavigationPage)Main.Detail).CurrentPage;

        // The view model of the page on top of the detail's stack, once it is there.
        protected static T Top<T>() where T : class
        {
            WaitFor(() => Detail.NavigationStack.LastOrDefault()?.BindingContext is T);
            return (T)Detail.NavigationStack.Last().BindingContext;
        }

        protected static IEnumerable<Element> Tree(Element element)
            => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        protected static IEnumerable<Element> Popups => SfPopupLayout.OpenPopups.ToArray().SelectMany(p => Tree(p.PopupView));

        protected static T Control<T>(string id) where T : Element
            => Tree(Shown).OfType<T>().First(e => e.AutomationId == id);

        protected static void Type(string id, string text) => Control<Entry>(id).Text = text;

        protected static void Press(string id) => Control<DefaultButton>(id).SendClicked();

        protected static void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);

        protected static bool Says(string text) => Tree(Shown).Concat(Popups).OfType<Label>().Any(l => l.Text == text);

        // The cloud's record, read as the app reads it, with the seed user's login.
        protected static cClientREST Cloud()
            => new cClientREST("CRO", new cClientREST("CRO").LoginUser("user@example.com", "Password1", "").Result.Token);
    }
}
