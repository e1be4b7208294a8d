/*
 * Builds the boost-mode page in code and drives it from a BoostModeViewModel resolved from the
 * container, binding each control to a view-model property by name. The visible content is an
 * outer grid that holds a background image and a scrolling five-row grid with the title, info
 * text, boost button, time label and OK button. A page-level bindable property follows the view
 * model's AreConnectionProblems flag. While that flag is true, the toolbar shows a disconnect item
 * whose tap lays a DisconnectedView over the page. When the flag goes false, the overlay is
 * removed and the empty toolbar item is restored.
 */
namespace Galsarel.App.LibPages.Thermostat.Views
{
    using System;

    using Autofac;

    using Galsarel.App.Common;
    using Galsarel.App.Common.Thermostat;
    using Galsarel.App.LibPages.Commons.Controls;
    using Galsarel.App.LibPages.Commons.Controls.Views;
    using Galsarel.App.LibPages.Commons.Infrastructure;
    using Galsarel.App.LibPages.Localization;
    using Galsarel.App.LibPages.ViewModel;
    using Galsarel.App.LibPages.Thermostat.ViewModels;

    using Xamarin.Forms;

    public class BoostModeView : ViewBase
    {
        #region Constants
        /// <summary>
        /// Binding path shared by both button enable bindings and the page binding at the end of
        /// the constructor, so it must match the view model's property name exactly.
        /// </summary>
        private const string AreConnectionProblems = "AreConnectionProblems";
        #endregion

        #region Fields
        /// <summary>
        /// Xamarin.Forms runs the change callback only when the value actually changes. With the
        /// default false, a first false from the view model leaves the toolbar as it was.
        /// </summary>
        public static readonly BindableProperty IsDisconnectedVisibleProperty =
            BindableProperty.Create(
                propertyName: "AreConnectionProblems",
                returnType: typeof(bool),
                declaringType: typeof(BoostModeView),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnIsDisconnectedVisible);

        private BoostModeViewModel _vm;
        private DefaultButton _btnBoost;
        private DefaultButton _btnOk;
        /// <summary>
        /// Created once and reused: the toolbar tap adds it, and recovery or its close event
        /// removes the same instance.
        /// </summary>
        private DisconnectedView _disconnectedView;
        private ToolbarItem _disconnectToolBarItem;
        /// <summary>
        /// Outer container that the overlay is added to and removed from; since it is added after
        /// the scroll view, it draws on top of the page content.
        /// </summary>
        private Grid _layoutGrid;
        #endregion
        public BoostModeView()
        {
            // Every binding below resolves against this instance once it is the BindingContext.
            _vm = Bootstrapper.Instance.Container.Resolve<BoostModeViewModel>();
            BindingContext = _vm;
            _layoutGrid = new Grid();
            Title = AppResources.SWIPEMENU_HOME;
            _disconnectedView = new DisconnectedView();
            // Tapping this item layers the overlay over the page content.
            _disconnectToolBarItem = new ToolbarItem(string.Empty, Constants.SmallDisconnectedSpinnerImage, () =>
            { _layoutGrid.Children.Add(_disconnectedView); });

            var lblTitle = new LabelLibPages()
            {
                Text = AppResources.TITLE_BOOST,
                FontSize = Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
            };

            var lblInfobost = new LabelLibPages()
            {
                Text = AppResources.INFO_BOOST,
            };

            var lblTime = new LabelTitleLibPages();
            lblTime.VerticalOptions = new LayoutOptions(Xamarin.Forms.LayoutAlignment.End, true);
            lblTime.SetBinding(Label.TextProperty, "BoostTimeString");
            lblTime.VerticalOptions = new LayoutOptions(Xamarin.Forms.LayoutAlignment.Start, true);

            // A HeightRequest of -1 leaves the height unset, so the star-sized grid row determines
            // it.
            _btnBoost = new DefaultButton(ImageOrientation.LeftFixedYCentered)
            {
                FullSize = true,
                HeightRequest = -1,
                ImageHorizontalOptions = LayoutOptions.FillAndExpand,
                ImageVerticalOptions = LayoutOptions.Center,
                AutomationId = "buttonBoost",
                BackgroundColor = Color.Transparent,
                VerticalOptions = new LayoutOptions(Xamarin.Forms.LayoutAlignment.Center, true)
            };
            _btnBoost.SetBinding(DefaultButton.ClickCommandProperty, "BoostModeClick");
            _btnBoost.SetBinding(DefaultButton.SourceProperty, "DisplayImageSource");
            // The enabled state follows AreConnectionProblems through NegationConverter; the OK
            // button uses the same pairing.
            _btnBoost.SetBinding(DefaultButton.IsEnabledProperty, AreConnectionProblems, converter: new NegationConverter());

            _btnOk = new DefaultButton(ImageOrientation.LeftFixedYCentered)
            {
                FullSize = true,
                AutomationId = "cmdOk",
                Source = "img_04.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            _btnOk.SetBinding(DefaultButton.ClickCommandProperty, "OkClick");
            _btnOk.SetBinding(DefaultButton.IsEnabledProperty, AreConnectionProblems, converter: new NegationConverter());


            var backdrop = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            // Title and info rows size to their content, the boost button and time rows split the
            // rest 7:3, and the OK row is fixed at 92. For example, if 500 units remain, the
            // button gets 350 and the time label 150.
            var layoutGrid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(7, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },
                    new RowDefinition { Height = 92 }
                }
            };
            layoutGrid.Children.Add(lblTitle, 0, 0);
            layoutGrid.Children.Add(lblInfobost, 0, 1);
            layoutGrid.Children.Add(_btnBoost, 0, 2);
            layoutGrid.Children.Add(lblTime, 0, 3);
            layoutGrid.Children.Add(_btnOk, 0, 4);

