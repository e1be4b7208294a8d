/*
 * Menu entry whose display state can be bound to a view: each property setter except PageType
 * stores the value and raises PropertyChanged with that property's name, so bound controls
 * refresh.
 */
using System.ComponentModel;
using Galsarel.App.Common;
using Xamarin.Forms;

namespace Galsarel.App.Thermostat
{
    public class cMenuItem : INotifyPropertyChanged
    {
        /// <summary>
        /// New items start visible, enabled and with white text until a setter changes them.
        /// </summary>
        private bool isVisible = true;
        private bool isEnabled = true;
        private Color textColor = Color.White;
        private string title;
        private bool _isUpdateAvailable;
        /// <summary>
        /// PageType raises no notification, and IsUpdateAvailable checks it, so set it before
        /// setting that flag.
        /// </summary>
        public enPagesType PageType
        {
            get; set;
        }
        public string Title
        {
            get => title; set
            {
                title = value; OnPropertyChanged("Title");
            }
        }

        public bool IsVisible
        {
            get => isVisible; set
            {
                isVisible = value; OnPropertyChanged("IsVisible");
            }
        }

        public bool IsUpdateAvailable
        {
            get => _isUpdateAvailable;
            set
            {
                // Writes are ignored unless this item's PageType is fDiagnosticPage; on any other
                // page the flag stays false and no event fires.
                if (PageType == enPagesType.fDiagnosticPage)
                {
                    _isUpdateAvailable = value;
                    OnPropertyChanged("IsUpdateAvailable");
                }
            }
        }

        public bool IsEnabled
        {
            get => isEnabled; set
            {
                isEnabled = value; OnPropertyChanged("IsEnabled");
            }
        }

        public Color TextColor
        {
            get => textColor; set
            {
                textColor = value; OnPropertyChanged("TextColor");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
