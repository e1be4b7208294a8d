/*
 * Final commissioning page: it shows a success message and asks for a device name of at most 20
 * characters. The end button packs that name, a completion flag, a gateway id and the profile
 * manager's edit provider into a CommissioningEnd page request raised through OnActRequest. The
 * button handler is guarded by IsOperationRunning, so taps that arrive while a request is still
 * running return early. SetResultComm, SetlblOpe and SetActionInError are the public ways to
 * report the outcome back onto the page. The hardware back button is swallowed, so the page offers
 * no back navigation of its own.
 */
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.Helpers;
using Xamarin.Forms;
namespace Galsarel.App.LibPages
{
    public class cCommissioningEnd : Common.cPageMasterTypeContent
    {
        private readonly EntryLibPages _txtThermoName;
        private readonly LabelTitleLibPages _lblResult;
        private readonly LabelActionResultLibPages _lblOpe;
        /// <summary>
        /// Sent as "EndCommissioning" with every request. It stays false until SetResultComm sets
        /// it, and nothing in this class sets it back.
        /// </summary>
        private bool _lcResult;
        private readonly ActivityIndicator _myActivityIndicator;
        private readonly DefaultButton _cmdEnd;
        private int _lcIdGateway;
        /// <summary>
        /// Fixed at construction. It only decides which error text SetlblOpe shows for the special
        /// message.
        /// </summary>
        private readonly bool _isWifi;
        private readonly IAlert _alert;
        #region Events

        internal Common.cAppData AppData = Common.cAppData.Instance;

        /// <summary>
        /// pagesType is stored so that requests identify the page that started them; isWifi selects
        /// the error wording in SetlblOpe.
        /// </summary>
        public cCommissioningEnd(Common.enPagesType pagesType, bool isWifi)
        {
            _isWifi = isWifi;
            Title = Localization.AppResources.PAGENAME_COMMISSIONING;
      
            //
            // Page type : needed to know who started a page request
            //
            lcPagesType = pagesType;
            _alert = DependencyService.Get<IAlert>();

            // IsRunning is true from the start, so toggling IsVisible alone shows or hides a
            // spinning indicator.
            _myActivityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false,
                HeightRequest = 30
            };

            // Title
            LabelLibPages lblTitle = new LabelLibPages
            {
                Text = Localization.AppResources.TITLE_WELL_DONE,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            Image imgValided = new Image
            {
                Source = ImageSource.FromFile("img_19.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            var lblCreateSuccess = new LabelLibPages
            {
                Text = Localization.AppResources.WIZARD_WELL_DONE_DESCRIPTION,
                HorizontalTextAlignment = TextAlignment.Center
            };

           _lblOpe = new LabelActionResultLibPages();

            _lblResult = new LabelTitleLibPages
            {
                HorizontalTextAlignment = TextAlignment.Center
            };

            _txtThermoName = new EntryLibPages
            {
                Placeholder = Localization.AppResources.WIZARD_END_THERMOSTAT_NAME,
                MaxLenght = 20
            };

            _cmdEnd = new DefaultButton(ImageOrientation.RightToLeft)
            {
                Source = "img_07.png",
                AutomationId = "cmdOk",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };

            _cmdEnd.Clicked += OnEndButtonClicked;

            Image imgMain = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.AspectFill
            };

            // Ten rows: fixed heights of 40, 180 and 30 for the title, image and indicator, then
            // auto rows. Rows 4 and 5 get no child and collapse. The two star rows, 6 and 9, split
            // the leftover height between the description and the button.
            var layoutSettings = new Grid
            {
                Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = 40},
                    new RowDefinition {Height = 180},
                    new RowDefinition {Height = 30},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star}
                }
            };
            layoutSettings.Children.Add(lblTitle, 0, 0);
            layoutSettings.Children.Add(imgValided, 0, 1);
            layoutSettings.Children.Add(_myActivityIndicator, 0, 2);
            layoutSettings.Children.Add(_txtThermoName, 0, 3);

            layoutSettings.Children.Add(lblCreateSuccess, 0, 6);
            layoutSettings.Children.Add(_lblResult, 0, 7);
            layoutSettings.Children.Add(_lblOpe, 0, 8);
            layoutSettings.Children.Add(_cmdEnd, 0, 9);

