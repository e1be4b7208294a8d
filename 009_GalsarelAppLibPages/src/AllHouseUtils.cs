/*
 * Builds one set-mode parameter dictionary for each gateway of the current plant and returns them
 * keyed by gateway ID. Each gateway gets its own copy of the caller's parameters. The copy adds
 * the gateway's function, which is heating when the gateway has no status. It adds a validity
 * start time from that gateway's thermostat clock, an Away preset setpoint in MANUAL mode, or a
 * program number in AUTOMATIC mode.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.XmlStoreData;

namespace Galsarel.App.LibPages
{
    public class AllHouseUtils
    {
        public static Dictionary<string, object> GetSetModeParams(Dictionary<string, string> Params)
        {
            var dicParamGateway = new Dictionary<string, object>();
            // PlantGatewaysInfo needs an entry whose ID equals PlantID; otherwise FirstOrDefault
            // yields null and reading Gateways throws.
            var currentPlantGws = cAppData.Instance.PlantGatewaysInfo.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID).Gateways;
            foreach (var gateway in currentPlantGws)
            {
                // Each gateway gets a fresh copy, so keys added for one gateway never reach the
                // next and Params itself is left unchanged.
                var dicParam = new Dictionary<string, string>(Params);
                var function = Constants.enFunction.heating;
                if (gateway.Status != null)
                {
                    function = gateway.Status.Function;
                }
                // Add throws if Params already holds a function key.
                dicParam.Add("function", function.ToString());

                // Params must hold use_date_and_time_validity and mode, or these indexers throw;
                // the match on TRUE is case-sensitive.
                if (dicParam["use_date_and_time_validity"].ToString() == "TRUE" && dicParam["mode"] != "BOOST")
                {
                    var gwTime = ThermostatTime.Instance.GetThermostatTimeForGateway(gateway.ID);
                    // The s format gives the sortable yyyy-MM-ddTHH:mm:ss pattern.
                    dicParam["init_date_and_time_validity"] = gwTime.ToString("s");
                }

                if (dicParam["mode"] == "MANUAL")
                {
                    var provider = new TemperaturePresetProvider(new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, gateway.ID));
                    var setpoint = provider.GetTemp(TemperaturePresetType.Away, function == Constants.enFunction.heating);
                    // Using f5 with the invariant culture always writes a dot and five decimals,
                    // so 21.5 becomes 21.50000.
                    dicParam.Add("setpoint", setpoint.ToString("f5", System.Globalization.NumberFormatInfo.InvariantInfo));
                }
                else if (dicParam["mode"] == "AUTOMATIC")
                {
                    if (gateway.Status != null)
                    {
                        // The gateway's own program number overrides the caller's; without a
                        // status, Params must already hold program_number or the check below
                        // throws.
                        dicParam["program_number"] = gateway.Status.Program_number.ToString();
                    }
                    if (dicParam["program_number"] == "0")
                    {
                        var profileManager = Bootstrapper.Instance.Container.Resolve<ProfileManager>();
                        profileManager.SetUserDirectoryPath(cAppDataLogin.Instance.User, gateway.PlantID, gateway.ID);
                        if (profileManager.GetExistingProfilesCount() > 0)
                        {
                            var lastCreatedProfileId = profileManager.GetLastCreatedProfileId().ToString();
                            dicParam["program_number"] = lastCreatedProfileId;
                        }
                    }
                }
                // Add throws if two gateways share an ID.
                dicParamGateway.Add(gateway.ID.ToString(), dicParam);
            }
            return dicParamGateway;
        }
    }
}
