/*
 * Represents a full plant summary, with identity, counters, address, registration date,
 * coordinates, geolocation settings and an array of cGatewayInfos, and flattens it into a string
 * map. Most fields are strings that default to empty, while PlantId starts at -1 and the other
 * integers at 0. toJSonString converts each entry to text and serializes the gateway array to JSON
 * with Newtonsoft.Json, so each of its fifteen keys gets a string-typed value. The same type also
 * sits as JSON inside cGetPlantsGateways.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cPlantInfo
    {
        public const string TAG_PlantId = "PlantId";
        /// <summary>
        /// Starts at -1, so an unset id appears as "-1" in the map.
        /// </summary>
        private Int32 _PlantId = -1;
        public Int32 PlantId
        {
            get
            {
                return _PlantId;
            }
            set
            {
                _PlantId = value;
            }
        }
        public const string TAG_PlantName = "PlantName";
        private string _PlantName = "";
        public string PlantName
        {
            get
            {
                return _PlantName;
            }
            set
            {
                _PlantName = value;
            }
        }
        public const string TAG_Enabled = "Enabled";
        private Int32 _Enabled;
        public Int32 Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;
            }
        }
        public const string TAG_NumUsers = "NumUsers";
        private Int32 _NumUsers;
        public Int32 NumUsers
        {
            get
            {
                return _NumUsers;
            }
            set
            {
                _NumUsers = value;
            }
        }
        public const string TAG_Address = "Address";
        private string _Address = "";
        public string Address
        {
            get
            {
                return _Address;
            }
            set
            {
                _Address = value;
            }
        }

        /// <summary>
        /// CAP is text, so leading zeros are kept.
        /// </summary>
        public const string TAG_CAP = "CAP";
        private string _CAP = "";
        public string CAP
        {
            get
            {
                return _CAP;
            }
            set
            {
                _CAP = value;
            }
        }

        public const string TAG_City = "City";
        private string _City = "";
        public string City
        {
            get
            {
                return _City;
            }
            set
            {
                _City = value;
            }
        }

        public const string TAG_Province = "Province";
        private string _Province = "";
        public string Province
        {
            get
            {
                return _Province;
            }
            set
            {
                _Province = value;
            }
        }

        public const string TAG_Country = "Country";
        private string _Country = "";
        public string Country
        {
            get
            {
                return _Country;
            }
            set
            {
                _Country = value;
            }
        }

        public const string TAG_DataRegistrazione = "DataRegistrazione";
        /// <summary>
        /// The registration date is kept as text and reaches the map with the same content, since
        /// no date parsing happens here.
        /// </summary>
        private string _DataRegistrazione = "";
        public string DataRegistrazione
        {
            get
            {
                return _DataRegistrazione;
            }
            set
            {
                _DataRegistrazione = value;
            }
        }

        public const string TAG_Lat = "Lat";
        /// <summary>
        /// Lat is a string here, unlike the double in cGetPlant. The invariant-culture ToString in
        /// the map returns the same text, so the stored format is what goes out; for example,
        /// "45.5" stays "45.5".
        /// </summary>
        private string _Lat = "";
        public string Lat
        {
            get
            {
                return _Lat;
            }
            set
            {
                _Lat = value;
            }
        }

        public const string TAG_Lng = "Lng";
        private string _Lng = "";
        public string Lng
        {
            get
            {
                return _Lng;
            }
            set
            {
                _Lng = value;
            }
        }

        #region Tabella PLantsGeolocations

        public const string TAG_Threshold = "Threshold";
        /// <summary>
        /// Threshold is text in this class, while GeolocEnable beside it is an Int32.
        /// </summary>
        private string _Threshold = "";
        public string Threshold
        {
            get
            {
                return _Threshold;
            }
            set
            {
                _Threshold = value;
            }
        }

        public const string TAG_GeolocEnable = "GeolocEnable";
        private Int32 _GeolocEnable;
        public Int32 GeolocEnable
        {
            get
            {
                return _GeolocEnable;
            }
            set
            {
                _GeolocEnable = value;
            }
        }
        #endregion Tabella PLantsGeolocations


        public const string TAG_gatewayList = "gatewayList";
        /// <summary>
        /// The property and its key both use the lower-case name gatewayList, and the array is null
        /// until assigned. When set, Newtonsoft writes each cGatewayInfos through its public
        /// properties, so its GatewayInfo array appears as a nested JSON array and
        /// cGatewayInfos.toJSonString plays no part.
        /// </summary>
        private cGatewayInfos[] _gatewayList;
        public cGatewayInfos[] gatewayList
        {
            get
            {
                return _gatewayList;
            }
            set
            {
                _gatewayList = value;
            }
        }

        /// <summary>
        /// Field map for this summary. Any null string field makes this throw, because each one
        /// goes through ToString. gatewayList goes in as its JSON ("null" while unset).
        /// </summary>
        internal Dictionary<string, String> toJSonString()
        {
            // PlantName goes in without ToString, so a null name passes through as a null value,
            // while each other string field goes through ToString, which returns the same text.
            // Example: PlantId left unset and Enabled 1 give "-1" and "1".
            return new Dictionary<string, String>()
            {
                {TAG_PlantId, PlantId.ToString()},
                {TAG_PlantName, PlantName},
                {TAG_Enabled, Enabled.ToString()},
                {TAG_NumUsers , NumUsers.ToString()},
                {TAG_Address , Address.ToString()},
                {TAG_CAP , CAP.ToString()},
                {TAG_City , City.ToString()},
                {TAG_Province , Province.ToString()},
                {TAG_Country , Country.ToString()},
                {TAG_DataRegistrazione , DataRegistrazione.ToString()},
                {TAG_Lat , Lat.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                {TAG_Lng , Lng.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                {TAG_Threshold, Threshold.ToString()},
                {TAG_GeolocEnable, GeolocEnable.ToString()},
                {TAG_gatewayList, Newtonsoft.Json.JsonConvert.SerializeObject(gatewayList)}
            };
        }
    }
}
