/*
 * Checks that every registered view model opens, through the navigator, a page named after it
 * whose binding context is the instance the container resolves. The constructor fills the shared
 * app state (user, plant 3 holding gateway 7, both selected) before building the container and
 * taking the navigator from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The navigator's views of 009's view models.
    public class ConnectionServiceTests : FormsTest
    {
        readonly GWsInfo gateway = new GWsInfo(7, 3, "00:03:50:A0:00:01", "Living room", "24680", 0, "");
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
        }

        [Fact]
        public void TheNavigatorResolvesEachRegisteredViewModelToItsView()
        {
            // The advanced settings open for a thermostat that has reported its state.
            gateway.Status = new cThermostatStatus();
            // ViewFor takes its view model as a type argument, so reflection builds a closed
            // method for each type found at run time.
            var viewFor = typeof(INavigator).GetMethod(nameof(INavigator.ViewFor));
            // Every registered component type implementing IViewModel, minus the one excluded by
            // name; the fixed count of 40 fails whenever one is added or removed.
            var viewModels = Bootstrapper.Instance.Container.ComponentRegistry.Registrations.Select(r => r.Activator.LimitType)
                .Where(t => typeof(IViewModel).IsAssignableFrom(t) && t.Name != "NewVersionInfoViewModel").ToList();
            Assert.Equal(40, viewModels.Count);
            foreach (var viewModel in viewModels)
            {
                var page = (Page)viewFor.MakeGenericMethod(viewModel).Invoke(navigator, null);
                // Assert.Same needs the page's context to be the very object the container hands
                // out, so each view model must resolve to one shared instance.
                Assert.Same(Bootstrapper.Instance.Container.Resolve(viewModel), page.BindingContext);
                // For example, Thermostat.ViewModels.ManualModeViewModel must open
                // Thermostat.Views.ManualModeView, and DeviceDisconnectedModeViewModel maps to
                // DeviceDisconnectedView.
                Assert.Equal(Root(viewModel) + viewModel.Name.Replace("DeviceDisconnectedMode", "DeviceDisconnected").Replace("ViewModel", "View"), Root(page.GetType()) + page.GetType().Name);
            }
        }

        // A view's namespace and its view model's differ by their last segment (Views, ViewModels) or not at all.
        static string Root(Type type) => System.Text.RegularExpressions.Regex.Replace(type.Namespace, @"\.(Views?|ViewModels?)$", "") + ".";
    }
}
