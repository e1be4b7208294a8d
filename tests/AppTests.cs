using System;
using System.Collections.Generic;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.Thermostat.Pages;
using Galsarel.Stubs.Cloud;
using it.calravia.thermostat;
using Xamarin.Forms;
using Xunit;
using Program = Android.Runtime.Program;

namespace Galsarel.Tests
{
    // The program as Android starts it: the host creates MainActivity and takes it through OnCreate, OnStart
    // and OnResume; the app's services are 019's, against the cloud stand-in.
    public class AppTests : FormsTest, IDisposable
    {
        readonly CloudServer cloud = new CloudServer();

        public AppTests()
        {
            cloud.Load("{}");
            string url = "http://127.0.0.1:" + cloud.Start(0);
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", url);
            Environment.SetEnvironmentVariable("GALSAREL_OUTOFSERVICE_URL", url + "/outofservice.json");
            Environment.SetEnvironmentVariable("GALSAREL_PROBE_URL", url + "/outofservice.json");
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo>();
            (cAppData.Instance.Token, cAppData.Instance.LoginRequired, cAppData.Instance.LoginNotBkRequired) = ("", false, false);
        }

        public new void Dispose()
        {
            Program.Stop();
            cloud.Stop();
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", null);
            Environment.SetEnvironmentVariable("GALSAREL_OUTOFSERVICE_URL", null);
            base.Dispose();
        }

        static void Start() => Program.Launch(typeof(MainActivity).Assembly);

        [Fact]
        public void WithoutCachedHomesTheProgramShowsTheLoginPageInMainView()
        {
            Start();

            MainView main = Assert.IsType<MainView>(Application.Current.MainPage);
            Assert.IsType<cLogin>(((NavigationPage)main.Detail).CurrentPage);
        }

        [Fact]
        public void TheSettingsSavedLoadBackOnTheNextStart()
        {
            (cAppData.Instance.House_Name, cAppData.Instance.Dev_IP) = ("Home", "127.0.0.1");
            Assert.True(cAppData.SaveAppData(cAppData.Instance));
            (cAppData.Instance.House_Name, cAppData.Instance.Dev_IP) = ("", "");

            Start();

            Assert.Equal("Home", cAppData.Instance.House_Name);
            Assert.Equal("127.0.0.1", cAppData.Instance.Dev_IP);
        }
    }
}
