using System;
using System.IO;
using System.Linq;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Federation.ViewModels;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.UserManager.ViewModel;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The account's link with an external identity from the program's start: the seed's user, its
    // account linked in the cloud's stand-in, logged in with its saved login.
    public class FederationJobsTests : JobTest
    {
        public FederationJobsTests()
        {
            cloud.Load(File.ReadAllText("../../../../stubs/Cloud/seed.json").Replace("\"ContractRev\": 1", "\"ContractRev\": 1, \"Federation\": \"anna@identity.example\""));
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password) = ("user@example.com", "Password1");
            cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
        }

        // The account page's third parties, as the side menu's account entry opens it.
        static void OpenThirdParties()
        {
            var account = Top<AccountViewModel>();
            Device.BeginInvokeOnMainThread(() => account.ThirdPartyCommand.Execute(null));
        }

        [Fact]
        public void TheLinkedAccountIsShownAndUnlinked()
        {
            StartLoggedIn(enPagesType.UserProfilInfo);
            OpenThirdParties();
            WaitFor(() => Detail.NavigationStack.Last().BindingContext is BsUserFederatedViewModel vm && vm.LoggedUserEmail == "user@example.com");
            var linked = (BsUserFederatedViewModel)Detail.NavigationStack.Last().BindingContext;
            bool done = false;
            linked.PropertyChanged += (s, e) => done |= e.PropertyName == nameof(linked.IsDeleteFederationEnabled) && linked.IsDeleteFederationEnabled;

            Device.BeginInvokeOnMainThread(() => Tree(Shown).OfType<DefaultButton>().First(b => b.Text == AppResources.DISCONNECT.ToUpper()).SendClicked());
            Func<SfPopupLayout> warning = () => SfPopupLayout.OpenPopups.ToArray().FirstOrDefault(p => Tree(p.PopupView).OfType<Label>().Any(l => l.Text == AppResources.DELETE_FEDERATION_WARNING));
            WaitFor(() => warning() != null);
            Device.BeginInvokeOnMainThread(() => Tree(warning().PopupView).OfType<Button>().First(b => b.Text == AppResources.OK).SendClicked());
            WaitFor(() => done);
            WaitFor(() => Shown.GetType().Name == "ProgramModeView");

            // Asked again, the account is no longer linked: the page that links it.
            Navigate(enPagesType.UserProfilInfo);
            OpenThirdParties();
            WaitFor(() => Detail.NavigationStack.Last().BindingContext is UserNotFederatedViewModel);
        }
    }
}
