/*
 * Backs the form that confirms deletion of an account, exposing the email, password, error text
 * and layout state as bindable properties. SetUserData fills and optionally locks the email field
 * before use, and OnShowEvent clears the error and the indicator each time the page appears. The
 * confirm command checks the input in a fixed order and shows the first failure's message. When
 * every check passes, it hands the credentials to the view as a function result on a background
 * task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.UserManager.ViewModel
{
    public class DeleteUserPreconfirmationViewModel : ViewModelBase
    {
        #region Backing fields

        private double _buttonsOpacity;
        private string _errorMessage;
        private bool _activityIndicatorIsVisible;
        private bool _showErrorMessage;
        private int _errorMessageHeightRequest;
        private string _emailAddress;
        private bool _emailAddressIsEnabled;

        private string _password;

        private ICommand _confirmButtonCommand;

        #endregion

        /// <summary>
        /// Taken from the singleton when the instance is built. OnConfirmDelete reads its Token.
        /// </summary>
        internal cAppData AppData = cAppData.Instance;

        public DeleteUserPreconfirmationViewModel(INavigator navigator)
        {
            Navigator = navigator;
        }

        /// <summary>
        /// Clears only the error and indicator state. EmailAddress, Password and
        /// ErrorMessageHeightRequest keep whatever SetUserData or the last confirmation left.
        /// </summary>
        protected override void OnShowEvent()
        {
            ShowErrorMessage = false;
            ErrorMessage = string.Empty;
            ActivityIndicatorIsVisible = false;
            ButtonsOpacity = 1;
        }

        #region Bindable Properties

        #region ButtonsOpacity

        public double ButtonsOpacity
        {
            get { return _buttonsOpacity; }
            set { SetProperty(ref _buttonsOpacity, value, nameof(ButtonsOpacity)); }
        }

        #endregion

        #region ErrorMessage

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value, nameof(ErrorMessage)); }
        }

        #endregion

        #region ActivityIndicatorIsVisible

        public bool ActivityIndicatorIsVisible
        {
            get { return _activityIndicatorIsVisible; }
            set { SetProperty(ref _activityIndicatorIsVisible, value, nameof(ActivityIndicatorIsVisible)); }
        }

        #endregion

        #region ShowErrorMessage

        public bool ShowErrorMessage
        {
            get { return _showErrorMessage; }
            set { SetProperty(ref _showErrorMessage, value, nameof(ShowErrorMessage)); }
        }

        #endregion

        #region HeightRequests

        public int ErrorMessageHeightRequest
        {
            get { return _errorMessageHeightRequest; }
            set { SetProperty(ref _errorMessageHeightRequest, value, nameof(ErrorMessageHeightRequest)); }
        }

        #endregion

        #region EmailAddress

        public string EmailAddress
        {
            get { return _emailAddress; }
            set { SetProperty(ref _emailAddress, value, nameof(EmailAddress)); }
        }

        #endregion

        #region EmailAddressIsEnabled

        public bool EmailAddressIsEnabled
        {
            get { return _emailAddressIsEnabled; }
            set { SetProperty(ref _emailAddressIsEnabled, value, nameof(EmailAddressIsEnabled)); }
        }

        #endregion

        #region Password

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value, nameof(Password)); }
        }

        #endregion

        #region ConfirmButtonCommand

        public ICommand ConfirmButtonCommand
        {
            get
            {
                // Created lazily on first read and cached, so every later read returns the same
                // instance.
                _confirmButtonCommand = _confirmButtonCommand ?? new Command(OnConfirmDelete, () => !IsOperationRunning);
                return _confirmButtonCommand;
            }
        }

        #endregion

        #endregion

        public void SetUserData(bool lockEmailEntry)
        {
            EmailAddress = lockEmailEntry ? cAppDataLogin.Instance.User ?? string.Empty : string.Empty;
            Password = string.Empty;

            // A locked email stays fixed to the logged-in user.
            EmailAddressIsEnabled = !lockEmailEntry;
        }

        #region Commands

        private void OnConfirmDelete()
        {
            IsOperationRunning = true;

            // The first failing check wins. For example, an invalid email together with an empty
            // password shows only the email error.
            if (!cValidationData.IsEmailValid(EmailAddress))
            {
                ErrorMessageHeightRequest = 50;
                ErrorMessage = AppResources.INSERTVALIDEMAIL;
            }
            else if (string.IsNullOrEmpty(Password))
            {
                ErrorMessageHeightRequest = 50;
                ErrorMessage = AppResources.EMPTY_PASSWORD_ERROR;
            }
            else if (!Password.Equals(cAppDataLogin.Instance.Password) && !string.IsNullOrEmpty(AppData.Token))
            {
                ErrorMessageHeightRequest = 50;
                ErrorMessage = AppResources.CHANGEPWD_CURRENT_WRONG;
            }
            else
            {
                ActivityIndicatorIsVisible = true;
                // A height of 0 collapses the error area, which each failing branch sets to 50.
                ErrorMessageHeightRequest = 0;

                // The view reads the credentials from these two keys.
                Dictionary<string, object> myDataForRequest = new Dictionary<string, object>
                {
                    { "UserLogin", EmailAddress },
                    { "PwdLogin", Password }
                };

                // The task is not awaited, so the method goes on to the reset below at once. The
                // view is resolved twice inside the task.
                Task.Run(() =>
                {
                    Navigator.View<DeleteUserPreconfirmationViewModel>(this).OnFunctionResult(
                        Navigator.View<DeleteUserPreconfirmationViewModel>(this).lcPagesType, 
                        enPageFunctionResult.e_user_DeleteAccountConfirmed, myDataForRequest);
                });
            }

            // Runs on every path, whether validation failed or succeeded.
            SetToFalseIsOperationRunning(OperationDelay);
        }

        #endregion

        #region ErrorMessage

        /// <summary>
        /// The localized text for keyString is looked up and message is appended to it. If the key
        /// is not found, GetString returns null and only message remains. The concatenated text is
        /// itself the format string, and neither the error height nor ShowErrorMessage is changed
        /// here.
        /// </summary>
        public void SetErrorMessage(string keyString, string message)
        {
            ErrorMessage = string.Format(AppResources.ResourceManager.GetString(keyString) + message);
        }

        #endregion
    }
}
