/*
 * Backs the page shown after a successful link. It keeps the email passed in Params and sends the
 * user to the home page with the SideMenuNavigate message, both from its command and from the back
 * button.
 */
using Galsarel.App.Common;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Federation.ViewModels
{
    public class FederationSuccessViewModel : ViewModelBase
    {
        public const string UserEmail = "userEmail";

        private string? _loggedUserEmail;

        public FederationSuccessViewModel(INavigator navigator)
        {
            Navigator = navigator;
            SuccessFederationCommand = new Command(OnSuccessFederationCommand);

        }

        /// <summary>
        /// The getter returns null. The setter needs a non-null dictionary and changes
        /// LoggedUserEmail only when the userEmail key is present.
        /// </summary>
        public Dictionary<string, object>? Params
        {
            get { return null; }
            set
            {
                if (value!.TryGetValue(UserEmail, out var param))
                {
                    LoggedUserEmail = param.ToString();
                }
            }
        }

        public string? LoggedUserEmail
        {
            get { return _loggedUserEmail; }
            set
            {
                _loggedUserEmail = value;
                OnPropertyChanged(nameof(LoggedUserEmail));
            }
        }
        public ICommand SuccessFederationCommand { get; set; }
        public void OnSuccessFederationCommand()
        {
            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.HomePage);
        }

        /// <summary>
        /// Back sends the same home-page message as the command, so either way of leaving reaches
        /// the home page; true is returned to the base class's back handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.HomePage);
            return true;
        }
    }
}
