/*
 * Holds the state of one dashboard thermostat tile and reports changes through
 * INotifyPropertyChanged so bound views update. Most bindable properties raise PropertyChanged on
 * every set, even when the value is unchanged. Plain auto-properties such as IsHeating or
 * ProgramNumber raise nothing. Setting Mode drives the image and the visibility flags through
 * ChangeMode, and selection is broadcast with MessagingCenter rather than handled here.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Enums;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    public class DashboardItemViewModel : INotifyPropertyChanged
    {
        public ICommand ThermostatSelectedCommand { get; set; }
        public GWsInfo Gateway { get; set; }
        public bool CollectingData { get; set; }
        public DateTime ReceivedDataAt { get; set; }
        public bool IsHeating { get; set; }
        /// <summary>
        /// While true, the Mode setter ignores every new value.
        /// </summary>
        public bool IsAllHouseCommandOn { get; set; }
        public int ProgramNumber { get; set; }

        private bool _isVisible;
        private string _temperature = string.Empty;
        private string _name = string.Empty;
        /// <summary>
        /// Setting Items replaces the whole collection and notifies; changes inside the collection
        /// are reported by ObservableCollection itself.
        /// </summary>
        private ObservableCollection<TimelineItem> _items;
        private ThermostatViewMode _thermoMode = ThermostatViewMode.Disconnected;
		private bool _areConnectionProblems;
        private bool _isProgram;
        private bool _areModalities;
        private string _imageSource = string.Empty;

        public DashboardItemViewModel()
        {
            ThermostatSelectedCommand = new Command(ThermostatSelected);
        }

        /// <summary>
        /// Sends the ThermostatDashboardSelected message name with this instance as sender and an
        /// empty string argument; whatever subscribes to that name does the work.
        /// </summary>
        public void ThermostatSelected()
        {
            MessagingCenter.Send(this, CommunicationMessage.ThermostatDashboardSelected.ToString(), string.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so other code can raise notifications for any property name; with no subscribers
        /// it does nothing.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public int LoadCount { get; set; }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public string Temperature
        {
            get
            {
                return _temperature;
            }
            set
            {
                _temperature = value;
                OnPropertyChanged("Temperature");
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public ObservableCollection<TimelineItem> Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        public ThermostatViewMode Mode
        {
            get
            {
				return _thermoMode;
            }
            set
            {
                // A change goes through only when IsAllHouseCommandOn is false and the value
                // differs. ChangeMode runs before the field is stored, so ImageSource and flag
                // notifications reach listeners ahead of Mode's own. For example, Disconnected to
                // Manual raises ImageSource (icon_hand.png) and then Mode. The field starts as
                // Disconnected, so setting Disconnected first does nothing.
                if (!IsAllHouseCommandOn)
                {
                    if (_thermoMode != value)
                    {
                        ChangeMode(value);
						_thermoMode = value;
						OnPropertyChanged("Mode");
                    }
                }
            }
        }

        public string ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                _imageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        public bool AreConnectionProblems
        {
            get { return _areConnectionProblems; }
            set { _areConnectionProblems = value; OnPropertyChanged("AreConnectionProblems"); }
        }

        public bool IsProgram
        {
            get
            {
                return _isProgram;
            }
            set
            {
                _isProgram = value;
                OnPropertyChanged("IsProgram");
            }
        }

        public bool AreModalities
        {
            get
            {
                return _areModalities;
            }
            set
            {
                _areModalities = value;
                OnPropertyChanged("AreModalities");
            }
        }

        public bool IsCelsius { get; set; }

        /// <summary>
        /// Resets only the gateway, visibility, name and temperature; Mode, Items, ImageSource and
        /// the flags keep their values.
        /// </summary>
        internal void ClearData()
        {
            Gateway = null;
            IsVisible = false;
            Name = string.Empty;
            Temperature = string.Empty;
        }

        /// <summary>
        /// Only None touches IsProgram and AreModalities, and only when there are no connection
        /// problems. Program just clears the image, and modes without a case, such as Disconnected,
        /// leave everything as it was.
        /// </summary>
        void ChangeMode(ThermostatViewMode mode)
        {
            switch (mode)
            {
                case ThermostatViewMode.BoostMode:
                    ImageSource = "img_boost_small.png";
                    break;
                case ThermostatViewMode.Manual:
                    ImageSource = "icon_hand.png";
                    break;
                case ThermostatViewMode.ThermostatOff:
                    ImageSource = "img_off_small.png";
                    break;
                case ThermostatViewMode.Program:
                    ImageSource = string.Empty;
                    break;
                case ThermostatViewMode.None:
                    if (!AreConnectionProblems)
                    {
                        IsProgram = false;
                        AreModalities = true;
                    }
					ImageSource = string.Empty;
                    break;
                default:
                    break;
            }
        }
    }
}
