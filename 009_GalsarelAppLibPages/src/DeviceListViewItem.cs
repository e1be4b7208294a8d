/*
 * Holds one device row for data binding. The bindable setters raise PropertyChanged even when the
 * value is unchanged, and IsEnabledWithControl combines IsEnabled with IsControlEnabled. The plain
 * auto-properties at the end raise no notification, so bound views will not see their changes.
 */
using System.ComponentModel;

namespace Galsarel.App.LibPages
{
    public class DeviceListViewItem : INotifyPropertyChanged
    {
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string _editName;
        public string EditName
        {
            get => _editName;
            set
            {
                _editName = value;
                OnPropertyChanged(nameof(EditName));
            }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get =>_isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
                // The combined getter depends on this value, so without this notification a
                // binding to IsEnabledWithControl would go stale.
                OnPropertyChanged(nameof(IsEnabledWithControl));
            }
        }

        /// <summary>
        /// Starts true, so until a control is disabled IsEnabledWithControl simply follows
        /// IsEnabled.
        /// </summary>
        private bool _isControlEnabled = true;
        public bool IsControlEnabled
        {
            get => _isControlEnabled;
            set
            {
                _isControlEnabled = value;
                OnPropertyChanged(nameof(IsControlEnabled));
                OnPropertyChanged(nameof(IsEnabledWithControl));
            }
        }

        private bool _isInEditMode;
        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                _isInEditMode = value;
                OnPropertyChanged(nameof(IsInEditMode));
            }
        }

        private bool _isEnabledWithControl;
        public bool IsEnabledWithControl
        {
            // The getter recomputes IsControlEnabled && IsEnabled and overwrites the field on
            // every read. A value written through the setter therefore lasts only until the next
            // get, although the setter still raises a notification.
            get => _isEnabledWithControl = IsControlEnabled && IsEnabled;
            set
            {
                _isEnabledWithControl = value;
                OnPropertyChanged(nameof(IsEnabledWithControl));
            }
        }

        private bool _isDeleteEnabled = true;
        public bool IsDeleteEnabled
        {
            get => _isDeleteEnabled;
            set
            {
                _isDeleteEnabled = value;
                OnPropertyChanged(nameof(IsDeleteEnabled));
            }
        }

        public string DeviceName { get; set; }

        public string RegistrationID { get; set; }

        public bool InOut { get; set; }

        public string Provider { get; set; }

        public bool IsCurrentUserLogged { get; set; }

        public string UserGeolocId { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: reference fields are shared. The PropertyChanged
        /// backing field is copied as well, so the clone starts with the same subscribers.
        /// </summary>
        public DeviceListViewItem Clone()
        {
            return (DeviceListViewItem) MemberwiseClone();
        }
    }
}
