/*
 * Holds one saved thermostat program as a bindable list row: its slot index, whether it is daily,
 * its creation time and the timeline items shown as its preview, plus the selection, edit and
 * delete flags the row binds to. Every observable property stores through Set, which writes the
 * field and raises PropertyChanged with the calling property's name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// One saved program (profile slot) of a thermostat, with one day's slots to preview it.
    /// </summary>
    public class ProfileProgramTimeline : INotifyPropertyChanged
    {
        private ObservableCollection<TimelineItem> items;
        private string title;
        private bool isSelected;
        private bool isEditEnabled = true;
        private bool isDeleteEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ProfileIndex { get; set; }
        public bool IsDaily { get; set; }
        public DateTime CreationDate { get; set; }

        public ObservableCollection<TimelineItem> Items
        {
            get => items;
            set => Set(ref items, value);
        }

        public string Title
        {
            get => title;
            set => Set(ref title, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set => Set(ref isSelected, value);
        }

        public bool IsEditEnabled
        {
            get => isEditEnabled;
            set => Set(ref isEditEnabled, value);
        }

        public bool IsDeleteEnabled
        {
            get => isDeleteEnabled;
            set => Set(ref isDeleteEnabled, value);
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged;
        /// CallerMemberName fills in the name, so Title's setter reports "Title".
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
