/*
 * Offers one Reconnect action for the page shown when the thermostat cannot be reached. The action
 * finds the current plant in the shared app data and asks the connection service to start
 * connections to that plant's gateways again.
 */
using System.Linq;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Thermostat.ViewModels
{
    /// <summary>
    /// The page shown when the thermostat cannot be reached: Reconnect starts the connections to
    /// the current plant's gateways again.
    /// </summary>
    public class DeviceDisconnectedModeViewModel : ViewModel.ViewModelBase
    {
        private readonly IConnectionService _connectionService;

        public DeviceDisconnectedModeViewModel(INavigator navigator)
        {
            Navigator = navigator;
            _connectionService = DependencyService.Get<IConnectionService>();
            TryConnectCommand = new Command(TryConnect, () => !IsOperationRunning);
        }

        public ICommand TryConnectCommand { get; set; }

        private void TryConnect()
        {
            IsOperationRunning = true;
            // If PlantGatewaysInfo is null or does not contain the current PlantID, no connection
            // is started. The running flag is still handed back below.
            var plant = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID);
            if (plant != null)
            {
                _connectionService.StartConnection(plant.Gateways, true);
            }
            SetToFalseIsOperationRunning(OperationDelay);
        }
    }
}
