/*
 * Shows a one-button alert with the given message. Once the user closes it, asks the user manager
 * for its change-password page and pushes it onto the main page's navigation.
 */
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.UserManager;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Tells the user the password has expired, then opens the user manager's change-password
    /// page.
    /// </summary>
    public class cGoToPwdAlert
    {
        private readonly cUserManager _userManager;
        private readonly string _message;

        public cGoToPwdAlert(cUserManager userManager, string message)
        {
            _userManager = userManager;
            _message = message;
        }

        public async Task ShowAsync()
        {
            await new SyncFusionAlert(string.Empty, _message, AppResources.OK).ShowAsync();
            // GetPage fills page through ref and returns whether it did; on false nothing is
            // pushed and the alert is the only effect.
            Page page = null;
            if (_userManager.GetPage(enPagesType.ChangePwd, ref page))
                await Application.Current.MainPage.Navigation.PushAsync(page);
        }
    }
}
