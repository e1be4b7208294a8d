using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Federation.ViewModels;
using Galsarel.App.LibPages.Federation.Views;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.UserManager.ViewModel;
using RESTsrv.Client;
using RESTsrv.Client.Federation;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The account's link with an external identity from the program's start: the seed's user logged in with
    // its saved login, the account page opened by the side menu's row; the consent service is the cloud's stand-in.
    public class FederationJobsTests : JobTest
    {
        public FederationJobsTests()
        {
            Environment.SetEnvironmentVariable("GALSAREL_CONSENT_URL", Environment.GetEnvironmentVariable("GALSAREL_API_URL") + "/consents");
        }

        static string Token() => new cClientREST("CRO").LoginUser("user@example.com", "Password1", "").Result.Token;

        // The account linked in the cloud, as a sign-in links it.
        static void Link() => new FederationService().PostFederation(Token(), "anna@identity.example").Wait();

        // The account page's third parties row, tapped.
        static void OpenThirdParties()
        {
            var account = Top<AccountViewModel>();
            Tap(Tree(Shown).OfType<ButtonNavigateLibPages>().First(b => b.ClickCommand == account.ThirdPartyCommand));
        }

        // The linked account's disconnection, confirmed.
        static void Unlink()
        {
            Press(e => e is DefaultButton b && b.Text == AppResources.DISCONNECT.ToUpper());
            WaitFor(() => Says(AppResources.DELETE_FEDERATION_WARNING));
            Press(e => e is Button b && b.Text == AppResources.OK);
        }

        [Fact]
        public void TheLinkedAccountIsShownAndUnlinked()
        {
            StartLoggedIn(AppResources.SWIPEMENU_USERINFO);
            Link();
            OpenThirdParties();
            var linked = Top<BsUserFederatedViewModel>();
            WaitFor(() => linked.LoggedUserEmail == "user@example.com");

            Unlink();
            WaitFor(() => Shown is not BsUserFederatedView);
            Assert.Equal(0, new FederationService().GetFederation(Token()).Result.GalsarelUserFederated);
        }

        [Fact]
        public void UnlinkingWithAnExpiredPasswordGoesToTheChangeOfPassword()
        {
            StartLoggedIn(AppResources.SWIPEMENU_USERINFO);
            Link();
            OpenThirdParties();
            Top<BsUserFederatedViewModel>();
            // The password expires and the cloud ends the session: the unlink logs in again and meets the expired password.
            cloud.Load(File.ReadAllText("../../../../stubs/Cloud/seed.json").Replace("\"ContractRev\": 1", "\"ContractRev\": 1, \"PasswordExpired\": true"));
            new cClientREST("CRO", cAppData.Instance.Token).LogoutUser().Wait();

            Unlink();
            WaitFor(() => Says(AppResources.PASSWORD_EXPIRED_LP));
            Press(e => e is Button b && b.Text == AppResources.OK);
            WaitFor(() => Shown is cChangePwd);
        }

        [Fact]
        public void A10_AfterTheSignInTheConsentAndTheTermsLinkTheAccount()
        {
            StartLoggedIn(AppResources.SWIPEMENU_USERINFO);
            OpenThirdParties();
            Top<UserNotFederatedViewModel>();
            // MSAL's interactive sign-in cannot run here: the result its view model raises after it (its tokens in the
            // parameters) is raised through the page's own event, the smallest seam; the rest is the pages' controls.
            Ui(() =>
            {
                var page = (cPageMasterTypeContent)Shown;
                page.OnFunctionResult(page.lcPagesType, enPageFunctionResult.GetPrivacyPolicy, new Dictionary<string, object>
                    { { "UserToken", "anna@identity.example" }, { "ApplicationToken", "app-token" }, { "PrivacyPolicy", "https://consent.example/privacy" } });
            });

            // The privacy policy read, its consent given.
            var consent = Top<AcceptTermsAndCondViewModel>();
            Tap(Tree(Shown).OfType<LabelLinkLibPages>().Single());
            WaitFor(() => OtherJobsTests.Opened("https://consent.example/privacy"));
            Tap(Tree(Shown).OfType<Image>().First(i => i.GestureRecognizers.Any()));
            // The link holds the page's buttons for a second: Confirm is tapped until the terms show.
            WaitFor(() =>
            {
                if (Shown.BindingContext == consent)
                    Press(consent.ConfirmCommand);
                System.Threading.Thread.Sleep(300);
                return Shown.BindingContext is TermsAndCondViewModel;
            });

            var terms = Top<TermsAndCondViewModel>();
            Press(terms.ConfirmTermsAndConditionsCommand);
            var success = Top<FederationSuccessViewModel>();
            WaitFor(() => success.LoggedUserEmail == "user@example.com");
            Assert.Equal(1, new FederationService().GetFederation(Token()).Result.GalsarelUserFederated);
        }
    }
}
