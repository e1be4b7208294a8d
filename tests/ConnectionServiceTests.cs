using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Galsarel.App.LibPages.XmlStoreData;
using Thermostat;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // 009's view models reaching the thermostat stand-in through the connection service (the local
    // network: the gateway at 127.0.0.1, port 40000), and the navigator's views.
    public class ConnectionServiceTests : FormsTest, IDisposable
    {
        readonly ThermostatDevice device = new ThermostatDevice(new ThermostatSettings { Password = "24680" });
        readonly GWsInfo gateway = new GWsInfo(7, 3, "00:03:50:A0:00:01", "Living room", "24680", 0, "") { IPAddress = "127.0.0.1" };
        readonly IConnectionService service;
        readonly INavigator navigator;

        public ConnectionServiceTests()
        {
            Environment.SetEnvironmentVariable("GALSAREL_MQTT_URL", "tcp://127.0.0.1:1");
            cAppDataLogin.Instance.User = "anna@example.com";
            var plant = new PlantGWsInfo { ID = 3 };
            plant.Gateways.Add(gateway);
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo> { plant };
            cAppData.Instance.PlantID = 3;
            cAppData.Instance.GatewayID = 7;
            navigator = new Bootstrapper().Container.Resolve<INavigator>();
            service = DependencyService.Get<IConnectionService>();
            device.Start();
        }

        public new void Dispose()
        {
            service.StopConnection();
            device.Dispose();
            base.Dispose();
        }

        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        [Fact]
        public void TheNavigatorResolvesEachRegisteredViewModelToItsView()
        {
            // The advanced settings open for a thermostat that has reported its state.
            gateway.Status = new cThermostatStatus();
            var viewFor = typeof(INavigator).GetMethod(nameof(INavigator.ViewFor));
            var viewModels = Bootstrapper.Instance.Container.ComponentRegistry.Registrations.Select(r => r.Activator.LimitType)
                .Where(t => typeof(IViewModel).IsAssignableFrom(t) && t.Name != "NewVersionInfoViewModel").ToList();
            Assert.Equal(40, viewModels.Count);
            foreach (var viewModel in viewModels)
            {
                var page = (Page)viewFor.MakeGenericMethod(viewModel).Invoke(navigator, null);
                Assert.Same(Bootstrapper.Instance.Container.Resolve(viewModel), page.BindingContext);
                Assert.Equal(Root(viewModel) + viewModel.Name.Replace("DeviceDisconnectedMode", "DeviceDisconnected").Replace("ViewModel", "View"), Root(page.GetType()) + page.GetType().Name);
            }
        }

        // A view's namespace and its view model's differ by their last segment (Views, ViewModels) or not at all.
        static string Root(Type type) => System.Text.RegularExpressions.Regex.Replace(type.Namespace, @"\.(Views?|ViewModels?)$", "") + ".";
    }
}
