/*
 * Drives a multi-panel app-rating popup. The user picks a star count, then continues either to a
 * store prompt (high rating) or to a category feedback form (low rating), and the dismissal and
 * store paths end by persisting the rating and date and hiding the page. Four visibility flags act
 * as the panel state: Continue moves from the home panel to one of the two feedback panels,
 * SendFeedback moves to the finish panel, and Cancel stores the result and resets to home. Each
 * step logs an analytics event through ICustomApp, and Continue, OpenStore and category taps share
 * the IsOperationRunning guard from the base class.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls.PopUps
{
	public class RatingViewModel : ViewModelBase
	{
		#region fields
		/// <summary>
		/// Android store address, opened first with Device.OpenUri; the paired link field is the
		/// browser fallback used if that throws.
		/// </summary>
		private readonly string _androidStoreUri;
		private readonly string _androidStoreLink;
		/// <summary>
		/// Used on every non-Android platform, both for the open attempt and for the browser
		/// fallback.
		/// </summary>
		private readonly string _iosStoreLink;
		/// <summary>
		/// Ratings from this value upward take the store path: a rating of 4 leads to the store
		/// prompt, and 3 leads to the feedback form.
		/// </summary>
		private const int MinHighRating = 4;
		/// <summary>
		/// These names are sent as the second argument of the sendRating analytics event at each
		/// step.
		/// </summary>
		private const string RatingDismissed = "rating_dismissed";
		private const string RatingDisplayed = "rating_displayed";
		private const string RatingNegativeFeedback = "rating_negative_feedback";
		private const string RatingPositiveFeedback = "rating_positive_feedback";
		private const string RatingRated = "rating_rated";
		/// <summary>
		/// Delay handed to SetToFalseIsOperationRunning after a category tap.
		/// </summary>
		private const int SelectionDelay = 200;

		private int _ratingCount;
		/// <summary>
		/// Categories currently ticked in the feedback form, kept alongside the per-category bool
		/// flags.
		/// </summary>
		private ObservableCollection<RatingCategories> _categoryOptions;
		private bool _hasCategoriesSelected;
		private bool _isInstallationSelected;
		private bool _isStabilitySelected;
		private bool _isDesignSelected;
		private bool _isSettingsSelected;
		private bool _isNotificationsSelected;
		private bool _isProgrammingSelected;
		private bool _isTemperatureRegulationsSelected;
		private bool _isEnergyLossSelected;
		private bool _isRadioSignalSelected;
		private bool _isGeolocationSelected;
		private bool _isMissingFeaturesSelected;
		private bool _isRateProvided;
		/// <summary>
		/// These four flags decide which panel is visible; the commands in this class keep one of
		/// them true at a time.
		/// </summary>
		private bool _homeRateIsVisible;
		private bool _lowRateFeedbackIsVisible;
		private bool _lowRateFinishIsVisible;
		private bool _highRateFeedbackIsVisible;
		#endregion

		#region constructors
		public RatingViewModel()
		{
			HomeRateIsVisible = true;

			CancelCommand = new Command(async () => await OnCancelCommand());
			ContinueCommand = new Command(OnContinueCommand);
			OpenStoreCommand = new Command(async () => await OnOpenStoreCommand());
			SendFeedbackCommand = new Command(OnSendFeedbackCommand);
			CategoryObjectSelectCommand = new Command<object>(OnCategoryObjectSelectCommand);

			CategoryOptions = new ObservableCollection<RatingCategories>();

			// Picks one of two sets of store addresses from UrlConstants depending on
			// Constants.ProjectNumber; the choice is fixed for the lifetime of the view model.
			if (Constants.ProjectNumber == "YOUR_FIREBASE_PROJECT_NUMBER")
			{
				_androidStoreUri = UrlConstants.AndroidStoreUriBRAVETRA;
				_androidStoreLink = UrlConstants.AndroidStoreLinkBRAVETRA;
				_iosStoreLink = UrlConstants.IosStoreLinkBRAVETRA;
			}
			else
			{
				_androidStoreUri = UrlConstants.AndroidStoreUriVELVERO;
				_androidStoreLink = UrlConstants.AndroidStoreLinkVELVERO;
				_iosStoreLink = UrlConstants.IosStoreLinkVELVERO;
			}
		}
		#endregion

		#region overridden methods
		protected override void OnShowEvent()
		{
			base.OnShowEvent();

			// Logs that the rating page was shown, each time it appears.
			DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.sendRating, RatingDisplayed, "");
		}
		#endregion

		#region properties
		public ICommand CancelCommand { get; set; }
		public ICommand ContinueCommand { get; set; }
		public ICommand SendFeedbackCommand { get; }
		public ICommand OpenStoreCommand { get; set; }
		public ICommand CategoryObjectSelectCommand { get; set; }

		public int RatingCount
		{
			get => _ratingCount;
			set
			{
				SetProperty(ref _ratingCount, value);

				// Zero means no star has been chosen yet, so IsRateProvided turns false whenever
				// the count returns to 0, as it does in Cancel.
				IsRateProvided = _ratingCount != 0;
			}
		}

		public ObservableCollection<RatingCategories> CategoryOptions
		{
			get => _categoryOptions;
			set
			{
				SetProperty(ref _categoryOptions, value);

				// Recomputed only when the collection itself is replaced, not when items are added
				// or removed; that is why the category command reassigns a copy after each change.
				// Assigning null would throw here.
				HasCategoriesSelected = CategoryOptions.Count != 0;
			}
		}

		public bool HasCategoriesSelected
		{
			get => _hasCategoriesSelected;
			set => SetProperty(ref _hasCategoriesSelected, value);
		}

		public bool IsInstallationSelected
		{
			get => _isInstallationSelected;
			set => SetProperty(ref _isInstallationSelected, value);
		}

		public bool IsStabilitySelected
		{
			get => _isStabilitySelected;
			set => SetProperty(ref _isStabilitySelected, value);
		}

		public bool IsDesignSelected
		{
			get => _isDesignSelected;
			set => SetProperty(ref _isDesignSelected, value);
		}

		public bool IsSettingsSelected
		{
			get => _isSettingsSelected;
			set => SetProperty(ref _isSettingsSelected, value);
		}

		public bool IsNotificationsSelected
		{
			get => _isNotificationsSelected;
			set => SetProperty(ref _isNotificationsSelected, value);
		}

		public bool IsProgrammingSelected
		{
			get => _isProgrammingSelected;
			set => SetProperty(ref _isProgrammingSelected, value);
		}

		public bool IsTemperatureRegulationsSelected
		{
			get => _isTemperatureRegulationsSelected;
			set => SetProperty(ref _isTemperatureRegulationsSelected, value);
		}

		public bool IsEnergyLossSelected
		{
			get => _isEnergyLossSelected;
			set => SetProperty(ref _isEnergyLossSelected, value);
		}

		public bool IsRadioSignalSelected
		{
			get => _isRadioSignalSelected;
			set => SetProperty(ref _isRadioSignalSelected, value);
		}

		public bool IsGeolocationSelected
		{
			get => _isGeolocationSelected;
			set => SetProperty(ref _isGeolocationSelected, value);
		}

		public bool IsMissingFeaturesSelected
		{
			get => _isMissingFeaturesSelected;
			set => SetProperty(ref _isMissingFeaturesSelected, value);
		}

		public bool IsRateProvided
		{
			get => _isRateProvided;
			set => SetProperty(ref _isRateProvided, value);
		}

		public bool HomeRateIsVisible
		{
			get => _homeRateIsVisible;
			set => SetProperty(ref _homeRateIsVisible, value);
		}

		public bool LowRateFeedbackIsVisible
		{
			get => _lowRateFeedbackIsVisible;
			set => SetProperty(ref _lowRateFeedbackIsVisible, value);
		}

		public bool LowRateFinishIsVisible
		{
			get => _lowRateFinishIsVisible;
			set => SetProperty(ref _lowRateFinishIsVisible, value);
		}

		public bool HighRateFeedbackIsVisible
		{
			get => _highRateFeedbackIsVisible;
			set => SetProperty(ref _highRateFeedbackIsVisible, value);
		}
		#endregion

		#region commands
		/// <summary>
		/// Persists the rating and today's date into the Application properties before RatingCount
		/// is reset, so the stored value is the user's last choice (0 if they closed without
		/// rating). The store command also ends here, so a store visit records the same keys as a
		/// dismissal.
		/// </summary>
		private async Task OnCancelCommand()
		{
			// Add throws on an existing key, hence the ContainsKey check before updating or
			// adding.
			if (Application.Current.Properties.ContainsKey(Constants.LastRatingValue))
				Application.Current.Properties[Constants.LastRatingValue] = RatingCount;
			else
				Application.Current.Properties.Add(Constants.LastRatingValue, RatingCount);

			if (Application.Current.Properties.ContainsKey(Constants.LastRatingDate))
				Application.Current.Properties[Constants.LastRatingDate] = DateTime.Today.Date;
			else
				Application.Current.Properties.Add(Constants.LastRatingDate, DateTime.Today.Date);

			// Writes the properties to storage so the values survive an app restart.
			await Application.Current.SavePropertiesAsync();

			DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.sendRating, RatingDismissed, "");

			DependencyService.Get<IRatingService>().HideRatingPage();

			// State is reset after the page is hidden, so the next display opens on the home panel
			// with no stars.
			RatingCount = 0;
			HomeRateIsVisible = true;
			LowRateFeedbackIsVisible = false;
			LowRateFinishIsVisible = false;
			HighRateFeedbackIsVisible = false;
		}

		private void OnContinueCommand()
		{
			// Ignores taps while another guarded command is still running.
			if (!IsOperationRunning)
			{
				IsOperationRunning = true;

				// With no stars chosen nothing changes and the home panel stays visible; the guard
				// is still released below.
				if (RatingCount != 0)
				{
					HomeRateIsVisible = false;

					// If rating is >= 4, ask the user to submit a rating on store
					if (RatingCount >= MinHighRating)
					{
						DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.sendRating, RatingPositiveFeedback, "");
						HighRateFeedbackIsVisible = true;
					}
					// If rating is <= than 3, ask a feedback
					else
					{
						DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.sendRating, RatingNegativeFeedback, "");
						LowRateFeedbackIsVisible = true;
					}
				}

				SetToFalseIsOperationRunning();
			}
		}

		/// <summary>
		/// Does nothing until at least one category is ticked. Each ticked category is logged as
		/// its own event, named by the enum value's ToString, and then all flags and the list are
		/// cleared.
		/// </summary>
		private void OnSendFeedbackCommand()
		{
			if (HasCategoriesSelected)
			{
				foreach (RatingCategories selectedOption in CategoryOptions)
					DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.sendRating, selectedOption.ToString(), "");

				IsInstallationSelected = false;
				IsDesignSelected = false;
				IsEnergyLossSelected = false;
				IsGeolocationSelected = false;
				IsMissingFeaturesSelected = false;
				IsProgrammingSelected = false;
				IsNotificationsSelected = false;
				IsRadioSignalSelected = false;
				IsSettingsSelected = false;
				IsStabilitySelected = false;
				IsTemperatureRegulationsSelected = false;
				// Assigning a new empty collection goes through the setter, which sets
				// HasCategoriesSelected back to false.
				CategoryOptions = new ObservableCollection<RatingCategories>();

				LowRateFeedbackIsVisible = false;
				LowRateFinishIsVisible = true;
			}
		}

		private async Task OnOpenStoreCommand()
		{
			if (!IsOperationRunning)
			{
				IsOperationRunning = true;

				DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.sendRating, RatingRated, "");

				// On Android the store URI is tried first and the web link is kept as the
				// fallback; on other platforms both resolve to the iOS link.
				var uri = Device.RuntimePlatform == "Android" ? _androidStoreUri : _iosStoreLink;
				var link = Device.RuntimePlatform == "Android" ? _androidStoreLink : _iosStoreLink;

				// Any exception from building or opening the URI, such as a malformed string,
				// falls back to opening the link in a browser through ICustomApp.
				try
				{
					Device.OpenUri(new Uri(uri));
				}
				catch (Exception)
				{
					DependencyService.Get<ICustomApp>().StartBrowser(link);
				}

				// Reuses the cancel path to store the rating, log the dismissal event and close
				// the page; IsOperationRunning stays true until that await completes.
				await OnCancelCommand();

				SetToFalseIsOperationRunning();
			}
		}

		/// <summary>
		/// Toggles one category by flipping its bool flag and adding it to or removing it from
		/// CategoryOptions, so a second tap on the same category undoes the first. Arguments that
		/// are not RatingCategories are ignored, but the guard is still released.
		/// </summary>
		private void OnCategoryObjectSelectCommand(object itm)
		{
			if (!IsOperationRunning)
			{
				IsOperationRunning = true;

				if (itm is RatingCategories category)
				{
					switch (category)
					{
						case RatingCategories.Installation:
							IsInstallationSelected = !IsInstallationSelected;
							break;
						case RatingCategories.Stability:
							IsStabilitySelected = !IsStabilitySelected;
							break;
						case RatingCategories.Design:
							IsDesignSelected = !IsDesignSelected;
							break;
						case RatingCategories.Settings:
							IsSettingsSelected = !IsSettingsSelected;
							break;
						case RatingCategories.Notifications:
							IsNotificationsSelected = !IsNotificationsSelected;
							break;
						case RatingCategories.Programming:
							IsProgrammingSelected = !IsProgrammingSelected;
							break;
						case RatingCategories.TemperatureRegulations:
							IsTemperatureRegulationsSelected = !IsTemperatureRegulationsSelected;
							break;
						case RatingCategories.EnergyLoss:
							IsEnergyLossSelected = !IsEnergyLossSelected;
							break;
						case RatingCategories.RadioSignal:
							IsRadioSignalSelected = !IsRadioSignalSelected;
							break;
						case RatingCategories.Geolocation:
							IsGeolocationSelected = !IsGeolocationSelected;
							break;
						case RatingCategories.MissingFeatures:
							IsMissingFeaturesSelected = !IsMissingFeaturesSelected;
							break;
					}

					if (CategoryOptions.Contains(category))
						CategoryOptions.Remove(category);
					else
						CategoryOptions.Add(category);

					// Replacing the collection with a copy forces the setter to run, which raises
					// the property change and recomputes HasCategoriesSelected. For example,
					// removing the only category leaves Count at 0 and disables sending.
					CategoryOptions = new ObservableCollection<RatingCategories>(CategoryOptions);
				}

				// Unlike the other commands, this one passes SelectionDelay to the guard release.
				SetToFalseIsOperationRunning(SelectionDelay);
			}
		}
		#endregion
	}
}
