/*
 * Shows a received plant invitation and lets the user accept or decline it. SetInvitation must be
 * called first; it supplies the invitation and chooses whether results go to the plant page or the
 * pre-login page. Both buttons guard against reentry with IsOperationRunning and check
 * connectivity behind a spinner. They then hand the invitation to the chosen page through
 * OnFunctionResult under the "InviteUser" key. Accepting also fetches the user's enabled plants
 * over REST and refuses once the count has reached MaxNumberOfPlants, showing the reason in the
 * red error label.
 */
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Localization;
using RESTsrv.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using CheckConnectivity;

namespace Galsarel.App.LibPages.Invitation
{
    public class cInvitationReceived : cPageMasterTypeContent, IPageMaster
    {
        /// <summary>
        /// Must be set through SetInvitation before either button is used, because both handlers
        /// forward it as is.
        /// </summary>
        private cViewUsersInvitation _lcUserInvite;
        internal cAppData AppData = cAppData.Instance;

        private readonly LabelLibPages _lblPlantName;
        private readonly LabelLibPages _lblError;
        /// <summary>
        /// _lblOpe shows text supplied from outside through SetlblOpe. _lblError is written by this
        /// class for connectivity, plant-fetch and plant-limit failures.
        /// </summary>
        private readonly Label _lblOpe;

        private readonly DefaultButton _cmdAccept;

        /// <summary>
        /// Accepting requires fewer enabled plants than this value: with 3 enabled plants the
        /// invitation is accepted, with 4 it is refused.
        /// </summary>
        private const int MaxNumberOfPlants = 4;
        /// <summary>
        /// Chooses the page that receives the accept or decline result: Plant when true, PreLogin
        /// when false.
        /// </summary>
        private bool _isRememberMeInvitation;

        private readonly cCheckConnectivity _checkConnectivity;

        public cInvitationReceived(enPagesType pagesType)
        {
            lcPagesType = pagesType;
            _checkConnectivity = DependencyService.Get<cCheckConnectivity>();

            _lblOpe = new LabelActionResultLibPages
            {
                Margin = new Thickness(0, 10, 0, 0)
            };
            _lblPlantName = new LabelLibPages
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };

            Image imgMailBadge = new Image
            {
                Source = "img_mail_badge.png",
                Margin = new Thickness(0, 20, 0, 0)
            };

            LabelTitleLibPages lblTitle = new LabelTitleLibPages
            {
                Text = AppResources.INVITATION_RECEIVED
            };

            LabelLibPages lblDescription = new LabelLibPages
            {
                Text = AppResources.INVITATION_DESCRIPTION,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 20, 0, 0)
            };


