/*
 * Builds the boost-mode page in code. It resolves a BoostModeViewModel, binds to it, and stacks a
 * title, an info label, an image button, a boost-time label and an OK button in a scrollable grid
 * over a background image. The image button runs BoostModeClick and shows DisplayImageSource. The
 * label shows BoostTimeString. Connection loss is handled as on the away page: a bound
 * IsDisconnectedVisible flag swaps the toolbar between a disconnected-spinner item and
 * EmptyToolbarItem, and tapping the spinner overlays a DisconnectedView. The lifecycle overrides
 * only attach and detach the overlay's close handler.
 */
using System;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Xamarin.Forms;
using Galsarel.App.LibPages.AllHouse.ViewModels;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Views;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;

namespace Galsarel.App.LibPages.AllHouse.Views
{
    public class BoostModeView : ViewBase
    {
        #region Private member fields

        /// <summary>
        /// A nameof path shared by the two IsEnabled bindings and the disconnection binding.
        /// </summary>
        private const string AllGwHaveConnectionProblems = nameof(BoostModeViewModel.AllGwHaveConnectionProblems);

        private readonly BoostModeViewModel vm;

        /// <summary>
        /// Root grid: background, scroll view, and the overlay when it is shown, drawn last and
        /// therefore on top.
        /// </summary>
        private readonly Grid _layoutGrid;

        private readonly ToolbarItem _disconnectToolBarItem;
        private readonly DisconnectedView _disconnectedView;

        #endregion

        #region Constructors

        public BoostModeView()
        {
            vm = Bootstrapper.Instance.Container.Resolve<BoostModeViewModel>();
            BindingContext = vm;
            
            _layoutGrid = new Grid();

            Title = AppResources.SWIPEMENU_HOME;

            _disconnectedView = new DisconnectedView();
            // Tapping the spinner adds the overlay to the root grid. OnCloseClicked or a false
            // connection flag removes it.
            _disconnectToolBarItem = new ToolbarItem(string.Empty, Constants.SmallDisconnectedSpinnerImage, () => { _layoutGrid.Children.Add(_disconnectedView); });

            var titleLabel = new LabelLibPages
                                 {                                     
                                     Text = AppResources.TITLE_ALLHOUSE_BOOST,
                                     FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                     FontAttributes = FontAttributes.Bold
                                 };

            var status = new LabelLibPages { Text = AppResources.INFO_BOOST};

            var cmdUncond = new LabelTitleLibPages
                                {
                                    VerticalOptions = new LayoutOptions(LayoutAlignment.End, true)
                                };

            cmdUncond.SetBinding(Label.TextProperty, new Binding(nameof(BoostModeViewModel.BoostTimeString)));
            // This assignment replaces the End alignment set in the initializer, so the label
            // aligns to the top of its row.
            cmdUncond.VerticalOptions = new LayoutOptions(LayoutAlignment.Start, true);

            var cmdOn = new DefaultButton(ImageOrientation.ImageLeftTextRight)
                            {
                                FullSize = true,
                                HeightRequest = -1,
                                ImageHorizontalOptions = LayoutOptions.FillAndExpand,
                                ImageVerticalOptions = LayoutOptions.Center,
                                AutomationId = "buttonBoost",
                                BackgroundColor = Color.Transparent
                            };

            cmdOn.SetBinding(DefaultButton.ClickCommandProperty, new Binding(nameof(BoostModeViewModel.BoostModeClick)));
            cmdOn.SetBinding(DefaultButton.SourceProperty, new Binding(nameof(BoostModeViewModel.DisplayImageSource)));
            // Both buttons are enabled only while AllGwHaveConnectionProblems is false.
            cmdOn.SetBinding(IsEnabledProperty, new Binding(AllGwHaveConnectionProblems, converter: new NegationConverter()));
            cmdOn.VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true);

