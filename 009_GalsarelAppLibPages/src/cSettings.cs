using System.Collections.Generic;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.UserManager;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// The user's settings form: name, phone and country, saved with its button.
    /// </summary>
    public class cSettings : cPageMasterTypeContent
    {
        private readonly Entry _txtUserName = new EntryLibPages();
        private readonly Entry _txtPhone = new EntryLibPages { Keyboard = Keyboard.Telephone };
        private readonly Entry _txtIdCountry = new EntryLibPages();

        public cSettings(string culture, enPageRequestType requestType, Dictionary<string, object> parameters)
        {
            var save = new DefaultButton(ImageOrientation.Left) { Text = AppResources.OK };
            save.ClickCommand = new Command(() => OnActRequest(lcPagesType, enPageRequestType.SaveValue));
            Content = new StackLayout { Children = { _txtUserName, _txtPhone, _txtIdCountry, save } };
        }

        public string GetUserName() => _txtUserName.Text;

        public string GetPhone() => _txtPhone.Text;

        public string GetIdCountry() => _txtIdCountry.Text;

        /// <summary>
        /// Shows the resource keyString as the form's result; state is not shown.
        /// </summary>
        public void SetState(string keyString, int state)
        {
            ShowError(AppResources.ResourceManager.GetString(keyString) ?? keyString);
        }

        /// <summary>
        /// Waits for the user: saved, or the form left.
        /// </summary>
        public Task<enSettingsStatus> Treat()
        {
            var answer = new TaskCompletionSource<enSettingsStatus>();
            ActRequest += (pagesType, requestType, parameters) => answer.TrySetResult(enSettingsStatus.Saved);
            Disappearing += (sender, e) => answer.TrySetResult(enSettingsStatus.CancelByUser);
            return answer.Task;
        }
    }
}
