/*
 * Shows the first manual-connection page, with a title, an illustration, an instruction text and
 * back and next buttons. Next asks the controller for PairMode through OnActRequest. Back pops
 * this page when a page lies below it. When this page is alone on the navigation stack, Back
 * instead restarts the gateway connection for the current plant and tells the side menu to
 * navigate to the Network page.
 */
using System.Linq;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    public class cManualCarousel : cPageMasterTypeContent, IPageMaster
    {
        readonly LabelActionResultLibPages _lblOpe;
        readonly IConnectionService _connectionService;

        internal cAppData AppData = cAppData.Instance;

        public cManualCarousel(enPagesType pagesType)
        {
            Title = AppResources.PAGENAME_COMMISSIONING;
            // Resolved once here and used only when Back is pressed with no page below this one.
            _connectionService = DependencyService.Get<IConnectionService>();

            lcPagesType = pagesType;

            _lblOpe = new LabelActionResultLibPages();

            var titleLabel = new LabelTitleLibPages
            {
                Text = AppResources.MANUAL_CONNECTION,
                Margin=new Thickness(10, 5, 10, 0)
            };
            var imageIconLog1 = new Image
            {
                Source = ImageSource.FromFile("img_16.png"),
                Margin = new Thickness(10, 20, 10, 0)
            };

            var informativeLabel = new LabelLibPages
            {
                Text = AppResources.MANUAL_CONNECTION_PAGE1_INFO1,
                Margin = new Thickness(10, 20, 10, 10),
            };

            var cmdBack = new DefaultButton(ImageOrientation.IconInLeftSide)
            {
                Source = "img_06.png",
                Text = AppResources.BACK,
                HorizontalOptions = LayoutOptions.Start
            };
            cmdBack.Clicked += cmdBack_Clicked;

            var cmdNext = new DefaultButton(ImageOrientation.IconInLeftSide)
            {
                Source = "img_07.png",
                Text = AppResources.NEXT,
                HorizontalOptions = LayoutOptions.End
            };
            cmdNext.Clicked += OnNextButtonClicked;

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

            gridButons.Children.Add(cmdBack, 0, 0);
            gridButons.Children.Add(cmdNext, 1, 0);

            // Top margin is 20 on iOS and 0 elsewhere; the last, star-sized row takes the
            // remaining height so the buttons sit at the bottom.
            var myGrid = new Grid
            {
                Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            myGrid.Children.Add(titleLabel, 0, 0);
            myGrid.Children.Add(imageIconLog1, 0, 1);
            myGrid.Children.Add(informativeLabel, 0, 2);
            myGrid.Children.Add(gridButons, 0, 3);

            var mainGrid = new Grid
            {
                Children = {
                  background,
                  myGrid
                }
            };

            Content = mainGrid;
        }


        /// <summary>
        /// The label text is the resource string for the key followed by the message.
        /// </summary>
        public void SetlblOpe(string keyString, string message)
        {
            _lblOpe.Text = string.Format(AppResources.ResourceManager.GetString(keyString) + message);
        }

        /// <summary>
        /// Ignored while another operation runs; otherwise requests PairMode with no parameters,
        /// then calls SetToFalseIsOperationRunning.
        /// </summary>
        void OnNextButtonClicked(object sender, System.EventArgs e)
        {
            if (IsOperationRunning)
            {
               return;
            }
            IsOperationRunning = true;

            OnActRequest(lcPagesType, enPageRequestType.PairMode);
            SetToFalseIsOperationRunning(OperationDelay);
        }

        void cmdBack_Clicked(object sender, System.EventArgs e)
        {
            if (IsOperationRunning)
            {
                return;
            }
            IsOperationRunning = true;

            // A count of 1 means this page is the root, so there is nothing to pop. The connection
            // is instead restarted with the Gateways of the plant whose ID equals the current
            // PlantID. A SideMenuNavigate message carrying enPagesType.Network is then sent with
            // this page as sender.
            if (Navigation.NavigationStack.Count == 1)
            {
                _connectionService.StartConnection(cAppData.Instance.PlantGatewaysInfo.FirstOrDefault(plant =>
                        plant.ID ==
                        cAppData.Instance.PlantID).Gateways, false);

                MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.Network);
            }
            else
            {
                // With two or more pages on the stack this returns to the previous one; the task
                // is not awaited, so SetToFalseIsOperationRunning is called without waiting for
                // it.
                Navigation.PopAsync();
            }
            SetToFalseIsOperationRunning(OperationDelay);
        }
    }
}
