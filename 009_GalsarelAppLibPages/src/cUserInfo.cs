/*
 * Builds an account-data form for either creating a user or updating one, binding its text entries
 * to a user object and letting a dialog picker set the country code. The mode chosen in the
 * constructor sets the confirm button text, whether email can be edited and where the analytics
 * checkbox starts. Confirming validates the fields, then hands the user object to OnFunctionResult
 * under the key "UserClass"; GetUserData requests data and SetUserData loads another user
 * instance. A shared IsOperationRunning flag makes handlers ignore taps while navigation, an open
 * picker or a submit is in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Galsarel.App.Common;
using Galsarel;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Commons.Controls.Buttons;
using Syncfusion.SfPicker.XForms;
using CarouselView.FormsPlugin.Abstractions;
using System.Windows.Input;
using Syncfusion.SfRangeSlider.XForms;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using RESTsrv.Client;

namespace Galsarel.App.LibPages
{
    public class cUserInfo : cPageMasterTypeContent, IPageMaster
    {
        internal cAppData AppData = cAppData.Instance;
        /// <summary>
        /// Checkbox state: 1 shows the on image and 0 the off image. It starts at 1 and, outside
        /// create mode, is loaded from cAppDataLogin.Instance.Analytics.
        /// </summary>
        int ValueimgChkOptOut = 1;

        cUser _lcUser = null;
        cCountryList _countries;
        Entry _txtName;
        Entry _txtSurname;
        Entry _txtAddress;
        Entry _txtZip;
        Entry _txtCity;
        Button _pickerButton;
        SyncFPicker _pickerCountry;
        Entry _txtEmail;
        DefaultButton _cmdUpdateUserInfo;
        DefaultButton _cmdBack;

        enActionToDo _lcActionToDo;

        Label _lblOpe;

        /// <summary>
        /// Content height seen at the last resize, plus a flag marking that the first SizeChanged
        /// event has passed; together they make the handler skip the first event and record a
        /// baseline height on the second.
        /// </summary>
        double _sizeValue;
        bool _wasSizeChanged;

        public enum enActionToDo
        {
            UpdateUserData = 1,
            CreateUser = 2
            
        }


        public enum enUserInfoRequest
        {
            CreateUser = 0,
            GetUserData = 1,
            SetUserData = 2
        }

        public cUserInfo(enPagesType pagesType, enActionToDo actionToDo, cUser userIn)
        {
            _lcActionToDo = actionToDo;

            Title = AppResources.PAGENAME_ACCOUNTDATA;
            lcPagesType = pagesType;
            // A null userIn is replaced by a new cUser, so the bindings below always have a source
            // object.
            _lcUser = userIn ?? new cUser();


            _lblOpe = new LabelActionResultLibPages() { HeightRequest = 0 };


            // In create mode the checkbox keeps its default of 1; otherwise the stored analytics
            // value is used.
            if (_lcActionToDo != enActionToDo.CreateUser)
                ValueimgChkOptOut = cAppDataLogin.Instance.Analytics;


            _cmdUpdateUserInfo = new DefaultButton(ImageOrientation.ImageRight) 
            {   FullSize = true,
                AutomationId = "cmdUpdateUserInfo",
                Source = Device.RuntimePlatform == "Android" ? "img_07.png" : "img_07.png",
                Text = _lcActionToDo == enActionToDo.CreateUser ? AppResources.CREATE_USER : AppResources.UPDATE_USER,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, Device.OnPlatform(35,35, 35))
            };
            _cmdUpdateUserInfo.Clicked += cmdUpdateUserInfo_Clicked;

            _cmdBack = new DefaultButton(ImageOrientation.ImageRight)
            {
                FullSize = true,
                AutomationId = "cmdBack",
                Source = Device.RuntimePlatform == "Android" ? "img_06.png" : "img_06.png",
                Text = AppResources.BACK,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, Device.OnPlatform(35,35, 35))
            };
            _cmdBack.Clicked += CmdBack_Clicked;

            // The fields with an asterisk label in column 1 are the ones ValidateData checks:
            // name, surname, email and country.
            _txtName = new EntryLibPages { Placeholder = AppResources.NAME, BindingContext = _lcUser, AutomationId= "txtName" };

            var txtNameObl = new LabelLibPages() { Text = "*" };
            // Entries bind by property name against _lcUser, so SetUserData has to reset each
            // BindingContext when the user object is replaced.
            _txtName.SetBinding(Entry.TextProperty, "Name");

            _txtSurname = new EntryLibPages { Placeholder = AppResources.SURNAME, BindingContext = _lcUser, AutomationId="txtSurname" };
            _txtSurname.SetBinding(Entry.TextProperty, "Surname");
            var txtSurnameObl = new LabelLibPages() { Text = "*" };

            _countries = new cCountryList();
            _pickerButton = new ButtonNoCaps()  { BackgroundColor = BelsavoColor.White20, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.White, HeightRequest = 40, VerticalOptions = LayoutOptions.Center, BindingContext = this };

            // The picker selection is reset from the saved country code on every open, so a choice
            // scrolled to and then cancelled does not carry over.
            _pickerButton.Clicked += (s, e) =>
            {
                if (_pickerCountry != null)
                {
                    _pickerCountry.SelectedItem = _countries.GetCountryFromCode(_lcUser.Country);
                    _pickerCountry.IsOpen = true;
                }
            };

            // In create mode the button shows a prompt; otherwise it shows the country name looked
            // up from the user's stored code.
            _pickerButton.Text = _lcActionToDo == enActionToDo.CreateUser ? AppResources.SELECT_COUNTRY : _countries.GetCountryFromCode(_lcUser.Country);


            // The picker is opened by setting IsOpen from the country button, and OK and Cancel
            // arrive through the custom button events wired below.
            _pickerCountry = new SyncFPicker(PickerMode.Dialog, PickerType.Undefined) { HeaderText = AppResources.COUNTRY };



            //se la piattaforma è android perdisabiliamo la ciclicità del picker e aumentiamo il font
            if (Device.RuntimePlatform == "Android")
            {
                _pickerCountry.EnableLooping = false;
                _pickerCountry.SelectedItemFontSize = 14;
                _pickerCountry.UnSelectedItemFontSize = 13;
            }

            _pickerCountry.ItemsSource = new ObservableCollection<object>(_countries.CountriesList);

            _pickerCountry.SelectedItem = _countries.GetCountryFromCode(_lcUser.Country);

            _pickerCountry.CustomOkButtonClicked += PickerCountry_OnOkButtonClicked;
            _pickerCountry.CustomCancelButtonClicked += PickerCountry_OnCancelButtonClicked;

            // While the picker is open IsOperationRunning stays set, so the back and confirm
            // handlers ignore taps.
            _pickerCountry.Opened += (obj, eventArgs) =>
            {
                IsOperationRunning = true;
            };

            _pickerCountry.Closed += (obj, eventArgs) =>
            {
                // Returning false makes the timer fire once, clearing the flag 300 ms after the
                // picker closes.
                Device.StartTimer(TimeSpan.FromMilliseconds(300), delegate { IsOperationRunning = false; return false; });
            };

            var txtCountryObl = new LabelLibPages() { Text = "*" };

            _txtEmail = new EntryLibPages {  Placeholder = AppResources.EMAILADDR, BindingContext = _lcUser, AutomationId = "txtEmail", Keyboard = Keyboard.Email };
            _txtEmail.SetBinding(Entry.TextProperty, "Email");
            // Email can only be typed in when a user is being created.
            if (_lcActionToDo != enActionToDo.CreateUser)
                _txtEmail.IsEnabled = false;
            var txtEmailObl = new LabelLibPages() { Text = "*" };




            _txtAddress = new EntryLibPages { Placeholder = AppResources.ADDRESS, BindingContext = _lcUser, AutomationId= "txtAddress" };
            _txtAddress.SetBinding(Entry.TextProperty, "Address");

            _txtZip = new EntryLibPages { MaxLenght = 10, Placeholder = AppResources.ZIP_CODE, BindingContext = _lcUser, AutomationId="txtZIP" };
            _txtZip.SetBinding(Entry.TextProperty, "CAP");
            _txtCity = new EntryLibPages { Placeholder = AppResources.CITY, BindingContext = _lcUser, AutomationId= "txtCity" };
            _txtCity.SetBinding(Entry.TextProperty, "City");

            var imgChkOptOut = new Image()
            {
                WidthRequest = 28,
                HeightRequest = 28,
                AutomationId = "imgChkTerm1"
            };

            // Only the values 0 and 1 pick an image; any other value leaves the source unset until
            // the first tap.
            if (ValueimgChkOptOut == 0)
            {
                imgChkOptOut.Source = ImageSource.FromFile("checkbox_off.png");
            }
            if (ValueimgChkOptOut == 1)
            {
                imgChkOptOut.Source = ImageSource.FromFile("checkbox_on.png");
            }



            var imgChkOptOutTap = new TapGestureRecognizer();
            // A tap flips the value: 0 becomes 1 and any other value becomes 0. The new value is
            // written straight to cAppDataLogin.Instance.Analytics. Switching off also shows a
            // warning popup, and its task is not awaited.
            imgChkOptOutTap.Tapped += (sender, e) =>
            {
                if (ValueimgChkOptOut == 0)
                {
                    imgChkOptOut.Source = ImageSource.FromFile("checkbox_on.png");
                    ValueimgChkOptOut = 1;
                    cAppDataLogin.Instance.Analytics = ValueimgChkOptOut;
                }
                else
                {
                    imgChkOptOut.Source = ImageSource.FromFile("checkbox_off.png");
                    ValueimgChkOptOut = 0;
                    cAppDataLogin.Instance.Analytics = ValueimgChkOptOut;
                    var popup = new SyncFusionAlert(AppResources.ALERT_WARNING_LP, AppResources.WARNING_OPTOUT, AppResources.OK);
                   _ = popup.ShowAsync();
                }
            };
            imgChkOptOut.GestureRecognizers.Add(imgChkOptOutTap);

            // Zip and city share one row, split 35 to 65 by star widths.
            var layoutCPGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(65, GridUnitType.Star) },


                }

            };


            layoutCPGrid.Children.Add(_txtZip, 0, 0);
            layoutCPGrid.Children.Add(_txtCity, 1, 0);

            var imgDown = new Image() { Source = ImageSource.FromFile("ic_ComboSymbol.png"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Scale = 0.5 };

            var pickerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star  },
                    new ColumnDefinition { Width = GridLength.Auto  },

                }

            };

            pickerGrid.Children.Add(imgDown, 1, 0);
            pickerGrid.Children.Add(_pickerButton, 0, 0);

            // The button spans both columns, so the arrow image in column 1 sits over its right
            // end instead of beside it.
            Grid.SetColumnSpan(_pickerButton, 2);



            var sfLogo = new Image() { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };

            var lblTitle = new LabelTitleLibPages { Text = AppResources.TITLE_USER_DATA };
            var imgBuilding = new Image() { Source = ImageSource.FromFile("img_account.png"), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            var lblMandaryField = new LabelLibPages { Text = AppResources.MANDATARYFIELDS, HorizontalOptions = LayoutOptions.End };


            //Layout opt-out
            var opt_out = new StackLayout { Margin = new Thickness(0, 5, 0, 0), Orientation = StackOrientation.Horizontal, Children = { imgChkOptOut, new LabelLibPages { Text = "Google Analytics", HorizontalTextAlignment = TextAlignment.Start } } };


            //Bottone Indietro
            var layoutButtons = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            layoutButtons.Children.Add(_cmdBack, 0, 0);
            layoutButtons.Children.Add(_cmdUpdateUserInfo, 1, 0);

            
            // The country picker is placed in the same cell as the back button and has no row of
            // its own; it is shown through IsOpen.
            layoutButtons.Children.Add(_pickerCountry, 0, 0);


            // Column 1, 3 of 100 star units wide, holds the asterisk labels. The last row is
            // star-sized, so the button grid, aligned to End, sits at the bottom when there is
            // spare height.
            Grid loginGrid = new Grid
            {
                Margin=new Thickness(15,Device.OnPlatform(35,15,15),15,0),
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(97, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) } },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height=GridLength.Auto },//TITLE
					new RowDefinition { Height = GridLength.Auto },//IMAGE

                    new RowDefinition { Height = GridLength.Auto },//Mandatary
					new RowDefinition { Height = GridLength.Auto },//name

					new RowDefinition { Height = GridLength.Auto },//surname

					new RowDefinition { Height = GridLength.Auto },//Email

					new RowDefinition {Height=GridLength.Auto },//pickerGrid

                    new RowDefinition {Height=GridLength.Auto },//Address
                    new RowDefinition {Height=GridLength.Auto },//Zip, City

                    new RowDefinition {Height=GridLength.Auto },//opt
                    new RowDefinition {Height=GridLength.Star },// Button

				}
            };



            loginGrid.Children.Add(lblTitle, 0, 0);
            loginGrid.Children.Add(imgBuilding, 0, 1);
            loginGrid.Children.Add(lblMandaryField, 0, 2);

            loginGrid.Children.Add(_txtName, 0, 3);            loginGrid.Children.Add(txtNameObl, 1, 3);
            loginGrid.Children.Add(_txtSurname, 0, 4);         loginGrid.Children.Add(txtSurnameObl, 1, 4);
            loginGrid.Children.Add(_txtEmail, 0, 5);           loginGrid.Children.Add(txtEmailObl, 1, 5);
            loginGrid.Children.Add(pickerGrid, 0, 6);          loginGrid.Children.Add(txtCountryObl, 1, 6);
            loginGrid.Children.Add(_txtAddress, 0, 7);
            loginGrid.Children.Add(layoutCPGrid, 0, 8);
            loginGrid.Children.Add(opt_out, 0, 9);
            loginGrid.Children.Add(layoutButtons, 0, 10);






            // The button grid spans both columns, so the two buttons use the full width.
            Grid.SetColumnSpan(layoutButtons, 2);

            ScrollView scrol = new ScrollView { Content = loginGrid };

            // The background image and the scroll view share one cell, so the form scrolls over
            // the image.
            Grid mainGrid = new Grid();
            mainGrid.Children.Add(sfLogo);
            mainGrid.Children.Add(scrol);

            Content = mainGrid;

            // The first event only sets _wasSizeChanged, and the second stores the height as a
            // baseline. After that, when the content grows, the button grid gets a bottom margin
            // equal to the growth: heights 600 then 700 give an offset of -100 and a bottom margin
            // of 100. A shrink leaves the margin unchanged and only updates the stored height.
            Content.SizeChanged += (s, e) =>
            {
                if (s is View item)
                {
                    if (_sizeValue != 0)
                    {
                        var offset = _sizeValue - item.Height;
                        if (offset < 0)
                        {
                            layoutButtons.Margin = new Thickness(0, 0, 0, -offset);
                        }

                        _sizeValue = item.Height;
                    }
                    else if (_wasSizeChanged)
                    {
                        _sizeValue = item.Height;
                    }

                    _wasSizeChanged = true;
                }
            };
        }

        /// <summary>
        /// Pops this page and hands the guard reset to SetToFalseIsOperationRunning with
        /// OperationDelay; PopAsync is not awaited.
        /// </summary>
        void CmdBack_Clicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;
                Navigation.PopAsync();
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }


        #region pickerCountry
        /// <summary>
        /// Cancel closes the picker without touching the user's country code.
        /// </summary>
        private void PickerCountry_OnCancelButtonClicked(object sender, EventArgs e)
        {
            var lcPicker = sender as SyncFPicker;
            if (sender != null)
            {
                lcPicker.IsOpen = false;
            }
        }

        /// <summary>
        /// The chosen country name is turned back into a code and stored. The button text is then
        /// rebuilt from that code, so it shows what the stored code maps back to.
        /// </summary>
        private void PickerCountry_OnOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            SyncFPicker l2cPicker = sender as SyncFPicker;
            
            _lcUser.Country = _countries.GetCodeFromCountry(l2cPicker.SelectedItem as string);
            _pickerButton.Text = _countries.GetCountryFromCode(_lcUser.Country);
            l2cPicker.IsOpen = false;

        }
        #endregion pickerCountry


        /// <summary>
        /// Passes the user object to OnFunctionResult as CreateUser or SetUserData, depending on
        /// the mode. The guard stays set through the 3-second wait, so repeat taps are ignored
        /// until the 1000 ms reset is handed off at the end.
        /// </summary>
        async void cmdUpdateUserInfo_Clicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;


                if (ValidateData() == true)
                {
                    Dictionary<string, object> lcParam = new Dictionary<string, object>()
                    {
                        {"UserClass", _lcUser }
                    };

                    OnFunctionResult(lcPagesType, _lcActionToDo == enActionToDo.CreateUser ? enPageFunctionResult.CreateUser : enPageFunctionResult.SetUserData,lcParam);

                    await Task.Delay(3000);

                    // After the wait the same user object is checked, and a ContractRev of zero or
                    // below shows the contract-version message.
                    if (_lcUser.ContractRev <= 0)
                    {
                        SetlblOpe("CONTRACT_VERSION");
                    }
                }
                else
                {
                    // ValidateData has already highlighted the invalid fields; this adds a general
                    // error message.
                    SetlblOpe("USERDATAERROR");
                }

                SetToFalseIsOperationRunning(1000);
            }
        }

        /// <summary>
        /// Checks surname, name, email and country in turn without stopping early, so every invalid
        /// field is highlighted and every valid one gets its normal background back. It returns
        /// true only when no check failed, and any exception makes it return false.
        /// </summary>
        bool ValidateData()
        {
            try
            {
                bool eCtrl = false;

                Color lcRed = Color.FromHex("33FF0000");

                //Cognome
                if (String.IsNullOrEmpty(_txtSurname.Text) || String.IsNullOrWhiteSpace(_txtSurname.Text))
                {
                    _txtSurname.BackgroundColor = lcRed;
                    eCtrl = true;
                }
                else
                {
                    _txtSurname.BackgroundColor = BelsavoColor.White20;
                }

                //Nome
                if (String.IsNullOrEmpty(_txtName.Text) || String.IsNullOrWhiteSpace(_txtName.Text))
                {
                    _txtName.BackgroundColor = lcRed;
                    eCtrl = true;
                }
                else
                {
                    _txtName.BackgroundColor = BelsavoColor.White20;
                }

                //Email
                if (!cValidationData.IsEmailValid(_txtEmail.Text))
                {
                    _txtEmail.BackgroundColor = lcRed;
                    eCtrl = true;
                }
                else
                {
                    _txtEmail.BackgroundColor = BelsavoColor.White20;
                }

                //Stato
                if (_lcUser.Country == "")
                {
                    _pickerButton.BackgroundColor = lcRed;
                    eCtrl = true;
                }
                else
                {
                    _pickerButton.BackgroundColor = BelsavoColor.White20;
                }


                return !eCtrl;
            }
            catch
            {

            }

            return false;
        }


        /// <summary>
        /// Looks up the text for keyString in the localized resources and shows it through
        /// ShowError for 4000 ms.
        /// </summary>
        public void SetlblOpe(string keyString, string message = "")
        {
            var messageControl = AppResources.ResourceManager.GetString(keyString);

            ShowError(messageControl, 4000);
        }


        /// <summary>
        /// Sends a GetUserData request to the SesMng page type, passing the current user object
        /// under the same "UserClass" key used on submit.
        /// </summary>
        public void GetUserData()
        {
            Dictionary<string, object> lcParam = new Dictionary<string, object>()
            {
                {"UserClass", _lcUser }
            };

            OnActRequest(enPagesType.SesMng, enPageRequestType.GetUserData, lcParam);

        }

        /// <summary>
        /// Swaps in the given user object and rebinds every entry to it, because the bindings still
        /// point to the old instance. The picker and the button text are not bound, so they are
        /// refreshed from the new country code. Any exception is swallowed.
        /// </summary>
        public void SetUserData(cUser user)
        {
            try
            {
                _lcUser = user;
                _txtSurname.BindingContext = _lcUser;
                _txtName.BindingContext = _lcUser;
                _txtAddress.BindingContext = _lcUser;
                _txtZip.BindingContext = _lcUser;
                _txtCity.BindingContext = _lcUser;
                _txtEmail.BindingContext = _lcUser;
                _pickerCountry.SelectedItem = _countries.GetCountryFromCode(_lcUser.Country);
                _pickerButton.Text = _countries.GetCountryFromCode(_lcUser.Country);
            }
            catch
            {

            }

        }
    }
}
