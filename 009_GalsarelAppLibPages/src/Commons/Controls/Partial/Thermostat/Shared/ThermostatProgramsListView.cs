/*
 * Lays out one row per thermostat item: a header button, and below it an expandable block with the
 * item's program list and two action buttons. The rows are rebuilt from scratch only when the
 * Items property is given a new collection; adding to or removing from the same collection changes
 * nothing here. Each row's views take the item as BindingContext, so the header text, the
 * expansion and whether a program can be added follow the item's own properties. All commands live
 * on this control: the header and buttons call them through Run, and the program list binds to the
 * Delete, Edit and Select properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.EventArg;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls.Partial.Thermostat.Shared
{
    /// <summary>
    /// The thermostats with their programs: a thermostat's header expands it (ExpandCommand with
    /// the item) or, while it is not connected, raises DisconnectedClick; an expanded thermostat
    /// shows its programs (edit, delete, select) and the program settings and new program buttons.
    /// </summary>
    public class ThermostatProgramsListView : StackLayout
    {
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(ObservableCollection<ThermostatProgramsItem>), typeof(ThermostatProgramsListView), null, propertyChanged: (b, o, n) => ((ThermostatProgramsListView)b).Build());
        public static readonly BindableProperty ExpandCommandProperty = BindableProperty.Create("ExpandCommand", typeof(ICommand), typeof(ThermostatProgramsListView));
        public static readonly BindableProperty DeleteCommandProperty = BindableProperty.Create("DeleteCommand", typeof(ICommand), typeof(ThermostatProgramsListView));
        public static readonly BindableProperty EditCommandProperty = BindableProperty.Create("EditCommand", typeof(ICommand), typeof(ThermostatProgramsListView));
        public static readonly BindableProperty SelectCommandProperty = BindableProperty.Create("SelectCommand", typeof(ICommand), typeof(ThermostatProgramsListView));
        public static readonly BindableProperty ProgramSettingsCommandProperty = BindableProperty.Create("ProgramSettingsCommand", typeof(ICommand), typeof(ThermostatProgramsListView));
        public static readonly BindableProperty AddProgramCommandProperty = BindableProperty.Create("AddProgramCommand", typeof(ICommand), typeof(ThermostatProgramsListView));

        public event EventHandler<DisconnectedEventArgs> DisconnectedClick;

        public ThermostatProgramsListView()
        {
            Spacing = 0;
        }

        public ObservableCollection<ThermostatProgramsItem> Items
        {
            get { return (ObservableCollection<ThermostatProgramsItem>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        // The sources of the program rows' bindings.
        public ICommand DeleteCommand => (ICommand)GetValue(DeleteCommandProperty);
        public ICommand EditCommand => (ICommand)GetValue(EditCommandProperty);
        public ICommand SelectCommand => (ICommand)GetValue(SelectCommandProperty);

        private void Build()
        {
            // Old rows are dropped before building, so a null Items leaves the control empty.
            Children.Clear();
            if (Items == null)
            {
                return;
            }
            foreach (ThermostatProgramsItem item in Items)
            {
                Children.Add(Row(item));
            }
        }

        private View Row(ThermostatProgramsItem item)
        {
            var header = new DefaultButton(ImageOrientation.Right) { Source = "img_07.png", TextColor = Color.White, BindingContext = item };
            header.SetBinding(DefaultButton.TextProperty, nameof(item.Header));
            // IsConnected is read at tap time, so a thermostat that connects later expands on its
            // next tap without a rebuild.
            header.Clicked += (s, e) =>
            {
                if (item.IsConnected)
                {
                    Run(ExpandCommandProperty, item);
                }
                else
                {
                    // The event carries only the item's gateway id, for the listener to act on.
                    DisconnectedClick?.Invoke(this, new DisconnectedEventArgs { GatewayId = item.GatewayID });
                }
            };

            var programs = new ProfileProgramListView { BindingContext = item };
            programs.SetBinding(ProfileProgramListView.ItemsProperty, nameof(item.ThermostatPrograms));
            // Bound by path to this control's own properties, so commands set on it after the rows
            // exist still reach every program list.
            programs.SetBinding(ProfileProgramListView.DeleteCommandProperty, new Binding("DeleteCommand", source: this));
            programs.SetBinding(ProfileProgramListView.EditCommandProperty, new Binding("EditCommand", source: this));
            programs.SetBinding(ProfileProgramListView.SelectCommandProperty, new Binding("SelectCommand", source: this));

            var settings = new DefaultButton(ImageOrientation.Left) { Text = AppResources.RESET_TEMPERATURE, TextColor = Color.White };
            // Both buttons pass null to their command, unlike the header, whose ExpandCommand gets
            // the item.
            settings.Clicked += (s, e) => Run(ProgramSettingsCommandProperty, null);
            var add = new DefaultButton(ImageOrientation.Left) { Text = AppResources.NEW_PROGRAM_INFO, TextColor = Color.White, BindingContext = item };
            // While CanAddProfile is false the button is disabled, so DefaultButton dims it and
            // ignores its taps.
            add.SetBinding(IsEnabledProperty, nameof(item.CanAddProfile));
            add.Clicked += (s, e) => Run(AddProgramCommandProperty, null);

            var expanded = new StackLayout { Spacing = 0, Children = { programs, settings, add }, BindingContext = item };
            // The whole block under the header shows or hides with the item's IsExpanded; this
            // control never sets that value itself.
            expanded.SetBinding(IsVisibleProperty, nameof(item.IsExpanded));
            return new StackLayout { Spacing = 0, Children = { header, expanded } };
        }

        private void Run(BindableProperty command, object parameter)
        {
            // Reads the command from the given bindable property at call time and runs it only
            // when it is set and CanExecute accepts the parameter; an unset command makes the
            // press do nothing.
            var toRun = (ICommand)GetValue(command);
            if (toRun != null && toRun.CanExecute(parameter))
            {
                toRun.Execute(parameter);
            }
        }
    }
}
