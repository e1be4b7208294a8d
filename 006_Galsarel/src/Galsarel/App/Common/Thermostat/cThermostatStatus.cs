/*
 * Mutable snapshot of one thermostat's state: heating and cooling load, validity flags, function,
 * unit, mode, weather, raw timestamp strings, names, IP address, temperatures, humidity and
 * program number. Every property is a plain get/set over its own field, with no validation and no
 * change notification. Clone gives callers a separate copy to edit.
 */
namespace Galsarel.App.Common.Thermostat
{
    public class cThermostatStatus
    {
        
        private Constants.enLoadState _loadState_Heating;
        public Constants.enLoadState LoadState_Heating
        {
            get { return _loadState_Heating; }
            set { _loadState_Heating = value; }
        }
        private Constants.enLoadState _loadState_Cooling;
        public Constants.enLoadState LoadState_Cooling
        {
            get { return _loadState_Cooling; }
            set { _loadState_Cooling = value; }
        }
        /// <summary>
        /// Each Is_*_valid flag is stored apart from the value it names, and nothing here links
        /// them: setting a value never changes its flag, and setting a flag never changes its
        /// value.
        /// </summary>
        private Constants.enValidity _is_device_date_and_time_valid;
        public Constants.enValidity Is_device_date_and_time_valid
        {
            get { return _is_device_date_and_time_valid; }
            set { _is_device_date_and_time_valid = value; }
        }
        private Constants.enValidity _is_ambient_temperature_valid;
        public Constants.enValidity Is_ambient_temperature_valid
        {
            get { return _is_ambient_temperature_valid; }
            set { _is_ambient_temperature_valid = value; }
        }
        private Constants.enValidity _is_relative_humidity_valid;
        public Constants.enValidity Is_relative_humidity_valid
        {
            get { return _is_relative_humidity_valid; }
            set { _is_relative_humidity_valid = value; }
        }
        private Constants.enValidity _is_ipv4_valid;
        public Constants.enValidity Is_ipv4_valid
        {
            get { return _is_ipv4_valid; }
            set { _is_ipv4_valid = value; }
        }
        private Constants.enValidity _use_date_and_time_validity;
        public Constants.enValidity Use_date_and_time_validity
        {
            get { return _use_date_and_time_validity; }
            set { _use_date_and_time_validity = value; }
        }
        private Constants.enFunction _function;
        public Constants.enFunction Function
        {
            get { return _function; }
            set { _function = value; }
        }
        private Constants.enUnitOfMeasure _uOM;
        public Constants.enUnitOfMeasure UOM
        {
            get { return _uOM; }
            set { _uOM = value; }
        }
        private Constants.enWeather _weather;
        public Constants.enWeather Weather
        {
            get { return _weather; }
            set { _weather = value; }
        }
        private Constants.enMode _mode;
        public Constants.enMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
        /// <summary>
        /// Timestamps are kept as raw strings. Utils.DateTimeFromTimeStamp can turn one in
        /// year-month-dayThour:minute:second form into a DateTime.
        /// </summary>
        private string _tS_Status;
        public string TS_Status
        {
            get { return _tS_Status; }
            set { _tS_Status = value; }
        }
        private string _tS_Conf;
        public string TS_Conf
        {
            get { return _tS_Conf; }
            set { _tS_Conf = value; }
        }
        private string _tSTimedOn;
        public string TSTimedOn
        {
            get { return _tSTimedOn; }
            set { _tSTimedOn = value; }
        }
        private string _tSTimedOff;
        public string TSTimedOff
        {
            get { return _tSTimedOff; }
            set { _tSTimedOff = value; }
        }
        private string _houseName;
        public string HouseName
        {
            get { return _houseName; }
            set { _houseName = value; }
        }
        /// <summary>
        /// Stored apart from Connection._ipAddress and from IP on cDeviceThermostatStatus; nothing
        /// in this class keeps them in step.
        /// </summary>
        private string _thermostatIP;
        public string ThermostatIP
        {
            get { return _thermostatIP; }
            set { _thermostatIP = value; }
        }
        private string _thermostatName;
        public string ThermostatName
        {
            get { return _thermostatName; }
            set { _thermostatName = value; }
        }
        private string _weatherDescri;
        public string WeatherDescri
        {
            get { return _weatherDescri; }
            set { _weatherDescri = value; }
        }
        private string _weatherIcon;
        public string WeatherIcon
        {
            get { return _weatherIcon; }
            set { _weatherIcon = value; }
        }
        /// <summary>
        /// TempExt, Weather, WeatherIcon, WeatherDescri, WeatherIsValid and WeatherTstamp are
        /// per-instance fields with the same types as the static weather fields in
        /// NotManagedFields. Writing one side does not change the other.
        /// </summary>
        private decimal _tempExt;
        public decimal TempExt
        {
            get { return _tempExt; }
            set { _tempExt = value; }
        }
        
        /// <summary>
        /// Decimal keeps a value such as 21.5 exactly, and GetDecimalPart on 21.5 gives 5.
        /// </summary>
        private decimal _ambient_temperature_value;
        public decimal Ambient_temperature_value
        {
            get { return _ambient_temperature_value; }
            set { _ambient_temperature_value = value; }
        }
        private decimal _tempSetpoint;
        public decimal TempSetpoint
        {
            get { return _tempSetpoint; }
            set { _tempSetpoint = value; }
        }
        private decimal _relative_humidity_value;
        public decimal Relative_humidity_value
        {
            get { return _relative_humidity_value; }
            set { _relative_humidity_value = value; }
        }
        /// <summary>
        /// Starts at 0, like every int here that has not been set.
        /// </summary>
        private int _program_number;
        public int Program_number
        {
            get { return _program_number; }
            set { _program_number = value; }
        }
        private bool _weatherIsValid;
        public bool WeatherIsValid
        {
            get { return _weatherIsValid; }
            set { _weatherIsValid = value; }
        }
        private System.DateTime _weatherTstamp;
        public System.DateTime WeatherTstamp
        {
            get { return _weatherTstamp; }
            set { _weatherTstamp = value; }
        }

        /// <summary>
        /// Leaves every field at its type default: null strings, zero decimals and ints, false,
        /// DateTime.MinValue and the default of each Constants type.
        /// </summary>
        public cThermostatStatus()
        {}

        /// <summary>
        /// MemberwiseClone copies every field of the runtime type, so a derived instance clones as
        /// that derived type. Each setter only replaces its own field, so changing a property on
        /// the clone never changes the original.
        /// </summary>
        public cThermostatStatus Clone()
        {
            return (cThermostatStatus)this.MemberwiseClone();
        }
        
    }

}
