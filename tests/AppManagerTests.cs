using System;
using System.Collections.Generic;
using Galsarel.App.AppManager.Thermostat;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // 003 cAppManagerThermostat (through 002's GetPageCore) builds the page of each module for each
    // page type the side menu and the app (012) request.
    public class AppManagerTests : FormsTest
    {
        [Fact]
        public void EachPageTheMenuAndTheAppRequestIsBuiltByItsModule()
        {
            var plant = new PlantGWsInfo { ID = 3 };
            plant.Gateways.Add(new GWsInfo(7, 3, "00:03:50:A0:00:01", "Living room", "24680", 0, "") { IPAddress = "127.0.0.1" });
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo> { plant };
            (cAppData.Instance.PlantID, cAppData.Instance.GatewayID, cAppData.Instance.LoginNotBkRequired) = (3, 7, false);
            new Bootstrapper();
            var manager = new cAppManagerThermostat();
            Assert.True(manager.Init(new cThermostatStatus()));

            var expected = new Dictionary<enPagesType, string>
            {
                // The side menu's entries
                [enPagesType.Thermostat] = "ProgramModeView",
                [enPagesType.Program] = "ThermostatProgramsView",
                [enPagesType.UsersInformation] = "cDeviceUsers",
                [enPagesType.Settings] = "SettingsMainView",
                [enPagesType.Start] = "cStartCommissioning",
                [enPagesType.UserProfilInfo] = "AccountView",
                [enPagesType.SupportHelp] = "HelpView",
                [enPagesType.About] = "AboutView",
                [enPagesType.Login] = "cLogin",
                // The app's home after commissioning (after login, cHomeGlobalPage, the same page
                // with a login in the background that would outlive the test)
                [enPagesType.EndCommissioning] = "cHome",
            };
            foreach (var request in expected)
            {
                Page page = null;
                Assert.True(manager.GetPage(request.Key, ref page), request.Key.ToString());
                Assert.Equal(request.Value, page.GetType().Name);
            }
            DependencyService.Get<IConnectionService>().StopConnection();
        }
    }
}
