/*
 * A bindable row for one thermostat in the programs list. It holds the header, the connection and
 * expand state, whether a program can be added, the thermostat's programs and the selected one.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Galsarel.App.LibPages.Wizard.ViewModels
{
    /// <summary>
    /// One thermostat in the programs list, with its saved programs once expanded.
    /// </summary>
    public class ThermostatProgramsItem : INotifyPropertyChanged
    {
        private string header;
        private bool isConnected;
        private bool isExpanded;
        private bool canAddProfile;
        /// <summary>
        /// Replacing the collection through the setter raises a change. Changes inside the
        /// collection are reported by the ObservableCollection itself.
        /// </summary>
        private ObservableCollection<ProfileProgramTimeline> thermostatPrograms;
        private ProfileProgramTimeline selectedThermostatProfile;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A plain property: setting it raises no PropertyChanged.
        /// </summary>
        public int GatewayID { get; set; }

        public string Header
        {
            get => header;
            set => Set(ref header, value);
        }

        public bool IsConnected
        {
            get => isConnected;
            set => Set(ref isConnected, value);
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set => Set(ref isExpanded, value);
        }

        public bool CanAddProfile
        {
            get => canAddProfile;
            set => Set(ref canAddProfile, value);
        }

        public ObservableCollection<ProfileProgramTimeline> ThermostatPrograms
        {
            get => thermostatPrograms;
            set => Set(ref thermostatPrograms, value);
        }

        public ProfileProgramTimeline SelectedThermostatProfile
        {
            get => selectedThermostatProfile;
            set => Set(ref selectedThermostatProfile, value);
        }

        /// <summary>
        /// Stores the value and always raises PropertyChanged with the caller's property name, even
        /// when the value has not changed. If no handler is attached, nothing is raised.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
