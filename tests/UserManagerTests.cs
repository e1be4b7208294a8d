using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.Common.Helpers;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.UserManager;
using Galsarel.Stubs.Cloud;
using RESTsrv.Client;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // 013's user manager against the cloud stand-in: its login page and its plant list.
    public class UserManagerTests : FormsTest, IDisposable
    {
        readonly CloudServer _server = new CloudServer();

        public UserManagerTests()
        {
            _server.Load("{ \"Users\": [ { \"Email\": \"anna@example.com\", \"Password\": \"pw1\" }, { \"Email\": \"dario@example.com\", \"Password\": \"pw4\", \"DisabledUntil\": \""
                + DateTime.Now.AddMinutes(14.5).ToString("s") + "\" } ], \"Plants\": [ { \"PlantName\": \"Home\", \"Lat\": 45.5, \"Lng\": 9.25, \"Users\": [ \"anna@example.com\" ], "
                + "\"Gateways\": [ { \"MacAddress\": \"00:03:50:00:00:01\", \"Description\": \"Living room\", \"PswOpen\": \"12345\" } ] } ] }");
            string url = "http://127.0.0.1:" + _server.Start(0);
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", url);
            Environment.SetEnvironmentVariable("GALSAREL_PROBE_URL", url + "/outofservice.json");
            Utils.SetApiUrlsAndConstants("Production");
            cAppData.Instance.Token = string.Empty;
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo>();
        }

        public new void Dispose()
        {
            _server.Stop();
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", null);
            NotManagedFields.disabledUserMail = null;
            base.Dispose();
        }

        static IEnumerable<Element> Tree(Element element)
            => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        // Types the credentials into the manager's login page and presses its button.
        static void LogIn(cUserManager manager, string user, string password)
        {
            Page page = null;
            Assert.True(manager.GetPage(enPagesType.Login, ref page));
            List<Element> controls = Tree(page).ToList();
            controls.OfType<Entry>().Single(e => e.AutomationId == "txtUser").Text = user;
            controls.OfType<Entry>().Single(e => e.AutomationId == "txtPwd").Text = password;
            controls.OfType<DefaultButton>().Single().SendClicked();
        }

        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        // Waits for the page's error message among the popups on screen.
        static void Shows(string message)
            => WaitFor(() => SfPopupLayout.OpenPopups.ToArray().SelectMany(p => Tree(p.PopupView)).OfType<Label>().Any(l => l.Text == message));

        [Fact]
        public void TheLoginPageShowsAWrongPasswordAndADisabledAccount()
        {
            var manager = new cUserManager();
            LogIn(manager, "anna@example.com", "pw2");
            Shows("Login failed: invalid password");

            LogIn(manager, "dario@example.com", "pw4");
            Shows("User disabled, retry in 15 minutes");
            Assert.Equal(string.Empty, cAppData.Instance.Token);
        }

        [Fact]
        public async Task ThePlantListKeepsEachGatewaysPassword()
        {
            cAppDataLogin.Instance.User = "anna@example.com";
            cAppDataLogin.Instance.Password = "pw1";

            await new cUserManager().GetAllPlantsInfos(false);

            PlantGWsInfo plant = cAppData.Instance.PlantGatewaysInfo.Single();
            Assert.Equal("Home", plant.Name);
            GWsInfo gateway = plant.Gateways.Single();
            Assert.Equal("00:03:50:00:00:01", gateway.MACAddress);
            Assert.Equal("12345", gateway.PwOPEN);
        }
    }
}
