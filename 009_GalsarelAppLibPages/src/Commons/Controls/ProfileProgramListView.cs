/*
 * Shows a bound collection of profile program timelines as stacked rows, each with an edit button,
 * a delete button, a radio-style select toggle and a summary timeline, all bound to that item.
 * Assigning a new Items collection clears the grid and rebuilds every row. Edits to the existing
 * collection are not observed. Button clicks and row taps go through handlers that forward to
 * DeleteCommand, EditCommand and SelectCommand. A shared _isProcessRunning flag debounces these
 * handlers: each accepted action sets it, and a timer clears it about a second later, so taps in
 * that window are ignored or, for selection, rolled back.
 */
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;
using System.Linq;

namespace Galsarel.App.LibPages.Commons.Controls
{
    public class ProfileProgramListView : ContentView
    {
        #region private members

        /// <summary>
        /// One recognizer is shared by every row grid, so its handler tells rows apart only by the
        /// sender, which is the tapped row grid.
        /// </summary>
        private readonly TapGestureRecognizer _tapGestureRecognizer;
        private readonly Grid _mainGrid;
        /// <summary>
        /// Busy flag shared by delete, edit and select. It is set when an action is accepted and
        /// cleared later by SetToFalseIsProcessRunning, never directly by the handlers.
        /// </summary>
        bool _isProcessRunning;
        /// <summary>
        /// Snapshot of each item's IsSelected, keyed by ProfileIndex, taken at the last accepted
        /// selection. SelectItem uses it to undo toggle changes made while the busy flag is set.
        /// </summary>
        List<ProfileProgramTimeline> _tempItems;

        #endregion

