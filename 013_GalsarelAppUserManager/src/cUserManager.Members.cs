using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.UserManager.View;
using RESTsrv.Client;
using Xamarin.Forms;

namespace Galsarel.App.UserManager
{
    /// <summary>
    /// The members that the pieces of cUserManager call and none of them declares.
    /// </summary>
    public partial class cUserManager
    {
        private enSequenceStep _enSequenceStep;
        private enUpdateUserSequenceStep _enUpdateUserSequenceStep;
        private enCreateUserSequenceStep _enCreateUserSequenceStep;

        /// <summary>
        /// Set once the complete-info retrieval has finished; a device's session timeout is no
        /// longer reported after it.
        /// </summary>
        private bool bEverythingIsFinished;

        private Exception _operationException => new InvalidOperationException("Not every device answered the request for its full information.");

        private void FinishedRetrievingInfoInBackground(bool succeeded)
        {
            bEverythingIsFinished = true;
            var parameters = new Dictionary<string, object> { { "Succeeded", succeeded } };
            OnNotifyApp(enNotifyApp.ReloadHome, ref parameters);
        }

        private void NotifySessionTimeout(cUserManager userManager, cCurrentPlantInfo plantInfo, object messages)
        {
            var parameters = new Dictionary<string, object> { { "CurrentPlantInfo", plantInfo }, { "Messages", messages } };
            OnNotifyApp(enNotifyApp.MustLogin, ref parameters);
        }

        private void DisplayMessage(string message)
        {
            (_lcCurrentPage as cPageMasterTypeContent)?.ShowError(message);
        }

        private async Task NavigateTo(enPagesType pagesType, enPageRequestType requestType, Dictionary<string, object> Params)
        {
            Page page = null;
            if (GetPage(pagesType, ref page, Params))
                await (Detail ?? Application.Current.MainPage).Navigation.PushAsync(page);
        }

        private async Task NavigateBack()
        {
            await (Detail ?? Application.Current.MainPage).Navigation.PopAsync();
        }

        /// <summary>
        /// Leaves only the root page and the current one in the navigation, so no page of another
        /// login can be gone back to.
        /// </summary>
        private void DeleteAllPreviousPagesWithDifferentLogin(string pagesType)
        {
            INavigation navigation = (Detail ?? Application.Current?.MainPage)?.Navigation;
            if (navigation == null)
                return;
            foreach (Page page in navigation.NavigationStack.Skip(1).Take(navigation.NavigationStack.Count - 2).ToList())
                navigation.RemovePage(page);
        }

        /// <summary>
        /// Fills the current profile page with the signed-in user's data from the portal.
        /// </summary>
        private async Task GetUserProfileAsync()
        {
            cClientREST client = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
            try
            {
                cGetUserInfoResult userInfo = await client.GetUserInfo();
                if (userInfo.ResultCode == cGetUserInfoResult.enResultCode.OK)
                    Device.BeginInvokeOnMainThread(() => (_lcCurrentPage as cCreateUserStep2)?.SetUser(userInfo.UserData));
            }
            finally
            {
                CleanUpClientRest(ref client);
            }
        }

        // What a page shows when its login with the stored credentials is refused: an alert
        // (unauthorized, or the password changed elsewhere) and then the app's landing content.
        private Action<bool> OnUnauthorizedTryingLogin(cChangePwd page) => OnUnauthorizedLogin(page);
        private Action<bool> OnUnauthorizedModifyUserLogin(cCreateUserStep2 page) => OnUnauthorizedLogin(page);
        private Action<bool> OnUnauthorizedUpdateUserStep2Login(cCreateUserStep2 page) => OnUnauthorizedLogin(page);
        private Action<bool> OnUnauthorizedUserInfoLogin(AccountView page) => OnUnauthorizedLogin(page);
        private void OnUnauthorizedDeleteUserLogin(bool isUnauthorized) => OnUnauthorizedLogin(_lcCurrentPage as cPageMasterTypeContent)(isUnauthorized);

        private Action<bool> OnUnauthorizedLogin(cPageMasterTypeContent page)
        {
            return isUnauthorized => Device.BeginInvokeOnMainThread(async () =>
            {
                page?.StopSpinningOperation();
                await new SyncFusionAlert(string.Empty, isUnauthorized ? AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED : AppResources.PWD_CHANGED, AppResources.OK, null).ShowAsync();
                MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.ShowContent.ToString(), enPagesType.ReportLanding);
            });
        }
    }
}
