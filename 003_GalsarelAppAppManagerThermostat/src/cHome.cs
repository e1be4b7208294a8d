/*
 * Acts as a routing page with no visible controls of its own: just a background image and an empty
 * stack. When it appears, it starts the connection service with the current plant's gateways. It
 * then reports a result to the host based on state set earlier. SetCurrentThermostat chooses a
 * plant and gateway and writes them into the shared cAppData singleton, and CommissioningEnd
 * records whether commissioning just finished. Both must be called before the page appears to
 * change which results are sent: status or end-of-commissioning test plus
 * SINGLE_THERMOSTAT_CHOOSED, or a rescan broadcast plus NEED_TO_SCAN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager.FwrManager.ChrthrWifi;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using Xamarin.Forms;

namespace Galsarel.App.AppManager.Thermostat
{
    internal class cHome : cPageMasterTypeContent, IPageMaster
    {
        private string _className;
        /// <summary>
        /// Set only by SetCurrentThermostat; it stays false until that method finds a gateway, so
        /// an earlier appearance takes the scan branch.
        /// </summary>
        private bool singleThermostatFound;
        internal cAppData AppData;
        /// <summary>
        /// Written by CommissioningEnd and read only when singleThermostatFound is true; appearing
        /// does not reset it.
        /// </summary>
        private bool _isCommisioningEnd;
        /// <summary>
        /// Resolved through DependencyService as the last step of the constructor and used on every
        /// PageAppearing.
        /// </summary>
        private readonly IConnectionService _connectionService;

        //INITIALIZATION
        public cHome(enPagesType PagesType)
        {
            _className = "cHome";
            AppData = cAppData.Instance;
            lcPagesType = PagesType;
            
            // Runs CHome_PageAppearing on each appearance of the page, not just the first.
            PageAppearing += CHome_PageAppearing;
            _isCommisioningEnd = false;


            Image ImgBackground = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill 
            };

            // The second child is an empty StackLayout, so only the background is visible.
            AbsoluteLayout RootView = new AbsoluteLayout
            {
                Children = {
                        // Add the old content to the Absolute Layout.
                        { ImgBackground, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
                        { new StackLayout() , new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All }
                    }
            };

            Content = RootView;
            _connectionService = DependencyService.Get<IConnectionService>();
        }

        private void CHome_PageAppearing(enPagesType PagesType, Page CurrentPage)
        {
            // Finds the plant whose ID equals cAppData.Instance.PlantID; if no plant matches, ?.
            // passes null gateways to StartConnection.
            _connectionService.StartConnection(
                AppData.PlantGatewaysInfo.FirstOrDefault(plant => plant.ID == cAppData.Instance.PlantID)?.Gateways);

            if (singleThermostatFound)
            {
                if (_isCommisioningEnd)
                {
                    //Il thermostat avvisa la cHome (dopo commissioning) che è stato selezionato per i test (status)
                    var parameters = new Dictionary<string, object>
                    {
                        {"EndCommissioning", true}

                    };

                    // Reports TEST_THERMOSTAT with "EndCommissioning" set to true, using
                    // SELECT_THERMOSTAT as the source instead of lcPagesType.
                    OnFunctionResult(enPagesType.SELECT_THERMOSTAT, enPageFunctionResult.TEST_THERMOSTAT, parameters);
                }
                else
                {
                    // Calls the status handler directly, which reports SHOW_STATUS_FROM_HOME.
                    CmdStatus_Clicked(this, new EventArgs());
                }

                // Sent after either branch above, so the host receives two results in this order.
                OnFunctionResult(enPagesType.SELECT_THERMOSTAT, enPageFunctionResult.SINGLE_THERMOSTAT_CHOOSED, null);
            }
            else
            {
                // Broadcasts the REFRESH_SCAN message name with string.Empty as sender and "cHome"
                // as its argument, then tells the host a scan is needed.
                MessagingCenter.Send(string.Empty, CommunicationMessage.REFRESH_SCAN.ToString(), nameof(cHome));
                OnFunctionResult(enPagesType.SELECT_THERMOSTAT, enPageFunctionResult.NEED_TO_SCAN, null);
            }
        }

        //BUTTON ROUTINES
        void CmdComm_Clicked(object sender, EventArgs e)
        {
            //chiamata alla post del FunctionResult
            OnFunctionResult(lcPagesType, enPageFunctionResult.NEED_TO_SCAN, null);
        }

        /// <summary>
        /// Also called from CHome_PageAppearing with this page as sender.
        /// </summary>
        void CmdStatus_Clicked(object sender, EventArgs e)
        {
             //chiamata alla post del FunctionResult
             OnFunctionResult(enPagesType.SELECT_THERMOSTAT, enPageFunctionResult.SHOW_STATUS_FROM_HOME, null);
            
            
        }

        void CmdWizard_Clicked(object sender, EventArgs e)
        {
            //chiamata alla post del FunctionResult
            OnFunctionResult(lcPagesType, enPageFunctionResult.COMMISSIONING_WIZARD, null);
        }

        public void SetlblOpe(string KeyString, string Message)
        {
        }


        /// <summary>
        /// Tries an exact plant and gateway match first, then falls back to a search over all
        /// plants; singleThermostatFound reports whether either step chose a gateway.
        /// </summary>
        public void SetCurrentThermostat(int lastThermostatSelected, int lastGatewaySelected)
        {
            singleThermostatFound = false;

            // lastThermostatSelected is compared with plant IDs; a null PlantGatewaysInfo yields
            // null through ?. and skips this step.
            var plant = AppData.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == lastThermostatSelected);
            if(plant?.Gateways != null)
            {
                // Falls back to the plant's first gateway; for example, with gateway IDs 3 and 5
                // and lastGatewaySelected 9, gateway 3 is chosen.
                var gw = plant.Gateways.FirstOrDefault(g => g.ID == lastGatewaySelected) ?? plant.Gateways.FirstOrDefault();
                if(gw != null)
                {
                    // This path fills the IP and name fields too but does not call SaveAppData,
                    // unlike the fallback below.
                    AppData.PlantID = lastThermostatSelected;
                    AppData.GatewayID = gw.ID;
                    AppData.Dev_IP = gw.IPAddress;
                    AppData.Dev_MAC = gw.MACAddress;
                    AppData.Dev_Password = gw.PwOPEN;
                    AppData.Dev_Name = gw.Name;
                    AppData.House_Name = plant.Name;
                    singleThermostatFound = true;
                }
            }

            if (!singleThermostatFound)
            {
                // Walks plants and their gateways from last to first and takes the first hit; for
                // example, with plants A (enabled, gateways 1, 2) and B (disabled), B is skipped
                // and A's gateway 2 is chosen.
                for (int kp = AppData.PlantGatewaysInfo.Count - 1; kp >= 0; kp-- )
                {
                    PlantGWsInfo p = AppData.PlantGatewaysInfo[kp];
                    // PlantGatewaysInfo and each plant's Gateways must be non-null here, since
                    // Count is read outside the try.
                    if (p.Gateways.Count > 0 && p.Enabled == 1)
                    {
                        for (int kg = p.Gateways.Count - 1; kg >= 0; kg--)
                        {
                            try
                            {
                                GWsInfo gw = p.Gateways[kg];
                                AppData.Dev_MAC = gw.MACAddress;
                                AppData.PlantID = p.ID;
                                AppData.Dev_Password = gw.PwOPEN;
                                AppData.GatewayID = gw.ID;
                                AppData.House_Name = p.Name;
                                // Stores the choice before returning; Dev_IP and Dev_Name are not
                                // updated on this path.
                                cAppData.SaveAppData(AppData);
                                singleThermostatFound = true;
                                cLogger.TraceIt(_className + ".SetCurrentThermostat", "Set thermostat after data check (real data by cloud)!", cLogger.enLoggingType.Debug, Utils.GetCurrentTime());
                                return;
                            }
                            catch (Exception ex)
                            {
                                // After a failure the loop goes on to the next lower gateway
                                // index.
                                cLogger.TraceIt(_className + ".SetCurrentThermostat", "Can't set current thermostat! Exception occurred!", cLogger.enLoggingType.Error, Utils.GetCurrentTime(), ex);
                            }
                        }
                    }
                }
            }
        }

        internal void CommissioningEnd(bool isCommisioningEnd)
        {
            // The stored flag is read on the next PageAppearing and keeps its value until this
            // method is called again.
            _isCommisioningEnd = isCommisioningEnd;


        }
    }
}
