/*
 * Builds the second registration step as a Xamarin.Forms page where the user ticks acceptance
 * checkboxes and gives or refuses privacy consents before confirming. The constructor seeds
 * integer state fields from an optional cUser and wires each checkbox or option image to a tap
 * handler that flips its field. It then lays the controls out in one of two grids, chosen by
 * Constants.ProjectNumber. On confirm, connectivity is checked, the fields are validated against
 * the same project number, and the consents are copied into a cUser passed to OnActRequest with
 * SaveValue. Document links go through OpenDocument, which also needs connectivity and a data
 * permission, and IsOperationRunning keeps confirm, back and document actions from overlapping.
 */
using CheckConnectivity;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using RESTsrv.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    public class cCreateUserStep2 : cPageMasterTypeContent, IPageMaster
    {
        /// <summary>
        /// User that receives the consent values for the CreateUser and UpdateUserData actions. It
        /// is set by the constructor, by SetUser or by SetContractVersion, and must not be null
        /// when confirm runs one of those actions.
        /// </summary>
        private cUser lcUser;
        /// <summary>
        /// Fixed at construction; selects which branch of the switch in OnConfirmRegisterClicked
        /// builds the user sent to OnActRequest.
        /// </summary>
        private readonly enActionToDo lcActionToDo;
        /// <summary>
        /// Official terms link. Its text depends on the project number, and its LinkClicked opens
        /// the terms document through OpenDocument.
        /// </summary>
        private LabelLinkLibPages cmdTermsCond1;
        private LabelLinkLibPages cmdTermsCond2;
        /// <summary>
        /// Unofficial variants of the two links; they are added to the grid only when
        /// Show_unofficial_link returns true, stacked under the official link.
        /// </summary>
        private LabelLinkLibPages cmdTermsCond1_unofficial;
        private LabelLinkLibPages cmdTermsCond2_unofficial;
        /// <summary>
        /// Set from outside through SetIsContractExpired; when true, confirm forces
        /// ValueimgOptTerm4 to 1 before saving.
        /// </summary>
        private bool isContractExpired;
        /// <summary>
        /// Result label written by SetlblOpe and placed in the row just above the back and confirm
        /// buttons in both layouts.
        /// </summary>
        private Label lblOpe;
        /// <summary>
        /// Checkbox states: 0 means unticked and 1 means ticked. They start at 0 for a new user and
        /// at 1 when a user is passed to the constructor.
        /// </summary>
        private int ValueimgChkTerm1;
        private int ValueimgChkTerm2;
        private int ValueimgChkApprove;
        /// <summary>
        /// Option states: -1 means no choice yet, 0 means refused (Ko image) and 1 means given (Ok
        /// image). Terms 1 to 4 default to 0 as plain ints, while terms 5 and 6 start at -1, so a
        /// new user must pick them before validation passes.
        /// </summary>
        private int ValueimgOptTerm1;
        private int ValueimgOptTerm2;
        private int ValueimgOptTerm3;
        private int ValueimgOptTerm4;
        private int ValueimgOptTerm5 = -1;
        private int ValueimgOptTerm6 = -1;
        /// <summary>
        /// Contract revision stored by SetContractVersion; the UpdateContract branch copies it into
        /// the new cUser's ContractRev.
        /// </summary>
        private int lcNewVersion;
        private int geoloc_enabled;
        /// <summary>
        /// Both services are resolved once in the constructor through DependencyService and used by
        /// CheckInternetConnection and OpenDocument.
        /// </summary>
        readonly cCheckConnectivity _checkConnectivity;
        readonly ICustomApp _customApp;
        /// <summary>
        /// Both fields start as cAppData.Instance; _lcAppData is read by Show_unofficial_link for
        /// the current culture.
        /// </summary>
        internal cAppData AppData = cAppData.Instance;
        private cAppData _lcAppData = cAppData.Instance;

        /// <summary>
        /// The state fields are seeded before any image is built, because every image picks its
        /// initial Source from the field value at construction time.
        /// </summary>
        public cCreateUserStep2(enPagesType PagesType, enActionToDo ActionToDo, cUser UserIn)
        {
            Title = AppResources.PAGENAME_CREATEUSER_STEP2;
            lcActionToDo = ActionToDo;
            lcPagesType = PagesType;

            _checkConnectivity = DependencyService.Get<cCheckConnectivity>();
            _customApp = DependencyService.Get<ICustomApp>();

            // With an existing user, all three checkboxes start ticked and the six privacy fields
            // are copied into the option fields, so the page reopens showing earlier choices. A
            // stored value outside -1, 0 and 1 matches none of the image branches below, and both
            // images of that pair are left without a Source.
            if (UserIn != null)
            {
                lcUser = UserIn;
                ValueimgChkTerm1 = 1;
                ValueimgChkTerm2 = 1;
                ValueimgChkApprove = 1;
                ValueimgOptTerm1 = lcUser.PrivacySatisfaction;
                ValueimgOptTerm2 = lcUser.PrivacyCalravia;
                ValueimgOptTerm3 = lcUser.PrivacyTerzi;
                ValueimgOptTerm4 = lcUser.PrivacyGeolocalization;
                ValueimgOptTerm5 = lcUser.PrivacyMarketing;
                ValueimgOptTerm6 = lcUser.PrivacyProfiling;
            }

            cmdTermsCond1 = new LabelLinkLibPages
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                AutomationId = "cmdTermsCond1"
            };
            // The project-number comparison picks between two resource texts here and again for
            // the privacy link, the whole layout, the validation rules and the profiling field on
            // save.
            if (Constants.ProjectNumber == "704863976209")
                cmdTermsCond1.Text = AppResources.TERMCOND1_OFFICIAL;
            else
                cmdTermsCond1.Text = AppResources.TERMCOND1_OFFICIAL_LG;

            // A tap on this link calls OpenDocument with the terms document type, which also
            // checks connectivity and data permission.
            cmdTermsCond1.LinkClicked += OnTermsAndCondClicked;

            cmdTermsCond1_unofficial = new LabelLinkLibPages
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.UNOFFICIAL_LINK,
                AutomationId = "cmdTermsCond1_unofficial"
            };
            cmdTermsCond1_unofficial.LinkClicked += OnTermsAndCondClicked_unofficial;

            // Created empty; it is filled only when outside code calls SetlblOpe.
            lblOpe = new LabelActionResultLibPages();

            // Checkbox images show on or off from the current field. A value other than 0 or 1
            // would leave Source unset.
            var imgChkTerm1 = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgChkTerm1" };
            if (ValueimgChkTerm1 == 0)
                imgChkTerm1.Source = ImageSource.FromFile("checkbox_off.png");
            if (ValueimgChkTerm1 == 1)
                imgChkTerm1.Source = ImageSource.FromFile("checkbox_on.png");

            // The handler toggles on the stored value: 0 becomes 1, and any other value, including
            // 1, becomes 0. The image is swapped together with the field, so display and state
            // stay in step.
            TapGestureRecognizer cmd_checkTerm1 = new TapGestureRecognizer();
            cmd_checkTerm1.Tapped += (s, e) =>
            {
                if (ValueimgChkTerm1 == 0)
                {
                    imgChkTerm1.Source = ImageSource.FromFile("checkbox_on.png");
                    ValueimgChkTerm1 = 1;
                }
                else
                {
                    imgChkTerm1.Source = ImageSource.FromFile("checkbox_off.png");
                    ValueimgChkTerm1 = 0;
                }
            };
            imgChkTerm1.GestureRecognizers.Add(cmd_checkTerm1);

            // Approval checkbox, driven by ValueimgChkApprove through the recognizer named
            // cmd_checkTerm2. Validation only requires it for the first project number.
            var imgChkApprove = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgChkApprove" };
            if (ValueimgChkApprove == 0)
                imgChkApprove.Source = ImageSource.FromFile("checkbox_off.png");
            if (ValueimgChkApprove == 1)
                imgChkApprove.Source = ImageSource.FromFile("checkbox_on.png");

            TapGestureRecognizer cmd_checkTerm2 = new TapGestureRecognizer();
            cmd_checkTerm2.Tapped += (s, e) =>
            {
                if (ValueimgChkApprove == 0)
                {
                    imgChkApprove.Source = ImageSource.FromFile("checkbox_on.png");
                    ValueimgChkApprove = 1;
                }
                else
                {
                    imgChkApprove.Source = ImageSource.FromFile("checkbox_off.png");
                    ValueimgChkApprove = 0;
                }
            };
            imgChkApprove.GestureRecognizers.Add(cmd_checkTerm2);

            // Each option is a pair of images acting as a radio pair. For example, a field value
            // of 0 shows Ok off and Ko on, and -1 shows both off.
            var imgOptTerm1Ok = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgOptTerm1Ok" };
            var imgOptTerm1Ko = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgOptTerm1Ko" };
            if (ValueimgOptTerm1 == -1)
            {
                imgOptTerm1Ok.Source = "option_off.png";
                imgOptTerm1Ko.Source = "option_off.png";
            }

            if (ValueimgOptTerm1 == 0)
            {
                imgOptTerm1Ok.Source = "option_off.png";
                imgOptTerm1Ko.Source = "option_on.png";
            }

            if (ValueimgOptTerm1 == 1)
            {
                imgOptTerm1Ok.Source = "option_on.png";
                imgOptTerm1Ko.Source = "option_off.png";
            }

            // Tapping Ok always sets the field to 1 and tapping Ko always sets it to 0, whatever
            // the previous value. Once a choice is made, the -1 state cannot be reached again from
            // this page.
            TapGestureRecognizer cmdOptTerm1k = new TapGestureRecognizer();
            cmdOptTerm1k.Tapped += (s, e) =>
            {
                imgOptTerm1Ok.Source = ImageSource.FromFile("option_on.png");
                imgOptTerm1Ko.Source = ImageSource.FromFile("option_off.png");
                ValueimgOptTerm1 = 1;
            };
            TapGestureRecognizer cmdOptTerm1ko = new TapGestureRecognizer();
            cmdOptTerm1ko.Tapped += (s, e) =>
            {
                imgOptTerm1Ok.Source = ImageSource.FromFile("option_off.png");
                imgOptTerm1Ko.Source = ImageSource.FromFile("option_on.png");
                ValueimgOptTerm1 = 0;
            };
            imgOptTerm1Ok.GestureRecognizers.Add(cmdOptTerm1k);
            imgOptTerm1Ko.GestureRecognizers.Add(cmdOptTerm1ko);

            // Same radio-pair pattern for term 2, mirrored into PrivacyCalravia on save.
            var imgOptTerm2Ok = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgOptTerm2Ok" };
            var imgOptTerm2Ko = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgOptTerm2Ko" };
            if (ValueimgOptTerm2 == -1)
            {
                imgOptTerm2Ok.Source = "option_off.png";
                imgOptTerm2Ko.Source = "option_off.png";
            }

            if (ValueimgOptTerm2 == 0)
            {
                imgOptTerm2Ok.Source = "option_off.png";
                imgOptTerm2Ko.Source = "option_on.png";
            }

            if (ValueimgOptTerm2 == 1)
            {
                imgOptTerm2Ok.Source = "option_on.png";
                imgOptTerm2Ko.Source = "option_off.png";
            }

            TapGestureRecognizer cmdOptTerm2k = new TapGestureRecognizer();
            cmdOptTerm2k.Tapped += (s, e) =>
            {
                imgOptTerm2Ok.Source = ImageSource.FromFile("option_on.png");
                imgOptTerm2Ko.Source = ImageSource.FromFile("option_off.png");
                ValueimgOptTerm2 = 1;
            };
            TapGestureRecognizer cmdOptTerm2ko = new TapGestureRecognizer();
            cmdOptTerm2ko.Tapped += (s, e) =>
            {
                imgOptTerm2Ok.Source = ImageSource.FromFile("option_off.png");
                imgOptTerm2Ko.Source = ImageSource.FromFile("option_on.png");
                ValueimgOptTerm2 = 0;
            };
            imgOptTerm2Ok.GestureRecognizers.Add(cmdOptTerm2k);
            imgOptTerm2Ko.GestureRecognizers.Add(cmdOptTerm2ko);

            // Same radio-pair pattern for term 3, mirrored into PrivacyTerzi on save.
            var imgOptTerm3Ok = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgOptTerm3Ok" };
            var imgOptTerm3Ko = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgOptTerm3Ko" };
            if (ValueimgOptTerm3 == -1)
            {
                imgOptTerm3Ok.Source = "option_off.png";
                imgOptTerm3Ko.Source = "option_off.png";
            }

            if (ValueimgOptTerm3 == 0)
            {
                imgOptTerm3Ok.Source = "option_off.png";
                imgOptTerm3Ko.Source = "option_on.png";
            }

            if (ValueimgOptTerm3 == 1)
            {
                imgOptTerm3Ok.Source = "option_on.png";
                imgOptTerm3Ko.Source = "option_off.png";
            }

            TapGestureRecognizer cmdOptTerm3k = new TapGestureRecognizer();
            cmdOptTerm3k.Tapped += (s, e) =>
            {
                imgOptTerm3Ok.Source = ImageSource.FromFile("option_on.png");
                imgOptTerm3Ko.Source = ImageSource.FromFile("option_off.png");
                ValueimgOptTerm3 = 1;
            };
            TapGestureRecognizer cmdOptTerm3ko = new TapGestureRecognizer();
            cmdOptTerm3ko.Tapped += (s, e) =>
            {
                imgOptTerm3Ok.Source = ImageSource.FromFile("option_off.png");
                imgOptTerm3Ko.Source = ImageSource.FromFile("option_on.png");
                ValueimgOptTerm3 = 0;
            };
            imgOptTerm3Ok.GestureRecognizers.Add(cmdOptTerm3k);
            imgOptTerm3Ko.GestureRecognizers.Add(cmdOptTerm3ko);

            // Same radio-pair pattern for term 4. Its value decides SetPhoneDisabledForGeoloc on
            // save and is overwritten with 1 when the contract is expired.
            var imgOptTerm4Ok = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgOptTerm4Ok" };
            var imgOptTerm4Ko = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgOptTerm3Ko" };
            if (ValueimgOptTerm4 == -1)
            {
                imgOptTerm4Ok.Source = "option_off.png";
                imgOptTerm4Ko.Source = "option_off.png";
            }

            if (ValueimgOptTerm4 == 0)
            {
                imgOptTerm4Ok.Source = "option_off.png";
                imgOptTerm4Ko.Source = "option_on.png";
            }

            if (ValueimgOptTerm4 == 1)
            {
                imgOptTerm4Ok.Source = "option_on.png";
                imgOptTerm4Ko.Source = "option_off.png";
            }

            TapGestureRecognizer cmdOptTerm4k = new TapGestureRecognizer();
            cmdOptTerm4k.Tapped += (s, e) =>
            {
                imgOptTerm4Ok.Source = ImageSource.FromFile("option_on.png");
                imgOptTerm4Ko.Source = ImageSource.FromFile("option_off.png");
                ValueimgOptTerm4 = 1;
            };
            TapGestureRecognizer cmdOptTerm4ko = new TapGestureRecognizer();
            cmdOptTerm4ko.Tapped += (s, e) =>
            {
                imgOptTerm4Ok.Source = ImageSource.FromFile("option_off.png");
                imgOptTerm4Ko.Source = ImageSource.FromFile("option_on.png");
                ValueimgOptTerm4 = 0;
            };
            imgOptTerm4Ok.GestureRecognizers.Add(cmdOptTerm4k);
            imgOptTerm4Ko.GestureRecognizers.Add(cmdOptTerm4ko);

            // Term 5 pair, saved as PrivacyMarketing. Both layouts place it under the marketing
            // consent text, and both validation branches require it to be other than -1.
            var imgOptTerm5Ok = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgOptTerm1Ok" };
            var imgOptTerm5Ko = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgOptTerm1Ko" };
            if (ValueimgOptTerm5 == -1)
            {
                imgOptTerm5Ok.Source = "option_off.png";
                imgOptTerm5Ko.Source = "option_off.png";
            }

            if (ValueimgOptTerm5 == 0)
            {
                imgOptTerm5Ok.Source = "option_off.png";
                imgOptTerm5Ko.Source = "option_on.png";
            }

            if (ValueimgOptTerm5 == 1)
            {
                imgOptTerm5Ok.Source = "option_on.png";
                imgOptTerm5Ko.Source = "option_off.png";
            }

            TapGestureRecognizer cmdOptTerm5k = new TapGestureRecognizer();
            cmdOptTerm5k.Tapped += (object sender, EventArgs e) =>
            {
                imgOptTerm5Ok.Source = ImageSource.FromFile("option_on.png");
                imgOptTerm5Ko.Source = ImageSource.FromFile("option_off.png");
                ValueimgOptTerm5 = 1;
            };
            TapGestureRecognizer cmdOptTerm5ko = new TapGestureRecognizer();
            cmdOptTerm5ko.Tapped += (object sender, EventArgs e) =>
            {
                imgOptTerm5Ok.Source = ImageSource.FromFile("option_off.png");
                imgOptTerm5Ko.Source = ImageSource.FromFile("option_on.png");
                ValueimgOptTerm5 = 0;
            };
            imgOptTerm5Ok.GestureRecognizers.Add(cmdOptTerm5k);
            imgOptTerm5Ko.GestureRecognizers.Add(cmdOptTerm5ko);

            // Term 6 pair, saved as PrivacyProfiling. Only the first-project layout places these
            // images, and only that project's validation requires a choice.
            var imgOptTerm6Ok = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgOptTerm1Ok" };
            var imgOptTerm6Ko = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgOptTerm1Ko" };
            if (ValueimgOptTerm6 == -1)
            {
                imgOptTerm6Ok.Source = "option_off.png";
                imgOptTerm6Ko.Source = "option_off.png";
            }

            if (ValueimgOptTerm6 == 0)
            {
                imgOptTerm6Ok.Source = "option_off.png";
                imgOptTerm6Ko.Source = "option_on.png";
            }

            if (ValueimgOptTerm6 == 1)
            {
                imgOptTerm6Ok.Source = "option_on.png";
                imgOptTerm6Ko.Source = "option_off.png";
            }

            TapGestureRecognizer cmdOptTerm6k = new TapGestureRecognizer();
            cmdOptTerm6k.Tapped += (object sender, EventArgs e) =>
            {
                imgOptTerm6Ok.Source = ImageSource.FromFile("option_on.png");
                imgOptTerm6Ko.Source = ImageSource.FromFile("option_off.png");
                ValueimgOptTerm6 = 1;
            };
            TapGestureRecognizer cmdOptTerm6ko = new TapGestureRecognizer();
            cmdOptTerm6ko.Tapped += (object sender, EventArgs e) =>
            {
                imgOptTerm6Ok.Source = ImageSource.FromFile("option_off.png");
                imgOptTerm6Ko.Source = ImageSource.FromFile("option_on.png");
                ValueimgOptTerm6 = 0;
            };
            imgOptTerm6Ok.GestureRecognizers.Add(cmdOptTerm6k);
            imgOptTerm6Ko.GestureRecognizers.Add(cmdOptTerm6ko);

            // Privacy policy link, built like the terms link: project-dependent text and a handler
            // that goes through OpenDocument.
            cmdTermsCond2 = new LabelLinkLibPages
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                AutomationId = "cmdTermsCond2"
            };
            if (Constants.ProjectNumber == "704863976209")
                cmdTermsCond2.Text = AppResources.TERMCOND2_OFFICIAL;
            else
                cmdTermsCond2.Text = AppResources.TERMCOND2_OFFICIAL_LG;

            cmdTermsCond2.LinkClicked += OnPrivacyPolicyClicked;

            cmdTermsCond2_unofficial = new LabelLinkLibPages
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.UNOFFICIAL_LINK,
                AutomationId = "cmdTermsCond2_unofficial"
            };
            cmdTermsCond2_unofficial.LinkClicked += OnPrivacyPolicyClicked_unofficial;

            // Second acceptance checkbox. Both validation branches reject a value of 0, so it must
            // be ticked in either layout.
            var imgChkTerm2 = new Image { WidthRequest = 28, HeightRequest = 28, AutomationId = "imgChkTerm2" };

            if (ValueimgChkTerm2 == 0)
                imgChkTerm2.Source = ImageSource.FromFile("checkbox_off.png");
            if (ValueimgChkTerm2 == 1)
                imgChkTerm2.Source = ImageSource.FromFile("checkbox_on.png");

            // Toggles ValueimgChkTerm2 with the same rule as the first checkbox.
            TapGestureRecognizer cmd_checkTerm3 = new TapGestureRecognizer();
            cmd_checkTerm3.Tapped += (s, e) =>
            {
                if (ValueimgChkTerm2 == 0)
                {
                    imgChkTerm2.Source = ImageSource.FromFile("checkbox_on.png");
                    ValueimgChkTerm2 = 1;
                }
                else
                {
                    imgChkTerm2.Source = ImageSource.FromFile("checkbox_off.png");
                    ValueimgChkTerm2 = 0;
                }
            };
            imgChkTerm2.GestureRecognizers.Add(cmd_checkTerm3);

            var lblTitle = new LabelTitleLibPages
            {
                Text = AppResources.TITLE_REGISTRATION,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Back only pops the page; nothing chosen here is saved.
            var cmdBack = new DefaultButton(ImageOrientation.Left)
            {
                Source = "ic_Back.png",
                Text = AppResources.BACK,
                AutomationId = "cmdBack",
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 35)
            };
            cmdBack.Clicked += OnBackButtonClicked;

            // Confirm runs the connectivity check, validation and save flow in
            // OnConfirmRegisterClicked.
            var cmdConfirmRegister = new DefaultButton(ImageOrientation.Left)
            {
                Source = "btn_login.png",
                Text = AppResources.CONFIRM_REGISTER,
                AutomationId = "cmdConfirmRegister",
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 35)
            };
            cmdConfirmRegister.Clicked += OnConfirmRegisterClicked;

            // These sixteen row definitions serve the first-project layout, which fills rows 0 to
            // 15 in column 0. The other branch replaces them before adding anything.
            var cvwFinalize = new Grid
            {
                Margin = new Thickness(15, 15, 15, 0),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            // Children.Add(view, column, row) places each view in column 0 of the given row.
            var menu2 = cvwFinalize.Children;

            // Row order for this project: title, terms link, terms checkbox, approval text,
            // approval checkbox, privacy link, privacy intro, marketing text, two marketing
            // options, profiling text, two profiling options, privacy checkbox, result label and
            // buttons.
            if (Constants.ProjectNumber == "704863976209")
            {
                menu2.Add(lblTitle, 0, 0);

                // When the unofficial link applies, the official and unofficial links are stacked
                // vertically in one cell, so the row count stays the same.
                if (Show_unofficial_link() == true)
                {
                    var horizatnalOBLigal = new StackLayout { Orientation = StackOrientation.Vertical };
                    horizatnalOBLigal.Children.Add(cmdTermsCond1);
                    horizatnalOBLigal.Children.Add(cmdTermsCond1_unofficial);
                    horizatnalOBLigal.Padding = new Thickness(20, 0, 20, 0);
                    StackLayout horizatnalOBLigal_unofficial = horizatnalOBLigal;
                    menu2.Add(horizatnalOBLigal_unofficial, 0, 1);
                }
                else
                    menu2.Add(cmdTermsCond1, 0, 1);

                // The terms checkbox and its text sit side by side, so a tap on the image toggles
                // ValueimgChkTerm1.
                var stackOpeTerm1 = new StackLayout { Orientation = StackOrientation.Horizontal };
                stackOpeTerm1.Children.Add(imgChkTerm1);
                stackOpeTerm1.Children.Add(new LabelLibPages
                {
                    Text = AppResources.OPT_TERM_CONDITION_1_OFFICIAL,
                    HorizontalTextAlignment = TextAlignment.Start
                });
                stackOpeTerm1.Padding = new Thickness(20, 0, 20, 0);
                menu2.Add(stackOpeTerm1, 0, 2);

                var lblTextChkApprove = new LabelLibPages
                {
                    Text = AppResources.OPT_CONTRACT_APPROVE_OFFICIAL,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                menu2.Add(lblTextChkApprove, 0, 3);

                // Approval checkbox row; its value is ValueimgChkApprove.
                var stackOpeTerm2 = new StackLayout { Orientation = StackOrientation.Horizontal };
                stackOpeTerm2.Children.Add(imgChkApprove);
                stackOpeTerm2.Children.Add(new LabelLibPages
                {
                    Text = AppResources.ACCEPT_OFFICIAL,
                    HorizontalTextAlignment = TextAlignment.Start
                });
                stackOpeTerm2.Padding = new Thickness(20, 0, 20, 0);
                menu2.Add(stackOpeTerm2, 0, 4);

                // Show_unofficial_link is evaluated again; it reads the current culture each call,
                // so both link rows follow the same rule.
                if (Show_unofficial_link() == true)
                {
                    var horizatnalOBPrivacy = new StackLayout { Orientation = StackOrientation.Vertical };
                    horizatnalOBPrivacy.Children.Add(cmdTermsCond2);
                    horizatnalOBPrivacy.Children.Add(cmdTermsCond2_unofficial);
                    horizatnalOBPrivacy.Padding = new Thickness(20, 0, 20, 0);
                    StackLayout horizatnalOBPrivacy_unofficial = horizatnalOBPrivacy;
                    menu2.Add(horizatnalOBPrivacy_unofficial, 0, 5);
                }
                else
                    menu2.Add(cmdTermsCond2, 0, 5);

                LabelLibPages LblConsensoPrivacy = new LabelLibPages
                {
                    Text = AppResources.CONSENT_PRIVACY_INTRODUCION,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                menu2.Add(LblConsensoPrivacy, 0, 6);

                var LblConsensoPrivacyMarketing = new LabelLibPages
                {
                    Text = AppResources.CONSENT_PRIVACY_MARKETING,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                menu2.Add(LblConsensoPrivacyMarketing, 0, 7);

                // The Ok and Ko images of term 5 go in separate rows, each with its own label.
                // Together they still form one radio pair through the shared field.
                var stackConsentMarketingOk = new StackLayout { Orientation = StackOrientation.Horizontal };
                stackConsentMarketingOk.Children.Add(imgOptTerm5Ok);
                stackConsentMarketingOk.Children.Add(new LabelLibPages
                {
                    Text = AppResources.GIVE_CONSENT_OFFICIAL
                });
                stackConsentMarketingOk.Padding = new Thickness(20, 5, 20, 5);
                StackLayout cmdConsentMarketingOk = stackConsentMarketingOk;
                menu2.Add(cmdConsentMarketingOk, 0, 8);

                var stackConsentMarketingKo = new StackLayout { Orientation = StackOrientation.Horizontal };
                stackConsentMarketingKo.Children.Add(imgOptTerm5Ko);
                stackConsentMarketingKo.Children.Add(new LabelLibPages
                {
                    Text = AppResources.NOTGIVE_CONSENT_OFFICIAL
                });
                stackConsentMarketingKo.Padding = new Thickness(20, 5, 20, 5);
                StackLayout cmdConsentMarketingKo = stackConsentMarketingKo;
                menu2.Add(cmdConsentMarketingKo, 0, 9);

                var lblMarketing = new LabelLibPages
                {
                    Text = AppResources.CONSENT_PRIVACY_PROFILING,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                menu2.Add(lblMarketing, 0, 10);

                // Profiling consent pair (term 6), present only in this layout.
                var stackConsentOk = new StackLayout { Orientation = StackOrientation.Horizontal };
                stackConsentOk.Children.Add(imgOptTerm6Ok);
                stackConsentOk.Children.Add(new LabelLibPages
                {
                    Text = AppResources.GIVE_CONSENT_OFFICIAL
                });
                stackConsentOk.Padding = new Thickness(20, 5, 20, 5);
                StackLayout cmdConsentOk = stackConsentOk;
                menu2.Add(cmdConsentOk, 0, 11);

                var stackConsentKo = new StackLayout { Orientation = StackOrientation.Horizontal };
                stackConsentKo.Children.Add(imgOptTerm6Ko);
                stackConsentKo.Children.Add(new LabelLibPages
                {
                    Text = AppResources.NOTGIVE_CONSENT_OFFICIAL
                });
                stackConsentKo.Padding = new Thickness(20, 5, 20, 5);
                StackLayout cmdConsentKo = stackConsentKo;
                menu2.Add(cmdConsentKo, 0, 12);

                // The -5 bottom padding pulls the next row, the result label, slightly closer to
                // this checkbox.
                var stackOpeTerm3 = new StackLayout { Orientation = StackOrientation.Horizontal };
                stackOpeTerm3.Children.Add(imgChkTerm2);
                stackOpeTerm3.Children.Add(new LabelLibPages
                {
                    Text = AppResources.OPT_TERM_CONDITION_2_OFFICIAL,
                    HorizontalTextAlignment = TextAlignment.Start
                });
                stackOpeTerm3.Padding = new Thickness(20, 0, 20, -5);
                StackLayout stackOpeTerm3_OK = stackOpeTerm3;
                menu2.Add(stackOpeTerm3_OK, 0, 13);

                menu2.Add(lblOpe, 0, 14);
                // Button bar with two equal star columns: back on the left and confirm on the
                // right.
                var cvwCmd2 = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition{ Width = GridLength.Star },
                        new ColumnDefinition{ Width = GridLength.Star }
                    }
                };
                var menu3 = cvwCmd2.Children;
                menu3.Add(cmdBack, 0, 0);
                menu3.Add(cmdConfirmRegister, 1, 0);

                menu2.Add(cvwCmd2, 0, 15);
            }
            else
            {
                // The second layout uses ten rows, 0 to 9. The final star row gives the button
                // grid the remaining height, so its End alignment pushes the buttons down.
                cvwFinalize.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = GridLength.Star }
                };

                menu2.Add(lblTitle, 0, 0);

                if (Show_unofficial_link() == true)
                {
                    var horizatnalOBLigal = new StackLayout { Orientation = StackOrientation.Vertical };
                    horizatnalOBLigal.Children.Add(cmdTermsCond1);
                    horizatnalOBLigal.Children.Add(cmdTermsCond1_unofficial);
                    horizatnalOBLigal.Padding = new Thickness(20, 0, 20, 0);
                    StackLayout horizatnalOBLigal_unofficial = horizatnalOBLigal;
                    menu2.Add(horizatnalOBLigal_unofficial, 0, 1);
                }
                else
                    menu2.Add(cmdTermsCond1, 0, 1);

                // The same imgChkTerm1 instance is reused with the LG text. Only one branch runs,
                // so the view gets a single parent.
                var stackOpeTerm2 = new StackLayout { Orientation = StackOrientation.Horizontal };
                stackOpeTerm2.Children.Add(imgChkTerm1);
                stackOpeTerm2.Children.Add(new LabelLibPages
                {
                    Text = AppResources.OPT_TERM_CONDITION_1_OFFICIAL_LG,
                    HorizontalTextAlignment = TextAlignment.Start
                });
                stackOpeTerm2.Padding = new Thickness(20, 0, 20, 0);
                menu2.Add(stackOpeTerm2, 0, 2);

                // Privacy link row for this layout, with the same unofficial stacking rule.
                if (Show_unofficial_link() == true)
                {
                    var horizatnalOBPrivacy = new StackLayout { Orientation = StackOrientation.Vertical };
                    horizatnalOBPrivacy.Children.Add(cmdTermsCond2);
                    horizatnalOBPrivacy.Children.Add(cmdTermsCond2_unofficial);
                    horizatnalOBPrivacy.Padding = new Thickness(20, 0, 20, 0);
                    StackLayout horizatnalOBPrivacy_unofficial = horizatnalOBPrivacy;
                    menu2.Add(horizatnalOBPrivacy_unofficial, 0, 3);
                }
                else
                    menu2.Add(cmdTermsCond2, 0, 3);

                var stackOpeTerm3 = new StackLayout { Orientation = StackOrientation.Horizontal };
                stackOpeTerm3.Children.Add(imgChkTerm2);
                stackOpeTerm3.Children.Add(new LabelLibPages
                {
                    Text = AppResources.OPT_TERM_CONDITION_2_OFFICIAL_LG,
                    HorizontalTextAlignment = TextAlignment.Start
                });
                stackOpeTerm3.Padding = new Thickness(20, 0, 20, -5);
                StackLayout stackOpeTerm3_OK = stackOpeTerm3;
                menu2.Add(stackOpeTerm3_OK, 0, 4);

                // Only the marketing consent (term 5) is offered in this layout, matching the
                // second validation list, which has no term 6 or approval check.
                var lblMarketing = new LabelLibPages
                {
                    Text = AppResources.CONSENT_PRIVACY_MARKETING_LG,
                    HorizontalTextAlignment = TextAlignment.Start
                };

                menu2.Add(lblMarketing, 0, 5);

                var stackConsentMarketingOk = new StackLayout { Orientation = StackOrientation.Horizontal };
                stackConsentMarketingOk.Children.Add(imgOptTerm5Ok);
                stackConsentMarketingOk.Children.Add(new LabelLibPages
                {
                    Text = AppResources.GIVE_CONSENT_OFFICIAL_LG
                });
                stackConsentMarketingOk.Padding = new Thickness(20, 5, 20, 5);
                StackLayout cmdConsentMarketingOk = stackConsentMarketingOk;
                menu2.Add(cmdConsentMarketingOk, 0, 6);

                var stackConsentMarketingKo = new StackLayout { Orientation = StackOrientation.Horizontal };
                stackConsentMarketingKo.Children.Add(imgOptTerm5Ko);
                stackConsentMarketingKo.Children.Add(new LabelLibPages
                {
                    Text = AppResources.NOTGIVE_CONSENT_OFFICIAL_LG
                });
                stackConsentMarketingKo.Padding = new Thickness(20, 5, 20, 5);
                StackLayout cmdConsentMarketingKo = stackConsentMarketingKo;
                menu2.Add(cmdConsentMarketingKo, 0, 7);

                // Result label in row 8 and buttons in row 9.
                menu2.Add(lblOpe, 0, 8);
                var cvwCmd2 = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition{ Width = GridLength.Star },
                        new ColumnDefinition{ Width = GridLength.Star }
                    }
                };
                var menu3 = cvwCmd2.Children;
                menu3.Add(cmdBack, 0, 0);
                menu3.Add(cmdConfirmRegister, 1, 0);

                menu2.Add(cvwCmd2, 0, 9);
            }

            // The background image and the scroll view share the single cell of cvwBackground. The
            // scroll view, added second, draws over the stretched image.
            var cmdBack_bg = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            var svrcmd = new ScrollView { Content = cvwFinalize };

            var cvwBackground = new Grid();
            cvwBackground.Children.Add(cmdBack_bg);
            cvwBackground.Children.Add(svrcmd);
            Content = cvwBackground;
        }

        /// <summary>
        /// Event handlers are async void because LinkClicked expects a void delegate. Each one only
        /// passes its document type to OpenDocument.
        /// </summary>
        private async void OnTermsAndCondClicked(object sender, EventArgs e)
        {
            await OpenDocument(enPageRequestType.ShowDocument_DetailsTRND);
        }

        private async void OnTermsAndCondClicked_unofficial(object sender, EventArgs e)
        {
            await OpenDocument(enPageRequestType.ShowDocument_DetailsTRND_unofficial);
        }

        private async void OnPrivacyPolicyClicked(object sender, EventArgs e)
        {
            await OpenDocument(enPageRequestType.ShowDocument_DetailsPP);
        }

        private async void OnPrivacyPolicyClicked_unofficial(object sender, EventArgs e)
        {
            await OpenDocument(enPageRequestType.ShowDocument_DetailsPP_unofficial);
        }

        /// <summary>
        /// The resource is looked up by KeyString and Message is appended.
        /// ResourceManager.GetString returns null for an unknown key, and null concatenated with
        /// Message leaves just Message.
        /// </summary>
        public void SetlblOpe(string KeyString, string Message)
        {
            lblOpe.Text = string.Format(AppResources.ResourceManager.GetString(KeyString) + Message);
            lblOpe.HeightRequest = 50;
        }

        /// <summary>
        /// Replaces the user the CreateUser and UpdateUserData branches write into; it should be
        /// called before confirm when no user was passed to the constructor.
        /// </summary>
        public void SetUser(cUser User)
        {
            lcUser = User;
        }

        /// <summary>
        /// Only read on confirm, so it can be set any time before the user taps confirm.
        /// </summary>
        public void SetIsContractExpired(bool IsContractExpired)
        {
            isContractExpired = IsContractExpired;
        }

        /// <summary>
        /// Stores the revision for UpdateContract and also stamps it on lcUser. If no user exists
        /// yet, it creates an empty cUser, so the Create and Update branches then have a user to
        /// fill.
        /// </summary>
        public void SetContractVersion(int NewVersion)
        {
            lcNewVersion = NewVersion;
            if (lcUser == null)
            {
                lcUser = new cUser();
            }
            lcUser.ContractRev = NewVersion;
        }

        /// <summary>
        /// Flow: guard against a running operation, check connectivity, show a spinner, validate,
        /// save on a background task, then stop the spinner and release the guard after a delay.
        /// </summary>
        private async void OnConfirmRegisterClicked(object sender, EventArgs e)
        {
            // A second tap while an operation is in progress is ignored until
            // SetToFalseIsOperationRunning clears the flag.
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                // CheckInternetConnection shows its own spinner and error message. When it returns
                // false, nothing else runs except the delayed flag reset.
                if (await CheckInternetConnection())
                {
                    await ShowSpinningOperationAsync(AppResources.CONFIRM_REGISTER);

                    // Validation depends on the project number. Worked case for the first project
                    // with a new user: fields 1 to 4 are 0, not -1, so they pass. The user must
                    // tick all three checkboxes and choose both term 5 and term 6. For a project
                    // number matching neither constant, the condition stays false and nothing is
                    // checked.
                    bool disclaimerCondition = false;
                    if (Constants.ProjectNumber == "704863976209")
                        disclaimerCondition = ValueimgChkTerm1 == 0 ||
                                    ValueimgChkTerm2 == 0 ||
                                    ValueimgChkApprove == 0 ||
                                    ValueimgOptTerm1 == -1 ||
                                    ValueimgOptTerm2 == -1 ||
                                    ValueimgOptTerm3 == -1 ||
                                    ValueimgOptTerm4 == -1 ||
                                    ValueimgOptTerm5 == -1 ||
                                    ValueimgOptTerm6 == -1;
                    else if (Constants.ProjectNumber == "858441248210")
                        disclaimerCondition = ValueimgChkTerm1 == 0 ||
                                    ValueimgChkTerm2 == 0 ||
                                    ValueimgOptTerm1 == -1 ||
                                    ValueimgOptTerm2 == -1 ||
                                    ValueimgOptTerm3 == -1 ||
                                    ValueimgOptTerm4 == -1 ||
                                    ValueimgOptTerm5 == -1;

                    // On failure only the error is shown; nothing is saved, and the spinner is
                    // still stopped below.
                    if (disclaimerCondition)
                        ShowError(AppResources.ACCEPTCONDITION, 2000);
                    else
                    {
                        // An expired contract forces term 4 to 1 whatever was chosen, which also
                        // makes SetPhoneDisabledForGeoloc false below.
                        if (isContractExpired)
                            ValueimgOptTerm4 = 1;

                        // UpdateUserData and CreateUser share one branch that fills lcUser, while
                        // UpdateContract builds a fresh user. Any other value saves nothing.
                        switch (lcActionToDo)
                        {
                            case enActionToDo.UpdateUserData:
                            case enActionToDo.CreateUser:
                                // The work runs on a thread-pool task that is awaited, so the
                                // spinner is stopped only after OnActRequest has been called from
                                // that background thread.
                                await Task.Factory.StartNew(() =>
                                {
                                    // The flag is true only when term 4 is exactly 0. A value of
                                    // 1, or -1 where validation was skipped, leaves it false.
                                    cAppData.Instance.SetPhoneDisabledForGeoloc = ValueimgOptTerm4 == 0;
                                    cAppData.SaveAppData(cAppData.Instance);

                                    // Agreement is always set to 1 here; the privacy fields are
                                    // copied one for one from the option fields. PrivacyProfiling
                                    // is copied only for the first project number, so other
                                    // projects keep the user's earlier value.
                                    lcUser.Agreement = 1;
                                    lcUser.PrivacyCalravia = ValueimgOptTerm2;
                                    lcUser.PrivacySatisfaction = ValueimgOptTerm1;
                                    lcUser.PrivacyTerzi = ValueimgOptTerm3;
                                    lcUser.PrivacyGeolocalization = ValueimgOptTerm4;
                                    lcUser.PrivacyMarketing = ValueimgOptTerm5;
                                    if (Constants.ProjectNumber == "704863976209")
                                        lcUser.PrivacyProfiling = ValueimgOptTerm6;
                                    // Note gets a platform-tagged version string from AppVersion.
                                    lcUser.Note = AppVersion();

                                    cAppDataLogin.SaveAppData(cAppDataLogin.Instance);

                                    // The receiver gets the user under the key "UserClass"
                                    // together with the SaveValue request type.
                                    OnActRequest(lcPagesType, enPageRequestType.SaveValue, new Dictionary<string, object>
                                    {
                                        { "UserClass", lcUser }
                                    });
                                });
                                break;

                            case enActionToDo.UpdateContract:
                                // The contract branch sends a new cUser holding only the consent
                                // values, Agreement 1, the stored revision and the version note,
                                // not lcUser.
                                await Task.Factory.StartNew(() =>
                                {
                                    cAppData.Instance.SetPhoneDisabledForGeoloc = ValueimgOptTerm4 == 0;
                                    cAppData.SaveAppData(cAppData.Instance);

                                    cUser User = new cUser
                                    {
                                        Agreement = 1,
                                        PrivacyCalravia = ValueimgOptTerm2,
                                        PrivacySatisfaction = ValueimgOptTerm1,
                                        PrivacyTerzi = ValueimgOptTerm3,
                                        ContractRev = lcNewVersion,
                                        PrivacyGeolocalization = ValueimgOptTerm4,
                                        PrivacyMarketing = ValueimgOptTerm5,
                                        PrivacyProfiling = ValueimgOptTerm6,
                                        Note = AppVersion()
                                    };

                                    if (Constants.ProjectNumber == "704863976209")
                                        User.PrivacyProfiling = ValueimgOptTerm6;
                                    OnActRequest(lcPagesType, enPageRequestType.SaveValue, new Dictionary<string, object>
                                    {
                                        {
                                            "UserClass",
                                            User
                                        }
                                    });
                                });
                                break;
                        }
                    }

                    // Both the async and the plain stop calls run after the switch, on success and
                    // on validation failure alike.
                    await StopSpinningOperationAsync();
                    StopSpinningOperation();
                }

                // The guard is released after the value 1000 is passed, not at once, so quick
                // repeated taps stay ignored for that window.
                SetToFalseIsOperationRunning(1000);
            }
        }

        /// <summary>
        /// Builds the tag from the runtime platform. For example, Android with an app version of
        /// "1.0" gives "thermostat-android-1.0". Any exception while reading the version falls back
        /// to plain "thermostat".
        /// </summary>
        public string AppVersion()
        {
            string appVersion = "";
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case "Android":
                        appVersion = "thermostat-android-" + cAppData.Instance.AppVersion;
                        break;

                    case "iOS":
                        appVersion = "thermostat-ios-" + cAppData.Instance.AppVersion;
                        break;

                    default:
                        appVersion = "thermostat-" + cAppData.Instance.AppVersion;
                        break;
                }
            }
            catch (Exception)
            { appVersion = "thermostat"; }

            return appVersion;
        }

        /// <summary>
        /// PopAsync is not awaited; the guard is then released using OperationDelay, so a double
        /// tap cannot pop twice.
        /// </summary>
        private void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                Navigation.PopAsync();

                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        /// <summary>
        /// The spinner is stopped before the error is shown, so the message is not hidden behind
        /// it. The connection result is returned unchanged to the caller.
        /// </summary>
        private async Task<bool> CheckInternetConnection()
        {
            await ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);

            bool connection = await _checkConnectivity.CheckConnection();

            await StopSpinningOperationAsync();

            if (!connection)
            {
                ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 2000);
            }

            return connection;
        }

        /// <summary>
        /// Numeric values 1 to 3; the constructor stores one, and confirm switches on it.
        /// </summary>
        public enum enActionToDo
        {
            UpdateUserData = 1,
            CreateUser = 2,
            UpdateContract = 3
        }

        /// <summary>
        /// Decides by substring tests on the current culture string. For the first project number,
        /// an empty culture or one containing "it" or "en" hides the unofficial link; for any other
        /// project, "fr" or "en" hides it. For example, "de-DE" shows the link in both cases, and
        /// "fr-FR" shows it only for the first project.
        /// </summary>
        private bool Show_unofficial_link()
        {
            string curr_culture = _lcAppData.CurrentCulture;
            if (Constants.ProjectNumber == "704863976209")
            {
                if (String.IsNullOrEmpty(curr_culture) || curr_culture.Contains("it") || curr_culture.Contains("en"))
                {
                    return false;
                }
            }
            else
            {
                if (String.IsNullOrEmpty(curr_culture) || curr_culture.Contains("fr") || curr_culture.Contains("en"))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Shares the IsOperationRunning guard with confirm and back. With connectivity and the
        /// data permission granted, it raises OnActRequest with the given document type and no
        /// parameters.
        /// </summary>
        private async Task OpenDocument(enPageRequestType pageType)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                bool isInternetAvailable = await CheckInternetConnection();

                if (isInternetAvailable)
                {
                    if (_customApp.IsDataPermissionGranted())
                    {
                        OnActRequest(lcPagesType, pageType, null);
                    }
                    else
                    {
                        // Without the permission, an alert explains the need. Its callback opens
                        // the system settings when a rationale should be shown, and otherwise asks
                        // for the permission directly. The document is not opened in this call, so
                        // the user has to tap the link again once the permission is granted.
                        bool shouldShowRequestPermissionRationale = _customApp.ShouldShowRequestPermissionRationale(enPhonePermissionTypes.Data);

                        string alertText = shouldShowRequestPermissionRationale ? AppResources.DATA_PERMISSION_SETTINGS : AppResources.DATA_PERMISSION;
                        var syncFusionAlert = new SyncFusionAlert(AppResources.PHONE_PERMISSION_TITLE, alertText, AppResources.OK, null);
                        syncFusionAlert.Show(() =>
                        {
                            if (shouldShowRequestPermissionRationale)
                            {
                                _customApp.OpenPermissionSettings();
                            }
                            else
                            {
                                _customApp.RequestDataPermission();
                            }
                        });
                    }
                }

                // The guard is released after the same delay whether the document request was
                // raised, the permission alert was shown or the connection failed.
                SetToFalseIsOperationRunning(1000);
            }
        }
    }
}
