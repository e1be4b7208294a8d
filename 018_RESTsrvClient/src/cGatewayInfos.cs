/*
 * Groups a gateway identifier and PswOpen with an array of cGatewayInfoNew entries and flattens
 * them into a string-to-string map. Newtonsoft.Json turns the nested array into JSON text, so in
 * the map it is one string value rather than a nested object.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cGatewayInfos
    {
        public const string TAG_GatewayID = "GatewayID";
        private string _GatewayID = "";
        public string GatewayID
        {
            get
            {
                return _GatewayID;
            }
            set
            {
                _GatewayID = value;
            }
        }
        public const string TAG_PswOpen = "PswOpen";
        private string _PswOpen = "";
        public string PswOpen
        {
            get
            {
                return _PswOpen;
            }
            set
            {
                _PswOpen = value;
            }
        }

        public const string TAG_GatewayInfo = "GatewayInfo";
        /// <summary>
        /// Has no initializer, so the array stays null until set and, unlike the string fields, has
        /// no empty default.
        /// </summary>
        private cGatewayInfoNew[] _GatewayInfo;
        public cGatewayInfoNew[] GatewayInfo
        {
            get
            {
                return _GatewayInfo;
            }
            set
            {
                _GatewayInfo = value;
            }
        }


        /// <summary>
        /// Field map for this gateway. GatewayID and PswOpen throw if set to null. GatewayInfo goes
        /// in as its JSON ("null" while unassigned).
        /// </summary>
        internal Dictionary<string, String> toJSonString()
        {
            return new Dictionary<string, String>()
            {
                {TAG_GatewayID, GatewayID.ToString()},
                {TAG_PswOpen, PswOpen.ToString()},
                {TAG_GatewayInfo, Newtonsoft.Json.JsonConvert.SerializeObject(GatewayInfo)}
            };
        }
    }
}
