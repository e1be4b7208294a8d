// Stand-in for the thermostat (a device): its local protocol on TCP, 127.0.0.1. It opens each
// session with "*#*1##" and the V3 HMAC handshake over its password, then keeps its state and
// answers the OWNMsg requests with the data frame(s) and an AckMsg. Frames are built here, not by
// the app's cXMLXopen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using OWN.Common;

namespace Thermostat
{
    public class ThermostatSettings
    {
        // The address it listens on: 127.0.0.1, or another loopback address (a phone's network of a test run).
        public string Address { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 40000;
        public string Password { get; set; } = "12345";
        public string Mac { get; set; } = "00:03:50:A0:00:01";
        public string FirmwareVersion { get; set; } = "1.0.0";
        // The firmware the cloud offers the device (none when empty or the running one).
        public string NewFirmwareVersion { get; set; } = "";
        // The token the cloud gave the device for its association; when empty it takes the one it is brought.
        public string SecToken { get; set; } = "";
        // The Wi-Fi networks in its reach: ssid:security_type:signal_strength, comma-separated.
        public string Networks { get; set; } = "Home:WPA2:80,Guest:OPEN:40";
        // The cloud's MQTT broker (tcp://host:port, TLS) and the CA file its certificate is signed by; no MQTT when empty.
        public string MqttUrl { get; set; } = "";
        public string MqttCa { get; set; } = "";
        // Its plant's id and its gateway id in the cloud: its main topic (and its user at the broker).
        public int PlantId { get; set; } = 1;
        public int GatewayId { get; set; } = 1;

        public static ThermostatSettings FromEnvironment()
        {
            ThermostatSettings settings = new ThermostatSettings();
            settings.Port = int.Parse(Environment.GetEnvironmentVariable("GALSAREL_THERMOSTAT_PORT") ?? settings.Port.ToString());
            settings.Password = Environment.GetEnvironmentVariable("GALSAREL_THERMOSTAT_PASSWORD") ?? settings.Password;
            settings.Mac = Environment.GetEnvironmentVariable("GALSAREL_THERMOSTAT_MAC") ?? settings.Mac;
            settings.FirmwareVersion = Environment.GetEnvironmentVariable("GALSAREL_THERMOSTAT_FIRMWARE") ?? settings.FirmwareVersion;
            settings.NewFirmwareVersion = Environment.GetEnvironmentVariable("GALSAREL_THERMOSTAT_NEW_FIRMWARE") ?? settings.NewFirmwareVersion;
            settings.SecToken = Environment.GetEnvironmentVariable("GALSAREL_THERMOSTAT_SEC_TOKEN") ?? settings.SecToken;
            settings.Networks = Environment.GetEnvironmentVariable("GALSAREL_THERMOSTAT_NETWORKS") ?? settings.Networks;
            settings.MqttUrl = Environment.GetEnvironmentVariable("GALSAREL_MQTT_URL") ?? settings.MqttUrl;
            settings.MqttCa = Environment.GetEnvironmentVariable("GALSAREL_MQTT_CA") ?? settings.MqttCa;
            settings.PlantId = int.Parse(Environment.GetEnvironmentVariable("GALSAREL_THERMOSTAT_PLANT") ?? settings.PlantId.ToString());
            settings.GatewayId = int.Parse(Environment.GetEnvironmentVariable("GALSAREL_THERMOSTAT_GATEWAY") ?? settings.GatewayId.ToString());
            return settings;
        }
    }

    public partial class ThermostatDevice : IDisposable
    {
        private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss";
        private const string FirmwareUpdate = "device_gateway_firmware_update_state";
        private const string Descriptor = "firmware_descriptor.txt";
        // A firmware download or write moves on by one step in this time (ms).
        private const int UpdateStep = 100;
        private static readonly Regex ProfileName = new Regex(@"^device_program_profile_(\d+)\.xml$");

