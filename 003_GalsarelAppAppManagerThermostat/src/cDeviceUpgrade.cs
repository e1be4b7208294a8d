/*
 * Runs the thermostat firmware upgrade screen as a set of step panels, each a grid built once in
 * the constructor and shown one at a time. An outside caller drives the page: it calls SetContent
 * with a GridVisible value to switch panels, and uses the SetData and SetRelaseNote methods to
 * fill the labels those panels hold. The download and upgrade buttons share one path: block repeat
 * taps, check internet reachability behind a spinner, then send a request to the main page through
 * OnActRequest. Leaving the page restarts the gateway connection for the current plant and sends a
 * final request back to the main page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;

namespace Galsarel.App.AppManager.Thermostat
{
    /// <summary>
    /// Page for the firmware upgrade steps; it holds no upgrade logic itself and only shows panels
    /// and forwards user actions as page requests.
    /// </summary>
    public class cDeviceUpgrade : ViewBase
    {
        #region Variable
        /// <summary>
        /// Taken from the shared singleton when the page is built; OnDisappearing reads
        /// req_pagetype from it to choose which request to send on exit.
        /// </summary>
        internal cAppData AppData = cAppData.Instance;

        #region View
        private readonly LabelActionResultLibPages _lblOpe;
        private readonly LabelLibPages _lblLastCheck;
        private readonly LabelTitleLibPages _lblCurrentVersion;
        private readonly LabelLibPages _lblInfoUpgradeFrwPercentage;
        private readonly LabelLibPages _lblLastCheckEnd;
        private readonly ButtonLinkLibPages _cmdNewVersion;

        private readonly CheckConnectivity.cCheckConnectivity _checkConnectivity;
        private readonly IConnectionService _connectionService;

        #endregion View

        #region Container
        private readonly Grid _gridConnecting;
        private readonly Grid _gridFrwUpdated;
        private readonly Grid _gridFrwDwnAvailable;
        private readonly Grid _gridDwnFrw;
        private readonly Grid _gridStartUpgrade;
        private readonly Grid _gridUpgradeFrw;
        private readonly Grid _gridUpgradeEnd;
        private readonly Grid _gridUpgradeEndError;

        #endregion Container

        #region State

        /// <summary>
        /// Last value passed to SetContent, so a repeated call with the same value does nothing; it
        /// starts as Unknown, the enum default.
        /// </summary>
        private GridVisible _lcSetContent;
        /// <summary>
        /// Release note text shown by the release-note link; SetRelaseNote fills it, and until then
        /// it is empty.
        /// </summary>
        private string _lcReleaseNoteText = string.Empty;

        #endregion State

        /// <summary>
        /// Each value names one panel for SetContent, except EnableActivityIndicator and
        /// DisableActivityIndicator, which start and stop the base page's spinner.
        /// </summary>
        public enum GridVisible
        {
            /// <summary>
            /// Zero, so an unset _lcSetContent equals Unknown and the first SetContent call with
            /// any other value is never skipped.
            /// </summary>
            Unknown = 0,
            EnableActivityIndicator,

            FrwUpdated,
            FrwDwnAvailable,
            DwnFrw,

            DisableActivityIndicator,

            StartUpgrade,
            UpgradeFrw,
            UpgradeEnd,
            UpgradeEndError
        }
        #endregion Variable


        #region Constructors and Destructor

        /// <summary>
        /// Builds every panel up front but assigns none of them to Content, so nothing
        /// step-specific appears until the caller first calls SetContent.
        /// </summary>
        public cDeviceUpgrade(enPagesType PagesType) : base()
        {
            lcPagesType = PagesType;

            Title = AppResources.PAGENAME_UPGRADE_DEVICE;
            BackgroundImage = "background.png";

            // Both services come from the Xamarin.Forms DependencyService; _checkConnectivity
            // backs the reachability check and _connectionService is used when the page
            // disappears.
            _checkConnectivity = DependencyService.Get<CheckConnectivity.cCheckConnectivity>();
            _connectionService = DependencyService.Get<IConnectionService>();
            #region Widget

            #region Upgrade Start

            // Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so the
            // title's top margin is 25 on iOS and 5 elsewhere; every panel title below uses the
            // same margin.
            var lblTitleUpgrade = new LabelTitleLibPages
            {
                Text = AppResources.UPGRADE_DEVICE_UPDATE,
                Margin = new Thickness(15, Device.OnPlatform<int>(25, 5, 5), 15, 0)
            };

            _lblCurrentVersion = new LabelTitleLibPages
            {
                Margin = new Thickness(15, 0, 15, 0)
            };

            var imgFrwUpdated = new Image
            {
                Source = ImageSource.FromFile("img_ok_badge.png"),
                Margin = new Thickness(15, 10, 15, 0)
            };

            var lblLastCheckInfo = new LabelLibPages
            {
                Text = AppResources.UPGRADE_LAST_CHECK,
                Margin = new Thickness(15, 10, 15, 0)
            };

            _lblLastCheck = new LabelLibPages
            {
                Margin = new Thickness(15, 0, 15, 10)
            };

            // Five auto-height rows stack the title, current version, badge, last-check caption
            // and last-check value, each at column 0 and row 0 to 4.
            _gridFrwUpdated = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                }
            };
            _gridFrwUpdated.Children.Add(lblTitleUpgrade, 0, 0);
            _gridFrwUpdated.Children.Add(_lblCurrentVersion, 0, 1);
            _gridFrwUpdated.Children.Add(imgFrwUpdated, 0, 2);
            _gridFrwUpdated.Children.Add(lblLastCheckInfo, 0, 3);
            _gridFrwUpdated.Children.Add(_lblLastCheck, 0, 4);

            #endregion Upgrade Start

            #region Frw Dwn Available 

            var lblTitleFrwAvailable = new LabelTitleLibPages
            {
                Text = AppResources.UPGRADE_NEW_FRW,
                Margin = new Thickness(15, Device.OnPlatform<int>(25, 5, 5), 15, 0)
            };

            var imgInfoFrwAvailable = new Image
            {
                Source = ImageSource.FromFile("img_ok_badge.png"),
                Margin = new Thickness(15, 10, 15, 0)
            };

            var lblInfoFrwAvailable = new LabelLibPages
            {
                Text = AppResources.UPGRADE_NEW_FRW_INFO,
                Margin = new Thickness(15, 10, 15, 0)
            };

            var cmdFrwDwn = new DefaultButton(ImageOrientation.ImageLeftTextRight)
            {
                Text = AppResources.UPGRADE_DWN_FRW.ToUpper(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DefaultButton))
            };
            // With the last row of its grid set to Star, FillAndExpand and End place this button
            // full width at the bottom of the free space.
            cmdFrwDwn.HorizontalOptions = LayoutOptions.FillAndExpand;
            cmdFrwDwn.VerticalOptions = LayoutOptions.End;
            cmdFrwDwn.Margin = new Thickness(15, 5, 15, 35);
            cmdFrwDwn.Clicked += cmdFrwDwn_Clicked;

            // The final Star row takes the leftover height, and this is what lets the download
            // button sit at the bottom of the screen.
            _gridFrwDwnAvailable = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star},
                }
            };
            _gridFrwDwnAvailable.Children.Add(lblTitleFrwAvailable, 0, 0);
            _gridFrwDwnAvailable.Children.Add(imgInfoFrwAvailable, 0, 1);
            _gridFrwDwnAvailable.Children.Add(lblInfoFrwAvailable, 0, 2);
            _gridFrwDwnAvailable.Children.Add(cmdFrwDwn, 0, 3);


            #endregion Frw Dwn Available 

            #region Download Frw

            var lblTitleDwnFrw = new LabelTitleLibPages
            {
                Text = AppResources.UPGRADE_DWN_ACTION,
                Margin = new Thickness(15, Device.OnPlatform<int>(25, 5, 5), 15, 0)
            };

            var lbInfoDwnFrw = new LabelLibPages
            {
                Text = AppResources.UPGRADE_DWN_ACTION_INFO,
                Margin = new Thickness(15, 20, 15, 5),
            };

            _gridDwnFrw = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                }
            };
            _gridDwnFrw.Children.Add(lblTitleDwnFrw, 0, 0);
            _gridDwnFrw.Children.Add(lbInfoDwnFrw, 0, 1);

            #endregion Download Frw

            #region Frw Downloaded

            var lblTitleFrwDownloaded = new LabelTitleLibPages
            {
                Text = AppResources.UPGRADE_FRW_DOWNLOADED,
                Margin = new Thickness(15, Device.OnPlatform<int>(25, 5, 5), 15, 0)
            };

            var imgFrwDownloaded = new Image
            {
                Source = ImageSource.FromFile("img_ok_badge.png"),
                Margin = new Thickness(15, 10, 15, 0)
            };

            var lblInfoFrwDownloaded = new LabelLibPages
            {
                Text = AppResources.UPGRADE_FRW_DOWNLOADED_INFO,
                Margin = new Thickness(15, 10, 15, 0)
            };

            // Link-style button whose text is set by SetRelaseNote; tapping it opens an alert with
            // the stored release note.
            _cmdNewVersion = new ButtonLinkLibPages
            {
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(15, 1, 15, 0)
            };
            _cmdNewVersion.Clicked += CmdNewVersion_Clicked;

            var cmdStartUpgrade = new DefaultButton(ImageOrientation.ImageLeftTextRight)
            {
                Text = AppResources.UPGRADE_UPDATE.ToUpper(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DefaultButton))
            };
            cmdStartUpgrade.HorizontalOptions = LayoutOptions.FillAndExpand;
            cmdStartUpgrade.VerticalOptions = LayoutOptions.End;
            cmdStartUpgrade.Margin = new Thickness(15, 10, 15, 35);
            cmdStartUpgrade.Clicked += CmdStartUpgrade_Clicked;

            // Four auto rows for title, badge, info and release-note link, then a Star row that
            // pushes the start-upgrade button to the bottom.
            _gridStartUpgrade = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star},
                }
            };
            _gridStartUpgrade.Children.Add(lblTitleFrwDownloaded, 0, 0);
            _gridStartUpgrade.Children.Add(imgFrwDownloaded, 0, 1);
            _gridStartUpgrade.Children.Add(lblInfoFrwDownloaded, 0, 2);
            _gridStartUpgrade.Children.Add(_cmdNewVersion, 0, 3);
            _gridStartUpgrade.Children.Add(cmdStartUpgrade, 0, 4);

            #endregion Frw Downloaded

            #region Upgrade Frw

            var lblTitleUpgradeFrw = new LabelTitleLibPages
            {
                Text = AppResources.UPGRADE_UPDATE_FRW,
                Margin = new Thickness(15, Device.OnPlatform<int>(25, 5, 5), 15, 0)
            };

            // Starts with a fixed install message; SetDataFrwInstallInfo replaces it with progress
            // text while the upgrade panel is showing.
            _lblInfoUpgradeFrwPercentage = new LabelLibPages
            {
                Text = AppResources.UPGRADE_INSTALL_INFO1,
                Margin = new Thickness(15, 20, 15, 6),
            };

            _gridUpgradeFrw = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                }
            };
            _gridUpgradeFrw.Children.Add(lblTitleUpgradeFrw, 0, 0);
            _gridUpgradeFrw.Children.Add(_lblInfoUpgradeFrwPercentage, 0, 1);

            #endregion Upgrade Frw

            #region Upgrade End

            var lblTitleUpgradeOk = new LabelTitleLibPages
            {
                Text = AppResources.UPGRADE_FRW_OK,
                Margin = new Thickness(15, Device.OnPlatform<int>(25, 5, 5), 15, 0)
            };

            var imgUpgradeOk = new Image
            {
                Source = ImageSource.FromFile("img_ok_badge.png"),
                Margin = new Thickness(15, 10, 15, 0)
            };


            var lblInfoUpgradeOk = new LabelLibPages
            {
                Text = AppResources.UPGRADE_FRW_OK_INFO1,
                Margin = new Thickness(15, 10, 15, 0)
            };

            // Left empty here; SetDataUpgradeEnd writes the last-check text shown on the success
            // panel.
            _lblLastCheckEnd = new LabelLibPages
            {
                Margin = new Thickness(15, 0, 15, 0)
            };

            _gridUpgradeEnd = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                }
            };
            _gridUpgradeEnd.Children.Add(lblTitleUpgradeOk, 0, 0);
            _gridUpgradeEnd.Children.Add(imgUpgradeOk, 0, 1);
            _gridUpgradeEnd.Children.Add(lblInfoUpgradeOk, 0, 2);
            _gridUpgradeEnd.Children.Add(_lblLastCheckEnd, 0, 3);

            #endregion Upgrade End

            #region Upgrade End with error

            var lblTitleUpgradeFRWKO = new LabelTitleLibPages
            {
                Text = AppResources.UPGRADE_FRW_KO,
                Margin = new Thickness(15, Device.OnPlatform<int>(25, 5, 5), 15, 0)
            };

            var imgUpgradeFRWKO = new Image
            {
                Source = ImageSource.FromFile("img_ko_badge.png"),
                Margin = new Thickness(15, 10, 15, 0)
            };


            // Holds the failure message written by SetDataUpgradeEndError; SetContent gives it a
            // fixed height when the error panel is shown.
            _lblOpe = new LabelActionResultLibPages
            {
                Margin = new Thickness(15, 10, 15, 0)
            };

            _gridUpgradeEndError = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                }
            };
            _gridUpgradeEndError.Children.Add(lblTitleUpgradeFRWKO, 0, 0);
            _gridUpgradeEndError.Children.Add(imgUpgradeFRWKO, 0, 1);
            _gridUpgradeEndError.Children.Add(_lblOpe, 0, 2);

            #endregion Upgrade End with error

            #endregion Widget
        }
        #endregion Constructors

        #region Override

        #region Events
        private async void CmdNewVersion_Clicked(object sender, EventArgs e)
        {
           // Passes the link's current text and the stored note text, plus an accept label, to the
           // alert, and waits for it to close.
           await new SyncFusionAlert(_cmdNewVersion.Text, _lcReleaseNoteText, AppResources.ALERT_ACCEPT, null).ShowAsync();
        }
        #endregion

        protected override void OnDisappearing()
        {
            // Restarts the connection with the gateways of the plant whose ID matches PlantID; if
            // the plant list is null or has no match, the null-conditional chain passes null.
            _connectionService.StartConnection(cAppData.Instance.PlantGatewaysInfo?.Find(plant => plant.ID == cAppData.Instance.PlantID)?.Gateways, false);
            var param = new Dictionary<string, object>();
            // Chooses the exit request from the page type recorded in AppData: InstantHotWater
            // sends GotoTstatActualFromObj, and every other type sends ActionDone, each with an
            // empty parameter set.
            if (AppData.req_pagetype == enPagesType.InstantHotWater)
            {
                OnActRequest(enPagesType.MainPage, enPageRequestType.GotoTstatActualFromObj, param);
            }
            else
            {
                OnActRequest(enPagesType.MainPage, enPageRequestType.ActionDone, param);
            }
        }

        #endregion Override

        #region Private Method

        private async void cmdFrwDwn_Clicked(object sender, EventArgs e)
        {
            // IsOperationRunning blocks a second tap while the first is still being handled.
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                bool isNetworkReachable = await CheckInternetConnection();

                // The flag reset is handed to the base page with 1000 before the network result is
                // tested, so the early return below still leads to the reset.
                SetToFalseIsOperationRunning(1000);

                if (!isNetworkReachable)
                    return;

                var param = new Dictionary<string, object>();

                // The download itself is not run here; the main page receives ExeActionReq with no
                // parameters and carries out the action.
                OnActRequest(enPagesType.MainPage, enPageRequestType.ExeActionReq, param);
            }
        }

        private async void CmdStartUpgrade_Clicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                bool isNetworkReachable = await CheckInternetConnection();

                SetToFalseIsOperationRunning(1000);

                if (!isNetworkReachable)
                    return;

                var param = new Dictionary<string, object>();

                // Same path as the download button, but it sends ExeUpgradeReq to start the
                // install on the main page.
                OnActRequest(enPagesType.MainPage, enPageRequestType.ExeUpgradeReq, param);
            }
        }

        #endregion Private Method

        #region Public Method
        /// <summary>
        /// Swaps Content to the panel for stackVisible, or drives the spinner for the two indicator
        /// values; any exception is swallowed, so a failed switch leaves the current view as it
        /// was.
        /// </summary>
        public void SetContent(GridVisible stackVisible)
        {
            try
            {
                // Repeated requests for the current state are ignored, so a caller can send the
                // same state many times without rebuilding the view.
                if (_lcSetContent != stackVisible)
                {
                    View containerView = null;

                    switch (stackVisible)
                    {
                        case GridVisible.FrwUpdated:
                            containerView = _gridFrwUpdated;
                            break;

                        case GridVisible.FrwDwnAvailable:
                            containerView = _gridFrwDwnAvailable;
                            break;

                        case GridVisible.DwnFrw:
                            containerView = _gridDwnFrw;
                            break;

                        case GridVisible.StartUpgrade:
                            containerView = _gridStartUpgrade;
                            break;

                        case GridVisible.UpgradeFrw:
                            containerView = _gridUpgradeFrw;
                            break;

                        case GridVisible.UpgradeEnd:
                            containerView = _gridUpgradeEnd;
                            break;

                        case GridVisible.UpgradeEndError:
                            containerView = _gridUpgradeEndError;
                            // Gives the error label a fixed 80 units of height so longer failure
                            // messages have room under the badge.
                            _lblOpe.HeightRequest = 80;
                            break;

                        case GridVisible.EnableActivityIndicator:
                            containerView = _gridConnecting;
                            // Spinner text comes from the CHECK_FW resource key, looked up by
                            // name.
                            base.ShowSpinningOperation(AppResources.ResourceManager.GetString("CHECK_FW"));
                            break;

                        case GridVisible.DisableActivityIndicator:
                            // Leaves containerView null, so only the spinner stops and the panel
                            // already on screen stays in place.
                            StopSpinningOperation();
                            break;
                    }

                    if (null != containerView)
                    {
                        // A new background image and wrapper grid are built on every switch; the
                        // panel is layered over the image because both sit in the same cell.
                        var bkg = new Image
                        {
                            Source = ImageSource.FromFile("background.png"),
                            Aspect = Aspect.Fill
                        };

                        var content = new Grid { Children = { bkg, containerView } };

                        Content = content;
                    }

                    // Recorded even when Content did not change. For example, after UpgradeFrw
                    // then DisableActivityIndicator, a later UpgradeFrw call no longer matches the
                    // stored value, so that panel is rebuilt.
                    _lcSetContent = stackVisible;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the release-note link text and the note text shown when it is tapped; any exception
        /// is ignored.
        /// </summary>
        public void SetRelaseNote(string Version, string ReleaseNote)
        {
            try
            {
               
                // An empty Version gives only the label; "2.1" gives the label followed by " v
                // 2.1". A null Version is not equal to "", so it takes the else branch, and the
                // concatenation treats null as empty, leaving the label followed by " v ".
                if (Version == "")
                {
                    _cmdNewVersion.Text = AppResources.RELEASE_NOTE;
                }
                else
                {
                    _cmdNewVersion.Text = AppResources.RELEASE_NOTE + " v " + Version;
                }

                // An empty note is replaced by the NOT_AVAILABLE text so the alert never opens
                // blank; any other value, null included, is stored as given.
                if (ReleaseNote == "")
                {
                    _lcReleaseNoteText = AppResources.NOT_AVAILABLE;
                }
                else
                {
                    _lcReleaseNoteText = ReleaseNote;
                }
            }
            catch
            {
                // Error
            }
        }
        public void SetDataUpgradeEndError(string MsgError)
        {
            // Fills the error panel's message label, which shows once SetContent is called with
            // UpgradeEndError.
            _lblOpe.Text = MsgError;
        }

        public void SetDataFrwUpdated(string Version, string LastCheck)
        {
            // Writes the installed version and last-check text onto the FrwUpdated panel.
            _lblCurrentVersion.Text = Version;
            _lblLastCheck.Text = LastCheck;
        }
        public void SetDataFrwDwn(string Percentage)
        {

        }
        public void SetDataFrwInstallStep(string Steps)
        {

        }
        public void SetDataFrwInstallInfo(string Info)
        {
            // Overwrites the install panel's label, replacing the starting message set in the
            // constructor.
            _lblInfoUpgradeFrwPercentage.Text = Info;
        }

        public void SetDataUpgradeEnd(string LastCheck)
        {
            _lblLastCheckEnd.Text = LastCheck;
        }

        public void SetlblOpe(string KeyString, string Message)
        {
        }

        /// <summary>
        /// Looks up a localized string by key. ResourceManager.GetString returns null for an
        /// unknown key and throws for a null key, so a null key gives "" while an unknown key gives
        /// null.
        /// </summary>
        public string GetString(string KeyString)
        {
            try
            {
                return AppResources.ResourceManager.GetString(KeyString);
            }
            catch
            {
                return "";
            }
        }
        #endregion  Public Method

        #region Private methods

        /// <summary>
        /// Shared by both action buttons: it shows a spinner while connectivity is checked and
        /// shows an error if the result is false.
        /// </summary>
        private async Task<bool> CheckInternetConnection()
        {
            ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);

            bool connectionAvailable = await _checkConnectivity.CheckConnection();

            // The spinner is stopped before any error is shown, so the two never appear together.
            StopSpinningOperation();

            if (!connectionAvailable)
            {
                // The error message is passed with 2000 as its second argument; the caller sees
                // the same false result and returns without sending a request.
                ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 2000);
            }

            return connectionAvailable;
        }

        #endregion Private methods
    }
}
