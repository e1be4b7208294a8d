/*
 * Holds a new plant's address, coordinates and geolocation settings and turns them into a string
 * map with toJSonString. Text fields start empty and numbers at zero. Unlike in cGetPlant, the
 * geolocation settings are part of the map, and coordinates are formatted with the current culture
 * before any commas are replaced by points.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cPlantCreationData
    {
        public const string TAG_PlantName = "PlantName";
        private string _PlantName = "";
        /// <summary>
        /// Text properties go into the map unchanged, so a null set here stays null.
        /// </summary>
        public string PlantName { 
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
        /// <summary>
        /// CAP is kept as text, so leading zeros survive.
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
        public const string TAG_Lat = "Lat";
        /// <summary>
        /// Defaults to 0.0, so a map built from an unset instance carries "0" for both coordinates.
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

        #region Tabella PLantsGeolocations
        /// <summary>
        /// GeolocEnable and Threshold are Int32 here, and both are written into the map.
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
        /// Lat and Lng go through the current culture's ToString, then Replace swaps a comma for a
        /// point. Example: under a culture that writes 45,5 the result is "45.5", and under one
        /// that already writes 45.5 nothing changes. The integer fields use plain ToString; for
        /// example, Threshold 30 gives "30".
        /// </summary>
        internal Dictionary<string, String> toJSonString()
        {
            return new Dictionary<string, String>()
            {
                {TAG_PlantName, PlantName},
                {TAG_Address, Address},
                {TAG_City, City},
                {TAG_Province, Province},
                {TAG_CAP, CAP},
                {TAG_Country, Country},
                {TAG_Lat, Lat.ToString().Replace(',','.')},
                {TAG_Lng, Lng.ToString().Replace(',','.')},
                {TAG_GeolocEnable, GeolocEnable.ToString()},
                {TAG_Threshold, Threshold.ToString()}
            };
        }

    }
}
