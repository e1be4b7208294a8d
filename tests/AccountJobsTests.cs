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
using Galsarel.App.LibPages.UserManager.ViewModel;
using Galsarel.App.Thermostat.Pages;
using Galsarel.Stubs.Cloud;
using it.calravia.thermostat;
using RESTsrv.Client;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xunit;
using Program = Android.Runtime.Program;

namespace Galsarel.Tests
{
    // The account jobs from the program's start, through the pages the app shows, against the cloud stand-in.
    public class AccountJobsTests : JobTest
    {
        public AccountJobsTests()
        {
            cloud.Load("{ \"Users\": [ { \"Email\": \"user@example.com\", \"Password\": \"Password1\", \"Name\": \"Ugo\" } ] }");
        }

        static cLogin Start()
        {
            Launch();
            WaitFor(() => Shown is cLogin);
            return (cLogin)Shown;
        }

        static void LogIn(string user, string password)
        {
            Type("txtUser", user);
            Type("txtPwd", password);
            Thread.Sleep(600); // the page takes one tap per half second
            Tap(Tree(Shown).OfType<DefaultButton>().Single(b => b.AutomationId == null));
        }

        // From the start, logged in through the login page with the cloud's seed: the home page.
        void LogInHome(bool remember = false)
        {
            cloud.Load(File.ReadAllText("../../../../stubs/Cloud/seed.json"));
            Start();
            if (remember)
                Tap((View)Tree(Shown).OfType<StackLayout>().First(s => s.Children.OfType<Label>().Any(l => l.Text == AppResources.REMEMBER)).Children[0]);
            LogIn("user@example.com", "Password1");
            WaitFor(() => Shown.GetType().Name == "cHome");
        }

        [Fact]
        public void A1_LogIn()
        {
            Start();
            LogIn("user@example.com", "");
            Assert.True(Says(AppResources.EMPTY_PASSWORD_ERROR));

            LogIn("user@example.com", "Wrong1");
            WaitFor(() => Says("Login failed: invalid password"));

            LogIn("user@example.com", "Password1");
            WaitFor(() => cAppData.Instance.Token != "");
            Assert.Equal("Password1", cAppDataLogin.Instance.LastValidPassword);
        }

        [Fact]
        public void A6_ResetAForgottenPassword()
        {
            Start();
            Type("txtUser", "nobody@example.com");
            Tap(Control<LabelLinkLibPages>("cmdForgot"));
            WaitFor(() => Shown is cResetPwd);

            Type("txtUser", "nobody@example.com");
            Press("cmdResetPwd");
            WaitFor(() => Says(AppResources.ResourceManager.GetString("RESETPWDKO")));
        }
        [Fact]
        public async Task A4_CreateAnAccount()
        {
            Start();
            Tap(Tree(Shown).OfType<LabelLinkLibPages>().Single(l => l.Text == AppResources.CREATE_ACCOUNT));
            WaitFor(() => Shown is cUserInfo);
            foreach (string id in new[] { "txtName", "txtSurname", "txtAddress", "txtZIP", "txtCity" })
                Type(id, "Rossi");
            Type("txtEmail", "new@example.com");
            Tree(Shown).OfType<Button>().Single(b => b.Text == AppResources.SELECT_COUNTRY).SendClicked();
            SyncFPicker country = Tree(Shown).OfType<SyncFPicker>().Single();
            country.SelectedItem = ((IList)country.ItemsSource)[1];
            Tree(country).OfType<DefaultButton>().Single(b => b.Text == AppResources.OK.ToUpper()).SendClicked();
            Thread.Sleep(400); // the page takes no tap for 300 ms after the picker closes
            Press("cmdUpdateUserInfo");
            WaitFor(() => Shown is cCreateUserStep2);

            foreach (Image box in Tree(Shown).OfType<Image>().Where(i => i.AutomationId != null && (i.AutomationId.StartsWith("imgChk") || i.AutomationId.EndsWith("Ok"))).ToList())
                Tap(box);
            Press("cmdConfirmRegister");
            WaitFor(() => Shown is cCreateUserStep3);
            Assert.Equal(cClientREST.enResetPwdResult.OK, await new cClientREST("CRO", "").ResetPwd("new@example.com"));
        }

