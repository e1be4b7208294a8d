/*
 * Builds every command frame of the thermostat's device manager and parses each back with the
 * manager's own client, checking the action, service and parameters that come out. Each row of the
 * table gives a command, the parameters passed in and the values expected back; the manager is
 * initialised in the constructor and cleaned up in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarel.App.Common;
using Galsarel.App.DeviceManager.Thermostat;
using OWN.Common;
using Xunit;

namespace Galsarel.Tests
{
    // The thermostat's device layer (014 on 007 and 016): its commands' frames, as its own receiver reads them.
    public class DeviceLayerTests : FormsTest, IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own manager,
        /// initialised and cleaned up once.
        /// </summary>
        readonly cDeviceManagerThermostat manager = new cDeviceManagerThermostat("7");

        public DeviceLayerTests()
        {
            Assert.True(manager.Init());
        }

        /// <summary>
        /// Because the class lists IDisposable itself, xUnit's call through that interface reaches
        /// this method rather than the base's; it cleans up the manager first, then lets the base
        /// tear down.
        /// </summary>
        public new void Dispose()
        {
            manager.CleanUp();
            base.Dispose();
        }

        /// <summary>
        /// Turns "key=value" strings into a dictionary, splitting at the first '=' only, so
        /// "SEC_TOKEN=token" gives key SEC_TOKEN and value token, and a value holding '=' stays
        /// whole. A string without '=' becomes both key and value, a repeated key throws, and D()
        /// gives an empty dictionary.
        /// </summary>
        static Dictionary<string, string> D(params string[] pairs) => pairs.ToDictionary(p => p.Split('=')[0], p => p.Substring(p.IndexOf('=') + 1));

        [Fact]
        public void EachCommandsFrameParsesBackAsTheReceiverReadsIt()
        {
            // The command and its parameters; the ActionID and Service TYPE sent, and the values ("*": any).
            var commands = new (enCommandContent command, Dictionary<string, string> parameters, string action, Dictionary<string, string> values)[]
            {
                (enCommandContent.GET_DEVICE_MAC_ADDRESS, D(), "device_mac_address GET", D()),
                (enCommandContent.GET_DEVICE_CONFIGURATION_FILE, D(), "device_file GET", D("file_name=device_configuration.xml")),
                (enCommandContent.GET_DEVICE_FILE, D("FileName=firmware_descriptor.txt"), "device_file GET", D("file_name=firmware_descriptor.txt")),
                (enCommandContent.GET_DEVICE_KEEP_ALIVE, D(), "device_keep_alive GET", D()),
                (enCommandContent.GET_DEVICE_NETWORK_SCAN_LIST, D(), "device_network_scan_list GET", D()),
                (enCommandContent.SET_DEVICE_GATEWAY_ASSOCIATION, D("MAC_ADDR=00:03:50:A0:12:34", "SEC_TOKEN=token", "GW_ID=7"), "device_gateway_association SET", D("MAC_ADDR=00:03:50:A0:12:34", "SEC_TOKEN=token", "GW_ID=7")),
                (enCommandContent.GET_DEVICE_STATE, D(), "device_state GET", D()),
                (enCommandContent.GET_DEVICE_DIAGNOSTIC, D(), "device_diagnostic GET", D()),
                (enCommandContent.GET_DEVICE_PROGRAM_NUMBER_LIST, D(), "device_program_number_list GET", D()),
                (enCommandContent.GET_DEVICE_GATEWAY_FW_UPDATE_STATE, D(), "device_gateway_firmware_update_state GET", D()),
                (enCommandContent.SET_DEVICE_GATEWAY_FW_UPDATE_STATE, D("device_state=DOWNLOAD"), "device_gateway_firmware_update_state SET", D("device_state=DOWNLOAD")),
                (enCommandContent.SET_DEVICE_STATE, D("mode=MANUAL", "setpoint=21.5", "use_date_and_time_validity=TRUE", "end_date_and_time_validity=2026-01-01T10:00:00"), "device_state SET", D("mode=MANUAL", "setpoint=21.5", "use_date_and_time_validity=TRUE", "end_date_and_time_validity=2026-01-01T10:00:00")),
                (enCommandContent.SET_DEVICE_DATE_AND_TIME, D(), "device_date_and_time SET", D("date_and_time=*")),
                (enCommandContent.SET_DEVICE_FILE, D("thermostat_file_name=device_program_profile_3.xml", "thermostat_file_content=<program/>"), "device_file SET", D("file_name=device_program_profile_3.xml", "sha256sum=*", "file_data=<program/>")),
                (enCommandContent.SEND_LOG_REQ, D("DeviceLogGuid=log-1"), "send_log SET", D("type=ALL", "u_code=log-1")),
                (enCommandContent.SET_DEVICE_CURRENT_NETWORK, D("SSID=Home", "PSK=secret"), "device_current_network SET", D("ssid=Home", "password=secret")),
            };
            foreach (var c in commands)
            {
                string frame = manager.BuildMessage(c.command, c.parameters);
                // ref arguments must be assigned before the call; the parse overwrites them.
                var type = cCommon.enXopenMessageType_V3.UNKNOWN;
                string actionID = "", service = "", sid = "", address = "";
                int pid = -1;
                Dictionary<string, object> paramList = null;
                // On failure the message names the command and prints the whole frame.
                Assert.True(manager.lcDratarelClient.GetDataFromXopenMessage_V3(frame, ref type, ref actionID, ref service, ref sid, ref pid, ref address, ref paramList), c.command + ": " + frame);
                // The parsed parameters come as groups, each a dictionary of names to values. They
                // are flattened into one dictionary of strings, so a name repeated across groups,
                // or a value that is not a string, throws.
                var values = paramList.Values.Cast<Dictionary<string, object>>().SelectMany(g => g).ToDictionary(v => v.Key, v => (string)v.Value);
                Assert.Equal(c.action, actionID + " " + service);
                // Sorting both key lists compares them as sets: a missing or extra parameter
                // fails, whatever its order in the frame.
                Assert.Equal(c.values.Keys.OrderBy(k => k), values.Keys.OrderBy(k => k));
                // Values marked "*", such as the date and time or the sha256sum, only have to be
                // present; the others must match exactly.
                Assert.All(c.values.Where(v => v.Value != "*"), v => Assert.Equal(v.Value, values[v.Key]));
            }
            // A command with no frame builds nothing (instead of calling itself for ever).
            Assert.Equal("", manager.BuildMessage(enCommandContent.GeneralAnswer, null));
        }
    }
}
