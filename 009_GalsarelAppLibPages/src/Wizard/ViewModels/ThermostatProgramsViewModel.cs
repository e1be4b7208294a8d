/*
 * Lists each gateway's thermostat as an expandable item and lets the user view, add, edit, delete
 * and pick the temperature programs stored for it. On show it starts connections for the current
 * plant's gateways, builds the item list from the connection service, subscribes to messages and
 * hooks gateway connect/disconnect events. Expanding an item stores it in SelectedThermostat and
 * its connection in _gatewayConnection, then loads profiles straight from files over MQTT, or over
 * the local link after first requesting each profile file. The edit, delete, select and settings
 * commands act on that stored connection, so an item must have been expanded first. Each command
 * sets IsOperationRunning, which disables every command until it is cleared after a delay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Service.Helpers;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.XmlStoreData;
using Xamarin.Forms;
using static Galsarel.App.Common.Thermostat.Constants;

namespace Galsarel.App.LibPages.Wizard.ViewModels
{
	public class ThermostatProgramsViewModel : WizardViewModelBase
	{
		#region  Fields

		/// <summary>
		/// Backing list for Thermostats; PresentProfiles walks this field directly when it
		/// collapses the non-selected items.
		/// </summary>
		ObservableCollection<ThermostatProgramsItem> _thermostats;
		readonly ProfileManager _profileManager;
		readonly CheckConnectivity.cCheckConnectivity _checkConnectivity;
		readonly IConnectionService _connectionService;
		/// <summary>
		/// Assigned only in OnExpandThermostat, so it stays null until an item has been expanded;
		/// later commands reuse whichever gateway was expanded last.
		/// </summary>
		GatewayConnection _gatewayConnection;
		/// <summary>
		/// Profile id that was active before the latest select attempt, kept so a failed selection
		/// can be rolled back and other ticks cleared.
		/// </summary>
		int _lastSelectedProfileIndex;

		bool _canSelectProgram;
		string errorText = string.Empty;
		/// <summary>
		/// Derived from the thermostat configuration file in PresentProfiles and copied onto every
		/// timeline item of the selected thermostat.
		/// </summary>
		bool isCelsius = true;
		#endregion

		public ThermostatProgramsViewModel(INavigator navigator)
		{
			Navigator = navigator;
			_checkConnectivity = DependencyService.Get<CheckConnectivity.cCheckConnectivity>();
			_connectionService = DependencyService.Get<IConnectionService>();
			// Every command's can-execute check is !IsOperationRunning, so one running operation
			// blocks all the others.
			AddProgramCommand = new Command(() => AddProgram(), () => !IsOperationRunning);

			ProgramSettingsCommand = new Command(ProgramSettings, () => !IsOperationRunning);
			DeleteCommand = new Command<object>(async (p) => await DeleteProgram(p), (obj) => !IsOperationRunning);
			EditCommand = new Command<object>(EditProgram, (obj) => !IsOperationRunning);
			SelectCommand = new Command(() => SelectProgram(), () => !IsOperationRunning);
			ExpandThermostatCommand = new Command<object>((p) => OnExpandThermostat(p), (obj) => !IsOperationRunning);
			GetThermostatsCommand = new Command(() => GetThermostats(), () => !IsOperationRunning);
			_profileManager = Bootstrapper.Instance.Container.Resolve<ProfileManager>();
		}

		protected override async void OnShowEvent()
		{
			base.OnShowEvent();
			IsOperationRunning = false;
			ErrorText = string.Empty;
			// Starts connections for the gateways of the plant whose ID equals the current
			// PlantID.
			_connectionService.StartConnection(cAppData.Instance.PlantGatewaysInfo.FirstOrDefault
			                                   (plant => plant.ID == cAppData.Instance.PlantID).Gateways, false);

			// The list is built on a worker thread and awaited, so the items exist before the
			// messages and gateway events below can touch them.
			await Task.Run(() => GetThermostats());

			var deselectThermostatMessage = CommunicationMessage.DeselectThermostat.ToString();
			// The subscriptions are replaced on every show, so only one of each is active.
			MessagingCenter.Unsubscribe<string>(this, deselectThermostatMessage);
			MessagingCenter.Subscribe<string>(this, deselectThermostatMessage, (str) => DeselectThermostatProfile());

			var newProfilesCreated = CommunicationMessage.ProfilesUpdated.ToString();
			MessagingCenter.Unsubscribe<string>(this, newProfilesCreated);
			// ProfilesUpdated reloads the open thermostat's profiles through whichever link its
			// stored connection has, MQTT taking precedence over local.
			MessagingCenter.Subscribe<string>(this, newProfilesCreated, (str) =>
			{
				if (_gatewayConnection.MQTTConnection)
					PresentProfiles(_gatewayConnection.Gateway);
				else if (_gatewayConnection.LocalConnection)
					RetrieveProfilesLocally();
			});

			// Added on each show and removed in OnDissapearing, so one show/disappear pair leaves
			// no extra handlers.
			_connectionService.ConnectedGateway += OnConnectedGateway;
			_connectionService.DisconnectedGateway += OnDisconnectedGateway;

			MessagingCenter.Send(nameof(ThermostatProgramsViewModel), CommunicationMessage.EnableSleepMode.ToString());
		}

		/// <summary>
		/// Only the gateway events are detached here; the MessagingCenter subscriptions stay until
		/// the next show replaces them.
		/// </summary>
		protected override void OnDissapearing()
		{
			base.OnDissapearing();
			_connectionService.ConnectedGateway -= OnConnectedGateway;
			_connectionService.DisconnectedGateway -= OnDisconnectedGateway;
		}

		#region  Commands
		public ICommand GetThermostatsCommand { get; set; }
		public ICommand ExpandThermostatCommand { get; set; }
		public ICommand AddProgramCommand { get; set; }
		public ICommand ProgramSettingsCommand { get; set; }
		public ICommand DeleteCommand { get; set; }
		public ICommand EditCommand { get; set; }
		public ICommand SelectCommand { get; set; }
		#endregion

		#region Public Properties
		/// <summary>
		/// Item that was expanded last; null until the first expand.
		/// </summary>
		ThermostatProgramsItem SelectedThermostat { get; set; }


		public bool CanSelectProgram
		{
			get { return _canSelectProgram; }
			set { SetProperty(ref _canSelectProgram, value, "CanSelectProgram"); }
		}

		public string ErrorText
		{
			get { return errorText; }
			set
			{
				errorText = value;
				OnPropertyChanged("ErrorText");
			}
		}

		public ObservableCollection<ThermostatProgramsItem> Thermostats
		{
			get { return _thermostats; }
			set
			{
				_thermostats = value;
				OnPropertyChanged("Thermostats");
			}
		}
		#endregion

		#region Public Members

		/// <summary>
		/// Toggles an item. A connected, collapsed item becomes SelectedThermostat and loads its
		/// profiles; an already expanded one collapses SelectedThermostat. A null, non-item or
		/// disconnected argument only cycles the busy flag.
		/// </summary>
		public void OnExpandThermostat(object param)
		{
			IsOperationRunning = true;
			var thermProgramsItem = param as ThermostatProgramsItem;
			if (thermProgramsItem != null && thermProgramsItem.IsConnected)
			{
				if (!thermProgramsItem.IsExpanded)
				{
					SelectedThermostat = thermProgramsItem;
					// Records the gateway in the shared app data, alongside the connection kept in
					// this view model.
					cAppData.Instance.GatewayID = thermProgramsItem.GatewayID;
					_gatewayConnection = _connectionService.GetGatewayConnection(thermProgramsItem.GatewayID);
					var view = Navigator.View<ThermostatProgramsViewModel>(this);
					// With no connection object nothing is loaded; with a connection but neither
					// link up, an alert is shown on the main thread.
					if (_gatewayConnection != null)
						if (_gatewayConnection.MQTTConnection)
							PresentProfiles(_gatewayConnection.Gateway);
						else if (_gatewayConnection.LocalConnection)
							RetrieveProfilesLocally();
						else
							Device.BeginInvokeOnMainThread(() => ((Page)view).DisplayAlert(string.Empty,
							                                                       AppResources.NO_DEVICE_CONNECTION,
							                                                       AppResources.OK));
				}
				else
				{
					if (SelectedThermostat != null)
						SelectedThermostat.IsExpanded = false;
				}
			}
			// The busy flag clears only after OperationDelay, not when loading ends.
			SetToFalseIsOperationRunning(OperationDelay);
		}

		#endregion


		#region Implementation

		/// <summary>
		/// Rebuilds the list with one collapsed, empty item per connection that has a Gateway; an
		/// empty gateway name shows NO_CONNECTION, and an item counts as connected if either link
		/// is up.
		/// </summary>
		void GetThermostats()
		{
			var connectedThermostats = new ObservableCollection<ThermostatProgramsItem>();
			foreach (var gwConn in _connectionService.GatewayConnections.Values)
			{
				if (gwConn.Gateway != null)
				{
					var tpv = new ThermostatProgramsItem
					{
						Header = string.IsNullOrEmpty(gwConn.Gateway.Name) ? AppResources.NO_CONNECTION : gwConn.Gateway.Name,
						GatewayID = gwConn.Gateway.ID,
						IsConnected = gwConn.LocalConnection || gwConn.MQTTConnection,
						IsExpanded = false,
						CanAddProfile = false,
						ThermostatPrograms = new ObservableCollection<ProfileProgramTimeline>()
					};
					connectedThermostats.Add(tpv);
				}
			}
			Thermostats = connectedThermostats;
			// A single thermostat is expanded at once. Otherwise the previous selection is matched
			// by gateway ID in the new list, e.g. previous gateway 7 among new items 3 and 7
			// re-expands the new item 7; with no match it becomes null and nothing expands.
			if (Thermostats.Count == 1)
				OnExpandThermostat(Thermostats.First());
			else if (SelectedThermostat != null)
			{
				// FirstOrDefault finishes before the assignment, so the lambda still reads the old
				// item's GatewayID.
				SelectedThermostat = Thermostats.FirstOrDefault(t => t.GatewayID == SelectedThermostat.GatewayID);
				OnExpandThermostat(SelectedThermostat);
			}
		}

		/// <summary>
		/// Hands the stored gateway to ResetTemperatureViewModel, then asks the view to move to the
		/// temperature page; requires an expanded gateway.
		/// </summary>
		void ProgramSettings()
		{
			IsOperationRunning = true;
			Bootstrapper.Instance.Container.Resolve<ResetTemperatureViewModel>().SetData(_gatewayConnection.Gateway);
			var view = Navigator.View<ThermostatProgramsViewModel>(this);
			view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.BasePageResultTemperatureBit, null);
			SetToFalseIsOperationRunning(OperationDelay);
		}

		void AddProgram()
		{
			IsOperationRunning = true;
			var view = Navigator.View<ThermostatProgramsViewModel>(this);

			// A negative index means no free profile slot: the error shows for 1000 ms and the
			// busy flag stays on 1500 ms longer.
			if (Bootstrapper.Instance.Container.Resolve<ProfileManager>().GetFirstAvailableProfileIndex() < 0)
			{
				view.ShowError(AppResources.WIZARD_ADD_PROGRAMS_COUNT_ERROR, 1000);
				SetToFalseIsOperationRunning(OperationDelay + 1500);
				return;
			}

			// Only a Cooling function gives a cooling program; any other function is treated as
			// heating.
			WizardSharedData.TemperatureProgramType =
				(cAppData.Instance.GetSelectedThermostatFunction() ==
				 enFunction.Cooling
					 ? TemperatureProgramType.Cooling
					 : TemperatureProgramType.Heating);

			Bootstrapper.Instance.Container.Resolve<NewProgramsViewModel>().ResetView();
			view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.BasePageResultAddProgramMirror, null);
			SetToFalseIsOperationRunning(OperationDelay + 1500);
		}

		/// <summary>
		/// The context is cast directly, so any non-null value must be a ProfileProgramTimeline.
		/// </summary>
		void EditProgram(object context)
		{
			IsOperationRunning = true;
			if (context != null)
			{
				var profileProgramTimeline = (ProfileProgramTimeline)context;

				var function = cAppData.Instance.GetSelectedThermostatFunction();
				// Here only a Heating function gives a heating program; any other function is
				// treated as cooling.
				WizardSharedData.TemperatureProgramType =
					(function == enFunction.Heating
						 ? TemperatureProgramType.Heating
						 : TemperatureProgramType.Cooling);

				// The edit id is set before LoadDataFromFiles so the edit provider loads that
				// profile's data for the chosen type.
				_profileManager.EditProfileId = profileProgramTimeline.ProfileIndex;
				_profileManager.EditProfileProvider.LoadDataFromFiles(
					WizardSharedData.TemperatureProgramType == TemperatureProgramType.Heating);

				// Sets the edit page to BackMode with the gateway ID and timeline, then the view
				// opens the edit page.
				Bootstrapper.Instance.Container.Resolve<EditProgramViewModel>().SetMode(EditProgramMode.BackMode,
					WizardSharedData.TemperatureProgramType ==
					TemperatureProgramType.Heating, -1, null, _gatewayConnection.Gateway.ID, profileProgramTimeline);

				var view = Navigator.View<ThermostatProgramsViewModel>(this);
				view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.BasePageResultEditProgramMirror, null);
			}
			SetToFalseIsOperationRunning(OperationDelay);
		}

		/// <summary>
		/// Applies the ticked program as the active one. Without a link it shows an alert and
		/// restores the earlier selection.
		/// </summary>
		void SelectProgram()
		{
			IsOperationRunning = true;
			if (SelectedThermostat != null && _gatewayConnection != null)
			{
				// Saved before anything changes so the no-connection path can tick this profile
				// again.
				_lastSelectedProfileIndex = _profileManager.SelectedUserProfileId;

				if (_gatewayConnection.MQTTConnection || _gatewayConnection.LocalConnection)
				{
					var prog = SelectedThermostat.ThermostatPrograms?.FirstOrDefault(p => p.IsSelected);
					if (prog != null)
					{
						_profileManager.SelectedUserProfileId = prog.ProfileIndex;
						// The new program number is sent to the gateway through the view; the
						// gateway's answer is not checked here.
						UpdateProgramNumber(SelectedThermostat.GatewayID, _profileManager.SelectedUserProfileId);
					}
				}
				else
				{
					((Page)Navigator.View<ThermostatProgramsViewModel>(this)).DisplayAlert(string.Empty,
						AppResources.NO_DEVICE_CONNECTION, AppResources.OK);
					// Rollback: re-tick the earlier program, then DeselectThermostatProfile clears
					// the first other program still ticked.
					ProfileProgramTimeline lastSelectedProgram = SelectedThermostat.ThermostatPrograms.FirstOrDefault(p =>
						p.ProfileIndex == _lastSelectedProfileIndex);
					if (lastSelectedProgram != null)
					{
						SelectedThermostat.SelectedThermostatProfile = lastSelectedProgram;
						SelectedThermostat.SelectedThermostatProfile.IsSelected = true;
						DeselectThermostatProfile();
					}
				}
			}
			SetToFalseIsOperationRunning(OperationDelay);
		}

		/// <summary>
		/// Erases a profile on the gateway by sending ERASE as the file content, then reloads the
		/// list on success or shows the localized reason for the error code.
		/// </summary>
		async Task DeleteProgram(object context)
		{
			IsOperationRunning = true;
			var currentProfile = context as ProfileProgramTimeline;
			if (currentProfile != null && _gatewayConnection != null)
			{
				var view = Navigator.View<ThermostatProgramsViewModel>(this);
				if (_gatewayConnection.MQTTConnection || _gatewayConnection.LocalConnection)
				{
					view.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);
					var number = currentProfile.ProfileIndex.ToString();
					var toEditData = new Dictionary<string, object>();
					toEditData.Add(cGlobalConst.lccProgramNumber, currentProfile.ProfileIndex.ToString());
					toEditData.Add("GatewayId", _gatewayConnection.Gateway.ID);
					// For ProfileIndex 3 this gives "03", so the topic is device_profile/03/set
					// and the file is device_program_profile_3.xml.
					var thermostat_relative_url = number.PadLeft(2, '0').PadLeft(2, '0');
					var thermostat_file_name = $"device_program_profile_{number}.xml";
					var thermostat_object = new Dictionary<string, string>
					{
						{ "thermostat_file_content", "ERASE" },
						{"thermostat_file_name", thermostat_file_name}
					};

					int number_ = -1;
					// Parsing "03" yields 3, passed as the numeric profile argument.
					Int32.TryParse(thermostat_relative_url, out number_);
					await _connectionService.SendMessageToGateway(_gatewayConnection.Gateway.ID, false,
						$"device_profile/{thermostat_relative_url}/set",
					                                              enCommandContent.EraseProfile,
					                                              GatewayInteractionStatus.EraseProfileSetRequestSent,
					                                              thermostat_object, number_, () =>
					{
						// After a successful erase, profiles are reloaded by the link the stored
						// connection currently has.
						if (_gatewayConnection.MQTTConnection)
							PresentProfiles(_gatewayConnection.Gateway);
						else if (_gatewayConnection.LocalConnection)
							RetrieveProfilesLocally();
					}, (errorCode) =>
					{
						view.StopSpinningOperation();
						view.ShowError(AppResources.ResourceManager.GetString(
							Constants.nackDescriFromCode(errorCode).ToString()), 2000);
					});
				}
				else
					await ((Page)view).DisplayAlert(string.Empty, AppResources.NO_DEVICE_CONNECTION, AppResources.OK);
			}
			SetToFalseIsOperationRunning(OperationDelay);
		}

		/// <summary>
		/// Fills the selected thermostat with the gateway's programs. It marks the program matching
		/// the gateway's current program number and applies the gateway's temperature format. The
		/// spinner is stopped even when Status is null.
		/// </summary>
		void PresentProfiles(GWsInfo gateway)
		{
			var view = Navigator.View<ThermostatProgramsViewModel>(this);
			if (gateway != null && gateway.Status != null)
			{
				// Nothing is presented until the gateway Status is known. The program type is set
				// before the profile load so the load uses this gateway's function.
				WizardSharedData.TemperatureProgramType =
					(gateway.Status.Function == enFunction.Heating
						 ? TemperatureProgramType.Heating
						 : TemperatureProgramType.Cooling);

				if (gateway.Status != null)
				{
					// The gateway's current program number becomes the selected profile, and the
					// provider loads files for the program type just set.
					_profileManager.SelectedUserProfileId = gateway.Status.Program_number;
					_profileManager.SelectedUserProfileProvider.LoadDataFromFiles(
						WizardSharedData.TemperatureProgramType == TemperatureProgramType.Heating);
				}

				// Monday's timelines are what the list shows for each program.
				var transformedList =
					_profileManager.ProfileProgramsForDay(WeekDays.Monday, gateway.Status
					                                                               .Function ==
					                                                       enFunction.Heating);
				// With no stored programs, the list holds only the default system profile,
				// retitled DEFAULT_NAME_PROGRAM, or stays empty if there is none.
				if (transformedList.Count == 0)
				{
					transformedList = new ObservableCollection<ProfileProgramTimeline>();
					var defaultProfile =
						_profileManager.GetDefaultSystemProfile(gateway.Status.Function ==
						                                        enFunction.Heating);
					if (defaultProfile != null)
					{
						defaultProfile.Title = AppResources.DEFAULT_NAME_PROGRAM;
						transformedList.Add(defaultProfile);
					}
				}
				if (Thermostats.Count > 0 && SelectedThermostat != null)
				{
					SelectedThermostat.CanAddProfile = true;
					SelectedThermostat.ThermostatPrograms = transformedList;
					// Only SelectedThermostat stays expanded.
					foreach (ThermostatProgramsItem item in _thermostats)
						item.IsExpanded = item == SelectedThermostat;

					// An existing tick is kept; otherwise the program whose index equals the
					// gateway's program number is ticked.
					if (SelectedThermostat.ThermostatPrograms.Count > 0)
						if (!SelectedThermostat.ThermostatPrograms.Any(p => p.IsSelected))
						{
							var selectedProgram = SelectedThermostat.ThermostatPrograms.FirstOrDefault(p =>
								p.ProfileIndex == _profileManager.SelectedUserProfileId);
							if (selectedProgram != null)
							{
								SelectedThermostat.SelectedThermostatProfile = selectedProgram;
								SelectedThermostat.SelectedThermostatProfile.IsSelected = true;
							}
						}

					var configurationFile = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User,
					                                                            gateway.PlantID, gateway.ID);
					// Only the exact string "CELSIUS" counts as Celsius; any other value gives
					// false.
					isCelsius = configurationFile.Temperature_format == "CELSIUS";
					if (SelectedThermostat.ThermostatPrograms != null)
					{
						foreach (ProfileProgramTimeline profileTimeline in SelectedThermostat.ThermostatPrograms)
						{
							foreach (TimelineItem item in profileTimeline.Items)
								item.IsCelsius = isCelsius;
						}
					}
				}
			}

		view.StopSpinningOperation();
		}

		/// <summary>
		/// Asks the gateway over the local link for each profile file on a worker thread, then
		/// shows an error or presents the profiles.
		/// </summary>
		void RetrieveProfilesLocally()
		{
			var profileNotRetrieved = false;
			var view = Navigator.View<ThermostatProgramsViewModel>(this);
			view.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);
			Task.Run(async () =>
			{
				// counter runs from 0 to 10 inclusive, so eleven files
				// device_program_profile_0.xml to device_program_profile_10.xml are requested,
				// each awaited in turn.
				for (int counter = 0; counter <= 10; counter++)
				{
					await _connectionService.SendMessageToGateway(_gatewayConnection.Gateway.ID, true, null,
					                                              enCommandContent.ShowProfile, GatewayInteractionStatus.ShowProfileRequestSent,
					                                              new Dictionary<string, string> { { "FileName", $"device_program_profile_{counter}.xml" } },
					                                              -1, () =>
					{
					}, (errorCode) =>
					{
						// One failed request is enough to report the whole load as failed, though
						// the loop still asks for the rest.
						profileNotRetrieved = true;
					});
				}
				if (profileNotRetrieved)
				{
					view.ShowError(AppResources.PROFILES_NOT_RETRIEVED, 2000);
					view.StopSpinningOperation();
				}
				else
					PresentProfiles(_gatewayConnection.Gateway);

				view.StopSpinningOperation();
			});
		}

		/// <summary>
		/// Builds the gateway ID and new program_number, as a string, and asks the view to send
		/// them to the gateway.
		/// </summary>
		void UpdateProgramNumber(int gatewayID, int newIndex)
		{
			var toEdit = new Dictionary<string, object>
				{
					{ "GatewayId", gatewayID },
					{ "program_number", newIndex.ToString()}
				};
			var view = Navigator.View<ThermostatProgramsViewModel>(this);
			view.OnActRequest(view.lcPagesType, enPageRequestType.BasePageRequestActSendMessageToGatewayBit,
			                            toEdit);
		}

		/// <summary>
		/// Back always goes to the plant choice page through the side menu; returning true stops
		/// the default back navigation.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(),
			                                           enPagesType.PlantChoose);
			return true;
		}

		/// <summary>
		/// Clears only the first ticked program whose index differs from _lastSelectedProfileIndex;
		/// SelectedThermostat must not be null.
		/// </summary>
		void DeselectThermostatProfile()
		{
			ProfileProgramTimeline profileSelected = SelectedThermostat.ThermostatPrograms.FirstOrDefault(p =>
					p.IsSelected && p.ProfileIndex != _lastSelectedProfileIndex);
				if (profileSelected != null)
					profileSelected.IsSelected = false;
		}

		/// <summary>
		/// Marks matching items disconnected, and if the open thermostat is affected, collapses it
		/// and blocks adding programs.
		/// </summary>
		void OnDisconnectedGateway(GWsInfo gateway)
		{
			if (Thermostats != null && gateway != null)
				foreach (ThermostatProgramsItem thermostat in Thermostats)
					if (gateway.ID == thermostat.GatewayID)
					{
						thermostat.IsConnected = false;
						if (SelectedThermostat?.GatewayID == thermostat.GatewayID)
						{
							SelectedThermostat.IsExpanded = false;
							SelectedThermostat.CanAddProfile = false;
						}
					}
		}

		/// <summary>
		/// Marks matching items connected and broadcasts ThermostatConnected with the gateway ID;
		/// profiles are not reloaded here.
		/// </summary>
		void OnConnectedGateway(GWsInfo gateway)
		{
			foreach (ThermostatProgramsItem thermostat in Thermostats)
				if (gateway?.ID == thermostat.GatewayID)
				{
					thermostat.IsConnected = true;
					MessagingCenter.Send<object, int>(this, CommunicationMessage.ThermostatConnected.ToString(),
					                                   thermostat.GatewayID);
				}
		}
		#endregion
	}
}
