using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Galsarel.App.AppManager.Thermostat;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Invitation;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Thermostat.Views;
using Galsarel.App.Thermostat.Pages;
using Android.App;
using Android.Content;
using FCMClient;
using Firebase.Messaging;
using RESTsrv.Client;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The home and sharing jobs from the program's start: a saved login whose homes come from the cloud stand-in.
    public class HomeJobsTests : JobTest, IDisposable
    {
        public HomeJobsTests()
        {
            // Lake and Sea belong to Bea alone; each holds an invitation for the first user, which
            // B6 declines and accepts.
            cloud.Load("{ \"Users\": [ { \"Email\": \"user@example.com\", \"Password\": \"Password1\", \"Name\": \"Anna\", \"Surname\": \"Rossi\" }, "
                + "{ \"Email\": \"bea@example.com\", \"Password\": \"Password1\", \"Name\": \"Bea\", \"Surname\": \"Neri\" } ], "
                + "\"Plants\": [ { \"PlantName\": \"Home\", \"Users\": [ \"user@example.com\", \"bea@example.com\" ], \"Gateways\": [ { \"MacAddress\": \"00:03:50:00:00:01\", \"Description\": \"Living room\", \"PswOpen\": \"12345\" } ] }, "
                + "{ \"PlantName\": \"Lake\", \"Users\": [ \"bea@example.com\" ], \"Invitations\": [ { \"InvitationId\": 100, \"Email\": \"user@example.com\" } ] }, "
                + "{ \"PlantName\": \"Sea\", \"Users\": [ \"bea@example.com\" ], \"Invitations\": [ { \"InvitationId\": 101, \"Email\": \"user@example.com\" } ] } ] }");
        }

        public new void Dispose()
        {
            // The assignment yields the empty string, so the app state's push token and the
            // environment variable are both cleared after each test.
            Environment.SetEnvironmentVariable("GALSAREL_FCM_TOKEN", cAppData.Instance.CurrentPushToken = "");
            base.Dispose();
        }

        // Started with the seed user's saved login and the phone's push token, kept in the settings since an
        // earlier start: the homes come from the cloud, the home's thermostat screen, then the side menu's row.
        static void Start(string row = null)
        {
            // The same chained assignment gives the app state and the environment variable one
            // token before launch.
            Environment.SetEnvironmentVariable("GALSAREL_FCM_TOKEN", cAppData.Instance.CurrentPushToken = "fcm-token-1");
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password) = ("user@example.com", "Password1");
            // Saving the login lets Launch go straight to the thermostat screen instead of the
            // login page.
            cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
            Launch();
            WaitFor(() => Shown is ProgramModeView);
            // Without a row the test stays on the thermostat screen.
            if (row != null)
                MenuTap(row);
        }

        // The names in the page's list, as its rows show them.
        static string[] Rows() => ((ITemplatedItemsView<Cell>)Tree(Shown).OfType<ListView>().Single()).TemplatedItems.Cast<ViewCell>()
            .SelectMany(c => Tree(c.View)).OfType<Label>().Select(l => l.Text).ToArray();

        [Fact]
        public void B2_RenameAHome()
        {
            Start(AppResources.SWIPEMENU_SETTINGS);
            WaitFor(() => Shown is SettingsMainView && Says("Home"));
            var home = (SettingsMainViewModel)Shown.BindingContext;
            // The edit button is the image button bound to the page's rename command: the first
            // tap shows the name field, the second submits the name.
            var edit = Tree(Shown).OfType<Galsarel.App.LibPages.ImageButton>().Single(b => b.ClickCommand == home.EditPlantNameCommand);
            // A blank name first, which must bring the empty-name error, then Casa, which must
            // appear on the page.
            foreach (string name in new[] { " ", "Casa" })
            {
                Tap(edit);
                WaitFor(() => Tree(Shown).OfType<Entry>().Any(e => e.IsVisible));
                Ui(() => Tree(Shown).OfType<Entry>().Single(e => e.IsVisible).Text = name);
                WhenFree(home);
                Tap(edit);
                WaitFor(() => Says(name == " " ? AppResources.EMPTY_PLANT_NAME_ERROR : "Casa"));
            }
            // The cloud is asked directly with the app's token: its single home must carry the new
            // name.
            Assert.Equal("Casa", new cClientREST("CRO", cAppData.Instance.Token).GetUserPlants().Result.PlantData.Single().PlantName);
        }

        [Fact]
        public void B3_SeeWhoHasAccessToAHome()
        {
            Start(AppResources.SWIPEMENU_USERS);
            // Bea Neri is the second user's Name and Surname from the seed.
            WaitFor(() => Shown is cDeviceUsers && Rows().Contains("Bea Neri"));
        }

        [Fact]
        public void B4_InviteAPerson()
        {
            Start(AppResources.SWIPEMENU_USERS);
            WaitFor(() => Shown is cDeviceUsers && Rows().Length == 2);
            Tap(Tree(Shown).OfType<DefaultButton>().Single());
            WaitFor(() => Shown is cNewInvite);
            List<Entry> mails = Tree(Shown).OfType<Entry>().ToList();
            // Two different addresses in the form's two fields are refused with
            // ERROR_EMAIL_INVITE.
            Ui(() => (mails[0].Text, mails[1].Text) = ("carlo@example.com", "carla@example.com"));
            Tap(Tree(Shown).OfType<DefaultButton>().Single());
            WaitFor(() => Says(AppResources.ERROR_EMAIL_INVITE));

            // With matching addresses the invitation goes out, and the result page's button leads
            // back to the users page.
            Ui(() => mails[1].Text = "carlo@example.com");
            Thread.Sleep(1500); // the page hooks its button back once the refusal has shown
            Tap(Tree(Shown).OfType<DefaultButton>().Single());
            WaitFor(() => Shown is cNewInviteResult);
            Tap(Tree(Shown).OfType<DefaultButton>().Single());
            WaitFor(() => Shown is cDeviceUsers);
        }

        [Fact]
        public void B5_RemoveAPerson()
        {
            Start(AppResources.SWIPEMENU_USERS);
            WaitFor(() => Shown is cDeviceUsers && Rows().Length == 2);
            ListView list = Tree(Shown).OfType<ListView>().Single();
            // Row 1 of group 0 is Bea: the confirmation names her address, and once it is accepted
            // only Anna Rossi remains.
            Ui(() => list.NotifyRowTapped(0, 1, null));
            WaitFor(() => Popups.OfType<Label>().Any(l => l.Text == string.Format(AppResources.QUERY_DELETE_INVITEUSER, "bea@example.com")));
            Tap(Popups.OfType<Button>().Single(b => b.Text == AppResources.ALERT_ACCEPT.ToUpper()));
            WaitFor(() => Rows().SequenceEqual(new[] { "Anna Rossi" }));
        }

        [Fact]
        public void B5_LeaveTheOnlyHome()
        {
            Start(AppResources.SWIPEMENU_USERS);
            WaitFor(() => Shown is cDeviceUsers && Rows().Length == 2);
            ListView list = Tree(Shown).OfType<ListView>().Single();
            // Row 0 is the user themself; leaving Home, their only home, empties their plants in
            // the cloud and sends the app to commissioning.
            Ui(() => list.NotifyRowTapped(0, 0, null));
            WaitFor(() => Popups.OfType<Label>().Any(l => l.Text == AppResources.QUERY_DELETE_SELFUSER));
            Tap(Popups.OfType<Button>().Single(b => b.Text == AppResources.ALERT_ACCEPT.ToUpper()));
            // With no home left the app starts over with adding a thermostat.
            WaitFor(() => Shown is cStartCommissioning);
            Assert.Empty(new cClientREST("CRO", cAppData.Instance.Token).GetUserPlants().Result.PlantData);
        }

        [Fact]
        public void B6_DeclineAnInvitationAndAcceptAnother()
        {
            // No saved login here, so the app opens on the login page, and the login brings up the
            // pending invitations.
            Launch();
            WaitFor(() => Shown is cLogin);
            LogIn("user@example.com", "Password1");
            // The invitations the login found, one page each: decline the one on top, accept the other; then the
            // home's thermostat screen, the accepted home in the side menu's picker.
            foreach ((string home, int button) in new[] { ("Sea", 1), ("Lake", 0) })
            {
                WaitFor(() => Shown is cInvitationReceived && Says(home));
                // Button 1 declines Sea and button 0 accepts Lake; waiting until the home's name
                // leaves the page keeps the next round from reading the page just handled.
                Tap(Tree(Shown).OfType<DefaultButton>().ElementAt(button));
                WaitFor(() => !Says(home));
            }
            WaitFor(() => Shown is ProgramModeView);
            WaitFor(() => Ui(() => ((SideMenuView)Main.Master).VM.HomeList.Select(p => p.Name).OrderBy(n => n).SequenceEqual(new[] { "Home", "Lake" })));
            // Both invitations are gone from the cloud, the declined one and the accepted one.
            Assert.Empty(new cClientREST("CRO", cAppData.Instance.Token).ViewUserInvitation().Result.InvitaitonData);
        }

        [Fact]
        public void B7_PushRegistrationAtLoginAndAPushReceived()
        {
            Start();
            // The home gets a positive PushNotifyId once the token is registered, and the cloud
            // must list that same id among the home's registrations.
            WaitFor(() => cAppData.Instance.PlantGatewaysInfo.SingleOrDefault()?.PushNotifyId > 0);
            PlantGWsInfo home = cAppData.Instance.PlantGatewaysInfo.Single();
            var client = new cClientREST("CRO", cAppData.Instance.Token);
            Assert.Contains(home.PushNotifyId, client.CheckAllPushRegistration(home.ID).Result.CheckAllPushRegistration.Select(r => r.PushNotifId));

            // A plant change is handled in the app, not shown; other pushes are shown.
            var shown = ((NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService)).Notifications;
            // The shown notifications are cleared, then the messaging service is handed a firmware
            // push and a plant-change push for the home's gateway; only the firmware push may end
            // as a notification.
            shown.Clear();
            foreach (string id in new[] { "FWAVAIL", "PLANTCHG" })
                new MyFirebaseMessagingService().OnMessageReceived(new RemoteMessage("fcm", "1", new Dictionary<string, string>
                    { ["id_gateway"] = home.Gateways[0].ID.ToString(), ["id_message"] = id, ["message"] = id + " push" }, null));
            Assert.Equal("FWAVAIL push", shown.Values.Single().Text);
        }
    }
}
