using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Localization;
using Plugin.Geolocator.Abstractions;
using RESTsrv.Client;
using Xamarin.Forms;

using Galsarel.App.Commissioning;

namespace Galsarel.App.LibPages
{
    public class cCommissioningSelectHouse : cPageMasterTypeContent, IPageMaster
    {
        private const string ClassName = "cCommissioningSelectHouse";

        bool customAddress { get; set; }
        List<cUserPlant> _plants = new List<cUserPlant>();

        private readonly EntryLibPages _txtHomeName;
        private readonly EntryLibPages _txtHomeLocation;
        private readonly AddItemPicker _dropDown;
        private readonly ActivityIndicator _myActivityIndicator;
        private readonly DefaultButton _cmdNext;
        private readonly DefaultButton _cmdGps;

        /// <summary>
        /// Max number of plants allowed in Galsarel system
        /// </summary>
        private readonly LabelLibPages _maxPlants;
        private string _selectedId = string.Empty;
        private string _temp;

        public bool PrivacyGeolocalization { get; set; }

        private readonly LabelLibPages _txtInfo;

        public bool HasLocation { get; set; }

        public bool PositionMapDone { get; set; }
        public bool ProposedAddressRetrieved { get; set; }
        private string _proposedAddress;
        private cCommissioning _commissioning;

        public cCommissioningSelectHouse(enPagesType pagesType)
        {
            customAddress = false;

            Title = AppResources.COMMISSIONING_CHOOSE_HOME;
            lcPagesType = pagesType;

            //Set activity indicator settings
            _myActivityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false,
                HeightRequest = 30
            };

            var lbl = new LabelLibPages
            {
                Text = AppResources.COMMISSIONING_CHOOSE_HOME,
                FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
                FontAttributes = FontAttributes.Bold
            };

            var txtAddHouse = new LabelLibPages
            {
                Text = AppResources.COMMISSIONING_CHOOSE_HOME_INFO,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            _maxPlants = new LabelLibPages
            {
                Text = AppResources.HOME_NUMBER,
                HorizontalTextAlignment = TextAlignment.Start,
                IsVisible = false,
            };

            _txtHomeName = new EntryLibPages
            {
                Placeholder = AppResources.WIZARD_END_HOME_NAME,
                MaxLenght = 20,
                IsVisible = false
            };

            _txtHomeLocation = new EntryLibPages
            {
                Placeholder = AppResources.WIZARD_END_HOME_LOCATION,
                MaxLenght = 60,
                Text = string.Empty,
                IsEnabled = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand //used to position within the parent
            };

            // The address text is saved on focus so the unfocus handler can tell whether the user
            // changed it.
            _txtHomeLocation.Focused += (sender, e) => _temp = _txtHomeLocation.Text;

            // Clearing the address brings Next back. Changing it to new text marks it as a custom
            // address and swaps Next for the GPS lookup button until the address is verified.
            _txtHomeLocation.Unfocused += (sender, e) =>
            {
                if (string.IsNullOrEmpty(_txtHomeLocation.Text))
                {
                    _temp = string.Empty;
                    SetNextVisible(true);
                }
                else
                {
                    // If the field was filled by code while it had focus, _temp may still hold the
                    // text from before, so this comparison can also see that change as an edit.
                    if (!_temp.Equals(_txtHomeLocation.Text))
                    {
                        customAddress = true;
                        SetNextVisible(false);
                    }
                }
            };


            _dropDown = new AddItemPicker
            {
                Items = _plants,
                DisplayMemberPath = "PlantName",
                AddItemTitle = AppResources.NEW_HOME,
                SelectItemTitle = AppResources.SELECT_HOME,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            _dropDown.SelectedItemChanged += SelectedPlantChanged;
            _dropDown.AddItemClicked += AddPlantClicked;

            _txtInfo = new LabelLibPages
            {
                Text = AppResources.HOSE_LOCATION_INFO,
                HorizontalTextAlignment = TextAlignment.Start,
            };

            //next button define
            _cmdNext = new DefaultButton(ImageOrientation.LeftImageRightText)
            {
                Source = "img_07.png",
                AutomationId = "cmdOk",
                HorizontalOptions = LayoutOptions.End
            };
            _cmdNext.Clicked += CmdNext_Clicked;
            _cmdNext.IsVisible = false;

            //back button define
            var cmdBack = new DefaultButton(ImageOrientation.LeftImageRightText)
            {
                Source = "img_06.png",
                AutomationId = "cmdOk",
                HorizontalOptions = LayoutOptions.Start
            };
            cmdBack.Clicked += OnBackButtonClicked;

            //new gps position button define
            _cmdGps = new DefaultButton(ImageOrientation.LeftImageRightText)
            {
                Source = "search.png",
                AutomationId = "cmdGPS",
                HorizontalOptions = LayoutOptions.End,
            };
            _cmdGps.Clicked += CmdGps_Clicked;
            _cmdGps.IsVisible = true;

            //refresh gps position button
            var btnRefreshLoc = new DefaultButton(ImageOrientation.LeftImageRightText)
            {
                Source = "refresh_wifi.png",
                HeightRequest = 35,
                BackgroundColor = Color.Transparent
            };
            btnRefreshLoc.Clicked += OnRefreshLocButtonClicked;

            var imgBackGround = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            //buttons placed at the bottom
            var grdButtons = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Star}
                }
            };

