/*
 * Holds one push registration entry, made of an id and a device name, and turns it into a string
 * dictionary keyed by the TAG_ constants.
 */
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cCheckAllPushRegistration
    {

        #region Costanti

        public const string TAG_PushNotifId = "PushNotifId";
        public const string TAG_DeviceName = "DeviceName";
        #endregion

        #region Member Variable

        /// <summary>
        /// The defaults are 0 and an empty string. toJSonString always writes both keys, so an
        /// untouched entry still sends PushNotifId "0" and an empty DeviceName.
        /// </summary>
        private int _PushNotifId = 0;
        private string _DeviceName = "";
        #endregion

        #region Public Propertyes

        public int PushNotifId
        {
            get { return _PushNotifId; }
            set { _PushNotifId = value; }
        }
        public string DeviceName
        {
            get { return _DeviceName; }
            set { _DeviceName = value; }
        }
        #endregion

        #region Internal Methods

        internal Dictionary<string, string> toJSonString()
        {
            return new Dictionary<string, string>()
            {
                {TAG_PushNotifId,_PushNotifId.ToString()},
                {TAG_DeviceName,_DeviceName},
            };
        }
        #endregion
    }
}
