/*
 * Shows the confirmation page for deleting an account. The caller fills UserToBeDeleted and
 * PasswordForUserToBeDeleted before the user confirms. On confirmation the page checks
 * connectivity through the cCheckConnectivity service obtained from DependencyService, then
 * disables both buttons and shows the activity indicator. It then sends a Close request carrying
 * the credentials to the page type held in lcPagesType, from a background task. The two SetlblOpe
 * overloads report an error back: they post to the main thread, hide the indicator, show a
 * localized error for 3000 ms and re-enable the buttons. The back button pops the navigation
 * stack.
 */
using System;
using System.Collections.Generic;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using RESTsrv.Client;
using Xamarin.Forms;
using CheckConnectivity;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Galsarel.App.LibPages.Localization;

namespace Galsarel.App.LibPages
{
    public class cDelUserStep2 : cPageMasterTypeContent , IPageMaster
    {
        /// <summary>
        /// These two values are sent as UserLogin and PwdLogin. Both default to empty strings, so
        /// an unset value is sent as "" rather than null.
        /// </summary>
        public string UserToBeDeleted { get; set; } = string.Empty;
        public string PasswordForUserToBeDeleted { get; set; } = string.Empty;
        private readonly DefaultButton _cmdDeleteAccount;
        private readonly ActivityIndicator _myActivityIndicator;
        private readonly DefaultButton _cmdBack;
        /// <summary>
        /// Resolved once in the constructor and used on every delete attempt.
        /// </summary>
        readonly cCheckConnectivity _checkConnectivity;

        /// <summary>
        /// costruttore per il deluser
        /// </summary>
        /// <param name="pagesType"></param>
        public cDelUserStep2( enPagesType pagesType)
        {
            Title = AppResources.PAGENAME_DELUSER;

            // assegno la pagina a cui segnalare le richieste di visualizzazione pagine o di dati ev x aggiornare lo stato dell'oggetto...
            lcPagesType = pagesType;

            // connessin
            _checkConnectivity = DependencyService.Get<cCheckConnectivity>();

            // Etichetta di apertura
            LabelTitleLibPages lblTitle1 = new LabelTitleLibPages
            {
                Text = AppResources.TITLE_DELACCOUNT,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Immagine
            Image imgDelete = new Image
            {
                Source = ImageSource.FromFile("img_account.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };



            // Etichetta di apertura
            LabelLibPages lblTitle2 = new LabelLibPages
            {
                Text = AppResources.DELACCOUNTFINAL
            };

            // indicatore di attesa connessione
            _myActivityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false
            };

            
            // messaggio su login result
            LabelActionResultLibPages lblInfoConnection = new LabelActionResultLibPages { HeightRequest = 0 };


            // back button
            _cmdBack = new DefaultButton(ImageOrientation.TopLeft)
            {
                Source = "ic_Back.png",
                Text = AppResources.BACK,
                AutomationId = "cmdBack",
                HorizontalOptions = LayoutOptions.Start

            };
            // Back and delete are fields so that the SetlblOpe overloads and the click handlers
            // can enable them again or grey them out.
            _cmdBack.Clicked += OnBackButtonClicked;


            // Delete account btn
            _cmdDeleteAccount = new DefaultButton(ImageOrientation.TopLeft)
            {
                Source = "img_basket.png",
                Text = AppResources.CONFIRM_DELETE_ACCOUNT,
                BackgroundColor = BelsavoColor.Red,
                AutomationId = "cmdDeleteAccount",
                HorizontalOptions = LayoutOptions.End
            };
            _cmdDeleteAccount.Clicked += CmdDeleteAccount_Clicked;


            // Image di sfondo
            var lcBackground = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            // la pulsantiera sotto
            var lbuttons = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star},
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,

                Children =
                {
                    {_cmdBack, 0, 0 },
                    {_cmdDeleteAccount, 1, 0 }

                }
            };

            /* la griglia di contenuto */
            var lecontent = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions =
                {
                    new RowDefinition {Height = 40 },
                    new RowDefinition {Height = 180 },
                    new RowDefinition {Height = GridLength.Auto },
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Auto },
                    new RowDefinition {Height = 92 }
                },
                Children =
                {
                    { lblTitle1, 0, 0 },
                    { imgDelete, 0, 1 },
                    { _myActivityIndicator, 0, 2 },
                    { lblTitle2, 0, 3 },
                    { lblInfoConnection, 0, 4 },
                    { lbuttons, 0, 5 },

                }

            };

            var content = new Grid
            {
                Children =
                {
                    { lcBackground, 0, 0 },
                    {lecontent, 0, 0 },
                }
            };

