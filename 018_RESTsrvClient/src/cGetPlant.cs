/*
 * Represents one plant's address, coordinates, gateway link and flags, and converts them into
 * strings through toJSonString. Text fields start as empty strings and numeric ones at zero, so an
 * unfilled instance still produces a full map. The method converts numbers itself: coordinates
 * with the invariant culture and integers with the default ToString. The geolocation settings in
 * the closing region stay on the object and do not enter the map.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cGetPlant
    {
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
        public const string TAG_GatewayId = "GatewayId";
        /// <summary>
        /// Has no initializer, so GatewayId is 0 until set and the map then carries "0".
        /// </summary>
        private int _GatewayId;
        public int GatewayId
        {
            get
            {
                return _GatewayId;
            }
            set
            {
                _GatewayId = value;
            }
        }
        public const string TAG_Lat = "Lat";
        /// <summary>
        /// Defaults to 0.0, which maps to "0" when left unset.
        /// </summary>
        private double _Lat;
        public double Lat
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
        private double _Lng;
        public double Lng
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
        /// <summary>
        /// The key text is "Enable", not the property's name Enabled, and the map uses "Enable".
        /// </summary>
        public const string TAG_Enabled = "Enable";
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

        #region Tabella PLantsGeolocations
        /// <summary>
        /// toJSonString adds neither GeolocEnable nor Threshold, so setting them changes only the
        /// object and not the map it produces.
        /// </summary>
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
        /// <summary>
        /// Int32 here, while cGetPlantsDevices and cPlantInfo hold Threshold as a string.
        /// </summary>
        public const string TAG_Threshold = "Threshold";
        private Int32 _Threshold;
        public Int32 Threshold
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
        #endregion Tabella PLantsGeolocations

        /// <summary>
        /// Field map for this installation. Lat and Lng are written with the invariant culture,
        /// so the decimal separator is always a point, e.g. "45.5".
        /// </summary>
        internal Dictionary<string, String> toJSonString()
        {
            // Produces ten entries in a fixed order. Example: Lat 45.5, Lng 9.25, GatewayId 7 and
            // Enabled 1 give "45.5", "9.25", "7" and "1"; text fields pass through unchanged,
            // including null.
            return new Dictionary<string, String>()
            {
                {TAG_PlantName, PlantName},
                {TAG_Address, Address},
                {TAG_City, City},
                {TAG_Province, Province},
                {TAG_CAP, CAP},
                {TAG_Country, Country},
                {TAG_GatewayId, GatewayId.ToString()},
                {TAG_Lat, Lat.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                {TAG_Lng, Lng.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                {TAG_Enabled, Enabled.ToString()}
            };
        }


    }
}