            var scrollViewer = new ScrollView
            {
                Content = layoutGrid
            };

            // The backdrop goes in first so the scroll view is drawn above it.
            _layoutGrid.Children.Add(backdrop);
            _layoutGrid.Children.Add(scrollViewer);
            Content = _layoutGrid;

            // Binding the page to itself uses the view model set as BindingContext, so changes to
            // the flag reach OnIsDisconnectedVisible.
            this.SetBinding(IsDisconnectedVisibleProperty, AreConnectionProblems);
        }
        public bool IsDisconnectedVisible
        {
            get { return (bool)GetValue(IsDisconnectedVisibleProperty); }
            set { SetValue(IsDisconnectedVisibleProperty, value); }
        }
        private static void OnIsDisconnectedVisible(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as BoostModeView;
            if (control != null && newValue is bool)
            {
                var isDiscon = (bool)newValue;
                if (isDiscon)
                {
                    // Both items are removed before one is added, so the toolbar never holds a
                    // duplicate or both items at once.
                    control.ToolbarItems.Remove(control._disconnectToolBarItem);
                    control.ToolbarItems.Remove(control.EmptyToolbarItem);
                    control.ToolbarItems.Add(control._disconnectToolBarItem);
                }
                else
                {
                    control.ToolbarItems.Remove(control.EmptyToolbarItem);
                    control.ToolbarItems.Remove(control._disconnectToolBarItem);
                    control.ToolbarItems.Add(control.EmptyToolbarItem);
                    // Also closes the overlay if the user opened it while disconnected.
                    control._layoutGrid.Children.Remove(control._disconnectedView);
                }
            }
        }
        /// <summary>
        /// Handles the overlay's own close button by taking the overlay out of the outer grid.
        /// </summary>
        private void OnCloseClicked(object sender, EventArgs arg)
        {
            _layoutGrid.Children.Remove(_disconnectedView);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed here and removed in OnDisappearing, so each visible period has exactly
            // one handler, even when the page appears repeatedly.
            _disconnectedView.CloseClicked += OnCloseClicked;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _disconnectedView.CloseClicked -= OnCloseClicked;
        }
    }
}
