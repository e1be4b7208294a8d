/*
 * Represents one plant with its threshold, enable flag and list of cDevice entries, and maps them
 * into a dictionary. Unlike the string-only maps elsewhere, this map holds objects, so DeviceList
 * stays an array instead of being turned into JSON text first.
 */
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cGetPlantsDevices
    {
        #region Tabella PLantsGeolocations
        public const string TAG_Threshold = "Threshold";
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
        #endregion Tabella PLantsGeolocations

        public const string TAG_PlantId = "PlantId";
        private string _PlantId = "";
        public string PlantId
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

        /// <summary>
        /// The property Abilitato is written under the key "Enable".
        /// </summary>
        public const string TAG_Abilitato = "Enable";
        private string _Abilitato = "";
        public string Abilitato
        {
            get
            {
                return _Abilitato;
            }
            set
            {
                _Abilitato = value;
            }
        }

        public const string TAG_deviceList = "DeviceList";
        /// <summary>
        /// Has no initializer, so the array is null until set and the map then holds a null value.
        /// </summary>
        private cDevice[] _DeviceList;
        public cDevice[] DeviceList
        {
            get
            {
                return _DeviceList;
            }
            set
            {
                _DeviceList = value;
            }
        }

        /// <summary>
        /// Four entries: the three strings pass through as they are, and the device array is stored
        /// by reference.
        /// </summary>
        internal Dictionary<string, object> toJSonString()
        {
            return new Dictionary<string, object>()
            {
                {TAG_Threshold, Threshold},
                {TAG_PlantId, PlantId},
                {TAG_Abilitato, Abilitato},
                {TAG_deviceList, DeviceList }
            };
        }
    }
}
