/*
 * Builds the wizard page for editing a thermostat program: a title, a name entry, a list of day
 * programs, an error label and the buttons at the bottom. The constructor resolves
 * EditProgramViewModel from the Autofac container and sets it as BindingContext, so every Binding
 * path below (ProgramName, ThermostatPrograms, EditCommand, ConfirmCommand and the rest) is read
 * from that one view model. Taps on list rows are passed to the view model's
 * SelectedThermostatProgram. Error text is set from outside through SetlblOpe.
 * OkCancelButtonsVisible drives both the Cancel/Confirm pair and, through NegationConverter, the
 * OK button that shares their row.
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
    public class EditProgramView : ViewBase
    {
        #region Private Variables
        private readonly EntryLibPages _myProgram;
        /// <summary>
        /// Error label, written only by SetlblOpe; until that is first called it shows no text.
        /// </summary>
        private readonly LabelLibPages _lblOpe;
        private readonly DefaultButton _cmdConfirm;
        private readonly DefaultButton _cmdCancel;
        /// <summary>
        /// Second confirm button, bound to the same ConfirmCommand as _cmdConfirm but with its own
        /// visibility rule.
        /// </summary>
        private readonly DefaultButton _cmdOk;
        #endregion

        public EditProgramView()
        {
            #region View Model
            // The view model is resolved once per page instance, and the lambda below keeps this
            // local, so row selection reaches the same object the bindings use.
            var vm = Bootstrapper.Instance.Container.Resolve<EditProgramViewModel>();

            BindingContext = vm;
            #endregion

            Title = AppResources.WIZARD_THERMOSTAT_PROGRAMS;

            #region Messaggio
            var title = new LabelLibPages
            {
                Text = AppResources.WIZARD_TITLE_EDITPROGRAM,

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
            // Without a BindingMode this uses the Entry text property's default mode, so typed
            // text flows back to ProgramName.
            _myProgram.SetBinding(Entry.TextProperty, new Binding("ProgramName"));

            var timeline = new DayProgramListView { RowHeight = 60 };
            timeline.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("ThermostatPrograms"));
            timeline.SetBinding(DayProgramListView.EditCommandProperty, new Binding("EditCommand"));
            timeline.SetBinding(DayProgramListView.CopyCommandProperty, new Binding("CopyCommand"));
            // TwoWay means a background colour set on the list itself is also written back to
            // ThermostatProgramsColor.
            timeline.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ThermostatProgramsColor", BindingMode.TwoWay));
            timeline.ItemSelected += (sender, e) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with null, and this check
                // skips that second call.
                if (e.SelectedItem != null)
                {
                    // A direct cast, so a row item that is not a ProgramTimeline throws
                    // InvalidCastException here.
                    vm.SelectedThermostatProgram = (ProgramTimeline)e.SelectedItem;
                }
                ((ListView)sender).SelectedItem = null;
            };


            #region Error label

            _lblOpe = new LabelLibPages
            {
                TextColor = BelsavoColor.Red,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true)
            };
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
            #endregion

            #region Annulla button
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

            #region OK button
            _cmdOk = new DefaultButton(Galsarel.App.Common.ImageOrientation.Left)
            {
                AutomationId = "cmdOk",
                FullSize = true,
                Source = "img_04.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            // This button and the gh grid both bind OkCancelButtonsVisible, gh directly and this
            // button through NegationConverter, and both are placed in row 4.
            _cmdOk.SetBinding(DefaultButton.IsVisibleProperty, new Binding("OkCancelButtonsVisible", converter: new NegationConverter()));
            _cmdOk.SetBinding(DefaultButton.ClickCommandProperty, new Binding("ConfirmCommand"));
            #endregion

            var bg = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };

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
            // Binding by path string only, so the default mode of IsVisible applies.
            gh.SetBinding(Grid.IsVisibleProperty, "OkCancelButtonsVisible");
            gh.Children.Add(_cmdCancel, 0, 0);
            gh.Children.Add(_cmdConfirm, 1, 0);


            // Rows are title (40), name entry (40), the list taking all remaining height, then the
            // error label and the button row, each sized to its content.
            var col = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions =
                {
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            col.Children.Add(title, 0, 0);
            col.Children.Add(_myProgram, 0, 1);
            col.Children.Add(timeline, 0, 2);
            col.Children.Add(_lblOpe, 0, 3);
            col.Children.Add(gh, 0, 4);
            // Added after gh, so where both are visible this button is drawn on top of the
            // Cancel/Confirm pair.
            col.Children.Add(_cmdOk, 0, 4);

            // bg is added first, so it sits behind col and fills the whole page.
            Content = new Grid
            {
                Children = { bg, col }
            };
        }

        public void SetlblOpe(string KeyString, string Message)
        {
            // The update is queued on the UI thread, so callers on any thread can use it and the
            // text changes after this method returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Null or empty key hides the label and clears it, and Message is then ignored.
                if (string.IsNullOrEmpty(KeyString))
                {
                    _lblOpe.Text = string.Empty;
                    _lblOpe.IsVisible = false;
                }
                else
                {
                    // The resource text and Message are joined as plain text. Braces in either part
                    // are shown as they are.
                    _lblOpe.Text = string.Format("{0}{1}", AppResources.ResourceManager.GetString(KeyString), Message);
                    // If the key is not found, ResourceManager.GetString returns null, which
                    // Format writes as empty, so only Message is shown.
                    _lblOpe.IsVisible = true;
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removes focus from the name entry each time the page appears.
            _myProgram.Unfocus();
        }
    }
}
