using System;
using System.Collections.Generic;
using CheckConnectivity;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Helpers;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.Thermostat.Pages;
using Galsarel.Stubs.Cloud;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // 012's App as MainActivity starts it, against the cloud stand-in.
    public class AppTests : FormsTest, IDisposable
    {
        readonly CloudServer cloud = new CloudServer();

        public AppTests()
        {
            cloud.Load("{}");
            string url = "http://127.0.0.1:" + cloud.Start(0);
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", url);
            Environment.SetEnvironmentVariable("GALSAREL_OUTOFSERVICE_URL", url + "/outofservice.json");
            Utils.SetApiUrlsAndConstants("Production");
            DependencyService.Register<cCheckConnectivity, LoopbackConnectivity>();
            DependencyService.RegisterSingleton<ISaveAndLoad>(new FolderFiles());
            DependencyService.RegisterSingleton(Fake<ICustomApp>.With(name => null));
            DependencyService.RegisterSingleton(Fake<ILabelAutoHeight>.With(name => 20.0));
        }

        public new void Dispose()
        {
            cloud.Stop();
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", null);
            Environment.SetEnvironmentVariable("GALSAREL_OUTOFSERVICE_URL", null);
            base.Dispose();
        }

        [Fact]
        public void WithoutCachedHomesTheAppShowsTheLoginPageInMainView()
        {
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo>();
            (cAppData.Instance.Token, cAppData.Instance.LoginRequired, cAppData.Instance.LoginNotBkRequired) = ("", false, false);

            var app = new Galsarel.App.Thermostat.App(new cThermostatStatus());
            Load(app);

            MainView main = Assert.IsType<MainView>(app.MainPage);
            Assert.IsType<cLogin>(((NavigationPage)main.Detail).CurrentPage);
        }
    }
}
