/*
 * Represents one weekday row of the program editor: the day, its title, the timeline items drawn
 * for it and the flags behind the row's check box and its copy, edit and paste buttons. Observable
 * properties store through Set, which raises PropertyChanged with the caller's name. Day and Title
 * are plain properties that raise nothing, so a change to them after binding is not reported to
 * the view.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Galsarel.App.LibPages.Commons.Enums;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// One day of the program being edited, as a row of the days list.
    /// </summary>
    public class ProgramTimeline : INotifyPropertyChanged
    {
        private ObservableCollection<TimelineItem> items;
        private bool isChecked;
        private bool isCopyVisible;
        /// <summary>
        /// Edit starts visible and both copy flags start hidden, so a new row shows only its edit
        /// action until the editor sets the others.
        /// </summary>
        private bool isEditVisible = true;
        private bool isCopyPasteVisible;

        public event PropertyChangedEventHandler PropertyChanged;

        public WeekDays Day { get; set; }
        public string Title { get; set; }

        public ObservableCollection<TimelineItem> Items
        {
            get => items;
            set => Set(ref items, value);
        }

        public bool IsChecked
        {
            get => isChecked;
            set => Set(ref isChecked, value);
        }

        public bool IsCopyVisible
        {
            get => isCopyVisible;
            set => Set(ref isCopyVisible, value);
        }

        public bool IsEditVisible
        {
            get => isEditVisible;
            set => Set(ref isEditVisible, value);
        }

        public bool IsCopyPasteVisible
        {
            get => isCopyPasteVisible;
            set => Set(ref isCopyPasteVisible, value);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
