/*
 * Shows a commissioning page with a title, a result label and a cancel button, and decides what
 * follows a network scan. The controller first passes in the reported networks with SetLists.
 * CheckState then either hands them on through SetFunctionResult or shows that none are available
 * and gives the button its finish text. Cancel reports CancelCommissioning through OnActRequest.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    public class cManaualRequestData : cPageMasterTypeContent, IPageMaster
    {
        readonly LabelActionResultLibPages _lblOpe;

        readonly DefaultButton _cmdCancel;
        internal cAppData AppData = cAppData.Instance;
        ObservableCollection<cWiFiData> _wifiList;

        public cManaualRequestData(enPagesType PagesType)
        {
            Title = AppResources.PAGENAME_COMMISSIONING;
            lcPagesType = PagesType;

            var titleLabel = new LabelTitleLibPages()
            {
                Text = AppResources.COMMISSIONING_CONNECT_TO_NETWORK,
                Margin = new Thickness(10, 5, 10, 0)
            };

            _lblOpe = new LabelActionResultLibPages()
            {
                Margin = new Thickness(10, 15, 10, 0)
            };

            // Reddish, partly transparent background (alpha 204 of 255); the button sits in the
            // left column of a two-column grid whose right column stays empty.
            _cmdCancel = new DefaultButton(ImageOrientation.IconInLeftSide)
            {
                Source ="img_06.png",
                BackgroundColor = Color.FromRgba(216, 58, 66, 204),
                HorizontalOptions =LayoutOptions.Start
            };
            _cmdCancel.Clicked += OnCancelButtonClicked;


            var background = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill,
            };

            var gridButons = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,

                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
            };

            gridButons.Children.Add(_cmdCancel, 0, 0);

            var myGrid = new Grid
            {
                Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            myGrid.Children.Add(titleLabel, 0, 0);

            myGrid.Children.Add(_lblOpe, 0, 1);

            myGrid.Children.Add(gridButons, 0, 2);
            var mainGrid = new Grid
            {
                Children =
                {
                    background,
                    myGrid
                }
            };

            Content = mainGrid;
        }

        /// <summary>
        /// Ignored while another operation runs; otherwise sends CancelCommissioning with
        /// EndCommissioning set to false, then calls SetToFalseIsOperationRunning.
        /// </summary>
        void OnCancelButtonClicked(object sender, System.EventArgs e)
        {
            if (IsOperationRunning)
            {
                return;
            }
            IsOperationRunning = true;

            var parameters = new Dictionary<string, object> {{"EndCommissioning", false}};

            OnActRequest(lcPagesType, enPageRequestType.CancelCommissioning, parameters);
            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// The click handler stays the same, so tapping the relabelled button still sends
        /// CancelCommissioning.
        /// </summary>
        public void SetActionInError()
        {
            _cmdCancel.Text = AppResources.COMMISSIONING_FINISH;
            _cmdCancel.IsVisible = true;
        }

        /// <summary>
        /// The networks the thermostat reported.
        /// </summary>
        public void SetLists(ObservableCollection<cWiFiData> wifiList)
        {
            // Stores the reference itself, so later changes to that collection are seen by
            // CheckState.
            _wifiList = wifiList;
        }

        /// <summary>
        /// With the thermostat's networks in hand the controller goes on to choosing one (AddRoom,
        /// WifiRetList); without any the page shows that none was found.
        /// </summary>
        public void CheckState()
        {
            // A null list and an empty one are treated alike, and both show WIFI_NOT_AVAILABLE.
            // One or more networks, e.g. a list of 3, are passed on unchanged under the key
            // WifiRetList.
            if (_wifiList != null && _wifiList.Count > 0)
            {
                SetFunctionResult(enPageFunctionResult.AddRoom, new Dictionary<string, object> { { "WifiRetList", _wifiList } });
            }
            else
            {
                _lblOpe.Text = AppResources.WIFI_NOT_AVAILABLE;
                SetActionInError();
            }
        }

        public void SetlblOpe(string KeyString, string Message)
        {
            // The label shows the resource text for the key followed by the message.
            _lblOpe.Text = string.Format(AppResources.ResourceManager.GetString(KeyString) + Message);
        }
    }
}