            // The background image is the first child of cell 0,0 and the content grid is drawn
            // over it.
            Content = content;

        }


        /// <summary>
        /// visualizza un messaggio di errore
        /// </summary>
        /// <param name="message"></param>
        public void SetlblOpe(string message)
        {

            // Control properties must be changed on the UI thread. Posting here lets callers on
            // any thread, such as code reached from the Task.Run in CmdDeleteAccount_Clicked,
            // restore the page.
            Device.BeginInvokeOnMainThread(() =>
            {
                _myActivityIndicator.IsVisible = false;
                // messaggio sulla label
                ShowError(AppResources.ResourceManager.GetString(message), 3000);

                // stato bottone elimina
                _cmdDeleteAccount.IsEnabled = true;
                // Opacity goes back from the 0.5 set during the request to 1, so the buttons look
                // active again.
                _cmdDeleteAccount.Opacity = 1;

                //stato back btn
                _cmdBack.IsEnabled = true;
                _cmdBack.Opacity = 1;

            });
        }

        /// <summary>
        /// visualizza un messaggio di errore
        /// </summary>
        /// <param name="keyString"></param>
        /// <param name="message"></param>
        public void SetlblOpe(string keyString, string message)
        {
            // This overload translates only keyString. The message argument is passed to ShowError
            // unchanged as extra detail.
            Device.BeginInvokeOnMainThread(() =>
            {
                _myActivityIndicator.IsVisible = false;
                // messaggio sulla label
                ShowError(AppResources.ResourceManager.GetString(keyString), message, 3000);

                // stato bottone elimina
                _cmdDeleteAccount.IsEnabled = true;
                _cmdDeleteAccount.Opacity = 1;

                //stato back btn
                _cmdBack.IsEnabled = true;
                _cmdBack.Opacity = 1;

            });
        }


        /// <summary>
        /// torna alla pagina precedente
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBackButtonClicked(object sender, EventArgs e)
        {
            // A second tap while an operation is flagged does nothing.
            if (!IsOperationRunning)
            {
                //disabilito le operazioni interne
                IsOperationRunning = true;
                _myActivityIndicator.IsVisible = false;

                // stato bottone elimina
                _cmdDeleteAccount.IsEnabled = true;
                _cmdDeleteAccount.Opacity = 1;

                //stato back btn
                _cmdBack.IsEnabled = true;
                _cmdBack.Opacity = 1;

                _myActivityIndicator.IsVisible = false;

                // PopAsync is not awaited, so the flag is handed to SetToFalseIsOperationRunning
                // straight away while the pop animation may still be running.
                Navigation.PopAsync();
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        /// <summary>
        /// richiede l'eliminazione dell'account
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CmdDeleteAccount_Clicked(object sender, EventArgs e)
        {
            // This guard stops a double tap from starting two connectivity checks or two delete
            // requests.
            if (!IsOperationRunning)
            {
                //disabilito le operazioni interne
                IsOperationRunning = true;

                // The spinner covers only the connectivity check and is stopped before the request
                // is sent.
                await ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                //verifico se la connessione è presente
                Boolean isConncted = await _checkConnectivity.CheckConnection();

                //nascondo l'indicatore di attesa
                await StopSpinningOperationAsync();
                // The flag is released here after 1000 ms. During the request itself, repeat taps
                // are blocked by the disabled buttons, not by the flag.
                SetToFalseIsOperationRunning(1000);

                // When there is no connection the buttons have not been disabled yet, so SetlblOpe
                // only shows the error and leaves them enabled.
                if (!isConncted)
                {
                    SetlblOpe("LOGIN_KO_ConnectionUnavailable");
                    return;
                }

                // stato activity
                _myActivityIndicator.IsVisible = true;

                // stato bottone elimina
                _cmdDeleteAccount.IsEnabled = false;
                // 0.5 greys out both buttons until a SetlblOpe overload restores them to 1.
                _cmdDeleteAccount.Opacity = 0.5;

                //stato back btn
                _cmdBack.IsEnabled = false;
                _cmdBack.Opacity = 0.5;

                // These dictionary keys are the names the receiver of the Close request reads the
                // credentials by.
                var myDataForRequest = new Dictionary<string, object>
                {
                    {"UserLogin", UserToBeDeleted},
                    {"PwdLogin", PasswordForUserToBeDeleted}
                };

                // invio richiesta
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // OnActRequest runs on a thread-pool thread so the UI stays responsive.
                    // Because the task is awaited, the handler finishes only after OnActRequest
                    // returns, and the buttons stay disabled until SetlblOpe is called.
                    OnActRequest(lcPagesType, Common.enPageRequestType.Close, myDataForRequest);
                });
            }
        }
    }
}
