/*
 * Builds the app's Autofac container and fills the view factory's map from view model to view. The
 * constructor first publishes itself as the static instance, then registers the core services and
 * every page pair, builds the container, resolves the IViewFactory from it and registers each view
 * model with its view. Other code reaches resolved objects through Instance or InstanceOf. Every
 * registration here is a single instance, so each page and view model is created once and reused
 * for the container's lifetime.
 */
using Autofac;
using Xamarin.Forms;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Galsarel.App.LibPages.Thermostat.Views;
using Galsarel.App.LibPages.Wizard.Views;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Galsarel.App.LibPages.AllHouse.ViewModels;
using Galsarel.App.LibPages.AllHouse.Views;
using Galsarel.App.LibPages.Settings.ViewModels;
using Galsarel.App.LibPages.Settings.Views;
using Galsarel.App.LibPages.Federation.Views;
using Galsarel.App.LibPages.Federation.ViewModels;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Wizard;
using Galsarel.App.LibPages.Help.Views;
using Galsarel.App.LibPages.Help.ViewModels;
using Galsarel.App.LibPages.UserManager.View;
using Galsarel.App.LibPages.UserManager.ViewModel;
using Galsarel.App.LibPages.Commons.Controls.PopUps;

namespace Galsarel.App.LibPages.ViewModel
{
    public class Bootstrapper
    {
        /// <summary>
        /// Built once in the constructor; null until ConfigureContainers has finished and Build has
        /// returned.
        /// </summary>
        private IContainer _container;
        /// <summary>
        /// Holds the most recently constructed Bootstrapper, so a second construction replaces what
        /// Instance and InstanceOf see.
        /// </summary>
        private static Bootstrapper _instance;
        /// <summary>
        /// Kept after Build, so the same builder stays reachable through Builder.
        /// </summary>
        private ContainerBuilder _builder;

        public IContainer Container => _container;

        /// <summary>
        /// Registrations added through this builder after the constructor are not part of
        /// Container, which was already built from it.
        /// </summary>
        public ContainerBuilder Builder => _builder;

        public static Bootstrapper Instance => _instance;

        /// <summary>
        /// Needs a constructed Bootstrapper whose container is built. For example,
        /// InstanceOf&lt;AboutViewModel&gt;() returns the one shared AboutViewModel, because that
        /// type is registered as a single instance.
        /// </summary>
        public static TClass InstanceOf<TClass>() where TClass : class => Instance.Container.Resolve<TClass>();

        /// <summary>
        /// Order matters here. The view factory can only be resolved once the container is built,
        /// and it must come from that container because it keeps the IComponentContext it later
        /// uses to create views.
        /// </summary>
        public Bootstrapper()
        {
            // Assigned before anything else, so Instance is already set while registration runs,
            // though Container stays null until Build returns.
            _instance = this;
            _builder = new ContainerBuilder();
            ConfigureContainers(_builder);
            _container = _builder.Build();
            // IViewFactory is a single instance, so every later resolution gets this same object
            // together with the map that RegisterViews fills.
            var viewFactory = _container.Resolve<IViewFactory>();
            RegisterViews(viewFactory);
        }