        // The values of device_state that a SET may change; the others are measured.
        private static readonly string[] SettableState = { "temperature_format", "function", "mode", "setpoint", "use_date_and_time_validity", "init_date_and_time_validity", "end_date_and_time_validity", "program_number" };

        private readonly ThermostatSettings _settings;
        private readonly TcpListener _listener;
        private readonly List<Session> _sessions = new List<Session>();
        private readonly object _lock = new object();

        // One set of values per ActionID the device keeps; further actions add theirs.
        private readonly Dictionary<string, Dictionary<string, string>> _state = new Dictionary<string, Dictionary<string, string>>
        {
            ["device_state"] = new Dictionary<string, string>
            {
                ["temperature_format"] = "CELSIUS",
                ["function"] = "HEATING",
                ["mode"] = "AUTOMATIC",
                ["setpoint"] = "20.0",
                ["use_date_and_time_validity"] = "FALSE",
                ["init_date_and_time_validity"] = "",
                ["end_date_and_time_validity"] = "",
                ["program_number"] = "0",
                ["is_ambient_temperature_valid"] = "TRUE",
                ["ambient_temperature_value"] = "19.5",
                ["is_ambient_relative_humidity_valid"] = "TRUE",
                ["ambient_relative_humidity_value"] = "45",
                ["is_device_date_and_time_valid"] = "TRUE",
                ["is_ipv4_valid"] = "TRUE",
            },
            ["device_diagnostic"] = new Dictionary<string, string>
            {
                ["device_brand"] = "Stand-in",
                ["device_model_object"] = "thermostat",
                ["device_type"] = "thermostat",
                ["hardware_version"] = "1",
                ["recovery_firmware_version"] = "1.0.0",
                ["is_recovery_firmware_running_now"] = "FALSE",
                ["is_capacitive_sensor_working"] = "TRUE",
                ["is_humidity_and_temperature_sensor_working"] = "TRUE",
                ["is_external_temperature_from_sensor_valid"] = "FALSE",
                ["is_device_date_and_time_valid"] = "TRUE",
            },
            [FirmwareUpdate] = new Dictionary<string, string> { ["device_state"] = "NOTHING", ["progress"] = "0" },
            ["device_current_network"] = new Dictionary<string, string>(),
            ["device_gateway_association"] = new Dictionary<string, string>(),
            ["send_log"] = new Dictionary<string, string>(),
        };

        // The device's files by name: its configuration, its programs, the firmware package's descriptor.
        private readonly Dictionary<string, string> _files = new Dictionary<string, string>();

        // The password of the handshake: the setting's until an association gives the token.
        private string _password;

        // The device's clock runs this far from the machine's; device_date_and_time sets it.
        private TimeSpan _clock = TimeSpan.Zero;

        // The weekly programs stored on the device: number and time (device clock) of their last write.
        private readonly SortedDictionary<int, string> _programs = new SortedDictionary<int, string>();

        public ThermostatDevice(ThermostatSettings settings)
        {
            _settings = settings;
            _listener = new TcpListener(IPAddress.Parse(settings.Address), settings.Port);
            _password = settings.Password;
            _state["device_state"]["ip"] = settings.Address;
            _state["device_diagnostic"]["application_firmware_version"] = settings.FirmwareVersion;
            _state["device_diagnostic"]["is_firmware_update_available"] = settings.NewFirmwareVersion != "" && settings.NewFirmwareVersion != settings.FirmwareVersion ? "TRUE" : "FALSE";
            foreach (string name in new[] { "device_configuration.xml", "device_program_profile_0.xml" })
            {
                using (StreamReader reader = new StreamReader(typeof(ThermostatDevice).Assembly.GetManifestResourceStream(name)))
                {
                    _files[name] = reader.ReadToEnd();
                }
            }
            _programs[0] = Now();
        }

        /// <summary>The NACK code it refuses each state SET and configuration file write with, as a device that will not take a command; none when empty.</summary>
        public string Refusal { get; set; } = "";