            var ok = new DefaultButton(ImageOrientation.ImageLeftTextRight)
            {
                FullSize = true,
                AutomationId = "cmdOk",
                Source = "img_04.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            ok.SetBinding(DefaultButton.ClickCommandProperty, new Binding(nameof(BoostModeViewModel.OkClick)));
            ok.SetBinding(IsEnabledProperty, new Binding(AllGwHaveConnectionProblems, converter: new NegationConverter()));

            var background = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };
            var contentGrid = new Grid
                                  {
                                      Margin = new Thickness(15, 15, 15, 35),
                                      RowDefinitions = new RowDefinitionCollection
                                                           {
                                                               new RowDefinition {Height = GridLength.Auto},
                                                               new RowDefinition {Height = GridLength.Auto},
                                                               new RowDefinition {Height = new GridLength(7, GridUnitType.Star)},
                                                               new RowDefinition {Height = new GridLength(3, GridUnitType.Star)},
                                                               new RowDefinition {Height = 92},
                                                           }
                                  };

            contentGrid.Children.Add(titleLabel, 0, 0);
            contentGrid.Children.Add(status, 0, 1);
            contentGrid.Children.Add(cmdOn, 0, 2);
            contentGrid.Children.Add(cmdUncond, 0, 3);
            contentGrid.Children.Add(ok, 0, 4);

            var sc = new ScrollView { Content = contentGrid };

            _layoutGrid.Children.Add(background);
            _layoutGrid.Children.Add(sc);

            Content = _layoutGrid;

            // Set after all fields are assigned, because the change callback uses the toolbar
            // item, the overlay and the root grid.
            SetBinding(IsDisconnectedVisibleProperty, new Binding(AllGwHaveConnectionProblems));
        }

        #endregion

        #region Overrides of ViewBase

        /// <summary>
        /// Subscribes the overlay's close event on appearance; OnDisappearing unsubscribes it,
        /// keeping the two calls paired.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            _disconnectedView.CloseClicked += OnCloseClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            _disconnectedView.CloseClicked -= OnCloseClicked;
        }

        #endregion

        #region Bindable Properties

        /// <summary>
        /// Registered as "AreConnectionProblems" with a default of false. The callback runs only
        /// when the bound value changes.
        /// </summary>
        public static readonly BindableProperty IsDisconnectedVisibleProperty = BindableProperty.Create("AreConnectionProblems",
                                                                              typeof(bool),
                                                                              typeof(BoostModeView), false,
                                                                              BindingMode.OneWay, null,
                                                                              OnIsDisconnectedVisible);

        public bool IsDisconnectedVisible
        {
            get { return (bool)GetValue(IsDisconnectedVisibleProperty); }
            set { SetValue(IsDisconnectedVisibleProperty, value); }
        }

        /// <summary>
        /// Each branch removes both toolbar items before adding one, so only one is ever present.
        /// On false, the overlay is also removed.
        /// </summary>
        private static void OnIsDisconnectedVisible(BindableObject bindable, object oldValue, object newValue)
        {
            var callView = bindable as BoostModeView;
            if (callView != null && newValue is bool)
            {
                var isVisible = (bool)newValue;
                if (isVisible)
                {
                    callView.ToolbarItems.Remove(callView._disconnectToolBarItem);
                    callView.ToolbarItems.Remove(callView.EmptyToolbarItem);
                    callView.ToolbarItems.Add(callView._disconnectToolBarItem);
                }
                else
                {
                    callView.ToolbarItems.Remove(callView.EmptyToolbarItem);
                    callView.ToolbarItems.Remove(callView._disconnectToolBarItem);
                    callView.ToolbarItems.Add(callView.EmptyToolbarItem);
                    callView._layoutGrid.Children.Remove(callView._disconnectedView);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handler for the overlay's close event. It removes the DisconnectedView from the root
        /// grid.
        /// </summary>
        private void OnCloseClicked(object sender, EventArgs arg)
        {
            _layoutGrid.Children.Remove(_disconnectedView);
        }

        #endregion
    }
}