        /// <summary>
        /// Registers types only; nothing is created until the built container is asked for a type.
        /// Each registration uses SingleInstance, so one object per type is shared by all
        /// resolutions.
        /// </summary>
        protected void ConfigureContainers(ContainerBuilder builder)
        {
            builder.RegisterType<ViewFactory>().As<IViewFactory>().SingleInstance();
            builder.RegisterType<Navigator>().As<INavigator>().SingleInstance();
            // The lambda runs at the first resolution, not here, so Application.Current.MainPage
            // must be set by then. Its INavigation is then cached and returned for every later
            // request, even if MainPage changes afterwards.
            builder.Register(context => Application.Current.MainPage.Navigation).SingleInstance();
            builder.RegisterType<ProfileManager>().SingleInstance();

            // Setup View Models
            builder.RegisterType<DeviceDisconnectedView>().SingleInstance();
            // Views are registered as plain types so that ViewFactory can create them from the
            // type stored in its map.
            builder.RegisterType<DeviceDisconnectedModeViewModel>().SingleInstance();
            builder.RegisterType<ProgramModeView>().SingleInstance();
            builder.RegisterType<ProgramModeViewModel>().SingleInstance();
            builder.RegisterType<ManualModeView>().SingleInstance();
            builder.RegisterType<ManualModeViewModel>().SingleInstance();
            // Thermostat and AllHouse both define OffModeView, BoostModeView and their view
            // models, so these names are qualified by namespace to pick the thermostat ones.
            builder.RegisterType<Thermostat.Views.OffModeView>().SingleInstance();
            builder.RegisterType<Thermostat.ViewModels.OffModeViewModel>().SingleInstance();
            builder.RegisterType<Thermostat.Views.BoostModeView>().SingleInstance();
            builder.RegisterType<Thermostat.ViewModels.BoostModeViewModel>().SingleInstance();
            builder.RegisterType<StartWizardView>().SingleInstance();
            builder.RegisterType<StartWizardViewModel>().SingleInstance();
            builder.RegisterType<StartWizardNewProgramsView>().SingleInstance();
            builder.RegisterType<StartWizardNewProgramsViewModel>().SingleInstance();
            builder.RegisterType<SelectProgramTypeView>().SingleInstance();
            builder.RegisterType<SelectProgramTypeViewModel>().SingleInstance();
            builder.RegisterType<SetWakeUpTimeView>().SingleInstance();
            builder.RegisterType<SetWakeUpTimeViewModel>().SingleInstance();
            builder.RegisterType<SetAwayTimeView>().SingleInstance();
            builder.RegisterType<SetAwayTimeViewModel>().SingleInstance();
            builder.RegisterType<SetWeekDaysView>().SingleInstance();
            builder.RegisterType<SetWeekDaysViewModel>().SingleInstance();
            builder.RegisterType<SetTemperatureProgramView>().SingleInstance();
            builder.RegisterType<SetTemperatureProgramViewModel>().SingleInstance();
            builder.RegisterType<SummaryProgramView>().SingleInstance();
            builder.RegisterType<SummaryProgramViewModel>().SingleInstance();
            builder.RegisterType<EditProgramView>().SingleInstance();
            builder.RegisterType<EditProgramViewModel>().SingleInstance();
            builder.RegisterType<EditDayView>().SingleInstance();
            builder.RegisterType<EditDayViewModel>().SingleInstance();
            builder.RegisterType<AddTimeSlotView>().SingleInstance();
            builder.RegisterType<AddTimeSlotViewModel>().SingleInstance();

            // Each view here also needs its view model registered in the container, since
            // ViewFactory resolves both from it.
            builder.RegisterType<ThermostatProgramsView>().SingleInstance();
            builder.RegisterType<ThermostatProgramsViewModel>().SingleInstance();
            builder.RegisterType<NewProgramsView>().SingleInstance();
            builder.RegisterType<NewProgramsViewModel>().SingleInstance();
            builder.RegisterType<CopyProgramsView>().SingleInstance();
            builder.RegisterType<CopyProgramsViewModel>().SingleInstance();
            builder.RegisterType<ResetTemperatureView>().SingleInstance();
            builder.RegisterType<ResetTemperatureViewModel>().SingleInstance();
            builder.RegisterType<SettingsMainView>().SingleInstance();
            builder.RegisterType<SettingsMainViewModel>().SingleInstance();
            builder.RegisterType<SettingsThermostatView>().SingleInstance();
            builder.RegisterType<SettingsThermostatViewModel>().SingleInstance();
            builder.RegisterType<DashboardView>().SingleInstance();
            builder.RegisterType<DashboardViewModel>().SingleInstance();
            // AllHouse counterparts of the thermostat mode pages; being distinct types, they get
            // their own single instances.
            builder.RegisterType<AllHouse.Views.OffModeView>().SingleInstance();
            builder.RegisterType<AllHouse.ViewModels.OffModeViewModel>().SingleInstance();
            builder.RegisterType<AllHouse.Views.BoostModeView>().SingleInstance();
            builder.RegisterType<AllHouse.ViewModels.BoostModeViewModel>().SingleInstance();
            builder.RegisterType<AllHouse.Views.AwayModeView>().SingleInstance();
            builder.RegisterType<AllHouse.ViewModels.AwayModeViewModel>().SingleInstance();
            builder.RegisterType<SettingsBacklightView>().SingleInstance();
            builder.RegisterType<SettingsBacklightViewModel>().SingleInstance();
            builder.RegisterType<AdvancedSettingsView>().SingleInstance();
            builder.RegisterType<AdvancedSettingsViewModel>().SingleInstance();
            builder.RegisterType<SettingsLocationServicesView>().SingleInstance();
            builder.RegisterType<SettingsLocationServicesViewModel>().SingleInstance();

            // Registered without a paired view; as a single instance, one object is handed to
            // every resolution of this type.
            builder.RegisterType<WizardSharedData>().SingleInstance();
            builder.RegisterType<UserNotFederatedView>().SingleInstance();
            builder.RegisterType<UserNotFederatedViewModel>().SingleInstance();
            builder.RegisterType<BsUserFederatedView>().SingleInstance();
            builder.RegisterType<BsUserFederatedViewModel>().SingleInstance();
            builder.RegisterType<TermsAndCondView>().SingleInstance();
            builder.RegisterType<TermsAndCondViewModel>().SingleInstance();
            builder.RegisterType<FederationSuccessView>().SingleInstance();
            builder.RegisterType<FederationSuccessViewModel>().SingleInstance();
            builder.RegisterType<AcceptTermsAndCondView>().SingleInstance();
            builder.RegisterType<AcceptTermsAndCondViewModel>().SingleInstance();

            builder.RegisterType<HelpView>().SingleInstance();
            builder.RegisterType<HelpViewModel>().SingleInstance();

            builder.RegisterType<ReportProblemView>().SingleInstance();
            builder.RegisterType<ReportProblemViewModel>().SingleInstance();

            builder.RegisterType<AccountView>().SingleInstance();
            builder.RegisterType<AccountViewModel>().SingleInstance();

            builder.RegisterType<AboutView>().SingleInstance();
            builder.RegisterType<AboutViewModel>().SingleInstance();

            builder.RegisterType<DeleteUserPreconfirmationViewModel>().SingleInstance();
            builder.RegisterType<DeleteUserPreconfirmationView>().SingleInstance();

            builder.RegisterType<RatingViewModel>().SingleInstance();
            builder.RegisterType<RatingView>().SingleInstance();

            builder.RegisterType<NewVersionInfoView>().SingleInstance();
            builder.RegisterType<NewVersionInfoViewModel>().SingleInstance();
        }

