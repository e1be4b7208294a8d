/*
 * Runs the wizard page that creates a new thermostat program. Choosing daily or weekly, which
 * exclude each other, makes UpdatePrograms claim the first free profile slot once and fill it with
 * default Protection-preset programs. It then lists the rows from the profile manager's edit
 * provider. Confirm saves the name and daily flag and asks the view to update programs. In copy
 * mode, marked by a non-transparent ThermostatProgramsColor, Confirm instead copies one row's
 * items onto the checked rows. Cancel and back delete the claimed profile, and ResetView returns
 * the page to its unchosen state.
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
	public class NewProgramsViewModel : WizardViewModelBase
	{
		private ProgramTimeline _selectedThermostatProgram;
		private ObservableCollection<ProgramTimeline> _thermostatPrograms;
		private Color _thermostatProgramsColor;
		/// <summary>
		/// True once a profile slot has been claimed for this page. It stops a second slot from
		/// being claimed and tells Cancel and back to delete EditProfileId.
		/// </summary>
		private bool _createdNewProgram;
		private bool _isDaily;
		private bool _isWeekly;
		private ProfileManager _profileManager;
		private const String Class = "NewProgramsViewModel";
		private String _programName;

		private readonly cCheckConnectivity _checkConnectivity;
		private readonly IConnectionService _connectionService;
		private bool _isCelsius = true;

		public TemperatureProgramType TemperatureProgramType { get; set; } = TemperatureProgramType.Heating;

		public  NewProgramsViewModel(INavigator navigator) : base()
		{
			Navigator = navigator;
			_checkConnectivity = DependencyService.Get<cCheckConnectivity>();
			_connectionService = DependencyService.Get<IConnectionService>();

			ConfirmCommand = new Command(async () => { await OnConfirmCommand(); }, () => { return !IsOperationRunning; });
            CancelCommand  = new Command(Cancel, () => { return !IsOperationRunning; });
            EditCommand    = new Command(Edit, () => { return !IsOperationRunning; });
            CopyCommand    = new Command(Copy);
            ProgramName    = AppResources.WIZARD_PROGRAM_EDIT_TITLE;
		}

		protected override void OnShowEvent()
		{
			base.OnShowEvent();
			
			var currentView = Navigator.View<NewProgramsViewModel>(this);
			
			(currentView as NewProgramsView)?.SetlblOpe(String.Empty, String.Empty);

			var provider = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);

			_isCelsius = provider.IsCelsius;

			// Resolved on every show, before UpdatePrograms needs it.
			_profileManager = Bootstrapper.Instance.Container.Resolve<ProfileManager>();

			UpdatePrograms();

			ThermostatProgramsColor = Color.Transparent;

			OnPropertyChanged("ProgramName");
		}

		public ICommand ConfirmCommand   { get; set; }
		public ICommand EditCommand      { get; set; }
		public ICommand CopyCommand      { get; set; }
		public ICommand CancelCommand    { get; set; }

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

		public bool CreatedNewProgram
		{
			get { return _createdNewProgram; }
			set { _createdNewProgram = value; OnPropertyChanged("CreatedNewProgram"); }
		}

		public bool IsDaily
		{
			get { return _isDaily; }
			set
			{
				// _isDaily is set before IsWeekly is cleared, so the nested IsWeekly setter's
				// UpdatePrograms already sees the daily choice. Setting IsDaily to true therefore
				// runs UpdatePrograms twice, once nested and once below.
				_isDaily = value; if (_isDaily)
				{
					IsWeekly = false;
				}
				OnPropertyChanged("IsDaily");
				UpdatePrograms();
			}
		}

		public bool IsWeekly
		{
			get { return _isWeekly; }
			set
			{
				_isWeekly = value; if (_isWeekly)
				{
					IsDaily = false;
				}
				OnPropertyChanged("IsWeekly");
				UpdatePrograms();
			}
		}

		public String ProgramName
		{
			get { return _programName; }
			set { _programName = value; OnPropertyChanged("ProgramName"); }
		}

		public Color ThermostatProgramsColor
		{
			get { return _thermostatProgramsColor; }
			set { _thermostatProgramsColor = value; OnPropertyChanged("ThermostatProgramsColor"); OnPropertyChanged("ButtonImage"); }
		}

		public WizardSelectedProgramType ProgramType { get; set; }

		/// <summary>
		/// Has three outcomes. If neither type is chosen, the list is empty. Otherwise the first
		/// call claims a slot (for example, index 2 becomes EditProfileId) and fills it with
		/// defaults, and the daily or weekly rows are then built from the edit provider. If no slot
		/// is free (a negative index), an error appears, the claim is undone and the previous list
		/// stays.
		/// </summary>
		private void UpdatePrograms()
		{
			if (!_isDaily && !_isWeekly)
			{
				var temp = new ObservableCollection<ProgramTimeline>();

				ThermostatPrograms = temp;

				SetTempFormatOnTimelineItems();

				return;
			}

			if (!_createdNewProgram)
			{
				// Set before the slot lookup and reset on failure, so later calls skip claiming
				// while a slot is held.
				CreatedNewProgram = true;

				var currentView = Navigator.View<NewProgramsViewModel>(this);
				
				int newProfile = _profileManager.GetFirstAvailableProfileIndex();

				if (newProfile >= 0)
				{
					_profileManager.EditProfileId = newProfile;

					// The heating flag comes from WizardSharedData.TemperatureProgramType, not
					// from this view model's own TemperatureProgramType property.
					_profileManager.EditProfileProvider.CreateDefaultDailyPrograms(TemperaturePresetType.Protection, WizardSharedData.TemperatureProgramType == TemperatureProgramType.Heating);
                    // Set only when the slot is claimed. Switching type later keeps the same
                    // profile, so Edit and SaveAs pass the current IsDaily again.
                    _profileManager.EditProfileProvider.IsDailyProgram = _isDaily;
                    _profileManager.EditProfileProvider.ProgramName = ProgramName;
				}
				else
				{
					currentView.ShowError(AppResources.WIZARD_ADD_PROGRAMS_COUNT_ERROR, 3000);

					CreatedNewProgram = false;

					return;
				}
			}

			// Any copy mode in progress is ended on the current rows before they are replaced.
			ResetListView();

			if (_isDaily)
			{
				ThermostatPrograms = GetDailyPrograms();
			}
			else if (_isWeekly)
			{
				ThermostatPrograms = GetPrograms();
			}

			SetTempFormatOnTimelineItems();
		}
		
		/// <summary>
		/// Acts only when the colour is non-transparent: it clears the checks and shows the copy
		/// and edit buttons again on every current row.
		/// </summary>
		private void ResetListView()
		{
			if (ThermostatProgramsColor != Color.Transparent)
			{
				ThermostatProgramsColor = Color.Transparent;
				foreach (var item in ThermostatPrograms)
				{
					item.IsChecked = false;
					item.IsCopyVisible = true;
					item.IsEditVisible = true;
				}
			}
		}

		/// <summary>
		/// A single "every day" row backed by Monday's items, with copy/paste hidden.
		/// </summary>
		private ObservableCollection<ProgramTimeline> GetDailyPrograms()
		{
			return new ObservableCollection<ProgramTimeline>
			{
				new ProgramTimeline
				{
					Title = AppResources.WIZZARD_EVERY_DAY_LABEL,
					Items = _profileManager.EditProfileProvider.ItemsForDay(WeekDays.Monday),
					Day = WeekDays.Monday,
					IsCopyPasteVisible = false
				}
			};
		}

		/// <summary>
		/// Seven rows, Monday to Sunday. Only Monday sets IsCopyPasteVisible explicitly, and the
		/// rest keep ProgramTimeline's default.
		/// </summary>
		private ObservableCollection<ProgramTimeline> GetPrograms()
		{
			return new ObservableCollection<ProgramTimeline>
			{
				new ProgramTimeline
				{
					Title = AppResources.Monday,
					Items = _profileManager.EditProfileProvider.ItemsForDay(WeekDays.Monday),
					Day = WeekDays.Monday,
                    IsCopyPasteVisible = true
				},
				new ProgramTimeline
				{
					Title = AppResources.Tuesday,
					Items = _profileManager.EditProfileProvider.ItemsForDay(WeekDays.Tuesday),
					Day = WeekDays.Tuesday
				},
				new ProgramTimeline
				{
					Title = AppResources.Wednesday,
					Items = _profileManager.EditProfileProvider.ItemsForDay(WeekDays.Wednesday),
					Day = WeekDays.Wednesday
				},
				new ProgramTimeline
				{
					Title = AppResources.Thursday,
					Items = _profileManager.EditProfileProvider.ItemsForDay(WeekDays.Thursday),
					Day = WeekDays.Thursday
				},
				new ProgramTimeline
				{
					Title = AppResources.Friday,
					Items = _profileManager.EditProfileProvider.ItemsForDay(WeekDays.Friday),
					Day = WeekDays.Friday
				},
				new ProgramTimeline
				{
					Title = AppResources.Saturday,
					Items = _profileManager.EditProfileProvider.ItemsForDay(WeekDays.Saturday),
					Day = WeekDays.Saturday
				},
				new ProgramTimeline
				{
					Title = AppResources.Sunday,
					Items = _profileManager.EditProfileProvider.ItemsForDay(WeekDays.Sunday),
					Day = WeekDays.Sunday
				}
			};
		}
		
		/// <summary>
		/// Backing fields are written directly so the IsDaily and IsWeekly setters don't trigger
		/// extra UpdatePrograms calls, and the final call yields an empty list. The claimed profile
		/// is not deleted here. Clearing CreatedNewProgram lets the next choice claim a slot again.
		/// </summary>
		public void ResetView()
		{
			ProgramName = AppResources.WIZARD_PROGRAM_EDIT_TITLE;
			CreatedNewProgram = false;
			_isDaily = false;
			_isWeekly = false;
			OnPropertyChanged("IsDaily");
			OnPropertyChanged("IsWeekly");
			UpdatePrograms();
		}

		private void Cancel()
		{
			IsOperationRunning = true;

			// In copy mode, Cancel only ends copy mode. Outside it, Cancel deletes any claimed
			// profile and navigates back.
			if (ThermostatProgramsColor != Color.Transparent)
			{
				ResetListView();
			}
			else
			{
                if (_createdNewProgram)
                {
                    _profileManager.DeleteProfile(_profileManager.EditProfileId);
                }

				var currentView = Navigator.View<NewProgramsViewModel>(this);
				currentView.OnFunctionResult(currentView.lcPagesType, enPageFunctionResult.Back, null);
			}

			SetToFalseIsOperationRunning(OperationDelay);
		}

		async private Task OnConfirmCommand()
		{
			IsOperationRunning = true;

			var view = Navigator.View<NewProgramsViewModel>(this);

			if (view != null)
			{
				if (ThermostatProgramsColor == Color.Transparent)
				{
					// The spinner starts before validation, so a rejected name must stop it
					// explicitly.
					await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);

					// Rejects a name that is null, empty or only whitespace.
					if (string.IsNullOrEmpty(ProgramName) || string.IsNullOrWhiteSpace(ProgramName))
					{
						view.ShowError(AppResources.WIZARD_PROGRAMNAME_REQUIRED, string.Empty, 3000);

						await view.StopSpinningOperationAsync();
					}
					else
					{
						var dataProvider = _profileManager.EditProfileProvider;
						// SaveAs receives the current daily choice along with the name.
						dataProvider.SaveAs(ProgramName, IsDaily);

						var dictionay = new Dictionary<string, object>
                        {
                            {"TimelineItemsDataProvider", dataProvider},
                            { "GatewayId", cAppData.Instance.GatewayID}
                        };

						view.OnActRequest(view.lcPagesType, enPageRequestType.UpdatePrograms, dictionay);
					}
				}
				else
				{
					ThermostatProgramsColor = Color.Transparent;

					// The source is the first row with a visible copy button, and First throws
					// InvalidOperationException if none has one. Checked rows get a separate list
					// copy of its items through the provider. Every row then returns to normal
					// buttons, and the program is saved.
					var fromList = ThermostatPrograms.ToList().First(p => p.IsCopyVisible);
                    
					foreach (var item in ThermostatPrograms)
					{
						if (item.IsChecked)
						{
							item.Items = _profileManager.EditProfileProvider.ReplaceItemsForDay(item.Day, fromList.Items.ToList());
						}

						item.IsChecked = false;
						item.IsCopyVisible = true;
						item.IsEditVisible = true;
					}
                    DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.OpenDashboard, "Manual", "");
					_profileManager.EditProfileProvider.SaveAs(ProgramName, IsDaily);
				}
			}

			SetToFalseIsOperationRunning(OperationDelay);
		}

		private void Edit()
		{
			IsOperationRunning = true;

			var currentView = Navigator.View<NewProgramsViewModel>(this);

			var editDayViewModel = Bootstrapper.Instance.Container.Resolve<EditDayViewModel>();

			// The current daily/weekly choice is pushed to the provider before the day editor
			// receives it, because the value set at claim time may be out of date.
			_profileManager.EditProfileProvider.IsDailyProgram = IsDaily;

			// SelectedThermostatProgram must be non-null here.
			editDayViewModel.SetDataProvider(_profileManager.EditProfileProvider, SelectedThermostatProgram.Day);

			currentView.OnFunctionResult(currentView.lcPagesType, enPageFunctionResult.Edit, null);

			SetToFalseIsOperationRunning(OperationDelay);
		}

		private void Copy()
		{
		}

		/// <summary>
		/// Back deletes the claimed profile, just as Cancel does, then returns the base result.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			if (_createdNewProgram)
			{
				_profileManager.DeleteProfile(_profileManager.EditProfileId);
			}

			return base.OnBackButtonPressed();
		}
		
		/// <summary>
		/// Called after each list rebuild. It stamps the plant's unit onto every item of every row
		/// so temperatures format the same way.
		/// </summary>
		public void SetTempFormatOnTimelineItems()
		{
			foreach (var progr in ThermostatPrograms)
			{
				foreach (var item in progr.Items)
				{
					item.IsCelsius = _isCelsius;
				}	
			}
		}
	}
}