        /// <summary>The port listened on (the setting's, or the one given for port 0).</summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>A file the device keeps (null when it has none); a program written here is stored as the app writes one.</summary>
        public string this[string file]
        {
            get { lock (_lock) { return _files.GetValueOrDefault(file); } }
            set
            {
                lock (_lock)
                {
                    _files[file] = value;
                    Match profile = ProfileName.Match(file);
                    if (profile.Success)
                    {
                        _programs[int.Parse(profile.Groups[1].Value)] = Now();
                    }
                }
            }
        }

        /// <summary>The values the device keeps for an ActionID, e.g. the network it was given.</summary>
        public Dictionary<string, string> Values(string actionId)
        {
            lock (_lock)
            {
                return new Dictionary<string, string>(_state[actionId]);
            }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
            if (_settings.MqttUrl != "")
            {
                StartMqtt();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            if (_mqtt != null)
            {
                StopMqtt();
            }
            lock (_lock)
            {
                foreach (Session session in _sessions.ToList())
                {
                    session.Close();
                }
            }
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Session session = new Session(this, client);
                lock (_lock)
                {
                    _sessions.Add(session);
                }
                _ = Task.Run(session.Run);
            }
        }

        /// <summary>
        /// Answers one request of an authenticated session: the frames for the asker, and the
        /// events for every session.
        /// </summary>
        public List<string> Answer(OWNMessage request, List<string> events)
        {
            string next = (request.PID + 1).ToString();
            List<string> replies = new List<string>();
            lock (_lock)
            {
                switch (request.ActionID + " " + request.Type)
                {
                    case "device_mac_address GET":
                        // The handshake's request names no WHO and waits for the event; 014's asks WHO 13 for the data.
                        replies.Add(OWNMessage.Build(request.Who == "" ? "EVT" : "RSP", request.SID, next, request.ActionID, new Dictionary<string, string> { ["device_mac_address"] = _settings.Mac }));
                        break;
                    case "device_state GET":
                        replies.Add(OWNMessage.Build("RSP", request.SID, next, request.ActionID, DeviceState()));
                        break;
                    case "device_state SET":
                        if (Refusal != "")
                        {
                            return Nack(request, Refusal);
                        }
                        Dictionary<string, string> state = _state["device_state"];
                        foreach (KeyValuePair<string, string> value in request.Params.Where(p => SettableState.Contains(p.Key)))
                        {
                            state[value.Key] = value.Value;
                        }
                        events.Add(OWNMessage.Build("EVT", request.SID, next, request.ActionID, DeviceState()));
                        break;
                    case "device_diagnostic GET":
                        replies.Add(OWNMessage.Build("RSP", request.SID, next, request.ActionID, _state["device_diagnostic"]));
                        break;
                    case "device_date_and_time GET":
                        replies.Add(OWNMessage.Build("RSP", request.SID, next, request.ActionID, new Dictionary<string, string> { ["date_and_time"] = Now() }));
                        break;
                    case "device_date_and_time SET":
                        _clock = DateTime.ParseExact(request.Params["date_and_time"], TimeFormat, CultureInfo.InvariantCulture) - DateTime.Now;
                        break;
                    case "device_program_number_list GET":
                        // One Params per program: its presence, then its timestamp.
                        replies.Add(OWNMessage.Build("RSP", request.SID, next, request.ActionID, _programs.Select(p => new Dictionary<string, string>
                        {
                            ["program_" + p.Key + "_present"] = "TRUE",
                            ["timestamp"] = p.Value,
                        }).ToArray()));
                        break;
                    case "device_file GET":
                        if (!_files.TryGetValue(request.Params.GetValueOrDefault("file_name", ""), out string content))
                        {
                            // The device has eleven program slots: an empty one reads as a program marked not valid.
                            Match slot = ProfileName.Match(request.Params.GetValueOrDefault("file_name", ""));
                            if (!slot.Success || int.Parse(slot.Groups[1].Value) > 10)
                            {
                                return Nack(request, "404");
                            }
                            content = $"<program_profile><filename>{slot.Value}</filename><program_description><is_program_profile_valid>FALSE</is_program_profile_valid><number>{slot.Groups[1].Value}</number></program_description><weekday /></program_profile>";
                        }
                        // As the app writes a file: its name and checksum, then its data.
                        replies.Add(OWNMessage.Build("RSP", request.SID, next, request.ActionID,
                            new Dictionary<string, string> { ["file_name"] = request.Params["file_name"], ["sha256sum"] = Sha256(content) },
                            new Dictionary<string, string> { [OWNMessage.FileData] = content }));
                        break;
                    case "device_file SET":
                        string name = request.Params.GetValueOrDefault("file_name", "");
                        string data = request.Params.GetValueOrDefault(OWNMessage.FileData, "");
                        Match profile = ProfileName.Match(name);
                        if (Refusal != "" && name == "device_configuration.xml")
                        {
                            return Nack(request, Refusal);
                        }
                        if (request.Params.GetValueOrDefault("sha256sum") != Sha256(data))
                        {
                            return Nack(request, "400");
                        }
                        if (data == "ERASE")
                        {
                            if (!_files.Remove(name))
                            {
                                return Nack(request, "404");
                            }
                            if (profile.Success)
                            {
                                _programs.Remove(int.Parse(profile.Groups[1].Value));
                            }
                            break;
                        }
                        _files[name] = data;
                        if (profile.Success)
                        {
                            _programs[int.Parse(profile.Groups[1].Value)] = Now();
                        }
                        break;
                    case "device_network_scan_list GET":
                        replies.Add(OWNMessage.Build("RSP", request.SID, next, request.ActionID, _settings.Networks.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(network => network.Split(':')).Select((network, i) => new Dictionary<string, string>
                        {
                            ["network_number"] = i.ToString(),
                            ["ssid"] = network[0],
                            ["security_type"] = network[1],
                            ["signal_strength"] = network[2],
                        }).ToArray()));
                        break;
                    case "device_current_network SET":
                        if (!_settings.Networks.Split(',').Any(network => network.Split(':')[0] == request.Params.GetValueOrDefault("ssid")))
                        {
                            return Nack(request, "404");
                        }
                        _state[request.ActionID] = new Dictionary<string, string>(request.Params);
                        break;
                    case "device_gateway_association SET":
                        string token = request.Params.GetValueOrDefault("SEC_TOKEN", "");
                        if (_settings.SecToken != "" && token != _settings.SecToken)
                        {
                            return Nack(request, "401");
                        }
                        _state[request.ActionID] = new Dictionary<string, string>(request.Params);
                        _password = token;
                        break;
                    case FirmwareUpdate + " GET":
                        replies.Add(OWNMessage.Build("RSP", request.SID, next, request.ActionID, _state[FirmwareUpdate]));
                        break;
                    case FirmwareUpdate + " SET":
                        // 008 asks for the download of the offered firmware, then for its write.
                        string step = request.Params.GetValueOrDefault("device_state");
                        string expected = _files.ContainsKey(Descriptor) ? "fw_start_req_upg" : "fw_start_dwn";
                        if (step != expected || _state[FirmwareUpdate]["device_state"] != "NOTHING" || _state["device_diagnostic"]["is_firmware_update_available"] != "TRUE")
                        {
                            return Nack(request, "400");
                        }
                        Update(step == "fw_start_dwn" ? "DOWNLOAD" : "WRITE");
                        break;
                    case "device_keep_alive GET":
                        break;
                    case "send_log SET":
                        // The request (type, u_code) the device's log goes out with.
                        _state[request.ActionID] = new Dictionary<string, string>(request.Params);
                        break;
                    default:
                        return Nack(request, "404");
                }
            }
            replies.Add(OWNMessage.Build("RSP", request.SID, next, cCommon.constX_V3_AckMsg));
            return replies;
        }