            grdButtons.Children.Add(cmdBack, 0, 0);
            grdButtons.Children.Add(_cmdNext, 1, 0);
            grdButtons.Children.Add(_cmdGps, 1, 0);

            //all elements in the content are placed into this grid
            var grd = new Grid
            {
                Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = 40},
                    new RowDefinition {Height = 110},
                    new RowDefinition {Height = 25},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Auto}, //buttons
                    new RowDefinition {Height = GridLength.Auto}
                }
            };

            grd.Children.Add(lbl, 0, 0);
            grd.Children.Add(txtAddHouse, 0, 1);
            grd.Children.Add(_dropDown, 0, 3);
            // The name field and the max-homes label share row 4; AddPlantClicked and
            // SelectedPlantChanged switch which one is visible.
            grd.Children.Add(_txtHomeName, 0, 4);
            grd.Children.Add(_maxPlants, 0, 4);
            grd.Children.Add(_txtHomeLocation, 0, 5);
            grd.Children.Add(_txtInfo, 0, 6);
            grd.Children.Add(grdButtons, 0, 10);

            var grdContentMaster = new Grid();
            grdContentMaster.Children.Add(imgBackGround);
            grdContentMaster.Children.Add(grd); //Set the content of the master page

            Content = grdContentMaster;
        }

        private void OnRefreshLocButtonClicked(object sender, EventArgs e)
        {
            this.ShowSpinningOperation("Retrieving current position...");

            // The position and the reverse-geocoded address are fetched off the UI thread. Only the
            // text field is set on the main thread.
            Task.Factory.StartNew(() =>
            {
                GpsUtils gpsUtils = new GpsUtils();
                Position location = gpsUtils.GetGpsCoordinates(false);

                if (location != null)
                {
                    try
                    {
                        // The address is looked up here, off the UI thread; a failed lookup
                        // gives an empty text.
                        // Line breaks in the returned address are replaced with ", " so it
                        // fits on one line, for example "Street 1\nCity" becomes "Street 1,
                        // City".
                        string address = cUtils.GetAddressForPositionHttp(location.Latitude, location.Longitude, cAppData.Instance.CurrentCulture).Result.Replace("\n", ", ");

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _txtHomeLocation.Text = address;

                            Dictionary<string, object> param = new Dictionary<string, object>
                            {
                                {"CommissioningNewDev_PlantAddress", _txtHomeLocation.Text}
                            };

                            // The request is sent off the main thread so the page handler does not
                            // block the UI.
                            Task.Run(() =>
                            {
                                OnActRequest(lcPagesType, enPageRequestType.GetGpsPosition, param);
                            });
                        });
                    }
                    catch (Exception ex)
                    {
                        TraceIt("OnRefreshLocButtonClicked", "Unable to retrieve address from coordinates.", cLogger.enLoggingType.Warning, ex);
                    }
                }

                // The spinner is stopped on the background thread, once the position has been
                // fetched or has failed; the address update queued above may still be pending.
                this.StopSpinningOperation();
            });
        }

        /// <summary>
        /// On back button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBackButtonClicked(object sender, EventArgs e)
        {
            // The busy flag ignores repeated taps. It is reset after OperationDelay, not when the
            // navigation finishes.
            if (IsOperationRunning)
                return;

            IsOperationRunning = true;

            //Close popup page
            Navigation.PopAsync();

            SetToFalseIsOperationRunning(OperationDelay);
        }


        /// <summary>
        /// Load the plants list
        /// </summary>
        /// <param name="listOfPlants"></param>
        public void LoadPlantList(List<cUserPlant> listOfPlants)
        {
            try
            {
                if (listOfPlants == null)
                {
                    TraceIt("LoadPlantList", "Plant list null, can't load dropdown widget!", cLogger.enLoggingType.Error, null);
                    return;
                }

                // With no existing homes the page goes straight to the new-home fields and hides
                // the dropdown, since there is nothing to pick.
                if (listOfPlants.Count == 0)
                {
                    TraceIt("LoadPlantList", "Plant list empty, New plant is needed.", cLogger.enLoggingType.Warning, null);
                    ShowNewHouse();
                    _dropDown.IsVisible = false;
                }
                else
                {
                    HideNewHouse();
                    _dropDown.IsVisible = true;
                    // The old list is cleared before the reference is replaced, so the list the
                    // picker was first built with is emptied too. The picker is then pointed at
                    // the new list.
                    _plants.Clear();
                    _plants = listOfPlants;
                    _dropDown.Items = _plants;
                }
            }
            catch (Exception ex)
            {
                TraceIt("LoadPlantList", "Exception occurred while loading plants list!", cLogger.enLoggingType.Error, ex);
            }
        }


        /// <summary>
        /// Locates the phone (PositionMapDone) and proposes its address for the home
        /// (ProposedAddressRetrieved).
        /// </summary>
        public void fetchGeoLocationItems(int plantId)
        {
            Position location = new GpsUtils().GetGpsCoordinates(false);
            PositionMapDone = true;
            if (location != null)
            {
                _proposedAddress = cUtils.GetAddressForPositionHttp(location.Latitude, location.Longitude, cAppData.Instance.CurrentCulture).Result.Replace("\n", ", ");
                ProposedAddressRetrieved = true;
            }
        }

        /// <summary>
        /// Fills the page from the commissioning that shows it: the user's homes and where the phone is.
        /// </summary>
        public void callInitThread(cCommissioning commissioning)
        {
            _commissioning = commissioning;
            commissioning.MyPage_ActRequest(this);
        }

        public void FillFromProvidedAddress()
        {
            SetPlantAddress(_proposedAddress);
        }

        /// <summary>
        /// Reads the chosen home's position from the cloud into the commissioning.
        /// </summary>
        public bool GetCoordinatesForPlant(string plantId)
        {
            return _commissioning.GetPlantInfo(plantId);
        }

        public Task<Page> NavigateBack(bool animated)
        {
            return Navigation.PopAsync(animated);
        }

        /// <summary>
        /// Set Plant Position text (in SelectHouse edit address)
        /// </summary>
        /// <param name="address"></param>
        public void SetPlantAddress(string address)
        {
            _txtHomeLocation.Text = address;
        }

        /// <summary>
        /// Set the visibility of button next
        /// </summary>
        /// <param name="visible"></param>
        /// <param name="isAddressVerified"></param>
        public void SetNextVisible(bool visible, bool isAddressVerified = false)
        {
            // Next and the GPS button share one grid cell, and only one of them is visible at a
            // time.
            _cmdGps.IsVisible = !visible;
            _cmdNext.IsVisible = visible;
            _cmdNext.IsEnabled = visible;

            // A verified address clears the custom flag, so a later "add home" click shows Next
            // again.
            if (isAddressVerified)
            {
                customAddress = false;
            }
        }

        /// <summary>
        /// Set the enable state of button next
        /// </summary>
        /// <param name="isEnabled"></param>
        public void SetNextEnable(bool isEnabled)
        {
            _cmdNext.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Set Max number of plants visible
        /// </summary>
        /// <param name="visible"></param>
        public void SetMaxPlantsVisible(bool visible)
        {
            _maxPlants.IsVisible = visible;
        }

        /// <summary>
        /// Dropdown Handler if the item changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedPlantChanged(object sender, SelectedItemChangedEventArgs e)
        {
            _maxPlants.IsVisible = false;
            //If a plant is selected, we hide the new plant edits
            HideNewHouse();
            SetNextVisible(true);
            // The id is stored as a string; it is empty when nothing is selected. CmdNext_Clicked
            // parses it back to an int for the thermostat-limit lookup.
            _selectedId = (e.SelectedItem as cUserPlant)?.PlantId.ToString();
        }

        /// <summary>
        /// Clicked from the find item picker for add plant
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddPlantClicked(object sender, EventArgs e)
        {
            // A new home can only be added while fewer than 4 homes exist. At 4 or more, Next is
            // disabled and the limit label is shown in place of the name field, which shares its
            // grid row.
            if (_plants.Count < 4)
            {
                ShowNewHouse();
                // Next is offered only when the address was not typed by hand. A typed address
                // must first go through the GPS lookup button, which takes Next's place.
                SetNextVisible(!customAddress);
                _selectedId = string.Empty;
                _maxPlants.IsVisible = false;
            }
            else
            {
                SetNextEnable(false);
                _maxPlants.IsVisible = true;
            }
        }

        /// <summary>
        /// Hide all add new house widgets
        /// </summary>
        protected void HideNewHouse()
        {
            _txtInfo.IsVisible = false;
            _txtHomeName.IsVisible = false;
            _txtHomeLocation.IsVisible = false;
        }

        /// <summary>
        /// Show all add new house widgets
        /// </summary>
        protected async void ShowNewHouse()
        {
            this.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);

            // The plant position is requested only when the address field is still empty, so an
            // address that was already filled in is kept.
            if (string.IsNullOrEmpty(_txtHomeLocation.Text) && !string.IsNullOrEmpty("CommissioningNewDev_PlantAddress"))
            {
                Dictionary<string, object> param = new Dictionary<string, object>();

                // The fields are shown only after the position request returns, so any address it
                // sets is already in place when the field gets focus.
                await Task.Run(() =>
                {
                    OnActRequest(lcPagesType, enPageRequestType.GetPlantPosition, param);
                });
            }

            _txtHomeName.Text = string.Empty;
            _txtHomeName.Placeholder = AppResources.WIZARD_END_HOME_NAME;
            _txtHomeName.IsVisible = true;

            _txtInfo.IsVisible = true;

            _txtHomeLocation.Placeholder = AppResources.WIZARD_END_HOME_LOCATION;
            _txtHomeLocation.IsVisible = true;
            _txtHomeLocation.Focus();

            this.StopSpinningOperation();
        }

        /// <summary>
        /// Start searching the GPS position of the new plant
        /// Send a Server request to get the position
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void CmdGps_Clicked(object sender, EventArgs e)
        {
            // A lookup is sent only when the form passes validation. The flag is reset in every
            // case, even when validation fails.
            if (IsOperationRunning)
                return;

            IsOperationRunning = true;

            bool isFormOk = CheckForm();

            if (isFormOk)
            {
                //Send the request to the server to get the position of the typed plant name
                Dictionary<string, object> param = new Dictionary<string, object>
                {
                    {"CommissioningNewDev_PlantAddress", _txtHomeLocation.Text}
                };

                await Task.Run(() =>
                {
                    OnActRequest(lcPagesType, enPageRequestType.GetGpsPosition, param);
                });
            }

            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// Method executed on Click on validate commissioning Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CmdNext_Clicked(object sender, EventArgs e)
        {
            if (IsOperationRunning)
                return;

            IsOperationRunning = true;

            Dictionary<string, object> param = new Dictionary<string, object>();

            //Check the inputs of the form before commissioning continues
            bool isFormOk = CheckForm();
            int plantThermNumber = 0;

            // The thermostat count is looked up only for an existing home whose id parses as an
            // integer. A new home, or a home not found in the gateway info, counts as 0 and always
            // passes the limit.
            if (!string.IsNullOrEmpty(_selectedId) && int.TryParse(_selectedId, out int selectedIdInt))
                plantThermNumber = cAppData.Instance.PlantGatewaysInfo?.Find(plant => plant.ID == selectedIdInt)?.Gateways?.Count ?? 0;

            HasLocation = !string.IsNullOrEmpty(_txtHomeLocation.Text);

            if (isFormOk)
            {
                // Each home holds at most 4 thermostats. With 4 already in the chosen home, the
                // request is not sent and an error is shown.
                if (plantThermNumber < 4)
                {
                    //The plant already exists
                    if (!string.IsNullOrEmpty(_selectedId) && !param.ContainsKey("CommissioningNewDev_PlantID"))
                    {
                        param.Add("CommissioningNewDev_PlantID", _selectedId);
                    }
                    //Name of the plant created is saved
                    if (string.IsNullOrEmpty(_selectedId) && !string.IsNullOrEmpty(_txtHomeName.Text) && !param.ContainsKey("CommissioningNewDev_PlantName"))
                    {
                        param.Add("CommissioningNewDev_PlantName", _txtHomeName.Text);
                    }

                    //Location of the plant created is saved
                    if (string.IsNullOrEmpty(_selectedId) && !string.IsNullOrEmpty(_txtHomeLocation.Text) && !param.ContainsKey("CommissioningNewDev_PlantAddress"))
                    {
                        param.Add("CommissioningNewDev_PlantAddress", _txtHomeLocation.Text);
                    }

                    await Task.Run(() =>
                    {
                        OnActRequest(lcPagesType, enPageRequestType.NextForCommissioning, param);
                    });
                }
                else
                {
                    ShowError(AppResources.THERMOSTAT_NUMBER, 4000);
                }
            }
            else
            {
                TraceIt("cmdNext_Clicked", "Plant information are not valid, can't continue commissioning!", cLogger.enLoggingType.Error);
            }

            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// Verify is form is ok, if not red background on the name field
        /// </summary>
        /// <returns></returns>
        private bool CheckForm()
        {
            bool retVal = true;

            // The name field's background is reset first, so a red error color from an earlier
            // check does not stay once the input is valid.
            _txtHomeName.BackgroundColor = BelsavoColor.White20;

            string errorMessage = string.Empty;

            // An error is raised only when neither a home is picked nor the new-home fields are
            // shown. When a new home is being entered, its name must be non-empty and must not
            // match an existing home's name exactly; the comparison is case-sensitive.
            if (_dropDown.SelectedItem == null && !_txtHomeName.IsVisible)
            {
                errorMessage += AppResources.ERR_SELECT_HOME + Environment.NewLine;
                retVal = false;
            }
            else if (string.IsNullOrEmpty(_selectedId))
            {
                if (string.IsNullOrEmpty(_txtHomeName.Text))
                {
                    errorMessage += AppResources.DEFINE_NAME_PLANT + Environment.NewLine;
                    _txtHomeName.BackgroundColor = BelsavoColor.RedError;
                    retVal = false;
                }
                else if (_plants.Exists(plant => plant.PlantName.Equals(_txtHomeName.Text)))
                {
                    errorMessage += AppResources.NEW_PLANT_NAME_ALREADY_PRESENT + Environment.NewLine;
                    _txtHomeName.BackgroundColor = BelsavoColor.RedError;
                    retVal = false;
                }
            }

            if (!retVal)
            {
                ShowError(errorMessage, 3000);
            }

            return retVal;
        }

        /// <summary>
        /// Show toast
        /// </summary>
        /// <param name="keyString"></param>
        /// <param name="message"></param>
        public void SetlblOpe(string keyString, string message)
        {
            // The resource text for the key is joined directly with the message. With no format
            // arguments, string.Format still reads the text as a format string, so braces in it
            // would throw.
            ShowToast(string.Format(AppResources.ResourceManager.GetString(keyString) + message), 2000);
        }

        /// <summary>
        /// Set the next button back to initial state if error occurred
        /// </summary>
        public void SetActionInError()
        {
            //Hide the activity indicator and enable the next button
            _myActivityIndicator.IsVisible = false;
            _cmdNext.IsEnabled = true;
        }

        #region Logs

        /// <summary>
        /// a simple wrapper function to the most common parameters of all
        /// </summary>
        /// <param name="method">where we are</param>
        /// <param name="message">what is happening</param>
        /// <param name="loggingType">classification of the happening </param>
        /// <param name="e">the exception handler for error</param>
        protected void TraceIt(string method, string message, cLogger.enLoggingType loggingType, Exception e = null)
        {
            cLogger.TraceIt(ClassName + "." + method, message, loggingType, Utils.GetCurrentTime(), e);
        }

        #endregion
    }
}
