/*
 * Declares the private status enumeration and the two public delegate types that this partial
 * class uses for logging and for notifying the app.
 */
using System;
using System.Collections.Generic;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.DeviceManager;
using Galsarel.App.Common.Thermostat;

namespace Galsarel.App.Commissioning
{
    public partial class cCommissioning
    {
        #region Enum

        private enum enStatusCommissioning
        {
            /// <summary>
            /// Zero is the default for an unassigned field of this enum type, so an uninitialized
            /// status reads as Unknown.
            /// </summary>
            Unknown = 0,
            Connected = 1,
            GetConfiguration = 2,
            GetMac = 3,
            RetMac = 4,
            GetWiFiList = 5,
            RetWiFiList = 6,
            SetWiFi = 7,
            RetSetWiFi = 8,
            SetPortalAss = 9,
            ReqSetPortalAss = 10,
            AnsSetPortalAss = 11,
            CommFinish = 12,
            RetSetConfiguration = 13,
            SetConfiguration = 14,
            SetFirstConfiguration = 15,
            WaitingDHCP = 16
        }
        #endregion

        #region Events

        public delegate void LogItEventHandler (cLogger.enLoggingType LoggingType, string Message);
        /// <summary>
        /// Params is passed by ref, so a handler can replace the dictionary itself and the caller
        /// then sees the new instance.
        /// </summary>
        public delegate void NotifyAppEventHandler(enNotifyApp NotifyAppType, ref Dictionary<string, object> Params);

        #endregion
    }
}
