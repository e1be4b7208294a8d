/*
 * Builds the wizard page for creating a new thermostat program: a title, a name entry, a pair of
 * toggles choosing daily or weekly, the list of day programs, an error label and a Cancel/Confirm
 * row. NewProgramsViewModel is resolved from the Autofac container and set as BindingContext, so
 * every Binding path (ProgramName, IsDaily, IsWeekly, ThermostatPrograms, CreatedNewProgram and
 * the commands) is read from it. The two toggles write their state back to IsDaily and IsWeekly.
 * List taps set SelectedThermostatProgram. Confirm is shown only while CreatedNewProgram is true,
 * and error text is set from outside through SetlblOpe.
 */
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Wizard.Views
{
    public class NewProgramsView : ViewBase
    {
        #region Private Variables
        private readonly EntryLibPages _myProgram;
        /// <summary>
        /// Error label, written only by SetlblOpe; it starts with no text.
        /// </summary>
        private readonly LabelLibPages _lblOpe;
        private readonly DefaultButton _cmdCancel;
        private readonly DefaultButton _cmdConfirm;
        #endregion

        public NewProgramsView()
        {
            #region View Model
            // One view model per page instance, captured by the ItemSelected lambda below so
            // selection reaches the same object the bindings read.
            var vm = Bootstrapper.Instance.Container.Resolve<NewProgramsViewModel>();

            BindingContext = vm;
            #endregion

            Title = AppResources.WIZARD_THERMOSTAT_PROGRAMS;

            #region Messaggio
            var title = new LabelLibPages
            {
                Text = AppResources.TITLE_START_WIZARD,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            #endregion

            _myProgram = new EntryLibPages
            {
                AutomationId = "myProgram",

                BackgroundColor = BelsavoColor.Gray20,
                TextColor = BelsavoColor.White80,

                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                HeightRequest = 48
            };
            _myProgram.SetBinding(Entry.TextProperty, new Binding("ProgramName"));

            // The object initializer runs after the constructor, so ColorMode ends up as Image
            // here, with the two png files as the on and off images.
            var radioDaily = new ToggleButton(ColorToggleMode.Color)
            {
                ColorMode = ColorToggleMode.Image,
                OnColorSource = "option_on.png",
                OffColorSource = "option_off.png",
                BackgroundColor = Color.Transparent,

                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                IsRadio = true,

                HeightRequest = -1,
                WidthRequest = -1,
                ImageHeightRequest = 20,
                ImageWidthRequest = 30,
                Orientation = ImageOrientation.Left,
                Text = AppResources.WIZARD_PROGRAM_TYPE_DAILY
            };
            radioDaily.SetBinding(ToggleButton.ToggledProperty, new Binding("IsDaily", BindingMode.TwoWay));

            var radioWeek = new ToggleButton(ColorToggleMode.Color)
            {
                ColorMode = ColorToggleMode.Image,
                OnColorSource = "option_on.png",
                OffColorSource = "option_off.png",
                BackgroundColor = Color.Transparent,

                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                IsRadio = true,

                HeightRequest = -1,
                WidthRequest = -1,
                ImageHeightRequest = 20,
                ImageWidthRequest = 30,
                Orientation = ImageOrientation.Left,
                Text = AppResources.WIZARD_PROGRAM_TYPE_WEEKLY
            };
            // Same setup as radioDaily, bound to IsWeekly instead.
            radioWeek.SetBinding(ToggleButton.ToggledProperty, new Binding("IsWeekly", BindingMode.TwoWay));

            #region Error label

            _lblOpe = new LabelLibPages
            {
                TextColor = BelsavoColor.Red,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true)
            };
            #endregion

            var timeline = new DayProgramListView { RowHeight = 60 };
            timeline.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("ThermostatPrograms"));
            timeline.SetBinding(DayProgramListView.EditCommandProperty, new Binding("EditCommand"));
            timeline.SetBinding(DayProgramListView.CopyCommandProperty, new Binding("CopyCommand"));
            // TwoWay, so a colour set on the list is written back to ThermostatProgramsColor as
            // well.
            timeline.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ThermostatProgramsColor", BindingMode.TwoWay));
            timeline.ItemSelected += (sender, e) =>
            {
                // Setting SelectedItem to null below fires ItemSelected again with a null item,
                // which this check ignores.
                if (e.SelectedItem != null)
                {
                    // With as, a row item that is not a ProgramTimeline is stored as null rather
                    // than throwing.
                    vm.SelectedThermostatProgram = e.SelectedItem as ProgramTimeline;
                }
                ((ListView)sender).SelectedItem = null;
            };


            #region Annulla button
            // Cancel is always visible here, since gh has no visibility binding on this page.
            _cmdCancel = new DefaultButton(Galsarel.App.Common.ImageOrientation.Left)
            {
                AutomationId = "cmdEdit",
                Source = "cancel.png",
                FullSize = true,
                BackgroundColor = BelsavoColor.Red,
                HorizontalOptions = LayoutOptions.Start
            };
            _cmdCancel.SetBinding(DefaultButton.ClickCommandProperty, new Binding("CancelCommand"));
            #endregion

            #region Conferma button

            _cmdConfirm = new DefaultButton(Galsarel.App.Common.ImageOrientation.Left)
            {
                AutomationId = "cmdConfirm",
                FullSize = true,
                Source = "img_04.png",
                HorizontalOptions = LayoutOptions.End
            };
            _cmdConfirm.SetBinding(DefaultButton.ClickCommandProperty, new Binding("ConfirmCommand"));
            // Confirm appears only once the view model reports CreatedNewProgram as true.
            _cmdConfirm.SetBinding(DefaultButton.IsVisibleProperty, new Binding("CreatedNewProgram"));
            #endregion

            var bg = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };

            // Two equal star columns, so Cancel takes the left half and Confirm the right half of
            // the bottom row.
            var gh = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            gh.Children.Add(_cmdCancel, 0, 0);
            gh.Children.Add(_cmdConfirm, 1, 0);

            // The star, auto, star columns centre the toggles in the middle column, with daily in
            // the top row and weekly in the 30-high row below.
            var periodType = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = 30 },
                },
                Padding = new Thickness(0, 10)
            };
            periodType.Children.Add(radioDaily, 1, 0);
            periodType.Children.Add(radioWeek, 1, 1);

            // Rows are title (40), name entry (40), the toggle block sized to its content, the
            // list taking all remaining height, then the error label and the button row.
            var col = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions =
                {
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            col.Children.Add(title, 0, 0);
            col.Children.Add(_myProgram, 0, 1);
            col.Children.Add(periodType, 0, 2);
            col.Children.Add(timeline, 0, 3);
            col.Children.Add(_lblOpe, 0, 4);
            col.Children.Add(gh, 0, 5);

            // bg comes first, so it is drawn behind col and fills the whole page.
            Content = new Grid
            {
                Children = { bg, col }
            };
        }

        public void SetlblOpe(string KeyString, string Message)
        {
            // Posts the change to the UI thread, so the label updates after this call returns and
            // callers on any thread can use it.
            Device.BeginInvokeOnMainThread(() =>
            {
                // A null or empty key clears and hides the label, and Message is not shown.
                if (string.IsNullOrEmpty(KeyString))
                {
                    _lblOpe.Text = string.Empty;
                    _lblOpe.IsVisible = false;
                }
                else
                {
                    // The resource text and Message are passed as format arguments, so any braces
                    // in them are shown as written.
                    _lblOpe.Text = string.Format("{0}{1}", AppResources.ResourceManager.GetString(KeyString), Message);
                    // A key missing from the resources makes GetString return null, which Format
                    // writes as empty text, so only Message is shown.
                    _lblOpe.IsVisible = true;
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the page appears, the name entry is unfocused.
            _myProgram.Unfocus();
        }
    }
}