        /// <summary>
        /// Fills the view factory's map from each view model type to its view type. ViewFactory's
        /// overloads can only build pages for view models listed here and throw for any other, even
        /// if the container knows that type. Each view model listed must also be registered in
        /// ConfigureContainers, because Resolve gets it from the container.
        /// </summary>
        private void RegisterViews(IViewFactory viewFactory)
        {
            // Registering the same view model twice would keep only the later view, since the
            // factory's map overwrites by key.
            viewFactory.Register<DeviceDisconnectedModeViewModel, DeviceDisconnectedView>();
            viewFactory.Register<ProgramModeViewModel, ProgramModeView>();
            viewFactory.Register<ManualModeViewModel, ManualModeView>();
            // Qualified names keep the thermostat and AllHouse mode pages apart; each view model
            // maps to the view from its own namespace.
            viewFactory.Register<Thermostat.ViewModels.OffModeViewModel, Thermostat.Views.OffModeView>();
            viewFactory.Register<Thermostat.ViewModels.BoostModeViewModel, Thermostat.Views.BoostModeView>();
            viewFactory.Register<StartWizardViewModel, StartWizardView>();
            viewFactory.Register<StartWizardNewProgramsViewModel, StartWizardNewProgramsView>();
            viewFactory.Register<SelectProgramTypeViewModel, SelectProgramTypeView>();
            viewFactory.Register<SetWakeUpTimeViewModel, SetWakeUpTimeView>();
            viewFactory.Register<SetAwayTimeViewModel, SetAwayTimeView>();
            viewFactory.Register<SetWeekDaysViewModel, SetWeekDaysView>();
            viewFactory.Register<SetTemperatureProgramViewModel, SetTemperatureProgramView>();
            viewFactory.Register<SummaryProgramViewModel, SummaryProgramView>();
            viewFactory.Register<EditProgramViewModel, EditProgramView>();
            viewFactory.Register<EditDayViewModel, EditDayView>();
            viewFactory.Register<AddTimeSlotViewModel, AddTimeSlotView>();
            viewFactory.Register<ThermostatProgramsViewModel, ThermostatProgramsView>();
            viewFactory.Register<NewProgramsViewModel, NewProgramsView>();
            viewFactory.Register<CopyProgramsViewModel, CopyProgramsView>();
            viewFactory.Register<ResetTemperatureViewModel, ResetTemperatureView>();
            viewFactory.Register<SettingsMainViewModel, SettingsMainView>();
            viewFactory.Register<SettingsThermostatViewModel, SettingsThermostatView>();
            viewFactory.Register<DashboardViewModel, DashboardView>();
            viewFactory.Register<AllHouse.ViewModels.OffModeViewModel, AllHouse.Views.OffModeView>();
            viewFactory.Register<AllHouse.ViewModels.BoostModeViewModel, AllHouse.Views.BoostModeView>();
            viewFactory.Register<AllHouse.ViewModels.AwayModeViewModel, AllHouse.Views.AwayModeView>();
            viewFactory.Register<SettingsBacklightViewModel, SettingsBacklightView>();
            viewFactory.Register<AdvancedSettingsViewModel, AdvancedSettingsView>();
            viewFactory.Register<SettingsLocationServicesViewModel, SettingsLocationServicesView>();

            // Federation pages; their views and view models are registered as single instances in
            // ConfigureContainers above.
            viewFactory.Register<UserNotFederatedViewModel, UserNotFederatedView>();
            viewFactory.Register<BsUserFederatedViewModel, BsUserFederatedView>();
            viewFactory.Register<TermsAndCondViewModel, TermsAndCondView>();
            viewFactory.Register<FederationSuccessViewModel, FederationSuccessView>();

            viewFactory.Register<HelpViewModel, HelpView>();
            viewFactory.Register<ReportProblemViewModel, ReportProblemView>();

            viewFactory.Register<AccountViewModel, AccountView>();
            viewFactory.Register<AboutViewModel, AboutView>();
            viewFactory.Register<DeleteUserPreconfirmationViewModel, DeleteUserPreconfirmationView>();
            viewFactory.Register<AcceptTermsAndCondViewModel, AcceptTermsAndCondView>();
            viewFactory.Register<RatingViewModel, RatingView>();
        }
    }
}