            _lblError = new LabelLibPages
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Red,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 10)
            };

            // The accept button starts enabled, can be disabled by the plant-limit check, and is
            // re-enabled by each SetInvitation call.
            _cmdAccept = new DefaultButton(ImageOrientation.AfterText)
            {
                Source = "confirm.png",
                HorizontalOptions = LayoutOptions.Start
            };
            _cmdAccept.Clicked += cmdAccept_Clicked;


            DefaultButton cmdRejectButton = new DefaultButton(ImageOrientation.AfterText)
            {
                BackgroundColor = BelsavoColor.Red,
                Source = "cancel.png",
                HorizontalOptions = LayoutOptions.End
            };
            cmdRejectButton.Clicked += cmdDecline_Clicked;

            // Two equal Star columns place accept at the left (Start) and reject at the right
            // (End) of the bottom row.
            Grid grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            grid.Children.Add(_cmdAccept, 0, 0);
            grid.Children.Add(cmdRejectButton, 1, 0);

            // Six Auto rows stack the content from the top, and the final Star row holds the
            // button grid, whose End alignment pins it to the bottom. The top margin is 20 on iOS
            // and 0 elsewhere.
            Grid contentGrid = new Grid
            {
                Margin = new Thickness(15, Xamarin.Forms.Device.OnPlatform(20, 0, 0), 15, 35),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            contentGrid.Children.Add(imgMailBadge, 0, 0);
            contentGrid.Children.Add(lblTitle, 0, 1);
            contentGrid.Children.Add(lblDescription, 0, 2);
            contentGrid.Children.Add(_lblPlantName, 0, 3);
            contentGrid.Children.Add(_lblOpe, 0, 4);
            contentGrid.Children.Add(_lblError, 0, 5);
            contentGrid.Children.Add(grid, 0, 6);

            /* Background */
            Image imgBackground = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            /* Page */
            Content = new Grid
            {
                Children =
                {
                    imgBackground,
                    contentGrid
                }
            };
        }

        /// <summary>
        /// Sets the invitation.
        /// </summary>
        /// <param name="invite">The invite.</param>
        /// <param name="isRememberMeInvitation">If set to <c>true</c>, the result is sent to the plant page.</param>
        public void SetInvitation(cViewUsersInvitation invite, bool isRememberMeInvitation = false)
        {
            // invite must be non-null because its PlantName is read here. Re-enabling accept
            // undoes a plant-limit refusal left over from an earlier invitation.
            _isRememberMeInvitation = isRememberMeInvitation;
            _cmdAccept.IsEnabled = true;
            _lcUserInvite = invite;
            _lblPlantName.Text = invite.PlantName;
        }

        /// <summary>
        /// Handles the Clicked event of the cmdAccept control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void cmdAccept_Clicked(object sender, EventArgs e)
        {
            // A tap while an operation is running is ignored, which stops a double tap from
            // starting two checks.
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                bool isConnected = await CheckInternetConnection();
                // The guard is released on a 1000 ms delay once the connectivity check fails or the
                // plant fetch completes, so the fetch stays covered by it.
                if (!isConnected)
                {
                    SetToFalseIsOperationRunning(1000);
                    return;
                }

                // A null result here means the fetch failed, while an empty list means no enabled
                // plants were found.
                List<cUserPlant> plants = await GetPlantsAsync();
                SetToFalseIsOperationRunning(1000);
                if (plants != null)
                {
                    // Only enabled plants were kept by the fetch, so disabled plants never count
                    // toward the limit.
                    if (plants.Count < MaxNumberOfPlants)
                    {
                        // The invitation travels to the target page in this dictionary under the
                        // "InviteUser" key.
                        Dictionary<string, object> keyValuePairs = new Dictionary<string, object> { { "InviteUser", _lcUserInvite } };
                        if (_isRememberMeInvitation)
                        {
                            OnFunctionResult(enPagesType.Plant,
                                enPageFunctionResult.AcceptInvitation,
                                keyValuePairs);
                        }
                        else
                        {
                            OnFunctionResult(enPagesType.PreLogin,
                                enPageFunctionResult.AcceptInvitation,
                                keyValuePairs);
                        }
                    }
                    else
                    {
                        // Disabling accept stops retries with the same invitation, while decline
                        // stays available.
                        _cmdAccept.IsEnabled = false;
                        _lblError.Text = AppResources.INVITATION_TOOMANY_PLANTS;
                    }
                }
                else
                {
                    _lblError.Text = AppResources.INVITATION_GETPLANTS_ERROR;
                }
            }
        }

        /// <summary>
        /// Handles the Clicked event of the cmdDecline control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void cmdDecline_Clicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                bool isConnected = await CheckInternetConnection();
                // Unlike accept, decline releases the guard right after the connectivity check,
                // since it has no plant fetch to cover.
                SetToFalseIsOperationRunning(1000);
                if (!isConnected)
                    return;

                // Decline skips the plant-limit check and goes straight to the same target-page
                // choice as accept.
                Dictionary<string, object> keyValuePairs = new Dictionary<string, object> { { "InviteUser", _lcUserInvite } };
                if (_isRememberMeInvitation)
                {
                    OnFunctionResult(enPagesType.Plant,
                                enPageFunctionResult.DeclineInvitation,
                                keyValuePairs);
                }
                else
                {
                    OnFunctionResult(enPagesType.PreLogin,
                            enPageFunctionResult.DeclineInvitation,
                            keyValuePairs);
                }
            }
        }

        public void SetlblOpe(string keyString, string message)
        {
            // The text is the localized string found under keyString followed directly by message.
            // ResourceManager.GetString returns null for an unknown key, and concatenation treats
            // that null as empty, leaving only message.
            _lblOpe.Text = string.Format(AppResources.ResourceManager.GetString(keyString) + message);
        }
        /// <summary>
        /// Gets the plants.
        /// </summary>
        /// <returns>List&lt;cUserPlant&gt;.</returns>
        private async Task<List<cUserPlant>> GetPlantsAsync()
        {
            // Starting from an empty list separates the outcomes. A failure returns null. A
            // possibly empty list comes back when no client could be built or no plant is enabled.
            List<cUserPlant> plants = new List<cUserPlant>();

            try
            {
                // The client is rebuilt on each call from the current project key, token and
                // culture held in cAppData.
                cClientREST clientRest = InitClientRest(cAppData.Instance.ProjectKey, cAppData.Instance.Token, cAppData.Instance.CurrentCulture);
                if (clientRest != null)
                {
                    cGetUserPlantsResult result = await clientRest.GetUserPlants();
                    // Only plants whose Enabled field is 1 are kept; any other value, such as 0,
                    // drops the plant.
                    plants.AddRange(result.PlantData.Where(plant => plant.Enabled == 1));
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a null PlantData rejected by Where, is logged and
                // turned into null, so the accept handler shows the fetch error.
                cLogger.TraceIt("GetPlants", "Exception while retrieving plants!", cLogger.enLoggingType.Exception, ex.ToString());
                return null;
            }

            return plants;
        }

        /// <summary>
        /// Inits the client rest.
        /// </summary>
        /// <param name="projectKey">The project key.</param>
        /// <param name="token">The token.</param>
        /// <param name="acceptLanguage">The accept language.</param>
        /// <returns>cClientREST.</returns>
        private static cClientREST InitClientRest(string projectKey, string token, string acceptLanguage)
        {
            try
            {
                // Each header is added only when its value is non-empty; with an empty token, for
                // example, the request carries just prj_name and Accept-Language.
                Dictionary<string, object> headerParam = new Dictionary<string, object>();

                if (!string.IsNullOrEmpty(projectKey))
                    headerParam.Add("prj_name", projectKey);

                if (!string.IsNullOrEmpty(token))
                    headerParam.Add("auth_token", token);

                if (!string.IsNullOrEmpty(acceptLanguage))
                    headerParam.Add("Accept-Language", acceptLanguage);

                // Logging is switched on and applied before the headers are set. Any exception
                // while building the client is logged and yields null, which GetPlantsAsync treats
                // as having no client.
                cClientREST clientREST = new cClientREST { Logging = cClientREST.enLogging.Enabled };
                clientREST.SetLogging();
                clientREST.SetHeaderParam(headerParam);

                return clientREST;
            }
            catch (Exception e)
            {
                cLogger.TraceIt("InitClientRest", e.Message, cLogger.enLoggingType.Exception, e.ToString());
                return null;
            }
        }

        private async Task<bool> CheckInternetConnection()
        {
            // The spinner is stopped after the check. A failed check writes the connection error
            // into _lblError before returning false.
            await ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
            bool connection = await _checkConnectivity.CheckConnection();
            await StopSpinningOperationAsync();
            if (connection == false)
            {
                _lblError.Text = AppResources.LOGIN_KO_ConnectionUnavailable;
            }
            return connection;
        }
    }
}
