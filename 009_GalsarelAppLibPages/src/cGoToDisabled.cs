using System;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.UserManager;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Tells the user the account is disabled and for how many minutes more, then opens the user
    /// manager's login page.
    /// </summary>
    public class cGoToDisabled
    {
        private readonly cUserManager _userManager;

        public cGoToDisabled(cUserManager userManager)
        {
            _userManager = userManager;
        }

        public async Task ShowAsync()
        {
            int minutes = (int)Math.Ceiling((NotManagedFields.disabledUserTstamp - DateTime.Now).TotalMinutes);
            await new SyncFusionAlert(string.Empty, string.Format(AppResources.LOGIN_KO_UserDisabled, minutes), AppResources.OK).ShowAsync();
            Page page = null;
            if (_userManager.GetPage(enPagesType.Login, ref page))
                await Application.Current.MainPage.Navigation.PushAsync(page);
        }
    }
}
