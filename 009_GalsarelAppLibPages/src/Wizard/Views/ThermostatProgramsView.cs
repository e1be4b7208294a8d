/*
 * Builds the wizard page that lists thermostat programs: a full-size background image with a
 * ThermostatProgramsListView laid over it in an AbsoluteLayout. The list's items and commands are
 * bound by name to the ThermostatProgramsViewModel resolved from the container. When the list
 * reports a disconnected thermostat, a DisconnectedView that covers the page is added on top. It
 * is removed when it is closed, when a ThermostatConnected message arrives for the same gateway,
 * or when the page disappears.
 */
namespace Galsarel.App.LibPages.Wizard.Views
{
    using Autofac;
    using Galsarel.App.LibPages.Commons.Controls.Partial.Thermostat.Shared;
    using Xamarin.Forms;
    using LibPages.Commons.Infrastructure;
    using LibPages.Commons.Controls.Views;
    using LibPages.Commons.EventArg;
    using LibPages.Enums;
    using LibPages.Localization;
    using LibPages.ViewModel;
    using LibPages.Wizard.ViewModels;

    public class ThermostatProgramsView : ViewBase
    {
        private ThermostatProgramsListView _thermostats;
        private DisconnectedView _disconnectedView;
        private AbsoluteLayout _mainLayout;

        public ThermostatProgramsView()
        {
            ThermostatProgramsViewModel viewModel = Bootstrapper.Instance.Container.Resolve<ThermostatProgramsViewModel>();
            BindingContext = viewModel;
            _disconnectedView = new DisconnectedView();
            Title = AppResources.WIZARD_THERMOSTAT_PROGRAMS;
            _thermostats = new ThermostatProgramsListView();
            // Each binding is a property name on the view model as a string, so renaming that
            // property breaks the link without a compile error.
            _thermostats.SetBinding(ThermostatProgramsListView.ItemsProperty, new Binding("Thermostats"));
            _thermostats.SetBinding(ThermostatProgramsListView.ExpandCommandProperty, new Binding("ExpandThermostatCommand"));
            _thermostats.SetBinding(ThermostatProgramsListView.DeleteCommandProperty, new Binding("DeleteCommand"));
            _thermostats.SetBinding(ThermostatProgramsListView.EditCommandProperty, new Binding("EditCommand"));
            _thermostats.SetBinding(ThermostatProgramsListView.SelectCommandProperty, new Binding("SelectCommand"));
            _thermostats.SetBinding(ThermostatProgramsListView.ProgramSettingsCommandProperty, new Binding("ProgramSettingsCommand"));
            _thermostats.SetBinding(ThermostatProgramsListView.AddProgramCommandProperty, new Binding("AddProgramCommand"));

            var backgroundImage = new Image
            {
              Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill,
            };

            // Rectangle(0, 0, 1, 1) with AbsoluteLayoutFlags.All makes a child fill the layout
            // proportionally; children added later draw on top, so the background goes first.
            _mainLayout = new AbsoluteLayout
            {
                Children =
                {
                    { backgroundImage, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
                    { _thermostats, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All }
                }
            };
            Content = _mainLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _thermostats.DisconnectedClick += OnDisconnectedClick;
            _disconnectedView.CloseClicked += OnCloseClicked;
            // The message carries a gateway id. The handler moves to the main thread because it
            // changes the layout's children, and it removes the overlay only if it was shown for
            // that gateway.
            MessagingCenter.Subscribe<object, int>(this, CommunicationMessage.ThermostatConnected.ToString(), (s, arg) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_disconnectedView.CurrentGatewayId == arg)
                    {
                        _mainLayout.Children.Remove(_disconnectedView);
                    }
                });
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removing a child that is not in the collection leaves the collection unchanged, so
            // this line runs whether or not the overlay is shown.
            _mainLayout.Children.Remove(_disconnectedView);
            MessagingCenter.Unsubscribe<object, int>(this, CommunicationMessage.ThermostatConnected.ToString());
            _thermostats.DisconnectedClick -= OnDisconnectedClick;
        }

        private void OnDisconnectedClick(object sender, DisconnectedEventArgs arg)
        {
            // A null argument is ignored. Otherwise the gateway id is kept for the
            // ThermostatConnected check, and the overlay is added last so that it covers the list.
            if (arg != null)
            {
                _disconnectedView.CurrentGatewayId = arg.GatewayId;
                _mainLayout.Children.Add(_disconnectedView, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
        }

        private void OnCloseClicked(object sender, System.EventArgs arg)
        {
            _mainLayout.Children.Remove(_disconnectedView);
        }
    }
}