        [Fact]
        public void A7_ChangeAnExpiredPassword()
        {
            cloud.Load("{ \"Users\": [ { \"Email\": \"user@example.com\", \"Password\": \"Password1\", \"PasswordExpired\": true } ] }");
            Start();
            LogIn("user@example.com", "Password1");
            WaitFor(() => Shown is cChangePwd);

            List<Entry> entries = Tree(Shown).OfType<Entry>().ToList();
            entries[1].Text = entries[2].Text = "Password2!";
            Tree(Shown).OfType<DefaultButton>().Single(b => b.Text == AppResources.CHANGE_PWD.ToUpper()).SendClicked();
            WaitFor(() => new cClientREST("CRO", "").LoginUser("user@example.com", "Password2!", "").Result.ResultCode == cLoginResult.enResultCode.Logged);
        }
        [Fact]
        public async Task A2_StayLoggedIn()
        {
            LogInHome(remember: true);
            Assert.Equal(1, cAppDataLogin.Instance.RememberLogin);

            // The next start, its session ended by the cloud: the cached home at once, the re-login with the saved credentials behind it.
            Program.Stop();
            string ended = cAppData.Instance.Token;
            await new cClientREST("CRO", ended).LogoutUser();
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password) = ("", "");
            Launch();
            Assert.Equal("cHome", Shown.GetType().Name);
            WaitFor(() => cAppData.Instance.Token != ended && cAppData.Instance.Token != "");
            Assert.Equal(1, cAppDataLogin.Instance.RememberLogin);
        }

        [Fact]
        public async Task A3_LogOut()
        {
            Environment.SetEnvironmentVariable("GALSAREL_FCM_TOKEN", "fcm-1");
            try
            {
                LogInHome();
                WaitFor(() => cAppData.Instance.PlantGatewaysInfo.Any(p => p.PushNotifyId > 0));
                int plant = cAppData.Instance.PlantGatewaysInfo[0].ID;

                var menu = ((SideMenuView)Main.Master).VM;
                menu.ItemSelectedCommand.Execute(menu.AccountItems.Single(i => i.PageType == enPagesType.SignOut));
                WaitFor(() => Shown is cLogin);
                var client = new cClientREST("CRO", (await new cClientREST("CRO", "").LoginUser("user@example.com", "Password1", "")).Token);
                Assert.Empty((await client.CheckAllPushRegistration(plant)).CheckAllPushRegistration);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GALSAREL_FCM_TOKEN", null);
            }
        }

        [Fact]
        public void A7_ChangeMyPasswordFromMyAccount()
        {
            LogInHome();
            Navigate(enPagesType.UserProfilInfo);
            AccountViewModel account = Top<AccountViewModel>();
            Device.BeginInvokeOnMainThread(() => account.ChangePasswordCommand.Execute(null)); // as the page's tap, on the main thread
            WaitFor(() => Shown is cChangePwd);

            List<Entry> entries = Tree(Shown).OfType<Entry>().ToList();
            entries[0].Text = "Password1";
            entries[1].Text = entries[2].Text = "Password2!";
            Tree(Shown).OfType<DefaultButton>().Single(b => b.Text == AppResources.CHANGE_PWD.ToUpper()).SendClicked();
            WaitFor(() => new cClientREST("CRO", "").LoginUser("user@example.com", "Password2!", "").Result.ResultCode == cLoginResult.enResultCode.Logged);
            WaitFor(() => Shown.GetType().Name == "cHome");
        }

        [Fact]
        public void A8_SeeAndEditMyData()
        {
            LogInHome();
            Navigate(enPagesType.UserProfilInfo);
            Top<AccountViewModel>().AccountInfoCommand.Execute(null);
            WaitFor(() => Shown is cUserInfo);
            Assert.Equal("Anna", Control<Entry>("txtName").Text);

            Type("txtName", "Anita");
            Press("cmdUpdateUserInfo");
            WaitFor(() => new cClientREST("CRO", cAppData.Instance.Token).GetUserInfo().Result.UserData?.Name == "Anita");
        }

        [Fact]
        public async Task A9_DeleteMyAccount()
        {
            LogInHome();
            Navigate(enPagesType.UserProfilInfo);
            Top<AccountViewModel>().DeleteAccountCommand.Execute(null);
            Top<DeleteUserPreconfirmationViewModel>();
            Type("txtUser", "user@example.com");
            Type("txtPwd", "Password1");
            Press("cmdConfirmDelete");
            WaitFor(() => Shown is cDelUserStep2);

            Press("cmdDeleteAccount");
            WaitFor(() => Shown is cLogin);
            Assert.NotEqual(cLoginResult.enResultCode.Logged, (await new cClientREST("CRO", "").LoginUser("user@example.com", "Password1", "")).ResultCode);
        }

        [Fact]
        public void A5_AcceptUpdatedTerms()
        {
            cloud.Load(File.ReadAllText("../../../../stubs/Cloud/seed.json").Replace("\"Users\"", "\"ContractVersion\": 2, \"Users\""));
            Start();
            LogIn("user@example.com", "Password1");
            WaitFor(() => Shown is cCreateUserStep2);

            Press("cmdConfirmRegister");
            WaitFor(() => Shown.GetType().Name == "cHome");
            Assert.Equal(cLoginResult.enResultCode.Logged, new cClientREST("CRO", "").LoginUser("user@example.com", "Password1", "").Result.ResultCode);
        }
    }
}
