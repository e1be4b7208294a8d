/*
 * Drives the app's account pages through the JobTest helpers: each test launches the app, or
 * starts it logged in, types and taps on the page shown, and waits for the next page. It then
 * checks the outcome in the app's singletons (cAppData, cAppDataLogin) or by calling the cloud
 * directly with a cClientREST client. A5 and A7 load another seed into the cloud before launch, to
 * start from a newer contract version or an expired password. A7_ChangeMyPassword, A8 and A9 all
 * enter through OpenFromMyAccount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Thermostat.Views;
using Galsarel.App.LibPages.UserManager.ViewModel;
using Galsarel.App.Thermostat.Pages;
using RESTsrv.Client;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The account jobs from the program's start, through the pages the app shows, against the cloud stand-in
    // with its seed (user@example.com / Password1, one home with one thermostat).
    public class AccountJobsTests : JobTest
    {
        // The logged-in start, then the account page's row that runs the command.
        static void OpenFromMyAccount(Func<AccountViewModel, object> command)
        {
            StartLoggedIn(AppResources.SWIPEMENU_USERINFO);
            AccountViewModel account = Top<AccountViewModel>();
            // A row can be a ButtonNavigateLibPages or a DefaultButton; it is matched by comparing
            // its ClickCommand with the command the caller picks from the view model, so the
            // selector runs once per element and must return the same instance each time; First
            // throws when no row matches.
            Tap(Tree(Shown).First(e => e is ButtonNavigateLibPages b ? b.ClickCommand == command(account) : e is DefaultButton d && d.ClickCommand == command(account)));
        }

        /// <summary>
        /// Read on the UI thread; the cast throws if the master page is not a SideMenuView.
        /// </summary>
        static bool HomeRowsShown => Ui(() => ((SideMenuView)Main.Master).HomeItems.IsVisible);

        [Fact]
        public void A1_LogIn()
        {
            Launch();
            WaitFor(() => Shown is cLogin);
            // The start's login with the empty saved credentials has ended, and no alert stays over the page.
            WaitFor(() => cAppData.Instance.LoginRequired && Popups.Count == 0);
            // An empty password is refused by the page itself, so its message is asserted at once,
            // without waiting.
            LogIn("user@example.com", "");
            Assert.True(Says(AppResources.EMPTY_PASSWORD_ERROR));

            // A wrong password needs the cloud's answer, hence the wait for its text.
            LogIn("user@example.com", "Wrong1");
            WaitFor(() => Says("Login failed: invalid password"));

            // Children[0] of the stack layout holding the REMEMBER label is tapped, which is what
            // makes RememberLogin 1 and keeps the password, as asserted below.
            Tap((View)Tree(Shown).OfType<StackLayout>().First(s => s.Children.OfType<Label>().Any(l => l.Text == AppResources.REMEMBER)).Children[0]);
            LogIn("user@example.com", "Password1");
            WaitFor(() => Shown is ProgramModeView);
            Assert.Equal("Password1", cAppDataLogin.Instance.LastValidPassword);
            Assert.Equal(1, cAppDataLogin.Instance.RememberLogin);
        }

        [Fact]
        public void A2_StayLoggedIn()
        {
            // A remembered start whose saved session the cloud no longer knows: the job tests' start keeps no settings
            // file, so the session is given as the start has read it, before the home's background login (5 s after).
            new Thread(() =>
            {
                // Waits at most 60 s for the main view; SpinUntil's result is ignored, so the
                // token is overwritten even on timeout.
                SpinWait.SpinUntil(() => Application.Current?.MainPage is MainView, 60000);
                cAppData.Instance.Token = "ended";
            }).Start();
            // The cached home at once, the saved login logs in again behind it and the homes stay, the side menu's
            // rows with them.
            StartLoggedIn();
            // Only a token that is neither "ended" nor empty proves the background login replaced
            // it.
            WaitFor(() => cAppData.Instance.Token != "ended" && cAppData.Instance.Token != "" && HomeRowsShown);
            Assert.False(cAppData.Instance.LoginRequired);
            Assert.Equal("Home", cAppData.Instance.PlantGatewaysInfo.Single().Name);
        }

        [Fact]
        public async Task A3_LogOut()
        {
            // Set before Launch so the app sees a push token; the finally block clears it so later
            // tests start without one.
            Environment.SetEnvironmentVariable("GALSAREL_FCM_TOKEN", "fcm-1");
            try
            {
                Launch();
                WaitFor(() => Shown is cLogin);
                LogIn("user@example.com", "Password1");
                // Logging out before a plant has a PushNotifyId would leave nothing to unregister,
                // and the check at the end would pass trivially.
                WaitFor(() => cAppData.Instance.PlantGatewaysInfo.Any(p => p.PushNotifyId > 0));
                int plant = cAppData.Instance.PlantGatewaysInfo[0].ID;

                MenuTap(AppResources.SWIPEMENU_LOGOUT);
                WaitFor(() => Shown is cLogin);
                // After logout the cloud holds no push registrations for that plant.
                Assert.Empty((await Cloud().CheckAllPushRegistration(plant)).CheckAllPushRegistration);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GALSAREL_FCM_TOKEN", null);
            }
        }

        [Fact]
        public async Task A4_CreateAnAccount()
        {
            Launch();
            WaitFor(() => Shown is cLogin);
            Tap(Tree(Shown).OfType<LabelLinkLibPages>().Single(l => l.Text == AppResources.CREATE_ACCOUNT));
            WaitFor(() => Shown is cUserInfo);
            foreach (string id in new[] { "txtName", "txtSurname", "txtAddress", "txtZIP", "txtCity" })
                Type(id, "Rossi");
            Type("txtEmail", "new@example.com");
            Tap(Tree(Shown).OfType<Button>().Single(b => b.Text == AppResources.SELECT_COUNTRY));
            SyncFPicker country = Tree(Shown).OfType<SyncFPicker>().Single();
            // Picks the second item of the picker's source; this throws if there are fewer than
            // two.
            Ui(() => country.SelectedItem = ((IList)country.ItemsSource)[1]);
            Tap(Tree(country).OfType<DefaultButton>().Single(b => b.Text == AppResources.OK.ToUpper()));
            Thread.Sleep(400); // the page takes no tap for 300 ms after the picker closes
            Press("cmdUpdateUserInfo");
            WaitFor(() => Shown is cCreateUserStep2);

            // ToList takes the boxes before any tap, so taps that change the page do not disturb
            // the enumeration; every box named imgChk… or …Ok is ticked.
            foreach (Image box in Tree(Shown).OfType<Image>().Where(i => i.AutomationId != null && (i.AutomationId.StartsWith("imgChk") || i.AutomationId.EndsWith("Ok"))).ToList())
                Tap(box);
            Press("cmdConfirmRegister");
            WaitFor(() => Shown is cCreateUserStep3);
            // The cloud returns OK to a reset for the new e-mail, which shows the account now
            // exists there.
            Assert.Equal(cClientREST.enResetPwdResult.OK, await new cClientREST("CRO", "").ResetPwd("new@example.com"));

            // The welcome page's button ends the job on the login page.
            Tap(Tree(Shown).OfType<DefaultButton>().Single());
            WaitFor(() => Shown is cLogin);
        }

        [Fact]
        public void A5_AcceptUpdatedTerms()
        {
            // The seed file is four directories up from the working directory; every "Users" key
            // gets a ContractVersion of 2 put in front of it.
            cloud.Load(File.ReadAllText("../../../../stubs/Cloud/seed.json").Replace("\"Users\"", "\"ContractVersion\": 2, \"Users\""));
            Launch();
            WaitFor(() => Shown is cLogin);
            LogIn("user@example.com", "Password1");
            WaitFor(() => Shown is cCreateUserStep2);

            // Confirmed again once the page takes taps, while the home is still being built: one home comes.
            Press("cmdConfirmRegister");
            // The second press comes 1.1 s after the first, while the first's work may still be
            // running.
            Thread.Sleep(1100);
            Press("cmdConfirmRegister");
            WaitFor(() => Shown is ProgramModeView);
            // A direct login now returns Logged, so the new terms no longer stop it.
            Assert.Equal(cLoginResult.enResultCode.Logged, new cClientREST("CRO", "").LoginUser("user@example.com", "Password1", "").Result.ResultCode);
        }

        [Fact]
        public void A6_ResetAForgottenPassword()
        {
            Launch();
            WaitFor(() => Shown is cLogin);
            Type("txtUser", "nobody@example.com");
            Tap(Control<LabelLinkLibPages>("cmdForgot"));
            WaitFor(() => Shown is cResetPwd);

            Type("txtUser", "nobody@example.com");
            Press("cmdResetPwd");
            WaitFor(() => Says(AppResources.ResourceManager.GetString("RESETPWDKO")));

            // The cloud takes the reset of a known e-mail: back on the login page.
            Type("txtUser", "user@example.com");
            Thread.Sleep(1000); // the page takes no tap while its error shows
            Press("cmdResetPwd");
            WaitFor(() => Shown is cLogin);
        }

        [Fact]
        public void A7_ChangeAnExpiredPassword()
        {
            // This seed replaces the whole cloud state: one user with an expired password and no
            // homes.
            cloud.Load("{ \"Users\": [ { \"Email\": \"user@example.com\", \"Password\": \"Password1\", \"PasswordExpired\": true } ] }");
            Launch();
            WaitFor(() => Shown is cLogin);
            LogIn("user@example.com", "Password1");
            WaitFor(() => Shown is cChangePwd);

            List<Entry> entries = Tree(Shown).OfType<Entry>().ToList();
            // The chained assignment gives the second and third entries the same new password; the
            // first entry, used for the current password in the next test, is left empty here.
            Ui(() => entries[1].Text = entries[2].Text = "Password2!");
            Tap(Tree(Shown).OfType<DefaultButton>().Single(b => b.Text == AppResources.CHANGE_PWD.ToUpper()));
            // Each poll makes a fresh login, until the cloud accepts the new password.
            WaitFor(() => new cClientREST("CRO", "").LoginUser("user@example.com", "Password2!", "").Result.ResultCode == cLoginResult.enResultCode.Logged);
        }

        [Fact]
        public void A7_ChangeMyPasswordFromMyAccount()
        {
            OpenFromMyAccount(account => account.ChangePasswordCommand);
            WaitFor(() => Shown is cChangePwd);

            List<Entry> entries = Tree(Shown).OfType<Entry>().ToList();
            // Current, new and confirmation passwords, in the entries' order on the page.
            Ui(() => (entries[0].Text, entries[1].Text, entries[2].Text) = ("Password1", "Password2!", "Password2!"));
            Tap(Tree(Shown).OfType<DefaultButton>().Single(b => b.Text == AppResources.CHANGE_PWD.ToUpper()));
            WaitFor(() => new cClientREST("CRO", "").LoginUser("user@example.com", "Password2!", "").Result.ResultCode == cLoginResult.enResultCode.Logged);
            WaitFor(() => Shown is ProgramModeView);
        }

        [Fact]
        public void A8_SeeAndEditMyData()
        {
            OpenFromMyAccount(account => account.AccountInfoCommand);
            // Waiting for the seed's name "Anna" means the form has been filled before it is typed
            // over.
            WaitFor(() => Shown is cUserInfo && Control<Entry>("txtName").Text == "Anna");

            Type("txtName", "Anita");
            Press("cmdUpdateUserInfo");
            // The null-conditional keeps the poll going while the user data is absent.
            WaitFor(() => Cloud().GetUserInfo().Result.UserData?.Name == "Anita");
        }

        [Fact]
        public async Task A9_DeleteMyAccount()
        {
            OpenFromMyAccount(account => account.DeleteAccountCommand);
            Top<DeleteUserPreconfirmationViewModel>();
            Type("txtUser", "user@example.com");
            Type("txtPwd", "Password1");
            Press("cmdConfirmDelete");
            WaitFor(() => Shown is cDelUserStep2);

            Press("cmdDeleteAccount");
            WaitFor(() => Shown is cLogin);
            // Any result other than Logged counts as the account being gone.
            Assert.NotEqual(cLoginResult.enResultCode.Logged, (await new cClientREST("CRO", "").LoginUser("user@example.com", "Password1", "")).ResultCode);
        }
    }
}
