/*
 * Keeps a thermostat's device settings as text properties with built-in defaults, and moves them
 * to and from an XML file named device_configuration.xml inside a per-profile folder. A
 * constructor first fixes the folder. If the platform's ISaveAndLoad service reports that the file
 * exists, the constructor reads it through LoadFromXml and LoadFromString, which overwrite the
 * defaults and set LoadedFromFile. SaveToXml goes the other way: GetXml builds a configuration
 * document from the current property values with the Add helpers, and the text is written back to
 * the same path. Two settings are enums in memory and ON or OFF text in the file; every other
 * value is kept exactly as the string that was read or set.
 */
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.XmlStoreData
{


    /// <summary>
    /// No value is parsed or validated in this class: a temperature such as "20.0" stays a string
    /// from load to save, so any conversion or range check belongs to the callers.
    /// </summary>
    public class ThermostatConfigurationProvider : ConverterBase
    {

        /// <summary>
        /// Used twice: as the last part of ConfigurationPath and as the text of the filename
        /// element that GetXml writes.
        /// </summary>
        private const string ConfigurationFile = "device_configuration.xml";

        /// <summary>
        /// Becomes true only after LoadFromString reads a whole document without an exception,
        /// whether the text came from the file or was passed in directly. A failed load resets it
        /// to false, and it keeps the bool default false when the constructor finds no file.
        /// </summary>
        public bool LoadedFromFile { get; private set; }
        /// <summary>
        /// Assigned once by a constructor and combined with ConfigurationFile on each read of
        /// ConfigurationPath; with the starting empty string, Path.Combine would yield just the
        /// bare file name.
        /// </summary>
        private string FolderPath = "";

        #region Properties

        // physical_quantity_to_display
        // values{STAND_BY_BRIGHTNESS_OFF, STAND_BY_BRIGHTNESS_AUTOMATIC_WITH_OFF, STAND_BY_BRIGHTNESS_AUTOMATIC_WITHOUT_OFF,
        // STAND_BY_BRIGHTNESS_1, ... STAND_BY_BRIGHTNESS_10}

        private string _external_sensor_function = "EXTERNAL_TEMPERATURE";

        /// <summary>
        /// Written under physical_quantity_to_display next to external_sensor_function, and read
        /// back from the same place.
        /// </summary>
        private string _stand_by_physical_quantity = "PHYSICAL_QUANTITY_AMBIENT_TEMPERATURE";

        /// <summary>
        /// The third and fourth dot settings each pair an enable text with a value text, stored as
        /// enable and value children of third_dot_physical_quantity and
        /// fourth_dot_physical_quantity.
        /// </summary>
        private string _third_dot_enable = "ON";

        private string _third_dot_value = "PHYSICAL_QUANTITY_RELATIVE_HUMIDITY";

        private string _fourth_dot_enable = "OFF";

        private string _fourth_dot_value = "PHYSICAL_QUANTITY_TEMPERATURE_FROM_REMOTE";

        //Network
        private string _ssid = "";

        /// <summary>
        /// Written as the password child of wlan, beside ssid and user_id, and read back from the
        /// same path.
        /// </summary>
        private string _password = "";

        private string _user_id = "";

        /// <summary>
        /// This and the four fields after it sit directly under network, not inside wlan, both when
        /// written and when read.
        /// </summary>
        private string _network_frequency = "FREQUENCY_2_4_GHZ";

        private string _secure_type = "SECURE_TYPE_WPA2";

        private string _wlan_parameters = "ON";

        private string _wps_parameters = "OFF";

        private string _enterprise_authentication_protocol = "OFF";

        // Common to all Profiles
        private string _friendly_name = "";

        private string _router_mac_address = "";

        /// <summary>
        /// Both calibration values default to the text "0.0" and travel as text; they are not added
        /// to any temperature in this class.
        /// </summary>
        private string _ambient_temperature_calibration = "0.0";

        private string _external_sensor_temperature_calibration = "0.0";

        private string _temperature_format = "CELSIUS";

        private string _date_format = "DD_MM_YYYY";

        private string _stand_by_brightness = "STAND_BY_BRIGHTNESS_AUTOMATIC_WITHOUT_OFF";

        private string _buzzer_enable = "OFF";

        /// <summary>
        /// Nothing in SaveToXml updates this value, so a save writes whatever was last loaded or
        /// set.
        /// </summary>
        private string _firmware_version_of_last_saving = "0.0.0";

        /// <summary>
        /// Replaced by the file's plant_id on load; it is separate from the integer plantId that
        /// the second constructor uses only to find the folder.
        /// </summary>
        private string _plant_id = "00000000000";

        private string _haptic_enable = "ON";

        private string _key_user_interface_enable = "ON";

        private string _local_user_settings_enable = "ON";

        // Struct of time_zone
        private string _time_zone_identifier = "";

        /// <summary>
        /// The three time zone texts default to empty, so saving before they are set writes empty
        /// time_zone_identifier, utc_offset and daylight_saving_offset elements.
        /// </summary>
        private string _utc_offset = "";

        private string _daylight_saving_offset = "";

        /// <summary>
        /// Kept as an enum in memory. AddTimeZone writes ON only for DAYLIGHT_ENABLE_ON and OFF for
        /// any other value.
        /// </summary>
        private Constants.enDaylightState _automatic_daylight = Constants.enDaylightState.DAYLIGHT_ENABLE_OFF;

        private string _latitude = "0.0";

        private string _longitude = "0.0";

        /// <summary>
        /// The default is written as OFF, which LoadFromString maps back to
        /// GEOLOCATION_FROM_NETWORK, so the default survives a save and load.
        /// </summary>
        private Constants.enGeolocationState _geolocation_enable = Constants.enGeolocationState.GEOLOCATION_FROM_NETWORK;

        /// <summary>
        /// The five heating and five cooling defaults are written as children of
        /// heating_and_cooling and replaced by the file's values on load.
        /// </summary>
        private string _heating_day_temperature = "20.0";

        private string _heating_night_temperature = "18.0";

        private string _heating_away_temperature = "16.0";

        private string _heating_protection_temperature = "7.0";

        private string _heating_regulation_band = "0.1";

        private string _cooling_day_temperature = "24.0";

        private string _cooling_night_temperature = "26.0";

        private string _cooling_away_temperature = "28.0";

        private string _cooling_protection_temperature = "35.0";

        private string _cooling_regulation_band = "0.1";
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ThermostatConfigurationProvider"/> class.
        /// </summary>
        /// <param name="folder">The folder.</param>
        public ThermostatConfigurationProvider(string folder)
        {
            // Must be set before ConfigurationPath is read in the check below, because that path
            // is derived from it.
            FolderPath = folder;

            // With no file, the instance keeps its field defaults. The bool returned by
            // LoadFromXml is not kept here, so callers learn the outcome through LoadedFromFile.
            if (DependencyService.Get<ISaveAndLoad>().FileExists(ConfigurationPath))
            {
                LoadFromXml(ConfigurationPath);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThermostatConfigurationProvider"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="plantId">The plant id.</param>
        /// <param name="gatewayId">The gateway id.</param>
        public ThermostatConfigurationProvider(string user, int plantId, int gatewayId)
        {
            // The folder comes from ProfileManager.ProfilesPath for this user, plant and gateway.
            // The plantId argument does not set the Plant_id property.
            FolderPath = ProfileManager.ProfilesPath(user, plantId, gatewayId);

            // Same load-if-present step as the folder constructor, against the derived profile
            // folder.
            if (DependencyService.Get<ISaveAndLoad>().FileExists(ConfigurationPath))
            {
                LoadFromXml(ConfigurationPath);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Recomputed on every read; both constructors, SaveToXml and the public GetXml all use it,
        /// so they always refer to the same file.
        /// </summary>
        public string ConfigurationPath
        {
            get
            {
                return Path.Combine(FolderPath, ConfigurationFile);
            }
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <returns>return true success</returns>
        public bool SaveToXml()
        {
            // Returns false in two cases: GetXml hands back null because building the document
            // threw, or SaveText throws. Neither exception reaches the caller. True means only
            // that SaveText returned without throwing.
            try
            {
                string data = GetXml(ConfigurationPath);
                // A null here comes from GetXml's catch, so nothing is written to the file.
                if (data == null) return false;

                DependencyService.Get<ISaveAndLoad>().SaveText(ConfigurationPath, data);
            }
            catch (Exception)
            {

                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the same text that SaveToXml would write but leaves the file alone; it returns
        /// null if building the document fails.
        /// </summary>
        public string GetXml()
        {
            return GetXml(ConfigurationPath);
        }

        /// <summary>
        /// Gets the XML.
        /// </summary>
        /// <param name="xmlFile">The XML file.</param>
        private string GetXml(string xmlFile)
        {
            // Children are added in a fixed order: filename, firmware version, plant id, the five
            // grouped sections, then the flat settings. LoadFromString finds each element by name,
            // so reordering here does not break loading, but renaming an element does unless its
            // lookup changes too.
            try
            {
                XDocument projectXml = new XDocument();

                XContainer thermostatConfigurationNode = AddRoot(projectXml);
                // LoadFromString reads back every element written in this method except filename.
                AddFileName(thermostatConfigurationNode, ConfigurationFile);
                thermostatConfigurationNode.Add(new XElement("firmware_version_of_last_saving", Firmware_version_of_last_saving));
                thermostatConfigurationNode.Add(new XElement("plant_id", Plant_id));
                AddPhysicalQuantity(thermostatConfigurationNode);
                AddNetworkData(thermostatConfigurationNode);
                AddTimeZone(thermostatConfigurationNode);
                AddGeolocation(thermostatConfigurationNode);
                AddHeatingAndCooling(thermostatConfigurationNode);
                thermostatConfigurationNode.Add(new XElement("friendly_name", Friendly_name));
                thermostatConfigurationNode.Add(new XElement("router_mac_address", Router_mac_address));
                thermostatConfigurationNode.Add(new XElement("ambient_temperature_calibration", Ambient_temperature_calibration));
                thermostatConfigurationNode.Add(new XElement("external_sensor_temperature_calibration", External_sensor_temperature_calibration));
                thermostatConfigurationNode.Add(new XElement("temperature_format", Temperature_format));
                thermostatConfigurationNode.Add(new XElement("date_format", Date_format));
                thermostatConfigurationNode.Add(new XElement("stand_by_brightness", Stand_by_brightness));
                thermostatConfigurationNode.Add(new XElement("buzzer_enable", Buzzer_enable));
                thermostatConfigurationNode.Add(new XElement("haptic_enable", Haptic_enable));
                thermostatConfigurationNode.Add(new XElement("key_user_interface_enable", Key_user_interface_enable));
                thermostatConfigurationNode.Add(new XElement("local_user_settings_enable", Local_user_settings_enable));

                // XDocument.ToString returns indented XML without an XML declaration line.
                return projectXml.ToString();
            }
            catch (Exception)
            {
                // Any exception while building the document turns into null, which SaveToXml
                // treats as failure.
                return null;
            }
        }

        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="xmlFile">The XML file.</param>
        public bool LoadFromXml(string xmlFile)
        {
            // LoadText runs outside the try block in LoadFromString, so an exception from reading
            // the file reaches the caller instead of becoming false. Only parse and lookup
            // failures return false.
            string xmlData = DependencyService.Get<ISaveAndLoad>().LoadText(xmlFile);

            return LoadFromString(xmlData);
        }

        /// <summary>
        /// Loads from string.
        /// </summary>
        /// <param name="xmlData">The XML data.</param>
        public bool LoadFromString(string xmlData)
        {
            // Copies each expected element's text into its property, then marks the instance as
            // loaded. Nothing is checked against allowed values.
            try
            {

                // GenerateStreamFromString is inherited from the base class; the using block
                // disposes the stream once all properties have been read.
                using (Stream stream = GenerateStreamFromString(xmlData))
                {
                    // The root element must be named configuration, the name AddRoot writes.
                    XElement projectNode = XDocument.Load(stream).With(d => d.Element("configuration"));

                    // Each line walks down from configuration by element names through With. If
                    // any lookup throws, the catch returns false; properties assigned on earlier
                    // lines keep their new values and later ones keep their old values.
                    External_Sensor_Function = projectNode.With(d => d.Element("physical_quantity_to_display")).With(d => d.Element("external_sensor_function")).Value;

                    Stand_by_physical_quantity = projectNode.With(d => d.Element("physical_quantity_to_display")).With(d => d.Element("stand_by_physical_quantity")).Value;

                    Third_dot_enable = projectNode.With(d => d.Element("physical_quantity_to_display")).With(d => d.Element("third_dot_physical_quantity")).With(d => d.Element("enable")).Value;

                    Third_dot_value = projectNode.With(d => d.Element("physical_quantity_to_display")).With(d => d.Element("third_dot_physical_quantity")).With(d => d.Element("value")).Value;

                    Fourth_dot_enable = projectNode.With(d => d.Element("physical_quantity_to_display")).With(d => d.Element("fourth_dot_physical_quantity")).With(d => d.Element("enable")).Value;

                    Fourth_dot_value = projectNode.With(d => d.Element("physical_quantity_to_display")).With(d => d.Element("fourth_dot_physical_quantity")).With(d => d.Element("value")).Value;

                    Ssid = projectNode.With(d => d.Element("network")).With(d => d.Element("wlan")).With(d => d.Element("ssid")).Value;

                    Password = projectNode.With(d => d.Element("network")).With(d => d.Element("wlan")).With(d => d.Element("password")).Value;

                    User_id = projectNode.With(d => d.Element("network")).With(d => d.Element("wlan")).With(d => d.Element("user_id")).Value;

                    Network_frequency = projectNode.With(d => d.Element("network")).With(d => d.Element("network_frequency")).Value;

                    Secure_type = projectNode.With(d => d.Element("network")).With(d => d.Element("secure_type")).Value;

                    Wlan_parameters = projectNode.With(d => d.Element("network")).With(d => d.Element("wlan_parameters")).Value;

                    Wps_parameters = projectNode.With(d => d.Element("network")).With(d => d.Element("wps_parameters")).Value;

                    Enterprise_authentication_protocol = projectNode.With(d => d.Element("network")).With(d => d.Element("enterprise_authentication_protocol")).Value;

                    Time_zone_identifier = projectNode.With(d => d.Element("time_zone")).With(d => d.Element("time_zone_identifier")).Value;

                    Utc_offset = projectNode.With(d => d.Element("time_zone")).With(d => d.Element("utc_offset")).Value;

                    Daylight_saving_offset = projectNode.With(d => d.Element("time_zone")).With(d => d.Element("daylight_saving_offset")).Value;

                    // Compares against "ON" exactly and case-sensitively, so "on", "OFF" or any
                    // other text yields DAYLIGHT_ENABLE_OFF.
                    Automatic_daylight = projectNode.With(d => d.Element("time_zone")).With(d => d.Element("automatic_daylight")).Value == "ON" ? Constants.enDaylightState.DAYLIGHT_ENABLE_ON : Constants.enDaylightState.DAYLIGHT_ENABLE_OFF;

                    Latitude = projectNode.With(d => d.Element("geolocation")).With(d => d.Element("latitude")).Value;

                    Longitude = projectNode.With(d => d.Element("geolocation")).With(d => d.Element("longitude")).Value;

                    // "ON" means GEOLOCATION_FROM_GPS and any other text means
                    // GEOLOCATION_FROM_NETWORK, the inverse of the mapping in AddGeolocation.
                    Geolocation_enable = projectNode.With(d => d.Element("geolocation")).With(d => d.Element("geolocation_enable")).Value == "ON" ? Constants.enGeolocationState.GEOLOCATION_FROM_GPS : Constants.enGeolocationState.GEOLOCATION_FROM_NETWORK;

                    // Temperatures and regulation bands are copied as text without any numeric
                    // check, so a malformed number loads without error.
                    Heating_day_temperature = projectNode.With(d => d.Element("heating_and_cooling")).With(d => d.Element("heating_day_temperature")).Value;

                    Heating_night_temperature = projectNode.With(d => d.Element("heating_and_cooling")).With(d => d.Element("heating_night_temperature")).Value;

                    Heating_away_temperature = projectNode.With(d => d.Element("heating_and_cooling")).With(d => d.Element("heating_away_temperature")).Value;

                    Heating_protection_temperature = projectNode.With(d => d.Element("heating_and_cooling")).With(d => d.Element("heating_protection_temperature")).Value;

                    Heating_regulation_band = projectNode.With(d => d.Element("heating_and_cooling")).With(d => d.Element("heating_regulation_band")).Value;

                    Cooling_day_temperature = projectNode.With(d => d.Element("heating_and_cooling")).With(d => d.Element("cooling_day_temperature")).Value;

                    Cooling_night_temperature = projectNode.With(d => d.Element("heating_and_cooling")).With(d => d.Element("cooling_night_temperature")).Value;

                    Cooling_away_temperature = projectNode.With(d => d.Element("heating_and_cooling")).With(d => d.Element("cooling_away_temperature")).Value;

                    Cooling_protection_temperature = projectNode.With(d => d.Element("heating_and_cooling")).With(d => d.Element("cooling_protection_temperature")).Value;

                    Cooling_regulation_band = projectNode.With(d => d.Element("heating_and_cooling")).With(d => d.Element("cooling_regulation_band")).Value;

                    // From here on, the settings are direct children of configuration, with no
                    // grouping element.
                    Friendly_name = projectNode.With(d => d.Element("friendly_name")).Value;

                    Router_mac_address = projectNode.With(d => d.Element("router_mac_address")).Value;

                    Ambient_temperature_calibration = projectNode.With(d => d.Element("ambient_temperature_calibration")).Value;

                    External_sensor_temperature_calibration = projectNode.With(d => d.Element("external_sensor_temperature_calibration")).Value;

                    Stand_by_brightness = projectNode.With(d => d.Element("stand_by_brightness")).Value;

                    Buzzer_enable = projectNode.With(d => d.Element("buzzer_enable")).Value;

                    Firmware_version_of_last_saving = projectNode.With(d => d.Element("firmware_version_of_last_saving")).Value;

                    Haptic_enable = projectNode.With(d => d.Element("haptic_enable")).Value;

                    Plant_id = projectNode.With(d => d.Element("plant_id")).Value;

                    Key_user_interface_enable = projectNode.With(d => d.Element("key_user_interface_enable")).Value;

                    Local_user_settings_enable = projectNode.With(d => d.Element("local_user_settings_enable")).Value;

                    Date_format = projectNode.With(d => d.Element("date_format")).Value;

                    Temperature_format = projectNode.With(d => d.Element("temperature_format")).Value;
                }
                // Reached only when every assignment above has run without an exception.
                LoadedFromFile = true;

                return true;
            }
            // Error reading or parsing XML
            catch (Exception)
            {
                // Properties assigned before the failing lookup are not rolled back, so the
                // instance may mix loaded values with earlier ones.
                LoadedFromFile = false;
                return false;
            }
        }

        //Physical Quantity
        public string External_Sensor_Function
        {
            // Every property in this region is a plain field accessor with no validation or change
            // notification; setting one only changes what the next GetXml or SaveToXml writes.
            get
            {
                return _external_sensor_function;
            }
            set
            {
                _external_sensor_function = value;
            }
        }

        public string Stand_by_physical_quantity
        {
            get
            {
                return _stand_by_physical_quantity;
            }
            set
            {
                _stand_by_physical_quantity = value;
            }
        }

        public string Third_dot_enable
        {
            get
            {
                return _third_dot_enable;
            }
            set
            {
                _third_dot_enable = value;
            }
        }

        public string Third_dot_value
        {
            get
            {
                return _third_dot_value;
            }
            set
            {
                _third_dot_value = value;
            }
        }

        public string Fourth_dot_enable
        {
            get
            {
                return _fourth_dot_enable;
            }
            set
            {
                _fourth_dot_enable = value;
            }
        }

        public string Fourth_dot_value
        {
            get
            {
                return _fourth_dot_value;
            }
            set
            {
                _fourth_dot_value = value;
            }
        }

        //Network
        public string Ssid
        {
            get
            {
                return _ssid;
            }
            set
            {
                _ssid = value;
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }
        public string User_id
        {
            get
            {
                return _user_id;
            }
            set
            {
                _user_id = value;
            }
        }
        public string Network_frequency
        {
            get
            {
                return _network_frequency;
            }
            set
            {
                _network_frequency = value;
            }
        }
        public string Secure_type
        {
            get
            {
                return _secure_type;
            }
            set
            {
                _secure_type = value;
            }
        }
        public string Wlan_parameters
        {
            get
            {
                return _wlan_parameters;
            }
            set
            {
                _wlan_parameters = value;
            }
        }
        public string Wps_parameters
        {
            get
            {
                return _wps_parameters;
            }
            set
            {
                _wps_parameters = value;
            }
        }
        public string Enterprise_authentication_protocol
        {
            get
            {
                return _enterprise_authentication_protocol;
            }
            set
            {
                _enterprise_authentication_protocol = value;
            }
        }

        // Common to all Profiles
        public string Friendly_name
        {
            get
            {
                return _friendly_name;
            }
            set
            {
                _friendly_name = value;
            }
        }
        public string Router_mac_address
        {
            get
            {
                return _router_mac_address;
            }
            set
            {
                _router_mac_address = value;
            }
        }
        public string Ambient_temperature_calibration
        {
            get
            {
                return _ambient_temperature_calibration;
            }
            set
            {
                _ambient_temperature_calibration = value;
            }
        }
        public string External_sensor_temperature_calibration
        {
            get
            {
                return _external_sensor_temperature_calibration;
            }
            set
            {
                _external_sensor_temperature_calibration = value;
            }
        }

        public string Temperature_format
        {
            get
            {
                //Celsius or Fahrenheit
                return _temperature_format;
            }
            set
            {
                _temperature_format = value;
            }
        }

        public bool IsCelsius
        {
            get
            {
                // Exact, case-sensitive comparison: "FAHRENHEIT", "celsius" or an empty string all
                // give false.
                return Temperature_format == "CELSIUS";
            }
        }

        // DD_MM_YYYY , YYYY_DD_MM , MM_DD_YYYY
        public string Date_format
        {
            get
            {
                return _date_format;
            }
            set
            {
                _date_format = value;
            }
        }

        /// <summary>
        /// Holds free text; it is not checked against Stand_by_brightness_PossibleValues when set
        /// or loaded.
        /// </summary>
        public string Stand_by_brightness
        {
            get
            {
                return _stand_by_brightness;
            }
            set
            {
                _stand_by_brightness = value;
            }
        }

        public string Buzzer_enable
        {
            get
            {
                return _buzzer_enable;
            }
            set
            {
                _buzzer_enable = value;
            }
        }

        public string Firmware_version_of_last_saving
        {
            get
            {
                return _firmware_version_of_last_saving;
            }
            set
            {
                _firmware_version_of_last_saving = value;
            }
        }

        public string Plant_id
        {
            get
            {
                return _plant_id;
            }
            set
            {
                _plant_id = value;
            }
        }

        public string Haptic_enable
        {
            get
            {
                return _haptic_enable;

            }
            set
            {
                _haptic_enable = value;
            }
        }

        public string Key_user_interface_enable
        {
            get
            {
                return _key_user_interface_enable;
            }
            set
            {
                _key_user_interface_enable = value;
            }
        }

        public string Local_user_settings_enable
        {
            get
            {
                return _local_user_settings_enable;
            }
            set
            {
                _local_user_settings_enable = value;
            }
        }

        // Struct of time_zone
        public string Time_zone_identifier
        {
            get
            {
                return _time_zone_identifier;
            }
            set
            {
                _time_zone_identifier = value;
            }
        }
        public string Utc_offset
        {
            get
            {
                return _utc_offset;
            }
            set
            {
                _utc_offset = value;
            }
        }

        public string Daylight_saving_offset
        {
            get
            {
                return _daylight_saving_offset;
            }
            set
            {
                _daylight_saving_offset = value;
            }
        }
        /// <summary>
        /// Two states only; the ON or OFF text in the file maps to them in AddTimeZone and
        /// LoadFromString.
        /// </summary>
        public Constants.enDaylightState Automatic_daylight
        {
            get
            {
                return _automatic_daylight;
            }
            set
            {
                _automatic_daylight = value;
            }
        }


        public string Latitude
        {
            get
            {
                return _latitude;
            }
            set
            {
                _latitude = value;
            }
        }
        public string Longitude
        {
            get
            {
                return _longitude;
            }
            set
            {
                _longitude = value;
            }
        }
        /// <summary>
        /// GEOLOCATION_FROM_GPS is stored as ON and every other state as OFF.
        /// </summary>
        public Constants.enGeolocationState Geolocation_enable
        {
            get
            {
                return _geolocation_enable;
            }
            set
            {
                _geolocation_enable = value;
            }
        }

        public string Heating_day_temperature
        {
            get
            {
                return _heating_day_temperature;
            }
            set
            {
                _heating_day_temperature = value;
            }
        }
        public string Heating_night_temperature
        {
            get
            {
                return _heating_night_temperature;
            }
            set
            {
                _heating_night_temperature = value;
            }
        }
        public string Heating_away_temperature
        {
            get
            {
                return _heating_away_temperature;
            }
            set
            {
                _heating_away_temperature = value;
            }
        }
        public string Heating_protection_temperature
        {
            get
            {
                return _heating_protection_temperature;
            }
            set
            {
                _heating_protection_temperature = value;
            }
        }
        public string Heating_regulation_band
        {
            get
            {
                return _heating_regulation_band;
            }
            set
            {
                _heating_regulation_band = value;
            }
        }

        public string Cooling_day_temperature
        {
            get
            {
                return _cooling_day_temperature;
            }
            set
            {
                _cooling_day_temperature = value;
            }
        }
        public string Cooling_night_temperature
        {
            get
            {
                return _cooling_night_temperature;
            }
            set
            {
                _cooling_night_temperature = value;
            }
        }
        public string Cooling_away_temperature
        {
            get
            {
                return _cooling_away_temperature;
            }
            set
            {
                _cooling_away_temperature = value;
            }
        }
        public string Cooling_protection_temperature
        {
            get
            {
                return _cooling_protection_temperature;
            }
            set
            {
                _cooling_protection_temperature = value;
            }
        }
        public string Cooling_regulation_band
        {
            get
            {
                return _cooling_regulation_band;
            }
            set
            {
                _cooling_regulation_band = value;
            }
        }
        #endregion

        #region generic

        /// <summary>
        /// Adds the node.
        /// </summary>
        /// <param name="container">The parent.</param>
        /// <param name="nodeName">The node name.</param>
        private XContainer AddNode(XContainer container, string nodeName)
        {
            // Returns the new child so that the caller can fill it; every section builder below
            // uses it to create its grouping element.
            XElement node = new XElement(nodeName);

            container.Add(node);
            return node;
        }

        /// <summary>
        /// Each read builds a new list of 13 entries: the three named modes followed by levels 1 to
        /// 10. A caller may change the returned list without affecting later reads. The default,
        /// STAND_BY_BRIGHTNESS_AUTOMATIC_WITHOUT_OFF, is the third entry.
        /// </summary>
        public static List<string> Stand_by_brightness_PossibleValues
        {
            get
            {
                return new List<string>()
                {
                    "STAND_BY_BRIGHTNESS_OFF",
                    "STAND_BY_BRIGHTNESS_AUTOMATIC_WITH_OFF",
                    "STAND_BY_BRIGHTNESS_AUTOMATIC_WITHOUT_OFF",
                    "STAND_BY_BRIGHTNESS_1",
                    "STAND_BY_BRIGHTNESS_2",
                    "STAND_BY_BRIGHTNESS_3",
                    "STAND_BY_BRIGHTNESS_4",
                    "STAND_BY_BRIGHTNESS_5",
                    "STAND_BY_BRIGHTNESS_6",
                    "STAND_BY_BRIGHTNESS_7",
                    "STAND_BY_BRIGHTNESS_8",
                    "STAND_BY_BRIGHTNESS_9",
                    "STAND_BY_BRIGHTNESS_10"
                };
            }

        }



        /// <summary>
        /// Adds the root.
        /// </summary>
        /// <param name="projectXml">The project XML.</param>
        private XContainer AddRoot(XDocument projectXml)
        {
            // The name must match the configuration lookup in LoadFromString.
            XElement root = new XElement("configuration");

            // On the fresh document that GetXml creates, Root is still null, and XContainer.Add
            // skips null content, so only the new configuration element is added.
            projectXml.Add(root, projectXml.Root);

            return root;
        }

        private XContainer AddFileName(XContainer container, string file)
        {
            // Records the bare file name, not the full ConfigurationPath.
            XElement filename = new XElement("filename", file);

            container.Add(filename);


            return filename;
        }
        /// <summary>
        /// Adds the network data.
        /// </summary>
        private XContainer AddNetworkData(XContainer root)
        {
            // wlan is added first, then five flat children; LoadFromString reads them at paths
            // such as network/wlan/ssid and network/network_frequency.
            XContainer network = AddNode(root, "network");

            AddWlan(network);

            network.Add(new XElement("network_frequency", Network_frequency));

            network.Add(new XElement("secure_type", Secure_type));

            network.Add(new XElement("wlan_parameters", Wlan_parameters));

            network.Add(new XElement("wps_parameters", Wps_parameters));

            network.Add(new XElement("enterprise_authentication_protocol", Enterprise_authentication_protocol));

            return network;
        }


        private XContainer AddWlan(XContainer accesspointNode)
        {
            // Groups ssid, password and user_id, the three texts that LoadFromString reads under
            // network/wlan.
            XContainer wlan = AddNode(accesspointNode, "wlan");

            wlan.Add(new XElement("ssid", Ssid));

            wlan.Add(new XElement("password", Password));

            wlan.Add(new XElement("user_id", User_id));

            return wlan;
        }

        private XContainer AddPhysicalQuantity(XContainer networkNode)
        {
            // Adds the two single values, then one nested element for each dot, each with enable
            // and value children in the layout LoadFromString expects.
            XContainer physical_quantity = AddNode(networkNode, "physical_quantity_to_display");

            physical_quantity.Add(new XElement("external_sensor_function", External_Sensor_Function));

            physical_quantity.Add(new XElement("stand_by_physical_quantity", Stand_by_physical_quantity));

            XContainer third_dot_physical_quantity = AddNode(physical_quantity, "third_dot_physical_quantity");

            third_dot_physical_quantity.Add(new XElement("enable", Third_dot_enable));

            third_dot_physical_quantity.Add(new XElement("value", Third_dot_value));

            XContainer fourth_dot_physical_quantity = AddNode(physical_quantity, "fourth_dot_physical_quantity");

            fourth_dot_physical_quantity.Add(new XElement("enable", Fourth_dot_enable));

            fourth_dot_physical_quantity.Add(new XElement("value", Fourth_dot_value));

            return physical_quantity;
        }

        /// <summary>
        /// Adds the time zone.
        /// </summary>
        /// <param name="root">The root.</param>
        private XContainer AddTimeZone(XContainer root)
        {
            // Adds time_zone with its four children; the three offset and identifier texts are
            // written exactly as held.
            XContainer accessPoint = AddNode(root, "time_zone");

            accessPoint.Add(new XElement("time_zone_identifier", Time_zone_identifier));

            accessPoint.Add(new XElement("utc_offset", Utc_offset));

            accessPoint.Add(new XElement("daylight_saving_offset", Daylight_saving_offset));

            // Written as ON or OFF, the text LoadFromString reads back.
            accessPoint.Add(new XElement("automatic_daylight", Automatic_daylight == Constants.enDaylightState.DAYLIGHT_ENABLE_ON ? "ON" : "OFF"));

            return accessPoint;
        }

        private XContainer AddGeolocation(XContainer root)
        {
            // Latitude and longitude are written as held, by default the text "0.0".
            XContainer geolocation = AddNode(root, "geolocation");

            geolocation.Add(new XElement("latitude", Latitude));

            geolocation.Add(new XElement("longitude", Longitude));

            // Written as ON or OFF, in the same way as automatic_daylight.
            geolocation.Add(new XElement("geolocation_enable", Geolocation_enable == Constants.enGeolocationState.GEOLOCATION_FROM_GPS ? "ON" : "OFF"));

            return geolocation;
        }

        private XContainer AddHeatingAndCooling(XContainer root)
        {
            // Adds the ten set points, the five heating values and then the five cooling values;
            // LoadFromString matches them by name, not by position.
            XContainer heating_and_cooling = AddNode(root, "heating_and_cooling");

            heating_and_cooling.Add(new XElement("heating_day_temperature", Heating_day_temperature));

            heating_and_cooling.Add(new XElement("heating_night_temperature", Heating_night_temperature));

            heating_and_cooling.Add(new XElement("heating_away_temperature", Heating_away_temperature));

            heating_and_cooling.Add(new XElement("heating_protection_temperature", Heating_protection_temperature));

            heating_and_cooling.Add(new XElement("heating_regulation_band", Heating_regulation_band));

            heating_and_cooling.Add(new XElement("cooling_day_temperature", Cooling_day_temperature));

            heating_and_cooling.Add(new XElement("cooling_night_temperature", Cooling_night_temperature));

            heating_and_cooling.Add(new XElement("cooling_away_temperature", Cooling_away_temperature));

            heating_and_cooling.Add(new XElement("cooling_protection_temperature", Cooling_protection_temperature));

            heating_and_cooling.Add(new XElement("cooling_regulation_band", Cooling_regulation_band));

            return heating_and_cooling;
        }
        #endregion
    }
}
