/*
 * Builds the last page of the user registration or modification flow. The constructor picks the
 * title, message, condition text and button caption from localized resources according to the
 * action. It then lays out a badge image, two labels and the button over a full-page background.
 * Both the button and the hardware back key send a Close request for the page type stored in
 * lcPagesType, and the back key is guarded by IsOperationRunning. SetUser must be called before
 * SetContractVersion, because SetContractVersion writes to the stored user.
 */
using System;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using RESTsrv.Client;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Galsarel.App.LibPages
{
    public class cCreateUserStep3: cPageMasterTypeContent, IPageMaster 
    {
        /// <summary>
        /// UpdateUserData is 1, and CreateUser takes 2 implicitly.
        /// </summary>
        public enum enActionToDo { UpdateUserData = 1, CreateUser }
        private cUser lcUser;
        internal cAppData AppData = cAppData.Instance;

        public cCreateUserStep3(enPagesType PagesType, enActionToDo ActionToDo)
        {
            String lcText = string.Empty;
            String lcCondition= string.Empty;
            String lcButton = string.Empty;

            // Only CreateUser shows the welcome texts. UpdateUserData, and any other value cast to
            // the enum, falls to the modify branch.
            if (ActionToDo == enActionToDo.CreateUser)
            {
                Title = Localization.AppResources.PAGENAME_CREATEUSER_STEP3;
                lcText = Localization.AppResources.REGISTER_WELCOME;
                lcCondition = Localization.AppResources.REGISTER_WELCOME_CONDITION;
                lcButton = Localization.AppResources.GOTIT;
            } else
            {
                Title = Localization.AppResources.PAGENAME_MODIFYUSER_STEP3;
                lcText = Localization.AppResources.MODIFY_WELCOME;
                // In modify mode the condition label is empty, so its Auto row collapses to almost
                // nothing.
                lcCondition = string.Empty;
                lcButton = Localization.AppResources.EXIT_LP;
            }

            // assegno la pagina a cui segnalare le richieste di visualizzazione pagine o di dati ev x aggiornare lo stato dell'oggetto...
            lcPagesType = PagesType;



            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
            // the top margin is 40 on iOS and 20 elsewhere.
            Image lcImageButton = new Image
            {
                Source = ImageSource.FromFile("sg_user_badge.png"),
                Margin = new Thickness(15, Device.OnPlatform(40, 20, 20), 15, 0)
            };

            // Etichetta di apertura
            LabelTitleLibPages lblTitle1 = new LabelTitleLibPages
            {
                Text = lcText,
                Margin = new Thickness(15, 5, 15, 0)
            };


            // Etichetta di apertura
            LabelLibPages lblTitle2 = new LabelLibPages
            {
                Text = lcCondition,
                Margin = new Thickness(15, 5, 15, 0)
            };


            // Create Account btn
            DefaultButton btnGotIt = new DefaultButton(ImageOrientation.TopLeft)
            {
                Text = lcButton.ToUpper(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DefaultButton)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(15, 10, 15, 35)
            };
            // The caption was upper-cased above, so the localized resource can stay in normal
            // case.
            btnGotIt.Clicked += new EventHandler(cmdGotIt_Clicked);

            // Image di sfondo
            var lcBackground = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            // la griglia di contenuto --->
            var lecontent = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star },
                },
                Children =
                {
                        { lcImageButton, 0, 0 },
                        { lblTitle1, 0, 1 },
                        {lblTitle2, 0, 2},
                        { btnGotIt, 0, 3 },

                }
            };

            // Both children sit in cell 0,0. The background is added first and is drawn
            // underneath, and the content grid is drawn over it.
            var content = new Grid
            {
                Children =
                {
                        { lcBackground, 0, 0 },
                        { lecontent, 0, 0 },

                }
            };

            Content = content;

        }


        /// <summary>
        /// gestisce il messaggio
        /// </summary>
        /// <param name="KeyString"></param>
        /// <param name="Message"></param>
        public void SetlblOpe(string KeyString, string Message)
        {
            //do nothing at all
        }



        public void SetUser(cUser User)
        {
            // This reference is required by SetContractVersion. Until SetUser runs, lcUser is null
            // and SetContractVersion throws.
            lcUser = User;
        }

        public void SetContractVersion(int NewVersion)
        {
            // This changes the ContractRev of the object passed to SetUser, not a copy, so the
            // caller sees the new value on its own reference.
            lcUser.ContractRev = NewVersion;
        }

        /// <summary>
        /// gestisce il click sul bottone gotit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdGotIt_Clicked(object sender, EventArgs e)
        {
            //send pag request
            OnActRequest(lcPagesType, Common.enPageRequestType.Close);
        }

        /// <summary>
        /// intercetta la selezione del tasto back
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // The flag turns repeated back presses during an operation into no-ops. Returning
            // false then leaves the press to the base page behaviour.
            if (!IsOperationRunning)
            {
                // The flag is set before the request so that a second press arriving meanwhile is
                // ignored.
                IsOperationRunning = true;
                OnActRequest(lcPagesType, Common.enPageRequestType.Close);
                // The flag is handed to SetToFalseIsOperationRunning with OperationDelay so that
                // presses are accepted again later.
                SetToFalseIsOperationRunning(OperationDelay);
                // Returning true tells Xamarin.Forms the press was handled, so the default pop
                // does not run and closing is left to the Close request.
                return true;
            }
            return false;
        }
    }
}
