using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using OWN.Common;
using OWN.Dratarel;
using Thermostat;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The app's local client (016 cDratarelClient with cXMLXopen) against the thermostat's stand-in.
    public class ThermostatProtocolTests : FormsTest, IDisposable
    {
        readonly ThermostatDevice device = new ThermostatDevice(new ThermostatSettings { Port = 0, Password = "24680", Mac = "00:03:50:A0:12:34" });

        public ThermostatProtocolTests()
        {
            device.Start();
        }

        public new void Dispose()
        {
            device.Dispose();
            base.Dispose();
        }

        cDratarelClient Open(string password, out string outcome)
        {
            var client = new cDratarelClient { RemoteHost = "127.0.0.1", RemotePort = device.Port, PwdXOpen = password, ProtocolType = cDratarelClient.enProtocolType.ProtocolV3 };
            var done = new TaskCompletionSource<string>();
            client.Connect += (fCode, uCode, mac) => done.TrySetResult("MAC " + mac);
            client.Disconnect += reason => done.TrySetResult(reason.ToString());
            client.Open(RequestMAC: true);
            outcome = done.Task.Wait(10000) ? done.Task.Result : "no answer";
            return client;
        }

        [Fact]
        public void HandshakeNeedsTheThermostatsPassword()
        {
            Open("24680", out string outcome).Close();
            Assert.Equal("MAC 00:03:50:A0:12:34", outcome);

            Open("13579", out outcome);
            Assert.Equal(nameof(cDratarelClient.enReasonDisconnect.BadPasswordorService), outcome);
        }

        [Fact]
        public void StateIsReadAndSetWithAnAckAfterTheData()
        {
            var client = Open("24680", out string outcome);
            Assert.StartsWith("MAC", outcome);
            var frames = new BlockingCollection<string>();
            client.XOpenReceive += (xml, gatewayID, forceEnd) => frames.Add(xml);

            // Reads the frames of one answer as 014's receive handler does: type, Service TYPE, values.
            List<(cCommon.enXopenMessageType_V3 type, string service, Dictionary<string, object> values)> Ask(string service, Dictionary<string, object> values)
            {
                string request = "";
                Assert.True(cXMLXopen.MakeMessage_V3(service, Guid.NewGuid().ToString(), 0, "device_state", new Dictionary<string, object> { ["Param_0"] = values }, ref request));
                client.Send2Queue(request);
                var answer = new List<(cCommon.enXopenMessageType_V3, string, Dictionary<string, object>)>();
                for (int i = 0; i < 2; i++)
                {
                    Assert.True(frames.TryTake(out string xml, 5000));
                    var type = cCommon.enXopenMessageType_V3.UNKNOWN;
                    string actionID = "", serviceType = "", sid = "", address = "";
                    int pid = -1;
                    Dictionary<string, object> paramList = null;
                    Assert.True(client.GetDataFromXopenMessage_V3(xml, ref type, ref actionID, ref serviceType, ref sid, ref pid, ref address, ref paramList));
                    answer.Add((type, serviceType, paramList.GetValueOrDefault("Param_0") as Dictionary<string, object>));
                }
                return answer;
            }

            var read = Ask("GET", new Dictionary<string, object>());
            Assert.Equal("19.5", read[0].values["ambient_temperature_value"]);
            Assert.Equal("AUTOMATIC", read[0].values["mode"]);
            Assert.Equal(cCommon.enXopenMessageType_V3.ACK, read[1].type);

            var set = Ask("SET", new Dictionary<string, object> { ["mode"] = "MANUAL", ["setpoint"] = "21,5" });
            Assert.Equal(cCommon.enXopenMessageType_V3.ACK, set[0].type);
            Assert.Equal((cCommon.enXopenMessageType_V3.Evnt, "EVT"), (set[1].type, set[1].service));
            Assert.Equal(("MANUAL", "21.5", "ACTIVE"), (set[1].values["mode"], set[1].values["setpoint"], set[1].values["heating_thermoregulation_load_state"]));

            Assert.Equal("21.5", Ask("GET", new Dictionary<string, object>())[0].values["setpoint"]);
            client.Close();
        }
    }
}
