using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.DeviceManager.Thermostat;
using Newtonsoft.Json.Linq;
using Thermostat;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The thermostat's files, association and firmware update through 014's own calls against the stand-in.
    public class ThermostatActionsTests : FormsTest, IDisposable
    {
        readonly ThermostatDevice device = new ThermostatDevice(new ThermostatSettings { Port = 0, Password = "24680", SecToken = "token-7", NewFirmwareVersion = "2.0.0" });
        readonly List<cDeviceManagerThermostat> managers = new List<cDeviceManagerThermostat>();
        readonly BlockingCollection<(enCommandContent type, Dictionary<string, object> values)> received = new BlockingCollection<(enCommandContent, Dictionary<string, object>)>();
        readonly ManualResetEventSlim dropped = new ManualResetEventSlim();

        public ThermostatActionsTests()
        {
            device.Start();
        }

        public new void Dispose()
        {
            managers.ForEach(m => m.Disconnect());
            device.Dispose();
            base.Dispose();
        }

        // A session with the device, or null when its handshake fails.
        cDeviceManagerThermostat Connect(string password)
        {
            var manager = new cDeviceManagerThermostat("7");
            Assert.True(manager.Init());
            managers.Add(manager);
            var outcome = new TaskCompletionSource<bool>();
            manager.ConnectToserver += (id, ip, fCode, uCode) => outcome.TrySetResult(true);
            manager.DisconnectToServer += (id, ip, rejected) => { outcome.TrySetResult(false); dropped.Set(); };
            manager.ReceivedData += (id, type, values) => received.Add((type, values));
            manager.Connect("127.0.0.1", password, device.Port);
            return outcome.Task.Wait(10000) && outcome.Task.Result ? manager : null;
        }

        (enCommandContent type, Dictionary<string, object> values) Answer(bool sent)
        {
            Assert.True(sent);
            Assert.True(received.TryTake(out var answer, 5000));
            return answer;
        }

        [Fact]
        public void ProgramProfileIsWrittenReadBackAndErased()
        {
            var manager = Connect("24680");
            string profile = "<program_profile><filename>device_program_profile_3.xml</filename><program_description><name>Week</name></program_description></program_profile>";
            var file = new Dictionary<string, string> { ["FileName"] = "device_program_profile_3.xml" };

            Assert.True(Answer(manager.SetFile(new Dictionary<string, string> { ["thermostat_file_content"] = profile })).values.ContainsKey("ACK"));
            var read = Answer(manager.GetFile(file));
            Assert.Equal((enCommandContent.GET_DEVICE_FILE_RESP, profile, "3", true), (read.type, read.values["thermostat_file_content"], read.values["program_number"], read.values.ContainsKey("ACK")));

            Assert.True(Answer(manager.SetFile(new Dictionary<string, string> { ["thermostat_file_name"] = "device_program_profile_3.xml", ["thermostat_file_content"] = "ERASE" })).values.ContainsKey("ACK"));
            Assert.Contains("<is_program_profile_valid>FALSE<", Answer(manager.GetFile(file)).values["thermostat_file_content"].ToString());
        }

        [Fact]
        public void AssociationNeedsTheTokenThatThenIsThePassword()
        {
            var manager = Connect("24680");
            Assert.Equal(401, Answer(manager.GatewayPortalAss("00:03:50:A0:00:01", "token-8", 7)).values["NACK"]);
            Assert.True(Answer(manager.GatewayPortalAss("00:03:50:A0:00:01", "token-7", 7)).values.ContainsKey("ACK"));

            Assert.Null(Connect("24680"));
            Assert.NotNull(Connect("token-7"));
        }

        [Fact]
        public void FirmwareIsDownloadedWrittenAndRunsAfterTheReboot()
        {
            var manager = Connect("24680");
            var diagnostic = Answer(manager.GetDiagnostic()).values;
            Assert.Equal(("TRUE", "1.0.0"), (diagnostic["NewFwAvailability"], diagnostic["DevFwVersion"]));
            Dictionary<string, object> State()
            {
                var answer = Answer(manager.GetGatewayFwUpdState());
                Assert.Equal(enCommandContent.GET_DEVICE_GATEWAY_FW_UPDATE_STATE_RESP, answer.type);
                return answer.values;
            }

            // 008's requests: the download, then (its descriptor read) the write.
            Assert.True(Answer(manager.SetGatewayFwUpdState(enUpdateState.DOWNLOAD, new Dictionary<string, string> { ["device_state"] = "fw_start_dwn" })).values.ContainsKey("ACK"));
            Dictionary<string, object> state;
            while ((state = State())["device_state"].Equals("DOWNLOAD"))
            {
                Thread.Sleep(100);
            }
            Assert.Equal(("NOTHING", "100"), (state["device_state"], state["progress"]));
            var descriptor = JObject.Parse((string)Answer(manager.GetGatewayFwReleaseNotes()).values["thermostat_file_content"]);
            Assert.Equal("2.0.0", (string)descriptor["package"]["software_releases"][0]["version"]);

            Assert.True(Answer(manager.SetGatewayFwUpdState(enUpdateState.WRITE, new Dictionary<string, string> { ["device_state"] = "fw_start_req_upg" })).values.ContainsKey("ACK"));
            Assert.Equal("WRITE", State()["device_state"]);
            Assert.True(dropped.Wait(5000));

            diagnostic = Answer(Connect("24680").GetDiagnostic()).values;
            Assert.Equal(("FALSE", "2.0.0"), (diagnostic["NewFwAvailability"], diagnostic["DevFwVersion"]));
        }
    }
}