            // Final Content Grid
            Content = new Grid { Children = { imgMain, layoutSettings } };
        }

        private async void OnEndButtonClicked(object sender, EventArgs e)
        {
            // A second tap while the first is still running exits here.
            // SetToFalseIsOperationRunning at the end clears the flag after OperationDelay.
            if (IsOperationRunning)
            {
                return;
            }
            IsOperationRunning = true;

 
	        // A null, empty or whitespace-only name never reaches the request; the user only sees
	        // the DEFINE_NAME hint in _lblOpe.
	        if(String.IsNullOrEmpty(_txtThermoName.Text) || String.IsNullOrWhiteSpace(_txtThermoName.Text))
		        {
                    _lblOpe.Text = Localization.AppResources.DEFINE_NAME;
		        }
	        else
	        {
		        _lblOpe.Text = String.Empty;
                await ShowSpinningOperationAsync(Localization.AppResources.SENDING_CONF);

                // OnActRequest runs on a thread-pool thread so the spinner keeps animating. An
                // exception from it is caught and shown as the rename error instead of escaping
                // the async void handler.
                await Task.Run(() =>
                {
                    try
                    {
                        // Example: after SetResultComm and a name of "Living", the request carries
                        // EndCommissioning true, DeviceName "Living", the gateway id and the edit
                        // provider. Without SetResultComm, EndCommissioning is false.
                        OnActRequest(lcPagesType, enPageRequestType.CommissioningEnd, new Dictionary<string, object>()
                        {
                            { "EndCommissioning", _lcResult },
                            { "DeviceName", _txtThermoName.Text },
                            { "GatewayId", _lcIdGateway },
                            { "ProfileProvider", ViewModel.Bootstrapper.Instance.Container.Resolve<ProfileManager>().EditProfileProvider }
                        });

                    }
                    catch
                    {
                        ShowError(Localization.AppResources.ERROR_RENAME, 2000);
                    }
                });
                await StopSpinningOperationAsync();
            }

            // Sent on both branches, including a rejected name, so sleep mode is re-enabled every
            // time the handler finishes.
            MessagingCenter.Send(nameof(cCommissioningEnd), CommunicationMessage.EnableSleepMode.ToString());
            SetToFalseIsOperationRunning(OperationDelay);
        }

        #endregion
        #region ClassMethod

        /* Set result =====================================================
         '==        
         '== 
         '== ===========================================================*/
        public void SetResultComm()
        {
            // Marks completion so the next end-button request carries EndCommissioning true. The
            // name field is cleared, so the user must type a name again before that request can go
            // out.
            _lcResult = true;
            
            _lblResult.Text = Localization.AppResources.CONFIGURATION_COMPLETED;
            _txtThermoName.Text = string.Empty;
        }

        #endregion
        #region Alert

        public void SetlblOpe(string keyString, string message, bool isNetworkError = false)
        {
            // With a null or empty message, only the keyed resource text is shown, for 2 seconds.
            if (string.IsNullOrEmpty(message))
            {
                ShowError(Localization.AppResources.ResourceManager.GetString(keyString), 2000);
            }
            else
            {
                // This exact message string gets a 12-second error whose text depends on _isWifi.
                // The Wi-Fi path uses one resource; the other path joins two resources with ". ".
                if (message == " (0001)")
                {
                    string msg = _isWifi ?
                        Localization.AppResources.ResourceManager.GetString("WIFI_COMMISSIONING_ERROR") :
                        Localization.AppResources.ResourceManager.GetString("COMMISSIONING_NO_SERVER") + ". " + Localization.AppResources.ResourceManager.GetString("COMMISSIONING_FINAL_ERROR");
                    ShowError(msg, message, 12000);
                }
                else
                {
                // Any other message is shown with the keyed text for 3 seconds.
                ShowError(Localization.AppResources.ResourceManager.GetString(keyString), message, 3000);
            }
            }
        }
        public void SetActionInError()
        {
            // Marshalled to the main thread, so callers on any thread can use it. It hides the
            // indicator, re-enables the end button and shows the rename error.
            Device.BeginInvokeOnMainThread(() =>
            {
                _myActivityIndicator.IsVisible = false;
                _cmdEnd.IsEnabled = true;
                ShowError(Localization.AppResources.ERROR_RENAME, 2000);
            });
        }
        #endregion
        
        /* Back Button Device ==========================================
         '==
         '== Parameters : None
         '============================================================*/
        protected override bool OnBackButtonPressed()
        {
            // Disable back button
            return true;

        }
    }
}
