using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Galsarel.App.Commissioning;
using Galsarel.App.Common;
using Galsarel.App.Common.Helpers;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Localization;
using Galsarel.Stubs.Cloud;
using RESTsrv.Client;
using Thermostat;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // 004's commissioning against the thermostat stand-in (its access point on 127.0.0.1:40000) and the cloud stand-in.
    public class CommissioningTests : FormsTest, IDisposable
    {
        readonly ThermostatDevice device = new ThermostatDevice(new ThermostatSettings { Password = "24680", SecToken = "another-cloud's-token" });
        readonly CloudServer cloud = new CloudServer();
        readonly cCommissioning commissioning;

        public CommissioningTests()
        {
            Environment.SetEnvironmentVariable("GALSAREL_SOFTAP_HOST", "127.0.0.1");
            cloud.Load("""{ "Users": [ { "Email": "anna@example.com", "Password": "pw1" } ] }""");
            string url = "http://127.0.0.1:" + cloud.Start(0);
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", url);
            Environment.SetEnvironmentVariable("GALSAREL_PROBE_URL", url + "/outofservice.json");
            Utils.SetApiUrlsAndConstants("Production");
            cAppDataLogin.Instance.User = "anna@example.com";
            cAppDataLogin.Instance.Password = "pw1";
            // The thermostat's own password, which a change of its network logs in with.
            cAppData.Instance.Dev_Password = "24680";
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo>();
            device.Start();
            Load(new Application());
            commissioning = new cCommissioning(true);
            Assert.True(commissioning.Init());
        }

        public new void Dispose()
        {
            commissioning.Cleanup();
            device.Dispose();
            cloud.Stop();
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", null);
            base.Dispose();
        }

        static T Find<T>(Element root) where T : Element
            => root as T ?? ((IElementController)root).LogicalChildren.Select(Find<T>).FirstOrDefault(found => found != null);

        static T Find<T>(Element root, Func<T, bool> match) where T : Element
            => root is T found && match(found) ? found : ((IElementController)root).LogicalChildren.Select(child => Find(child, match)).FirstOrDefault(f => f != null);

        [Fact]
        public void ThreeRefusedAssociationsGiveUpAndDeleteTheGatewayAtTheCloud()
        {
            Page page = null;
            Assert.True(commissioning.GetPage(enPagesType.CommissioningConfiguring, ref page));
            Application.Current.MainPage = page;

            // The thermostat was found on the home network; the cloud gives it a gateway and a token it refuses.
            commissioning.PortalAssociation("00:03:50:A0:00:01", "127.0.0.1");

            var anna = new cClientREST("CRO", new cClientREST("CRO").LoginUser("anna@example.com", "pw1", "").Result.Token);
            Assert.True(SpinWait.SpinUntil(() => cAppData.Instance.PlantGatewaysInfo?.Any(p => p.Gateways.Any(g => g.MACAddress == "00:03:50:A0:00:01")) == true, 20000));
            Assert.True(SpinWait.SpinUntil(() => anna.GetUserPlantsGateways().Result.PlantsGatewaysData.Single().PlantInfo[0].gatewayList.Length == 0, 20000));
            Assert.Empty(device.Values("device_gateway_association"));
        }
    }
}
