/*
 * Keeps login data in two places: two values in the cross-platform settings store, and the
 * cAppDataLogin singleton read as XML text from a path that a platform ISaveAndLoad service
 * supplies. LoadAppDataLogin fills cAppDataLogin.Instance from that text, or blanks its
 * credentials when there is no path. If any step fails, it deletes the stored file and blanks the
 * credentials. Every method works on the one shared Instance, not on a new object.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using System.Collections.Generic;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Xamarin.Forms;

namespace Galsarel.App.Thermostat
{
    public static class Login
    {
        readonly static int LoggingLevelDefault = 0;
        /// <summary>
        /// A new GUID is made once per process run. Until Marker has been stored, the getter
        /// returns a different value on each launch but the same value within one run.
        /// </summary>
        readonly static string MarkerDefault = Guid.NewGuid().ToString();

        /// <summary>
        /// These key strings are the same as those in Settings, and both classes use
        /// CrossSettings.Current, so they read and write the same stored entries.
        /// </summary>
        const string LoggingLevelKey = "LoggingLevel";
        const string MarkerKey = "Marker";

        private static ISettings  AppLogin
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        public static int LoggingLevel
        {
            get
            {
                return AppLogin.GetValueOrDefault(LoggingLevelKey, LoggingLevelDefault);
            }
            set
            {
                AppLogin.AddOrUpdateValue(LoggingLevelKey, value);
            }
        }

        public static string Marker
        {
            get
            {
                return AppLogin.GetValueOrDefault(MarkerKey, MarkerDefault);
            }
            set
            {
                AppLogin.AddOrUpdateValue(MarkerKey, value);
            }
        }



        public static bool SaveAppData(cAppDataLogin appData)
        {
            return cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
        }

        public static cAppDataLogin LoadAppDataLogin()
        {
            // This flag stays true unless the whole try block finishes, and that is what sends
            // control into the reset path below.
            bool lbException = true;

            try
            {
                XmlSerializer cs = new XmlSerializer(typeof(cAppDataLogin));
                string lFolderPath = DependencyService.Get<ISaveAndLoad>().GetLoginPath();
                if (!string.IsNullOrEmpty(lFolderPath))
                {
                    TextReader textReader = new StringReader(DependencyService.Get<ISaveAndLoad>().LoadSettings(lFolderPath));
                    // The deserialized object is copied into the existing Instance rather than
                    // replacing it, so code already holding Instance sees the loaded values.
                    cAppDataLogin.Instance.CopyData((cAppDataLogin)cs.Deserialize(textReader));
                }
                else
                {
                    // An empty path is not treated as an error: the credentials are blanked and
                    // the flag is still cleared.
                    GetDefaultAppDataLogin();
                }
                lbException = false;
            }
            catch (Exception loE)
            {
                cLogger.TraceIt("Login.LoadAppDataLogin", "Exception while loading login data, clean!", cLogger.enLoggingType.Error, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), loE);
            }

            // The file is deleted so that the next load does not meet the same unreadable data. A
            // failure here is only logged, and Instance is returned in whatever state it has
            // reached.
            if (lbException)
            {
                try
                {
                    string lFolderPath = DependencyService.Get<ISaveAndLoad>().GetLoginPath();
                    DependencyService.Get<ISaveAndLoad>().DeleteSettings(lFolderPath);
                    GetDefaultAppDataLogin();
                }
                catch (Exception loE)
                {
                    cLogger.TraceIt("Login.LoadAppDataLogin", "Exception while reset login data!", cLogger.enLoggingType.Error, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), loE);
                }
            }

            return cAppDataLogin.Instance;
        }

        /// <summary>
        /// Returns true only when the path is non-empty and DeleteSettings reports success. An
        /// empty path or an exception gives false.
        /// </summary>
        public static bool DeleteAppDataLogin(cAppDataLogin appData)
        {
            var cs = new XmlSerializer(typeof(cAppDataLogin));
            string lFolderPath = DependencyService.Get<ISaveAndLoad>().GetLoginPath();
            bool lbResult = false;
            if (!string.IsNullOrEmpty(lFolderPath))
            {
                try
                {
                    lbResult = DependencyService.Get<ISaveAndLoad>().DeleteSettings(lFolderPath);
                }
                catch (Exception loE)
                {
                    cLogger.TraceIt("Login.DeleteAppDataLogin", "Exception while deleting login data!", cLogger.enLoggingType.Error, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), loE);
                    return false;
                }
            }
            else
            {
                return false;
            }
            return lbResult;
        }

        /// <summary>
        /// Blanks only the user and password fields of the shared Instance, in place, and leaves
        /// its other fields unchanged. The returned object is Instance itself.
        /// </summary>
        private static cAppDataLogin GetDefaultAppDataLogin()
        {
            cAppDataLogin result = cAppDataLogin.Instance;
            result.User = "";
            result.Password = ""; 
            result.LastValidUser = "";

            return result;
        }
    }
}
