/*
 * Runs the page that edits an existing or newly copied thermostat program. SetMode picks the mode
 * and a TimelineItemsDataProvider: the profile manager's edit provider, or the provider for a
 * given profile index. Each OnShowEvent then rebuilds the day rows from that provider and chooses
 * the name to display. Confirm either checks the name, saves it and asks the view to update
 * programs, or, while ThermostatProgramsColor is not transparent, copies one day's items onto
 * every checked day. Edit hands the provider and the selected day to EditDayViewModel and
 * remembers the typed name. In DeleteProfileMode, cancelling or leaving without a confirmed save
 * deletes the profile.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using CheckConnectivity;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Wizard.Views;
using Galsarel.App.LibPages.XmlStoreData;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Wizard.ViewModels
{
    public class EditProgramViewModel : WizardViewModelBase
    {
        private ProgramTimeline _selectedThermostatProgram;
        private ObservableCollection<ProgramTimeline> _thermostatPrograms;
        private Color              _thermostatProgramsColor;
        private int                _newProfileIndex;
        private String             _programName;
        private bool               _okCancelButtonsVisible;
        /// <summary>
        /// A successful save in OnConfirmCommand sets this, and each OnShowEvent clears it. In
        /// DeleteProfileMode, OnDissapearing deletes the profile only while it is still false.
        /// </summary>
        private bool               _confirmClicked;
        private readonly ProfileManager _profileManager;
        /// <summary>
        /// Edit stores the name here before moving to the day editor. OnShowEvent prefers it to the
        /// provider's name once _isOldData has been cleared.
        /// </summary>
        private string             _localProgramName;
        /// <summary>
        /// True from SetMode until the next OnDissapearing. While it is true, OnShowEvent takes the
        /// name from the data provider and ignores _localProgramName.
        /// </summary>
        private bool               _isOldData;

		private readonly cCheckConnectivity _checkConnectivity;
		private readonly IConnectionService _connectionService;
		private bool _isCelsius = true;
		private int _gatewayID;
		public TemperatureProgramType TemperatureProgramType { get; set; } = TemperatureProgramType.Heating;
		public  EditProgramViewModel(INavigator navigator) : base()
        {
            Navigator = navigator;
			
			_checkConnectivity = DependencyService.Get<cCheckConnectivity>();
			_connectionService = DependencyService.Get<IConnectionService>();

			// Confirm, Cancel and Edit report themselves disabled while IsOperationRunning is
			// true. Each handler sets that flag on entry and passes OperationDelay to
			// SetToFalseIsOperationRunning on exit.
			ConfirmCommand = new Command(async () => { await OnConfirmCommand(); }, () => { return !IsOperationRunning; });
            CancelCommand  = new Command(Cancel, () => { return !IsOperationRunning; });
            EditCommand    = new Command(Edit,   () => { return !IsOperationRunning; });
            CopyCommand    = new Command(() => { return; });

            _localProgramName = string.Empty;
            _profileManager = Bootstrapper.Instance.Container.Resolve<ProfileManager>();
        }

        protected override void OnShowEvent()
        {
            base.OnShowEvent();

            var currentView = Navigator.View<EditProgramViewModel>(this);

            // The temperature unit is read again on every show, so the items built below follow
            // the plant's current Celsius setting.
            var provider = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);

            _isCelsius = provider.IsCelsius;
			(currentView as EditProgramView)?.SetlblOpe(String.Empty, String.Empty);
			
            if (_isOldData)
            {
                // Name choice right after SetMode: the provider's name, or else the localized
                // default title.
                ProgramName = !string.IsNullOrEmpty(DataProvider.ProgramName) ? DataProvider.ProgramName : AppResources.WIZARD_PROGRAM_EDIT_TITLE;
            }
            else
            {
                // Name choice on later shows, such as after returning from the day editor: first
                // the name Edit captured, if it has non-whitespace text, then the provider's name,
                // then the default title.
                ProgramName = (!string.IsNullOrEmpty(_localProgramName) && !string.IsNullOrWhiteSpace(_localProgramName)) ? _localProgramName : !string.IsNullOrEmpty(DataProvider.ProgramName) ? DataProvider.ProgramName : AppResources.WIZARD_PROGRAM_EDIT_TITLE;
            }
			
            if(Device.RuntimePlatform == "Android")
            {
                ThermostatPrograms?.Clear();
            }

            // The list is rebuilt on every show from the provider's current day items, and copy
            // mode and the confirmation flag start over.
            ThermostatPrograms      = GetPrograms();
            _confirmClicked         = false;
            ThermostatProgramsColor = Color.Transparent;
        }

        public ICommand ConfirmCommand { get; set; }
		public ICommand EditCommand    { get; set; }
		public ICommand CancelCommand  { get; set; }
		public ICommand CopyCommand    { get; set; }

		public EditProgramMode EditProgramMode { get; set; }

		private TimelineItemsDataProvider DataProvider { get; set; }

        public ObservableCollection<ProgramTimeline> ThermostatPrograms
        {
            get { return _thermostatPrograms; }
            set { _thermostatPrograms = value; OnPropertyChanged("ThermostatPrograms"); }
        }

		public ProgramTimeline SelectedThermostatProgram
		{
			get { return _selectedThermostatProgram; }
			set { _selectedThermostatProgram = value; OnPropertyChanged("SelectedThermostatProgram"); }
		}

		public bool OkCancelButtonsVisible
		{
			get { return _okCancelButtonsVisible; }
			set { _okCancelButtonsVisible = value; OnPropertyChanged("OkCancelButtonsVisible"); }
		}

		public String ProgramName
		{
			get { return _programName; }
			set { _programName = value; OnPropertyChanged("ProgramName"); }
		}

		public Color ThermostatProgramsColor
        {
            get { return _thermostatProgramsColor; }
            set { _thermostatProgramsColor = value; OnPropertyChanged("ThermostatProgramsColor"); }
        }

        public WizardSelectedProgramType ProgramType { get; set; }

		
		/// <summary>
		/// A daily program appears as a single "every day" row backed by Monday's items, with
		/// copy/paste hidden because there is no other row to paste into. Otherwise there are seven
		/// rows, Monday to Sunday, each backed by that day's items.
		/// </summary>
		private ObservableCollection<ProgramTimeline> GetPrograms()
		{
			if (DataProvider.IsDailyProgram)
			{
				var dailyList = new ObservableCollection<ProgramTimeline>
				{
					new ProgramTimeline
					{
						Title = AppResources.WIZZARD_EVERY_DAY_LABEL,
						Items = DataProvider.ItemsForDay(WeekDays.Monday),
						Day = WeekDays.Monday,
						IsCopyPasteVisible = false
					}
				};

				SetTemperatureFormat(dailyList);

				return dailyList;
			}
					
			var list =  new ObservableCollection<ProgramTimeline>
			{
				new ProgramTimeline
				{
					Title = AppResources.Monday,
					Items = DataProvider.ItemsForDay(WeekDays.Monday),
					Day = WeekDays.Monday
				},
				new ProgramTimeline
				{
					Title = AppResources.Tuesday,
					Items = DataProvider.ItemsForDay(WeekDays.Tuesday),
					Day = WeekDays.Tuesday
				},
				new ProgramTimeline
				{
					Title = AppResources.Wednesday,
					Items = DataProvider.ItemsForDay(WeekDays.Wednesday),
					Day = WeekDays.Wednesday
				},
				new ProgramTimeline
				{
					Title = AppResources.Thursday,
					Items = DataProvider.ItemsForDay(WeekDays.Thursday),
					Day = WeekDays.Thursday
				},
				new ProgramTimeline
				{
					Title = AppResources.Friday,
					Items = DataProvider.ItemsForDay(WeekDays.Friday),
					Day = WeekDays.Friday
				},
				new ProgramTimeline
				{
					Title = AppResources.Saturday,
					Items = DataProvider.ItemsForDay(WeekDays.Saturday),
					Day = WeekDays.Saturday
				},
				new ProgramTimeline
				{
					Title = AppResources.Sunday,
					Items = DataProvider.ItemsForDay(WeekDays.Sunday),
					Day = WeekDays.Sunday
				}
			};
			
			SetTemperatureFormat(list);

			return list;
		}

		/// <summary>
		/// Stamps the current unit onto every timeline item of every row, so all temperatures
		/// format the same way.
		/// </summary>
		private void SetTemperatureFormat(IEnumerable<ProgramTimeline> list)
		{
			var timelineItems = list.SelectMany(program => program.Items);
			
			foreach (var item in timelineItems)
			{
				item.IsCelsius = _isCelsius;
			}
		}

		/// <summary>
		/// Must run before the page is shown, because GetPrograms and the commands read the
		/// DataProvider chosen here. A newProfile of -1 selects the profile manager's current edit
		/// provider. Any other value, such as 3, loads the provider for profile index 3 with
		/// heatingMode passed through. Ok/Cancel buttons appear only in DeleteProfileMode.
		/// </summary>
		public void SetMode(EditProgramMode type, bool heatingMode, int newProfile = -1, string programNameParam = null, int gatewayID = 0, ProfileProgramTimeline program = null)
		{
			_gatewayID = gatewayID;
			EditProgramMode = type;
			_isOldData = true;
			if (program != null)
			{
				ProgramName = program.Title;
			}

			_newProfileIndex = newProfile;

            DataProvider = _newProfileIndex == -1 ? _profileManager?.EditProfileProvider : _profileManager?.GetDataProvider(_newProfileIndex, heatingMode);
            if (DataProvider != null)
            {
                DataProvider.UpdateTemperatureProgramType(heatingMode);
                OkCancelButtonsVisible = type == EditProgramMode.DeleteProfileMode;
                // A name passed by the caller takes priority over the provider's name. OnShowEvent
                // later sets ProgramName again using its own order of choice.
                ProgramName = programNameParam ?? DataProvider.ProgramName;
            }
        }

        protected override void OnDissapearing()
        {
            // Leaving in DeleteProfileMode without a confirmed save removes this profile. After a
            // Confirm, _confirmClicked keeps the saved one.
            if (EditProgramMode == EditProgramMode.DeleteProfileMode && !_confirmClicked)
            {
                _profileManager?.DeleteProfile(DataProvider.ProfileId);
            }

            // With this cleared, the next show prefers the name remembered by Edit.
            _isOldData = false;

            base.OnDissapearing();
        }

		private void Cancel()
		{
			IsOperationRunning = true;

            // In DeleteProfileMode, cancelling discards the profile before navigating back.
            if (EditProgramMode == EditProgramMode.DeleteProfileMode)
            {
                _profileManager?.DeleteProfile(DataProvider.ProfileId);
            }

            var currentView = Navigator.View<EditProgramViewModel>(this);
            currentView.OnFunctionResult(currentView.lcPagesType, enPageFunctionResult.Back, null);

            SetToFalseIsOperationRunning(OperationDelay);
		}

		async private Task OnConfirmCommand()
		{
			IsOperationRunning = true;

			var view = Navigator.View<EditProgramViewModel>(this);

            if (view != null)
            {
                // A transparent colour means normal mode, where the whole program is checked and
                // saved. Any other colour means copy mode, which the else branch handles.
                if (ThermostatProgramsColor == Color.Transparent)
                {
                    // Names must be 1 to 64 characters. An empty name shows the "required" message
                    // and a 65-character name shows the "too long" one, each displayed for 3000.
                    if (string.IsNullOrEmpty(ProgramName) || ProgramName.Length > 64)
                    {
                        view.ShowError(string.IsNullOrEmpty(ProgramName) ? AppResources.WIZARD_PROGRAMNAME_REQUIRED : ProgramName.Length > 64 ? AppResources.WIZARD_PROGRAMNAME_TOOLONG : string.Empty, string.Empty, 3000);
					}
                    else
					{
						await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);

						//Set to true because if Confirmed we don't want to remove the profile after it gets saved
						//this was causing error to happen when in the middle of making a new profile and then second was making
						//a copy of an existing profile and we eneded up calling deleteProfile that not suppose to happen
						_confirmClicked = true;

                        // The provider's name is updated before SaveAs, so the provider passed in
                        // the request below carries the new name.
                        DataProvider.ProgramName = ProgramName;

						DataProvider.SaveAs(ProgramName);

						var dictionay = new Dictionary<string, object>
                        {
                            {"TimelineItemsDataProvider", DataProvider},
                            { "GatewayId", cAppData.Instance.GatewayID}
                        };

						// The view receives the provider and the current gateway ID along with the
						// UpdatePrograms request.
						view.OnActRequest(view.lcPagesType, enPageRequestType.UpdatePrograms, dictionay);
					}
                }
                else
                {
                    DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.OpenDashboard, "DayCopy", "");
					
                    ThermostatProgramsColor = Color.Transparent;
					
                    // The source day is the first row whose copy button is still visible. First
                    // throws InvalidOperationException if no row has one.
                    var fromList = ThermostatPrograms.ToList().First(p => p.IsCopyVisible);
					
                    foreach (var item in ThermostatPrograms)
                    {
                        // Each checked row gets a separate list copy of the source items, stored
                        // through the provider. Every row then leaves copy mode with copy and edit
                        // shown again, and the program is saved.
                        item.Items = item.IsChecked ? DataProvider.ReplaceItemsForDay(item.Day, fromList.Items.ToList()) : item.Items;
                        item.IsChecked = false;
                        item.IsCopyVisible = true;
                        item.IsEditVisible = true;
                    }
					
                    DataProvider.SaveAs(ProgramName);
                }
            }

            SetToFalseIsOperationRunning(OperationDelay);
        }

		private void Edit()
		{
            DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.OpenDashboard, "EditDay", "");
            
			IsOperationRunning = true;

            var currentView = Navigator.View<EditProgramViewModel>(this);
            // Gives the day editor this page's provider and the selected row's day.
            // SelectedThermostatProgram must be non-null here.
            Bootstrapper.Instance.Container.Resolve<EditDayViewModel>()?.SetDataProvider(DataProvider, SelectedThermostatProgram.Day);
            currentView.OnFunctionResult(currentView.lcPagesType, enPageFunctionResult.Edit, null);
            // Remembered so the next OnShowEvent can restore a name that was typed but not yet
            // saved.
            _localProgramName = ProgramName;

            SetToFalseIsOperationRunning(OperationDelay);
        }
    }
}