        public ProfileProgramListView()
        {
            _tapGestureRecognizer = new TapGestureRecognizer();
            _tapGestureRecognizer.Tapped += tapGestureRecognizer_Tapped;

            BackgroundColor = Color.Transparent;
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            // Ten auto-height rows are declared; OnItemsChanged places each item in the row equal
            // to its index.
            _mainGrid = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = GridLength.Auto},
                    new RowDefinition() {Height = GridLength.Auto}
                },
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            Content = _mainGrid;
        }

        #region Bindable Properties

        public static readonly BindableProperty DeleteCommandProperty =
           BindableProperty.Create(nameof(DeleteCommand), typeof(ICommand), typeof(ProfileProgramListView),
                                    default(ICommand), BindingMode.TwoWay);

        public static readonly BindableProperty EditCommandProperty =
            BindableProperty.Create(nameof(EditCommand), typeof(ICommand), typeof(ProfileProgramListView),
                                    default(ICommand), BindingMode.TwoWay);

        public static readonly BindableProperty SelectCommandProperty =
            BindableProperty.Create(nameof(SelectCommand), typeof(ICommand), typeof(ProfileProgramListView),
                                     default(ICommand), BindingMode.TwoWay);

        /// <summary>
        /// The change callback fires only when a different collection instance is assigned. Adding
        /// or removing items later does not rebuild the rows.
        /// </summary>
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(ObservableCollection<ProfileProgramTimeline>), typeof(ProfileProgramListView), default(ObservableCollection<ProfileProgramTimeline>),
                BindingMode.TwoWay, null, OnItemsChanged);

        #endregion

        #region Properties

        public ICommand DeleteCommand
        {
            get { return (ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        public ICommand EditCommand
        {
            get { return (ICommand)GetValue(EditCommandProperty); }
            set { SetValue(EditCommandProperty, value); }
        }

        public ICommand SelectCommand
        {
            get { return (ICommand)GetValue(SelectCommandProperty); }
            set { SetValue(SelectCommandProperty, value); }
        }

        public ObservableCollection<ProfileProgramTimeline> Items
        {
            get => (ObservableCollection<ProfileProgramTimeline>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        #endregion

        /// <summary>
        /// Clears every row, then adds one row grid per item at its index. For example, three items
        /// go into rows 0, 1 and 2. A null collection leaves the view empty.
        /// </summary>
        static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ProfileProgramListView;

            if (control != null)
            {
                control._mainGrid.Children.Clear();

                if (newValue != null)
                {
                    var items = newValue as ObservableCollection<ProfileProgramTimeline>;

                    for (int i = 0; i < items.Count; i++)
                    {
                        control.AddProfile(items[i], i);
                    }
                }
            }
        }

        void AddProfile(ProfileProgramTimeline item, int position)
        {
            _mainGrid.Children.Add(CreateProfileGrid(item), 0, position);
        }

        #region View creation

        /// <summary>
        /// Layout is three columns (45, star, 45) and two rows. Row 0 (30 high) holds the select
        /// toggle in the middle column. Row 1 holds edit, timeline and delete.
        /// </summary>
        public Grid CreateProfileGrid(ProfileProgramTimeline item)
        {

            var imgEdit = new ImageButton() { Source = "icon_edit.png", HeightRequest = 45, WidthRequest = 45, Margin = new Thickness(0, 0, 0, 25), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            imgEdit.SetBinding(IsVisibleProperty, new Binding(nameof(item.IsEditEnabled)));
            imgEdit.ClickCommand = new Command(new Action<object>(EditClicked));

            var imgDelete = new ImageButton() { Source = "img_basket.png", HeightRequest = 45, WidthRequest = 45, Margin = new Thickness(0, 0, 0, 25), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            imgDelete.SetBinding(IsVisibleProperty, new Binding(nameof(item.IsDeleteEnabled)));
            // DeleteClicked only prompts when this command's parameter is a
            // ProfileProgramTimeline.
            imgDelete.ClickCommand = new Command(async (p) => await DeleteClicked(p));

            var btnSelect = new ToggleButton(ColorToggleMode.Color)
            {
                ColorMode = ColorToggleMode.Image,
                OnColorSource = "option_on.png",
                OffColorSource = "option_off.png",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 5, 0, 0),
                HeightRequest = -1,
                WidthRequest = -1,
                IsRadio = true,
                ImageHeightRequest = 20,
                ImageWidthRequest = 30,
                Margin = new Thickness(50, 0, 0, 0),
                Orientation = ImageOrientation.IconOnLeft,
            };

            btnSelect.SetBinding(DefaultButton.TextProperty, new Binding(nameof(item.Title)));
            // The toggle's state follows the item's IsSelected, which SelectItem rewrites for
            // every item.
            btnSelect.SetBinding(ToggleButton.ToggledProperty, new Binding(nameof(item.IsSelected)));
            btnSelect.SendContext = true;
            // SelectClicked acts only when the parameter it receives is a ToggleButton, since it
            // reads the profile from that button's BindingContext.
            btnSelect.ClickCommand = new Command(new Action<object>(SelectClicked));

            var belsavoTimeline = new BelsavoSummaryTimeline()
            {
                TimelineHeight = 40,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            belsavoTimeline.SetBinding(BelsavoSummaryTimeline.ItemsSourceProperty, new Binding(nameof(item.Items)));

            var profileRow = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition() {Width = 45},
                    new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition() {Width = 45}
                },
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition() { Height = 30 },
                    new RowDefinition() { Height = GridLength.Auto }
                },
                BackgroundColor = Color.Transparent,
                HeightRequest = 90
            };

            profileRow.Children.Add(imgEdit, 0, 1);
            profileRow.Children.Add(belsavoTimeline, 1, 1);
            profileRow.Children.Add(imgDelete, 2, 1);
            profileRow.Children.Add(btnSelect, 1, 0);

            // Child controls inherit this context, so all the property-name bindings above resolve
            // against the item.
            profileRow.BindingContext = item;
            // Tapping anywhere in the row selects it, the same as tapping the toggle.
            profileRow.GestureRecognizers.Add(_tapGestureRecognizer);

            return profileRow;
        }

        #endregion

        #region Events

        /// <summary>
        /// Ignored while busy. The flag stays set during the awaited dialog, so other taps are
        /// blocked while it is open. DeleteCommand runs only if the user confirms and CanExecute
        /// passes. The flag is released after the default delay even when the parameter is not a
        /// profile or the user cancels.
        /// </summary>
        public async System.Threading.Tasks.Task DeleteClicked(object param)
        {
            if (!_isProcessRunning)
            {
                _isProcessRunning = true;
                ProfileProgramTimeline profile = param as ProfileProgramTimeline;

                if (profile != null)
                {
                    var alert = new SyncFusionAlert(AppResources.CONFIRM_DELETE, string.Format(AppResources.DELETE_PROGRAM_QUESTION, "'" + profile.Title + "'"), AppResources.CONFIRM_DELETE, AppResources.CANCEL);

                    var result = await alert.ShowAsync();

                    if (result && DeleteCommand != null && DeleteCommand.CanExecute(param))
                    {
                        DeleteCommand?.Execute(profile);
                    }
                }

                SetToFalseIsProcessRunning();
            }
        }

        /// <summary>
        /// Same busy gating as delete but without a dialog. EditCommand receives the profile only
        /// when the parameter is a ProfileProgramTimeline and CanExecute passes.
        /// </summary>
        public void EditClicked(object param)
        {
            if (!_isProcessRunning)
            {
                _isProcessRunning = true;
                ProfileProgramTimeline profile = param as ProfileProgramTimeline;

                if (param is ProfileProgramTimeline && EditCommand != null && EditCommand.CanExecute(param))
                {
                    EditCommand?.Execute(profile);
                }

                SetToFalseIsProcessRunning();
            }
        }

        public void SelectClicked(object param)
        {
            var button = param as ToggleButton;

            if (button != null)
            {
                SelectItem(button);
            }
        }

        #endregion

        #region Item gesture events

        /// <summary>
        /// Ignored when the view is disabled. It takes the first child whose exact type is
        /// ToggleButton, which in rows from CreateProfileGrid is the select toggle. A sender that
        /// is not a Grid passes null, which SelectItem treats as no profile.
        /// </summary>
        void tapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (IsEnabled)
            {
                if (sender != null)
                {
                    var grid = sender as Grid;
                    var button = sender is Grid ? grid.Children.FirstOrDefault(p => p.GetType() == typeof(ToggleButton)) : null;
                    SelectItem(button);
                }
            }
        }

        /// <summary>
        /// When not busy, it sets the flag and marks only the item that is the same reference as
        /// the toggle's profile as selected, clearing all others, and records a snapshot. It then
        /// runs SelectCommand with null, checking CanExecute against this view's BindingContext. A
        /// null or non-profile view still replaces the snapshot with an empty list. When busy, it
        /// restores IsSelected from the snapshot. For example, if ProfileIndex 2 was selected and
        /// index 3 is tapped within the second, 2 goes back to true and 3 to false.
        /// </summary>
        void SelectItem(IElementController view)
        {
            if (!_isProcessRunning)
            {
                _tempItems = new List<ProfileProgramTimeline>();
                _isProcessRunning = true;

                var profile = (view as ToggleButton)?.BindingContext as ProfileProgramTimeline;

                if (profile != null)
                {
                    foreach (var item in Items)
                    {
                        item.IsSelected = item == profile;
                        _tempItems.Add(new ProfileProgramTimeline() { IsSelected = item.IsSelected, ProfileIndex = item.ProfileIndex });
                    }

                    if (SelectCommand != null && SelectCommand.CanExecute(BindingContext))
                    {
                        SelectCommand?.Execute(null);
                    }
                }

                SetToFalseIsProcessRunning();
            }
            else
            {
                // _tempItems is null until the first accepted selection, and then nothing is
                // restored; Items must be non-null, which this branch assumes.
                foreach (var item in Items)
                {
                    if (item != null)
                    {
                        var selected = _tempItems?.FirstOrDefault(p => p.ProfileIndex == item.ProfileIndex);

                        if (selected != null)
                        {
                            item.IsSelected = selected.IsSelected;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Device.StartTimer runs the callback once after the delay, because it returns false, and
        /// clears the flag. Each accepted action starts its own timer.
        /// </summary>
        void SetToFalseIsProcessRunning(int delayInMilliseconds = 1000)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(delayInMilliseconds), () =>
            {
                _isProcessRunning = false;
                return false;
            });
        }

        #endregion
    }
}