        private static List<string> Nack(OWNMessage request, string code)
        {
            return new List<string> { OWNMessage.Build("RSP", request.SID, (request.PID + 1).ToString(), cCommon.constX_V3_NackMsg, new Dictionary<string, string> { ["Code"] = code }) };
        }

        private static string Sha256(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        /// <summary>
        /// Runs a download (it ends with the package's descriptor on the device) or a write (it
        /// ends with a reboot into the new firmware) on a thread of its own, step by step.
        /// </summary>
        private void Update(string state)
        {
            Dictionary<string, string> update = _state[FirmwareUpdate];
            update["device_state"] = state;
            update["progress"] = "0";
            new Thread(() =>
            {
                for (int progress = 0; progress < 100;)
                {
                    Thread.Sleep(UpdateStep);
                    progress += state == "DOWNLOAD" ? 10 : 25;
                    lock (_lock)
                    {
                        update["progress"] = progress.ToString();
                    }
                }
                List<Session> rebooted = new List<Session>();
                lock (_lock)
                {
                    update["device_state"] = "NOTHING";
                    if (state == "DOWNLOAD")
                    {
                        _files[Descriptor] = JsonSerializer.Serialize(new { package = new { software_releases = new[] { new { version = _settings.NewFirmwareVersion, release_notes = new { technical_release_note = "Firmware " + _settings.NewFirmwareVersion } } } } });
                        return;
                    }
                    _files.Remove(Descriptor);
                    _state["device_diagnostic"]["application_firmware_version"] = _settings.NewFirmwareVersion;
                    _state["device_diagnostic"]["is_firmware_update_available"] = "FALSE";
                    rebooted.AddRange(_sessions);
                }
                rebooted.ForEach(session => session.Close());
            }) { IsBackground = true }.Start();
        }

        private Dictionary<string, string> DeviceState()
        {
            Dictionary<string, string> state = new Dictionary<string, string>(_state["device_state"]);
            decimal ambient = decimal.Parse(state["ambient_temperature_value"], CultureInfo.InvariantCulture);
            decimal setpoint = decimal.Parse(state["setpoint"], CultureInfo.InvariantCulture);
            bool on = state["mode"] != "OFF";
            state["heating_thermoregulation_load_state"] = on && state["function"] == "HEATING" && setpoint > ambient ? "ACTIVE" : "INACTIVE";
            state["cooling_thermoregulation_load_state"] = on && state["function"] == "COOLING" && setpoint < ambient ? "ACTIVE" : "INACTIVE";
            state["timestamp"] = Now();
            return state;
        }

        private string Now()
        {
            return (DateTime.Now + _clock).ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        private void Broadcast(List<string> frames)
        {
            List<Session> sessions;
            lock (_lock)
            {
                sessions = _sessions.Where(s => s.Authenticated).ToList();
            }
            foreach (Session session in sessions)
            {
                frames.ForEach(session.Write);
            }
            // On the broker each event goes under its ActionID, kept there as the latest.
            frames.ForEach(frame => Publish(OWNMessage.Parse(frame).ActionID, frame, true));
        }

        private void Remove(Session session)
        {
            lock (_lock)
            {
                _sessions.Remove(session);
            }
        }

        /// <summary>
        /// One connection: "*#*1##", OWNSetProtocol, RandomStringHMAC (Ra), ClientHandshakeHMAC
        /// (Rb, digest), ServerHandshakeHMAC (proof), AckMsg; then requests.
        /// </summary>
        private class Session
        {
            private enum enStep { Negotiate, Challenge, Confirm, Authenticated }

            private readonly ThermostatDevice _device;
            private readonly TcpClient _client;
            private readonly NetworkStream _stream;
            private enStep _step = enStep.Negotiate;
            private string _sid = Guid.NewGuid().ToString();
            private string _ra;
            private string _rb;

            public Session(ThermostatDevice device, TcpClient client)
            {
                _device = device;
                _client = client;
                _stream = client.GetStream();
            }

            public bool Authenticated => _step == enStep.Authenticated;

            public void Run()
            {
                try
                {
                    Write("*#*1##");
                    Decoder decoder = Encoding.UTF8.GetDecoder();
                    byte[] bytes = new byte[10000];
                    char[] chars = new char[10000];
                    StringBuilder buffer = new StringBuilder();
                    int read;
                    while ((read = _stream.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        buffer.Append(chars, 0, decoder.GetChars(bytes, 0, read, chars, 0));
                        string text = buffer.ToString();
                        int end;
                        // A command may come wrapped in an OWNxml envelope: only its OWNMsg counts.
                        while ((end = text.IndexOf("</OWNMsg>", StringComparison.Ordinal)) >= 0)
                        {
                            int start = text.LastIndexOf("<OWNMsg", end, StringComparison.Ordinal);
                            end += "</OWNMsg>".Length;
                            if (start >= 0 && !Handle(OWNMessage.Parse(text.Substring(start, end - start))))
                            {
                                return;
                            }
                            text = text.Substring(end);
                        }
                        buffer.Clear().Append(text);
                    }
                }
                catch (Exception)
                {
                    // The connection dropped.
                }
                finally
                {
                    Close();
                }
            }

            /// <summary>Returns false when the session must end.</summary>
            private bool Handle(OWNMessage message)
            {
                string next = (message.PID + 1).ToString();
                switch (_step)
                {
                    case enStep.Negotiate:
                        if (message.ActionID != cCommon.constX_V3_OWNSetProtocol || message.Profile != "V3")
                        {
                            return false;
                        }
                        _ra = DecimalText(RandomNumberGenerator.GetBytes(32));
                        Write(OWNMessage.Build("REQ", _sid, "0", cCommon.constX_V3_RandomStringHMAC, new Dictionary<string, string> { [cCommon.constRandom] = _ra }));
                        _step = enStep.Challenge;
                        return true;
                    case enStep.Challenge:
                        _rb = message.Params.GetValueOrDefault(cCommon.constRandom, "");
                        if (message.ActionID != cCommon.constX_V3_ClientHandshakeHMAC || message.Params.GetValueOrDefault(cCommon.constDigest) != Digest(cSHASupport.lccA_Str + cSHASupport.lccB_Str))
                        {
                            Write(OWNMessage.Build("RSP", _sid, next, cCommon.constX_V3_NackMsg, new Dictionary<string, string> { ["Code"] = "401" }));
                            Write(OWNMessage.Build("RSP", _sid, next, "DisconnectMsg"));
                            return false;
                        }
                        Write(OWNMessage.Build("REQ", _sid, next, cCommon.constX_V3_ServerHandshakeHMAC, new Dictionary<string, string> { [cCommon.constDigest] = Digest("") }));
                        _step = enStep.Confirm;
                        return true;
                    case enStep.Confirm:
                        // The app's AckMsg, or its NackMsg when it refused the device's proof.
                        if (message.ActionID != cCommon.constX_V3_AckMsg)
                        {
                            return false;
                        }
                        _step = enStep.Authenticated;
                        return true;
                    default:
                        List<string> events = new List<string>();
                        _device.Answer(message, events).ForEach(Write);
                        _device.Broadcast(events);
                        return true;
                }
            }

            /// <summary>
            /// SHA256 over hex(Ra), hex(Rb), the extra text and hex(SHA256(password)), as decimal
            /// text: with A+B it is the app's digest, without it the device's proof.
            /// </summary>
            private string Digest(string extra)
            {
                string password = Sha256(_device._password);
                return DecimalText(SHA256.HashData(Encoding.UTF8.GetBytes(HexOfDecimalText(_ra) + HexOfDecimalText(_rb) + extra + password)));
            }

            // Each byte as its two hex digits, each written as a two-digit decimal number.
            private static string DecimalText(byte[] bytes) => string.Concat(bytes.Select(b => $"{b >> 4:00}{b & 15:00}"));

            private static string HexOfDecimalText(string text) => string.Concat(Enumerable.Range(0, text.Length / 2).Select(i => int.Parse(text.Substring(i * 2, 2)).ToString("x")));

            public void Write(string frame)
            {
                byte[] data = Encoding.UTF8.GetBytes(frame);
                lock (_stream)
                {
                    try
                    {
                        _stream.Write(data, 0, data.Length);
                    }
                    catch (Exception)
                    {
                        // Closed meanwhile.
                    }
                }
            }

            public void Close()
            {
                _device.Remove(this);
                _client.Close();
            }
        }
    }

    /// <summary>
    /// An OWNMsg frame: &lt;OWNMsg Profile Version&gt;&lt;Payload&gt;&lt;Service TYPE/&gt;&lt;SeqID ID Progress Marker IsLast/&gt;
    /// &lt;Address WHO WHERE/&gt;&lt;ActionID/&gt;&lt;ParamList&gt;&lt;Params .../&gt;&lt;/ParamList&gt;&lt;/Payload&gt;&lt;/OWNMsg&gt;.
    /// </summary>
    public class OWNMessage
    {
        public string Profile;
        public string Type;
        public string SID;
        public int PID;
        public string ActionID;
        public string Who;
        // The attributes and child elements of every Params, together.
        public Dictionary<string, string> Params = new Dictionary<string, string>();

        public static OWNMessage Parse(string xml)
        {
            XElement root = XElement.Parse(xml);
            XElement payload = root.Element("Payload");
            OWNMessage message = new OWNMessage
            {
                Profile = (string)root.Attribute("Profile"),
                Type = (string)payload.Element("Service")?.Attribute("TYPE"),
                SID = (string)payload.Element("SeqID")?.Attribute("ID"),
                PID = (int?)payload.Element("SeqID")?.Attribute("Progress") ?? 0,
                ActionID = (string)payload.Element("ActionID"),
                Who = (string)payload.Element("Address")?.Attribute("WHO") ?? "",
            };
            foreach (XElement param in payload.Element("ParamList")?.Elements("Params") ?? Enumerable.Empty<XElement>())
            {
                foreach (XAttribute attribute in param.Attributes())
                {
                    message.Params[attribute.Name.LocalName] = attribute.Value;
                }
                foreach (XElement element in param.Elements())
                {
                    message.Params[element.Name.LocalName] = element.Value;
                }
            }
            return message;
        }

        // A file's content: an element of its Params with the text as CDATA, as the app writes it.
        public const string FileData = "file_data";

        public static string Build(string type, string sid, string pid, string actionID, params Dictionary<string, string>[] groups)
        {
            XElement paramList = new XElement("ParamList", groups?.Select(values => new XElement("Params", values.Select(v => v.Key == FileData
                ? (object)new XElement(v.Key, new XAttribute("encoded", ""), new XCData(v.Value))
                : new XAttribute(v.Key, v.Value)))));
            return new XElement("OWNMsg", new XAttribute("Profile", "V3"), new XAttribute("Version", "Official"),
                new XElement("Payload",
                    new XElement("Service", new XAttribute("TYPE", type)),
                    new XElement("SeqID", new XAttribute("ID", sid ?? ""), new XAttribute("Progress", pid), new XAttribute("Marker", "0"), new XAttribute("IsLast", "TRUE")),
                    new XElement("Address", new XAttribute("WHO", ""), new XAttribute("WHERE", "")),
                    new XElement("ActionID", actionID),
                    paramList)).ToString(SaveOptions.DisableFormatting);
        }
    }
}
