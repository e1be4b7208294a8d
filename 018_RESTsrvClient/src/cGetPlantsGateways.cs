/*
 * Represents one plant in a plants-and-gateways listing, with its identifier, name, enable flag,
 * user count and an array of cPlantInfo details, and flattens these into a string map through
 * toJSonString. Integer fields are converted with ToString, and Newtonsoft.Json serializes the
 * nested array to JSON text, so every map value has string type.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cGetPlantsGateways
    {

        public const string TAG_PlantId = "PlantId";
        /// <summary>
        /// Starts at -1 rather than 0, so an unset id appears as "-1" in the map.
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
        /// <summary>
        /// Stored as an Int32 flag and written into the map as its digits; for example, 1 becomes
        /// "1".
        /// </summary>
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

        public const string TAG_PlantInfo = "PlantInfo";
        /// <summary>
        /// Stays null until assigned. When set, Newtonsoft writes each cPlantInfo with its public
        /// properties, including its own gatewayList array nested inside.
        /// </summary>
        private cPlantInfo[] _PlantInfo;
        public cPlantInfo[] PlantInfo
        {
            get
            {
                return _PlantInfo;
            }
            set
            {
                _PlantInfo = value;
            }
        }

        /// <summary>
        /// Field map for this entry. PlantName passes through even when null. PlantInfo goes in as
        /// its JSON ("null" while unset).
        /// </summary>
        internal Dictionary<string, String> toJSonString()
        {
            return new Dictionary<string, String>()
            {
                {TAG_PlantId, PlantId.ToString()},
                {TAG_PlantName, PlantName},
                {TAG_Enabled, Enabled.ToString()},
                {TAG_NumUsers, NumUsers.ToString()},
                {TAG_PlantInfo, Newtonsoft.Json.JsonConvert.SerializeObject(PlantInfo)}
            };
        }
    }
}
